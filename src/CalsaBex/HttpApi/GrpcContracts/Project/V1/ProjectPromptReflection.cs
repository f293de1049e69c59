#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
using wkt = global::Google.Protobuf.WellKnownTypes;
namespace CalsaBex.HttpApi.GrpcContracts.Project.V1 {

  /// <summary>Holder for reflection information generated from project/v1/project_prompt.proto</summary>
  public static class ProjectPromptReflection {

    #region Descriptor
    /// <summary>File descriptor for project/v1/project_prompt.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Needs no lock or null check. The CLR runs the static constructor before the first access
      // to any static member, so the field is already assigned by the time this getter reads it.
      get { return descriptor; }
    }
    /// <summary>
    /// Backing field written once by the static constructor and never reassigned. There is no
    /// setter, so every caller of Descriptor sees the same instance for the life of the process.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this constructor once per application domain and makes it thread-safe. If
    /// anything inside throws, such as malformed Base64 or a descriptor that cannot be built, the
    /// CLR wraps the error in a TypeInitializationException. Every later access to this class
    /// rethrows that exception instead of retrying.
    /// </summary>
    static ProjectPromptReflection() {
      // string.Concat rebuilds one continuous Base64 text from the chunks before decoding. The
      // chunks must stay in this order and unchanged, because any altered character or length
      // makes Convert.FromBase64String throw FormatException. A valid but different payload would
      // instead describe different messages than the type list below expects.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CihoYWdpY29kZS9wcm9qZWN0L3YxL3Byb2plY3RfcHJvbXB0LnByb3RvEhNo",
            "YWdpY29kZS5wcm9qZWN0LnYxGh9nb29nbGUvcHJvdG9idWYvdGltZXN0YW1w",
            "LnByb3RvIkwKGkdldFByb2plY3RUZXh0RmlsZXNSZXF1ZXN0EhIKCnByb2pl",
            "Y3RfaWQYASABKAkSEQoEcGF0aBgCIAEoCUgAiAEBQgcKBV9wYXRoIloKG0dl",
            "dFByb2plY3RUZXh0RmlsZXNSZXNwb25zZRI7CgZyZXN1bHQYASABKAsyKy5o",
            "YWdpY29kZS5wcm9qZWN0LnYxLlByb2plY3RUZXh0RmlsZUxpc3REdG8iLQoX",
            "R2V0UHJvbXB0TGlicmFyeVJlcXVlc3QSEgoKcHJvamVjdF9pZBgBIAEoCSJY",
            "ChhHZXRQcm9tcHRMaWJyYXJ5UmVzcG9uc2USPAoGcmVzdWx0GAEgASgLMiwu",
            "aGFnaWNvZGUucHJvamVjdC52MS5Qcm9qZWN0UHJvbXB0TGlicmFyeUR0byJ6",
            "ChFTYXZlUHJvbXB0UmVxdWVzdBISCgpwcm9qZWN0X2lkGAEgASgJEhEKCWZp",
            "bGVfbmFtZRgCIAEoCRI+CgRib2R5GAMgASgLMjAuaGFnaWNvZGUucHJvamVj",
            "dC52MS5TYXZlUHJvamVjdFByb21wdFJlcXVlc3REdG8iUgoSU2F2ZVByb21w",
            "dFJlc3BvbnNlEjwKBnJlc3VsdBgBIAEoCzIsLmhhZ2ljb2RlLnByb2plY3Qu",
            "djEuUHJvamVjdFByb21wdExpYnJhcnlEdG8iagoTRGVsZXRlUHJvbXB0UmVx",
            "dWVzdBISCgpwcm9qZWN0X2lkGAEgASgJEhEKCWZpbGVfbmFtZRgCIAEoCRIa",
            "Cg1leHBlY3RlZF9oYXNoGAMgASgJSACIAQFCEAoOX2V4cGVjdGVkX2hhc2gi",
            "VAoURGVsZXRlUHJvbXB0UmVzcG9uc2USPAoGcmVzdWx0GAEgASgLMiwuaGFn",
            "aWNvZGUucHJvamVjdC52MS5Qcm9qZWN0UHJvbXB0TGlicmFyeUR0byKAAQoc",
            "U2F2ZVByb21wdENvbGxlY3Rpb25zUmVxdWVzdBISCgpwcm9qZWN0X2lkGAEg",
            "ASgJEkwKBGJvZHkYAiABKAsyPi5oYWdpY29kZS5wcm9qZWN0LnYxLlJlcGxh",
            "Y2VQcm9qZWN0UHJvbXB0Q29sbGVjdGlvbnNSZXF1ZXN0RHRvIl0KHVNhdmVQ",
            "cm9tcHRDb2xsZWN0aW9uc1Jlc3BvbnNlEjwKBnJlc3VsdBgBIAEoCzIsLmhh",
            "Z2ljb2RlLnByb2plY3QudjEuUHJvamVjdFByb21wdExpYnJhcnlEdG8iLgoY",
            "U3luY1Byb21wdExpYnJhcnlSZXF1ZXN0EhIKCnByb2plY3RfaWQYASABKAki",
            "WQoZU3luY1Byb21wdExpYnJhcnlSZXNwb25zZRI8CgZyZXN1bHQYASABKAsy",
            "LC5oYWdpY29kZS5wcm9qZWN0LnYxLlByb2plY3RQcm9tcHRMaWJyYXJ5RHRv",
            "IpkBChdQcm9qZWN0VGV4dEZpbGVFbnRyeUR0bxIMCgRuYW1lGAEgASgJEhUK",
            "DXJlbGF0aXZlX3BhdGgYAiABKAkSDAoEa2luZBgDIAEoCRIRCgRzaXplGAQg",
            "ASgDSACIAQESLwoLbW9kaWZpZWRfYXQYBSABKAsyGi5nb29nbGUucHJvdG9i",
            "dWYuVGltZXN0YW1wQgcKBV9zaXplImUKFlByb2plY3RUZXh0RmlsZUxpc3RE",
            "dG8SDAoEcGF0aBgBIAEoCRI9CgdlbnRyaWVzGAIgAygLMiwuaGFnaWNvZGUu",
            "cHJvamVjdC52MS5Qcm9qZWN0VGV4dEZpbGVFbnRyeUR0byJyChpQcm9qZWN0",
            "UHJvbXB0Q29sbGVjdGlvbkR0bxIKCgJpZBgBIAEoCRINCgV0aXRsZRgCIAEo",
            "CRIYCgtkZXNjcmlwdGlvbhgDIAEoCUgAiAEBEg8KB3Byb21wdHMYBCADKAlC",
            "DgoMX2Rlc2NyaXB0aW9uIuYDChBQcm9qZWN0UHJvbXB0RHRvEhUKDXJlbGF0",
            "aXZlX3BhdGgYASABKAkSEQoJZmlsZV9uYW1lGAIgASgJEg0KBXRpdGxlGAMg",
            "ASgJEhgKC2Rlc2NyaXB0aW9uGAQgASgJSACIAQESFAoHdmVyc2lvbhgFIAEo",
            "CUgBiAEBEkUKCG1ldGFkYXRhGAYgAygLMjMuaGFnaWNvZGUucHJvamVjdC52",
            "MS5Qcm9qZWN0UHJvbXB0RHRvLk1ldGFkYXRhRW50cnkSFAoMZnJvbnRfbWF0",
            "dGVyGAcgASgJEgwKBGJvZHkYCCABKAkSFgoOYm9keV90cnVuY2F0ZWQYCSAB",
            "KAgSHwoSZnJvbnRfbWF0dGVyX2Vycm9yGAogASgJSAKIAQESFAoMaW5kZXhf",
            "c3RhdHVzGAsgASgJEgwKBGhhc2gYDCABKAkSDAoEc2l6ZRgNIAEoAxIvCgtt",
            "b2RpZmllZF9hdBgOIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXAa",
            "LwoNTWV0YWRhdGFFbnRyeRILCgNrZXkYASABKAkSDQoFdmFsdWUYAiABKAk6",
            "AjgBQg4KDF9kZXNjcmlwdGlvbkIKCghfdmVyc2lvbkIVChNfZnJvbnRfbWF0",
            "dGVyX2Vycm9yIrgCChdQcm9qZWN0UHJvbXB0TGlicmFyeUR0bxIOCgZmb2xk",
            "ZXIYASABKAkSDgoGZXhpc3RzGAIgASgIEhEKCXRydW5jYXRlZBgDIAEoCBIT",
            "CgtpbmRleF9zdGF0ZRgEIAEoCRIYCgtpbmRleF9lcnJvchgFIAEoCUgAiAEB",
            "EhIKCmluZGV4X2hhc2gYBiABKAkSRAoLY29sbGVjdGlvbnMYByADKAsyLy5o",
            "YWdpY29kZS5wcm9qZWN0LnYxLlByb2plY3RQcm9tcHRDb2xsZWN0aW9uRHRv",
            "EhkKEW1pc3NpbmdfZnJvbV9kaXNrGAggAygJEjYKB3Byb21wdHMYCSADKAsy",
            "JS5oYWdpY29kZS5wcm9qZWN0LnYxLlByb2plY3RQcm9tcHREdG9CDgoMX2lu",
            "ZGV4X2Vycm9yIm8KG1NhdmVQcm9qZWN0UHJvbXB0UmVxdWVzdER0bxIUCgxm",
            "cm9udF9tYXR0ZXIYASABKAkSDAoEYm9keRgCIAEoCRIaCg1leHBlY3RlZF9o",
            "YXNoGAMgASgJSACIAQFCEAoOX2V4cGVjdGVkX2hhc2giqwEKKVJlcGxhY2VQ",
            "cm9qZWN0UHJvbXB0Q29sbGVjdGlvbnNSZXF1ZXN0RHRvEkQKC2NvbGxlY3Rp",
            "b25zGAEgAygLMi8uaGFnaWNvZGUucHJvamVjdC52MS5Qcm9qZWN0UHJvbXB0",
            "Q29sbGVjdGlvbkR0bxIgChNleHBlY3RlZF9pbmRleF9oYXNoGAIgASgJSACI",
            "AQFCFgoUX2V4cGVjdGVkX2luZGV4X2hhc2gyuQUKFFByb2plY3RQcm9tcHRT",
            "ZXJ2aWNlEngKE0dldFByb2plY3RUZXh0RmlsZXMSLy5oYWdpY29kZS5wcm9q",
            "ZWN0LnYxLkdldFByb2plY3RUZXh0RmlsZXNSZXF1ZXN0GjAuaGFnaWNvZGUu",
            "cHJvamVjdC52MS5HZXRQcm9qZWN0VGV4dEZpbGVzUmVzcG9uc2USbwoQR2V0",
            "UHJvbXB0TGlicmFyeRIsLmhhZ2ljb2RlLnByb2plY3QudjEuR2V0UHJvbXB0",
            "TGlicmFyeVJlcXVlc3QaLS5oYWdpY29kZS5wcm9qZWN0LnYxLkdldFByb21w",
            "dExpYnJhcnlSZXNwb25zZRJdCgpTYXZlUHJvbXB0EiYuaGFnaWNvZGUucHJv",
            "amVjdC52MS5TYXZlUHJvbXB0UmVxdWVzdBonLmhhZ2ljb2RlLnByb2plY3Qu",
            "djEuU2F2ZVByb21wdFJlc3BvbnNlEmMKDERlbGV0ZVByb21wdBIoLmhhZ2lj",
            "b2RlLnByb2plY3QudjEuRGVsZXRlUHJvbXB0UmVxdWVzdBopLmhhZ2ljb2Rl",
            "LnByb2plY3QudjEuRGVsZXRlUHJvbXB0UmVzcG9uc2USfgoVU2F2ZVByb21w",
            "dENvbGxlY3Rpb25zEjEuaGFnaWNvZGUucHJvamVjdC52MS5TYXZlUHJvbXB0",
            "Q29sbGVjdGlvbnNSZXF1ZXN0GjIuaGFnaWNvZGUucHJvamVjdC52MS5TYXZl",
            "UHJvbXB0Q29sbGVjdGlvbnNSZXNwb25zZRJyChFTeW5jUHJvbXB0TGlicmFy",
            "eRItLmhhZ2ljb2RlLnByb2plY3QudjEuU3luY1Byb21wdExpYnJhcnlSZXF1",
            "ZXN0Gi4uaGFnaWNvZGUucHJvamVjdC52MS5TeW5jUHJvbXB0TGlicmFyeVJl",
            "c3BvbnNlQimqAiZQQ29kZS5IdHRwQXBpLkdycGNDb250cmFjdHMuUHJvamVj",
            "dC5WMWIGcHJvdG8z"));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectTextFilesRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectTextFilesRequest.Parser, new[]{ "ProjectId", "Path" }, new[]{ "Path" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectTextFilesResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectTextFilesResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetPromptLibraryRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetPromptLibraryRequest.Parser, new[]{ "ProjectId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetPromptLibraryResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.GetPromptLibraryResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SavePromptRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SavePromptRequest.Parser, new[]{ "ProjectId", "FileName", "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SavePromptResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SavePromptResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.DeletePromptRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.DeletePromptRequest.Parser, new[]{ "ProjectId", "FileName", "ExpectedHash" }, new[]{ "ExpectedHash" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.DeletePromptResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.DeletePromptResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SavePromptCollectionsRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SavePromptCollectionsRequest.Parser, new[]{ "ProjectId", "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SavePromptCollectionsResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SavePromptCollectionsResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SyncPromptLibraryRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SyncPromptLibraryRequest.Parser, new[]{ "ProjectId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SyncPromptLibraryResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SyncPromptLibraryResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectTextFileEntryDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectTextFileEntryDto.Parser, new[]{ "Name", "RelativePath", "Kind", "Size", "ModifiedAt" }, new[]{ "Size" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectTextFileListDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectTextFileListDto.Parser, new[]{ "Path", "Entries" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectPromptCollectionDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectPromptCollectionDto.Parser, new[]{ "Id", "Title", "Description", "Prompts" }, new[]{ "Description" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectPromptDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectPromptDto.Parser, new[]{ "RelativePath", "FileName", "Title", "Description", "Version", "Metadata", "FrontMatter", "Body", "BodyTruncated", "FrontMatterError", "IndexStatus", "Hash", "Size", "ModifiedAt" }, new[]{ "Description", "Version", "FrontMatterError" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectPromptLibraryDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectPromptLibraryDto.Parser, new[]{ "Folder", "Exists", "Truncated", "IndexState", "IndexError", "IndexHash", "Collections", "MissingFromDisk", "Prompts" }, new[]{ "IndexError" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SaveProjectPromptRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.SaveProjectPromptRequestDto.Parser, new[]{ "FrontMatter", "Body", "ExpectedHash" }, new[]{ "ExpectedHash" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ReplaceProjectPromptCollectionsRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ReplaceProjectPromptCollectionsRequestDto.Parser, new[]{ "Collections", "ExpectedIndexHash" }, new[]{ "ExpectedIndexHash" }, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
