/*
 * Declares asynchronous reads of DLC program option snapshots: all of them in a read-only
 * dictionary keyed by string, or one of them looked up by DLC id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

public interface IDlcProgramOptionReader
{
    Task<IReadOnlyDictionary<string, DlcProgramOptionSnapshot>> GetProgramOptionsAsync(
        CancellationToken cancellationToken = default);

    Task<DlcProgramOptionSnapshot> GetProgramOptionAsync(
        string dlcId,
        CancellationToken cancellationToken = default);
}
