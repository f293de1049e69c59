using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Services;

public interface IOpenSpecChangesAppService
{
    /// <summary>
    /// Takes both a project id and a project path. Neither is derived from the other here.
    /// </summary>
    Task<OpenSpecChangesListResponseDto> ListAsync(string projectId, string projectPath, bool includeArchived);
}

/// <summary>
/// Same CalsaBex.&lt;Area&gt;.&lt;Reason&gt; pattern as ConfigErrorCodes, split across the Project
/// and OpenSpec areas.
/// </summary>
public static class ProjectErrorCodes
{
    public const string InvalidRequest = "CalsaBex.Project.InvalidRequest";
    public const string OpenSpecChangesNotFound = "CalsaBex.OpenSpec.ChangesDirectoryNotFound";
}
