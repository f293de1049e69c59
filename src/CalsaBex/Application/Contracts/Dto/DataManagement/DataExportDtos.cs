using System;
using System.Collections.Generic;
namespace CalsaBex.Application.Contracts.Dto.DataManagement;

/// <summary>
/// The export document: its format version, when it was written, and the projects with their
/// sessions.
/// </summary>
public class ExportDataDto
{
    public string Version { get; set; } = string.Empty;
    public DateTime ExportedAt { get; set; }
    public List<ExportProjectDto> Projects { get; set; } = [];
    public List<ExportSessionDto> Sessions { get; set; } = [];
}

public class ExportProjectDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string? Description { get; set; }
}

/// <summary>
/// Type and status are enum names; the project is named by its id in the same document.
/// </summary>
public class ExportSessionDto
{
    public string Id { get; set; } = string.Empty;
    public Guid ProjectId { get; set; }
    public int Code { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string Type { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string? ProposalName { get; set; }
    public string? ChiefComplaint { get; set; }
    public DateTime CreationTime { get; set; }
}

/// <summary>
/// Bound from the import form; by default an invalid document is rejected before anything is
/// written.
/// </summary>
public class ImportOptionsDto
{
    public bool RequireValidation { get; set; } = true;
}

public class ValidationResultDto
{
    public bool IsValid { get; set; }
    public List<string> Errors { get; set; } = [];
    public List<string> Warnings { get; set; } = [];
}

public class ImportResultDto
{
    public bool Success { get; set; }
    public int ProjectsCreated { get; set; }
    public int ProjectsSkipped { get; set; }
    public int SessionsCreated { get; set; }
    public int SessionsSkipped { get; set; }
    public List<string> Errors { get; set; } = [];
}
