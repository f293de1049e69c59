namespace CalsaBex.Application.Contracts;

/// <summary>
/// Stable platform-owned response contracts for clients that must distinguish a
/// request the platform refused to perform from an outage of an otherwise valid request.
/// </summary>
public static class PlatformErrorCodes
{
    /// <summary>
    /// Codes are matched by clients as exact strings; renaming one breaks clients that branch on
    /// it.
    /// </summary>
    public const string InvalidReportDate = "PCode.Reports.InvalidDate";

    // Section-level statuses keep the contract local to the capability that owns the resource.
    public const string InvalidTokenThroughputMinutes = "PCode.TokenThroughput.InvalidMinutes";
    /// <summary>
    /// These keep an upper-case style that differs from the dotted PCode codes; clients depend on
    /// the exact text.
    /// </summary>
    public const string GitMonitoringInitializationFailed =
        "GIT_MONITORING_SETTINGS_INITIALIZATION_FAILED";
    /// <summary>
    /// Returned when a concurrent settings update conflicts.
    /// </summary>
    public const string GitMonitoringConflict = "GIT_MONITORING_SETTINGS_CONFLICT";

    public const string QuavazoHistoryInvalidRange = "QUAVAZO_HISTORY_INVALID_RANGE";
    /// <summary>
    /// Three separate codes let clients tell apart a bad entity type, a bad range and a bad page
    /// size.
    /// </summary>
    public const string HistoricalTimelineInvalidEntityType =
        "PCode.HistoricalTimeline.InvalidEntityType";
    public const string HistoricalTimelineInvalidRange =
        "PCode.HistoricalTimeline.InvalidRange";
    public const string HistoricalTimelineInvalidPageSize =
        "PCode.HistoricalTimeline.InvalidPageSize";

    /// <summary>
    /// A missing channel and an unavailable index are distinct outcomes for clients.
    /// </summary>
    public const string VersionChannelNotFound = "PCode.Version.ChannelNotFound";
    public const string VersionIndexNotAvailable = "PCode.Version.IndexNotAvailable";
}
