/*
 * Exposes hero scenario listing and roster saving over gRPC by awaiting IHeroAppService and
 * mapping each result into its protobuf response with GrpcMessageMapper. The two list methods
 * ignore their request messages. SaveHeroScenarioRoster passes the request's script key together
 * with a body converted by Body. The favorites endpoints of this same partial class reuse these
 * fields and the mapper.
 */
#pragma warning disable CS1591
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using GrpcContracts = CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Hero;

public sealed partial class HeroScenariosGrpcService:GrpcContracts.HeroScenariosService.HeroScenariosServiceBase
{
    /// <summary>
    /// Shared with the favorites methods in the other part of this partial class, which read both
    /// fields.
    /// </summary>
    private IHeroAppService _hero;
    private GrpcMessageMapper _mapper;
    public HeroScenariosGrpcService(IHeroAppService hero, GrpcMessageMapper mapper)
    {
        _hero=hero;
        _mapper=mapper;
    }
    public override async Task<GrpcContracts.ListHeroScenariosResponse> ListHeroScenarios(GrpcContracts.ListHeroScenariosRequest request, ServerCallContext context)
    {
        var cancellationToken=context.CancellationToken;
        var result=await _hero.GetScenariosAsync();
        return _mapper.ToResponse<GrpcContracts.ListHeroScenariosResponse>(result);
    }
    public override async Task<GrpcContracts.ListScenarioSelectableHeroesResponse> ListScenarioSelectableHeroes(GrpcContracts.ListScenarioSelectableHeroesRequest request, ServerCallContext context)
    {
        var cancellationToken=context.CancellationToken;
        var result=await _hero.GetScenarioSelectableHeroesAsync();
        return _mapper.ToResponse<GrpcContracts.ListScenarioSelectableHeroesResponse>(result);
    }
    public override async Task<GrpcContracts.SaveHeroScenarioRosterResponse> SaveHeroScenarioRoster(GrpcContracts.SaveHeroScenarioRosterRequest request, ServerCallContext context)
    {
        var cancellationToken=context.CancellationToken;
        // The script key comes straight from the request field, while the roster contents come
        // from the body converted to SaveHeroScenarioRosterDto.
        var result=await _hero.SaveScenarioRosterAsync(request.ScriptKey,Body<SaveHeroScenarioRosterDto>(request.Body));
        return _mapper.ToResponse<GrpcContracts.SaveHeroScenarioRosterResponse>(result);
    }
    /// <summary>
    /// A null body raises BusinessException "PCode.Config.RequestBodyRequired" before the mapper
    /// runs.
    /// </summary>
    private T Body<T>(IMessage body)
    {
        return _mapper.ToDto<T>(body??throw new BusinessException("PCode.Config.RequestBodyRequired","Request body is required."));
    }
}
