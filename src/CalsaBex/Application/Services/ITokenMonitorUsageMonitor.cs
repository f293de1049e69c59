/*
 * Exposes the latest usage snapshot through Latest and accepts new runtime settings through
 * ApplyAsync, with optional cancellation.
 */
using CalsaBex.Application.Contracts.Dto;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface ITokenMonitorUsageMonitor
{
    TokenMonitorUsageSnapshotDto Latest { get; }

    Task ApplyAsync(
        TokenMonitorRuntimeSettings settings,
        CancellationToken cancellationToken = default);
}
