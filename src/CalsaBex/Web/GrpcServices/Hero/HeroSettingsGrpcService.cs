/*
 * Serves hero settings over gRPC. The avatar catalog and plugin enablement go through
 * IHeroAvatarCatalogService. Agent CLI enablement and icons, hero models, the special emergency
 * team and the default hero go through IHeroAppService. Each handler maps its protobuf body to a
 * DTO with Body, calls the service and maps the result back with GrpcMessageMapper. The model
 * create, update and delete handlers also run HeroModelGrpcCompatibility.Apply on the mapped
 * result before returning it, while SyncHeroModel does not. Ids are handed to the services as they
 * arrive, and only DeleteHeroModel demands a non-blank AgentCliId up front.
 */
namespace CalsaBex.Web.GrpcServices.Hero;

using Grpc.Core;
using GrpcContracts = global::CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using CalsaBex.Application;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;

public sealed class HeroSettingsGrpcService(
    IHeroAppService hero,
    IHeroAvatarCatalogService catalog,
    GrpcMessageMapper mapper)
    : GrpcContracts.HeroSettingsService.HeroSettingsServiceBase
{
    public override async Task<GrpcContracts.GetHeroAvatarCatalogResponse> GetHeroAvatarCatalog(GrpcContracts.GetHeroAvatarCatalogRequest r, ServerCallContext context)
    {
        var token = context.CancellationToken;
        return mapper.ToResponse<GrpcContracts.GetHeroAvatarCatalogResponse>(await catalog.GetCatalogAsync(token));
    }
    public override async Task<GrpcContracts.SetAvatarPluginEnablementResponse> SetAvatarPluginEnablement(GrpcContracts.SetAvatarPluginEnablementRequest r, ServerCallContext context)
    {
        var token = context.CancellationToken;
        // The body is mapped before the catalog call, so a missing body fails without touching the
        // catalog.
        var body = Body<HeroAvatarPluginEnablementRequestDto>(r.Body);
        // Only CatalogKey and IsEnabled are taken from the mapped DTO.
        return mapper.ToResponse<GrpcContracts.SetAvatarPluginEnablementResponse>(await catalog.SetPluginEnablementAsync(body.CatalogKey, body.IsEnabled, token));
    }
    public override async Task<GrpcContracts.UpdateAgentCliEnablementResponse> UpdateAgentCliEnablement(GrpcContracts.UpdateAgentCliEnablementRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        // The token is discarded here, and the service returns nothing to map, so an empty
        // response is sent.
        await hero.UpdateAgentCliEnablementAsync(r.Id, Body<UpdateHeroAgentCliEnablementDto>(r.Body));
        return new GrpcContracts.UpdateAgentCliEnablementResponse();
    }
    public override async Task<GrpcContracts.ClearAgentCliIconResponse> ClearAgentCliIcon(GrpcContracts.ClearAgentCliIconRequest r, ServerCallContext context)
    {
        var token = context.CancellationToken;
        // Unlike UpdateAgentCliEnablement, this call forwards the cancellation token.
        await hero.ClearAgentCliIconAsync(r.Id, token);
        return new GrpcContracts.ClearAgentCliIconResponse();
    }
    public override async Task<GrpcContracts.CreateHeroModelResponse> CreateHeroModel(GrpcContracts.CreateHeroModelRequest r, ServerCallContext context)
    {
        // The mapped response is built first so that Apply can work on its Result before the
        // client sees it.
        var v1 = mapper.ToResponse<GrpcContracts.CreateHeroModelResponse>(
            await hero.CreateModelAsync(Body<CreateHeroModelDto>(r.Body), context.CancellationToken));
        // Apply gets the protobuf Result and v1 is returned afterwards, so any effect Apply has
        // reaches the client only through that same Result object.
        HeroModelGrpcCompatibility.Apply(v1.Result);
        return v1;
    }
    public override async Task<GrpcContracts.UpdateHeroModelResponse> UpdateHeroModel(GrpcContracts.UpdateHeroModelRequest r, ServerCallContext context)
    {
        var v1 = mapper.ToResponse<GrpcContracts.UpdateHeroModelResponse>(
            await hero.UpdateModelAsync(r.ModelId, Body<UpdateHeroModelDto>(r.Body), context.CancellationToken));
        HeroModelGrpcCompatibility.Apply(v1.Result);
        return v1;
    }
    public override async Task<GrpcContracts.SyncHeroModelResponse> SyncHeroModel(GrpcContracts.SyncHeroModelRequest r, ServerCallContext context)
    {
        var token = context.CancellationToken;
        // The sync result is mapped and returned directly, with no compatibility step applied.
        return mapper.ToResponse<GrpcContracts.SyncHeroModelResponse>(await hero.SyncModelAsync(r.ModelId, Body<SyncHeroModelDto>(r.Body), token));
    }
    public override async Task<GrpcContracts.DeleteHeroModelResponse> DeleteHeroModel(GrpcContracts.DeleteHeroModelRequest r, ServerCallContext context)
    {
        var v1 = mapper.ToResponse<GrpcContracts.DeleteHeroModelResponse>(
            await hero.DeleteModelAsync(r.ModelId, Require(r.AgentCliId, "AgentCLI id is required."), context.CancellationToken));
        HeroModelGrpcCompatibility.Apply(v1.Result);
        return v1;
    }
    public override async Task<GrpcContracts.GetSpecialEmergencyTeamResponse> GetSpecialEmergencyTeam(GrpcContracts.GetSpecialEmergencyTeamRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        return mapper.ToResponse<GrpcContracts.GetSpecialEmergencyTeamResponse>(await hero.GetSpecialEmergencyTeamAsync());
    }
    public override async Task<GrpcContracts.UpdateSpecialEmergencyTeamResponse> UpdateSpecialEmergencyTeam(GrpcContracts.UpdateSpecialEmergencyTeamRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        return mapper.ToResponse<GrpcContracts.UpdateSpecialEmergencyTeamResponse>(await hero.UpdateSpecialEmergencyTeamAsync(Body<UpdateHeroSpecialEmergencyTeamDto>(r.Body)));
    }
    public override async Task<GrpcContracts.GetDefaultHeroResponse> GetDefaultHero(GrpcContracts.GetDefaultHeroRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        // A null default hero id becomes an empty string, since protobuf string fields cannot hold
        // null. The result message is built here and then passed through the mapper.
        return mapper.ToResponse<GrpcContracts.GetDefaultHeroResponse>(new GrpcContracts.DefaultHeroResult
            { HeroId = await hero.GetDefaultHeroAsync() ?? string.Empty });
    }
    public override async Task<GrpcContracts.SetDefaultHeroResponse> SetDefaultHero(GrpcContracts.SetDefaultHeroRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        // SetDefaultHeroAsync returns nothing, so the response is empty.
        await hero.SetDefaultHeroAsync(Body<UpdateDefaultHeroDto>(r.Body));
        return new GrpcContracts.SetDefaultHeroResponse();
    }
    /// <summary>
    /// A null body throws CalsaBex.Config.RequestBodyRequired before the mapper sees it, so every
    /// body-taking handler fails the same way.
    /// </summary>
    private T Body<T>(Google.Protobuf.IMessage body)
    {
        var actualBody = body ?? throw new BusinessException("CalsaBex.Config.RequestBodyRequired", "Request body is required.");
        return mapper.ToDto<T>(actualBody);
    }

    /// <summary>
    /// Blank input gives null; anything else must be a valid Guid or the call fails with
    /// InvalidRequest.
    /// </summary>
    private static Guid? ParseOptionalGuid(string value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);

    /// <summary>
    /// Returns the value untouched when it holds non-whitespace text; DeleteHeroModel uses this for
    /// AgentCliId.
    /// </summary>
    private static string Require(string value, string message) => string.IsNullOrWhiteSpace(value) ? throw new BusinessException("CalsaBex.Grpc.InvalidRequest", message) : value;

    /// <summary>
    /// Throws when the text chosen by field is blank; otherwise returns the original value, not the
    /// chosen text.
    /// </summary>
    private static T Check<T>(T value, Func<T, string> field, string message) => string.IsNullOrWhiteSpace(field(value)) ? throw new BusinessException("CalsaBex.Grpc.InvalidRequest", message) : value;
    /// <summary>
    /// The failing value and field name are echoed in the message, as in "The value 'x' is not
    /// valid for id."
    /// </summary>
    private static Guid ParseGuid(string value, string field) => Guid.TryParse(value, out var guid) ? guid : throw new BusinessException("CalsaBex.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.");
}
