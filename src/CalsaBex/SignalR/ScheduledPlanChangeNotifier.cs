/*
 * Sends a plan-change notice for one project to every client connected to the message hub, and
 * logs the project id before sending.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.SignalR;

/// <summary>
/// Broadcasts ScheduledPlansChanged notifications to every connected client.
/// The payload is intentionally minimal (ProjectId only).
/// </summary>
[AutoConstructor]
public partial class ScheduledPlanChangeNotifier : IScheduledPlanChangeNotifier
{
    private readonly IHubContext<Hubs.MessageHub, Hubs.IMessageClient> _hubContext;
    private readonly ILogger<ScheduledPlanChangeNotifier> _logger;

    public async Task NotifyScheduledPlansChangedAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        // Format "D" gives the 36-character hyphenated form, so the log line and the payload carry
        // the same string.
        var dto = new ScheduledPlansChangedDto { ProjectId = projectId.ToString("D") };
        _logger.LogInformation("Broadcasting ScheduledPlansChanged for project {ProjectId}", dto.ProjectId);
        // Clients.All targets every connection, with no group or user filter.
        await _hubContext.Clients.All.ScheduledPlansChanged(dto);
    }
}
