/*
 * Declares archiving a chat session by its Guid, returning a simple message.
 */
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface ISessionChatAppService
{
    Task<SimpleMessageResponseDto> ArchiveChatSession(Guid sessionId);
}
