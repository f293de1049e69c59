using Orleans;
using CalsaBex.Models;
using System.Text.Json.Serialization;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans grain responsible for storing and retrieving an exact local achievement report archive.
/// </summary>
[Alias("CalsaBex.Orleans.IAchievementReportArchiveGrain")]
public interface IAchievementReportArchiveGrain : IGrainWithStringKey
{
    /// <summary>
    /// Retrieves the stored archive for the requested exact local day.
    /// </summary>
    /// <returns>The archived report envelope for the requested day.</returns>
    [AlwaysInterleave]
    ValueTask<DailyAchievementReportArchiveEnvelope> GetArchiveAsync();

    /// <summary>
    /// Persists one exact local archive envelope, typically during daily reward settlement.
    /// </summary>
    /// <param name="envelope">The archive envelope that should be persisted.</param>
    /// <returns>A task that completes after the archive has been stored.</returns>
    Task SaveArchiveAsync(DailyAchievementReportArchiveEnvelope envelope);
}
