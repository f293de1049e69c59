/*
 * Records one completed execution's token count for a hero at a UTC completion time.
 */
namespace CalsaBex.DomainServices
{
    public interface IQuavazoService
    {
        Task AddFromExecutionAsync(string executionMessageId, string heroId, long tokenCount, DateTime completedAtUtc, CancellationToken cancellationToken = default);
    }
}
