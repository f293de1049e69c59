using System.Diagnostics;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace TallaTia.Libs.Core.Process;

/// <summary>
/// Rewrites a start so the process runs inside a transient systemd scope carrying the memory and CPU caps:
/// <c>systemd-run [--user] --scope --quiet --collect -p MemoryMax=…M -p CPUQuota=…% -- program args…</c>.
/// A cap whose controller is not available is left out; with none left the start is not changed.
/// </summary>
public static class CgroupScopeLauncher
{
    public static void Apply(ProcessStartInfo startInfo, CliResourceLimits limits, CgroupScopeCapabilityProbe probe, ILogger? logger)
    {
        ArgumentNullException.ThrowIfNull(startInfo);
        ArgumentNullException.ThrowIfNull(limits);
        ArgumentNullException.ThrowIfNull(probe);

        var properties = new List<string>();
        if (limits.MemoryMegabytes is > 0 and var memory)
        {
            var capability = probe.GetCapability();
            if (capability.Supported)
            {
                properties.Add("MemoryMax=" + memory.ToString(CultureInfo.InvariantCulture) + "M");
            }
            else
            {
                logger?.LogWarning("Agent CLI memory limit of {Megabytes} MB is not applied: {Reason}.", memory, capability.ReasonCode);
            }
        }

        if (limits.CpuPercent is > 0 and var cpu)
        {
            var capability = probe.GetCpuCapability();
            if (capability.Supported)
            {
                properties.Add("CPUQuota=" + cpu.ToString(CultureInfo.InvariantCulture) + "%");
            }
            else
            {
                logger?.LogWarning("Agent CLI CPU limit of {Percent}% is not applied: {Reason}.", cpu, capability.ReasonCode);
            }
        }

        if (properties.Count == 0 || probe.SystemdRunPath is not { } systemdRun)
        {
            return;
        }

        // A raw argument string cannot be carried behind "--" safely; the caller moves it into ArgumentList first.
        if (!string.IsNullOrEmpty(startInfo.Arguments))
        {
            logger?.LogWarning("Agent CLI resource limits are not applied: the start uses a raw argument string.");
            return;
        }

        var wrapped = new List<string>();
        if (probe.UsesUserManager)
        {
            wrapped.Add("--user");
        }

        wrapped.AddRange(["--scope", "--quiet", "--collect"]);
        foreach (var property in properties)
        {
            wrapped.Add("-p");
            wrapped.Add(property);
        }

        wrapped.Add("--");
        wrapped.Add(startInfo.FileName);
        wrapped.AddRange(startInfo.ArgumentList);

        startInfo.FileName = systemdRun;
        startInfo.ArgumentList.Clear();
        foreach (var argument in wrapped)
        {
            startInfo.ArgumentList.Add(argument);
        }

        logger?.LogDebug("Agent CLI starts in a systemd scope with {Properties}.", string.Join(", ", properties));
    }
}
