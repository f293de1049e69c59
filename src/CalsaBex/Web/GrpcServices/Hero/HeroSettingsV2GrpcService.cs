/*
 * Handles version 2 hero model create, update and delete over gRPC. Each call forwards to
 * IHeroAppService with the call's cancellation token and maps the result into the protobuf
 * response with GrpcMessageMapper. Create and update require a request body, which is converted
 * inline into the matching DTO. Delete instead requires a non-blank AgentCliId, checked before any
 * service call.
 */
#pragma warning disable CS1591
using System.Threading.Tasks;
using global::Grpc.Core;
using GrpcContracts = CalsaBex.HttpApi.GrpcContracts.Hero.V2;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Web.GrpcServices.Hero;

public sealed class HeroSettingsV2GrpcService:GrpcContracts.HeroSettingsService.HeroSettingsServiceBase
{
    private IHeroAppService _hero;
    private GrpcMessageMapper _mapper;

    public HeroSettingsV2GrpcService(IHeroAppService hero, GrpcMessageMapper mapper)
    {
        _hero=hero;
        _mapper=mapper;
    }

    public override async Task<GrpcContracts.CreateHeroModelResponse> CreateHeroModel(GrpcContracts.CreateHeroModelRequest request, ServerCallContext context)
    {
        // The null check throws "PCode.Config.RequestBodyRequired" before mapping, so the service
        // never sees a missing body.
        var dto=_mapper.ToDto<CreateHeroModelDto>(request.Body??throw new BusinessException("PCode.Config.RequestBodyRequired","Request body is required."));
        var result=await _hero.CreateModelAsync(dto,context.CancellationToken);
        return _mapper.ToResponse<GrpcContracts.CreateHeroModelResponse>(result);
    }

    public override async Task<GrpcContracts.UpdateHeroModelResponse> UpdateHeroModel(GrpcContracts.UpdateHeroModelRequest request, ServerCallContext context)
    {
        var dto=_mapper.ToDto<UpdateHeroModelDto>(request.Body??throw new BusinessException("PCode.Config.RequestBodyRequired","Request body is required."));
        // The model id is taken from the request itself and passed apart from the body's fields.
        var result=await _hero.UpdateModelAsync(request.ModelId,dto,context.CancellationToken);
        return _mapper.ToResponse<GrpcContracts.UpdateHeroModelResponse>(result);
    }

    public override async Task<GrpcContracts.DeleteHeroModelResponse> DeleteHeroModel(GrpcContracts.DeleteHeroModelRequest request, ServerCallContext context)
    {
        // IsNullOrWhiteSpace rejects both "" and "   " with "PCode.Grpc.InvalidRequest". ModelId
        // gets no such check here and goes to the service as sent.
        if (string.IsNullOrWhiteSpace(request.AgentCliId)) throw new BusinessException("PCode.Grpc.InvalidRequest","AgentCLI id is required.");
        var result=await _hero.DeleteModelAsync(request.ModelId,request.AgentCliId,context.CancellationToken);
        return _mapper.ToResponse<GrpcContracts.DeleteHeroModelResponse>(result);
    }
}
