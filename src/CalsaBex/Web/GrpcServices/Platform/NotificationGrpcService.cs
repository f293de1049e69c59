/*
 * Serves the voice-reminder catalog over gRPC. The single call ignores its request fields, reads
 * the catalog from the injected service with the call's cancellation token, and returns it
 * converted by the shared message mapper.
 */
using Grpc.Core;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Platform.V1;

namespace CalsaBex.Web.GrpcServices.Platform;

/// <summary>
/// gRPC read adapter for the voice-reminder catalog.
/// </summary>
public sealed class NotificationGrpcService(
    IVoiceReminderCatalogService catalog,
    GrpcMessageMapper mapper) : NotificationService.NotificationServiceBase
{
    public override async Task<GetVoiceReminderCatalogResponse> GetVoiceReminderCatalog(
        GetVoiceReminderCatalogRequest request,
        ServerCallContext context)
    {
        var result = await catalog.GetCatalogAsync(context.CancellationToken);
        return mapper.ToResponse<GetVoiceReminderCatalogResponse>(result);
    }
}
