namespace TallaTia.Libs.Core.Process;

/// <summary>
/// Per-process resource caps for an agent CLI. A null value means no cap of that kind. CPU is in percent of one
/// logical core, so 200 allows two cores.
/// </summary>
public sealed record CliResourceLimits(int? MemoryMegabytes, int? CpuPercent = null);
