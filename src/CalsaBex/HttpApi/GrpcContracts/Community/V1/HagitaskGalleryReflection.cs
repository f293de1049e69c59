#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace CalsaBex.HttpApi.GrpcContracts.Community.V1 {

  /// <summary>Holder for reflection information generated from tallatia/community/v1/hagitask_gallery.proto</summary>
  public static class HagitaskGalleryReflection {

    #region Descriptor
    /// <summary>File descriptor for tallatia/community/v1/hagitask_gallery.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this getter is what first triggers the static constructor, because the runtime
      // runs a type initializer before the first access to any static member. Callers therefore
      // always see the finished descriptor, never a half-built one. If the constructor throws,
      // this getter does not return null; every access instead raises a
      // TypeInitializationException that wraps the first failure, and the type stays unusable for
      // the life of the process.
      get { return descriptor; }
    }
    /// <summary>
    /// This field is written only by the static constructor and never reassigned afterwards, so one
    /// FileDescriptor instance is shared by all readers. It is private so that nothing outside this
    /// class can swap it for a descriptor whose message order no longer matches the type list built
    /// below.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this at most once and blocks other threads until it finishes, so no
    /// explicit locking is needed. Work is strictly ordered: decode the bytes first, then resolve
    /// the imported descriptors, then build this file's descriptor. Because each imported
    /// descriptor is read through its own static property, touching them here also initializes
    /// their holder classes first. A cycle between such holders would show up as a null dependency
    /// during this call.
    /// </summary>
    static HagitaskGalleryReflection() {
      // The concatenated text must remain valid Base64 as a whole; FromBase64String throws
      // FormatException otherwise, and that failure would then surface as a type-initialization
      // error. The string pieces are only split for line length, so their boundaries carry no
      // meaning, but the joined text must not be edited by hand. Its decoded bytes are a
      // serialized FileDescriptorProto, and the property names and message order listed below must
      // agree with it exactly.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CixoYWdpY29kZS9jb21tdW5pdHkvdjEvaGFnaXRhc2tfZ2FsbGVyeS5wcm90",
            "bxIVaGFnaWNvZGUuY29tbXVuaXR5LnYxGh9nb29nbGUvcHJvdG9idWYvdGlt",
            "ZXN0YW1wLnByb3RvGi1oYWdpY29kZS9jb21tdW5pdHkvdjEvY29tbXVuaXR5",
            "X3ByZXNldHMucHJvdG8iMgofR2V0Q29tbXVuaXR5R2FsbGVyeUluZGV4UmVx",
            "dWVzdBIPCgdyZWZyZXNoGAEgASgIImsKIEdldENvbW11bml0eUdhbGxlcnlJ",
            "bmRleFJlc3BvbnNlEkcKBnJlc3VsdBgBIAEoCzI3LmhhZ2ljb2RlLmNvbW11",
            "bml0eS52MS5Db21tdW5pdHlHYWxsZXJ5SW5kZXhSZXNwb25zZUR0byIzCiBH",
            "ZXRDb21tdW5pdHlHYWxsZXJ5RGV0YWlsUmVxdWVzdBIPCgd0YXNrX2lkGAEg",
            "ASgJIm0KIUdldENvbW11bml0eUdhbGxlcnlEZXRhaWxSZXNwb25zZRJICgZy",
            "ZXN1bHQYASABKAsyOC5oYWdpY29kZS5jb21tdW5pdHkudjEuQ29tbXVuaXR5",
            "R2FsbGVyeURldGFpbFJlc3BvbnNlRHRvIjUKIkluc3RhbGxDb21tdW5pdHlH",
            "YWxsZXJ5VGFza1JlcXVlc3QSDwoHdGFza19pZBgBIAEoCSJwCiNJbnN0YWxs",
            "Q29tbXVuaXR5R2FsbGVyeVRhc2tSZXNwb25zZRJJCgZyZXN1bHQYASABKAsy",
            "OS5oYWdpY29kZS5jb21tdW5pdHkudjEuQ29tbXVuaXR5R2FsbGVyeUluc3Rh",
            "bGxSZXNwb25zZUR0byI1CiJVcGdyYWRlQ29tbXVuaXR5R2FsbGVyeVRhc2tS",
            "ZXF1ZXN0Eg8KB3Rhc2tfaWQYASABKAkicAojVXBncmFkZUNvbW11bml0eUdh",
            "bGxlcnlUYXNrUmVzcG9uc2USSQoGcmVzdWx0GAEgASgLMjkuaGFnaWNvZGUu",
            "Y29tbXVuaXR5LnYxLkNvbW11bml0eUdhbGxlcnlVcGdyYWRlUmVzcG9uc2VE",
            "dG8iYQohQ29tbXVuaXR5R2FsbGVyeUNsaVJlcXVpcmVtZW50RHRvEgwKBG5h",
            "bWUYASABKAkSFAoHY29tbWFuZBgCIAEoCUgAiAEBEgwKBGFyZ3MYAyADKAlC",
            "CgoIX2NvbW1hbmQilwEKIENvbW11bml0eUdhbGxlcnlDb21wYXRpYmlsaXR5",
            "RHRvEhIKBWFnZW50GAEgASgJSACIAQESDgoGc2tpbGxzGAIgAygJEkUKA2Ns",
            "aRgDIAMoCzI4LmhhZ2ljb2RlLmNvbW11bml0eS52MS5Db21tdW5pdHlHYWxs",
            "ZXJ5Q2xpUmVxdWlyZW1lbnREdG9CCAoGX2FnZW50IpwBCiRDb21tdW5pdHlH",
            "YWxsZXJ5SW5zdGFsbGF0aW9uU3RhdGVEdG8SEQoJaW5zdGFsbGVkGAEgASgI",
            "Eg8KB2VuYWJsZWQYAiABKAgSHgoRaW5zdGFsbGVkX3ZlcnNpb24YAyABKAlI",
            "AIgBARIRCgRpY29uGAQgASgJSAGIAQFCFAoSX2luc3RhbGxlZF92ZXJzaW9u",
            "QgcKBV9pY29uIkEKHENvbW11bml0eUdhbGxlcnlJbnRlZ3JpdHlEdG8SEQoJ",
            "YWxnb3JpdGhtGAEgASgJEg4KBnNoYTI1NhgCIAEoCSKqBQoXQ29tbXVuaXR5",
            "R2FsbGVyeVRhc2tEdG8SDwoHdGFza19pZBgBIAEoCRJGCgRuYW1lGAIgAygL",
            "MjguaGFnaWNvZGUuY29tbXVuaXR5LnYxLkNvbW11bml0eUdhbGxlcnlUYXNr",
            "RHRvLk5hbWVFbnRyeRJMCgdzdW1tYXJ5GAMgAygLMjsuaGFnaWNvZGUuY29t",
            "bXVuaXR5LnYxLkNvbW11bml0eUdhbGxlcnlUYXNrRHRvLlN1bW1hcnlFbnRy",
            "eRIQCghjYXRlZ29yeRgEIAEoCRIMCgR0YWdzGAUgAygJEhEKCXB1Ymxpc2hl",
            "chgGIAEoCRIOCgZzb3VyY2UYByABKAkSDwoHdmVyc2lvbhgIIAEoCRIwCgxw",
            "dWJsaXNoZWRfYXQYCSABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1w",
            "Ek4KDWNvbXBhdGliaWxpdHkYCiABKAsyNy5oYWdpY29kZS5jb21tdW5pdHku",
            "djEuQ29tbXVuaXR5R2FsbGVyeUNvbXBhdGliaWxpdHlEdG8SRgoJaW50ZWdy",
            "aXR5GAsgASgLMjMuaGFnaWNvZGUuY29tbXVuaXR5LnYxLkNvbW11bml0eUdh",
            "bGxlcnlJbnRlZ3JpdHlEdG8SUQoMaW5zdGFsbGF0aW9uGAwgASgLMjsuaGFn",
            "aWNvZGUuY29tbXVuaXR5LnYxLkNvbW11bml0eUdhbGxlcnlJbnN0YWxsYXRp",
            "b25TdGF0ZUR0bxIRCgRpY29uGA0gASgJSACIAQEaKwoJTmFtZUVudHJ5EgsK",
            "A2tleRgBIAEoCRINCgV2YWx1ZRgCIAEoCToCOAEaLgoMU3VtbWFyeUVudHJ5",
            "EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgCIAEoCToCOAFCBwoFX2ljb24i2gMK",
            "IENvbW11bml0eUdhbGxlcnlJbmRleFJlc3BvbnNlRHRvEhEKCXN1Y2NlZWRl",
            "ZBgBIAEoCBIWCg5zY2hlbWFfdmVyc2lvbhgCIAEoBRIwCgxnZW5lcmF0ZWRf",
            "YXQYAyABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEjAKDHJldHJp",
            "ZXZlZF9hdBgEIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASDQoF",
            "c3RhbGUYBSABKAgSFgoJcHVibGlzaGVyGAYgASgJSACIAQESEwoGc291cmNl",
            "GAcgASgJSAGIAQESPQoFdGFza3MYCCADKAsyLi5oYWdpY29kZS5jb21tdW5p",
            "dHkudjEuQ29tbXVuaXR5R2FsbGVyeVRhc2tEdG8SEgoFZXJyb3IYCSABKAlI",
            "AogBARIZCgxlcnJvcl9yZWFzb24YCiABKAlIA4gBARJJCgtkaWFnbm9zdGlj",
            "cxgLIAMoCzI0LmhhZ2ljb2RlLmNvbW11bml0eS52MS5QcmVzZXRUYXNrUGx1",
            "Z2luRGlhZ25vc3RpY0R0b0IMCgpfcHVibGlzaGVyQgkKB19zb3VyY2VCCAoG",
            "X2Vycm9yQg8KDV9lcnJvcl9yZWFzb24iQgokQ29tbXVuaXR5R2FsbGVyeURv",
            "Y3VtZW50YXRpb25MaW5rRHRvEg0KBWxhYmVsGAEgASgJEgsKA3VybBgCIAEo",
            "CSL/AQogQ29tbXVuaXR5R2FsbGVyeURvY3VtZW50YXRpb25EdG8SWgoKc3Rv",
            "cmVfcGFnZRgBIAMoCzJGLmhhZ2ljb2RlLmNvbW11bml0eS52MS5Db21tdW5p",
            "dHlHYWxsZXJ5RG9jdW1lbnRhdGlvbkR0by5TdG9yZVBhZ2VFbnRyeRJNCghl",
            "eHRlcm5hbBgCIAMoCzI7LmhhZ2ljb2RlLmNvbW11bml0eS52MS5Db21tdW5p",
            "dHlHYWxsZXJ5RG9jdW1lbnRhdGlvbkxpbmtEdG8aMAoOU3RvcmVQYWdlRW50",
            "cnkSCwoDa2V5GAEgASgJEg0KBXZhbHVlGAIgASgJOgI4ASJsCh9Db21tdW5p",
            "dHlHYWxsZXJ5TG9jYWxpemF0aW9uRHRvEhsKDmRlZmF1bHRfbG9jYWxlGAEg",
            "ASgJSACIAQESGQoRc3VwcG9ydGVkX2xvY2FsZXMYAiADKAlCEQoPX2RlZmF1",
            "bHRfbG9jYWxlIoIBChpDb21tdW5pdHlHYWxsZXJ5UGFja2FnZUR0bxISCgpt",
            "ZWRpYV90eXBlGAEgASgJEhEKBHNpemUYAiABKANIAIgBARIOCgZzaGEyNTYY",
            "AyABKAkSFgoJYWxnb3JpdGhtGAQgASgJSAGIAQFCBwoFX3NpemVCDAoKX2Fs",
            "Z29yaXRobSJsCh5Db21tdW5pdHlHYWxsZXJ5UmVxdWlyZW1lbnREdG8SDAoE",
            "dHlwZRgBIAEoCRIMCgRuYW1lGAIgASgJEhQKB2NvbW1hbmQYAyABKAlIAIgB",
            "ARIMCgRhcmdzGAQgAygJQgoKCF9jb21tYW5kIs8BChxDb21tdW5pdHlHYWxs",
            "ZXJ5UmVzb3VyY2VzRHRvEhUKCG1hbmlmZXN0GAEgASgJSACIAQESFAoHYmFj",
            "a2VuZBgCIAEoCUgBiAEBEhUKCGZyb250ZW5kGAMgASgJSAKIAQESFAoHcHJv",
            "bXB0cxgEIAEoCUgDiAEBEg8KB2xvY2FsZXMYBSADKAkSEgoKc3RvcmVfcGFn",
            "ZRgGIAMoCUILCglfbWFuaWZlc3RCCgoIX2JhY2tlbmRCCwoJX2Zyb250ZW5k",
            "QgoKCF9wcm9tcHRzIqgICh1Db21tdW5pdHlHYWxsZXJ5VGFza0RldGFpbER0",
            "bxIPCgd0YXNrX2lkGAEgASgJEg8KB3ZlcnNpb24YAiABKAkSEQoJcHVibGlz",
            "aGVyGAMgASgJEg4KBnNvdXJjZRgEIAEoCRIwCgxwdWJsaXNoZWRfYXQYBSAB",
            "KAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEkwKBG5hbWUYBiADKAsy",
            "Pi5oYWdpY29kZS5jb21tdW5pdHkudjEuQ29tbXVuaXR5R2FsbGVyeVRhc2tE",
            "ZXRhaWxEdG8uTmFtZUVudHJ5ElIKB3N1bW1hcnkYByADKAsyQS5oYWdpY29k",
            "ZS5jb21tdW5pdHkudjEuQ29tbXVuaXR5R2FsbGVyeVRhc2tEZXRhaWxEdG8u",
            "U3VtbWFyeUVudHJ5EloKC2Rlc2NyaXB0aW9uGAggAygLMkUuaGFnaWNvZGUu",
            "Y29tbXVuaXR5LnYxLkNvbW11bml0eUdhbGxlcnlUYXNrRGV0YWlsRHRvLkRl",
            "c2NyaXB0aW9uRW50cnkSEAoIY2F0ZWdvcnkYCSABKAkSDAoEdGFncxgKIAMo",
            "CRJOCg1jb21wYXRpYmlsaXR5GAsgASgLMjcuaGFnaWNvZGUuY29tbXVuaXR5",
            "LnYxLkNvbW11bml0eUdhbGxlcnlDb21wYXRpYmlsaXR5RHRvEksKDHJlcXVp",
            "cmVtZW50cxgMIAMoCzI1LmhhZ2ljb2RlLmNvbW11bml0eS52MS5Db21tdW5p",
            "dHlHYWxsZXJ5UmVxdWlyZW1lbnREdG8SRgoJcmVzb3VyY2VzGA0gASgLMjMu",
            "aGFnaWNvZGUuY29tbXVuaXR5LnYxLkNvbW11bml0eUdhbGxlcnlSZXNvdXJj",
            "ZXNEdG8SQgoHcGFja2FnZRgOIAEoCzIxLmhhZ2ljb2RlLmNvbW11bml0eS52",
            "MS5Db21tdW5pdHlHYWxsZXJ5UGFja2FnZUR0bxJOCg1kb2N1bWVudGF0aW9u",
            "GA8gASgLMjcuaGFnaWNvZGUuY29tbXVuaXR5LnYxLkNvbW11bml0eUdhbGxl",
            "cnlEb2N1bWVudGF0aW9uRHRvEkwKDGxvY2FsaXphdGlvbhgQIAEoCzI2Lmhh",
            "Z2ljb2RlLmNvbW11bml0eS52MS5Db21tdW5pdHlHYWxsZXJ5TG9jYWxpemF0",
            "aW9uRHRvEhEKBGljb24YESABKAlIAIgBARorCglOYW1lRW50cnkSCwoDa2V5",
            "GAEgASgJEg0KBXZhbHVlGAIgASgJOgI4ARouCgxTdW1tYXJ5RW50cnkSCwoD",
            "a2V5GAEgASgJEg0KBXZhbHVlGAIgASgJOgI4ARoyChBEZXNjcmlwdGlvbkVu",
            "dHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgCIAEoCToCOAFCBwoFX2ljb24i",
            "hgMKIUNvbW11bml0eUdhbGxlcnlEZXRhaWxSZXNwb25zZUR0bxIRCglzdWNj",
            "ZWVkZWQYASABKAgSFAoHdGFza19pZBgCIAEoCUgAiAEBEkQKBmRldGFpbBgD",
            "IAEoCzI0LmhhZ2ljb2RlLmNvbW11bml0eS52MS5Db21tdW5pdHlHYWxsZXJ5",
            "VGFza0RldGFpbER0bxJRCgxpbnN0YWxsYXRpb24YBCABKAsyOy5oYWdpY29k",
            "ZS5jb21tdW5pdHkudjEuQ29tbXVuaXR5R2FsbGVyeUluc3RhbGxhdGlvblN0",
            "YXRlRHRvEhIKBWVycm9yGAUgASgJSAGIAQESGQoMZXJyb3JfcmVhc29uGAYg",
            "ASgJSAKIAQESSQoLZGlhZ25vc3RpY3MYByADKAsyNC5oYWdpY29kZS5jb21t",
            "dW5pdHkudjEuUHJlc2V0VGFza1BsdWdpbkRpYWdub3N0aWNEdG9CCgoIX3Rh",
            "c2tfaWRCCAoGX2Vycm9yQg8KDV9lcnJvcl9yZWFzb24ilAMKIkNvbW11bml0",
            "eUdhbGxlcnlJbnN0YWxsUmVzcG9uc2VEdG8SEQoJc3VjY2VlZGVkGAEgASgI",
            "EhQKB3Rhc2tfaWQYAiABKAlIAIgBARJLCgxpbnN0YWxsYXRpb24YAyABKAsy",
            "NS5oYWdpY29kZS5jb21tdW5pdHkudjEuQ29tbXVuaXR5UHJlc2V0SW5zdGFs",
            "bGF0aW9uRHRvElcKEmluc3RhbGxhdGlvbl9zdGF0ZRgEIAEoCzI7LmhhZ2lj",
            "b2RlLmNvbW11bml0eS52MS5Db21tdW5pdHlHYWxsZXJ5SW5zdGFsbGF0aW9u",
            "U3RhdGVEdG8SEgoFZXJyb3IYBSABKAlIAYgBARIZCgxlcnJvcl9yZWFzb24Y",
            "BiABKAlIAogBARJJCgtkaWFnbm9zdGljcxgHIAMoCzI0LmhhZ2ljb2RlLmNv",
            "bW11bml0eS52MS5QcmVzZXRUYXNrUGx1Z2luRGlhZ25vc3RpY0R0b0IKCghf",
            "dGFza19pZEIICgZfZXJyb3JCDwoNX2Vycm9yX3JlYXNvbiKUAwoiQ29tbXVu",
            "aXR5R2FsbGVyeVVwZ3JhZGVSZXNwb25zZUR0bxIRCglzdWNjZWVkZWQYASAB",
            "KAgSFAoHdGFza19pZBgCIAEoCUgAiAEBEksKDGluc3RhbGxhdGlvbhgDIAEo",
            "CzI1LmhhZ2ljb2RlLmNvbW11bml0eS52MS5Db21tdW5pdHlQcmVzZXRJbnN0",
            "YWxsYXRpb25EdG8SVwoSaW5zdGFsbGF0aW9uX3N0YXRlGAQgASgLMjsuaGFn",
            "aWNvZGUuY29tbXVuaXR5LnYxLkNvbW11bml0eUdhbGxlcnlJbnN0YWxsYXRp",
            "b25TdGF0ZUR0bxISCgVlcnJvchgFIAEoCUgBiAEBEhkKDGVycm9yX3JlYXNv",
            "bhgGIAEoCUgCiAEBEkkKC2RpYWdub3N0aWNzGAcgAygLMjQuaGFnaWNvZGUu",
            "Y29tbXVuaXR5LnYxLlByZXNldFRhc2tQbHVnaW5EaWFnbm9zdGljRHRvQgoK",
            "CF90YXNrX2lkQggKBl9lcnJvckIPCg1fZXJyb3JfcmVhc29uMu4ECh9IYWdp",
            "VGFza0NvbW11bml0eUdhbGxlcnlTZXJ2aWNlEosBChhHZXRDb21tdW5pdHlH",
            "YWxsZXJ5SW5kZXgSNi5oYWdpY29kZS5jb21tdW5pdHkudjEuR2V0Q29tbXVu",
            "aXR5R2FsbGVyeUluZGV4UmVxdWVzdBo3LmhhZ2ljb2RlLmNvbW11bml0eS52",
            "MS5HZXRDb21tdW5pdHlHYWxsZXJ5SW5kZXhSZXNwb25zZRKOAQoZR2V0Q29t",
            "bXVuaXR5R2FsbGVyeURldGFpbBI3LmhhZ2ljb2RlLmNvbW11bml0eS52MS5H",
            "ZXRDb21tdW5pdHlHYWxsZXJ5RGV0YWlsUmVxdWVzdBo4LmhhZ2ljb2RlLmNv",
            "bW11bml0eS52MS5HZXRDb21tdW5pdHlHYWxsZXJ5RGV0YWlsUmVzcG9uc2US",
            "lAEKG0luc3RhbGxDb21tdW5pdHlHYWxsZXJ5VGFzaxI5LmhhZ2ljb2RlLmNv",
            "bW11bml0eS52MS5JbnN0YWxsQ29tbXVuaXR5R2FsbGVyeVRhc2tSZXF1ZXN0",
            "GjouaGFnaWNvZGUuY29tbXVuaXR5LnYxLkluc3RhbGxDb21tdW5pdHlHYWxs",
            "ZXJ5VGFza1Jlc3BvbnNlEpQBChtVcGdyYWRlQ29tbXVuaXR5R2FsbGVyeVRh",
            "c2sSOS5oYWdpY29kZS5jb21tdW5pdHkudjEuVXBncmFkZUNvbW11bml0eUdh",
            "bGxlcnlUYXNrUmVxdWVzdBo6LmhhZ2ljb2RlLmNvbW11bml0eS52MS5VcGdy",
            "YWRlQ29tbXVuaXR5R2FsbGVyeVRhc2tSZXNwb25zZUIrqgIoUENvZGUuSHR0",
            "cEFwaS5HcnBjQ29udHJhY3RzLkNvbW11bml0eS5WMWIGcHJvdG8z"));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityPresetsReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetCommunityGalleryIndexRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetCommunityGalleryIndexRequest.Parser, new[]{ "Refresh" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetCommunityGalleryIndexResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetCommunityGalleryIndexResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetCommunityGalleryDetailRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetCommunityGalleryDetailRequest.Parser, new[]{ "TaskId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetCommunityGalleryDetailResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.GetCommunityGalleryDetailResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.InstallCommunityGalleryTaskRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.InstallCommunityGalleryTaskRequest.Parser, new[]{ "TaskId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.InstallCommunityGalleryTaskResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.InstallCommunityGalleryTaskResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UpgradeCommunityGalleryTaskRequest), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UpgradeCommunityGalleryTaskRequest.Parser, new[]{ "TaskId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UpgradeCommunityGalleryTaskResponse), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.UpgradeCommunityGalleryTaskResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryCliRequirementDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryCliRequirementDto.Parser, new[]{ "Name", "Command", "Args" }, new[]{ "Command" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryCompatibilityDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryCompatibilityDto.Parser, new[]{ "Agent", "Skills", "Cli" }, new[]{ "Agent" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryInstallationStateDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryInstallationStateDto.Parser, new[]{ "Installed", "Enabled", "InstalledVersion", "Icon" }, new[]{ "InstalledVersion", "Icon" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryIntegrityDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryIntegrityDto.Parser, new[]{ "Algorithm", "Sha256" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryTaskDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryTaskDto.Parser, new[]{ "TaskId", "Name", "Summary", "Category", "Tags", "Publisher", "Source", "Version", "PublishedAt", "Compatibility", "Integrity", "Installation", "Icon" }, new[]{ "Icon" }, null, new pbr::GeneratedClrTypeInfo[] { null, null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryIndexResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryIndexResponseDto.Parser, new[]{ "Succeeded", "SchemaVersion", "GeneratedAt", "RetrievedAt", "Stale", "Publisher", "Source", "Tasks", "Error", "ErrorReason", "Diagnostics" }, new[]{ "Publisher", "Source", "Error", "ErrorReason" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryDocumentationLinkDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryDocumentationLinkDto.Parser, new[]{ "Label", "Url" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryDocumentationDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryDocumentationDto.Parser, new[]{ "StorePage", "External" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryLocalizationDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryLocalizationDto.Parser, new[]{ "DefaultLocale", "SupportedLocales" }, new[]{ "DefaultLocale" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryPackageDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryPackageDto.Parser, new[]{ "MediaType", "Size", "Sha256", "Algorithm" }, new[]{ "Size", "Algorithm" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryRequirementDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryRequirementDto.Parser, new[]{ "Type", "Name", "Command", "Args" }, new[]{ "Command" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryResourcesDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryResourcesDto.Parser, new[]{ "Manifest", "Backend", "Frontend", "Prompts", "Locales", "StorePage" }, new[]{ "Manifest", "Backend", "Frontend", "Prompts" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryTaskDetailDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryTaskDetailDto.Parser, new[]{ "TaskId", "Version", "Publisher", "Source", "PublishedAt", "Name", "Summary", "Description", "Category", "Tags", "Compatibility", "Requirements", "Resources", "Package", "Documentation", "Localization", "Icon" }, new[]{ "Icon" }, null, new pbr::GeneratedClrTypeInfo[] { null, null, null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryDetailResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryDetailResponseDto.Parser, new[]{ "Succeeded", "TaskId", "Detail", "Installation", "Error", "ErrorReason", "Diagnostics" }, new[]{ "TaskId", "Error", "ErrorReason" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryInstallResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryInstallResponseDto.Parser, new[]{ "Succeeded", "TaskId", "Installation", "InstallationState", "Error", "ErrorReason", "Diagnostics" }, new[]{ "TaskId", "Error", "ErrorReason" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryUpgradeResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryUpgradeResponseDto.Parser, new[]{ "Succeeded", "TaskId", "Installation", "InstallationState", "Error", "ErrorReason", "Diagnostics" }, new[]{ "TaskId", "Error", "ErrorReason" }, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
