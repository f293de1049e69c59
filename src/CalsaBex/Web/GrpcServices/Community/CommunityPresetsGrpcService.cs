/*
 * Provides the community preset calls over gRPC, plus a small helper that reads the caller's
 * preferred languages from request metadata. The service forwards each call to the preset
 * installation application service. It converts any request body into a DTO first and turns the
 * result into the protobuf response afterwards. The language helper is also used by the preset
 * task service.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Community;

internal static class GrpcAcceptLanguage
{
    /// <summary>
    /// Gathers every accept-language metadata entry, matching the key regardless of case, drops
    /// empty values and joins the rest with commas; entries "en-US" and "fr;q=0.8" give
    /// "en-US,fr;q=0.8". When no usable entry exists it returns null rather than an empty string,
    /// so callers can tell that no language was sent.
    /// </summary>
    public static string? Of(ServerCallContext context) =>
        context.RequestHeaders
            .Where(entry => string.Equals(entry.Key, "accept-language", StringComparison.OrdinalIgnoreCase))
            .Select(entry => entry.Value)
            .Where(value => !string.IsNullOrEmpty(value))
            .ToList() is { Count: > 0 } values
            ? string.Join(",", values)
            : null;
}

public sealed class CommunityPresetsGrpcService : CommunityPresetsService.CommunityPresetsServiceBase
{
    private readonly ICommunityPresetInstallationAppService _presets;
    private readonly GrpcMessageMapper _mapper;

    public CommunityPresetsGrpcService(ICommunityPresetInstallationAppService presets, GrpcMessageMapper mapper)
    {
        _presets = presets;
        _mapper = mapper;
    }

    public override async Task<ListCommunityPresetsResponse> ListCommunityPresets(ListCommunityPresetsRequest r, ServerCallContext context) =>
        _mapper.ToResponse<ListCommunityPresetsResponse>(await _presets.ListAsync(context.CancellationToken));

    public override async Task<InstallCommunityPresetResponse> InstallCommunityPreset(InstallCommunityPresetRequest r, ServerCallContext context) =>
        _mapper.ToResponse<InstallCommunityPresetResponse>(await _presets.InstallAsync(Body<CalsaBex.Application.Contracts.Dto.CommunityPresetInstallRequestDto>(r.Body), context.CancellationToken));

    public override async Task<SetCommunityPresetEnabledResponse> SetCommunityPresetEnabled(SetCommunityPresetEnabledRequest r, ServerCallContext context) =>
        _mapper.ToResponse<SetCommunityPresetEnabledResponse>(await _presets.SetEnabledAsync(r.PresetId, Body<CalsaBex.Application.Contracts.Dto.CommunityPresetEnabledRequestDto>(r.Body), context.CancellationToken));

    public override async Task<UninstallCommunityPresetResponse> UninstallCommunityPreset(UninstallCommunityPresetRequest r, ServerCallContext context) =>
        _mapper.ToResponse<UninstallCommunityPresetResponse>(await _presets.UninstallAsync(r.PresetId, context.CancellationToken));

    /// <summary>
    /// Unlike the other calls, this one maps no result: the response is always empty, and reaching
    /// the return means the service finished without throwing.
    /// </summary>
    public override async Task<RefreshCommunityPresetsResponse> RefreshCommunityPresets(RefreshCommunityPresetsRequest r, ServerCallContext context)
    {
        await _presets.RefreshAsync(context.CancellationToken);
        return new RefreshCommunityPresetsResponse();
    }

    /// <summary>
    /// A null body raises the request-body-required business error; otherwise the mapper converts
    /// the message to the requested DTO type.
    /// </summary>
    private T Body<T>(Google.Protobuf.IMessage? body) => _mapper.ToDto<T>(body ?? throw new BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
}
