#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Community.V1 {

  /// <summary>Holder for reflection information generated from tallatia/community/v1/community_presets.proto</summary>
  public static class CommunityPresetsReflection {
    /// <summary>
    /// Holds the descriptor built in the static constructor; it is written only there and is never
    /// reassigned afterwards, so every read through Descriptor sees the same instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;
    /// <summary>
    /// The runtime runs the static constructor before the first access to this property, so a
    /// caller never sees the field before it is set. If that constructor throws, each later access
    /// raises TypeInitializationException instead of returning null.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      // Only returns the cached field; it does not rebuild or copy the descriptor.
      get { return descriptor; }
    }
    /// <summary>
    /// The runtime runs this at most once per application domain, even when several threads touch
    /// the class at the same time. The steps must stay in this order: decode the bytes first, then
    /// build the descriptor from them.
    /// </summary>
    static CommunityPresetsReflection() {
      // string.Concat joins the literal pieces with no separators before decoding, so splitting
      // the text across lines does not change the bytes. If the joined text is not valid base64,
      // Convert.FromBase64String throws FormatException, and that surfaces as a type
      // initialization failure on the first access to Descriptor.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Ci1oYWdpY29kZS9jb21tdW5pdHkvdjEvY29tbXVuaXR5X3ByZXNldHMucHJv",
            "dG8SFWhhZ2ljb2RlLmNvbW11bml0eS52MRofZ29vZ2xlL3Byb3RvYnVmL3Rp",
            "bWVzdGFtcC5wcm90byIdChtMaXN0Q29tbXVuaXR5UHJlc2V0c1JlcXVlc3Qi",
            "YwocTGlzdENvbW11bml0eVByZXNldHNSZXNwb25zZRJDCgZyZXN1bHQYASAB",
            "KAsyMy5oYWdpY29kZS5jb21tdW5pdHkudjEuTG9jYWxIYWdpVGFza0xpc3RS",
            "ZXNwb25zZUR0byJmCh1JbnN0YWxsQ29tbXVuaXR5UHJlc2V0UmVxdWVzdBJF",
            "CgRib2R5GAEgASgLMjcuaGFnaWNvZGUuY29tbXVuaXR5LnYxLkNvbW11bml0",
            "eVByZXNldEluc3RhbGxSZXF1ZXN0RHRvImwKHkluc3RhbGxDb21tdW5pdHlQ",
            "cmVzZXRSZXNwb25zZRJKCgZyZXN1bHQYASABKAsyOi5oYWdpY29kZS5jb21t",
            "dW5pdHkudjEuQ29tbXVuaXR5UHJlc2V0T3BlcmF0aW9uUmVzcG9uc2VEdG8i",
            "fAogU2V0Q29tbXVuaXR5UHJlc2V0RW5hYmxlZFJlcXVlc3QSEQoJcHJlc2V0",
            "X2lkGAEgASgJEkUKBGJvZHkYAiABKAsyNy5oYWdpY29kZS5jb21tdW5pdHku",
            "djEuQ29tbXVuaXR5UHJlc2V0RW5hYmxlZFJlcXVlc3REdG8ibwohU2V0Q29t",
            "bXVuaXR5UHJlc2V0RW5hYmxlZFJlc3BvbnNlEkoKBnJlc3VsdBgBIAEoCzI6",
            "LmhhZ2ljb2RlLmNvbW11bml0eS52MS5Db21tdW5pdHlQcmVzZXRPcGVyYXRp",
            "b25SZXNwb25zZUR0byI0Ch9Vbmluc3RhbGxDb21tdW5pdHlQcmVzZXRSZXF1",
            "ZXN0EhEKCXByZXNldF9pZBgBIAEoCSJuCiBVbmluc3RhbGxDb21tdW5pdHlQ",
            "cmVzZXRSZXNwb25zZRJKCgZyZXN1bHQYASABKAsyOi5oYWdpY29kZS5jb21t",
            "dW5pdHkudjEuQ29tbXVuaXR5UHJlc2V0T3BlcmF0aW9uUmVzcG9uc2VEdG8i",
            "IAoeUmVmcmVzaENvbW11bml0eVByZXNldHNSZXF1ZXN0IiEKH1JlZnJlc2hD",
            "b21tdW5pdHlQcmVzZXRzUmVzcG9uc2UihwEKFkNvbW11bml0eVByZXNldFJp",
            "c2tEdG8SGQoRZGVjbGFyZXNfY29tbWFuZHMYASABKAgSFwoPZGVjbGFyZXNf",
            "c2tpbGxzGAIgASgIEhYKDmRlY2xhcmVzX2hvb2tzGAMgASgIEiEKGWRlY2xh",
            "cmVzX2NsaV9yZXF1aXJlbWVudHMYBCABKAgi2QQKGExvY2FsSGFnaVRhc2tM",
            "aXN0SXRlbUR0bxIRCglwcmVzZXRfaWQYASABKAkSFAoMZGlzcGxheV9uYW1l",
            "GAIgASgJEg8KB3ZlcnNpb24YAyABKAkSEwoLc291cmNlX2tpbmQYBCABKAkS",
            "GQoRaW5zdGFsbGF0aW9uX2tpbmQYBSABKAkSFwoPbWFuYWdlbWVudF9raW5k",
            "GAYgASgJEiAKGGlzX3Nlc3Npb25fY3JlYXRpb25fb25seRgHIAEoCBIPCgdl",
            "bmFibGVkGAggASgIEhQKDGlzX3JlbW92YWJsZRgJIAEoCBIRCglwdWJsaXNo",
            "ZXIYCiABKAkSHQoQc291cmNlX3JlZmVyZW5jZRgLIAEoCUgAiAEBEhsKDmFy",
            "Y2hpdmVfc2hhMjU2GAwgASgJSAGIAQESNAoQaW5zdGFsbGVkX2F0X3V0YxgN",
            "IAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASGgoScmVsYXRpdmVf",
            "ZGlyZWN0b3J5GA4gASgJEhgKC2Rlc2NyaXB0aW9uGA8gASgJSAKIAQESPAoF",
            "cmlza3MYECABKAsyLS5oYWdpY29kZS5jb21tdW5pdHkudjEuQ29tbXVuaXR5",
            "UHJlc2V0Umlza0R0bxIWCglzb3VyY2VfaWQYESABKAlIA4gBARIRCgRpY29u",
            "GBIgASgJSASIAQFCEwoRX3NvdXJjZV9yZWZlcmVuY2VCEQoPX2FyY2hpdmVf",
            "c2hhMjU2Qg4KDF9kZXNjcmlwdGlvbkIMCgpfc291cmNlX2lkQgcKBV9pY29u",
            "IloKHVByZXNldFRhc2tQbHVnaW5EaWFnbm9zdGljRHRvEgwKBGNvZGUYASAB",
            "KAkSDwoHbWVzc2FnZRgCIAEoCRIRCgRwYXRoGAMgASgJSACIAQFCBwoFX3Bh",
            "dGgiqQEKHExvY2FsSGFnaVRhc2tMaXN0UmVzcG9uc2VEdG8SPgoFaXRlbXMY",
            "ASADKAsyLy5oYWdpY29kZS5jb21tdW5pdHkudjEuTG9jYWxIYWdpVGFza0xp",
            "c3RJdGVtRHRvEkkKC2RpYWdub3N0aWNzGAIgAygLMjQuaGFnaWNvZGUuY29t",
            "bXVuaXR5LnYxLlByZXNldFRhc2tQbHVnaW5EaWFnbm9zdGljRHRvIqwDCh5D",
            "b21tdW5pdHlQcmVzZXRJbnN0YWxsYXRpb25EdG8SEQoJcHJlc2V0X2lkGAEg",
            "ASgJEhYKCW5hbWVzcGFjZRgCIAEoCUgAiAEBEg8KB3ZlcnNpb24YAyABKAkS",
            "EQoJcHVibGlzaGVyGAQgASgJEh0KEHNvdXJjZV9yZWZlcmVuY2UYBSABKAlI",
            "AYgBARIWCg5hcmNoaXZlX3NoYTI1NhgGIAEoCRI0ChBpbnN0YWxsZWRfYXRf",
            "dXRjGAcgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIaChJyZWxh",
            "dGl2ZV9kaXJlY3RvcnkYCCABKAkSDwoHZW5hYmxlZBgJIAEoCBI8CgVyaXNr",
            "cxgKIAEoCzItLmhhZ2ljb2RlLmNvbW11bml0eS52MS5Db21tdW5pdHlQcmVz",
            "ZXRSaXNrRHRvEhYKCXNvdXJjZV9pZBgLIAEoCUgCiAEBEhEKBGljb24YDCAB",
            "KAlIA4gBAUIMCgpfbmFtZXNwYWNlQhMKEV9zb3VyY2VfcmVmZXJlbmNlQgwK",
            "Cl9zb3VyY2VfaWRCBwoFX2ljb24ilAIKI0NvbW11bml0eVByZXNldE9wZXJh",
            "dGlvblJlc3BvbnNlRHRvEhEKCXN1Y2NlZWRlZBgBIAEoCBIWCglwcmVzZXRf",
            "aWQYAiABKAlIAIgBARISCgVlcnJvchgDIAEoCUgBiAEBEksKDGluc3RhbGxh",
            "dGlvbhgEIAEoCzI1LmhhZ2ljb2RlLmNvbW11bml0eS52MS5Db21tdW5pdHlQ",
            "cmVzZXRJbnN0YWxsYXRpb25EdG8SSQoLZGlhZ25vc3RpY3MYBSADKAsyNC5o",
            "YWdpY29kZS5jb21tdW5pdHkudjEuUHJlc2V0VGFza1BsdWdpbkRpYWdub3N0",
            "aWNEdG9CDAoKX3ByZXNldF9pZEIICgZfZXJyb3IisgIKIENvbW11bml0eVBy",
            "ZXNldEluc3RhbGxSZXF1ZXN0RHRvEhYKDmFyY2hpdmVfYmFzZTY0GAEgASgJ",
            "Eh8KEmV4cGVjdGVkX3ByZXNldF9pZBgCIAEoCUgAiAEBEh0KEGV4cGVjdGVk",
            "X3ZlcnNpb24YAyABKAlIAYgBARIcCg9leHBlY3RlZF9zaGEyNTYYBCABKAlI",
            "AogBARIWCglwdWJsaXNoZXIYBSABKAlIA4gBARIdChBzb3VyY2VfcmVmZXJl",
            "bmNlGAYgASgJSASIAQFCFQoTX2V4cGVjdGVkX3ByZXNldF9pZEITChFfZXhw",
            "ZWN0ZWRfdmVyc2lvbkISChBfZXhwZWN0ZWRfc2hhMjU2QgwKCl9wdWJsaXNo",
            "ZXJCEwoRX3NvdXJjZV9yZWZlcmVuY2UiMwogQ29tbXVuaXR5UHJlc2V0RW5h",
            "YmxlZFJlcXVlc3REdG8SDwoHZW5hYmxlZBgBIAEoCDLMBQoXQ29tbXVuaXR5",
            "UHJlc2V0c1NlcnZpY2USfwoUTGlzdENvbW11bml0eVByZXNldHMSMi5oYWdp",
            "Y29kZS5jb21tdW5pdHkudjEuTGlzdENvbW11bml0eVByZXNldHNSZXF1ZXN0",
            "GjMuaGFnaWNvZGUuY29tbXVuaXR5LnYxLkxpc3RDb21tdW5pdHlQcmVzZXRz",
            "UmVzcG9uc2UShQEKFkluc3RhbGxDb21tdW5pdHlQcmVzZXQSNC5oYWdpY29k",
            "ZS5jb21tdW5pdHkudjEuSW5zdGFsbENvbW11bml0eVByZXNldFJlcXVlc3Qa",
            "NS5oYWdpY29kZS5jb21tdW5pdHkudjEuSW5zdGFsbENvbW11bml0eVByZXNl",
            "dFJlc3BvbnNlEo4BChlTZXRDb21tdW5pdHlQcmVzZXRFbmFibGVkEjcuaGFn",
            "aWNvZGUuY29tbXVuaXR5LnYxLlNldENvbW11bml0eVByZXNldEVuYWJsZWRS",
            "ZXF1ZXN0GjguaGFnaWNvZGUuY29tbXVuaXR5LnYxLlNldENvbW11bml0eVBy",
            "ZXNldEVuYWJsZWRSZXNwb25zZRKLAQoYVW5pbnN0YWxsQ29tbXVuaXR5UHJl",
            "c2V0EjYuaGFnaWNvZGUuY29tbXVuaXR5LnYxLlVuaW5zdGFsbENvbW11bml0",
            "eVByZXNldFJlcXVlc3QaNy5oYWdpY29kZS5jb21tdW5pdHkudjEuVW5pbnN0",
            "YWxsQ29tbXVuaXR5UHJlc2V0UmVzcG9uc2USiAEKF1JlZnJlc2hDb21tdW5p",
            "dHlQcmVzZXRzEjUuaGFnaWNvZGUuY29tbXVuaXR5LnYxLlJlZnJlc2hDb21t",
            "dW5pdHlQcmVzZXRzUmVxdWVzdBo2LmhhZ2ljb2RlLmNvbW11bml0eS52MS5S",
            "ZWZyZXNoQ29tbXVuaXR5UHJlc2V0c1Jlc3BvbnNlQiuqAihQQ29kZS5IdHRw",
            "QXBpLkdycGNDb250cmFjdHMuQ29tbXVuaXR5LlYxYgZwcm90bzM="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListCommunityPresetsRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListCommunityPresetsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListCommunityPresetsResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListCommunityPresetsResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.InstallCommunityPresetRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.InstallCommunityPresetRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.InstallCommunityPresetResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.InstallCommunityPresetResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetCommunityPresetEnabledRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetCommunityPresetEnabledRequest.Parser, new[]{ "PresetId", "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetCommunityPresetEnabledResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetCommunityPresetEnabledResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UninstallCommunityPresetRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UninstallCommunityPresetRequest.Parser, new[]{ "PresetId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UninstallCommunityPresetResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UninstallCommunityPresetResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RefreshCommunityPresetsRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RefreshCommunityPresetsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RefreshCommunityPresetsResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RefreshCommunityPresetsResponse.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetRiskDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetRiskDto.Parser, new[]{ "DeclaresCommands", "DeclaresSkills", "DeclaresHooks", "DeclaresCliRequirements" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalCalreroTaskListItemDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalCalreroTaskListItemDto.Parser, new[]{ "PresetId", "DisplayName", "Version", "SourceKind", "InstallationKind", "ManagementKind", "IsSessionCreationOnly", "Enabled", "IsRemovable", "Publisher", "SourceReference", "ArchiveSha256", "InstalledAtUtc", "RelativeDirectory", "Description", "Risks", "SourceId", "Icon" }, new[]{ "SourceReference", "ArchiveSha256", "Description", "SourceId", "Icon" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.PresetTaskPluginDiagnosticDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.PresetTaskPluginDiagnosticDto.Parser, new[]{ "Code", "Message", "Path" }, new[]{ "Path" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalCalreroTaskListResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.LocalCalreroTaskListResponseDto.Parser, new[]{ "Items", "Diagnostics" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetInstallationDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetInstallationDto.Parser, new[]{ "PresetId", "Namespace", "Version", "Publisher", "SourceReference", "ArchiveSha256", "InstalledAtUtc", "RelativeDirectory", "Enabled", "Risks", "SourceId", "Icon" }, new[]{ "Namespace", "SourceReference", "SourceId", "Icon" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetOperationResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetOperationResponseDto.Parser, new[]{ "Succeeded", "PresetId", "Error", "Installation", "Diagnostics" }, new[]{ "PresetId", "Error" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetInstallRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetInstallRequestDto.Parser, new[]{ "ArchiveBase64", "ExpectedPresetId", "ExpectedVersion", "ExpectedSha256", "Publisher", "SourceReference" }, new[]{ "ExpectedPresetId", "ExpectedVersion", "ExpectedSha256", "Publisher", "SourceReference" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetEnabledRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetEnabledRequestDto.Parser, new[]{ "Enabled" }, null, null, null, null)
          }));
    }
  }
}

#endregion Designer generated code
