/*
 * Declares a string-keyed, resettable model catalog grain whose reads may interleave and whose
 * writes each return the updated ModelCatalogSnapshot.
 */
namespace CalsaBex.Orleans;

/// <summary>
/// Grain interface for the model catalog.
/// </summary>
[Alias("CalsaBex.Orleans.IModelCatalogGrain")]
public interface IModelCatalogGrain : IGrainWithStringKey, IResettableGrain
{
    [Alias("GetCatalogAsync")]
    [AlwaysInterleave]
    Task<ModelCatalogSnapshot> GetCatalogAsync();

    [Alias("UpsertAsync")]
    Task<ModelCatalogSnapshot> UpsertAsync(ModelCatalogEntryState entry);

    /// <summary>
    /// Replaces the entries scoped to the given agentCliId.
    /// </summary>
    [Alias("ReplaceEntriesAsync")]
    Task<ModelCatalogSnapshot> ReplaceEntriesAsync(string agentCliId, List<ModelCatalogEntryState> entries);

    /// <summary>
    /// A model is addressed by both modelId and agentCliId.
    /// </summary>
    [Alias("DeleteAsync")]
    Task<ModelCatalogSnapshot> DeleteAsync(string modelId, string agentCliId);
}
