#pragma warning disable 1591, 0162, 1573, 0612, 8981
#region Designer generated code
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Community.V1 {

  /// <summary>Holder for reflection information generated from tallatia/community/v1/hagitask_sources.proto</summary>
  public static class HagitaskSourcesReflection {

    #region Descriptor
    /// <summary>
    /// Assigned once, by the static constructor, and never written again. There is no lazy fallback
    /// or retry, so every use of this class depends on that constructor finishing without an
    /// exception. If that constructor fails, the field is never observed in any state, null or
    /// otherwise, because the type itself becomes unusable.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Exposes the built descriptor. Through its MessageTypes list, callers reach a message
    /// descriptor, field accessors and a parser for each of the 21 CLR types registered in the
    /// static constructor. Because the type mapping is fixed at construction, renaming a registered
    /// class or property without updating the table breaks this lookup when the type is first
    /// initialized.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this getter first makes the runtime run the static constructor, so it returns a
      // fully built descriptor rather than null. If that constructor threw, this access and every
      // later one raise TypeInitializationException instead.
      get { return descriptor; }
    }
    /// <summary>
    /// The runtime runs this at most once, before the first access to any static member, and blocks
    /// other threads that race on that first access until it completes. No locking around
    /// descriptor is therefore needed, and no caller can see the field half-initialized.
    /// </summary>
    static HagitaskSourcesReflection() {
      // The literal pieces are joined in order before decoding; they are split only to keep lines
      // short. Editing, reordering or dropping any piece corrupts the bytes or the Base64 padding,
      // so FromBase64String throws FormatException. That exception escapes the static constructor
      // and surfaces as a type initialization failure on first use. The decoded bytes are the
      // serialized schema description that the library parses in the next step.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CixoYWdpY29kZS9jb21tdW5pdHkvdjEvaGFnaXRhc2tfc291cmNlcy5wcm90",
            "bxIVaGFnaWNvZGUuY29tbXVuaXR5LnYxIhwKGkxpc3RIYWdpVGFza1NvdXJj",
            "ZXNSZXF1ZXN0ImMKG0xpc3RIYWdpVGFza1NvdXJjZXNSZXNwb25zZRJECgZy",
            "ZXN1bHQYASABKAsyNC5oYWdpY29kZS5jb21tdW5pdHkudjEuSGFnaVRhc2tT",
            "b3VyY2VMaXN0UmVzcG9uc2VEdG8iXAoYQWRkSGFnaVRhc2tTb3VyY2VSZXF1",
            "ZXN0EkAKBGJvZHkYASABKAsyMi5oYWdpY29kZS5jb21tdW5pdHkudjEuQWRk",
            "SGFnaVRhc2tTb3VyY2VSZXF1ZXN0RHRvImYKGUFkZEhhZ2lUYXNrU291cmNl",
            "UmVzcG9uc2USSQoGcmVzdWx0GAEgASgLMjkuaGFnaWNvZGUuY29tbXVuaXR5",
            "LnYxLkhhZ2lUYXNrU291cmNlT3BlcmF0aW9uUmVzcG9uc2VEdG8iegofU2V0",
            "SGFnaVRhc2tTb3VyY2VFbmFibGVkUmVxdWVzdBIRCglzb3VyY2VfaWQYASAB",
            "KAkSRAoEYm9keRgCIAEoCzI2LmhhZ2ljb2RlLmNvbW11bml0eS52MS5IYWdp",
            "VGFza1NvdXJjZUVuYWJsZWRSZXF1ZXN0RHRvIm0KIFNldEhhZ2lUYXNrU291",
            "cmNlRW5hYmxlZFJlc3BvbnNlEkkKBnJlc3VsdBgBIAEoCzI5LmhhZ2ljb2Rl",
            "LmNvbW11bml0eS52MS5IYWdpVGFza1NvdXJjZU9wZXJhdGlvblJlc3BvbnNl",
            "RHRvIjAKG1JlbW92ZUhhZ2lUYXNrU291cmNlUmVxdWVzdBIRCglzb3VyY2Vf",
            "aWQYASABKAkiaQocUmVtb3ZlSGFnaVRhc2tTb3VyY2VSZXNwb25zZRJJCgZy",
            "ZXN1bHQYASABKAsyOS5oYWdpY29kZS5jb21tdW5pdHkudjEuSGFnaVRhc2tT",
            "b3VyY2VPcGVyYXRpb25SZXNwb25zZUR0byIfCh1SZWZyZXNoSGFnaVRhc2tT",
            "b3VyY2VzUmVxdWVzdCJpCh5SZWZyZXNoSGFnaVRhc2tTb3VyY2VzUmVzcG9u",
            "c2USRwoGcmVzdWx0GAEgASgLMjcuaGFnaWNvZGUuY29tbXVuaXR5LnYxLkhh",
            "Z2lUYXNrU291cmNlUmVmcmVzaFJlc3BvbnNlRHRvImYKIFVwZGF0ZUhhZ2lU",
            "YXNrU291cmNlT3JkZXJSZXF1ZXN0EkIKBGJvZHkYASABKAsyNC5oYWdpY29k",
            "ZS5jb21tdW5pdHkudjEuSGFnaVRhc2tTb3VyY2VPcmRlclJlcXVlc3REdG8i",
            "agohVXBkYXRlSGFnaVRhc2tTb3VyY2VPcmRlclJlc3BvbnNlEkUKBnJlc3Vs",
            "dBgBIAEoCzI1LmhhZ2ljb2RlLmNvbW11bml0eS52MS5IYWdpVGFza1NvdXJj",
            "ZU9yZGVyUmVzcG9uc2VEdG8iaQobSGFnaVRhc2tTb3VyY2VEaWFnbm9zdGlj",
            "RHRvEgwKBGNvZGUYASABKAkSFAoHbWVzc2FnZRgCIAEoCUgAiAEBEhEKBHBh",
            "dGgYAyABKAlIAYgBAUIKCghfbWVzc2FnZUIHCgVfcGF0aCKJAgoRSGFnaVRh",
            "c2tTb3VyY2VEdG8SCgoCaWQYASABKAkSFAoMZGlzcGxheV9uYW1lGAIgASgJ",
            "EhEKBHBhdGgYAyABKAlIAIgBARITCgtzb3VyY2Vfa2luZBgEIAEoCRIPCgdl",
            "bmFibGVkGAUgASgIEhEKCXJlbW92YWJsZRgGIAEoCBIOCgZzdGF0dXMYByAB",
            "KAkSEgoKdGFza19jb3VudBgIIAEoBRIQCghwb3NpdGlvbhgJIAEoBRJHCgtk",
            "aWFnbm9zdGljcxgKIAMoCzIyLmhhZ2ljb2RlLmNvbW11bml0eS52MS5IYWdp",
            "VGFza1NvdXJjZURpYWdub3N0aWNEdG9CBwoFX3BhdGgioQEKHUhhZ2lUYXNr",
            "U291cmNlTGlzdFJlc3BvbnNlRHRvEjcKBWl0ZW1zGAEgAygLMiguaGFnaWNv",
            "ZGUuY29tbXVuaXR5LnYxLkhhZ2lUYXNrU291cmNlRHRvEkcKC2RpYWdub3N0",
            "aWNzGAIgAygLMjIuaGFnaWNvZGUuY29tbXVuaXR5LnYxLkhhZ2lUYXNrU291",
            "cmNlRGlhZ25vc3RpY0R0byL+AQoiSGFnaVRhc2tTb3VyY2VPcGVyYXRpb25S",
            "ZXNwb25zZUR0bxIRCglzdWNjZWVkZWQYASABKAgSFgoJc291cmNlX2lkGAIg",
            "ASgJSACIAQESOAoGc291cmNlGAMgASgLMiguaGFnaWNvZGUuY29tbXVuaXR5",
            "LnYxLkhhZ2lUYXNrU291cmNlRHRvEhIKBWVycm9yGAQgASgJSAGIAQESRwoL",
            "ZGlhZ25vc3RpY3MYBSADKAsyMi5oYWdpY29kZS5jb21tdW5pdHkudjEuSGFn",
            "aVRhc2tTb3VyY2VEaWFnbm9zdGljRHRvQgwKCl9zb3VyY2VfaWRCCAoGX2Vy",
            "cm9yImUKG0FkZEhhZ2lUYXNrU291cmNlUmVxdWVzdER0bxIRCgRwYXRoGAEg",
            "ASgJSACIAQESGQoMZGlzcGxheV9uYW1lGAIgASgJSAGIAQFCBwoFX3BhdGhC",
            "DwoNX2Rpc3BsYXlfbmFtZSIyCh9IYWdpVGFza1NvdXJjZUVuYWJsZWRSZXF1",
            "ZXN0RHRvEg8KB2VuYWJsZWQYASABKAgipAEKIEhhZ2lUYXNrU291cmNlUmVm",
            "cmVzaFJlc3BvbnNlRHRvEjcKBWl0ZW1zGAEgAygLMiguaGFnaWNvZGUuY29t",
            "bXVuaXR5LnYxLkhhZ2lUYXNrU291cmNlRHRvEkcKC2RpYWdub3N0aWNzGAIg",
            "AygLMjIuaGFnaWNvZGUuY29tbXVuaXR5LnYxLkhhZ2lUYXNrU291cmNlRGlh",
            "Z25vc3RpY0R0byLTAQoeSGFnaVRhc2tTb3VyY2VPcmRlclJlc3BvbnNlRHRv",
            "EhEKCXN1Y2NlZWRlZBgBIAEoCBISCgVlcnJvchgCIAEoCUgAiAEBEjcKBWl0",
            "ZW1zGAMgAygLMiguaGFnaWNvZGUuY29tbXVuaXR5LnYxLkhhZ2lUYXNrU291",
            "cmNlRHRvEkcKC2RpYWdub3N0aWNzGAQgAygLMjIuaGFnaWNvZGUuY29tbXVu",
            "aXR5LnYxLkhhZ2lUYXNrU291cmNlRGlhZ25vc3RpY0R0b0IICgZfZXJyb3Ii",
            "MwodSGFnaVRhc2tTb3VyY2VPcmRlclJlcXVlc3REdG8SEgoKc291cmNlX2lk",
            "cxgBIAMoCTK2BgoWSGFnaVRhc2tTb3VyY2VzU2VydmljZRJ8ChNMaXN0SGFn",
            "aVRhc2tTb3VyY2VzEjEuaGFnaWNvZGUuY29tbXVuaXR5LnYxLkxpc3RIYWdp",
            "VGFza1NvdXJjZXNSZXF1ZXN0GjIuaGFnaWNvZGUuY29tbXVuaXR5LnYxLkxp",
            "c3RIYWdpVGFza1NvdXJjZXNSZXNwb25zZRJ2ChFBZGRIYWdpVGFza1NvdXJj",
            "ZRIvLmhhZ2ljb2RlLmNvbW11bml0eS52MS5BZGRIYWdpVGFza1NvdXJjZVJl",
            "cXVlc3QaMC5oYWdpY29kZS5jb21tdW5pdHkudjEuQWRkSGFnaVRhc2tTb3Vy",
            "Y2VSZXNwb25zZRKLAQoYU2V0SGFnaVRhc2tTb3VyY2VFbmFibGVkEjYuaGFn",
            "aWNvZGUuY29tbXVuaXR5LnYxLlNldEhhZ2lUYXNrU291cmNlRW5hYmxlZFJl",
            "cXVlc3QaNy5oYWdpY29kZS5jb21tdW5pdHkudjEuU2V0SGFnaVRhc2tTb3Vy",
            "Y2VFbmFibGVkUmVzcG9uc2USfwoUUmVtb3ZlSGFnaVRhc2tTb3VyY2USMi5o",
            "YWdpY29kZS5jb21tdW5pdHkudjEuUmVtb3ZlSGFnaVRhc2tTb3VyY2VSZXF1",
            "ZXN0GjMuaGFnaWNvZGUuY29tbXVuaXR5LnYxLlJlbW92ZUhhZ2lUYXNrU291",
            "cmNlUmVzcG9uc2UShQEKFlJlZnJlc2hIYWdpVGFza1NvdXJjZXMSNC5oYWdp",
            "Y29kZS5jb21tdW5pdHkudjEuUmVmcmVzaEhhZ2lUYXNrU291cmNlc1JlcXVl",
            "c3QaNS5oYWdpY29kZS5jb21tdW5pdHkudjEuUmVmcmVzaEhhZ2lUYXNrU291",
            "cmNlc1Jlc3BvbnNlEo4BChlVcGRhdGVIYWdpVGFza1NvdXJjZU9yZGVyEjcu",
            "aGFnaWNvZGUuY29tbXVuaXR5LnYxLlVwZGF0ZUhhZ2lUYXNrU291cmNlT3Jk",
            "ZXJSZXF1ZXN0GjguaGFnaWNvZGUuY29tbXVuaXR5LnYxLlVwZGF0ZUhhZ2lU",
            "YXNrU291cmNlT3JkZXJSZXNwb25zZUIrqgIoUENvZGUuSHR0cEFwaS5HcnBj",
            "Q29udHJhY3RzLkNvbW11bml0eS5WMWIGcHJvdG8z"));
      // The empty array means no other file descriptors are supplied as dependencies. The outer
      // GeneratedClrTypeInfo has null enums and extensions and one entry per top-level message,
      // and the library pairs entries with the descriptor's messages by position. Each
      // property-name array is likewise paired with that message's fields in order, so reordering
      // either breaks the mapping. The list and refresh requests pass null property names. Only
      // five entries give oneof names, such as CalreroTaskSourceDto with ten properties and the
      // oneof Path. The trailing nulls mean no nested enums, extensions or nested types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListCalreroTaskSourcesRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListCalreroTaskSourcesRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListCalreroTaskSourcesResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ListCalreroTaskSourcesResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddCalreroTaskSourceRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddCalreroTaskSourceRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddCalreroTaskSourceResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddCalreroTaskSourceResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetCalreroTaskSourceEnabledRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetCalreroTaskSourceEnabledRequest.Parser, new[]{ "SourceId", "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetCalreroTaskSourceEnabledResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SetCalreroTaskSourceEnabledResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RemoveCalreroTaskSourceRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RemoveCalreroTaskSourceRequest.Parser, new[]{ "SourceId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RemoveCalreroTaskSourceResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RemoveCalreroTaskSourceResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RefreshCalreroTaskSourcesRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RefreshCalreroTaskSourcesRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RefreshCalreroTaskSourcesResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.RefreshCalreroTaskSourcesResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UpdateCalreroTaskSourceOrderRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UpdateCalreroTaskSourceOrderRequest.Parser, new[]{ "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UpdateCalreroTaskSourceOrderResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UpdateCalreroTaskSourceOrderResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceDiagnosticDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceDiagnosticDto.Parser, new[]{ "Code", "Message", "Path" }, new[]{ "Message", "Path" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceDto.Parser, new[]{ "Id", "DisplayName", "Path", "SourceKind", "Enabled", "Removable", "Status", "TaskCount", "Position", "Diagnostics" }, new[]{ "Path" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceListResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceListResponseDto.Parser, new[]{ "Items", "Diagnostics" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceOperationResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceOperationResponseDto.Parser, new[]{ "Succeeded", "SourceId", "Source", "Error", "Diagnostics" }, new[]{ "SourceId", "Error" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddCalreroTaskSourceRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.AddCalreroTaskSourceRequestDto.Parser, new[]{ "Path", "DisplayName" }, new[]{ "Path", "DisplayName" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceEnabledRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceEnabledRequestDto.Parser, new[]{ "Enabled" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceRefreshResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceRefreshResponseDto.Parser, new[]{ "Items", "Diagnostics" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceOrderResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceOrderResponseDto.Parser, new[]{ "Succeeded", "Error", "Items", "Diagnostics" }, new[]{ "Error" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceOrderRequestDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CalreroTaskSourceOrderRequestDto.Parser, new[]{ "SourceIds" }, null, null, null, null)
          }));
    }
    #endregion

  }
}
#endregion Designer generated code
