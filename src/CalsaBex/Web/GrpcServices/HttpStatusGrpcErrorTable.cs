/*
 * Translates HTTP status codes into gRPC status codes and publishes the result as an error table
 * under the area name "http-status". Codes is built from the static Statuses map by prefixing each
 * status number with "PCode.Grpc.Http". CodeFor builds keys in the same form, so every key it
 * returns is present in Codes.
 */
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices;

public sealed class HttpStatusGrpcErrorTable : IGrpcBusinessErrorTable
{
    private static readonly Dictionary<int, StatusCode> Statuses = new()
    {
        [StatusCodes.Status400BadRequest] = StatusCode.InvalidArgument,
        [StatusCodes.Status401Unauthorized] = StatusCode.Unauthenticated,
        [StatusCodes.Status403Forbidden] = StatusCode.PermissionDenied,
        [StatusCodes.Status404NotFound] = StatusCode.NotFound,
        [StatusCodes.Status408RequestTimeout] = StatusCode.DeadlineExceeded,
        [StatusCodes.Status409Conflict] = StatusCode.FailedPrecondition,
        [StatusCodes.Status410Gone] = StatusCode.Unimplemented,
        [StatusCodes.Status413PayloadTooLarge] = StatusCode.ResourceExhausted,
        [StatusCodes.Status422UnprocessableEntity] = StatusCode.InvalidArgument,
        [StatusCodes.Status429TooManyRequests] = StatusCode.ResourceExhausted,
        [StatusCodes.Status500InternalServerError] = StatusCode.Internal,
        [StatusCodes.Status501NotImplemented] = StatusCode.Unimplemented,
        [StatusCodes.Status502BadGateway] = StatusCode.Unavailable,
        [StatusCodes.Status503ServiceUnavailable] = StatusCode.Unavailable,
        [StatusCodes.Status504GatewayTimeout] = StatusCode.DeadlineExceeded
    };
    public string Area { get; } = "http-status";
    public IReadOnlyDictionary<string, StatusCode> Codes { get; } = Statuses.ToDictionary(pair => $"PCode.Grpc.Http{pair.Key}", pair => pair.Value);
    /// <summary>
    /// Statuses not in the map fall back by range. For example, 418 gives "PCode.Grpc.Http400" and
    /// 507 gives "PCode.Grpc.Http500", and any unlisted value below 500, even 200, lands on 400.
    /// Both fallback keys exist in the table.
    /// </summary>
    public static string CodeFor(int status) => $"PCode.Grpc.Http{(Statuses.ContainsKey(status) ? status : status >= 500 ? 500 : 400)}";
}
