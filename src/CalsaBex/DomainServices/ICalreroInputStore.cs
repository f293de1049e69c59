/*
 * Declares storage for input messages: InsertAsync saves one and returns a new Guid, which
 * GetAsync takes to read it back.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Models;

namespace CalsaBex.DomainServices
{
    public interface ICalreroInputStore
    {
        Task<Guid> InsertAsync(CalreroInputMessage message, CancellationToken cancellationToken = default);
        Task<CalreroInputMessage> GetAsync(Guid id, CancellationToken cancellationToken = default);
    }
}
