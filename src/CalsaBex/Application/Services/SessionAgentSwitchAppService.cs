/*
 * Switches the agent of a stopped session by delegating to the session service and turning
 * business errors into API failures. A BusinessException whose code is exactly
 * "PCode.Session.NotFound" becomes a 404, and any other BusinessException becomes a 400. Both
 * carry the exception's message and code, and other exceptions pass through unchanged.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;
using Volo.Abp;

namespace CalsaBex.Application.Services;

public sealed class SessionAgentSwitchAppService : ISessionAgentSwitchAppService
{
    private readonly ISessionAppService sessionAppService;

    public SessionAgentSwitchAppService(ISessionAppService sessionAppService)
    {
        this.sessionAppService = sessionAppService;
    }

    public async Task<SessionResponseDto> SwitchStoppedAgent(
        string sessionId,
        SwitchStoppedSessionAgentRequest request)
    {
        try
        {
            // The raw session id string is converted with SessionId.From before the call.
            return await sessionAppService.SwitchStoppedSessionAgentAsync(SessionId.From(sessionId), request.HeroId);
        }
        catch (BusinessException ex) when (string.Equals(ex.Code, "PCode.Session.NotFound", StringComparison.Ordinal))
        {
            // The code is compared ordinally, so only that exact casing maps to 404.
            throw ApiFailure.Create(404, new ErrorDto
            {
                Error = ex.Message,
                ErrorCode = ex.Code,
            });
        }
        catch (BusinessException ex)
        {
            throw ApiFailure.Create(400, new ErrorDto
            {
                Error = ex.Message,
                ErrorCode = ex.Code,
            });
        }
    }
}
