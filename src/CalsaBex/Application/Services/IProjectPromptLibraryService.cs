/*
 * Reads a project's prompt library synchronously, given the project root path.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services
{
    public interface IProjectPromptLibraryService
    {
        ProjectPromptLibraryDto Read(string projectRoot);
    }
}
