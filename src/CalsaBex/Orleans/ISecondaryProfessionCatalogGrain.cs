/*
 * Declares a string-keyed Orleans grain contract for a secondary profession catalog; every call
 * returns a full catalog snapshot, including the upsert, replace and delete mutations.
 */
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans
{
    [Alias("CalsaBex.Orleans.ISecondaryProfessionCatalogGrain")]
    public interface ISecondaryProfessionCatalogGrain
        : IGrainWithStringKey
    {
        [Alias("GetCatalogAsync")]
        [AlwaysInterleave]
        Task<SecondaryProfessionCatalogSnapshot> GetCatalogAsync();

        [Alias("UpsertAsync")]
        Task<SecondaryProfessionCatalogSnapshot> UpsertAsync(
            SecondaryProfessionCatalogEntryState entry);

        [Alias("ReplaceEntriesAsync")]
        Task<SecondaryProfessionCatalogSnapshot> ReplaceEntriesAsync(
            string primaryProfessionId,
            List<SecondaryProfessionCatalogEntryState> entries);

        [Alias("DeleteAsync")]
        Task<SecondaryProfessionCatalogSnapshot> DeleteAsync(
            string secondaryProfessionId,
            string primaryProfessionId);
    }
}
