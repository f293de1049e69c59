using Google.Protobuf.Reflection;

namespace CalsaBex.HttpApi.GrpcContracts.Project.V1;

/// <summary>
/// OriginalName keeps the protobuf enum names. The numbers are wire values, so do not renumber
/// them. 0 is the proto3 default for an unset field.
/// </summary>
public enum SagaFileKind
{
    [OriginalName("SAGA_FILE_KIND_UNSPECIFIED")]
    Unspecified = 0,

    [OriginalName("SAGA_FILE_KIND_GOAL")]
    Goal = 1,

    [OriginalName("SAGA_FILE_KIND_RESEARCH")]
    Research = 2,

    [OriginalName("SAGA_FILE_KIND_ACCEPTANCE")]
    Acceptance = 3,

    [OriginalName("SAGA_FILE_KIND_PROGRESS")]
    Progress = 4,
}
