/*
 * Defines two lowercase string constants, repository and vault, for task targets.
 */
namespace CalsaBex.Orleans
{
    public static class AutoTaskTargetTypes
    {
        public const string Repository = "repository";
        public const string Vault = "vault";
    }
}
