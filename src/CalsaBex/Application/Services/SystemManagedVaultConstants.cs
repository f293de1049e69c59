namespace CalsaBex.Application.Services;

/// <summary>
/// Registry type and ids of the vaults the program manages itself.
/// </summary>
public static class SystemManagedVaultConstants
{
    /// <summary>Registry type reserved for system-managed entries.</summary>
    public const string SystemManagedVaultType = "system-managed";

    public const string ProjectDataVaultId = "projectdata";
    public const string PersonalDataVaultId = "personaldata";
    public const string SystemPresetsVaultId = "systempresets";

    public static bool IsSystemManagedType(string? type) =>
        string.Equals(type?.Trim(), SystemManagedVaultType, StringComparison.OrdinalIgnoreCase);
}
