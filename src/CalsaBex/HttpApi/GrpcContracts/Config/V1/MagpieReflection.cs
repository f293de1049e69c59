#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace CalsaBex.HttpApi.GrpcContracts.Config.V1 {

  /// <summary>
  /// Holder for type registry.
  /// </summary>
  public static class MagpieReflection {
    #region Descriptor
    /// <summary>
    /// Backing store for Descriptor. It is assigned only in the static constructor and never
    /// changed after that, so every reader sees the same FileDescriptor instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Entry point for reflection over these contracts; through the FileDescriptor API a caller can
    /// look up the message types listed below by name or index. Reading it forces the static
    /// constructor to run first. If that constructor threw, every later read throws
    /// TypeInitializationException instead of returning null.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      // Needs no lock or null check. The runtime finishes the static constructor exactly once
      // before any thread can reach this getter.
      get { return descriptor; }
    }

    /// <summary>
    /// Runs in two steps whose order matters: the bytes must exist before the descriptor can be
    /// built from them. Building the descriptor reads the Descriptor properties of the Timestamp
    /// and Wrappers reflection classes, so those dependency descriptors are initialized before this
    /// one.
    /// </summary>
    static MagpieReflection() {
      // The decoded bytes are a serialized descriptor split into string chunks that are
      // concatenated before decoding. The chunks must stay a valid base64 encoding of a descriptor
      // that matches the type list below. A malformed string makes Convert.FromBase64String throw
      // FormatException, which surfaces as a TypeInitializationException on first use of the
      // class.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Ch9oYWdpY29kZS9jb25maWcvdjEvbWFncGllLnByb3RvEhJoYWdpY29kZS5j",
            "b25maWcudjEaH2dvb2dsZS9wcm90b2J1Zi90aW1lc3RhbXAucHJvdG8aHmdv",
            "b2dsZS9wcm90b2J1Zi93cmFwcGVycy5wcm90byIfCh1HZXRNYWdwaWVDb25m",
            "aWd1cmF0aW9uUmVxdWVzdCJjCh5HZXRNYWdwaWVDb25maWd1cmF0aW9uUmVz",
            "cG9uc2USQQoGcmVzdWx0GAEgASgLMjEuaGFnaWNvZGUuY29uZmlnLnYxLk1h",
            "Z3BpZVNlcnZpY2VDb25maWd1cmF0aW9uRHRvImUKHlNhdmVNYWdwaWVDb25m",
            "aWd1cmF0aW9uUmVxdWVzdBJDCgRib2R5GAEgASgLMjUuaGFnaWNvZGUuY29u",
            "ZmlnLnYxLlNhdmVNYWdwaWVTZXJ2aWNlQ29uZmlndXJhdGlvbkR0byJkCh9T",
            "YXZlTWFncGllQ29uZmlndXJhdGlvblJlc3BvbnNlEkEKBnJlc3VsdBgBIAEo",
            "CzIxLmhhZ2ljb2RlLmNvbmZpZy52MS5NYWdwaWVTZXJ2aWNlQ29uZmlndXJh",
            "dGlvbkR0byIdChtUZXN0TWFncGllQ29ubmVjdGlvblJlcXVlc3QiYQocVGVz",
            "dE1hZ3BpZUNvbm5lY3Rpb25SZXNwb25zZRJBCgZyZXN1bHQYASABKAsyMS5o",
            "YWdpY29kZS5jb25maWcudjEuTWFncGllQ29ubmVjdGlvblRlc3RSZXN1bHRE",
            "dG8iLQoWR2V0TWFncGllU3RhdHVzUmVxdWVzdBITCgtleGVjdXRvcl9pZBgB",
            "IAEoCSJWChdHZXRNYWdwaWVTdGF0dXNSZXNwb25zZRI7CgZyZXN1bHQYASAB",
            "KAsyKy5oYWdpY29kZS5jb25maWcudjEuTWFncGllRXhlY3V0b3JTdGF0dXNE",
            "dG8iZAoXR2V0TWFncGllQ2F0YWxvZ1JlcXVlc3QSEwoLZXhlY3V0b3JfaWQY",
            "ASABKAkSHgoRc2VsZWN0ZWRfbW9kZWxfaWQYAiABKAlIAIgBAUIUChJfc2Vs",
            "ZWN0ZWRfbW9kZWxfaWQiVQoYR2V0TWFncGllQ2F0YWxvZ1Jlc3BvbnNlEjkK",
            "BnJlc3VsdBgBIAEoCzIpLmhhZ2ljb2RlLmNvbmZpZy52MS5NYWdwaWVNb2Rl",
            "bENhdGFsb2dEdG8icgobUmVmcmVzaE1hZ3BpZUNhdGFsb2dSZXF1ZXN0EhMK",
            "C2V4ZWN1dG9yX2lkGAEgASgJEj4KBGJvZHkYAiABKAsyMC5oYWdpY29kZS5j",
            "b25maWcudjEuUmVmcmVzaE1hZ3BpZU1vZGVsQ2F0YWxvZ0R0byJZChxSZWZy",
            "ZXNoTWFncGllQ2F0YWxvZ1Jlc3BvbnNlEjkKBnJlc3VsdBgBIAEoCzIpLmhh",
            "Z2ljb2RlLmNvbmZpZy52MS5NYWdwaWVNb2RlbENhdGFsb2dEdG8ijAEKHU1h",
            "Z3BpZVNlcnZpY2VDb25maWd1cmF0aW9uRHRvEhUKCGJhc2VfdXJsGAEgASgJ",
            "SACIAQESEwoLaGFzX2FwaV9rZXkYAiABKAgSMgoOdXBkYXRlZF9hdF91dGMY",
            "AyABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wQgsKCV9iYXNlX3Vy",
            "bCKNAQohU2F2ZU1hZ3BpZVNlcnZpY2VDb25maWd1cmF0aW9uRHRvEhUKCGJh",
            "c2VfdXJsGAEgASgJSACIAQESLQoHYXBpX2tleRgCIAEoCzIcLmdvb2dsZS5w",
            "cm90b2J1Zi5TdHJpbmdWYWx1ZRIVCg1jbGVhcl9hcGlfa2V5GAMgASgIQgsK",
            "CV9iYXNlX3VybCL+AgoXTWFncGllRXhlY3V0b3JTdGF0dXNEdG8SEwoLZXhl",
            "Y3V0b3JfaWQYASABKAkSEQoJc3VwcG9ydGVkGAIgASgIEg4KBnN0YXR1cxgD",
            "IAEoCRIRCgljb25uZWN0ZWQYBCABKAgSHAoPbWFncGllX2FnZW50X2lkGAUg",
            "ASgJSACIAQESGQoMbWFncGllX21vZGVsGAYgASgJSAGIAQESHQoQY29uZmln",
            "X2ZpbGVfcGF0aBgHIAEoCUgCiAEBEiUKGGNvbmZpZ19wb2ludHNfYXRfZ2F0",
            "ZXdheRgIIAEoCEgDiAEBEg4KBnJlYXNvbhgJIAEoCRIyCg5jaGVja2VkX2F0",
            "X3V0YxgKIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXBCEgoQX21h",
            "Z3BpZV9hZ2VudF9pZEIPCg1fbWFncGllX21vZGVsQhMKEV9jb25maWdfZmls",
            "ZV9wYXRoQhsKGV9jb25maWdfcG9pbnRzX2F0X2dhdGV3YXki/wEKHU1hZ3Bp",
            "ZUNvbm5lY3Rpb25UZXN0UmVzdWx0RHRvEg4KBnN0YXR1cxgBIAEoCRIPCgdz",
            "dWNjZXNzGAIgASgIEhIKCmxhdGVuY3lfbXMYAyABKAUSHQoQaHR0cF9zdGF0",
            "dXNfY29kZRgEIAEoBUgAiAEBEhwKD3Rlc3RlZF9lbmRwb2ludBgFIAEoCUgB",
            "iAEBEg8KB21lc3NhZ2UYBiABKAkSHQoQYWNjZXNzX3BhdGhfaGludBgHIAEo",
            "CUgCiAEBQhMKEV9odHRwX3N0YXR1c19jb2RlQhIKEF90ZXN0ZWRfZW5kcG9p",
            "bnRCEwoRX2FjY2Vzc19wYXRoX2hpbnQipgIKGk1hZ3BpZU1vZGVsQ2F0YWxv",
            "Z0VudHJ5RHRvEgoKAmlkGAEgASgJEhQKDGRpc3BsYXlfbmFtZRgCIAEoCRIb",
            "Cg5jb250ZXh0X2xlbmd0aBgDIAEoBUgAiAEBEh4KEW1heF9vdXRwdXRfdG9r",
            "ZW5zGAQgASgFSAGIAQESEwoLaW1hZ2VfaW5wdXQYBSABKAkSFAoMdG9vbF9j",
            "YWxsaW5nGAYgASgJEhEKCXJlYXNvbmluZxgHIAEoCRIYChByZWFzb25pbmdf",
            "bGV2ZWxzGAggAygJEg4KBmxpc3RlZBgJIAEoCBIYChByZXF1ZXN0X3Zlcmlm",
            "aWVkGAogASgIQhEKD19jb250ZXh0X2xlbmd0aEIUChJfbWF4X291dHB1dF90",
            "b2tlbnMisQYKFU1hZ3BpZU1vZGVsQ2F0YWxvZ0R0bxITCgtleGVjdXRvcl9p",
            "ZBgBIAEoCRIRCglzdXBwb3J0ZWQYAiABKAgSGQoRY29ubmVjdGlvbl9zdGF0",
            "dXMYAyABKAkSFQoNY2F0YWxvZ19zdGF0ZRgEIAEoCRIVCghiYXNlX3VybBgF",
            "IAEoCUgAiAEBEhwKD21hZ3BpZV9hZ2VudF9pZBgGIAEoCUgBiAEBEj8KB2Vu",
            "dHJpZXMYByADKAsyLi5oYWdpY29kZS5jb25maWcudjEuTWFncGllTW9kZWxD",
            "YXRhbG9nRW50cnlEdG8SOQoVbGFzdF9hdHRlbXB0ZWRfYXRfdXRjGAggASgL",
            "MhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBJCCh5sYXN0X3N1Y2Nlc3Nm",
            "dWxfcmVmcmVzaF9hdF91dGMYCSABKAsyGi5nb29nbGUucHJvdG9idWYuVGlt",
            "ZXN0YW1wEhAKCGlzX3N0YWxlGAogASgIEhkKDHN0YWxlX3JlYXNvbhgLIAEo",
            "CUgCiAEBEh4KEWxhc3RfZmFpbHVyZV9raW5kGAwgASgJSAOIAQESJQoYbGFz",
            "dF9mYWlsdXJlX2Rlc2NyaXB0aW9uGA0gASgJSASIAQESIAoTcmVmcmVzaF9k",
            "dXJhdGlvbl9tcxgOIAEoBUgFiAEBEhkKEWNsaV9pbnN0YWxsX3N0YXRlGA8g",
            "ASgJEhcKD3JlYWR5X3RvX2xhdW5jaBgQIAEoCBIWCg5jYXRhbG9nX3NvdXJj",
            "ZRgRIAEoCRIbChN1cHN0cmVhbV9lbmFibGVtZW50GBIgASgJEhcKD3NlbGVj",
            "dGlvbl9zdGF0ZRgTIAEoCRIeChFzZWxlY3RlZF9tb2RlbF9pZBgUIAEoCUgG",
            "iAEBQgsKCV9iYXNlX3VybEISChBfbWFncGllX2FnZW50X2lkQg8KDV9zdGFs",
            "ZV9yZWFzb25CFAoSX2xhc3RfZmFpbHVyZV9raW5kQhsKGV9sYXN0X2ZhaWx1",
            "cmVfZGVzY3JpcHRpb25CFgoUX3JlZnJlc2hfZHVyYXRpb25fbXNCFAoSX3Nl",
            "bGVjdGVkX21vZGVsX2lkIlQKHFJlZnJlc2hNYWdwaWVNb2RlbENhdGFsb2dE",
            "dG8SHgoRc2VsZWN0ZWRfbW9kZWxfaWQYASABKAlIAIgBAUIUChJfc2VsZWN0",
            "ZWRfbW9kZWxfaWQy5gUKDU1hZ3BpZVNlcnZpY2USfwoWR2V0TWFncGllQ29u",
            "ZmlndXJhdGlvbhIxLmhhZ2ljb2RlLmNvbmZpZy52MS5HZXRNYWdwaWVDb25m",
            "aWd1cmF0aW9uUmVxdWVzdBoyLmhhZ2ljb2RlLmNvbmZpZy52MS5HZXRNYWdw",
            "aWVDb25maWd1cmF0aW9uUmVzcG9uc2USggEKF1NhdmVNYWdwaWVDb25maWd1",
            "cmF0aW9uEjIuaGFnaWNvZGUuY29uZmlnLnYxLlNhdmVNYWdwaWVDb25maWd1",
            "cmF0aW9uUmVxdWVzdBozLmhhZ2ljb2RlLmNvbmZpZy52MS5TYXZlTWFncGll",
            "Q29uZmlndXJhdGlvblJlc3BvbnNlEnkKFFRlc3RNYWdwaWVDb25uZWN0aW9u",
            "Ei8uaGFnaWNvZGUuY29uZmlnLnYxLlRlc3RNYWdwaWVDb25uZWN0aW9uUmVx",
            "dWVzdBowLmhhZ2ljb2RlLmNvbmZpZy52MS5UZXN0TWFncGllQ29ubmVjdGlv",
            "blJlc3BvbnNlEmoKD0dldE1hZ3BpZVN0YXR1cxIqLmhhZ2ljb2RlLmNvbmZp",
            "Zy52MS5HZXRNYWdwaWVTdGF0dXNSZXF1ZXN0GisuaGFnaWNvZGUuY29uZmln",
            "LnYxLkdldE1hZ3BpZVN0YXR1c1Jlc3BvbnNlEm0KEEdldE1hZ3BpZUNhdGFs",
            "b2cSKy5oYWdpY29kZS5jb25maWcudjEuR2V0TWFncGllQ2F0YWxvZ1JlcXVl",
            "c3QaLC5oYWdpY29kZS5jb25maWcudjEuR2V0TWFncGllQ2F0YWxvZ1Jlc3Bv",
            "bnNlEnkKFFJlZnJlc2hNYWdwaWVDYXRhbG9nEi8uaGFnaWNvZGUuY29uZmln",
            "LnYxLlJlZnJlc2hNYWdwaWVDYXRhbG9nUmVxdWVzdBowLmhhZ2ljb2RlLmNv",
            "bmZpZy52MS5SZWZyZXNoTWFncGllQ2F0YWxvZ1Jlc3BvbnNlQiiqAiVQQ29k",
            "ZS5IdHRwQXBpLkdycGNDb250cmFjdHMuQ29uZmlnLlYxYgZwcm90bzM="));
      // Parses the bytes and resolves them against the two dependency descriptors. The outer info
      // has null enum and extension lists, and its 19 nested entries are matched to the file's
      // top-level messages in order. Each entry gives the CLR type, its static Parser, property
      // names in field order and oneof names, with no nested enums, extensions or types. For
      // example, GetMagpieCatalogRequest lists ExecutorId and SelectedModelId, and SelectedModelId
      // again as a oneof. GetMagpieConfigurationRequest and TestMagpieConnectionRequest get no
      // property names. Reordering entries or renaming properties breaks this pairing.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieConfigurationRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieConfigurationRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieConfigurationResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieConfigurationResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.SaveMagpieConfigurationRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.SaveMagpieConfigurationRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.SaveMagpieConfigurationResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.SaveMagpieConfigurationResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TestMagpieConnectionRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TestMagpieConnectionRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TestMagpieConnectionResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TestMagpieConnectionResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieStatusRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieStatusRequest.Parser, new[]{ "ExecutorId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieStatusResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieStatusResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieCatalogRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieCatalogRequest.Parser, new[]{ "ExecutorId", "SelectedModelId" }, new[]{ "SelectedModelId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieCatalogResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetMagpieCatalogResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.RefreshMagpieCatalogRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.RefreshMagpieCatalogRequest.Parser, new[]{ "ExecutorId", "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.RefreshMagpieCatalogResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.RefreshMagpieCatalogResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieServiceConfigurationDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieServiceConfigurationDto.Parser, new[]{ "BaseUrl", "HasApiKey", "UpdatedAtUtc" }, new[]{ "BaseUrl" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.SaveMagpieServiceConfigurationDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.SaveMagpieServiceConfigurationDto.Parser, new[]{ "BaseUrl", "ApiKey", "ClearApiKey" }, new[]{ "BaseUrl" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieExecutorStatusDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieExecutorStatusDto.Parser, new[]{ "ExecutorId", "Supported", "Status", "Connected", "MagpieAgentId", "MagpieModel", "ConfigFilePath", "ConfigPointsAtGateway", "Reason", "CheckedAtUtc" }, new[]{ "MagpieAgentId", "MagpieModel", "ConfigFilePath", "ConfigPointsAtGateway" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieConnectionTestResultDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieConnectionTestResultDto.Parser, new[]{ "Status", "Success", "LatencyMs", "HttpStatusCode", "TestedEndpoint", "Message", "AccessPathHint" }, new[]{ "HttpStatusCode", "TestedEndpoint", "AccessPathHint" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieModelCatalogEntryDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieModelCatalogEntryDto.Parser, new[]{ "Id", "DisplayName", "ContextLength", "MaxOutputTokens", "ImageInput", "ToolCalling", "Reasoning", "ReasoningLevels", "Listed", "RequestVerified" }, new[]{ "ContextLength", "MaxOutputTokens" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieModelCatalogDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieModelCatalogDto.Parser, new[]{ "ExecutorId", "Supported", "ConnectionStatus", "CatalogState", "BaseUrl", "MagpieAgentId", "Entries", "LastAttemptedAtUtc", "LastSuccessfulRefreshAtUtc", "IsStale", "StaleReason", "LastFailureKind", "LastFailureDescription", "RefreshDurationMs", "CliInstallState", "ReadyToLaunch", "CatalogSource", "UpstreamEnablement", "SelectionState", "SelectedModelId" }, new[]{ "BaseUrl", "MagpieAgentId", "StaleReason", "LastFailureKind", "LastFailureDescription", "RefreshDurationMs", "SelectedModelId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.RefreshMagpieModelCatalogDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.RefreshMagpieModelCatalogDto.Parser, new[]{ "SelectedModelId" }, new[]{ "SelectedModelId" }, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
