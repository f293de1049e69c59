/*
 * Lists text files synchronously at a relative path within a project root.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface IProjectTextFileService
{
    ProjectTextFileListDto List(string projectRoot, string relativePath);
}
