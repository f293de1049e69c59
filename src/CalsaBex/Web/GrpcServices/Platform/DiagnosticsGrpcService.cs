/*
 * Exposes diagnostics reads and debug-state updates over gRPC. Each call forwards to one injected
 * application service and turns the returned DTO into the protobuf response through the shared
 * GrpcMessageMapper. The two update calls also work in the other direction, mapping the request
 * body into an application DTO before the service is called. Only the DLC and Quavazo calls pass
 * the call's cancellation token down; the counter and concurrency calls receive no token. Nothing
 * is held here beyond the injected dependencies.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.HttpApi.GrpcContracts.Platform.V1;
using UpdateDlcDebugStateRequestDto = CalsaBex.Application.Contracts.Dto.UpdateDlcDebugStateRequestDto;
using UpdateQuavazoDebugStateRequestDto = CalsaBex.Application.Contracts.Dto.UpdateQuavazoDebugStateRequestDto;

namespace CalsaBex.Web.GrpcServices.Platform;

/// <summary>
/// gRPC adapter for diagnostics, concurrency, counters, and runtime debug controls.
/// Business rules and state mutations remain in the existing platform application services.
/// </summary>
public sealed class DiagnosticsGrpcService(
    IConcurrencyAppService concurrency,
    IGlobalCounterAppService globalCounters,
    DlcDebugStateAppService dlcDebugState,
    QuavazoDebugAppService quavazoDebug,
    GrpcMessageMapper mapper) : DiagnosticsService.DiagnosticsServiceBase
{
    public override async Task<GetGlobalCountersResponse> GetGlobalCounters(
        GetGlobalCountersRequest request,
        ServerCallContext context)
    {
        var result = await globalCounters.GetSnapshotAsync();
        return mapper.ToResponse<GetGlobalCountersResponse>(result);
    }

    public override async Task<GetConcurrencyStatusResponse> GetConcurrencyStatus(
        GetConcurrencyStatusRequest request,
        ServerCallContext context)
    {
        var result = await concurrency.GetStatusAsync();
        return mapper.ToResponse<GetConcurrencyStatusResponse>(result);
    }

    public override async Task<GetConcurrencyLimitResponse> GetConcurrencyLimit(
        GetConcurrencyLimitRequest request,
        ServerCallContext context)
    {
        var result = await concurrency.GetLimitAsync();
        // The limit result is assigned straight to the message's Result field instead of going
        // through the mapper.
        return new GetConcurrencyLimitResponse { Result = result };
    }

    public override async Task<ActivateConcurrencyOverclockResponse> ActivateConcurrencyOverclock(
        ActivateConcurrencyOverclockRequest request,
        ServerCallContext context)
    {
        var result = await concurrency.ActivateOverclockAsync();
        return mapper.ToResponse<ActivateConcurrencyOverclockResponse>(result);
    }

    public override async Task<GetDlcDebugStateResponse> GetDlcDebugState(
        GetDlcDebugStateRequest request,
        ServerCallContext context)
    {
        // HasDlcId tells an unset optional field apart from its default value, so an omitted id
        // reaches the service as null rather than as the field's default.
        var result = await dlcDebugState.GetAsync(request.HasDlcId ? request.DlcId : null, context.CancellationToken);
        return mapper.ToResponse<GetDlcDebugStateResponse>(result);
    }

    public override async Task<UpdateDlcDebugStateResponse> UpdateDlcDebugState(
        UpdateDlcDebugStateRequest request,
        ServerCallContext context)
    {
        // A protobuf message field is null when the client omits it, so a missing body is rejected
        // with a BusinessException before the mapper or the service sees it.
        if (request.Body == null)
        {
            throw new Volo.Abp.BusinessException(message: "Request body is required.");
        }

        // The alias in the using list selects the application-contract DTO over any type of the
        // same name in the imported gRPC contract namespace.
        var dto = mapper.ToDto<UpdateDlcDebugStateRequestDto>(request.Body);
        var result = await dlcDebugState.UpdateAsync(dto, context.CancellationToken);
        return mapper.ToResponse<UpdateDlcDebugStateResponse>(result);
    }

    public override async Task<GetQuavazoDebugResponse> GetQuavazoDebug(
        GetQuavazoDebugRequest request,
        ServerCallContext context)
    {
        var result = await quavazoDebug.GetAsync(context.CancellationToken);
        return mapper.ToResponse<GetQuavazoDebugResponse>(result);
    }

    public override async Task<UpdateQuavazoDebugResponse> UpdateQuavazoDebug(
        UpdateQuavazoDebugRequest request,
        ServerCallContext context)
    {
        // Same body check as the DLC update, followed by the same map, update and map-back
        // sequence.
        if (request.Body == null)
        {
            throw new Volo.Abp.BusinessException(message: "Request body is required.");
        }

        var dto = mapper.ToDto<UpdateQuavazoDebugStateRequestDto>(request.Body);
        var result = await quavazoDebug.UpdateAsync(dto, context.CancellationToken);
        return mapper.ToResponse<UpdateQuavazoDebugResponse>(result);
    }
}
