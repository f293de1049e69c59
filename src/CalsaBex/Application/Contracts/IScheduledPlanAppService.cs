/*
 * Declares the scheduled plan service. It lists, reads, saves and deletes plans, edits or deletes
 * single occurrences, and pages occurrences over a time range. It also runs or starts plans and
 * confirms or cancels a quota trigger. Plan ids and occurrence times travel as strings, and every
 * method takes a cancellation token.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts;

public interface IScheduledPlanAppService
{
    Task<List<ScheduledPlanResponse>> List(Guid? projectId, CancellationToken cancellationToken);
    Task<ScheduledPlanResponse> Get(string id, CancellationToken cancellationToken);
    Task<List<ScheduledPlanDefinitionProblemDto>> ListProblems(Guid projectId, CancellationToken cancellationToken);
    /// <summary>
    /// The range bounds, display time zone, cursor and asOf are all strings. The result is a page
    /// type, and the cursor, projectId and collapseDaily are nullable.
    /// </summary>
    Task<ScheduledPlanOccurrencePageResponse> ListOccurrences(string rangeStart, string rangeEnd, string displayTimeZone, string? cursor, Guid? projectId, bool? collapseDaily, string? asOf, CancellationToken cancellationToken);
    Task<ScheduledPlanResponse> Create(ScheduledPlanSaveRequest request, CancellationToken cancellationToken);
    Task<ScheduledPlanResponse> Update(string id, ScheduledPlanSaveRequest request, CancellationToken cancellationToken);
    Task Delete(string id, CancellationToken cancellationToken);
    Task<ScheduledPlanResponse> EditOccurrence(string id, ScheduledPlanOccurrenceEditRequest request, CancellationToken cancellationToken);
    Task<ScheduledPlanResponse> DeleteOccurrence(string id, string occurrenceAt, CancellationToken cancellationToken);
    /// <summary>
    /// Run returns a session response, while Start and ConfirmQuotaTrigger return an accepted-run
    /// DTO.
    /// </summary>
    Task<SessionResponseDto> Run(string id, CancellationToken cancellationToken);
    Task<ScheduledPlanRunAcceptedDto> Start(string id, CancellationToken cancellationToken);
    Task<ScheduledPlanRunAcceptedDto> ConfirmQuotaTrigger(string id, CancellationToken cancellationToken);
    Task<ScheduledPlanResponse> CancelQuotaTrigger(string id, CancellationToken cancellationToken);
}
