#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
namespace CalsaBex.HttpApi.GrpcContracts.Config.V1 {

  /// <summary>
  /// 保存由 tallatia/config/v1/omniroute.proto 生成的反射信息。
  /// </summary>
  public static class OmnirouteReflection {

    /// <summary>File descriptor for tallatia/config/v1/omniroute.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The C# static-initialization rules guarantee the static constructor has finished before
      // this getter returns, so the value is already built on first access. If that constructor
      // threw, every access here throws TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Written exactly once, by the static constructor, and never reassigned. Readers therefore
    /// share a single descriptor instance across all threads without locking.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this constructor at most once, on the first touch of any static member, and
    /// blocks other threads until it completes. Any exception in decoding or descriptor building
    /// makes the whole class unusable for the life of the process.
    /// </summary>
    static OmnirouteReflection() {
      // The chunks are joined back to back by string.Concat into one base64 string.
      // Convert.FromBase64String then turns it into the serialized descriptor bytes. A stray
      // character, a dropped chunk or a reordered chunk either throws FormatException or yields
      // bytes that FromGeneratedCode rejects. So the literal has to be edited as a whole, never
      // piece by piece.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiJoYWdpY29kZS9jb25maWcvdjEvb21uaXJvdXRlLnByb3RvEhJoYWdpY29k",
            "ZS5jb25maWcudjEaH2dvb2dsZS9wcm90b2J1Zi90aW1lc3RhbXAucHJvdG8i",
            "HQobR2V0T21uaVJvdXRlU2V0dGluZ3NSZXF1ZXN0ImAKHEdldE9tbmlSb3V0",
            "ZVNldHRpbmdzUmVzcG9uc2USQAoGcmVzdWx0GAEgASgLMjAuaGFnaWNvZGUu",
            "Y29uZmlnLnYxLk9tbmlSb3V0ZVNldHRpbmdzUmVzcG9uc2VEdG8iXgoeVGVz",
            "dE9tbmlSb3V0ZUNvbm5lY3Rpb25SZXF1ZXN0EjwKBGJvZHkYASABKAsyLi5o",
            "YWdpY29kZS5jb25maWcudjEuVGVzdE9tbmlSb3V0ZUNvbm5lY3Rpb25EdG8i",
            "ZwofVGVzdE9tbmlSb3V0ZUNvbm5lY3Rpb25SZXNwb25zZRJECgZyZXN1bHQY",
            "ASABKAsyNC5oYWdpY29kZS5jb25maWcudjEuT21uaVJvdXRlQ29ubmVjdGlv",
            "blRlc3RSZXN1bHREdG8iOQogR2V0T21uaVJvdXRlU3RhdHVzU3VtbWFyeVJl",
            "cXVlc3QSFQoNZm9yY2VfcmVmcmVzaBgBIAEoCCJlCiFHZXRPbW5pUm91dGVT",
            "dGF0dXNTdW1tYXJ5UmVzcG9uc2USQAoGcmVzdWx0GAEgASgLMjAuaGFnaWNv",
            "ZGUuY29uZmlnLnYxLk9tbmlSb3V0ZVNldHRpbmdzUmVzcG9uc2VEdG8iGwoZ",
            "UmVjb25uZWN0T21uaVJvdXRlUmVxdWVzdCJeChpSZWNvbm5lY3RPbW5pUm91",
            "dGVSZXNwb25zZRJACgZyZXN1bHQYASABKAsyMC5oYWdpY29kZS5jb25maWcu",
            "djEuT21uaVJvdXRlU2V0dGluZ3NSZXNwb25zZUR0byIfCh1SZWZyZXNoT21u",
            "aVJvdXRlTW9kZWxzUmVxdWVzdCJkCh5SZWZyZXNoT21uaVJvdXRlTW9kZWxz",
            "UmVzcG9uc2USQgoGcmVzdWx0GAEgASgLMjIuaGFnaWNvZGUuY29uZmlnLnYx",
            "Lk9tbmlSb3V0ZU1vZGVsQ2F0YWxvZ1N0YXR1c0R0byJ0Ch1PbW5pUm91dGVN",
            "b2RlbENhdGFsb2dFbnRyeUR0bxITCgtwcm92aWRlcl9pZBgBIAEoCRIQCght",
            "b2RlbF9pZBgCIAEoCRIaChJxdWFsaWZpZWRfbW9kZWxfaWQYAyABKAkSEAoI",
            "b3duZWRfYnkYBCABKAkikwMKHk9tbmlSb3V0ZU1vZGVsQ2F0YWxvZ1N0YXR1",
            "c0R0bxJCCgdlbnRyaWVzGAEgAygLMjEuaGFnaWNvZGUuY29uZmlnLnYxLk9t",
            "bmlSb3V0ZU1vZGVsQ2F0YWxvZ0VudHJ5RHRvEjkKFWxhc3RfYXR0ZW1wdGVk",
            "X2F0X3V0YxgCIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASQgoe",
            "bGFzdF9zdWNjZXNzZnVsX3JlZnJlc2hfYXRfdXRjGAMgASgLMhouZ29vZ2xl",
            "LnByb3RvYnVmLlRpbWVzdGFtcBIQCghpc19zdGFsZRgEIAEoCBIOCgZzb3Vy",
            "Y2UYBSABKAkSFwoKbGFzdF9lcnJvchgGIAEoCUgAiAEBEiAKE3JlZnJlc2hf",
            "ZHVyYXRpb25fbXMYByABKAVIAYgBARIZCgxhcGlfZW5kcG9pbnQYCCABKAlI",
            "AogBAUINCgtfbGFzdF9lcnJvckIWChRfcmVmcmVzaF9kdXJhdGlvbl9tc0IP",
            "Cg1fYXBpX2VuZHBvaW50IqIDChlPbW5pUm91dGVSdW50aW1lU3RhdHVzRHRv",
            "Eg4KBnN0YXR1cxgBIAEoCRIfChJtYW5hZ2VkX3Byb2Nlc3NfaWQYAiABKAVI",
            "AIgBARI5ChVsYXN0X2F0dGVtcHRlZF9hdF91dGMYAyABKAsyGi5nb29nbGUu",
            "cHJvdG9idWYuVGltZXN0YW1wEjcKE2xhc3Rfc3RhcnRlZF9hdF91dGMYBCAB",
            "KAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEjcKE2xhc3RfaGVhbHRo",
            "eV9hdF91dGMYBSABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEhcK",
            "Cmxhc3RfZXJyb3IYBiABKAlIAYgBARIVCghiYXNlX3VybBgHIAEoCUgCiAEB",
            "EhQKDG93bnNfcnVudGltZRgIIAEoCBIbCg5zdGF0dXNfbWVzc2FnZRgJIAEo",
            "CUgDiAEBQhUKE19tYW5hZ2VkX3Byb2Nlc3NfaWRCDQoLX2xhc3RfZXJyb3JC",
            "CwoJX2Jhc2VfdXJsQhEKD19zdGF0dXNfbWVzc2FnZSKjAwoUT21uaVJvdXRl",
            "U2V0dGluZ3NEdG8SDwoHZW5hYmxlZBgBIAEoCBIfChdlbmFibGVkX21hbmFn",
            "ZWRfc3RhcnR1cBgCIAEoCBIZCgxhcGlfZW5kcG9pbnQYAyABKAlIAIgBARIT",
            "CgtoYXNfYXBpX2tleRgEIAEoCBIZCgxtYW5hZ2VkX3BvcnQYBSABKAVIAYgB",
            "ARJ0CiF1c2VfbW9kZWxfY2F0YWxvZ19ieV9hZ2VudF9jbGlfaWQYBiADKAsy",
            "SS5oYWdpY29kZS5jb25maWcudjEuT21uaVJvdXRlU2V0dGluZ3NEdG8uVXNl",
            "TW9kZWxDYXRhbG9nQnlBZ2VudENsaUlkRW50cnkSMgoOdXBkYXRlZF9hdF91",
            "dGMYByABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wGkIKIFVzZU1v",
            "ZGVsQ2F0YWxvZ0J5QWdlbnRDbGlJZEVudHJ5EgsKA2tleRgBIAEoCRINCgV2",
            "YWx1ZRgCIAEoCDoCOAFCDwoNX2FwaV9lbmRwb2ludEIPCg1fbWFuYWdlZF9w",
            "b3J0IuUBChxPbW5pUm91dGVTZXR0aW5nc1Jlc3BvbnNlRHRvEjoKCHNldHRp",
            "bmdzGAEgASgLMiguaGFnaWNvZGUuY29uZmlnLnYxLk9tbmlSb3V0ZVNldHRp",
            "bmdzRHRvEj4KB3J1bnRpbWUYAiABKAsyLS5oYWdpY29kZS5jb25maWcudjEu",
            "T21uaVJvdXRlUnVudGltZVN0YXR1c0R0bxJJCg1tb2RlbF9jYXRhbG9nGAMg",
            "ASgLMjIuaGFnaWNvZGUuY29uZmlnLnYxLk9tbmlSb3V0ZU1vZGVsQ2F0YWxv",
            "Z1N0YXR1c0R0byKIAQoaVGVzdE9tbmlSb3V0ZUNvbm5lY3Rpb25EdG8SGQoM",
            "YXBpX2VuZHBvaW50GAEgASgJSACIAQESFAoHYXBpX2tleRgCIAEoCUgBiAEB",
            "EhwKFGlnbm9yZV9zYXZlZF9hcGlfa2V5GAMgASgIQg8KDV9hcGlfZW5kcG9p",
            "bnRCCgoIX2FwaV9rZXkijwIKIE9tbmlSb3V0ZUNvbm5lY3Rpb25UZXN0UmVz",
            "dWx0RHRvEg8KB3N1Y2Nlc3MYASABKAgSDgoGc3RhdHVzGAIgASgJEhIKCmxh",
            "dGVuY3lfbXMYAyABKAUSGAoLbW9kZWxfY291bnQYBCABKAVIAIgBARIdChBo",
            "dHRwX3N0YXR1c19jb2RlGAUgASgFSAGIAQESHAoPdGVzdGVkX2VuZHBvaW50",
            "GAYgASgJSAKIAQESFQoNYXV0aGVudGljYXRlZBgHIAEoCBIPCgdtZXNzYWdl",
            "GAggASgJQg4KDF9tb2RlbF9jb3VudEITChFfaHR0cF9zdGF0dXNfY29kZUIS",
            "ChBfdGVzdGVkX2VuZHBvaW50MpMFChBPbW5pUm91dGVTZXJ2aWNlEnkKFEdl",
            "dE9tbmlSb3V0ZVNldHRpbmdzEi8uaGFnaWNvZGUuY29uZmlnLnYxLkdldE9t",
            "bmlSb3V0ZVNldHRpbmdzUmVxdWVzdBowLmhhZ2ljb2RlLmNvbmZpZy52MS5H",
            "ZXRPbW5pUm91dGVTZXR0aW5nc1Jlc3BvbnNlEoIBChdUZXN0T21uaVJvdXRl",
            "Q29ubmVjdGlvbhIyLmhhZ2ljb2RlLmNvbmZpZy52MS5UZXN0T21uaVJvdXRl",
            "Q29ubmVjdGlvblJlcXVlc3QaMy5oYWdpY29kZS5jb25maWcudjEuVGVzdE9t",
            "bmlSb3V0ZUNvbm5lY3Rpb25SZXNwb25zZRKIAQoZR2V0T21uaVJvdXRlU3Rh",
            "dHVzU3VtbWFyeRI0LmhhZ2ljb2RlLmNvbmZpZy52MS5HZXRPbW5pUm91dGVT",
            "dGF0dXNTdW1tYXJ5UmVxdWVzdBo1LmhhZ2ljb2RlLmNvbmZpZy52MS5HZXRP",
            "bW5pUm91dGVTdGF0dXNTdW1tYXJ5UmVzcG9uc2UScwoSUmVjb25uZWN0T21u",
            "aVJvdXRlEi0uaGFnaWNvZGUuY29uZmlnLnYxLlJlY29ubmVjdE9tbmlSb3V0",
            "ZVJlcXVlc3QaLi5oYWdpY29kZS5jb25maWcudjEuUmVjb25uZWN0T21uaVJv",
            "dXRlUmVzcG9uc2USfwoWUmVmcmVzaE9tbmlSb3V0ZU1vZGVscxIxLmhhZ2lj",
            "b2RlLmNvbmZpZy52MS5SZWZyZXNoT21uaVJvdXRlTW9kZWxzUmVxdWVzdBoy",
            "LmhhZ2ljb2RlLmNvbmZpZy52MS5SZWZyZXNoT21uaVJvdXRlTW9kZWxzUmVz",
            "cG9uc2VCKKoCJVBDb2RlLkh0dHBBcGkuR3JwY0NvbnRyYWN0cy5Db25maWcu",
            "VjFiBnByb3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetOmniRouteSettingsRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetOmniRouteSettingsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetOmniRouteSettingsResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetOmniRouteSettingsResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TestOmniRouteConnectionRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TestOmniRouteConnectionRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TestOmniRouteConnectionResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TestOmniRouteConnectionResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetOmniRouteStatusSummaryRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetOmniRouteStatusSummaryRequest.Parser, new[]{ "ForceRefresh" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetOmniRouteStatusSummaryResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.GetOmniRouteStatusSummaryResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.ReconnectOmniRouteRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.ReconnectOmniRouteRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.ReconnectOmniRouteResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.ReconnectOmniRouteResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.RefreshOmniRouteModelsRequest), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.RefreshOmniRouteModelsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.RefreshOmniRouteModelsResponse), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.RefreshOmniRouteModelsResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteModelCatalogEntryDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteModelCatalogEntryDto.Parser, new[]{ "ProviderId", "ModelId", "QualifiedModelId", "OwnedBy" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteModelCatalogStatusDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteModelCatalogStatusDto.Parser, new[]{ "Entries", "LastAttemptedAtUtc", "LastSuccessfulRefreshAtUtc", "IsStale", "Source", "LastError", "RefreshDurationMs", "ApiEndpoint" }, new[]{ "LastError", "RefreshDurationMs", "ApiEndpoint" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteRuntimeStatusDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteRuntimeStatusDto.Parser, new[]{ "Status", "ManagedProcessId", "LastAttemptedAtUtc", "LastStartedAtUtc", "LastHealthyAtUtc", "LastError", "BaseUrl", "OwnsRuntime", "StatusMessage" }, new[]{ "ManagedProcessId", "LastError", "BaseUrl", "StatusMessage" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteSettingsDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteSettingsDto.Parser, new[]{ "Enabled", "EnabledManagedStartup", "ApiEndpoint", "HasApiKey", "ManagedPort", "UseModelCatalogByAgentCliId", "UpdatedAtUtc" }, new[]{ "ApiEndpoint", "ManagedPort" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteSettingsResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteSettingsResponseDto.Parser, new[]{ "Settings", "Runtime", "ModelCatalog" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TestOmniRouteConnectionDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TestOmniRouteConnectionDto.Parser, new[]{ "ApiEndpoint", "ApiKey", "IgnoreSavedApiKey" }, new[]{ "ApiEndpoint", "ApiKey" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteConnectionTestResultDto), global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteConnectionTestResultDto.Parser, new[]{ "Success", "Status", "LatencyMs", "ModelCount", "HttpStatusCode", "TestedEndpoint", "Authenticated", "Message" }, new[]{ "ModelCount", "HttpStatusCode", "TestedEndpoint" }, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
