using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// Grain interface for the trusted skill provider registry.
    /// </summary>
    [Alias("CalsaBex.Orleans.ITrustedSkillProviderGrain")]
    public interface ITrustedSkillProviderGrain : IGrainWithStringKey, IResettableGrain
    {
        /// <summary>
        /// Returns the current trusted provider snapshot.
        /// </summary>
        [Alias("GetSnapshotAsync")]
        [AlwaysInterleave]
        Task<TrustedSkillProviderSnapshot> GetSnapshotAsync();

        /// <summary>
        /// Resolves a raw source string against the trusted providers.
        /// </summary>
        /// <param name="source">Source string to resolve.</param>
        /// <returns>Resolution result, or null when no provider matches.</returns>
        [Alias("ResolveAsync")]
        [AlwaysInterleave]
        Task<TrustedSkillProviderResolutionSnapshot?> ResolveAsync(string source);

        /// <summary>
        /// Creates or updates a trusted provider entry.
        /// </summary>
        [Alias("UpsertAsync")]
        Task<TrustedSkillProviderSnapshot> UpsertAsync(TrustedSkillProviderEntryState entry);

        /// <summary>
        /// Deletes a trusted provider entry by ID.
        /// </summary>
        [Alias("DeleteAsync")]
        Task<TrustedSkillProviderSnapshot> DeleteAsync(string providerId);

        /// <summary>
        /// Resets the trusted provider registry to built-in defaults.
        /// </summary>
        [Alias("ResetToDefaultsAsync")]
        Task<TrustedSkillProviderSnapshot> ResetToDefaultsAsync();
    }
}
