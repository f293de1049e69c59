#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Coordination.V1 {

  #region Messages
  /// <summary>Holder class for reflection information generated from tallatia/coordination/v1/resource_lock.proto</summary>
  public static class ResourceLockReflection {

    #region Descriptor
    /// <summary>File descriptor for tallatia/coordination/v1/resource_lock.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the cached descriptor. The CLR runs the static constructor before this getter can
      // execute, so callers see a fully built descriptor. If construction threw, every access to
      // this class surfaces a TypeInitializationException instead of a null.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned exactly once, inside the static constructor, and never written afterwards. That
    /// makes the descriptor effectively immutable shared state that any thread may read without
    /// locking.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime guarantees that a static constructor runs at most once and is thread-safe.
    /// Concurrent first callers of Descriptor therefore block until this finishes rather than
    /// racing to build duplicate descriptors. Any message type that reads its descriptor through
    /// this class triggers this constructor on first use.
    /// </summary>
    static ResourceLockReflection() {
      // The payload is one serialized FileDescriptorProto split into string literals that
      // string.Concat joins before Convert.FromBase64String decodes them. The bytes must stay
      // exact: editing a single character either makes the base64 invalid or yields a schema that
      // no longer matches the CLR types listed below. Changes belong in the schema source,
      // followed by regeneration, not in this string.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CixoYWdpY29kZS9jb29yZGluYXRpb24vdjEvcmVzb3VyY2VfbG9jay5wcm90",
            "bxIYaGFnaWNvZGUuY29vcmRpbmF0aW9uLnYxGh9nb29nbGUvcHJvdG9idWYv",
            "dGltZXN0YW1wLnByb3RvIuMFCgpMb2NrU3RhdHVzEg8KB2xvY2tfaWQYASAB",
            "KAkSEAoIb3duZXJfaWQYAiABKAkSDgoGc3RhdHVzGAMgASgJEhAKCHBvc2l0",
            "aW9uGAQgASgFEg0KBWVwb2NoGAUgASgDEjQKEGxlYXNlX2V4cGlyZXNfYXQY",
            "BiABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEjcKE21heF9ob2xk",
            "X2V4cGlyZXNfYXQYByABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1w",
            "EhcKD2hvbGRlcl9vd25lcl9pZBgIIAEoCRIUCgxob2xkZXJfbGFiZWwYCSAB",
            "KAkSFAoMcXVldWVfbGVuZ3RoGAogASgFEiIKGnN1Z2dlc3RlZF9wb2xsX2lu",
            "dGVydmFsX21zGAsgASgFEicKH3N1Z2dlc3RlZF9oZWFydGJlYXRfaW50ZXJ2",
            "YWxfbXMYDCABKAUSLwoLc2VydmVyX3RpbWUYDSABKAsyGi5nb29nbGUucHJv",
            "dG9idWYuVGltZXN0YW1wEiEKGXJlcXVpc2l0aW9uZWRfYnlfb3duZXJfaWQY",
            "DiABKAkSGgoScmVxdWlzaXRpb25fcmVhc29uGA8gASgJEjQKEHJlcXVpc2l0",
            "aW9uZWRfYXQYECABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEjgK",
            "FGNoZWNrX2luX2VhcmxpZXN0X2F0GBEgASgLMhouZ29vZ2xlLnByb3RvYnVm",
            "LlRpbWVzdGFtcBI2ChJjaGVja19pbl9sYXRlc3RfYXQYEiABKAsyGi5nb29n",
            "bGUucHJvdG9idWYuVGltZXN0YW1wEjQKEHR1cm5fZWFybGllc3RfYXQYEyAB",
            "KAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEjIKDnR1cm5fbGF0ZXN0",
            "X2F0GBQgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcCKrAQoSQWNx",
            "dWlyZUxvY2tSZXF1ZXN0Eg8KB2xvY2tfaWQYASABKAkSEAoIb3duZXJfaWQY",
            "AiABKAkSGgoNbGVhc2Vfc2Vjb25kcxgDIAEoBUgAiAEBEhIKBWxhYmVsGAQg",
            "ASgJSAGIAQESFwoKc2Vzc2lvbl9pZBgFIAEoCUgCiAEBQhAKDl9sZWFzZV9z",
            "ZWNvbmRzQggKBl9sYWJlbEINCgtfc2Vzc2lvbl9pZCJLChNBY3F1aXJlTG9j",
            "a1Jlc3BvbnNlEjQKBnJlc3VsdBgBIAEoCzIkLmhhZ2ljb2RlLmNvb3JkaW5h",
            "dGlvbi52MS5Mb2NrU3RhdHVzImUKFEdldExvY2tTdGF0dXNSZXF1ZXN0Eg8K",
            "B2xvY2tfaWQYASABKAkSEAoIb3duZXJfaWQYAiABKAkSGQoMd2FpdF9zZWNv",
            "bmRzGAMgASgFSACIAQFCDwoNX3dhaXRfc2Vjb25kcyJNChVHZXRMb2NrU3Rh",
            "dHVzUmVzcG9uc2USNAoGcmVzdWx0GAEgASgLMiQuaGFnaWNvZGUuY29vcmRp",
            "bmF0aW9uLnYxLkxvY2tTdGF0dXMigQEKEFJlbmV3TG9ja1JlcXVlc3QSDwoH",
            "bG9ja19pZBgBIAEoCRIQCghvd25lcl9pZBgCIAEoCRIaCg1sZWFzZV9zZWNv",
            "bmRzGAMgASgFSACIAQESEgoFZXBvY2gYBCABKANIAYgBAUIQCg5fbGVhc2Vf",
            "c2Vjb25kc0IICgZfZXBvY2giSQoRUmVuZXdMb2NrUmVzcG9uc2USNAoGcmVz",
            "dWx0GAEgASgLMiQuaGFnaWNvZGUuY29vcmRpbmF0aW9uLnYxLkxvY2tTdGF0",
            "dXMiVQoSUmVsZWFzZUxvY2tSZXF1ZXN0Eg8KB2xvY2tfaWQYASABKAkSEAoI",
            "b3duZXJfaWQYAiABKAkSEgoFZXBvY2gYAyABKANIAIgBAUIICgZfZXBvY2gi",
            "WQoTUmVsZWFzZUxvY2tSZXNwb25zZRIQCghyZWxlYXNlZBgBIAEoCBIXCg9w",
            "cmV2aW91c19zdGF0dXMYAiABKAkSFwoPaG9sZGVyX293bmVyX2lkGAMgASgJ",
            "IpEBChZSZXF1aXNpdGlvbkxvY2tSZXF1ZXN0Eg8KB2xvY2tfaWQYASABKAkS",
            "EAoIb3duZXJfaWQYAiABKAkSDgoGcmVhc29uGAMgASgJEhIKBWxhYmVsGAQg",
            "ASgJSACIAQESFwoKc2Vzc2lvbl9pZBgFIAEoCUgBiAEBQggKBl9sYWJlbEIN",
            "Cgtfc2Vzc2lvbl9pZCJPChdSZXF1aXNpdGlvbkxvY2tSZXNwb25zZRI0CgZy",
            "ZXN1bHQYASABKAsyJC5oYWdpY29kZS5jb29yZGluYXRpb24udjEuTG9ja1N0",
            "YXR1cyIyChBMaXN0TG9ja3NSZXF1ZXN0EhMKBnByZWZpeBgBIAEoCUgAiAEB",
            "QgkKB19wcmVmaXgiSQoRTGlzdExvY2tzUmVzcG9uc2USNAoFbG9ja3MYASAD",
            "KAsyJS5oYWdpY29kZS5jb29yZGluYXRpb24udjEuTG9ja1N1bW1hcnki3QEK",
            "C0xvY2tTdW1tYXJ5Eg8KB2xvY2tfaWQYASABKAkSFwoPaG9sZGVyX293bmVy",
            "X2lkGAIgASgJEhQKDGhvbGRlcl9sYWJlbBgDIAEoCRINCgVlcG9jaBgEIAEo",
            "AxI0ChBsZWFzZV9leHBpcmVzX2F0GAUgASgLMhouZ29vZ2xlLnByb3RvYnVm",
            "LlRpbWVzdGFtcBIzCg9ob2xkX3N0YXJ0ZWRfYXQYBiABKAsyGi5nb29nbGUu",
            "cHJvdG9idWYuVGltZXN0YW1wEhQKDHF1ZXVlX2xlbmd0aBgHIAEoBTKjBQoT",
            "UmVzb3VyY2VMb2NrU2VydmljZRJqCgtBY3F1aXJlTG9jaxIsLmhhZ2ljb2Rl",
            "LmNvb3JkaW5hdGlvbi52MS5BY3F1aXJlTG9ja1JlcXVlc3QaLS5oYWdpY29k",
            "ZS5jb29yZGluYXRpb24udjEuQWNxdWlyZUxvY2tSZXNwb25zZRJwCg1HZXRM",
            "b2NrU3RhdHVzEi4uaGFnaWNvZGUuY29vcmRpbmF0aW9uLnYxLkdldExvY2tT",
            "dGF0dXNSZXF1ZXN0Gi8uaGFnaWNvZGUuY29vcmRpbmF0aW9uLnYxLkdldExv",
            "Y2tTdGF0dXNSZXNwb25zZRJkCglSZW5ld0xvY2sSKi5oYWdpY29kZS5jb29y",
            "ZGluYXRpb24udjEuUmVuZXdMb2NrUmVxdWVzdBorLmhhZ2ljb2RlLmNvb3Jk",
            "aW5hdGlvbi52MS5SZW5ld0xvY2tSZXNwb25zZRJqCgtSZWxlYXNlTG9jaxIs",
            "LmhhZ2ljb2RlLmNvb3JkaW5hdGlvbi52MS5SZWxlYXNlTG9ja1JlcXVlc3Qa",
            "LS5oYWdpY29kZS5jb29yZGluYXRpb24udjEuUmVsZWFzZUxvY2tSZXNwb25z",
            "ZRJ2Cg9SZXF1aXNpdGlvbkxvY2sSMC5oYWdpY29kZS5jb29yZGluYXRpb24u",
            "djEuUmVxdWlzaXRpb25Mb2NrUmVxdWVzdBoxLmhhZ2ljb2RlLmNvb3JkaW5h",
            "dGlvbi52MS5SZXF1aXNpdGlvbkxvY2tSZXNwb25zZRJkCglMaXN0TG9ja3MS",
            "Ki5oYWdpY29kZS5jb29yZGluYXRpb24udjEuTGlzdExvY2tzUmVxdWVzdBor",
            "LmhhZ2ljb2RlLmNvb3JkaW5hdGlvbi52MS5MaXN0TG9ja3NSZXNwb25zZUIu",
            "qgIrUENvZGUuSHR0cEFwaS5HcnBjQ29udHJhY3RzLkNvb3JkaW5hdGlvbi5W",
            "MWIGcHJvdG8z"));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.LockStatus), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.LockStatus.Parser, new[]{ "LockId", "OwnerId", "Status", "Position", "Epoch", "LeaseExpiresAt", "MaxHoldExpiresAt", "HolderOwnerId", "HolderLabel", "QueueLength", "SuggestedPollIntervalMs", "SuggestedHeartbeatIntervalMs", "ServerTime", "RequisitionedByOwnerId", "RequisitionReason", "RequisitionedAt", "CheckInEarliestAt", "CheckInLatestAt", "TurnEarliestAt", "TurnLatestAt" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.AcquireLockRequest), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.AcquireLockRequest.Parser, new[]{ "LockId", "OwnerId", "LeaseSeconds", "Label", "SessionId" }, new[]{ "LeaseSeconds", "Label", "SessionId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.AcquireLockResponse), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.AcquireLockResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.GetLockStatusRequest), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.GetLockStatusRequest.Parser, new[]{ "LockId", "OwnerId", "WaitSeconds" }, new[]{ "WaitSeconds" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.GetLockStatusResponse), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.GetLockStatusResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.RenewLockRequest), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.RenewLockRequest.Parser, new[]{ "LockId", "OwnerId", "LeaseSeconds", "Epoch" }, new[]{ "LeaseSeconds", "Epoch" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.RenewLockResponse), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.RenewLockResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.ReleaseLockRequest), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.ReleaseLockRequest.Parser, new[]{ "LockId", "OwnerId", "Epoch" }, new[]{ "Epoch" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.ReleaseLockResponse), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.ReleaseLockResponse.Parser, new[]{ "Released", "PreviousStatus", "HolderOwnerId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.RequisitionLockRequest), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.RequisitionLockRequest.Parser, new[]{ "LockId", "OwnerId", "Reason", "Label", "SessionId" }, new[]{ "Label", "SessionId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.RequisitionLockResponse), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.RequisitionLockResponse.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.ListLocksRequest), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.ListLocksRequest.Parser, new[]{ "Prefix" }, new[]{ "Prefix" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.ListLocksResponse), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.ListLocksResponse.Parser, new[]{ "Locks" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.LockSummary), global::CalsaBex.HttpApi.GrpcContracts.Coordination.V1.LockSummary.Parser, new[]{ "LockId", "HolderOwnerId", "HolderLabel", "Epoch", "LeaseExpiresAt", "HoldStartedAt", "QueueLength" }, null, null, null, null)
          }));
    }
    #endregion

  }
  #endregion

}

#endregion
