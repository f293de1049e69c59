#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace CalsaBex.HttpApi.GrpcContracts.Hero.V1
{
    /// <summary>Holder for the reflection information of the hero scenario contracts.</summary>
    public static class ScenariosReflection
    {
        /// <summary>
        /// Assigned once, by the static constructor, and nothing in this class reassigns it. Type
        /// initialization sets it before any read through Descriptor can happen, even if several
        /// threads touch the class at once. If construction fails, the field is never set, for
        /// example when the payload is not valid Base64 or the descriptor does not validate. The
        /// type then stays unusable, and every later access throws TypeInitializationException
        /// instead of returning null.
        /// </summary>
        private static pbr::FileDescriptor descriptor;

        /// <summary>File descriptor of the hero scenario contracts.</summary>
        public static pbr::FileDescriptor Descriptor
        {
            // The first read of this property triggers the static constructor, so that call pays
            // for decoding and building the descriptor. Later calls only return the stored object.
            // The same instance is returned every time, so descriptors taken from it can be
            // compared by reference.
            get { return descriptor; }
        }

        /// <summary>
        /// Runs at most once, before the first use of any static member. The dependency array reads
        /// TimestampReflection.Descriptor and HeroSettingsReflection.Descriptor, so those classes'
        /// own initializers run first, and a failure in them surfaces here too. The array must list
        /// the same files, in the same order, as the imports recorded in the serialized bytes.
        /// Otherwise FromGeneratedCode throws a validation exception and this type cannot be
        /// initialized. Adding or reordering an import means changing the payload and this array
        /// together.
        /// </summary>
        static ScenariosReflection()
        {
            // The Base64 text is split into many literals that string.Concat joins in the order
            // written. The pieces only make sense as one string, so they must not be reordered,
            // dropped or edited on their own. Convert.FromBase64String throws FormatException on
            // any invalid character or bad padding, which aborts type initialization. The byte
            // array it returns is the serialized descriptor that FromGeneratedCode parses. The
            // order of its messages and fields is what the type table below must follow.
            byte[] descriptorData = global::System.Convert.FromBase64String(
                string.Concat(
                    "CiBoYWdpY29kZS9oZXJvL3YxL3NjZW5hcmlvcy5wcm90bxIQaGFnaWNvZGUu",
                    "aGVyby52MRofZ29vZ2xlL3Byb3RvYnVmL3RpbWVzdGFtcC5wcm90bxokaGFn",
                    "aWNvZGUvaGVyby92MS9oZXJvX3NldHRpbmdzLnByb3RvIrICCh9IZXJvU2Nl",
                    "bmFyaW9GYXZvcml0ZVNuYXBzaG90RHRvEhYKDnNjaGVtYV92ZXJzaW9uGAEg",
                    "ASgFEm0KGHNjZW5hcmlvX2hlcm9faWRzX2J5X2tleRgCIAMoCzJLLmhhZ2lj",
                    "b2RlLmhlcm8udjEuSGVyb1NjZW5hcmlvRmF2b3JpdGVTbmFwc2hvdER0by5T",
                    "Y2VuYXJpb0hlcm9JZHNCeUtleUVudHJ5EhkKEWZhbGxiYWNrX2hlcm9faWRz",
                    "GAMgAygJGm0KGVNjZW5hcmlvSGVyb0lkc0J5S2V5RW50cnkSCwoDa2V5GAEg",
                    "ASgJEj8KBXZhbHVlGAIgASgLMjAuaGFnaWNvZGUuaGVyby52MS5IZXJvU2Nl",
                    "bmFyaW9GYXZvcml0ZUhlcm9JZHNEdG86AjgBIjIKHkhlcm9TY2VuYXJpb0Zh",
                    "dm9yaXRlSGVyb0lkc0R0bxIQCghoZXJvX2lkcxgBIAMoCSLpAQoXSGVyb1Nj",
                    "ZW5hcmlvRmF2b3JpdGVEdG8SCgoCaWQYASABKAkSDAoEbmFtZRgCIAEoCRIP",
                    "Cgd2ZXJzaW9uGAMgASgFEi4KCmNyZWF0ZWRfYXQYBCABKAsyGi5nb29nbGUu",
                    "cHJvdG9idWYuVGltZXN0YW1wEi4KCnVwZGF0ZWRfYXQYBSABKAsyGi5nb29n",
                    "bGUucHJvdG9idWYuVGltZXN0YW1wEkMKCHNuYXBzaG90GAYgASgLMjEuaGFn",
                    "aWNvZGUuaGVyby52MS5IZXJvU2NlbmFyaW9GYXZvcml0ZVNuYXBzaG90RHRv",
                    "It8BCh5IZXJvU2NlbmFyaW9GYXZvcml0ZVN1bW1hcnlEdG8SCgoCaWQYASAB",
                    "KAkSDAoEbmFtZRgCIAEoCRIPCgd2ZXJzaW9uGAMgASgFEi4KCmNyZWF0ZWRf",
                    "YXQYBCABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEi4KCnVwZGF0",
                    "ZWRfYXQYBSABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEhUKDXNj",
                    "ZW5hcmlvX2tleXMYBiADKAkSGwoTZmFsbGJhY2tfaGVyb19jb3VudBgHIAEo",
                    "BSK+AQojSGVyb1NjZW5hcmlvRmF2b3JpdGVMaXZlVmVyc2lvbnNEdG8SYQoP",
                    "dmVyc2lvbnNfYnlfa2V5GAEgAygLMkguaGFnaWNvZGUuaGVyby52MS5IZXJv",
                    "U2NlbmFyaW9GYXZvcml0ZUxpdmVWZXJzaW9uc0R0by5WZXJzaW9uc0J5S2V5",
                    "RW50cnkaNAoSVmVyc2lvbnNCeUtleUVudHJ5EgsKA2tleRgBIAEoCRINCgV2",
                    "YWx1ZRgCIAEoBToCOAEiIgogTGlzdEhlcm9TY2VuYXJpb0Zhdm9yaXRlc1Jl",
                    "cXVlc3QiZQohTGlzdEhlcm9TY2VuYXJpb0Zhdm9yaXRlc1Jlc3BvbnNlEkAK",
                    "BnJlc3VsdBgBIAMoCzIwLmhhZ2ljb2RlLmhlcm8udjEuSGVyb1NjZW5hcmlv",
                    "RmF2b3JpdGVTdW1tYXJ5RHRvIiwKHkdldEhlcm9TY2VuYXJpb0Zhdm9yaXRl",
                    "UmVxdWVzdBIKCgJpZBgBIAEoCSJcCh9HZXRIZXJvU2NlbmFyaW9GYXZvcml0",
                    "ZVJlc3BvbnNlEjkKBnJlc3VsdBgBIAEoCzIpLmhhZ2ljb2RlLmhlcm8udjEu",
                    "SGVyb1NjZW5hcmlvRmF2b3JpdGVEdG8ifwohQ3JlYXRlSGVyb1NjZW5hcmlv",
                    "RmF2b3JpdGVSZXF1ZXN0EgwKBG5hbWUYASABKAkSTAoNZXhwZWN0ZWRfbGl2",
                    "ZRgCIAEoCzI1LmhhZ2ljb2RlLmhlcm8udjEuSGVyb1NjZW5hcmlvRmF2b3Jp",
                    "dGVMaXZlVmVyc2lvbnNEdG8iXwoiQ3JlYXRlSGVyb1NjZW5hcmlvRmF2b3Jp",
                    "dGVSZXNwb25zZRI5CgZyZXN1bHQYASABKAsyKS5oYWdpY29kZS5oZXJvLnYx",
                    "Lkhlcm9TY2VuYXJpb0Zhdm9yaXRlRHRvIlcKIVJlbmFtZUhlcm9TY2VuYXJp",
                    "b0Zhdm9yaXRlUmVxdWVzdBIKCgJpZBgBIAEoCRIMCgRuYW1lGAIgASgJEhgK",
                    "EGV4cGVjdGVkX3ZlcnNpb24YAyABKAUiXwoiUmVuYW1lSGVyb1NjZW5hcmlv",
                    "RmF2b3JpdGVSZXNwb25zZRI5CgZyZXN1bHQYASABKAsyKS5oYWdpY29kZS5o",
                    "ZXJvLnYxLkhlcm9TY2VuYXJpb0Zhdm9yaXRlRHRvIpcBCiFVcGRhdGVIZXJv",
                    "U2NlbmFyaW9GYXZvcml0ZVJlcXVlc3QSCgoCaWQYASABKAkSGAoQZXhwZWN0",
                    "ZWRfdmVyc2lvbhgCIAEoBRJMCg1leHBlY3RlZF9saXZlGAMgASgLMjUuaGFn",
                    "aWNvZGUuaGVyby52MS5IZXJvU2NlbmFyaW9GYXZvcml0ZUxpdmVWZXJzaW9u",
                    "c0R0byJfCiJVcGRhdGVIZXJvU2NlbmFyaW9GYXZvcml0ZVJlc3BvbnNlEjkK",
                    "BnJlc3VsdBgBIAEoCzIpLmhhZ2ljb2RlLmhlcm8udjEuSGVyb1NjZW5hcmlv",
                    "RmF2b3JpdGVEdG8iSQohRGVsZXRlSGVyb1NjZW5hcmlvRmF2b3JpdGVSZXF1",
                    "ZXN0EgoKAmlkGAEgASgJEhgKEGV4cGVjdGVkX3ZlcnNpb24YAiABKAUiNAoi",
                    "RGVsZXRlSGVyb1NjZW5hcmlvRmF2b3JpdGVSZXNwb25zZRIOCgZyZXN1bHQY",
                    "ASABKAgilgEKIEFwcGx5SGVyb1NjZW5hcmlvRmF2b3JpdGVSZXF1ZXN0EgoK",
                    "AmlkGAEgASgJEhgKEGV4cGVjdGVkX3ZlcnNpb24YAiABKAUSTAoNZXhwZWN0",
                    "ZWRfbGl2ZRgDIAEoCzI1LmhhZ2ljb2RlLmhlcm8udjEuSGVyb1NjZW5hcmlv",
                    "RmF2b3JpdGVMaXZlVmVyc2lvbnNEdG8iaQohQXBwbHlIZXJvU2NlbmFyaW9G",
                    "YXZvcml0ZVJlc3BvbnNlEkQKBnJlc3VsdBgBIAEoCzI0LmhhZ2ljb2RlLmhl",
                    "cm8udjEuSGVyb1NjZW5hcmlvRmF2b3JpdGVBcHBseVJlc3VsdER0byLrAQoi",
                    "SGVyb1NjZW5hcmlvRmF2b3JpdGVBcHBseVJlc3VsdER0bxITCgtmYXZvcml0",
                    "ZV9pZBgBIAEoCRIYChBmYXZvcml0ZV92ZXJzaW9uGAIgASgFEjoKCXNjZW5h",
                    "cmlvcxgDIAMoCzInLmhhZ2ljb2RlLmhlcm8udjEuSGVyb1NjZW5hcmlvUm9z",
                    "dGVyRHRvEh8KF3ByZXNlcnZlZF9zY2VuYXJpb19rZXlzGAQgAygJEjkKCGZh",
                    "bGxiYWNrGAUgASgLMicuaGFnaWNvZGUuaGVyby52MS5IZXJvU2NlbmFyaW9S",
                    "b3N0ZXJEdG8iGgoYTGlzdEhlcm9TY2VuYXJpb3NSZXF1ZXN0IlQKGUxpc3RI",
                    "ZXJvU2NlbmFyaW9zUmVzcG9uc2USNwoGcmVzdWx0GAEgAygLMicuaGFnaWNv",
                    "ZGUuaGVyby52MS5IZXJvU2NlbmFyaW9Sb3N0ZXJEdG8iJQojTGlzdFNjZW5h",
                    "cmlvU2VsZWN0YWJsZUhlcm9lc1JlcXVlc3QiZwokTGlzdFNjZW5hcmlvU2Vs",
                    "ZWN0YWJsZUhlcm9lc1Jlc3BvbnNlEj8KBnJlc3VsdBgBIAMoCzIvLmhhZ2lj",
                    "b2RlLmhlcm8udjEuSGVyb1NjZW5hcmlvU2VsZWN0YWJsZUhlcm9EdG8ibgod",
                    "U2F2ZUhlcm9TY2VuYXJpb1Jvc3RlclJlcXVlc3QSEgoKc2NyaXB0X2tleRgB",
                    "IAEoCRI5CgRib2R5GAIgASgLMisuaGFnaWNvZGUuaGVyby52MS5TYXZlSGVy",
                    "b1NjZW5hcmlvUm9zdGVyRHRvIlkKHlNhdmVIZXJvU2NlbmFyaW9Sb3N0ZXJS",
                    "ZXNwb25zZRI3CgZyZXN1bHQYASABKAsyJy5oYWdpY29kZS5oZXJvLnYxLkhl",
                    "cm9TY2VuYXJpb1Jvc3RlckR0byLtAwoVUHJvbXB0SW1hZ2VTdW1tYXJ5RHRv",
                    "Eg4KBnN0YXR1cxgBIAEoCRIQCgN1cmwYAiABKAlIAIgBARIQCgNhbHQYAyAB",
                    "KAlIAYgBARIWCglzaWduYXR1cmUYBCABKAlIAogBARIuCgp1cGRhdGVkX2F0",
                    "GAUgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIcCg9zdGFnZV9z",
                    "dHlsZV9rZXkYBiABKAlIA4gBARIeChFzdGFnZV9zdHlsZV9sYWJlbBgHIAEo",
                    "CUgEiAEBEhYKCWFydF9zdHlsZRgIIAEoCUgFiAEBEhkKDGRpc3BsYXlfbW9k",
                    "ZRgJIAEoCUgGiAEBEh0KEHByb21wdF9kaXJlY3Rpb24YCiABKAlIB4gBARIT",
                    "CgZzb3VyY2UYCyABKAlICIgBARIaCg1lcnJvcl9tZXNzYWdlGAwgASgJSAmI",
                    "AQFCBgoEX3VybEIGCgRfYWx0QgwKCl9zaWduYXR1cmVCEgoQX3N0YWdlX3N0",
                    "eWxlX2tleUIUChJfc3RhZ2Vfc3R5bGVfbGFiZWxCDAoKX2FydF9zdHlsZUIP",
                    "Cg1fZGlzcGxheV9tb2RlQhMKEV9wcm9tcHRfZGlyZWN0aW9uQgkKB19zb3Vy",
                    "Y2VCEAoOX2Vycm9yX21lc3NhZ2UiuggKFUhlcm9TY2VuYXJpb1Jvc3RlckR0",
                    "bxISCgpzY3JpcHRfa2V5GAEgASgJEhQKDGRpc3BsYXlfbmFtZRgCIAEoCRIY",
                    "CgtkZXNjcmlwdGlvbhgDIAEoCUgAiAEBEhEKCWdyb3VwX2tleRgEIAEoCRIS",
                    "Cgpzb3J0X29yZGVyGAUgASgFEh0KEGRpc3BsYXlfbmFtZV9rZXkYBiABKAlI",
                    "AYgBARIcCg9kZXNjcmlwdGlvbl9rZXkYByABKAlIAogBARIRCgRpY29uGAgg",
                    "ASgJSAOIAQESIwoWcHJvbXB0X3N0YWdlX3N0eWxlX2tleRgJIAEoCUgEiAEB",
                    "EiUKGHByb21wdF9zdGFnZV9zdHlsZV9sYWJlbBgKIAEoCUgFiAEBEh0KEHBy",
                    "b21wdF9hcnRfc3R5bGUYCyABKAlIBogBARIgChNwcm9tcHRfZGlzcGxheV9t",
                    "b2RlGAwgASgJSAeIAQESRQoUcHJvbXB0X2ltYWdlX3N1bW1hcnkYDSABKAsy",
                    "Jy5oYWdpY29kZS5oZXJvLnYxLlByb21wdEltYWdlU3VtbWFyeUR0bxIoChtz",
                    "Y2VuZV9iYWNrZ3JvdW5kX2ltYWdlX3Nsb3QYDiABKAVICIgBARJQCg1kaXNw",
                    "bGF5X25hbWVzGA8gAygLMjkuaGFnaWNvZGUuaGVyby52MS5IZXJvU2NlbmFy",
                    "aW9Sb3N0ZXJEdG8uRGlzcGxheU5hbWVzRW50cnkSTwoMZGVzY3JpcHRpb25z",
                    "GBAgAygLMjkuaGFnaWNvZGUuaGVyby52MS5IZXJvU2NlbmFyaW9Sb3N0ZXJE",
                    "dG8uRGVzY3JpcHRpb25zRW50cnkSDwoHdmVyc2lvbhgRIAEoBRI4CgdtZW1i",
                    "ZXJzGBIgAygLMicuaGFnaWNvZGUuaGVyby52MS5IZXJvU2NlbmFyaW9NZW1i",
                    "ZXJEdG8SDAoEa2luZBgTIAEoCRIRCglpc19sb2NrZWQYFCABKAgSGAoLbG9j",
                    "a19yZWFzb24YFSABKAlICYgBARozChFEaXNwbGF5TmFtZXNFbnRyeRILCgNr",
                    "ZXkYASABKAkSDQoFdmFsdWUYAiABKAk6AjgBGjMKEURlc2NyaXB0aW9uc0Vu",
                    "dHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgCIAEoCToCOAFCDgoMX2Rlc2Ny",
                    "aXB0aW9uQhMKEV9kaXNwbGF5X25hbWVfa2V5QhIKEF9kZXNjcmlwdGlvbl9r",
                    "ZXlCBwoFX2ljb25CGQoXX3Byb21wdF9zdGFnZV9zdHlsZV9rZXlCGwoZX3By",
                    "b21wdF9zdGFnZV9zdHlsZV9sYWJlbEITChFfcHJvbXB0X2FydF9zdHlsZUIW",
                    "ChRfcHJvbXB0X2Rpc3BsYXlfbW9kZUIeChxfc2NlbmVfYmFja2dyb3VuZF9p",
                    "bWFnZV9zbG90Qg4KDF9sb2NrX3JlYXNvbiLpAQodSGVyb1NjZW5hcmlvU2Vs",
                    "ZWN0YWJsZUhlcm9EdG8SCgoCaWQYASABKAkSDAoEbmFtZRgCIAEoCRIRCgRp",
                    "Y29uGAMgASgJSACIAQESGAoLZGVzY3JpcHRpb24YBCABKAlIAYgBARIVCg1l",
                    "eGVjdXRvcl90eXBlGAUgASgJEhIKCmlzX2VuYWJsZWQYBiABKAgSEwoLaXNf",
                    "YnVpbHRfaW4YByABKAgSFAoMaXNfcmVhZF9vbmx5GAggASgIEhIKCnNvcnRf",
                    "b3JkZXIYCSABKAVCBwoFX2ljb25CDgoMX2Rlc2NyaXB0aW9uImEKGVNhdmVI",
                    "ZXJvU2NlbmFyaW9Sb3N0ZXJEdG8SEAoIaGVyb19pZHMYASADKAkSHQoQZXhw",
                    "ZWN0ZWRfdmVyc2lvbhgCIAEoBUgAiAEBQhMKEV9leHBlY3RlZF92ZXJzaW9u",
                    "MscKChRIZXJvU2NlbmFyaW9zU2VydmljZRJsChFMaXN0SGVyb1NjZW5hcmlv",
                    "cxIqLmhhZ2ljb2RlLmhlcm8udjEuTGlzdEhlcm9TY2VuYXJpb3NSZXF1ZXN0",
                    "GisuaGFnaWNvZGUuaGVyby52MS5MaXN0SGVyb1NjZW5hcmlvc1Jlc3BvbnNl",
                    "Eo0BChxMaXN0U2NlbmFyaW9TZWxlY3RhYmxlSGVyb2VzEjUuaGFnaWNvZGUu",
                    "aGVyby52MS5MaXN0U2NlbmFyaW9TZWxlY3RhYmxlSGVyb2VzUmVxdWVzdBo2",
                    "LmhhZ2ljb2RlLmhlcm8udjEuTGlzdFNjZW5hcmlvU2VsZWN0YWJsZUhlcm9l",
                    "c1Jlc3BvbnNlEnsKFlNhdmVIZXJvU2NlbmFyaW9Sb3N0ZXISLy5oYWdpY29k",
                    "ZS5oZXJvLnYxLlNhdmVIZXJvU2NlbmFyaW9Sb3N0ZXJSZXF1ZXN0GjAuaGFn",
                    "aWNvZGUuaGVyby52MS5TYXZlSGVyb1NjZW5hcmlvUm9zdGVyUmVzcG9uc2US",
                    "hAEKGUxpc3RIZXJvU2NlbmFyaW9GYXZvcml0ZXMSMi5oYWdpY29kZS5oZXJv",
                    "LnYxLkxpc3RIZXJvU2NlbmFyaW9GYXZvcml0ZXNSZXF1ZXN0GjMuaGFnaWNv",
                    "ZGUuaGVyby52MS5MaXN0SGVyb1NjZW5hcmlvRmF2b3JpdGVzUmVzcG9uc2US",
                    "fgoXR2V0SGVyb1NjZW5hcmlvRmF2b3JpdGUSMC5oYWdpY29kZS5oZXJvLnYx",
                    "LkdldEhlcm9TY2VuYXJpb0Zhdm9yaXRlUmVxdWVzdBoxLmhhZ2ljb2RlLmhl",
                    "cm8udjEuR2V0SGVyb1NjZW5hcmlvRmF2b3JpdGVSZXNwb25zZRKHAQoaQ3Jl",
                    "YXRlSGVyb1NjZW5hcmlvRmF2b3JpdGUSMy5oYWdpY29kZS5oZXJvLnYxLkNy",
                    "ZWF0ZUhlcm9TY2VuYXJpb0Zhdm9yaXRlUmVxdWVzdBo0LmhhZ2ljb2RlLmhl",
                    "cm8udjEuQ3JlYXRlSGVyb1NjZW5hcmlvRmF2b3JpdGVSZXNwb25zZRKHAQoa",
                    "UmVuYW1lSGVyb1NjZW5hcmlvRmF2b3JpdGUSMy5oYWdpY29kZS5oZXJvLnYx",
                    "LlJlbmFtZUhlcm9TY2VuYXJpb0Zhdm9yaXRlUmVxdWVzdBo0LmhhZ2ljb2Rl",
                    "Lmhlcm8udjEuUmVuYW1lSGVyb1NjZW5hcmlvRmF2b3JpdGVSZXNwb25zZRKH",
                    "AQoaVXBkYXRlSGVyb1NjZW5hcmlvRmF2b3JpdGUSMy5oYWdpY29kZS5oZXJv",
                    "LnYxLlVwZGF0ZUhlcm9TY2VuYXJpb0Zhdm9yaXRlUmVxdWVzdBo0LmhhZ2lj",
                    "b2RlLmhlcm8udjEuVXBkYXRlSGVyb1NjZW5hcmlvRmF2b3JpdGVSZXNwb25z",
                    "ZRKHAQoaRGVsZXRlSGVyb1NjZW5hcmlvRmF2b3JpdGUSMy5oYWdpY29kZS5o",
                    "ZXJvLnYxLkRlbGV0ZUhlcm9TY2VuYXJpb0Zhdm9yaXRlUmVxdWVzdBo0Lmhh",
                    "Z2ljb2RlLmhlcm8udjEuRGVsZXRlSGVyb1NjZW5hcmlvRmF2b3JpdGVSZXNw",
                    "b25zZRKEAQoZQXBwbHlIZXJvU2NlbmFyaW9GYXZvcml0ZRIyLmhhZ2ljb2Rl",
                    "Lmhlcm8udjEuQXBwbHlIZXJvU2NlbmFyaW9GYXZvcml0ZVJlcXVlc3QaMy5o",
                    "YWdpY29kZS5oZXJvLnYxLkFwcGx5SGVyb1NjZW5hcmlvRmF2b3JpdGVSZXNw",
                    "b25zZUImqgIjUENvZGUuSHR0cEFwaS5HcnBjQ29udHJhY3RzLkhlcm8uVjFi",
                    "BnByb3RvMw=="));

            // Builds and validates the descriptor, then binds it to CLR types. The outer entry's
            // two nulls mean no file-level enums or extensions, and its array holds one entry per
            // top-level message in descriptor order. In each entry the first name array maps
            // fields by position. For DeleteHeroScenarioFavoriteRequest, field one becomes Id and
            // field two ExpectedVersion, while null there means the message has no fields. The
            // second array names oneofs sharing a field's name, as proto3 optional fields do,
            // giving presence. This lets SaveHeroScenarioRosterDto tell an ExpectedVersion of 0
            // from none sent. Nested null entries have no CLR class, as with map entry messages.
            descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
                new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, HeroSettingsReflection.Descriptor },
                new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
                    new pbr::GeneratedClrTypeInfo(typeof(HeroScenarioFavoriteSnapshotDto), HeroScenarioFavoriteSnapshotDto.Parser, new[] { "SchemaVersion", "ScenarioHeroIdsByKey", "FallbackHeroIds" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null }),
                    new pbr::GeneratedClrTypeInfo(typeof(HeroScenarioFavoriteHeroIdsDto), HeroScenarioFavoriteHeroIdsDto.Parser, new[] { "HeroIds" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(HeroScenarioFavoriteDto), HeroScenarioFavoriteDto.Parser, new[] { "Id", "Name", "Version", "CreatedAt", "UpdatedAt", "Snapshot" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(HeroScenarioFavoriteSummaryDto), HeroScenarioFavoriteSummaryDto.Parser, new[] { "Id", "Name", "Version", "CreatedAt", "UpdatedAt", "ScenarioKeys", "FallbackHeroCount" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(HeroScenarioFavoriteLiveVersionsDto), HeroScenarioFavoriteLiveVersionsDto.Parser, new[] { "VersionsByKey" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null }),
                    new pbr::GeneratedClrTypeInfo(typeof(ListHeroScenarioFavoritesRequest), ListHeroScenarioFavoritesRequest.Parser, null, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ListHeroScenarioFavoritesResponse), ListHeroScenarioFavoritesResponse.Parser, new[] { "Result" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(GetHeroScenarioFavoriteRequest), GetHeroScenarioFavoriteRequest.Parser, new[] { "Id" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(GetHeroScenarioFavoriteResponse), GetHeroScenarioFavoriteResponse.Parser, new[] { "Result" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(CreateHeroScenarioFavoriteRequest), CreateHeroScenarioFavoriteRequest.Parser, new[] { "Name", "ExpectedLive" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(CreateHeroScenarioFavoriteResponse), CreateHeroScenarioFavoriteResponse.Parser, new[] { "Result" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(RenameHeroScenarioFavoriteRequest), RenameHeroScenarioFavoriteRequest.Parser, new[] { "Id", "Name", "ExpectedVersion" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(RenameHeroScenarioFavoriteResponse), RenameHeroScenarioFavoriteResponse.Parser, new[] { "Result" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(UpdateHeroScenarioFavoriteRequest), UpdateHeroScenarioFavoriteRequest.Parser, new[] { "Id", "ExpectedVersion", "ExpectedLive" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(UpdateHeroScenarioFavoriteResponse), UpdateHeroScenarioFavoriteResponse.Parser, new[] { "Result" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(DeleteHeroScenarioFavoriteRequest), DeleteHeroScenarioFavoriteRequest.Parser, new[] { "Id", "ExpectedVersion" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(DeleteHeroScenarioFavoriteResponse), DeleteHeroScenarioFavoriteResponse.Parser, new[] { "Result" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ApplyHeroScenarioFavoriteRequest), ApplyHeroScenarioFavoriteRequest.Parser, new[] { "Id", "ExpectedVersion", "ExpectedLive" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ApplyHeroScenarioFavoriteResponse), ApplyHeroScenarioFavoriteResponse.Parser, new[] { "Result" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(HeroScenarioFavoriteApplyResultDto), HeroScenarioFavoriteApplyResultDto.Parser, new[] { "FavoriteId", "FavoriteVersion", "Scenarios", "PreservedScenarioKeys", "Fallback" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ListHeroScenariosRequest), ListHeroScenariosRequest.Parser, null, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ListHeroScenariosResponse), ListHeroScenariosResponse.Parser, new[] { "Result" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ListScenarioSelectableHeroesRequest), ListScenarioSelectableHeroesRequest.Parser, null, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ListScenarioSelectableHeroesResponse), ListScenarioSelectableHeroesResponse.Parser, new[] { "Result" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(SaveHeroScenarioRosterRequest), SaveHeroScenarioRosterRequest.Parser, new[] { "ScriptKey", "Body" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(SaveHeroScenarioRosterResponse), SaveHeroScenarioRosterResponse.Parser, new[] { "Result" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(PromptImageSummaryDto), PromptImageSummaryDto.Parser, new[] { "Status", "Url", "Alt", "Signature", "UpdatedAt", "StageStyleKey", "StageStyleLabel", "ArtStyle", "DisplayMode", "PromptDirection", "Source", "ErrorMessage" }, new[] { "Url", "Alt", "Signature", "StageStyleKey", "StageStyleLabel", "ArtStyle", "DisplayMode", "PromptDirection", "Source", "ErrorMessage" }, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(HeroScenarioRosterDto), HeroScenarioRosterDto.Parser, new[] { "ScriptKey", "DisplayName", "Description", "GroupKey", "SortOrder", "DisplayNameKey", "DescriptionKey", "Icon", "PromptStageStyleKey", "PromptStageStyleLabel", "PromptArtStyle", "PromptDisplayMode", "PromptImageSummary", "SceneBackgroundImageSlot", "DisplayNames", "Descriptions", "Version", "Members", "Kind", "IsLocked", "LockReason" }, new[] { "Description", "DisplayNameKey", "DescriptionKey", "Icon", "PromptStageStyleKey", "PromptStageStyleLabel", "PromptArtStyle", "PromptDisplayMode", "SceneBackgroundImageSlot", "LockReason" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, null }),
                    new pbr::GeneratedClrTypeInfo(typeof(HeroScenarioSelectableHeroDto), HeroScenarioSelectableHeroDto.Parser, new[] { "Id", "Name", "Icon", "Description", "ExecutorType", "IsEnabled", "IsBuiltIn", "IsReadOnly", "SortOrder" }, new[] { "Icon", "Description" }, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(SaveHeroScenarioRosterDto), SaveHeroScenarioRosterDto.Parser, new[] { "HeroIds", "ExpectedVersion" }, new[] { "ExpectedVersion" }, null, null, null)
                }));
        }
    }
}

#endregion Designer generated code
