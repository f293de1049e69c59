/*
 * Reports a code-server connection: host, port, auth mode, settings source and its lock, and only
 * whether a secret exists and where it comes from.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VsCodeServerImplementationSettingsDto
{
    [Id(0)] public string Host { get; set; } = string.Empty;
    [Id(1)] public int Port { get; set; }
    [Id(2)] public string? AuthMode { get; set; }
    [Id(3)] public string Source { get; set; } = string.Empty;
    [Id(4)] public bool SourceLocked { get; set; }
    [Id(5)] public bool HasSecret { get; set; }
    [Id(6)] public string? SecretSource { get; set; }
}
