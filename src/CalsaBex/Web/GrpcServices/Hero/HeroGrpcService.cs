/*
 * Exposes hero and shared custom avatar operations over gRPC by turning each request into an
 * application-service call. A handler converts its protobuf body into a DTO with Body and parses
 * string ids into Guids with ParseGuid. It then awaits IHeroAppService or
 * IHeroAvatarLibraryAppService and maps the result back into the protobuf response with
 * GrpcMessageMapper.ToResponse. Bad input surfaces as a BusinessException coded
 * CalsaBex.Grpc.InvalidRequest or CalsaBex.Config.RequestBodyRequired. Only the realtime dashboard
 * and the shared-avatar delete and reorder calls pass the call's cancellation token on; every
 * other handler reads it and discards it.
 */
using Grpc.Core;
using GrpcContracts = global::CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Web.Services;
using Volo.Abp;
namespace CalsaBex.Web.GrpcServices.Hero;
public sealed class HeroGrpcService(
    IHeroAppService hero,
    IHeroAvatarLibraryAppService library,
    GrpcMessageMapper mapper) : GrpcContracts.HeroService.HeroServiceBase
{
    public override async Task<GrpcContracts.ListHeroesResponse> ListHeroes(GrpcContracts.ListHeroesRequest r, ServerCallContext context)
    {
        // The token is read but not handed to GetListAsync, so cancelling the call does not cancel
        // the listing.
        _ = context.CancellationToken;
        return mapper.ToResponse<GrpcContracts.ListHeroesResponse>(await hero.GetListAsync());
    }
    public override async Task<GrpcContracts.GetHeroResponse> GetHero(GrpcContracts.GetHeroRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        // A malformed id fails as CalsaBex.Grpc.InvalidRequest before the app service is reached.
        return mapper.ToResponse<GrpcContracts.GetHeroResponse>(await hero.GetAsync(ParseGuid(r.Id, "id")));
    }
    public override async Task<GrpcContracts.CreateHeroResponse> CreateHero(GrpcContracts.CreateHeroRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        return mapper.ToResponse<GrpcContracts.CreateHeroResponse>(await hero.CreateAsync(Body<CreateHeroDto>(r.Body)));
    }
    public override async Task<GrpcContracts.BatchCreateHeroesResponse> BatchCreateHeroes(GrpcContracts.BatchCreateHeroesRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        return mapper.ToResponse<GrpcContracts.BatchCreateHeroesResponse>(await hero.BatchCreateAsync(Body<BatchCreateHeroDto>(r.Body)));
    }
    public override async Task<GrpcContracts.UpdateHeroResponse> UpdateHero(GrpcContracts.UpdateHeroRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        // ParseGuid runs before Body, so a request with both a bad id and a missing body reports
        // the id.
        return mapper.ToResponse<GrpcContracts.UpdateHeroResponse>(await hero.UpdateAsync(ParseGuid(r.Id, "id"), Body<UpdateHeroDto>(r.Body)));
    }
    public override async Task<GrpcContracts.DeleteHeroResponse> DeleteHero(GrpcContracts.DeleteHeroRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        // DeleteAsync yields no value to map, so an empty DeleteHeroResponse is built by hand
        // instead.
        await hero.DeleteAsync(ParseGuid(r.Id, "id"));
        return new GrpcContracts.DeleteHeroResponse();
    }
    public override async Task<GrpcContracts.CloneHeroResponse> CloneHero(GrpcContracts.CloneHeroRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        return mapper.ToResponse<GrpcContracts.CloneHeroResponse>(await hero.CloneAsync(ParseGuid(r.Id, "id")));
    }
    public override async Task<GrpcContracts.GetHeroRealtimeDashboardResponse> GetHeroRealtimeDashboard(GrpcContracts.GetHeroRealtimeDashboardRequest r, ServerCallContext context)
    {
        // HasLimit tells an unset limit from an explicit one: unset becomes 5, while a client that
        // sends 0 passes 0 through.
        return mapper.ToResponse<GrpcContracts.GetHeroRealtimeDashboardResponse>(await hero.GetRealtimeDashboardAsync(r.HasLimit ? r.Limit : 5, context.CancellationToken));
    }
    public override async Task<GrpcContracts.ListSharedCustomAvatarsResponse> ListSharedCustomAvatars(GrpcContracts.ListSharedCustomAvatarsRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        return mapper.ToResponse<GrpcContracts.ListSharedCustomAvatarsResponse>(await library.GetListAsync());
    }
    /// <summary>
    /// AvatarId goes to DeleteAsync as it arrives, without the Guid parsing that hero ids get.
    /// </summary>
    public override async Task<GrpcContracts.DeleteSharedCustomAvatarResponse> DeleteSharedCustomAvatar(GrpcContracts.DeleteSharedCustomAvatarRequest r, ServerCallContext context)
        => mapper.ToResponse<GrpcContracts.DeleteSharedCustomAvatarResponse>(await library.DeleteAsync(r.AvatarId, context.CancellationToken));
    /// <summary>
    /// Only the AvatarIds list of the mapped DTO reaches ReorderAsync; any other field of the body
    /// is dropped.
    /// </summary>
    public override async Task<GrpcContracts.ReorderSharedCustomAvatarsResponse> ReorderSharedCustomAvatars(GrpcContracts.ReorderSharedCustomAvatarsRequest r, ServerCallContext context)
        => mapper.ToResponse<GrpcContracts.ReorderSharedCustomAvatarsResponse>(await library.ReorderAsync(Body<ReorderSharedCustomAvatarsDto>(r.Body).AvatarIds, context.CancellationToken));
    public override async Task<GrpcContracts.ApplyHeroAvatarRotationResponse> ApplyHeroAvatarRotation(GrpcContracts.ApplyHeroAvatarRotationRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        return mapper.ToResponse<GrpcContracts.ApplyHeroAvatarRotationResponse>(await hero.ApplyAvatarRotationAsync(Body<ApplyHeroAvatarRotationDto>(r.Body)));
    }
    public override async Task<GrpcContracts.GetHeroAvatarRotationSettingsResponse> GetHeroAvatarRotationSettings(GrpcContracts.GetHeroAvatarRotationSettingsRequest r, ServerCallContext context)
    {
        _ = context.CancellationToken;
        return mapper.ToResponse<GrpcContracts.GetHeroAvatarRotationSettingsResponse>(await hero.GetAvatarRotationSettingsAsync());
    }
    /// <summary>
    /// Every handler that takes a body goes through here. T names the application DTO that the
    /// mapper should produce from the protobuf message.
    /// </summary>
    private T Body<T>(Google.Protobuf.IMessage body)
    {
        // A missing protobuf body becomes CalsaBex.Config.RequestBodyRequired instead of a null
        // reaching the mapper.
        var actualBody = body ?? throw new BusinessException("CalsaBex.Config.RequestBodyRequired", "Request body is required.");
        return mapper.ToDto<T>(actualBody);
    }
    /// <summary>
    /// Null, empty or whitespace counts as absent and gives null; anything else must parse. For
    /// example, "" gives null and "abc" throws InvalidRequest.
    /// </summary>
    private static Guid? ParseOptionalGuid(string value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);
    /// <summary>
    /// A value with any non-whitespace text is returned unchanged; otherwise the given message
    /// becomes the InvalidRequest text.
    /// </summary>
    private static string Require(string value, string message) => string.IsNullOrWhiteSpace(value) ? throw new BusinessException("CalsaBex.Grpc.InvalidRequest", message) : value;
    /// <summary>
    /// The selector picks which text to test. For example, Check(dto, d =&gt; d.Name, msg) throws
    /// when Name is blank and otherwise returns dto itself.
    /// </summary>
    private static T Check<T>(T value, Func<T, string> field, string message) => string.IsNullOrWhiteSpace(field(value)) ? throw new BusinessException("CalsaBex.Grpc.InvalidRequest", message) : value;
    /// <summary>
    /// Any format Guid.TryParse accepts is allowed. On failure the raw value and field name are
    /// echoed, as in "The value 'x' is not valid for id."
    /// </summary>
    private static Guid ParseGuid(string value, string field) => Guid.TryParse(value, out var guid) ? guid : throw new BusinessException("CalsaBex.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.");
}
