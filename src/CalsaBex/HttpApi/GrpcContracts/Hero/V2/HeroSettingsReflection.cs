#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Hero.V2 {

  /// <summary>Holder for reflection information generated from tallatia/hero/v2/hero_settings.proto</summary>
  public static partial class HeroSettingsReflection {

    #region Descriptor
    /// <summary>File descriptor for tallatia/hero/v2/hero_settings.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field without checking it. The static constructor has finished before any
      // access, so this is never null after a successful build. If the build threw, each later
      // access rethrows a TypeInitializationException rather than returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Written once, by the static constructor below, and shared by every caller afterward. Message
    /// classes in this namespace reach their own descriptors through it, so it must be set before
    /// any of them is inspected.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this once per application domain, on first access to the class, and blocks
    /// other threads until it finishes. That makes the lazy build thread-safe without a lock. Any
    /// exception here leaves the type unusable for the rest of the process.
    /// </summary>
    static HeroSettingsReflection() {
      // The pieces are joined into one base64 string and decoded into the bytes of a serialized
      // FileDescriptorProto, which FromGeneratedCode parses. The split into short pieces only
      // keeps source lines manageable and has no effect on the result. A malformed string throws
      // FormatException here, inside the type initializer. If a message or field is added to or
      // removed from the schema, these bytes and the type table below must change together.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiRoYWdpY29kZS9oZXJvL3YyL2hlcm9fc2V0dGluZ3MucHJvdG8SEGhhZ2lj",
            "b2RlLmhlcm8udjIaHGdvb2dsZS9wcm90b2J1Zi9zdHJ1Y3QucHJvdG8aH2hh",
            "Z2ljb2RlL2NvbmZpZy92MS9tYWdwaWUucHJvdG8aG2hhZ2ljb2RlL2hlcm8v",
            "djEvaGVyby5wcm90bxokaGFnaWNvZGUvaGVyby92MS9oZXJvX3NldHRpbmdz",
            "LnByb3RvIvoFChNIZXJvTW9kZWxTZXR0aW5nRHRvEgoKAmlkGAEgASgJEgwK",
            "BG5hbWUYAiABKAkSDgoGZmFtaWx5GAMgASgJEhQKDGFnZW50X2NsaV9pZBgE",
            "IAEoCRIYChBhZ2VudF9jbGlfZmFtaWx5GAUgASgJEhQKB3N1bW1hcnkYBiAB",
            "KAlIAIgBARIRCgRpY29uGAcgASgJSAGIAQESFAoMc291cmNlX2xhYmVsGAgg",
            "ASgJEhIKCnNvcnRfb3JkZXIYCSABKAUSFAoMaXNfcmVhZF9vbmx5GAsgASgI",
            "EhMKC2lzX2VkaXRhYmxlGAwgASgIEg4KBnNvdXJjZRgNIAEoCRIaChJzb3Vy",
            "Y2VfdGVtcGxhdGVfaWQYDiABKAkSIwobY29tcGF0aWJsZV9wcmltYXJ5X2Zh",
            "bWlsaWVzGA8gAygJElgKEmRlZmF1bHRfcGFyYW1ldGVycxgQIAMoCzI8Lmhh",
            "Z2ljb2RlLmhlcm8udjIuSGVyb01vZGVsU2V0dGluZ0R0by5EZWZhdWx0UGFy",
            "YW1ldGVyc0VudHJ5EkgKEWZpZWxkX2NvbnN0cmFpbnRzGBEgAygLMi0uaGFn",
            "aWNvZGUuaGVyby52MS5IZXJvTW9kZWxGaWVsZENvbnN0cmFpbnREdG8SSwoT",
            "bWFncGllX2NhcGFiaWxpdGllcxgSIAEoCzIuLmhhZ2ljb2RlLmNvbmZpZy52",
            "MS5NYWdwaWVNb2RlbENhdGFsb2dFbnRyeUR0bxIdChBwcmVmZXJlbmNlX2dy",
            "b3VwGBMgASgJSAKIAQESHAoPcHJlZmVyZW5jZV9yYW5rGBQgASgFSAOIAQEa",
            "OAoWRGVmYXVsdFBhcmFtZXRlcnNFbnRyeRILCgNrZXkYASABKAkSDQoFdmFs",
            "dWUYAiABKAk6AjgBQgoKCF9zdW1tYXJ5QgcKBV9pY29uQhMKEV9wcmVmZXJl",
            "bmNlX2dyb3VwQhIKEF9wcmVmZXJlbmNlX3JhbmtKBAgKEAtSDnN1cHBvcnRz",
            "X2ltYWdlIsECChJIZXJvTW9kZWxCcmFuY2hEdG8SFAoMYWdlbnRfY2xpX2lk",
            "GAEgASgJEhYKDmFnZW50X2NsaV9uYW1lGAIgASgJEhgKEGFnZW50X2NsaV9m",
            "YW1pbHkYAyABKAkSQwoUc3lzdGVtX2RlZmF1bHRfaXRlbXMYBCADKAsyJS5o",
            "YWdpY29kZS5oZXJvLnYyLkhlcm9Nb2RlbFNldHRpbmdEdG8SOwoMY3VzdG9t",
            "X2l0ZW1zGAUgAygLMiUuaGFnaWNvZGUuaGVyby52Mi5IZXJvTW9kZWxTZXR0",
            "aW5nRHRvEhwKFG1vZGVsX2NhdGFsb2dfc291cmNlGAcgASgJSgQIBhAHSgQI",
            "CBAJUhx1c2Vfb21uaV9yb3V0ZV9tb2RlbF9jYXRhbG9nUhlvbW5pX3JvdXRl",
            "X2NhdGFsb2dfc3RhdHVzIt0FChVIZXJvU3lzdGVtU2V0dGluZ3NEdG8SPAoK",
            "YWdlbnRfY2xpcxgBIAMoCzIoLmhhZ2ljb2RlLmhlcm8udjEuSGVyb0FnZW50",
            "Q2xpU2V0dGluZ0R0bxI1CgZtb2RlbHMYAiADKAsyJS5oYWdpY29kZS5oZXJv",
            "LnYyLkhlcm9Nb2RlbFNldHRpbmdEdG8SPAoObW9kZWxfYnJhbmNoZXMYAyAD",
            "KAsyJC5oYWdpY29kZS5oZXJvLnYyLkhlcm9Nb2RlbEJyYW5jaER0bxJeChRj",
            "b21wYXRpYmlsaXR5X21hdHJpeBgEIAMoCzJALmhhZ2ljb2RlLmhlcm8udjIu",
            "SGVyb1N5c3RlbVNldHRpbmdzRHRvLkNvbXBhdGliaWxpdHlNYXRyaXhFbnRy",
            "eRI7Cg10cmFpdF9wcmVzZXRzGAUgAygLMiQuaGFnaWNvZGUuaGVyby52MS5I",
            "ZXJvVHJhaXRQcmVzZXREdG8SOQoMc291bF9wcmVzZXRzGAYgAygLMiMuaGFn",
            "aWNvZGUuaGVyby52MS5IZXJvU291bFByZXNldER0bxI+Cg1tb2RlbF9jYXRh",
            "bG9nGAcgASgLMicuaGFnaWNvZGUuaGVyby52MS5Nb2RlbENhdGFsb2dTdGF0",
            "dXNEdG8SUAoXb3Blbl9jb2RlX21vZGVsX2NhdGFsb2cYCCABKAsyLy5oYWdp",
            "Y29kZS5oZXJvLnYxLk9wZW5Db2RlTW9kZWxDYXRhbG9nU3RhdHVzRHRvGlIK",
            "GENvbXBhdGliaWxpdHlNYXRyaXhFbnRyeRILCgNrZXkYASABKAkSJQoFdmFs",
            "dWUYAiABKAsyFi5nb29nbGUucHJvdG9idWYuVmFsdWU6AjgBSgQICRAKSgQI",
            "ChALSgQICxAMUhNvbW5pX3JvdXRlX3NldHRpbmdzUhJvbW5pX3JvdXRlX3J1",
            "bnRpbWVSGG9tbmlfcm91dGVfbW9kZWxfY2F0YWxvZyL1AwoSQ3JlYXRlSGVy",
            "b01vZGVsRHRvEg8KAmlkGAEgASgJSACIAQESFAoMYWdlbnRfY2xpX2lkGAIg",
            "ASgJEgwKBG5hbWUYAyABKAkSEwoGZmFtaWx5GAQgASgJSAGIAQESFAoHc3Vt",
            "bWFyeRgFIAEoCUgCiAEBEhEKBGljb24YBiABKAlIA4gBARIZCgxzb3VyY2Vf",
            "bGFiZWwYByABKAlIBIgBARIXCgpzb3J0X29yZGVyGAggASgFSAWIAQESVwoS",
            "ZGVmYXVsdF9wYXJhbWV0ZXJzGAogAygLMjsuaGFnaWNvZGUuaGVyby52Mi5D",
            "cmVhdGVIZXJvTW9kZWxEdG8uRGVmYXVsdFBhcmFtZXRlcnNFbnRyeRJIChFm",
            "aWVsZF9jb25zdHJhaW50cxgLIAMoCzItLmhhZ2ljb2RlLmhlcm8udjEuSGVy",
            "b01vZGVsRmllbGRDb25zdHJhaW50RHRvGjgKFkRlZmF1bHRQYXJhbWV0ZXJz",
            "RW50cnkSCwoDa2V5GAEgASgJEg0KBXZhbHVlGAIgASgJOgI4AUIFCgNfaWRC",
            "CQoHX2ZhbWlseUIKCghfc3VtbWFyeUIHCgVfaWNvbkIPCg1fc291cmNlX2xh",
            "YmVsQg0KC19zb3J0X29yZGVySgQICRAKUg5zdXBwb3J0c19pbWFnZSK8AQoW",
            "SGVyb01vZGVsU3luY0ltcGFjdER0bxIQCghtb2RlbF9pZBgBIAEoCRIUCgxh",
            "Z2VudF9jbGlfaWQYAiABKAkSGwoTYWZmZWN0ZWRfaGVyb19jb3VudBgDIAEo",
            "BRIaChJza2lwcGVkX2hlcm9fY291bnQYBCABKAUSGQoRc2FtcGxlX2hlcm9f",
            "bmFtZXMYBSADKAkSFwoKc3luY190b2tlbhgGIAEoCUgAiAEBQg0KC19zeW5j",
            "X3Rva2VuIpQBChhVcGRhdGVIZXJvTW9kZWxSZXN1bHREdG8SOQoIc2V0dGlu",
            "Z3MYASABKAsyJy5oYWdpY29kZS5oZXJvLnYyLkhlcm9TeXN0ZW1TZXR0aW5n",
            "c0R0bxI9CgtzeW5jX2ltcGFjdBgCIAEoCzIoLmhhZ2ljb2RlLmhlcm8udjIu",
            "SGVyb01vZGVsU3luY0ltcGFjdER0byLdAwoSVXBkYXRlSGVyb01vZGVsRHRv",
            "EhQKDGFnZW50X2NsaV9pZBgBIAEoCRIMCgRuYW1lGAIgASgJEhMKBmZhbWls",
            "eRgDIAEoCUgAiAEBEhQKB3N1bW1hcnkYBCABKAlIAYgBARIRCgRpY29uGAUg",
            "ASgJSAKIAQESGQoMc291cmNlX2xhYmVsGAYgASgJSAOIAQESFwoKc29ydF9v",
            "cmRlchgHIAEoBUgEiAEBElcKEmRlZmF1bHRfcGFyYW1ldGVycxgJIAMoCzI7",
            "LmhhZ2ljb2RlLmhlcm8udjIuVXBkYXRlSGVyb01vZGVsRHRvLkRlZmF1bHRQ",
            "YXJhbWV0ZXJzRW50cnkSSAoRZmllbGRfY29uc3RyYWludHMYCiADKAsyLS5o",
            "YWdpY29kZS5oZXJvLnYxLkhlcm9Nb2RlbEZpZWxkQ29uc3RyYWludER0bxo4",
            "ChZEZWZhdWx0UGFyYW1ldGVyc0VudHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1",
            "ZRgCIAEoCToCOAFCCQoHX2ZhbWlseUIKCghfc3VtbWFyeUIHCgVfaWNvbkIP",
            "Cg1fc291cmNlX2xhYmVsQg0KC19zb3J0X29yZGVySgQICBAJUg5zdXBwb3J0",
            "c19pbWFnZSJMChZDcmVhdGVIZXJvTW9kZWxSZXF1ZXN0EjIKBGJvZHkYASAB",
            "KAsyJC5oYWdpY29kZS5oZXJvLnYyLkNyZWF0ZUhlcm9Nb2RlbER0byJSChdD",
            "cmVhdGVIZXJvTW9kZWxSZXNwb25zZRI3CgZyZXN1bHQYASABKAsyJy5oYWdp",
            "Y29kZS5oZXJvLnYyLkhlcm9TeXN0ZW1TZXR0aW5nc0R0byJeChZVcGRhdGVI",
            "ZXJvTW9kZWxSZXF1ZXN0EhAKCG1vZGVsX2lkGAEgASgJEjIKBGJvZHkYAiAB",
            "KAsyJC5oYWdpY29kZS5oZXJvLnYyLlVwZGF0ZUhlcm9Nb2RlbER0byJVChdV",
            "cGRhdGVIZXJvTW9kZWxSZXNwb25zZRI6CgZyZXN1bHQYASABKAsyKi5oYWdp",
            "Y29kZS5oZXJvLnYyLlVwZGF0ZUhlcm9Nb2RlbFJlc3VsdER0byJAChZEZWxl",
            "dGVIZXJvTW9kZWxSZXF1ZXN0EhAKCG1vZGVsX2lkGAEgASgJEhQKDGFnZW50",
            "X2NsaV9pZBgCIAEoCSJSChdEZWxldGVIZXJvTW9kZWxSZXNwb25zZRI3CgZy",
            "ZXN1bHQYASABKAsyJy5oYWdpY29kZS5oZXJvLnYyLkhlcm9TeXN0ZW1TZXR0",
            "aW5nc0R0bzLNAgoTSGVyb1NldHRpbmdzU2VydmljZRJmCg9DcmVhdGVIZXJv",
            "TW9kZWwSKC5oYWdpY29kZS5oZXJvLnYyLkNyZWF0ZUhlcm9Nb2RlbFJlcXVl",
            "c3QaKS5oYWdpY29kZS5oZXJvLnYyLkNyZWF0ZUhlcm9Nb2RlbFJlc3BvbnNl",
            "EmYKD1VwZGF0ZUhlcm9Nb2RlbBIoLmhhZ2ljb2RlLmhlcm8udjIuVXBkYXRl",
            "SGVyb01vZGVsUmVxdWVzdBopLmhhZ2ljb2RlLmhlcm8udjIuVXBkYXRlSGVy",
            "b01vZGVsUmVzcG9uc2USZgoPRGVsZXRlSGVyb01vZGVsEiguaGFnaWNvZGUu",
            "aGVyby52Mi5EZWxldGVIZXJvTW9kZWxSZXF1ZXN0GikuaGFnaWNvZGUuaGVy",
            "by52Mi5EZWxldGVIZXJvTW9kZWxSZXNwb25zZUImqgIjUENvZGUuSHR0cEFw",
            "aS5HcnBjQ29udHJhY3RzLkhlcm8uVjJiBnByb3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.StructReflection.Descriptor, global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieReflection.Descriptor, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroReflection.Descriptor, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroSettingsReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.HeroModelSettingDto), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.HeroModelSettingDto.Parser, new[]{ "Id", "Name", "Family", "AgentCliId", "AgentCliFamily", "Summary", "Icon", "SourceLabel", "SortOrder", "IsReadOnly", "IsEditable", "Source", "SourceTemplateId", "CompatiblePrimaryFamilies", "DefaultParameters", "FieldConstraints", "MagpieCapabilities", "PreferenceGroup", "PreferenceRank" }, new[]{ "Summary", "Icon", "PreferenceGroup", "PreferenceRank" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.HeroModelBranchDto), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.HeroModelBranchDto.Parser, new[]{ "AgentCliId", "AgentCliName", "AgentCliFamily", "SystemDefaultItems", "CustomItems", "ModelCatalogSource" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.HeroSystemSettingsDto), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.HeroSystemSettingsDto.Parser, new[]{ "AgentClis", "Models", "ModelBranches", "CompatibilityMatrix", "TraitPresets", "SoulPresets", "ModelCatalog", "OpenCodeModelCatalog" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.CreateHeroModelDto), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.CreateHeroModelDto.Parser, new[]{ "Id", "AgentCliId", "Name", "Family", "Summary", "Icon", "SourceLabel", "SortOrder", "DefaultParameters", "FieldConstraints" }, new[]{ "Id", "Family", "Summary", "Icon", "SourceLabel", "SortOrder" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.HeroModelSyncImpactDto), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.HeroModelSyncImpactDto.Parser, new[]{ "ModelId", "AgentCliId", "AffectedHeroCount", "SkippedHeroCount", "SampleHeroNames", "SyncToken" }, new[]{ "SyncToken" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.UpdateHeroModelResultDto), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.UpdateHeroModelResultDto.Parser, new[]{ "Settings", "SyncImpact" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.UpdateHeroModelDto), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.UpdateHeroModelDto.Parser, new[]{ "AgentCliId", "Name", "Family", "Summary", "Icon", "SourceLabel", "SortOrder", "DefaultParameters", "FieldConstraints" }, new[]{ "Family", "Summary", "Icon", "SourceLabel", "SortOrder" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.CreateHeroModelRequest), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.CreateHeroModelRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.CreateHeroModelResponse), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.CreateHeroModelResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.UpdateHeroModelRequest), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.UpdateHeroModelRequest.Parser, new[]{ "ModelId", "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.UpdateHeroModelResponse), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.UpdateHeroModelResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.DeleteHeroModelRequest), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.DeleteHeroModelRequest.Parser, new[]{ "ModelId", "AgentCliId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.DeleteHeroModelResponse), global::CalsaBex.HttpApi.GrpcContracts.Hero.V2.DeleteHeroModelResponse.Parser, new[]{ "Result" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
