/*
 * Exposes channel version queries over gRPC, forwarding each call to the channel version service
 * and converting its result with the message mapper. Requests that omit a channel fall back to the
 * stable channel. Missing results become business exceptions whose codes the platform error table
 * maps to NotFound.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using GrpcContracts = CalsaBex.HttpApi.GrpcContracts.Platform.V1;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Platform;

public sealed class VersionGrpcService : GrpcContracts.VersionService.VersionServiceBase
{
    private readonly IChannelVersionService _channelVersions;
    private readonly GrpcMessageMapper _mapper;
    /// <summary>
    /// Used only when the request's optional channel field is not set; an explicitly sent empty
    /// string is passed on as is.
    /// </summary>
    private const string DefaultChannel = "stable";

    public VersionGrpcService(IChannelVersionService channelVersions, GrpcMessageMapper mapper)
    {
        _channelVersions = channelVersions;
        _mapper = mapper;
    }

    public override async Task<GrpcContracts.GetLatestVersionResponse> GetLatestVersion(
        GrpcContracts.GetLatestVersionRequest request,
        ServerCallContext context)
    {
        // For example, a request with no channel queries "stable", and a null result then raises
        // ChannelNotFound naming "stable".
        var channel = request.HasChannel ? request.Channel : DefaultChannel;
        var version = await _channelVersions.GetLatestVersionAsync(channel)
                      ?? throw ChannelNotFound(channel);
        return _mapper.ToResponse<GrpcContracts.GetLatestVersionResponse>(version);
    }

    public override async Task<GrpcContracts.GetAvailableChannelsResponse> GetAvailableChannels(
        GrpcContracts.GetAvailableChannelsRequest request,
        ServerCallContext context)
    {
        var channels = await _channelVersions.GetAvailableChannelsAsync();
        return _mapper.ToResponse<GrpcContracts.GetAvailableChannelsResponse>(channels);
    }

    public override async Task<GrpcContracts.GetVersionsForChannelResponse> GetVersionsForChannel(
        GrpcContracts.GetVersionsForChannelRequest request,
        ServerCallContext context)
    {
        var channel = request.HasChannel ? request.Channel : DefaultChannel;
        var versions = await _channelVersions.GetAllVersionsAsync(channel);
        // A null list and an empty list both count as an unknown channel, so callers never receive
        // an empty version list.
        if (versions is null || versions.Count == 0)
        {
            throw ChannelNotFound(channel);
        }
        return _mapper.ToResponse<GrpcContracts.GetVersionsForChannelResponse>(versions);
    }

    public override async Task<GrpcContracts.GetVersionIndexResponse> GetVersionIndex(
        GrpcContracts.GetVersionIndexRequest request,
        ServerCallContext context)
    {
        // A null index is reported as PCode.Version.IndexNotAvailable, which the platform table
        // maps to NotFound rather than an internal error.
        var index = await _channelVersions.GetVersionIndexAsync()
                    ?? throw new BusinessException("PCode.Version.IndexNotAvailable", "Version index not available");
        return _mapper.ToResponse<GrpcContracts.GetVersionIndexResponse>(index);
    }

    public override async Task<GrpcContracts.ValidateChannelOrderingResponse> ValidateChannelOrdering(
        GrpcContracts.ValidateChannelOrderingRequest request,
        ServerCallContext context)
    {
        // Unlike the other calls, the channel is taken as sent with no stable default, and the
        // response is built directly instead of through the mapper.
        var result = await _channelVersions.ValidateChannelOrderingAsync(request.Channel);
        return new GrpcContracts.ValidateChannelOrderingResponse { Result = result };
    }

    private static BusinessException ChannelNotFound(string channel) =>
        new("PCode.Version.ChannelNotFound", $"Channel '{channel}' not found or empty");
}
