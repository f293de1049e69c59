/*
 * Synchronous catalog of built-in skills: the root path it is based on and its list of skill
 * items.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;
using System.Collections.Generic;
using System.Text.Json;

namespace CalsaBex.Application.Services
{
    public interface IBuiltInSkillCatalog
    {
        string RootPath { get; }

        IReadOnlyList<BuiltInSkillCatalogItem> GetSkills();
    }
}
