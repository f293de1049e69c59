/*
 * Enums naming where a DLC comes from, how its load attempt ended, and which lifecycle stage it is
 * in.
 */
namespace CalsaBex.Dlc
{
    public enum DlcSourceFormat
    {
        /// <summary>
        /// Explicit values keep these numbers fixed even if members are reordered.
        /// </summary>
        ManifestBacked = 0,
        LegacyDirectory = 1
    }

    public enum DlcLoadStatus
    {
        Loaded,
        Enabled,
        Disabled,
        MissingEntryAssembly,
        InvalidManifest,
        Incompatible,
        IntegrityCheckFailed,
        InvalidContract,
        DependencyResolutionFailed,
        GrantRejected,
        Failed,
        FileManifestMissing,
        PolicyFailed
    }

    public enum DlcLifecycleState
    {
        Discovered,
        Loaded,
        Enabled,
        Disabled,
        Rejected,
        Failed
    }
}
