/*
 * Declares reading an OpenSpec file by relative path, updating the session's cession id, and
 * correcting its proposal name.
 */
using System;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts;

public interface ISessionWorkspaceAppService
{
    Task<OpenSpecFileResponseDto> GetOpenSpecFile(Guid sessionId, string relativePath);

    Task<CessionIdResponseDto> UpdateCessionId(Guid sessionId);

    Task<CorrectProposalNameResponseDto> CorrectProposalName(Guid sessionId, CorrectProposalNameRequestDto request);
}
