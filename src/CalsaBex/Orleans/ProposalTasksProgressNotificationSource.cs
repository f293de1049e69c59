/*
 * Builds a JSON payload of a proposal's task progress for a session notification. Each read asks
 * the injected resolver for the project path and proposal name, then asks the file service for
 * completed and total counts, and serializes them.
 */
using CalsaBex.DomainServices;
using System.Text.Json;

namespace CalsaBex.Orleans;

internal sealed class ProposalTasksProgressNotificationSource : ISessionNotificationSource
{
    internal const string NotificationKind = "proposal.tasks.progress";

    private readonly IOpenSpecFileService _openSpecFileService;
    /// <summary>
    /// Invoked on every read, so the location is looked up again each time instead of fixed at
    /// construction.
    /// </summary>
    private readonly Func<CancellationToken, Task<ProposalTasksLocation?>> _resolveLocation;

    public ProposalTasksProgressNotificationSource(
        IOpenSpecFileService openSpecFileService,
        Func<CancellationToken, Task<ProposalTasksLocation?>> resolveLocation)
    {
        _openSpecFileService = openSpecFileService;
        _resolveLocation = resolveLocation;
    }

    public string Kind => NotificationKind;

    public async Task<string?> ReadPayloadJsonAsync(CancellationToken cancellationToken)
    {
        var location = await _resolveLocation(cancellationToken);
        if (location == null)
        {
            return null;
        }

        var progress = await _openSpecFileService.GetProposalTasksProgressAsync(
            location.ProjectPath,
            location.ProposalName);

        // A null from either step yields a null payload, not an empty one.
        if (progress == null)
        {
            return null;
        }

        return JsonSerializer.Serialize(new ProposalTasksProgressPayload(
            progress.Completed,
            progress.Total));
    }
}
