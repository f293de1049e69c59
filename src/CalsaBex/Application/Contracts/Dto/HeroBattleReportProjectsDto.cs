/*
 * Carries the projects section of a hero battle report: three project counts, a list of top
 * projects and an optional profile.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportProjectsDto
{
    /// <summary>
    /// The generated serializer matches each member by its Id number, so an existing number must
    /// not be changed or reused for another member.
    /// </summary>
    [Id(0)] public int TotalProjectCount { get; set; }
    [Id(1)] public int ActiveProjectCount { get; set; }
    [Id(2)] public int NewProjectCount { get; set; }
    [Id(3)] public List<HeroBattleReportProjectActivityDto> TopProjects { get; set; } = [];
    [Id(4)] public HeroBattleReportProjectProfileDto? Profile { get; set; }
}
