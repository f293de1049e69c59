using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.VsCodeServer;
using CalsaBex.Models.Workflow.VsCodeServer;
using Orleans;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// Singleton grain for VsCodeServer runtime state.
    /// Stores runtime snapshot with remediation prompt support.
    /// </summary>
    public interface IVsCodeServerRuntimeStateGrain : IGrainWithIntegerKey, IVsCodeServerRuntimeOrleansService
    {
        /// <summary>
        /// Gets remediation state for the grain.
        /// </summary>
        Task<VsCodeServerRemediationState> GetRemediationStateAsync();

        /// <summary>
        /// Resets remediation state.
        /// </summary>
        Task ResetRemediationStateAsync();
    }

    /// <summary>
    /// Represents the remediation state for the grain.
    /// </summary>
    [GenerateSerializer]
    [Alias("CalsaBex.Orleans.VsCodeServerRemediationState")]
    public record VsCodeServerRemediationState
    {
        /// <summary>
        /// Keys and values are whatever the grain stores; null means no readiness prompts are
        /// recorded, which differs from an empty dictionary.
        /// </summary>
        [Id(0)] public Dictionary<string, ReadinessRemediationPrompt>? ReadinessPrompts { get; set; }
        [Id(1)] public RuntimeRemediationPrompt? RuntimePrompt { get; set; }
    }

    /// <summary>
    /// Runtime snapshot for serialization.
    /// </summary>
    [GenerateSerializer]
    [Alias("CalsaBex.Orleans.VsCodeServerRuntimeSnapshot")]
    public class VsCodeServerRuntimeSnapshot
    {
        [Id(0)] public VsCodeServerRuntimeStatusKind Status { get; set; }
        /// <summary>
        /// Defaults to an empty array so a snapshot that never had capabilities set serializes
        /// without a null.
        /// </summary>
        [Id(4)] public string[] ActiveCapabilities { get; set; } = Array.Empty<string>();
        [Id(5)] public string? Host { get; set; }
        [Id(6)] public int? ConfiguredPort { get; set; }
        /// <summary>
        /// Kept apart from ConfiguredPort, so the port actually in use can differ from the one
        /// requested in settings.
        /// </summary>
        [Id(7)] public int? EffectivePort { get; set; }
        [Id(8)] public string? BaseUrl { get; set; }
        [Id(9)] public string? AuthMode { get; set; }
        [Id(10)] public string? Source { get; set; }
        [Id(11)] public bool SourceLocked { get; set; }
        [Id(12)] public bool HasSecret { get; set; }
        [Id(13)] public string? SecretSource { get; set; }
        /// <summary>
        /// Gaps in the Id numbers are allowed; Orleans matches members by Id, so existing Ids must
        /// never be renumbered or reused.
        /// </summary>
        [Id(17)] public DateTimeOffset? LastAttemptedAtUtc { get; set; }
        [Id(19)] public string? LastError { get; set; }
        [Id(20)] public string? StatusMessage { get; set; }
    }
}
