/*
 * Error code reported when a project design document's version conflicts.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class ProjectDesignDocumentErrorCodes
{
    public const string VersionConflict = "PCode.Project.DesignMdVersionConflict";
}
