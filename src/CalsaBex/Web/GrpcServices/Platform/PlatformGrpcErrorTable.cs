/*
 * Maps business-exception codes from the platform gRPC services to the gRPC status returned for
 * them, under the area name "platform". Validation codes become InvalidArgument and missing
 * channels or indexes become NotFound. The git-monitoring and Steam codes map to the status that
 * matches their cause.
 */
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices.Platform;

public sealed class PlatformGrpcErrorTable : IGrpcBusinessErrorTable
{
    public string Area => "platform";

    /// <summary>
    /// Keys are matched with the default ordinal, case-sensitive comparer, so a thrown code must
    /// match an entry exactly; both dotted and upper-snake code styles appear here.
    /// </summary>
    public IReadOnlyDictionary<string, StatusCode> Codes { get; } = new Dictionary<string, StatusCode>
    {
        ["PCode.Reports.InvalidDate"] = StatusCode.InvalidArgument,
        ["PCode.TokenThroughput.InvalidMinutes"] = StatusCode.InvalidArgument,
        ["QUAVAZO_HISTORY_INVALID_RANGE"] = StatusCode.InvalidArgument,
        ["PCode.HistoricalTimeline.InvalidEntityType"] = StatusCode.InvalidArgument,
        ["PCode.HistoricalTimeline.InvalidRange"] = StatusCode.InvalidArgument,
        ["PCode.HistoricalTimeline.InvalidPageSize"] = StatusCode.InvalidArgument,
        ["GIT_MONITORING_SETTINGS_INITIALIZATION_FAILED"] = StatusCode.Unavailable,
        ["GIT_MONITORING_SETTINGS_CONFLICT"] = StatusCode.FailedPrecondition,
        ["PCode.Version.ChannelNotFound"] = StatusCode.NotFound,
        ["PCode.Version.IndexNotAvailable"] = StatusCode.NotFound,
        ["PCode.Steam.Validation"] = StatusCode.InvalidArgument,
        ["PCode.Steam.Timeout"] = StatusCode.DeadlineExceeded,
        ["PCode.Steam.RateLimited"] = StatusCode.ResourceExhausted,
        ["PCode.Steam.Unavailable"] = StatusCode.Unavailable,
    };
}
