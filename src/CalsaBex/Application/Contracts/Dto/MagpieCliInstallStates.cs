/*
 * Install state of the Magpie CLI: installed, not installed, or unknown.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class MagpieCliInstallStates
{
    public const string Installed = "installed";
    public const string NotInstalled = "not-installed";
    public const string Unknown = "unknown";
}
