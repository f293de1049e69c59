/*
 * Adapts the scheduled-plan application service to gRPC: each RPC turns optional protobuf fields
 * into nulls, parses project ids into GUIDs, converts request bodies to DTOs, calls the service
 * with the call's cancellation token and maps the result back. Invalid ids and missing bodies are
 * rejected with a BusinessException before the service is reached.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using Volo.Abp;
using ScheduledPlanSaveRequest = CalsaBex.Models.ScheduledPlanSaveRequest;
using ScheduledPlanOccurrenceEditRequest = CalsaBex.Models.ScheduledPlanOccurrenceEditRequest;

namespace CalsaBex.Web.GrpcServices.Community;

public sealed class ScheduledPlansGrpcService(IScheduledPlanAppService plans, GrpcMessageMapper mapper) : ScheduledPlansService.ScheduledPlansServiceBase
{
    /// <summary>
    /// The HasProjectId presence check keeps an unset field apart from an empty one; either way a
    /// blank value becomes null, and only a malformed non-blank value is rejected.
    /// </summary>
    public override async Task<ListScheduledPlansResponse> ListScheduledPlans(ListScheduledPlansRequest request, ServerCallContext context)
        => mapper.ToResponse<ListScheduledPlansResponse>(await plans.List(ParseOptionalGuid(request.HasProjectId ? request.ProjectId : null, "project_id"), context.CancellationToken));

    /// <summary>
    /// Plan ids are passed through as strings without any GUID parsing here, unlike project_id.
    /// </summary>
    public override async Task<GetScheduledPlanResponse> GetScheduledPlan(GetScheduledPlanRequest request, ServerCallContext context)
        => mapper.ToResponse<GetScheduledPlanResponse>(await plans.Get(request.Id, context.CancellationToken));

    /// <summary>
    /// project_id is mandatory for this call: an empty or missing value fails Guid.TryParse and
    /// raises InvalidRequest instead of meaning all projects.
    /// </summary>
    public override async Task<ListScheduledPlanProblemsResponse> ListScheduledPlanProblems(ListScheduledPlanProblemsRequest request, ServerCallContext context)
        => mapper.ToResponse<ListScheduledPlanProblemsResponse>(await plans.ListProblems(ParseGuid(request.ProjectId, "project_id"), context.CancellationToken));

    /// <summary>
    /// Each optional field becomes null when absent, so the service can tell an unset filter from a
    /// default value; for example an unset CollapseDaily reaches it as null rather than false.
    /// </summary>
    public override async Task<ListScheduledPlanOccurrencesResponse> ListScheduledPlanOccurrences(ListScheduledPlanOccurrencesRequest request, ServerCallContext context)
        => mapper.ToResponse<ListScheduledPlanOccurrencesResponse>(await plans.ListOccurrences(
            request.HasRangeStart ? request.RangeStart : null,
            request.HasRangeEnd ? request.RangeEnd : null,
            request.HasDisplayTimeZone ? request.DisplayTimeZone : null,
            request.HasCursor ? request.Cursor : null,
            ParseOptionalGuid(request.HasProjectId ? request.ProjectId : null, "project_id"),
            request.HasCollapseDaily ? request.CollapseDaily : null,
            request.HasAsOf ? request.AsOf : null,
            context.CancellationToken));

    /// <summary>
    /// Body throws RequestBodyRequired when the message has no body, so Create is never called
    /// without one.
    /// </summary>
    public override async Task<CreateScheduledPlanResponse> CreateScheduledPlan(CreateScheduledPlanRequest request, ServerCallContext context)
        => mapper.ToResponse<CreateScheduledPlanResponse>(await plans.Create(Body<ScheduledPlanSaveRequest>(request.Body), context.CancellationToken));

    public override async Task<UpdateScheduledPlanResponse> UpdateScheduledPlan(UpdateScheduledPlanRequest request, ServerCallContext context)
        => mapper.ToResponse<UpdateScheduledPlanResponse>(await plans.Update(request.Id, Body<ScheduledPlanSaveRequest>(request.Body), context.CancellationToken));

    /// <summary>
    /// Delete returns nothing to map, so the reply is a fresh empty message built only after the
    /// deletion completes.
    /// </summary>
    public override async Task<DeleteScheduledPlanResponse> DeleteScheduledPlan(DeleteScheduledPlanRequest request, ServerCallContext context)
    {
        await plans.Delete(request.Id, context.CancellationToken);
        return new DeleteScheduledPlanResponse();
    }

    public override async Task<EditScheduledPlanOccurrenceResponse> EditScheduledPlanOccurrence(EditScheduledPlanOccurrenceRequest request, ServerCallContext context)
        => mapper.ToResponse<EditScheduledPlanOccurrenceResponse>(await plans.EditOccurrence(request.Id, Body<ScheduledPlanOccurrenceEditRequest>(request.Body), context.CancellationToken));

    /// <summary>
    /// An absent OccurrenceAt is passed on as null; what the service does with null is decided
    /// there.
    /// </summary>
    public override async Task<DeleteScheduledPlanOccurrenceResponse> DeleteScheduledPlanOccurrence(DeleteScheduledPlanOccurrenceRequest request, ServerCallContext context)
        => mapper.ToResponse<DeleteScheduledPlanOccurrenceResponse>(await plans.DeleteOccurrence(request.Id, request.HasOccurrenceAt ? request.OccurrenceAt : null, context.CancellationToken));

    public override async Task<RunScheduledPlanResponse> RunScheduledPlan(RunScheduledPlanRequest request, ServerCallContext context)
        => mapper.ToResponse<RunScheduledPlanResponse>(await plans.Run(request.Id, context.CancellationToken));

    public override async Task<StartScheduledPlanResponse> StartScheduledPlan(StartScheduledPlanRequest request, ServerCallContext context)
        => mapper.ToResponse<StartScheduledPlanResponse>(await plans.Start(request.Id, context.CancellationToken));

    public override async Task<ConfirmScheduledPlanQuotaTriggerResponse> ConfirmScheduledPlanQuotaTrigger(ConfirmScheduledPlanQuotaTriggerRequest request, ServerCallContext context)
        => mapper.ToResponse<ConfirmScheduledPlanQuotaTriggerResponse>(await plans.ConfirmQuotaTrigger(request.Id, context.CancellationToken));

    public override async Task<CancelScheduledPlanQuotaTriggerResponse> CancelScheduledPlanQuotaTrigger(CancelScheduledPlanQuotaTriggerRequest request, ServerCallContext context)
        => mapper.ToResponse<CancelScheduledPlanQuotaTriggerResponse>(await plans.CancelQuotaTrigger(request.Id, context.CancellationToken));

    /// <summary>
    /// Null-coalescing throw checks the body before mapping, so ToDto never receives null.
    /// </summary>
    private T Body<T>(Google.Protobuf.IMessage? body) => mapper.ToDto<T>(body ?? throw new BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));

    /// <summary>
    /// Null, empty and whitespace-only values all mean no filter; only non-blank text goes on to
    /// strict parsing.
    /// </summary>
    private static Guid? ParseOptionalGuid(string? value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);

    private static string Require(string value, string message)
        => string.IsNullOrWhiteSpace(value) ? throw new BusinessException("PCode.Grpc.InvalidRequest", message) : value;

    private static T Check<T>(T value, Func<T, string> field, string message)
        => string.IsNullOrWhiteSpace(field(value)) ? throw new BusinessException("PCode.Grpc.InvalidRequest", message) : value;

    /// <summary>
    /// Example: ParseGuid("abc", "project_id") fails TryParse and throws InvalidRequest with the
    /// message "The value 'abc' is not valid for project_id."
    /// </summary>
    private static Guid ParseGuid(string value, string field)
    {
        if (!Guid.TryParse(value, out var id))
        {
            throw new BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.");
        }

        return id;
    }
}
