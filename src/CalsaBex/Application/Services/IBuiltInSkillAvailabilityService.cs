/*
 * Service view of which built-in skills are turned on. It can list the enabled catalog items, test
 * one slug, or toggle a slug.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services
{
    public interface IBuiltInSkillAvailabilityService
    {
        Task<IReadOnlyList<BuiltInSkillCatalogItem>> GetEnabledSkillsAsync(CancellationToken cancellationToken = default);
        Task<bool> IsEnabledAsync(string slug, CancellationToken cancellationToken = default);
        /// <summary>
        /// Toggling returns a result DTO instead of a bool. The slug is the same key that
        /// IsEnabledAsync checks.
        /// </summary>
        Task<SetBuiltInSkillAvailabilityResultDto> SetAvailabilityAsync(string slug, bool enabled, CancellationToken cancellationToken = default);
    }
}
