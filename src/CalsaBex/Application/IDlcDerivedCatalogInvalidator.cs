/*
 * Declares one asynchronous operation, keyed by a DLC id string, that returns no value.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application;

public interface IDlcDerivedCatalogInvalidator
{
    Task InvalidateAsync(string dlcId, CancellationToken cancellationToken = default);
}
