/*
 * Exposes GitHub authentication status and token lookups over gRPC. Each call ignores its request
 * fields, awaits the auth application service with the call's cancellation token, and maps the
 * result into the reply message.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;

namespace CalsaBex.Web.GrpcServices.Community;

public sealed class GitHubAuthGrpcService(IGitHubAuthAppService gitHubAuth, GrpcMessageMapper mapper) : GitHubAuthService.GitHubAuthServiceBase
{
    /// <summary>
    /// The request message carries nothing that is read here.
    /// </summary>
    public override async Task<GetGitHubAuthStatusResponse> GetGitHubAuthStatus(GetGitHubAuthStatusRequest request, ServerCallContext context)
        => mapper.ToResponse<GetGitHubAuthStatusResponse>(await gitHubAuth.GetStatusAsync(context.CancellationToken));

    public override async Task<GetGitHubAuthTokenResponse> GetGitHubAuthToken(GetGitHubAuthTokenRequest request, ServerCallContext context)
        => mapper.ToResponse<GetGitHubAuthTokenResponse>(await gitHubAuth.GetTokenAsync(context.CancellationToken));
}
