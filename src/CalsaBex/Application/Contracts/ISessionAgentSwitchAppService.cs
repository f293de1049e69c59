/*
 * Declares switching the agent of a stopped session, returning a session response.
 */
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts;

public interface ISessionAgentSwitchAppService
{
    Task<SessionResponseDto> SwitchStoppedAgent(string sessionId, SwitchStoppedSessionAgentRequest request);
}
