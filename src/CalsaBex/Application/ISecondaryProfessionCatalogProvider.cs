/*
 * Contract for reading and replacing a secondary profession catalog runtime snapshot.
 */
namespace CalsaBex.Application;

public interface ISecondaryProfessionCatalogProvider
{
    SecondaryProfessionCatalogRuntimeSnapshot GetSnapshot();

    void SetSnapshot(SecondaryProfessionCatalogRuntimeSnapshot snapshot);
}
