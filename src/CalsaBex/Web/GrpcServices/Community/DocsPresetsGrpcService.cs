/*
 * Serves documentation presets over gRPC by delegating to the docs application service and handing
 * back both its payload and its cache headers. Each RPC awaits the service with the call's
 * cancellation token, copies the returned cache headers onto the underlying HTTP response, then
 * maps the payload into the gRPC reply message.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;

namespace CalsaBex.Web.GrpcServices.Community;

public sealed class DocsPresetsGrpcService(IDocsPresetAppService docs, GrpcMessageMapper mapper) : DocsPresetsService.DocsPresetsServiceBase
{
    public override async Task<GetDocsPresetIndexResponse> GetDocsPresetIndex(GetDocsPresetIndexRequest request, ServerCallContext context)
    {
        var proxy = await docs.GetIndexAsync(context.CancellationToken);
        ForwardCacheHeaders(context, proxy.CacheHeaders);
        return mapper.ToResponse<GetDocsPresetIndexResponse>(proxy.Payload);
    }

    public override async Task<GetDocsProviderPresetResponse> GetDocsProviderPreset(GetDocsProviderPresetRequest request, ServerCallContext context)
    {
        var proxy = await docs.GetProviderPresetAsync(request.PresetType, request.ProviderFileName, context.CancellationToken);
        ForwardCacheHeaders(context, proxy.CacheHeaders);
        return mapper.ToResponse<GetDocsProviderPresetResponse>(proxy.Payload);
    }

    private static void ForwardCacheHeaders(ServerCallContext context, IReadOnlyDictionary<string, string[]> headers)
    {
        // GetHttpContext reaches the ASP.NET Core response behind the gRPC call, so headers set
        // here travel with the reply.
        var response = context.GetHttpContext().Response;
        foreach (var (name, values) in headers)
        {
            // Indexer assignment replaces any existing header with the same name rather than
            // appending; an empty dictionary leaves the response untouched.
            response.Headers[name] = values;
        }
    }
}
