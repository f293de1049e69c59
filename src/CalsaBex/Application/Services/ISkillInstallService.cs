using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Installs a gallery skill globally or into a user skills base, either in one call or as a stream of progress
/// events that ends with the result.
/// </summary>
public interface ISkillInstallService
{
    Task<InstallSkillResultDto> InstallAsync(InstallSkillRequestDto input, CancellationToken cancellationToken = default);

    IAsyncEnumerable<InstallSkillStreamEventDto> InstallStreamAsync(InstallSkillRequestDto input, CancellationToken cancellationToken = default);
}
