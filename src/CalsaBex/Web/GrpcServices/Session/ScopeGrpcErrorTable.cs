/*
 * Maps three "scope" error codes to gRPC statuses so scope failures reach clients as
 * InvalidArgument, Aborted or Unavailable.
 */
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices.Session;

public sealed class ScopeGrpcErrorTable : IGrpcBusinessErrorTable
{
    public string Area { get; } = "scope";

    public IReadOnlyDictionary<string, StatusCode> Codes { get; } = new Dictionary<string, StatusCode>
    {
        ["scope.request_invalid"] = StatusCode.InvalidArgument,
        ["scope.invalid_response"] = StatusCode.Aborted,
        ["scope.provider_unavailable"] = StatusCode.Unavailable
    };
}
