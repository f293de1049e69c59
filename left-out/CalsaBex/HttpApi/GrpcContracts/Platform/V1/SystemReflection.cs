#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1 {

  /// <summary>Holder for reflection information generated from tallatia/platform/v1/system.proto</summary>
  public static partial class SystemReflection {
    #region Descriptor
    /// <summary>
    /// Holds the descriptor that the static constructor below assigns. C# runs a static constructor
    /// before any static member is read, so outside code cannot see this field while it is still
    /// null. If the constructor throws instead, for example on malformed descriptor bytes or a
    /// dependency mismatch, the field is never set. The class then stays uninitialized for the rest
    /// of the process, and every later access to Descriptor throws TypeInitializationException
    /// rather than returning null.
    /// </summary>
    private static pbr::FileDescriptor descriptor;
    /// <summary>
    /// Each read returns the instance stored during type initialization, and there is no setter, so
    /// callers share it and cannot replace it. The first read forces this class to initialize. That
    /// in turn reads the Descriptor properties of StructReflection, TimestampReflection,
    /// VersionReflection and MagpieReflection, so those types initialize first. A failure in any of
    /// them surfaces here as a type initialization error.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      // A plain field read with no null check or lazy build, and none is needed: by the time any
      // thread can run this getter, the static constructor has finished. The getter does no work,
      // so repeated reads are cheap.
      get { return descriptor; }
    }
    /// <summary>
    /// Runs once, before the first access to any static member of this class, under a lock held by
    /// the runtime. Concurrent first readers of Descriptor therefore wait and then all see the
    /// finished value. Its two steps must stay in this order, because
    /// FileDescriptor.FromGeneratedCode parses the bytes decoded just before it. C# offers no retry
    /// for a static constructor, so an exception here leaves the class unusable for the life of the
    /// process.
    /// </summary>
    static SystemReflection() {
      // string.Concat joins the chunks with no separator, so splitting the text into fixed-width
      // pieces only affects layout; the bytes depend on every character and on the order of the
      // chunks. Convert.FromBase64String throws FormatException if the joined text has an invalid
      // character or a bad length, and that fails type initialization. The decoded bytes are a
      // serialized FileDescriptorProto. Its messages are matched by position to the CLR type list
      // below, so adding, removing or reordering a message in one but not the other breaks that
      // pairing.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiFoYWdpY29kZS9wbGF0Zm9ybS92MS9zeXN0ZW0ucHJvdG8SFGhhZ2ljb2Rl",
            "LnBsYXRmb3JtLnYxGhxnb29nbGUvcHJvdG9idWYvc3RydWN0LnByb3RvGh9n",
            "b29nbGUvcHJvdG9idWYvdGltZXN0YW1wLnByb3RvGiJoYWdpY29kZS9wbGF0",
            "Zm9ybS92MS92ZXJzaW9uLnByb3RvGh9oYWdpY29kZS9jb25maWcvdjEvbWFn",
            "cGllLnByb3RvIh0KG0dldENvbnRhaW5lclNldHRpbmdzUmVxdWVzdCJaChxH",
            "ZXRDb250YWluZXJTZXR0aW5nc1Jlc3BvbnNlEjoKBnJlc3VsdBgBIAEoCzIq",
            "LmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkNvbnRhaW5lclNldHRpbmdzRHRvIhoK",
            "GEdldERlcGxveW1lbnRJbmZvUmVxdWVzdCJUChlHZXREZXBsb3ltZW50SW5m",
            "b1Jlc3BvbnNlEjcKBnJlc3VsdBgBIAEoCzInLmhhZ2ljb2RlLnBsYXRmb3Jt",
            "LnYxLkRlcGxveW1lbnRJbmZvRHRvIjAKDkdldFRpcHNSZXF1ZXN0EhMKBmxv",
            "Y2FsZRgBIAEoCUgAiAEBQgkKB19sb2NhbGUiSAoPR2V0VGlwc1Jlc3BvbnNl",
            "EjUKBnJlc3VsdBgBIAEoCzIlLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLlRpcHNS",
            "ZXNwb25zZUR0byI0ChJHZXRQcm9tb3Rlc1JlcXVlc3QSEwoGbG9jYWxlGAEg",
            "ASgJSACIAQFCCQoHX2xvY2FsZSJQChNHZXRQcm9tb3Rlc1Jlc3BvbnNlEjkK",
            "BnJlc3VsdBgBIAEoCzIpLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLlByb21vdGVz",
            "UmVzcG9uc2VEdG8iHgocR2V0SGVyb1N5c3RlbVNldHRpbmdzUmVxdWVzdCJc",
            "Ch1HZXRIZXJvU3lzdGVtU2V0dGluZ3NSZXNwb25zZRI7CgZyZXN1bHQYASAB",
            "KAsyKy5oYWdpY29kZS5wbGF0Zm9ybS52MS5IZXJvU3lzdGVtU2V0dGluZ3NE",
            "dG8iXQoUQ29udGFpbmVyU2V0dGluZ3NEdG8SEAoIZGF0YV9kaXIYASABKAkS",
            "EgoKbW91bnRfcGF0aBgCIAEoCRIfChdmaXJzdF9ydW5fY2hlY2tfZW5hYmxl",
            "ZBgDIAEoCCI5CgtUaXBFbnRyeUR0bxIKCgJpZBgBIAEoCRIMCgR0ZXh0GAIg",
            "ASgJEhAKCGNhdGVnb3J5GAMgASgJIn4KD1RpcHNSZXNwb25zZUR0bxIWCg5z",
            "Y2hlbWFfdmVyc2lvbhgBIAEoCRIOCgZsb2NhbGUYAiABKAkSEgoKdXBkYXRl",
            "ZF9hdBgDIAEoCRIvCgR0aXBzGAQgAygLMiEuaGFnaWNvZGUucGxhdGZvcm0u",
            "djEuVGlwRW50cnlEdG8iPQoPUHJvbW90ZUltYWdlRHRvEgsKA3VybBgBIAEo",
            "CRINCgV3aWR0aBgCIAEoBRIOCgZoZWlnaHQYAyABKAUiqgEKDlByb21vdGVJ",
            "dGVtRHRvEgoKAmlkGAEgASgJEg0KBXRpdGxlGAIgASgJEhMKC2Rlc2NyaXB0",
            "aW9uGAMgASgJEhYKCWN0YV9sYWJlbBgEIAEoCUgAiAEBEgwKBGxpbmsYBSAB",
            "KAkSNAoFaW1hZ2UYBiABKAsyJS5oYWdpY29kZS5wbGF0Zm9ybS52MS5Qcm9t",
            "b3RlSW1hZ2VEdG9CDAoKX2N0YV9sYWJlbCJuChNQcm9tb3Rlc1Jlc3BvbnNl",
            "RHRvEg4KBmxvY2FsZRgBIAEoCRISCgp1cGRhdGVkX2F0GAIgASgJEjMKBWl0",
            "ZW1zGAMgAygLMiQuaGFnaWNvZGUucGxhdGZvcm0udjEuUHJvbW90ZUl0ZW1E",
            "dG8i7gEKD0FnZW50Q2xpSWNvbkR0bxIRCglhdmF0YXJfaWQYASABKAkSMgoO",
            "dXBkYXRlZF9hdF91dGMYAiABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0",
            "YW1wEloKFHByZXZpZXdfdXJsc19ieV9zaXplGAMgAygLMjwuaGFnaWNvZGUu",
            "cGxhdGZvcm0udjEuQWdlbnRDbGlJY29uRHRvLlByZXZpZXdVcmxzQnlTaXpl",
            "RW50cnkaOAoWUHJldmlld1VybHNCeVNpemVFbnRyeRILCgNrZXkYASABKAkS",
            "DQoFdmFsdWUYAiABKAk6AjgBIpUGChZIZXJvQWdlbnRDbGlTZXR0aW5nRHRv",
            "EgoKAmlkGAEgASgJEgwKBG5hbWUYAiABKAkSDgoGZmFtaWx5GAMgASgJEhEK",
            "BGljb24YBCABKAlIAIgBARIUCgxzb3VyY2VfbGFiZWwYBSABKAkSFQoNcHJv",
            "dmlkZXJfdHlwZRgGIAEoCRISCgpzb3J0X29yZGVyGAcgASgFEhQKDGlzX3Jl",
            "YWRfb25seRgIIAEoCBJfChJkZWZhdWx0X3BhcmFtZXRlcnMYCSADKAsyQy5o",
            "YWdpY29kZS5wbGF0Zm9ybS52MS5IZXJvQWdlbnRDbGlTZXR0aW5nRHRvLkRl",
            "ZmF1bHRQYXJhbWV0ZXJzRW50cnkSEgoKaXNfZW5hYmxlZBgKIAEoCBIPCgdp",
            "c19iZXRhGAsgASgIEhgKEGlzX2NsaV9hdmFpbGFibGUYDCABKAgSGAoLY2xp",
            "X3ZlcnNpb24YDSABKAlIAYgBARI6CgtjdXN0b21faWNvbhgOIAEoCzIlLmhh",
            "Z2ljb2RlLnBsYXRmb3JtLnYxLkFnZW50Q2xpSWNvbkR0bxIaChJzdXBwb3J0",
            "ZWRfZmVhdHVyZXMYDyADKAkSKAobYnVpbHRfaW5fc2tpbGxzX3JlYXNvbl9j",
            "b2RlGBAgASgJSAKIAQESJAoXaW1hZ2VfaW5wdXRfcmVhc29uX2NvZGUYESAB",
            "KAlIA4gBARIkChxtb2RlbF9pbWFnZV9pbnB1dHNfYXZhaWxhYmxlGBIgASgI",
            "ElAKEm1vZGVsX2ltYWdlX2lucHV0cxgTIAMoCzI0LmhhZ2ljb2RlLnBsYXRm",
            "b3JtLnYxLkhlcm9BZ2VudENsaU1vZGVsSW1hZ2VJbnB1dER0bxo4ChZEZWZh",
            "dWx0UGFyYW1ldGVyc0VudHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgCIAEo",
            "CToCOAFCBwoFX2ljb25CDgoMX2NsaV92ZXJzaW9uQh4KHF9idWlsdF9pbl9z",
            "a2lsbHNfcmVhc29uX2NvZGVCGgoYX2ltYWdlX2lucHV0X3JlYXNvbl9jb2Rl",
            "In0KHkhlcm9BZ2VudENsaU1vZGVsSW1hZ2VJbnB1dER0bxIQCghwcm92aWRl",
            "chgBIAEoCRIQCghtb2RlbF9pZBgCIAEoCRINCgVpbnB1dBgDIAEoCRIYCgty",
            "ZWFzb25fY29kZRgEIAEoCUgAiAEBQg4KDF9yZWFzb25fY29kZSJ/ChtIZXJv",
            "TW9kZWxGaWVsZENvbnN0cmFpbnREdG8SCwoDa2V5GAEgASgJEhMKC2lzX3Jl",
            "cXVpcmVkGAIgASgIEhQKDGlzX3JlYWRfb25seRgDIAEoCBIYCgtkZXNjcmlw",
            "dGlvbhgEIAEoCUgAiAEBQg4KDF9kZXNjcmlwdGlvbiKeBQoTSGVyb01vZGVs",
            "U2V0dGluZ0R0bxIKCgJpZBgBIAEoCRIMCgRuYW1lGAIgASgJEg4KBmZhbWls",
            "eRgDIAEoCRIUCgxhZ2VudF9jbGlfaWQYBCABKAkSGAoQYWdlbnRfY2xpX2Zh",
            "bWlseRgFIAEoCRIUCgdzdW1tYXJ5GAYgASgJSACIAQESEQoEaWNvbhgHIAEo",
            "CUgBiAEBEhQKDHNvdXJjZV9sYWJlbBgIIAEoCRISCgpzb3J0X29yZGVyGAkg",
            "ASgFEhYKDnN1cHBvcnRzX2ltYWdlGAogASgIEhQKDGlzX3JlYWRfb25seRgL",
            "IAEoCBITCgtpc19lZGl0YWJsZRgMIAEoCBIOCgZzb3VyY2UYDSABKAkSGgoS",
            "c291cmNlX3RlbXBsYXRlX2lkGA4gASgJEiMKG2NvbXBhdGlibGVfcHJpbWFy",
            "eV9mYW1pbGllcxgPIAMoCRJcChJkZWZhdWx0X3BhcmFtZXRlcnMYECADKAsy",
            "QC5oYWdpY29kZS5wbGF0Zm9ybS52MS5IZXJvTW9kZWxTZXR0aW5nRHRvLkRl",
            "ZmF1bHRQYXJhbWV0ZXJzRW50cnkSTAoRZmllbGRfY29uc3RyYWludHMYESAD",
            "KAsyMS5oYWdpY29kZS5wbGF0Zm9ybS52MS5IZXJvTW9kZWxGaWVsZENvbnN0",
            "cmFpbnREdG8SSwoTbWFncGllX2NhcGFiaWxpdGllcxgSIAEoCzIuLmhhZ2lj",
            "b2RlLmNvbmZpZy52MS5NYWdwaWVNb2RlbENhdGFsb2dFbnRyeUR0bxo4ChZE",
            "ZWZhdWx0UGFyYW1ldGVyc0VudHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgC",
            "IAEoCToCOAFCCgoIX3N1bW1hcnlCBwoFX2ljb24iyQIKEkhlcm9Nb2RlbEJy",
            "YW5jaER0bxIUCgxhZ2VudF9jbGlfaWQYASABKAkSFgoOYWdlbnRfY2xpX25h",
            "bWUYAiABKAkSGAoQYWdlbnRfY2xpX2ZhbWlseRgDIAEoCRJHChRzeXN0ZW1f",
            "ZGVmYXVsdF9pdGVtcxgEIAMoCzIpLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkhl",
            "cm9Nb2RlbFNldHRpbmdEdG8SPwoMY3VzdG9tX2l0ZW1zGAUgAygLMikuaGFn",
            "aWNvZGUucGxhdGZvcm0udjEuSGVyb01vZGVsU2V0dGluZ0R0bxIcChRtb2Rl",
            "bF9jYXRhbG9nX3NvdXJjZRgHIAEoCUoECAYQB0oECAgQCVIcdXNlX29tbmlf",
            "cm91dGVfbW9kZWxfY2F0YWxvZ1IZb21uaV9yb3V0ZV9jYXRhbG9nX3N0YXR1",
            "cyKRAQoRSGVyb1NvdWxQcmVzZXREdG8SCgoCaWQYASABKAkSFgoJbGFiZWxf",
            "a2V5GAIgASgJSACIAQESGAoLc3VtbWFyeV9rZXkYAyABKAlIAYgBARIMCgRz",
            "b3VsGAQgASgJEhIKCnNvcnRfb3JkZXIYBSABKAVCDAoKX2xhYmVsX2tleUIO",
            "Cgxfc3VtbWFyeV9rZXkidAoSSGVyb1RyYWl0UHJlc2V0RHRvEgoKAmlkGAEg",
            "ASgJEgwKBG5hbWUYAiABKAkSFAoHc3VtbWFyeRgDIAEoCUgAiAEBEg4KBnBy",
            "b21wdBgEIAEoCRISCgpzb3J0X29yZGVyGAUgASgFQgoKCF9zdW1tYXJ5ItMB",
            "ChVNb2RlbENhdGFsb2dTdGF0dXNEdG8SDgoGc291cmNlGAEgASgJEg8KB3Zl",
            "cnNpb24YAiABKAkSMAoMcHVibGlzaGVkX2F0GAMgASgLMhouZ29vZ2xlLnBy",
            "b3RvYnVmLlRpbWVzdGFtcBItCglsb2FkZWRfYXQYBCABKAsyGi5nb29nbGUu",
            "cHJvdG9idWYuVGltZXN0YW1wEhAKCGlzX3N0YWxlGAUgASgIEhcKCmxhc3Rf",
            "ZXJyb3IYBiABKAlIAIgBAUINCgtfbGFzdF9lcnJvciJhChxPcGVuQ29kZU1v",
            "ZGVsQ2F0YWxvZ0VudHJ5RHRvEhMKC3Byb3ZpZGVyX2lkGAEgASgJEhAKCG1v",
            "ZGVsX2lkGAIgASgJEhoKEnF1YWxpZmllZF9tb2RlbF9pZBgDIAEoCSLfAgod",
            "T3BlbkNvZGVNb2RlbENhdGFsb2dTdGF0dXNEdG8SQwoHZW50cmllcxgBIAMo",
            "CzIyLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLk9wZW5Db2RlTW9kZWxDYXRhbG9n",
            "RW50cnlEdG8SNQoRbGFzdF9hdHRlbXB0ZWRfYXQYAiABKAsyGi5nb29nbGUu",
            "cHJvdG9idWYuVGltZXN0YW1wEj4KGmxhc3Rfc3VjY2Vzc2Z1bF9yZWZyZXNo",
            "X2F0GAMgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIQCghpc19z",
            "dGFsZRgEIAEoCBIOCgZzb3VyY2UYBSABKAkSFwoKbGFzdF9lcnJvchgGIAEo",
            "CUgAiAEBEiAKE3JlZnJlc2hfZHVyYXRpb25fbXMYByABKAVIAYgBAUINCgtf",
            "bGFzdF9lcnJvckIWChRfcmVmcmVzaF9kdXJhdGlvbl9tcyL9BQoVSGVyb1N5",
            "c3RlbVNldHRpbmdzRHRvEkAKCmFnZW50X2NsaXMYASADKAsyLC5oYWdpY29k",
            "ZS5wbGF0Zm9ybS52MS5IZXJvQWdlbnRDbGlTZXR0aW5nRHRvEjkKBm1vZGVs",
            "cxgCIAMoCzIpLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkhlcm9Nb2RlbFNldHRp",
            "bmdEdG8SQAoObW9kZWxfYnJhbmNoZXMYAyADKAsyKC5oYWdpY29kZS5wbGF0",
            "Zm9ybS52MS5IZXJvTW9kZWxCcmFuY2hEdG8SYgoUY29tcGF0aWJpbGl0eV9t",
            "YXRyaXgYBCADKAsyRC5oYWdpY29kZS5wbGF0Zm9ybS52MS5IZXJvU3lzdGVt",
            "U2V0dGluZ3NEdG8uQ29tcGF0aWJpbGl0eU1hdHJpeEVudHJ5Ej8KDXRyYWl0",
            "X3ByZXNldHMYBSADKAsyKC5oYWdpY29kZS5wbGF0Zm9ybS52MS5IZXJvVHJh",
            "aXRQcmVzZXREdG8SPQoMc291bF9wcmVzZXRzGAYgAygLMicuaGFnaWNvZGUu",
            "cGxhdGZvcm0udjEuSGVyb1NvdWxQcmVzZXREdG8SQgoNbW9kZWxfY2F0YWxv",
            "ZxgHIAEoCzIrLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLk1vZGVsQ2F0YWxvZ1N0",
            "YXR1c0R0bxJUChdvcGVuX2NvZGVfbW9kZWxfY2F0YWxvZxgIIAEoCzIzLmhh",
            "Z2ljb2RlLnBsYXRmb3JtLnYxLk9wZW5Db2RlTW9kZWxDYXRhbG9nU3RhdHVz",
            "RHRvGlIKGENvbXBhdGliaWxpdHlNYXRyaXhFbnRyeRILCgNrZXkYASABKAkS",
            "JQoFdmFsdWUYAiABKAsyFi5nb29nbGUucHJvdG9idWYuVmFsdWU6AjgBSgQI",
            "CRAKSgQIChALSgQICxAMUhNvbW5pX3JvdXRlX3NldHRpbmdzUhJvbW5pX3Jv",
            "dXRlX3J1bnRpbWVSGG9tbmlfcm91dGVfbW9kZWxfY2F0YWxvZzLDBAoNU3lz",
            "dGVtU2VydmljZRJ9ChRHZXRDb250YWluZXJTZXR0aW5ncxIxLmhhZ2ljb2Rl",
            "LnBsYXRmb3JtLnYxLkdldENvbnRhaW5lclNldHRpbmdzUmVxdWVzdBoyLmhh",
            "Z2ljb2RlLnBsYXRmb3JtLnYxLkdldENvbnRhaW5lclNldHRpbmdzUmVzcG9u",
            "c2USdAoRR2V0RGVwbG95bWVudEluZm8SLi5oYWdpY29kZS5wbGF0Zm9ybS52",
            "MS5HZXREZXBsb3ltZW50SW5mb1JlcXVlc3QaLy5oYWdpY29kZS5wbGF0Zm9y",
            "bS52MS5HZXREZXBsb3ltZW50SW5mb1Jlc3BvbnNlElYKB0dldFRpcHMSJC5o",
            "YWdpY29kZS5wbGF0Zm9ybS52MS5HZXRUaXBzUmVxdWVzdBolLmhhZ2ljb2Rl",
            "LnBsYXRmb3JtLnYxLkdldFRpcHNSZXNwb25zZRJiCgtHZXRQcm9tb3RlcxIo",
            "LmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkdldFByb21vdGVzUmVxdWVzdBopLmhh",
            "Z2ljb2RlLnBsYXRmb3JtLnYxLkdldFByb21vdGVzUmVzcG9uc2USgAEKFUdl",
            "dEhlcm9TeXN0ZW1TZXR0aW5ncxIyLmhhZ2ljb2RlLnBsYXRmb3JtLnYxLkdl",
            "dEhlcm9TeXN0ZW1TZXR0aW5nc1JlcXVlc3QaMy5oYWdpY29kZS5wbGF0Zm9y",
            "bS52MS5HZXRIZXJvU3lzdGVtU2V0dGluZ3NSZXNwb25zZUIqqgInUENvZGUu",
            "SHR0cEFwaS5HcnBjQ29udHJhY3RzLlBsYXRmb3JtLlYxYgZwcm90bzM="));
      // FromGeneratedCode parses the bytes and links them to the four dependency descriptors. The
      // library checks these against the imports named in the bytes, so their count and order must
      // match. The outer GeneratedClrTypeInfo has no file-level enums or extensions and lists 28
      // messages in descriptor order. For each message, the first string array names the C#
      // properties for its fields by index, so renaming a property without updating its string
      // breaks reflective access to that field. A second array lists oneof names, each repeating a
      // property name as proto3 optional fields do. A trailing { null } marks one nested message
      // type with no CLR class of its own.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.StructReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.VersionReflection.Descriptor, global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetContainerSettingsRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetContainerSettingsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetContainerSettingsResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetContainerSettingsResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetDeploymentInfoRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetDeploymentInfoRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetDeploymentInfoResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetDeploymentInfoResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetTipsRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetTipsRequest.Parser, new[]{ "Locale" }, new[]{ "Locale" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetTipsResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetTipsResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetPromotesRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetPromotesRequest.Parser, new[]{ "Locale" }, new[]{ "Locale" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetPromotesResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetPromotesResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetHeroSystemSettingsRequest), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetHeroSystemSettingsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetHeroSystemSettingsResponse), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.GetHeroSystemSettingsResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ContainerSettingsDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ContainerSettingsDto.Parser, new[]{ "DataDir", "MountPath", "FirstRunCheckEnabled" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TipEntryDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TipEntryDto.Parser, new[]{ "Id", "Text", "Category" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TipsResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TipsResponseDto.Parser, new[]{ "SchemaVersion", "Locale", "UpdatedAt", "Tips" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.PromoteImageDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.PromoteImageDto.Parser, new[]{ "Url", "Width", "Height" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.PromoteItemDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.PromoteItemDto.Parser, new[]{ "Id", "Title", "Description", "CtaLabel", "Link", "Image" }, new[]{ "CtaLabel" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.PromotesResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.PromotesResponseDto.Parser, new[]{ "Locale", "UpdatedAt", "Items" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.AgentCliIconDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.AgentCliIconDto.Parser, new[]{ "AvatarId", "UpdatedAtUtc", "PreviewUrlsBySize" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroAgentCliSettingDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroAgentCliSettingDto.Parser, new[]{ "Id", "Name", "Family", "Icon", "SourceLabel", "ProviderType", "SortOrder", "IsReadOnly", "DefaultParameters", "IsEnabled", "IsBeta", "IsCliAvailable", "CliVersion", "CustomIcon", "SupportedFeatures", "BuiltInSkillsReasonCode", "ImageInputReasonCode", "ModelImageInputsAvailable", "ModelImageInputs" }, new[]{ "Icon", "CliVersion", "BuiltInSkillsReasonCode", "ImageInputReasonCode" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroAgentCliModelImageInputDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroAgentCliModelImageInputDto.Parser, new[]{ "Provider", "ModelId", "Input", "ReasonCode" }, new[]{ "ReasonCode" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelFieldConstraintDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelFieldConstraintDto.Parser, new[]{ "Key", "IsRequired", "IsReadOnly", "Description" }, new[]{ "Description" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelSettingDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelSettingDto.Parser, new[]{ "Id", "Name", "Family", "AgentCliId", "AgentCliFamily", "Summary", "Icon", "SourceLabel", "SortOrder", "SupportsImage", "IsReadOnly", "IsEditable", "Source", "SourceTemplateId", "CompatiblePrimaryFamilies", "DefaultParameters", "FieldConstraints", "MagpieCapabilities" }, new[]{ "Summary", "Icon" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelBranchDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelBranchDto.Parser, new[]{ "AgentCliId", "AgentCliName", "AgentCliFamily", "SystemDefaultItems", "CustomItems", "ModelCatalogSource" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroSoulPresetDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroSoulPresetDto.Parser, new[]{ "Id", "LabelKey", "SummaryKey", "Soul", "SortOrder" }, new[]{ "LabelKey", "SummaryKey" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroTraitPresetDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroTraitPresetDto.Parser, new[]{ "Id", "Name", "Summary", "Prompt", "SortOrder" }, new[]{ "Summary" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ModelCatalogStatusDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ModelCatalogStatusDto.Parser, new[]{ "Source", "Version", "PublishedAt", "LoadedAt", "IsStale", "LastError" }, new[]{ "LastError" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.OpenCodeModelCatalogEntryDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.OpenCodeModelCatalogEntryDto.Parser, new[]{ "ProviderId", "ModelId", "QualifiedModelId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.OpenCodeModelCatalogStatusDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.OpenCodeModelCatalogStatusDto.Parser, new[]{ "Entries", "LastAttemptedAt", "LastSuccessfulRefreshAt", "IsStale", "Source", "LastError", "RefreshDurationMs" }, new[]{ "LastError", "RefreshDurationMs" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroSystemSettingsDto), global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroSystemSettingsDto.Parser, new[]{ "AgentClis", "Models", "ModelBranches", "CompatibilityMatrix", "TraitPresets", "SoulPresets", "ModelCatalog", "OpenCodeModelCatalog" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, })
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
