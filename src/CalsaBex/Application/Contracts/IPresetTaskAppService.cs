/*
 * Serves the preset task catalog, a requirements check, schema summaries and one task's creation
 * schema; the catalog and schema calls take the raw Accept-Language value, which may be null.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IPresetTaskAppService
{
    Task<PresetTaskCatalogResponseDto> GetCatalogAsync(
        string? acceptLanguage,
        CancellationToken cancellationToken);

    /// <summary>
    /// The request is nullable, so an implementation has to handle a check that arrives with no
    /// input.
    /// </summary>
    Task<PresetTaskRequirementCheckResponseDto> CheckRequirementsAsync(
        PresetTaskRequirementCheckRequestDto? request,
        CancellationToken cancellationToken);

    Task<List<PresetTaskSchemaSummaryDto>> ListSchemasAsync(
        string? acceptLanguage,
        CancellationToken cancellationToken);

    Task<PresetTaskCreationSchemaDto> GetSchemaAsync(
        string presetTaskId,
        string? acceptLanguage,
        CancellationToken cancellationToken);
}
