using CalsaBex.Application.Contracts.Dto.DataManagement;

namespace CalsaBex.Application.Contracts;

/// <summary>
/// Writes the projects and sessions into one export document and reads such a document back:
/// validation never changes anything, import adds what is not there yet.
/// </summary>
public interface IDataManagementService
{
    Task<ExportDataDto> GenerateExportDataAsync(CancellationToken cancellationToken = default);

    Task<ValidationResultDto> ValidateImportDataAsync(ExportDataDto data, CancellationToken cancellationToken = default);

    Task<ImportResultDto> ApplyImportDataAsync(
        ExportDataDto data,
        ImportOptionsDto options,
        CancellationToken cancellationToken = default);
}
