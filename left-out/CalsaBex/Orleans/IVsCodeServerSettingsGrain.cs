/*
 * Declares a string-keyed Orleans grain contract that returns the current VS Code server settings
 * snapshot and applies an upsert request, returning the resulting snapshot, alongside the
 * serializable snapshot class exchanged by both calls.
 */
using System;
using System.Threading.Tasks;
using CalsaBex.Models.Workflow.VsCodeServer;
using Orleans;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// Singleton grain for VsCodeServer settings.
    /// </summary>
    public interface IVsCodeServerSettingsGrain : IGrainWithStringKey
    {
        /// <summary>
        /// Gets the current settings snapshot.
        /// </summary>
        Task<VsCodeServerSettingsSnapshot> GetSettingsSnapshotAsync();

        /// <summary>
        /// Creates or updates the settings.
        /// </summary>
        Task<VsCodeServerSettingsSnapshot> UpsertSettingsSnapshotAsync(UpsertVsCodeServerSettingsRequest request);
    }

    /// <summary>
    /// Settings snapshot for serialization.
    /// </summary>
    [GenerateSerializer]
    [Alias("CalsaBex.Orleans.VsCodeServerSettingsSnapshot")]
    public class VsCodeServerSettingsSnapshot
    {
        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        [Id(0)] public bool? Enabled { get; set; }
        [Id(1)] public string? Language { get; set; }
        /// <summary>
        /// Orleans matches serialized members by their Id values rather than by order, so existing
        /// Ids must stay unchanged and unused numbers such as 2 to 5 can be assigned later.
        /// </summary>
        [Id(6)] public string? CodeServerHost { get; set; }
        [Id(7)] public int? CodeServerPort { get; set; }
        [Id(8)] public string? CodeServerAuthMode { get; set; }
        [Id(9)] public string? CodeServerSecret { get; set; }
        [Id(10)] public bool CodeServerHasSecret { get; set; }
        [Id(11)] public string? CodeServerSecretSource { get; set; }
        [Id(12)] public string? CodeServerSource { get; set; }
        [Id(13)] public bool CodeServerSourceLocked { get; set; }
        [Id(14)] public DateTimeOffset? UpdatedAtUtc { get; set; }
    }
}
