using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts;

/// <summary>
/// Session export capability for Application.Contracts.
/// Keep actual Session/Message entity handling outside this interface.
/// </summary>
public interface ISessionExportService
{
    /// <summary>
    /// Defaults to the All metadata scope, so omitting the argument gives the broadest per-message
    /// metadata.
    /// </summary>
    Task<SessionExportFileDto> ExportAsync(
        SessionId sessionId,
        SessionExportFormat format,
        SessionExportMetadataScope metadataScope = SessionExportMetadataScope.All);

    /// <summary>
    /// Export session history as text with the requested per-message metadata scope.
    /// </summary>
    Task<string> ExportTextAsync(
        SessionId sessionId,
        SessionExportMetadataScope metadataScope = SessionExportMetadataScope.All);
}
