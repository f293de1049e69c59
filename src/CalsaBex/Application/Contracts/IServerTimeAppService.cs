/*
 * Declares a synchronous call that returns a server time DTO.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IServerTimeAppService
{
    ServerTimeDto GetServerTime();
}
