namespace CalsaBex.Application;

/// <summary>
/// Holds the model catalog that the start-up initializer loaded. Until then the snapshot is the
/// stale fallback with no items.
/// </summary>
public sealed class ModelCatalogProvider : IModelCatalogProvider
{
    private readonly Lock _gate = new();
    private ModelCatalogRuntimeSnapshot _snapshot = new();

    public ModelCatalogRuntimeSnapshot GetSnapshot()
    {
        lock (_gate)
        {
            return _snapshot;
        }
    }

    public void SetSnapshot(ModelCatalogRuntimeSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        lock (_gate)
        {
            _snapshot = snapshot;
        }
    }
}
