/*
 * Contract for checking a directory and opening it in VS Code.
 */
namespace CalsaBex.DomainServices;

public interface IVsCodeLauncherService
{
    Task<bool> OpenInVsCodeAsync(string workingDirectory);
    bool IsValidWorkingDirectory(string workingDirectory);
}
