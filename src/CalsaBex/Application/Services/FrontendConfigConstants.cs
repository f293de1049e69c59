/*
 * Shared frontend config values: the current schema version string and the "vault" source marker.
 */
#pragma warning disable CS8618
#nullable disable
namespace CalsaBex.Application.Services
{
    public static class FrontendConfigConstants
    {
        public const string CurrentSchemaVersion = "1.0";
        public const string VaultSource = "vault";
    }
}
