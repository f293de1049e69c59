/*
 * Describes a request to create a session in a project. It needs a title and a project. Everything
 * else is optional: complaint text, draft images, target repositories, scope, projects, path
 * references, proposal options and metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.DTOs;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Sessions;

public class CreateSessionRequest
{
    [Required]
    public string Title { get; set; } = string.Empty;

    public string? ChiefComplaint { get; set; }
    public string? OriginalChiefComplaint { get; set; }
    public List<SessionMessageImageRefDto>? DraftImageRefs { get; set; }
    public string? Type { get; set; }
    [Required]
    public Guid ProjectId { get; set; }
    public List<TargetRepositoryDto>? TargetRepositories { get; set; }
    public TargetRepositoryScopeDto? TargetRepositoryScope { get; set; }
    public List<TargetProjectReferenceDto>? TargetProjects { get; set; }
    public List<PathReferenceDto>? PathReferences { get; set; }
    public bool IsDefaultTitle { get; set; }
    public string? ProposalContentLanguage { get; set; }
    /// <summary>
    /// Nullable, so a value left out can be told apart from an explicit false.
    /// </summary>
    public bool? AutoGenerateProposal { get; set; }
    public Dictionary<string, string>? Metadata { get; set; }
}
