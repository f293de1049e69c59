/*
 * Holds a fixed table that maps business error code strings to gRPC status codes for the "config"
 * area, built once per instance when Codes is initialised. Lookups use the ordinal comparer, so a
 * code matches only when its case is exactly the same. The services in this folder throw several
 * of these codes themselves: PCode.Config.RequestBodyRequired, PCode.StandardPhrase.Invalid, both
 * PCode.PlanningDirection codes and INVALID_REQUEST.
 */
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices.Config;

/// <summary>
/// Maps Config service API 中已有 err_code 表述的业务错误到 gRPC 状态码。
/// </summary>
public sealed class ConfigGrpcErrorTable : IGrpcBusinessErrorTable
{
    public string Area => "config";

    public IReadOnlyDictionary<string, StatusCode> Codes { get; } = BuildCodes();

    private static Dictionary<string, StatusCode> BuildCodes()
    {
        // Indexer-style initialisers overwrite instead of throwing, so a repeated key would
        // silently keep the status given last.
        var table = new Dictionary<string, StatusCode>(StringComparer.Ordinal)
        {
            ["PCode.Images.NotFound"] = StatusCode.NotFound,
            ["PCode.Images.Forbidden"] = StatusCode.PermissionDenied,
            ["PCode.Images.InvalidSessionId"] = StatusCode.InvalidArgument,
            ["PCode.Images.ImageIdRequired"] = StatusCode.InvalidArgument,
            ["PCode.DoubaoVoice.ConnectionFailed"] = StatusCode.InvalidArgument,
            ["PCode.Favorites.NotFound"] = StatusCode.NotFound,
            ["PCode.Favorites.PayloadTooLarge"] = StatusCode.ResourceExhausted,
            ["PCode.Config.RequestBodyRequired"] = StatusCode.InvalidArgument,
            ["PCode.SystemReset.ConfirmationRequired"] = StatusCode.InvalidArgument,
            ["PCode.SystemReset.InProgress"] = StatusCode.FailedPrecondition,
            ["PCode.SystemReset.Failed"] = StatusCode.Internal,
            ["PCode.StandardPhrase.Invalid"] = StatusCode.InvalidArgument,
            ["PCode.PlanningDirection.Invalid"] = StatusCode.InvalidArgument,
            ["PCode.PlanningDirection.InvalidConfiguration"] = StatusCode.Internal,
            ["PCode.Grpc.UnknownFields"] = StatusCode.InvalidArgument,
            ["INVALID_REQUEST"] = StatusCode.InvalidArgument,
            ["UNAUTHORIZED"] = StatusCode.PermissionDenied,
            ["COMMAND_NOT_FOUND"] = StatusCode.InvalidArgument,
            ["PROJECT_NOT_FOUND"] = StatusCode.NotFound,
            ["SUB_PATH_NOT_FOUND"] = StatusCode.InvalidArgument,
            ["INVALID_WORKING_DIR"] = StatusCode.InvalidArgument,
            ["TIMEOUT"] = StatusCode.DeadlineExceeded,
            ["EXECUTION_FAILED"] = StatusCode.Internal,
        };

        // Adds six suffixed codes for each of the two prefixes, twelve entries in all. For
        // example, "character_template_timeout" maps to DeadlineExceeded, while the
        // upstream-failure, empty-payload and invalid-JSON codes all map to Unavailable.
        foreach (var prefix in new[] { "agent_template", "character_template" })
        {
            table[prefix + "_invalid_path"] = StatusCode.InvalidArgument;
            table[prefix + "_not_found"] = StatusCode.NotFound;
            table[prefix + "_upstream_failure"] = StatusCode.Unavailable;
            table[prefix + "_empty_payload"] = StatusCode.Unavailable;
            table[prefix + "_invalid_json"] = StatusCode.Unavailable;
            table[prefix + "_timeout"] = StatusCode.DeadlineExceeded;
        }

        // The finished table has 35 entries: 23 from the initialiser and 12 from the loop.
        return table;
    }
}
