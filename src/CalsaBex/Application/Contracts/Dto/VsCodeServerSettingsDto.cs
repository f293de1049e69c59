/*
 * Reports stored editor settings: the enabled flag, language, code-server connection and the last
 * update time, if any.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VsCodeServerSettingsDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public string? Language { get; set; }
    [Id(2)] public VsCodeServerImplementationSettingsDto CodeServer { get; set; }
    [Id(3)] public DateTimeOffset? UpdatedAtUtc { get; set; }
}
