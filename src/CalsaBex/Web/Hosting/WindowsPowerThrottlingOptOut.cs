using System.Runtime.InteropServices;

namespace CalsaBex.Web.Hosting;

public enum PowerThrottlingOptOutStatus
{
    Applied,
    NotApplicable,
    Failed
}

/// <summary>
/// ErrorCode is the Win32 error of a failed call and 0 otherwise.
/// </summary>
public readonly record struct PowerThrottlingOptOutResult(PowerThrottlingOptOutStatus Status, int ErrorCode);

/// <summary>
/// Opts the backend process out of Windows execution-speed throttling (EcoQoS), so the host keeps
/// full speed while its window is in the background. Does nothing on other platforms.
/// </summary>
public static class WindowsPowerThrottlingOptOut
{
    private const int ProcessPowerThrottling = 4;
    private const uint ProcessPowerThrottlingCurrentVersion = 1;
    private const uint ProcessPowerThrottlingExecutionSpeed = 0x1;

    [StructLayout(LayoutKind.Sequential)]
    private struct ProcessPowerThrottlingState
    {
        public uint Version;
        public uint ControlMask;
        public uint StateMask;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetProcessInformation(
        IntPtr hProcess,
        int processInformationClass,
        ref ProcessPowerThrottlingState processInformation,
        uint processInformationSize);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GetCurrentProcess();

    public static PowerThrottlingOptOutResult Apply()
    {
        if (!OperatingSystem.IsWindows())
        {
            return new PowerThrottlingOptOutResult(PowerThrottlingOptOutStatus.NotApplicable, 0);
        }

        // Controlling execution speed with its state bit cleared turns throttling off for the process.
        var state = new ProcessPowerThrottlingState
        {
            Version = ProcessPowerThrottlingCurrentVersion,
            ControlMask = ProcessPowerThrottlingExecutionSpeed,
            StateMask = 0
        };

        return SetProcessInformation(
            GetCurrentProcess(),
            ProcessPowerThrottling,
            ref state,
            (uint)Marshal.SizeOf<ProcessPowerThrottlingState>())
            ? new PowerThrottlingOptOutResult(PowerThrottlingOptOutStatus.Applied, 0)
            : new PowerThrottlingOptOutResult(PowerThrottlingOptOutStatus.Failed, Marshal.GetLastWin32Error());
    }
}
