/*
 * Declares opening a session in code server and opening a local path on the host, keyed by Guid.
 * The target, path and interface language are nullable but have no defaults, so callers pass them
 * explicitly.
 */
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface ISessionVsCodeServerAppService
{
    Task<VsCodeServerLaunchResponseDto> OpenInCodeServer(
        Guid sessionId,
        string? target,
        string? path,
        string? currentInterfaceLanguage);

    Task OpenLocalPathOnHost(
        Guid sessionId,
        string path,
        string mode,
        bool hostLaunchAllowed);
}
