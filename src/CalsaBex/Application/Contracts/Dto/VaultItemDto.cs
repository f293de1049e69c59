/*
 * Describes one vault: id, name, type, physical path, creation and optional update times,
 * bootstrap diagnostics, a scope with an optional project id, and its Git URL.
 */
using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VaultItemDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Type { get; set; } = string.Empty;
    [Id(3)] public string PhysicalPath { get; set; } = string.Empty;
    [Id(4)] public DateTimeOffset CreatedAtUtc { get; set; }
    [Id(5)] public DateTimeOffset? UpdatedAtUtc { get; set; }
    /// <summary>
    /// Diagnostics start as an empty list, so they can be enumerated without a null check unless
    /// null is assigned.
    /// </summary>
    [Id(6)] public List<VaultBootstrapDiagnosticDto> BootstrapDiagnostics { get; set; } = [];
    [Id(7)] public string Scope { get; set; } = string.Empty;
    [Id(8)] public Guid? ProjectId { get; set; }
    [Id(9)] public string GitUrl { get; set; } = string.Empty;
}
