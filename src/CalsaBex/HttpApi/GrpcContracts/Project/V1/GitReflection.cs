#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Project.V1 {
  #region Static class

  /// <summary>Holder for reflection information generated from tallatia/project/v1/git.proto</summary>
  public static class GitReflection {
    #region Descriptor
    /// <summary>File descriptor for tallatia/project/v1/git.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property is a static member access, so the runtime has already run the static
      // constructor and filled the field before the getter executes. Callers therefore never see
      // an unset descriptor on the normal path. If that constructor threw, every access here
      // throws TypeInitializationException instead, because the type stays unusable for the rest
      // of the process.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned in exactly one place, the static constructor below, and exposed read-only through
    /// Descriptor. Nothing else in this class writes it, so after type initialization it holds the
    /// same FileDescriptor instance for the life of the process.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once per process under the runtime's type-initialization lock, so concurrent first
    /// accesses to Descriptor do not build the descriptor twice. The order matters: the bytes must
    /// be decoded first. TimestampReflection.Descriptor must also be available before
    /// FromGeneratedCode runs, because the payload declares a dependency on the Timestamp type.
    /// Reading that property triggers the Timestamp descriptor's own static initialization first.
    /// Any exception raised here, such as a FormatException from bad base64 or a parse failure in
    /// the descriptor bytes, surfaces as a TypeInitializationException.
    /// </summary>
    static GitReflection() {
      // The fragments are joined in order into one base64 string and decoded into the serialized
      // descriptor that FromGeneratedCode parses. Splitting the text into fixed-length pieces only
      // keeps the source lines short. The pieces must stay byte-for-byte in this order, because
      // removing, editing or reordering any fragment changes the decoded bytes. That either makes
      // decoding fail or produces a descriptor that no longer matches the classes listed below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Ch1oYWdpY29kZS9wcm9qZWN0L3YxL2dpdC5wcm90bxITaGFnaWNvZGUucHJv",
            "amVjdC52MRofZ29vZ2xlL3Byb3RvYnVmL3RpbWVzdGFtcC5wcm90byLKAQoT",
            "R2V0R2l0U3RhdHVzUmVxdWVzdBIXCgpwcm9qZWN0X2lkGAEgASgJSACIAQES",
            "HAoPcmVwb3NpdG9yeV9wYXRoGAIgASgJSAGIAQESFQoNZm9yY2VfcmVmcmVz",
            "aBgDIAEoCBIlChhnaXRfYXV0b19yZWZyZXNoX2VuYWJsZWQYBCABKAhIAogB",
            "AUINCgtfcHJvamVjdF9pZEISChBfcmVwb3NpdG9yeV9wYXRoQhsKGV9naXRf",
            "YXV0b19yZWZyZXNoX2VuYWJsZWQiSQoUR2V0R2l0U3RhdHVzUmVzcG9uc2US",
            "MQoGcmVzdWx0GAEgASgLMiEuaGFnaWNvZGUucHJvamVjdC52MS5HaXRTdGF0",
            "dXNEdG8iKQoTR2V0R2l0QnJhbmNoUmVxdWVzdBISCgpwcm9qZWN0X2lkGAEg",
            "ASgJIkwKFEdldEdpdEJyYW5jaFJlc3BvbnNlEjQKBnJlc3VsdBgBIAEoCzIk",
            "LmhhZ2ljb2RlLnByb2plY3QudjEuR2l0QnJhbmNoUmVzdWx0IiAKHkdldFJl",
            "Y2VudENoYW5nZWRSZW1vdGVzUmVxdWVzdCJnCh9HZXRSZWNlbnRDaGFuZ2Vk",
            "UmVtb3Rlc1Jlc3BvbnNlEkQKBnJlc3VsdBgBIAEoCzI0LmhhZ2ljb2RlLnBy",
            "b2plY3QudjEuUmVjZW50Q2hhbmdlZFJlbW90ZXNSZXNwb25zZUR0byKCAQoT",
            "U3RhZ2VHaXRGaWxlUmVxdWVzdBIXCgpwcm9qZWN0X2lkGAEgASgJSACIAQES",
            "HAoPcmVwb3NpdG9yeV9wYXRoGAIgASgJSAGIAQESEQoJZmlsZV9wYXRoGAMg",
            "ASgJQg0KC19wcm9qZWN0X2lkQhIKEF9yZXBvc2l0b3J5X3BhdGgiUwoUU3Rh",
            "Z2VHaXRGaWxlUmVzcG9uc2USOwoGcmVzdWx0GAEgASgLMisuaGFnaWNvZGUu",
            "cHJvamVjdC52MS5HaXRGaWxlT3BlcmF0aW9uUmVzdWx0IoQBChVVbnN0YWdl",
            "R2l0RmlsZVJlcXVlc3QSFwoKcHJvamVjdF9pZBgBIAEoCUgAiAEBEhwKD3Jl",
            "cG9zaXRvcnlfcGF0aBgCIAEoCUgBiAEBEhEKCWZpbGVfcGF0aBgDIAEoCUIN",
            "CgtfcHJvamVjdF9pZEISChBfcmVwb3NpdG9yeV9wYXRoIlUKFlVuc3RhZ2VH",
            "aXRGaWxlUmVzcG9uc2USOwoGcmVzdWx0GAEgASgLMisuaGFnaWNvZGUucHJv",
            "amVjdC52MS5HaXRGaWxlT3BlcmF0aW9uUmVzdWx0InMKF1N0YWdlQWxsR2l0",
            "RmlsZXNSZXF1ZXN0EhcKCnByb2plY3RfaWQYASABKAlIAIgBARIcCg9yZXBv",
            "c2l0b3J5X3BhdGgYAiABKAlIAYgBAUINCgtfcHJvamVjdF9pZEISChBfcmVw",
            "b3NpdG9yeV9wYXRoIlIKGFN0YWdlQWxsR2l0RmlsZXNSZXNwb25zZRI2CgZy",
            "ZXN1bHQYASABKAsyJi5oYWdpY29kZS5wcm9qZWN0LnYxLkdpdFN0YWdlQWxs",
            "UmVzdWx0InUKGVVuc3RhZ2VBbGxHaXRGaWxlc1JlcXVlc3QSFwoKcHJvamVj",
            "dF9pZBgBIAEoCUgAiAEBEhwKD3JlcG9zaXRvcnlfcGF0aBgCIAEoCUgBiAEB",
            "Qg0KC19wcm9qZWN0X2lkQhIKEF9yZXBvc2l0b3J5X3BhdGgiVAoaVW5zdGFn",
            "ZUFsbEdpdEZpbGVzUmVzcG9uc2USNgoGcmVzdWx0GAEgASgLMiYuaGFnaWNv",
            "ZGUucHJvamVjdC52MS5HaXRTdGFnZUFsbFJlc3VsdCKkAQoQQ29tbWl0R2l0",
            "UmVxdWVzdBIXCgpwcm9qZWN0X2lkGAEgASgJSACIAQESHAoPcmVwb3NpdG9y",
            "eV9wYXRoGAIgASgJSAGIAQESNgoEYm9keRgDIAEoCzIoLmhhZ2ljb2RlLnBy",
            "b2plY3QudjEuR2l0Q29tbWl0UmVxdWVzdER0b0INCgtfcHJvamVjdF9pZEIS",
            "ChBfcmVwb3NpdG9yeV9wYXRoIk4KEUNvbW1pdEdpdFJlc3BvbnNlEjkKBnJl",
            "c3VsdBgBIAEoCzIpLmhhZ2ljb2RlLnByb2plY3QudjEuR2l0Q29tbWl0UmVz",
            "cG9uc2VEdG8iagoOUHVzaEdpdFJlcXVlc3QSFwoKcHJvamVjdF9pZBgBIAEo",
            "CUgAiAEBEhwKD3JlcG9zaXRvcnlfcGF0aBgCIAEoCUgBiAEBQg0KC19wcm9q",
            "ZWN0X2lkQhIKEF9yZXBvc2l0b3J5X3BhdGgiUAoPUHVzaEdpdFJlc3BvbnNl",
            "Ej0KBnJlc3VsdBgBIAEoCzItLmhhZ2ljb2RlLnByb2plY3QudjEuR2l0UmVt",
            "b3RlU3luY1Jlc3BvbnNlRHRvImoKDlB1bGxHaXRSZXF1ZXN0EhcKCnByb2pl",
            "Y3RfaWQYASABKAlIAIgBARIcCg9yZXBvc2l0b3J5X3BhdGgYAiABKAlIAYgB",
            "AUINCgtfcHJvamVjdF9pZEISChBfcmVwb3NpdG9yeV9wYXRoIlAKD1B1bGxH",
            "aXRSZXNwb25zZRI9CgZyZXN1bHQYASABKAsyLS5oYWdpY29kZS5wcm9qZWN0",
            "LnYxLkdpdFJlbW90ZVN5bmNSZXNwb25zZUR0byJVChNQdXNoR2l0QmF0Y2hS",
            "ZXF1ZXN0Ej4KBGJvZHkYASABKAsyMC5oYWdpY29kZS5wcm9qZWN0LnYxLkdp",
            "dEJhdGNoT3BlcmF0aW9uUmVxdWVzdER0byJaChRQdXNoR2l0QmF0Y2hSZXNw",
            "b25zZRJCCgZyZXN1bHQYASABKAsyMi5oYWdpY29kZS5wcm9qZWN0LnYxLkdp",
            "dEJhdGNoUmVtb3RlU3luY1Jlc3BvbnNlRHRvIlUKE1B1bGxHaXRCYXRjaFJl",
            "cXVlc3QSPgoEYm9keRgBIAEoCzIwLmhhZ2ljb2RlLnByb2plY3QudjEuR2l0",
            "QmF0Y2hPcGVyYXRpb25SZXF1ZXN0RHRvIloKFFB1bGxHaXRCYXRjaFJlc3Bv",
            "bnNlEkIKBnJlc3VsdBgBIAEoCzIyLmhhZ2ljb2RlLnByb2plY3QudjEuR2l0",
            "QmF0Y2hSZW1vdGVTeW5jUmVzcG9uc2VEdG8ibAoQUmViYXNlR2l0UmVxdWVz",
            "dBIXCgpwcm9qZWN0X2lkGAEgASgJSACIAQESHAoPcmVwb3NpdG9yeV9wYXRo",
            "GAIgASgJSAGIAQFCDQoLX3Byb2plY3RfaWRCEgoQX3JlcG9zaXRvcnlfcGF0",
            "aCJOChFSZWJhc2VHaXRSZXNwb25zZRI5CgZyZXN1bHQYASABKAsyKS5oYWdp",
            "Y29kZS5wcm9qZWN0LnYxLkdpdFJlYmFzZVJlc3BvbnNlRHRvIlcKFVJlYmFz",
            "ZUdpdEJhdGNoUmVxdWVzdBI+CgRib2R5GAEgASgLMjAuaGFnaWNvZGUucHJv",
            "amVjdC52MS5HaXRCYXRjaE9wZXJhdGlvblJlcXVlc3REdG8iWAoWUmViYXNl",
            "R2l0QmF0Y2hSZXNwb25zZRI+CgZyZXN1bHQYASABKAsyLi5oYWdpY29kZS5w",
            "cm9qZWN0LnYxLkdpdEJhdGNoUmViYXNlUmVzcG9uc2VEdG8iswIKDEdpdFN0",
            "YXR1c0R0bxIOCgZicmFuY2gYASABKAkSFwoKcmVtb3RlX3VybBgCIAEoCUgA",
            "iAEBEhgKC3JlbW90ZV9ob3N0GAMgASgJSAGIAQESHgoRaXNfZ2l0X2h1Yl9y",
            "ZW1vdGUYBCABKAhIAogBARIVCg1zdGF0dXNfc291cmNlGAUgASgJEh0KFXNl",
            "cnZlZF9zdGFsZV9zbmFwc2hvdBgGIAEoCBI0ChByZWZyZXNoZWRfYXRfdXRj",
            "GAcgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIfChdoYXNfdW5j",
            "b21taXR0ZWRfY2hhbmdlcxgIIAEoCEINCgtfcmVtb3RlX3VybEIOCgxfcmVt",
            "b3RlX2hvc3RCFAoSX2lzX2dpdF9odWJfcmVtb3RlIiEKD0dpdEJyYW5jaFJl",
            "c3VsdBIOCgZicmFuY2gYASABKAkinQEKFlJlY2VudENoYW5nZWRSZW1vdGVE",
            "dG8SEgoKcmVtb3RlX3VybBgBIAEoCRIUCgxkaXNwbGF5X25hbWUYAiABKAkS",
            "DAoEaG9zdBgDIAEoCRISCgppc19naXRfaHViGAQgASgIEjcKE2xhc3RfY2hh",
            "bmdlZF9hdF91dGMYBSABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1w",
            "Il0KH1JlY2VudENoYW5nZWRSZW1vdGVzUmVzcG9uc2VEdG8SOgoFaXRlbXMY",
            "ASADKAsyKy5oYWdpY29kZS5wcm9qZWN0LnYxLlJlY2VudENoYW5nZWRSZW1v",
            "dGVEdG8iKQoWR2l0RmlsZU9wZXJhdGlvblJlc3VsdBIPCgdzdWNjZXNzGAEg",
            "ASgIIjMKEUdpdFN0YWdlQWxsUmVzdWx0Eg8KB3N1Y2Nlc3MYASABKAgSDQoF",
            "Y291bnQYAiABKAUiyAEKFEdpdENvbW1pdFJlc3BvbnNlRHRvEg8KB3N1Y2Nl",
            "c3MYASABKAgSGAoLY29tbWl0X2hhc2gYAiABKAlIAIgBARIbCg5hY3R1YWxf",
            "bWVzc2FnZRgDIAEoCUgBiAEBEhcKD2NvX2F1dGhvcl9hZGRlZBgEIAEoCBIa",
            "Cg1lcnJvcl9tZXNzYWdlGAUgASgJSAKIAQFCDgoMX2NvbW1pdF9oYXNoQhEK",
            "D19hY3R1YWxfbWVzc2FnZUIQCg5fZXJyb3JfbWVzc2FnZSI/ChNHaXRDb21t",
            "aXRSZXF1ZXN0RHRvEg8KB21lc3NhZ2UYASABKAkSFwoHc2tpcF9jaRgCIAEo",
            "CFIGc2tpcENJIo0BChhHaXRSZW1vdGVTeW5jUmVzcG9uc2VEdG8SDwoHc3Vj",
            "Y2VzcxgBIAEoCBIRCglvcGVyYXRpb24YAiABKAkSEQoEY29kZRgDIAEoCUgA",
            "iAEBEg8KB21lc3NhZ2UYBCABKAkSFAoHZGV0YWlscxgFIAEoCUgBiAEBQgcK",
            "BV9jb2RlQgoKCF9kZXRhaWxzIr0BCh9HaXRCYXRjaFJlbW90ZVN5bmNJdGVt",
            "UmVzdWx0RHRvEhcKD3JlcG9zaXRvcnlfcGF0aBgBIAEoCRIOCgZzdGF0dXMY",
            "AiABKAkSDwoHc3VjY2VzcxgDIAEoCBIRCglvcGVyYXRpb24YBCABKAkSEQoE",
            "Y29kZRgFIAEoCUgAiAEBEg8KB21lc3NhZ2UYBiABKAkSFAoHZGV0YWlscxgH",
            "IAEoCUgBiAEBQgcKBV9jb2RlQgoKCF9kZXRhaWxzItIBCh1HaXRCYXRjaFJl",
            "bW90ZVN5bmNSZXNwb25zZUR0bxIRCglvcGVyYXRpb24YASABKAkSEwoLdG90",
            "YWxfY291bnQYAiABKAUSFQoNc3VjY2Vzc19jb3VudBgDIAEoBRIUCgxmYWls",
            "ZWRfY291bnQYBCABKAUSFQoNc2tpcHBlZF9jb3VudBgFIAEoBRJFCgdyZXN1",
            "bHRzGAYgAygLMjQuaGFnaWNvZGUucHJvamVjdC52MS5HaXRCYXRjaFJlbW90",
            "ZVN5bmNJdGVtUmVzdWx0RHRvIl8KG0dpdEJhdGNoT3BlcmF0aW9uUmVxdWVz",
            "dER0bxIXCgpwcm9qZWN0X2lkGAEgASgJSACIAQESGAoQcmVwb3NpdG9yeV9w",
            "YXRocxgCIAMoCUINCgtfcHJvamVjdF9pZCK8AgoUR2l0UmViYXNlUmVzcG9u",
            "c2VEdG8SDwoHc3VjY2VzcxgBIAEoCBIRCglvcGVyYXRpb24YAiABKAkSEQoE",
            "Y29kZRgDIAEoCUgAiAEBEg8KB21lc3NhZ2UYBCABKAkSFAoHZGV0YWlscxgF",
            "IAEoCUgBiAEBEhsKDmN1cnJlbnRfYnJhbmNoGAYgASgJSAKIAQESGgoNdGFy",
            "Z2V0X2JyYW5jaBgHIAEoCUgDiAEBEh8KF3JlbW90ZV9icmFuY2hfYXZhaWxh",
            "YmxlGAggASgIEhoKEndvcmtpbmdfdHJlZV9jbGVhbhgJIAEoCBIWCg5yZWJh",
            "c2VfYWJvcnRlZBgKIAEoCEIHCgVfY29kZUIKCghfZGV0YWlsc0IRCg9fY3Vy",
            "cmVudF9icmFuY2hCEAoOX3RhcmdldF9icmFuY2gi7AIKG0dpdEJhdGNoUmVi",
            "YXNlSXRlbVJlc3VsdER0bxIXCg9yZXBvc2l0b3J5X3BhdGgYASABKAkSDgoG",
            "c3RhdHVzGAIgASgJEg8KB3N1Y2Nlc3MYAyABKAgSEQoJb3BlcmF0aW9uGAQg",
            "ASgJEhEKBGNvZGUYBSABKAlIAIgBARIPCgdtZXNzYWdlGAYgASgJEhQKB2Rl",
            "dGFpbHMYByABKAlIAYgBARIbCg5jdXJyZW50X2JyYW5jaBgIIAEoCUgCiAEB",
            "EhoKDXRhcmdldF9icmFuY2gYCSABKAlIA4gBARIfChdyZW1vdGVfYnJhbmNo",
            "X2F2YWlsYWJsZRgKIAEoCBIaChJ3b3JraW5nX3RyZWVfY2xlYW4YCyABKAgS",
            "FgoOcmViYXNlX2Fib3J0ZWQYDCABKAhCBwoFX2NvZGVCCgoIX2RldGFpbHNC",
            "EQoPX2N1cnJlbnRfYnJhbmNoQhAKDl90YXJnZXRfYnJhbmNoIsoBChlHaXRC",
            "YXRjaFJlYmFzZVJlc3BvbnNlRHRvEhEKCW9wZXJhdGlvbhgBIAEoCRITCgt0",
            "b3RhbF9jb3VudBgCIAEoBRIVCg1zdWNjZXNzX2NvdW50GAMgASgFEhQKDGZh",
            "aWxlZF9jb3VudBgEIAEoBRIVCg1za2lwcGVkX2NvdW50GAUgASgFEkEKB3Jl",
            "c3VsdHMYBiADKAsyMC5oYWdpY29kZS5wcm9qZWN0LnYxLkdpdEJhdGNoUmVi",
            "YXNlSXRlbVJlc3VsdER0bzKuCwoKR2l0U2VydmljZRJjCgxHZXRHaXRTdGF0",
            "dXMSKC5oYWdpY29kZS5wcm9qZWN0LnYxLkdldEdpdFN0YXR1c1JlcXVlc3Qa",
            "KS5oYWdpY29kZS5wcm9qZWN0LnYxLkdldEdpdFN0YXR1c1Jlc3BvbnNlEmMK",
            "DEdldEdpdEJyYW5jaBIoLmhhZ2ljb2RlLnByb2plY3QudjEuR2V0R2l0QnJh",
            "bmNoUmVxdWVzdBopLmhhZ2ljb2RlLnByb2plY3QudjEuR2V0R2l0QnJhbmNo",
            "UmVzcG9uc2UShAEKF0dldFJlY2VudENoYW5nZWRSZW1vdGVzEjMuaGFnaWNv",
            "ZGUucHJvamVjdC52MS5HZXRSZWNlbnRDaGFuZ2VkUmVtb3Rlc1JlcXVlc3Qa",
            "NC5oYWdpY29kZS5wcm9qZWN0LnYxLkdldFJlY2VudENoYW5nZWRSZW1vdGVz",
            "UmVzcG9uc2USYwoMU3RhZ2VHaXRGaWxlEiguaGFnaWNvZGUucHJvamVjdC52",
            "MS5TdGFnZUdpdEZpbGVSZXF1ZXN0GikuaGFnaWNvZGUucHJvamVjdC52MS5T",
            "dGFnZUdpdEZpbGVSZXNwb25zZRJpCg5VbnN0YWdlR2l0RmlsZRIqLmhhZ2lj",
            "b2RlLnByb2plY3QudjEuVW5zdGFnZUdpdEZpbGVSZXF1ZXN0GisuaGFnaWNv",
            "ZGUucHJvamVjdC52MS5VbnN0YWdlR2l0RmlsZVJlc3BvbnNlEm8KEFN0YWdl",
            "QWxsR2l0RmlsZXMSLC5oYWdpY29kZS5wcm9qZWN0LnYxLlN0YWdlQWxsR2l0",
            "RmlsZXNSZXF1ZXN0Gi0uaGFnaWNvZGUucHJvamVjdC52MS5TdGFnZUFsbEdp",
            "dEZpbGVzUmVzcG9uc2USdQoSVW5zdGFnZUFsbEdpdEZpbGVzEi4uaGFnaWNv",
            "ZGUucHJvamVjdC52MS5VbnN0YWdlQWxsR2l0RmlsZXNSZXF1ZXN0Gi8uaGFn",
            "aWNvZGUucHJvamVjdC52MS5VbnN0YWdlQWxsR2l0RmlsZXNSZXNwb25zZRJa",
            "CglDb21taXRHaXQSJS5oYWdpY29kZS5wcm9qZWN0LnYxLkNvbW1pdEdpdFJl",
            "cXVlc3QaJi5oYWdpY29kZS5wcm9qZWN0LnYxLkNvbW1pdEdpdFJlc3BvbnNl",
            "ElQKB1B1c2hHaXQSIy5oYWdpY29kZS5wcm9qZWN0LnYxLlB1c2hHaXRSZXF1",
            "ZXN0GiQuaGFnaWNvZGUucHJvamVjdC52MS5QdXNoR2l0UmVzcG9uc2USVAoH",
            "UHVsbEdpdBIjLmhhZ2ljb2RlLnByb2plY3QudjEuUHVsbEdpdFJlcXVlc3Qa",
            "JC5oYWdpY29kZS5wcm9qZWN0LnYxLlB1bGxHaXRSZXNwb25zZRJjCgxQdXNo",
            "R2l0QmF0Y2gSKC5oYWdpY29kZS5wcm9qZWN0LnYxLlB1c2hHaXRCYXRjaFJl",
            "cXVlc3QaKS5oYWdpY29kZS5wcm9qZWN0LnYxLlB1c2hHaXRCYXRjaFJlc3Bv",
            "bnNlEmMKDFB1bGxHaXRCYXRjaBIoLmhhZ2ljb2RlLnByb2plY3QudjEuUHVs",
            "bEdpdEJhdGNoUmVxdWVzdBopLmhhZ2ljb2RlLnByb2plY3QudjEuUHVsbEdp",
            "dEJhdGNoUmVzcG9uc2USWgoJUmViYXNlR2l0EiUuaGFnaWNvZGUucHJvamVj",
            "dC52MS5SZWJhc2VHaXRSZXF1ZXN0GiYuaGFnaWNvZGUucHJvamVjdC52MS5S",
            "ZWJhc2VHaXRSZXNwb25zZRJpCg5SZWJhc2VHaXRCYXRjaBIqLmhhZ2ljb2Rl",
            "LnByb2plY3QudjEuUmViYXNlR2l0QmF0Y2hSZXF1ZXN0GisuaGFnaWNvZGUu",
            "cHJvamVjdC52MS5SZWJhc2VHaXRCYXRjaFJlc3BvbnNlQimqAiZQQ29kZS5I",
            "dHRwQXBpLkdycGNDb250cmFjdHMuUHJvamVjdC5WMWIGcHJvdG8z"));
      // Parses the bytes, resolves the Timestamp dependency and binds each message in the
      // descriptor to the CLR type at the same position in the array, so this list must follow the
      // message order in the payload. For every entry the arguments are the type, its parser, its
      // property names in field order, and its oneof names. The three nulls mean no nested enums,
      // extensions or nested types. The outer two nulls mean the file has no top-level enums or
      // extensions. Example: GetGitStatusRequest lists four properties but only three oneofs, so
      // ForceRefresh alone has no presence tracking. GetRecentChangedRemotesRequest passes null
      // because it declares no fields.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetGitStatusRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetGitStatusRequest.Parser, new[]{ "ProjectId", "RepositoryPath", "ForceRefresh", "GitAutoRefreshEnabled" }, new[]{ "ProjectId", "RepositoryPath", "GitAutoRefreshEnabled" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetGitStatusResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetGitStatusResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetGitBranchRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetGitBranchRequest.Parser, new[]{ "ProjectId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetGitBranchResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetGitBranchResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetRecentChangedRemotesRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetRecentChangedRemotesRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetRecentChangedRemotesResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetRecentChangedRemotesResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.StageGitFileRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.StageGitFileRequest.Parser, new[]{ "ProjectId", "RepositoryPath", "FilePath" }, new[]{ "ProjectId", "RepositoryPath" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.StageGitFileResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.StageGitFileResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.UnstageGitFileRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.UnstageGitFileRequest.Parser, new[]{ "ProjectId", "RepositoryPath", "FilePath" }, new[]{ "ProjectId", "RepositoryPath" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.UnstageGitFileResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.UnstageGitFileResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.StageAllGitFilesRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.StageAllGitFilesRequest.Parser, new[]{ "ProjectId", "RepositoryPath" }, new[]{ "ProjectId", "RepositoryPath" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.StageAllGitFilesResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.StageAllGitFilesResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.UnstageAllGitFilesRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.UnstageAllGitFilesRequest.Parser, new[]{ "ProjectId", "RepositoryPath" }, new[]{ "ProjectId", "RepositoryPath" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.UnstageAllGitFilesResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.UnstageAllGitFilesResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.CommitGitRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.CommitGitRequest.Parser, new[]{ "ProjectId", "RepositoryPath", "Body" }, new[]{ "ProjectId", "RepositoryPath" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.CommitGitResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.CommitGitResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PushGitRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PushGitRequest.Parser, new[]{ "ProjectId", "RepositoryPath" }, new[]{ "ProjectId", "RepositoryPath" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PushGitResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PushGitResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PullGitRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PullGitRequest.Parser, new[]{ "ProjectId", "RepositoryPath" }, new[]{ "ProjectId", "RepositoryPath" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PullGitResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PullGitResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PushGitBatchRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PushGitBatchRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PushGitBatchResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PushGitBatchResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PullGitBatchRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PullGitBatchRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PullGitBatchResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PullGitBatchResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RebaseGitRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RebaseGitRequest.Parser, new[]{ "ProjectId", "RepositoryPath" }, new[]{ "ProjectId", "RepositoryPath" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RebaseGitResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RebaseGitResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RebaseGitBatchRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RebaseGitBatchRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RebaseGitBatchResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RebaseGitBatchResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitStatusDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitStatusDto.Parser, new[]{ "Branch", "RemoteUrl", "RemoteHost", "IsGitHubRemote", "StatusSource", "ServedStaleSnapshot", "RefreshedAtUtc", "HasUncommittedChanges" }, new[]{ "RemoteUrl", "RemoteHost", "IsGitHubRemote" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBranchResult), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBranchResult.Parser, new[]{ "Branch" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RecentChangedRemoteDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RecentChangedRemoteDto.Parser, new[]{ "RemoteUrl", "DisplayName", "Host", "IsGitHub", "LastChangedAtUtc" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RecentChangedRemotesResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RecentChangedRemotesResponseDto.Parser, new[]{ "Items" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitFileOperationResult), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitFileOperationResult.Parser, new[]{ "Success" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitStageAllResult), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitStageAllResult.Parser, new[]{ "Success", "Count" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitCommitResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitCommitResponseDto.Parser, new[]{ "Success", "CommitHash", "ActualMessage", "CoAuthorAdded", "ErrorMessage" }, new[]{ "CommitHash", "ActualMessage", "ErrorMessage" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitCommitRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitCommitRequestDto.Parser, new[]{ "Message", "SkipCi" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitRemoteSyncResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitRemoteSyncResponseDto.Parser, new[]{ "Success", "Operation", "Code", "Message", "Details" }, new[]{ "Code", "Details" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBatchRemoteSyncItemResultDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBatchRemoteSyncItemResultDto.Parser, new[]{ "RepositoryPath", "Status", "Success", "Operation", "Code", "Message", "Details" }, new[]{ "Code", "Details" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBatchRemoteSyncResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBatchRemoteSyncResponseDto.Parser, new[]{ "Operation", "TotalCount", "SuccessCount", "FailedCount", "SkippedCount", "Results" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBatchOperationRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBatchOperationRequestDto.Parser, new[]{ "ProjectId", "RepositoryPaths" }, new[]{ "ProjectId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitRebaseResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitRebaseResponseDto.Parser, new[]{ "Success", "Operation", "Code", "Message", "Details", "CurrentBranch", "TargetBranch", "RemoteBranchAvailable", "WorkingTreeClean", "RebaseAborted" }, new[]{ "Code", "Details", "CurrentBranch", "TargetBranch" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBatchRebaseItemResultDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBatchRebaseItemResultDto.Parser, new[]{ "RepositoryPath", "Status", "Success", "Operation", "Code", "Message", "Details", "CurrentBranch", "TargetBranch", "RemoteBranchAvailable", "WorkingTreeClean", "RebaseAborted" }, new[]{ "Code", "Details", "CurrentBranch", "TargetBranch" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBatchRebaseResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GitBatchRebaseResponseDto.Parser, new[]{ "Operation", "TotalCount", "SuccessCount", "FailedCount", "SkippedCount", "Results" }, null, null, null, null)
          }));
    }
    #endregion
  }
  #endregion
}

#endregion Designer generated code
