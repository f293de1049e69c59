/*
 * Declares three OpenSpec validation checks for a session, one each for execute, start and
 * archive, all returning the same result type.
 */
using System;
using System.Threading.Tasks;
using CalsaBex.DomainServices;

namespace CalsaBex.Application.Contracts;

public interface ISessionValidationAppService
{
    Task<OpenspecValidationResultDto> ValidateExecute(Guid sessionId);
    Task<OpenspecValidationResultDto> ValidateStart(Guid sessionId);
    Task<OpenspecValidationResultDto> ValidateArchive(Guid sessionId);
}
