/*
 * Serves the chat profile over gRPC. It fetches the current profile from ChatProfileAppService and
 * converts it into GetChatProfileResponse with GrpcMessageMapper, reading nothing from the
 * request.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class ChatProfileGrpcService(
    ChatProfileAppService chatProfile,
    GrpcMessageMapper mapper) : ChatProfileService.ChatProfileServiceBase
{
    public override async Task<GetChatProfileResponse> GetChatProfile(
        GetChatProfileRequest request, ServerCallContext context)
    {
        var result = await chatProfile.GetCurrentAsync();
        return mapper.ToResponse<GetChatProfileResponse>(result);
    }
}
