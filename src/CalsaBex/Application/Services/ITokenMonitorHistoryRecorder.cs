/*
 * Queues usage snapshots for history; Enqueue returns void, so callers cannot await it.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface ITokenMonitorHistoryRecorder
{
    void Enqueue(TokenMonitorUsageSnapshotDto snapshot);
}
