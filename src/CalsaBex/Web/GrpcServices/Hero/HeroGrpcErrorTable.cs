/*
 * Supplies a fixed lookup from hero business error keys to gRPC status codes, published under the
 * area name "hero" through the IGrpcBusinessErrorTable interface.
 */
using Grpc.Core;
namespace CalsaBex.Web.GrpcServices.Hero;

public sealed class HeroGrpcErrorTable : IGrpcBusinessErrorTable
{
    public string Area => "hero";
    /// <summary>
    /// The dictionary is filled once at construction and exposed read-only, so no key is added
    /// after that.
    /// </summary>
    public IReadOnlyDictionary<string, StatusCode> Codes { get; } = new Dictionary<string, StatusCode>
    {
        ["fallback-required"] = StatusCode.FailedPrecondition,
        ["favorite-not-found"] = StatusCode.NotFound,
        ["favorite-duplicate-name"] = StatusCode.AlreadyExists,
        ["favorite-conflict"] = StatusCode.FailedPrecondition,
        ["favorite-configuration-conflict"] = StatusCode.FailedPrecondition,
        ["favorite-invalid-reference"] = StatusCode.InvalidArgument,
        ["favorite-invalid-name"] = StatusCode.InvalidArgument,
        ["favorite-limit-exceeded"] = StatusCode.ResourceExhausted
    };
}
