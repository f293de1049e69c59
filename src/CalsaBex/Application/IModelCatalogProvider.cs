/*
 * Declares a synchronous get and set of one model catalog runtime snapshot.
 */
namespace CalsaBex.Application;

public interface IModelCatalogProvider
{
    ModelCatalogRuntimeSnapshot GetSnapshot();
    void SetSnapshot(ModelCatalogRuntimeSnapshot snapshot);
}
