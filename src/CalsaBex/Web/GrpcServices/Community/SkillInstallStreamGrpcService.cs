/*
 * Serves a server-streaming gRPC call for skill installation. It converts the request message into
 * the application's install DTO, then sends each event from the skills service to the client as
 * soon as it arrives, mapped to a message.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices.Community;

public sealed class SkillInstallStreamGrpcService : SkillInstallStreamService.SkillInstallStreamServiceBase
{
    private readonly ISkillGalleryOperationsAppService _skills;
    private readonly GrpcMessageMapper _mapper;

    public SkillInstallStreamGrpcService(ISkillGalleryOperationsAppService skills, GrpcMessageMapper mapper)
    {
        _skills = skills;
        _mapper = mapper;
    }

    public override async Task StreamInstallSkill(
        StreamInstallSkillRequest request,
        IServerStreamWriter<StreamInstallSkillResponse> responseStream,
        ServerCallContext context)
    {
        // The application DTO has the same name as the gRPC message, hence the full namespace. An
        // optional field becomes null when the client left it unset, instead of the "" its getter
        // returns.
        var input = new CalsaBex.Application.Contracts.Dto.InstallSkillRequestDto
        {
            Id = request.Id,
            Source = request.Source,
            SkillSlug = request.SkillSlug,
            Version = request.HasVersion ? request.Version : null,
            InstallTarget = request.HasInstallTarget ? request.InstallTarget : null,
            SkillBaseId = request.HasSkillBaseId ? request.SkillBaseId : null
        };

        // Each event is written before the next one is pulled, and the call's token cancels both
        // the enumeration and the writes.
        await foreach (var evt in _skills.StreamInstallSkillAsync(input, context.CancellationToken))
        {
            await responseStream.WriteAsync(new StreamInstallSkillResponse
            {
                Result = _mapper.ToMessage<InstallSkillStreamEventDto>(evt)
            }, context.CancellationToken);
        }
    }
}
