using System.Runtime.InteropServices;
using TallaTia.Libs.Core.Discovery;

namespace TallaTia.Libs.Core.Process;

/// <summary>Whether a cgroup controller can cap a launched process; <see cref="ReasonCode"/> says why not.</summary>
public sealed record CgroupScopeCapability(bool Supported, string ReasonCode);

/// <summary>
/// Finds out once whether agent CLIs can be started inside a transient systemd scope with memory and CPU caps:
/// Linux, cgroup v2, a reachable systemd manager (the user's, or the system's for root), <c>systemd-run</c> on
/// PATH, and the memory or cpu controller delegated to the manager's subtree.
/// </summary>
public sealed class CgroupScopeCapabilityProbe
{
    public const string SupportedReason = "supported";
    public const string NotLinuxReason = "not-linux";
    public const string CgroupV1Reason = "cgroup-v2-unavailable";
    public const string SystemdRunMissingReason = "systemd-run-missing";
    public const string ManagerUnavailableReason = "systemd-manager-unavailable";
    public const string ControllerNotDelegatedReason = "controller-not-delegated";

    private const string CgroupRoot = "/sys/fs/cgroup";

    private readonly Lazy<ProbeState> _state;

    public CgroupScopeCapabilityProbe()
        : this(CgroupRoot, new CliExecutableResolver())
    {
    }

    internal CgroupScopeCapabilityProbe(string cgroupRoot, CliExecutableResolver resolver)
    {
        _state = new Lazy<ProbeState>(() => Probe(cgroupRoot, resolver), LazyThreadSafetyMode.ExecutionAndPublication);
    }

    /// <summary>The shared instance used when none is injected.</summary>
    public static CgroupScopeCapabilityProbe Default { get; } = new();

    /// <summary>Memory capability (MemoryMax).</summary>
    public CgroupScopeCapability GetCapability() => _state.Value.Memory;

    /// <summary>CPU capability (CPUQuota).</summary>
    public CgroupScopeCapability GetCpuCapability() => _state.Value.Cpu;

    /// <summary>The systemd-run executable, or null when scopes are unsupported.</summary>
    public string? SystemdRunPath => _state.Value.SystemdRunPath;

    /// <summary>Whether the scope goes to the user's manager (<c>--user</c>) rather than the system's.</summary>
    public bool UsesUserManager => _state.Value.UserManager;

    private static ProbeState Probe(string cgroupRoot, CliExecutableResolver resolver)
    {
        if (!OperatingSystem.IsLinux())
        {
            return ProbeState.Unsupported(NotLinuxReason);
        }

        if (!File.Exists(Path.Combine(cgroupRoot, "cgroup.controllers")))
        {
            return ProbeState.Unsupported(CgroupV1Reason);
        }

        var systemdRun = resolver.ResolveExecutablePath("systemd-run");
        if (systemdRun is null)
        {
            return ProbeState.Unsupported(SystemdRunMissingReason);
        }

        var uid = GetEffectiveUserId();
        var userManager = uid != 0;
        string controllersFile;
        if (userManager)
        {
            // The user manager listens on $XDG_RUNTIME_DIR/systemd/private; without it systemd-run --user fails.
            var runtimeDirectory = System.Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR") ?? $"/run/user/{uid}";
            if (!File.Exists(Path.Combine(runtimeDirectory, "systemd", "private")))
            {
                return ProbeState.Unsupported(ManagerUnavailableReason);
            }

            controllersFile = Path.Combine(cgroupRoot, "user.slice", $"user-{uid}.slice", $"user@{uid}.service", "cgroup.controllers");
        }
        else
        {
            if (!Directory.Exists("/run/systemd/system"))
            {
                return ProbeState.Unsupported(ManagerUnavailableReason);
            }

            controllersFile = Path.Combine(cgroupRoot, "cgroup.subtree_control");
        }

        var controllers = ReadControllers(controllersFile);
        return new ProbeState(
            Capability(controllers.Contains("memory")),
            Capability(controllers.Contains("cpu")),
            systemdRun,
            userManager);
    }

    private static CgroupScopeCapability Capability(bool delegated) =>
        new(delegated, delegated ? SupportedReason : ControllerNotDelegatedReason);

    private static HashSet<string> ReadControllers(string path)
    {
        try
        {
            return File.Exists(path)
                ? File.ReadAllText(path).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).ToHashSet(StringComparer.Ordinal)
                : [];
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    private static uint GetEffectiveUserId()
    {
        try
        {
            return geteuid();
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException)
        {
            return uint.MaxValue;
        }
    }

    [DllImport("libc", SetLastError = false)]
    private static extern uint geteuid();

    private sealed record ProbeState(CgroupScopeCapability Memory, CgroupScopeCapability Cpu, string? SystemdRunPath, bool UserManager)
    {
        public static ProbeState Unsupported(string reason) =>
            new(new CgroupScopeCapability(false, reason), new CgroupScopeCapability(false, reason), null, false);
    }
}
