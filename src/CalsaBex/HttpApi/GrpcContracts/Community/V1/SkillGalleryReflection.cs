#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Community.V1 {
  /// <summary>
  /// Has no instances and no mutable state beyond the descriptor field. Because setup lives in a
  /// static constructor, the runtime runs it once, before the first use of any static member. Any
  /// other thread that reaches the class during that run waits for it to finish, so the descriptor
  /// is built lazily on first use rather than when the assembly loads. If building throws, the
  /// runtime wraps the error in a TypeInitializationException. It rethrows that exception on every
  /// later access to this class for the life of the process, so a failed build cannot be retried or
  /// partly used.
  /// </summary>
  public static class SkillGalleryReflection {

    #region Descriptor
    /// <summary>
    /// Reading this property forces the static constructor to finish first, so a caller that gets a
    /// result never sees the field before it is assigned. The returned FileDescriptor is what
    /// Google.Protobuf reflection works from. It lists the file's message types, lets fields be
    /// found by name or number, and carries the CLR type bound to each message. General tools such
    /// as the JSON formatter and type registries rely on that.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the cached object itself, so every read yields the same instance and no call
      // builds a new descriptor. No lock is needed because the type initializer completes the
      // write before any read can happen.
      get { return descriptor; }
    }
    /// <summary>
    /// Backing field for Descriptor. It has no setter, and the static constructor is the only code
    /// in this class that writes it, so after a successful initialization it stays fixed. Its
    /// correctness depends on the decoded bytes and the CLR type table below agreeing with each
    /// other.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs the setup in a fixed order: collect the pieces, concatenate them, decode, then build
    /// the descriptor last because that step consumes the bytes. Building the arguments reads
    /// TimestampReflection.Descriptor and each message's Parser, which brings those types' own
    /// static initialization in first. The type table shows the contract's shape. Each request
    /// carries one field, either a Body DTO or a key such as Slug or BaseId, and each response
    /// carries one Result DTO that holds the data. GetLocalSkillsRequest and
    /// ListUserSkillBasesRequest pass null property names, meaning they have no fields.
    /// </summary>
    static SkillGalleryReflection() {
      // The pieces are concatenated with no separator, so where the text is split carries no
      // meaning; only the joined order matters. A full piece such as the first holds 60 base64
      // characters, and since 60 is a multiple of 4 it stands for exactly 45 bytes (60 / 4 × 3).
      // Changing, reordering or dropping a piece alters the serialized descriptor. Either
      // Convert.FromBase64String rejects it with a FormatException, or the bytes no longer parse
      // or no longer line up with the type table below. Enumerable.ToArray over the array literal
      // only returns a copy of it.
      string[] descriptorElements = global::System.Linq.Enumerable.ToArray(new[] {
          "CiloYWdpY29kZS9jb21tdW5pdHkvdjEvc2tpbGxfZ2FsbGVyeS5wcm90bxIV",
          "aGFnaWNvZGUuY29tbXVuaXR5LnYxGh9nb29nbGUvcHJvdG9idWYvdGltZXN0",
          "YW1wLnByb3RvIhcKFUdldExvY2FsU2tpbGxzUmVxdWVzdCJfChZHZXRMb2Nh",
          "bFNraWxsc1Jlc3BvbnNlEkUKBnJlc3VsdBgBIAEoCzI1LmhhZ2ljb2RlLmNv",
          "bW11bml0eS52MS5Mb2NhbFNraWxsSW52ZW50b3J5UmVzcG9uc2VEdG8iLAoc",
          "R2V0QnVpbHRJblNraWxsRGV0YWlsUmVxdWVzdBIMCgRzbHVnGAEgASgJIl0K",
          "HUdldEJ1aWx0SW5Ta2lsbERldGFpbFJlc3BvbnNlEjwKBnJlc3VsdBgBIAEo",
          "CzIsLmhhZ2ljb2RlLmNvbW11bml0eS52MS5CdWlsdEluU2tpbGxEZXRhaWxE",
          "dG8icAoiU2V0QnVpbHRJblNraWxsQXZhaWxhYmlsaXR5UmVxdWVzdBJKCgRi",
          "b2R5GAEgASgLMjwuaGFnaWNvZGUuY29tbXVuaXR5LnYxLlNldEJ1aWx0SW5T",
          "a2lsbEF2YWlsYWJpbGl0eVJlcXVlc3REdG8icgojU2V0QnVpbHRJblNraWxs",
          "QXZhaWxhYmlsaXR5UmVzcG9uc2USSwoGcmVzdWx0GAEgASgLMjsuaGFnaWNv",
          "ZGUuY29tbXVuaXR5LnYxLlNldEJ1aWx0SW5Ta2lsbEF2YWlsYWJpbGl0eVJl",
          "c3VsdER0byL3AQoYTG9jYWxTa2lsbEJ1aWx0SW5JbmZvRHRvEg8KB2VuYWJs",
          "ZWQYASABKAgSFAoHdmVyc2lvbhgCIAEoCUgAiAEBEhMKBnNvdXJjZRgDIAEo",
          "CUgBiAEBEhcKCnJlcG9zaXRvcnkYBCABKAlIAogBARIQCgNyZWYYBSABKAlI",
          "A4gBARIRCgRwYXRoGAYgASgJSASIAQESGQoMY29udGVudF9oYXNoGAcgASgJ",
          "SAWIAQFCCgoIX3ZlcnNpb25CCQoHX3NvdXJjZUINCgtfcmVwb3NpdG9yeUIG",
          "CgRfcmVmQgcKBV9wYXRoQg8KDV9jb250ZW50X2hhc2givAIKI0xvY2FsU2tp",
          "bGxNYW5hZ2VkSW5zdGFsbE1ldGFkYXRhRHRvEhYKDnNjaGVtYV92ZXJzaW9u",
          "GAEgASgFEhAKCHNraWxsX2lkGAIgASgJEg4KBnNvdXJjZRgDIAEoCRISCgpz",
          "a2lsbF9zbHVnGAQgASgJEhQKB3ZlcnNpb24YBSABKAlIAIgBARIhChRub3Jt",
          "YWxpemVkX3NraWxsX2tleRgGIAEoCUgBiAEBEh4KEWluc3RhbGxfcmVmZXJl",
          "bmNlGAcgASgJSAKIAQESMwoPcmVjb3JkZWRfYXRfdXRjGAggASgLMhouZ29v",
          "Z2xlLnByb3RvYnVmLlRpbWVzdGFtcEIKCghfdmVyc2lvbkIXChVfbm9ybWFs",
          "aXplZF9za2lsbF9rZXlCFAoSX2luc3RhbGxfcmVmZXJlbmNlIosCChFMb2Nh",
          "bFNraWxsSXRlbUR0bxIKCgJpZBgBIAEoCRIMCgRuYW1lGAIgASgJEg0KBXNj",
          "b3BlGAMgASgJEgwKBHBhdGgYBCABKAkSDgoGYWdlbnRzGAUgAygJElwKGG1h",
          "bmFnZWRfaW5zdGFsbF9tZXRhZGF0YRgGIAEoCzI6LmhhZ2ljb2RlLmNvbW11",
          "bml0eS52MS5Mb2NhbFNraWxsTWFuYWdlZEluc3RhbGxNZXRhZGF0YUR0bxIO",
          "CgZvcmlnaW4YByABKAkSQQoIYnVpbHRfaW4YCCABKAsyLy5oYWdpY29kZS5j",
          "b21tdW5pdHkudjEuTG9jYWxTa2lsbEJ1aWx0SW5JbmZvRHRvIo8BCh5Mb2Nh",
          "bFNraWxsSW52ZW50b3J5UmVzcG9uc2VEdG8SNAoQZ2VuZXJhdGVkX2F0X3V0",
          "YxgBIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASNwoFaXRlbXMY",
          "AiADKAsyKC5oYWdpY29kZS5jb21tdW5pdHkudjEuTG9jYWxTa2lsbEl0ZW1E",
          "dG8isQEKG0J1aWx0SW5Ta2lsbERldGFpbFNvdXJjZUR0bxIRCgR0eXBlGAEg",
          "ASgJSACIAQESFwoKcmVwb3NpdG9yeRgCIAEoCUgBiAEBEhAKA3JlZhgDIAEo",
          "CUgCiAEBEhEKBHBhdGgYBCABKAlIA4gBARIQCgN1cmwYBSABKAlIBIgBAUIH",
          "CgVfdHlwZUINCgtfcmVwb3NpdG9yeUIGCgRfcmVmQgcKBV9wYXRoQgYKBF91",
          "cmwiPAoYQnVpbHRJblNraWxsRmlsZUVudHJ5RHRvEgwKBHBhdGgYASABKAkS",
          "EgoKc2l6ZV9ieXRlcxgCIAEoAyI5ChtCdWlsdEluU2tpbGxNZXRhZGF0YVBh",
          "aXJEdG8SCwoDa2V5GAEgASgJEg0KBXZhbHVlGAIgASgJIo4EChVCdWlsdElu",
          "U2tpbGxEZXRhaWxEdG8SDAoEc2x1ZxgBIAEoCRIMCgRuYW1lGAIgASgJEhMK",
          "C2Rlc2NyaXB0aW9uGAMgASgJEhQKB3ZlcnNpb24YBCABKAlIAIgBARIPCgdl",
          "bmFibGVkGAUgASgIEkQKCG1ldGFkYXRhGAYgAygLMjIuaGFnaWNvZGUuY29t",
          "bXVuaXR5LnYxLkJ1aWx0SW5Ta2lsbE1ldGFkYXRhUGFpckR0bxJCCgZzb3Vy",
          "Y2UYByABKAsyMi5oYWdpY29kZS5jb21tdW5pdHkudjEuQnVpbHRJblNraWxs",
          "RGV0YWlsU291cmNlRHRvEhkKDGNvbnRlbnRfaGFzaBgIIAEoCUgBiAEBEj4K",
          "BWZpbGVzGAkgAygLMi8uaGFnaWNvZGUuY29tbXVuaXR5LnYxLkJ1aWx0SW5T",
          "a2lsbEZpbGVFbnRyeUR0bxISCgpmaWxlX2NvdW50GAogASgFEhgKEHRvdGFs",
          "X3NpemVfYnl0ZXMYCyABKAMSFwoPZmlsZXNfdHJ1bmNhdGVkGAwgASgIEhUK",
          "DWxpY2Vuc2VfZmlsZXMYDSADKAkSDAoEYm9keRgOIAEoCRIWCg5ib2R5X3Ry",
          "dW5jYXRlZBgPIAEoCBIXCg9ib2R5X3NpemVfYnl0ZXMYECABKANCCgoIX3Zl",
          "cnNpb25CDwoNX2NvbnRlbnRfaGFzaCK8AQokU2V0QnVpbHRJblNraWxsQXZh",
          "aWxhYmlsaXR5UmVzdWx0RHRvEgwKBHNsdWcYASABKAkSDwoHZW5hYmxlZBgC",
          "IAEoCBIRCglzdWNjZWVkZWQYAyABKAgSGQoMdXNlcl9tZXNzYWdlGAQgASgJ",
          "SACIAQESHwoSZGlhZ25vc3RpY19tZXNzYWdlGAUgASgJSAGIAQFCDwoNX3Vz",
          "ZXJfbWVzc2FnZUIVChNfZGlhZ25vc3RpY19tZXNzYWdlIkYKJVNldEJ1aWx0",
          "SW5Ta2lsbEF2YWlsYWJpbGl0eVJlcXVlc3REdG8SDAoEc2x1ZxgBIAEoCRIP",
          "CgdlbmFibGVkGAIgASgIIhsKGUxpc3RVc2VyU2tpbGxCYXNlc1JlcXVlc3Qi",
          "XwoaTGlzdFVzZXJTa2lsbEJhc2VzUmVzcG9uc2USQQoGcmVzdWx0GAEgASgL",
          "MjEuaGFnaWNvZGUuY29tbXVuaXR5LnYxLlVzZXJTa2lsbEJhc2VMaXN0UmVz",
          "dWx0RHRvIloKF0FkZFVzZXJTa2lsbEJhc2VSZXF1ZXN0Ej8KBGJvZHkYASAB",
          "KAsyMS5oYWdpY29kZS5jb21tdW5pdHkudjEuQWRkVXNlclNraWxsQmFzZVJl",
          "cXVlc3REdG8iWQoYQWRkVXNlclNraWxsQmFzZVJlc3BvbnNlEj0KBnJlc3Vs",
          "dBgBIAEoCzItLmhhZ2ljb2RlLmNvbW11bml0eS52MS5Vc2VyU2tpbGxCYXNl",
          "UmVzdWx0RHRvIi0KGlJlbW92ZVVzZXJTa2lsbEJhc2VSZXF1ZXN0Eg8KB2Jh",
          "c2VfaWQYASABKAkiYgobUmVtb3ZlVXNlclNraWxsQmFzZVJlc3BvbnNlEkMK",
          "BnJlc3VsdBgBIAEoCzIzLmhhZ2ljb2RlLmNvbW11bml0eS52MS5SZW1vdmVV",
          "c2VyU2tpbGxCYXNlUmVzdWx0RHRvIi0KGlJlc2NhblVzZXJTa2lsbEJhc2VS",
          "ZXF1ZXN0Eg8KB2Jhc2VfaWQYASABKAkiXAobUmVzY2FuVXNlclNraWxsQmFz",
          "ZVJlc3BvbnNlEj0KBnJlc3VsdBgBIAEoCzItLmhhZ2ljb2RlLmNvbW11bml0",
          "eS52MS5Vc2VyU2tpbGxCYXNlUmVzdWx0RHRvIngKJlNldFVzZXJTa2lsbEJh",
          "c2VFeGNsdWRlZEZvbGRlcnNSZXF1ZXN0Ek4KBGJvZHkYASABKAsyQC5oYWdp",
          "Y29kZS5jb21tdW5pdHkudjEuU2V0VXNlclNraWxsQmFzZUV4Y2x1ZGVkRm9s",
          "ZGVyc1JlcXVlc3REdG8iaAonU2V0VXNlclNraWxsQmFzZUV4Y2x1ZGVkRm9s",
          "ZGVyc1Jlc3BvbnNlEj0KBnJlc3VsdBgBIAEoCzItLmhhZ2ljb2RlLmNvbW11",
          "bml0eS52MS5Vc2VyU2tpbGxCYXNlUmVzdWx0RHRvImAKGlNldFVzZXJTa2ls",
          "bEVuYWJsZWRSZXF1ZXN0EkIKBGJvZHkYASABKAsyNC5oYWdpY29kZS5jb21t",
          "dW5pdHkudjEuU2V0VXNlclNraWxsRW5hYmxlZFJlcXVlc3REdG8iYgobU2V0",
          "VXNlclNraWxsRW5hYmxlZFJlc3BvbnNlEkMKBnJlc3VsdBgBIAEoCzIzLmhh",
          "Z2ljb2RlLmNvbW11bml0eS52MS5TZXRVc2VyU2tpbGxFbmFibGVkUmVzdWx0",
          "RHRvIpwDChBVc2VyU2tpbGxCYXNlRHRvEgoKAmlkGAEgASgJEg0KBWxhYmVs",
          "GAIgASgJEgwKBHBhdGgYAyABKAkSDgoGc3RhdHVzGAQgASgJEhoKDXN0YXR1",
          "c19yZWFzb24YBSABKAlIAIgBARIbCg5zdGF0dXNfbWVzc2FnZRgGIAEoCUgB",
          "iAEBEjMKBnNraWxscxgHIAMoCzIjLmhhZ2ljb2RlLmNvbW11bml0eS52MS5V",
          "c2VyU2tpbGxEdG8SGAoQc2tpbGxzX3RydW5jYXRlZBgIIAEoCBIYChBleGNs",
          "dWRlZF9mb2xkZXJzGAkgAygJEhQKDHRvdGFsX3NraWxscxgKIAEoBRIUCgxy",
          "ZWFkeV9za2lsbHMYCyABKAUSFQoNZmFpbGVkX3NraWxscxgMIAEoBRJFCgtz",
          "Y2FuX2lzc3VlcxgNIAMoCzIwLmhhZ2ljb2RlLmNvbW11bml0eS52MS5Vc2Vy",
          "U2tpbGxCYXNlU2Nhbklzc3VlRHRvQhAKDl9zdGF0dXNfcmVhc29uQhEKD19z",
          "dGF0dXNfbWVzc2FnZSI3ChlVc2VyU2tpbGxCYXNlU2Nhbklzc3VlRHRvEgwK",
          "BHBhdGgYASABKAkSDAoEY29kZRgCIAEoCSL9AQoMVXNlclNraWxsRHRvEgwK",
          "BHNsdWcYASABKAkSDAoEbmFtZRgCIAEoCRIYCgtkZXNjcmlwdGlvbhgDIAEo",
          "CUgAiAEBEg8KB2VuYWJsZWQYBCABKAgSDgoGc3RhdHVzGAUgASgJEhsKDmNv",
          "bmZsaWN0c193aXRoGAYgASgJSAGIAQESPAoIcHJvYmxlbXMYByADKAsyKi5o",
          "YWdpY29kZS5jb21tdW5pdHkudjEuVXNlclNraWxsUHJvYmxlbUR0bxIKCgJp",
          "ZBgIIAEoCRIMCgRwYXRoGAkgASgJQg4KDF9kZXNjcmlwdGlvbkIRCg9fY29u",
          "ZmxpY3RzX3dpdGgiNAoTVXNlclNraWxsUHJvYmxlbUR0bxIMCgRjb2RlGAEg",
          "ASgJEg8KB21lc3NhZ2UYAiABKAkiSAoaQWRkVXNlclNraWxsQmFzZVJlcXVl",
          "c3REdG8SDAoEcGF0aBgBIAEoCRISCgVsYWJlbBgCIAEoCUgAiAEBQggKBl9s",
          "YWJlbCKTAQoaVXNlclNraWxsQmFzZUxpc3RSZXN1bHREdG8SEQoJc3VjY2Vl",
          "ZGVkGAEgASgIEhkKDHVzZXJfbWVzc2FnZRgCIAEoCUgAiAEBEjYKBWJhc2Vz",
          "GAMgAygLMicuaGFnaWNvZGUuY29tbXVuaXR5LnYxLlVzZXJTa2lsbEJhc2VE",
          "dG9CDwoNX3VzZXJfbWVzc2FnZSKOAQoWVXNlclNraWxsQmFzZVJlc3VsdER0",
          "bxIRCglzdWNjZWVkZWQYASABKAgSGQoMdXNlcl9tZXNzYWdlGAIgASgJSACI",
          "AQESNQoEYmFzZRgDIAEoCzInLmhhZ2ljb2RlLmNvbW11bml0eS52MS5Vc2Vy",
          "U2tpbGxCYXNlRHRvQg8KDV91c2VyX21lc3NhZ2UibgocUmVtb3ZlVXNlclNr",
          "aWxsQmFzZVJlc3VsdER0bxIRCglzdWNjZWVkZWQYASABKAgSGQoMdXNlcl9t",
          "ZXNzYWdlGAIgASgJSACIAQESDwoHYmFzZV9pZBgDIAEoCUIPCg1fdXNlcl9t",
          "ZXNzYWdlIk0KKVNldFVzZXJTa2lsbEJhc2VFeGNsdWRlZEZvbGRlcnNSZXF1",
          "ZXN0RHRvEg8KB2Jhc2VfaWQYASABKAkSDwoHZm9sZGVycxgCIAMoCSJVCh1T",
          "ZXRVc2VyU2tpbGxFbmFibGVkUmVxdWVzdER0bxIPCgdiYXNlX2lkGAEgASgJ",
          "EhIKCnNraWxsX3NsdWcYAiABKAkSDwoHZW5hYmxlZBgDIAEoCCKTAQocU2V0",
          "VXNlclNraWxsRW5hYmxlZFJlc3VsdER0bxIRCglzdWNjZWVkZWQYASABKAgS",
          "GQoMdXNlcl9tZXNzYWdlGAIgASgJSACIAQESDwoHYmFzZV9pZBgDIAEoCRIS",
          "Cgpza2lsbF9zbHVnGAQgASgJEg8KB2VuYWJsZWQYBSABKAhCDwoNX3VzZXJf",
          "bWVzc2FnZTKtCQoTU2tpbGxHYWxsZXJ5U2VydmljZRJtCg5HZXRMb2NhbFNr",
          "aWxscxIsLmhhZ2ljb2RlLmNvbW11bml0eS52MS5HZXRMb2NhbFNraWxsc1Jl",
          "cXVlc3QaLS5oYWdpY29kZS5jb21tdW5pdHkudjEuR2V0TG9jYWxTa2lsbHNS",
          "ZXNwb25zZRKCAQoVR2V0QnVpbHRJblNraWxsRGV0YWlsEjMuaGFnaWNvZGUu",
          "Y29tbXVuaXR5LnYxLkdldEJ1aWx0SW5Ta2lsbERldGFpbFJlcXVlc3QaNC5o",
          "YWdpY29kZS5jb21tdW5pdHkudjEuR2V0QnVpbHRJblNraWxsRGV0YWlsUmVz",
          "cG9uc2USlAEKG1NldEJ1aWx0SW5Ta2lsbEF2YWlsYWJpbGl0eRI5LmhhZ2lj",
          "b2RlLmNvbW11bml0eS52MS5TZXRCdWlsdEluU2tpbGxBdmFpbGFiaWxpdHlS",
          "ZXF1ZXN0GjouaGFnaWNvZGUuY29tbXVuaXR5LnYxLlNldEJ1aWx0SW5Ta2ls",
          "bEF2YWlsYWJpbGl0eVJlc3BvbnNlEnkKEkxpc3RVc2VyU2tpbGxCYXNlcxIw",
          "LmhhZ2ljb2RlLmNvbW11bml0eS52MS5MaXN0VXNlclNraWxsQmFzZXNSZXF1",
          "ZXN0GjEuaGFnaWNvZGUuY29tbXVuaXR5LnYxLkxpc3RVc2VyU2tpbGxCYXNl",
          "c1Jlc3BvbnNlEnMKEEFkZFVzZXJTa2lsbEJhc2USLi5oYWdpY29kZS5jb21t",
          "dW5pdHkudjEuQWRkVXNlclNraWxsQmFzZVJlcXVlc3QaLy5oYWdpY29kZS5j",
          "b21tdW5pdHkudjEuQWRkVXNlclNraWxsQmFzZVJlc3BvbnNlEnwKE1JlbW92",
          "ZVVzZXJTa2lsbEJhc2USMS5oYWdpY29kZS5jb21tdW5pdHkudjEuUmVtb3Zl",
          "VXNlclNraWxsQmFzZVJlcXVlc3QaMi5oYWdpY29kZS5jb21tdW5pdHkudjEu",
          "UmVtb3ZlVXNlclNraWxsQmFzZVJlc3BvbnNlEnwKE1Jlc2NhblVzZXJTa2ls",
          "bEJhc2USMS5oYWdpY29kZS5jb21tdW5pdHkudjEuUmVzY2FuVXNlclNraWxs",
          "QmFzZVJlcXVlc3QaMi5oYWdpY29kZS5jb21tdW5pdHkudjEuUmVzY2FuVXNl",
          "clNraWxsQmFzZVJlc3BvbnNlEqABCh9TZXRVc2VyU2tpbGxCYXNlRXhjbHVk",
          "ZWRGb2xkZXJzEj0uaGFnaWNvZGUuY29tbXVuaXR5LnYxLlNldFVzZXJTa2ls",
          "bEJhc2VFeGNsdWRlZEZvbGRlcnNSZXF1ZXN0Gj4uaGFnaWNvZGUuY29tbXVu",
          "aXR5LnYxLlNldFVzZXJTa2lsbEJhc2VFeGNsdWRlZEZvbGRlcnNSZXNwb25z",
          "ZRJ8ChNTZXRVc2VyU2tpbGxFbmFibGVkEjEuaGFnaWNvZGUuY29tbXVuaXR5",
          "LnYxLlNldFVzZXJTa2lsbEVuYWJsZWRSZXF1ZXN0GjIuaGFnaWNvZGUuY29t",
          "bXVuaXR5LnYxLlNldFVzZXJTa2lsbEVuYWJsZWRSZXNwb25zZUIrqgIoUENv",
          "ZGUuSHR0cEFwaS5HcnBjQ29udHJhY3RzLkNvbW11bml0eS5WMWIGcHJvdG8z"
      });
      // Hands over the decoded bytes, the dependency descriptors and the CLR binding table. The
      // outer GeneratedClrTypeInfo has no CLR type or parser because it stands for the file. Its
      // array is paired with the descriptor's messages by position, so order and count must match.
      // Each entry gives the CLR type, its Parser, property names in field order, then oneof
      // names; every entry passes null for enums, extensions and nested types.
      // LocalSkillBuiltInInfoDto, for example, lists seven properties and six oneof names
      // repeating property names. These one-field oneofs are how proto3 represents optional
      // fields, so only Enabled lacks presence tracking.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(global::System.Convert.FromBase64String(
          string.Concat(descriptorElements)),
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetLocalSkillsRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetLocalSkillsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetLocalSkillsResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetLocalSkillsResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetBuiltInSkillDetailRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetBuiltInSkillDetailRequest.Parser, new[]{ "Slug" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetBuiltInSkillDetailResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetBuiltInSkillDetailResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetBuiltInSkillAvailabilityRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetBuiltInSkillAvailabilityRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetBuiltInSkillAvailabilityResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetBuiltInSkillAvailabilityResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalSkillBuiltInInfoDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalSkillBuiltInInfoDto.Parser, new[]{ "Enabled", "Version", "Source", "Repository", "Ref", "Path", "ContentHash" }, new[]{ "Version", "Source", "Repository", "Ref", "Path", "ContentHash" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalSkillManagedInstallMetadataDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalSkillManagedInstallMetadataDto.Parser, new[]{ "SchemaVersion", "SkillId", "Source", "SkillSlug", "Version", "NormalizedSkillKey", "InstallReference", "RecordedAtUtc" }, new[]{ "Version", "NormalizedSkillKey", "InstallReference" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalSkillItemDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalSkillItemDto.Parser, new[]{ "Id", "Name", "Scope", "Path", "Agents", "ManagedInstallMetadata", "Origin", "BuiltIn" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalSkillInventoryResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalSkillInventoryResponseDto.Parser, new[]{ "GeneratedAtUtc", "Items" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.BuiltInSkillDetailSourceDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.BuiltInSkillDetailSourceDto.Parser, new[]{ "Type", "Repository", "Ref", "Path", "Url" }, new[]{ "Type", "Repository", "Ref", "Path", "Url" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.BuiltInSkillFileEntryDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.BuiltInSkillFileEntryDto.Parser, new[]{ "Path", "SizeBytes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.BuiltInSkillMetadataPairDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.BuiltInSkillMetadataPairDto.Parser, new[]{ "Key", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.BuiltInSkillDetailDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.BuiltInSkillDetailDto.Parser, new[]{ "Slug", "Name", "Description", "Version", "Enabled", "Metadata", "Source", "ContentHash", "Files", "FileCount", "TotalSizeBytes", "FilesTruncated", "LicenseFiles", "Body", "BodyTruncated", "BodySizeBytes" }, new[]{ "Version", "ContentHash" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetBuiltInSkillAvailabilityResultDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetBuiltInSkillAvailabilityResultDto.Parser, new[]{ "Slug", "Enabled", "Succeeded", "UserMessage", "DiagnosticMessage" }, new[]{ "UserMessage", "DiagnosticMessage" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetBuiltInSkillAvailabilityRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetBuiltInSkillAvailabilityRequestDto.Parser, new[]{ "Slug", "Enabled" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListUserSkillBasesRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListUserSkillBasesRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListUserSkillBasesResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListUserSkillBasesResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddUserSkillBaseRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddUserSkillBaseRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddUserSkillBaseResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddUserSkillBaseResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RemoveUserSkillBaseRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RemoveUserSkillBaseRequest.Parser, new[]{ "BaseId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RemoveUserSkillBaseResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RemoveUserSkillBaseResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RescanUserSkillBaseRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RescanUserSkillBaseRequest.Parser, new[]{ "BaseId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RescanUserSkillBaseResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RescanUserSkillBaseResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillBaseExcludedFoldersRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillBaseExcludedFoldersRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillBaseExcludedFoldersResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillBaseExcludedFoldersResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillEnabledRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillEnabledRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillEnabledResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillEnabledResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillBaseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillBaseDto.Parser, new[]{ "Id", "Label", "Path", "Status", "StatusReason", "StatusMessage", "Skills", "SkillsTruncated", "ExcludedFolders", "TotalSkills", "ReadySkills", "FailedSkills", "ScanIssues" }, new[]{ "StatusReason", "StatusMessage" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillBaseScanIssueDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillBaseScanIssueDto.Parser, new[]{ "Path", "Code" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillDto.Parser, new[]{ "Slug", "Name", "Description", "Enabled", "Status", "ConflictsWith", "Problems", "Id", "Path" }, new[]{ "Description", "ConflictsWith" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillProblemDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillProblemDto.Parser, new[]{ "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddUserSkillBaseRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddUserSkillBaseRequestDto.Parser, new[]{ "Path", "Label" }, new[]{ "Label" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillBaseListResultDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillBaseListResultDto.Parser, new[]{ "Succeeded", "UserMessage", "Bases" }, new[]{ "UserMessage" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillBaseResultDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UserSkillBaseResultDto.Parser, new[]{ "Succeeded", "UserMessage", "Base" }, new[]{ "UserMessage" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RemoveUserSkillBaseResultDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RemoveUserSkillBaseResultDto.Parser, new[]{ "Succeeded", "UserMessage", "BaseId" }, new[]{ "UserMessage" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillBaseExcludedFoldersRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillBaseExcludedFoldersRequestDto.Parser, new[]{ "BaseId", "Folders" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillEnabledRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillEnabledRequestDto.Parser, new[]{ "BaseId", "SkillSlug", "Enabled" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillEnabledResultDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetUserSkillEnabledResultDto.Parser, new[]{ "Succeeded", "UserMessage", "BaseId", "SkillSlug", "Enabled" }, new[]{ "UserMessage" }, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
