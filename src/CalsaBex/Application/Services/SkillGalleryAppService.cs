/*
 * Merges the built-in catalog with the machine's global installs for the local inventory and reads
 * built-in skill details. Every other call is handed straight to the availability service or the
 * user skill base service. The inventory lists each built-in catalog skill first, marked enabled
 * when the availability service reports its slug, then appends each global install the command
 * adapter returns. A built-in detail lookup goes through the catalog, then the availability
 * service, then the detail reader. The user skill base calls add no logic of their own, so their
 * results and errors are those of the base service.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// The skill gallery: the skills installed on this machine (global installs and the built-in catalog), built-in skill
/// details and availability, and the user skill bases.
/// </summary>
public sealed class SkillGalleryAppService : ApplicationService, ISkillGalleryAppService
{
    /// <summary>
    /// Scope given to every built-in item; installed items keep the scope the adapter reports for
    /// them.
    /// </summary>
    private const string GlobalScope = "global";

    private readonly ILocalSkillCommandAdapter _localSkillCommandAdapter;
    private readonly IBuiltInSkillCatalog _builtInSkillCatalog;
    private readonly IBuiltInSkillAvailabilityService _builtInSkillAvailabilityService;
    private readonly BuiltInSkillDetailReader _builtInSkillDetailReader;
    private readonly IUserSkillBaseService _userSkillBaseService;

    public SkillGalleryAppService(
        ILocalSkillCommandAdapter localSkillCommandAdapter,
        IBuiltInSkillCatalog builtInSkillCatalog,
        IBuiltInSkillAvailabilityService builtInSkillAvailabilityService,
        BuiltInSkillDetailReader builtInSkillDetailReader,
        IUserSkillBaseService userSkillBaseService)
    {
        _localSkillCommandAdapter = localSkillCommandAdapter;
        _builtInSkillCatalog = builtInSkillCatalog;
        _builtInSkillAvailabilityService = builtInSkillAvailabilityService;
        _builtInSkillDetailReader = builtInSkillDetailReader;
        _userSkillBaseService = userSkillBaseService;
    }

    public async Task<LocalSkillInventoryResponseDto> GetLocalSkillsAsync(CancellationToken cancellationToken = default)
    {
        // Enabled slugs are compared ordinally, so a built-in is marked enabled only when its
        // catalog slug matches an enabled slug exactly, case included.
        var enabled = (await _builtInSkillAvailabilityService.GetEnabledSkillsAsync(cancellationToken))
            .Select(skill => skill.Slug)
            .ToHashSet(StringComparer.Ordinal);
        // Built-in ids take the form "built-in:<slug>", while user installs below take
        // "<scope>:<name>". Built-ins are added first, so they always lead the list.
        var items = _builtInSkillCatalog.GetSkills().Select(skill => new LocalSkillItemDto
        {
            Id = "built-in:" + skill.Slug,
            Name = skill.Name,
            Scope = GlobalScope,
            Path = skill.Path,
            Origin = LocalSkillOrigins.BuiltIn,
            BuiltIn = new LocalSkillBuiltInInfoDto
            {
                Enabled = enabled.Contains(skill.Slug),
                Version = skill.Version,
                Source = skill.SourceType,
                Repository = skill.Repository,
                Ref = skill.Ref,
                Path = skill.SourcePath,
                ContentHash = skill.ContentHash
            }
        }).ToList();

        foreach (var entry in await _localSkillCommandAdapter.ListGlobalSkillsAsync(cancellationToken))
        {
            // Install metadata is optional: an install without it gets a null metadata DTO. When
            // present, the recorded time is converted from its offset to a UTC DateTime.
            var metadata = entry.ManagedInstallMetadata;
            items.Add(new LocalSkillItemDto
            {
                Id = entry.Scope + ":" + entry.Name,
                Name = entry.Name,
                Scope = entry.Scope,
                Path = entry.Path,
                Agents = entry.Agents.ToList(),
                Origin = LocalSkillOrigins.User,
                ManagedInstallMetadata = metadata is null ? null : new LocalSkillManagedInstallMetadataDto
                {
                    SchemaVersion = metadata.SchemaVersion,
                    SkillId = metadata.SkillId,
                    Source = metadata.Source,
                    SkillSlug = metadata.SkillSlug,
                    Version = metadata.Version,
                    NormalizedSkillKey = metadata.NormalizedSkillKey,
                    InstallReference = metadata.InstallReference,
                    RecordedAtUtc = metadata.RecordedAtUtc.UtcDateTime
                }
            });
        }

        return new LocalSkillInventoryResponseDto { GeneratedAtUtc = DateTime.UtcNow, Items = items };
    }

    /// <summary>Returns null when the slug is no built-in skill.</summary>
    public async Task<BuiltInSkillDetailDto> GetBuiltInSkillDetailAsync(string slug, CancellationToken cancellationToken = default)
    {
        // The caller's slug is trimmed and compared ignoring case, so " My-Skill " finds the
        // catalog skill "my-skill".
        var skill = _builtInSkillCatalog.GetSkills()
            .FirstOrDefault(candidate => string.Equals(candidate.Slug, slug?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (skill is null)
        {
            return null!;
        }

        // The availability check and the detail reader get the catalog's skill and slug rather
        // than the caller's text.
        var enabled = await _builtInSkillAvailabilityService.IsEnabledAsync(skill.Slug, cancellationToken);
        return _builtInSkillDetailReader.Read(skill, enabled);
    }

    /// <summary>
    /// From here on, each member is a pass-through: results, nulls and exceptions come unchanged
    /// from the availability or user skill base service.
    /// </summary>
    public Task<SetBuiltInSkillAvailabilityResultDto> SetBuiltInSkillAvailabilityAsync(
        SetBuiltInSkillAvailabilityRequestDto input,
        CancellationToken cancellationToken = default)
        => _builtInSkillAvailabilityService.SetAvailabilityAsync(input.Slug, input.Enabled, cancellationToken);

    public Task<UserSkillBaseListResultDto> ListUserSkillBasesAsync(CancellationToken cancellationToken = default)
        => _userSkillBaseService.ListAsync(cancellationToken);

    public Task<UserSkillBaseResultDto> AddUserSkillBaseAsync(AddUserSkillBaseRequestDto input, CancellationToken cancellationToken = default)
        => _userSkillBaseService.AddAsync(input, cancellationToken);

    public Task<UserSkillBaseResultDto> RescanUserSkillBaseAsync(string baseId, CancellationToken cancellationToken = default)
        => _userSkillBaseService.RescanAsync(baseId, cancellationToken);

    public Task<RemoveUserSkillBaseResultDto> RemoveUserSkillBaseAsync(string baseId, CancellationToken cancellationToken = default)
        => _userSkillBaseService.RemoveAsync(baseId, cancellationToken);

    public Task<UserSkillBaseResultDto> SetUserSkillBaseExcludedFoldersAsync(
        SetUserSkillBaseExcludedFoldersRequestDto input,
        CancellationToken cancellationToken = default)
        => _userSkillBaseService.SetExcludedFoldersAsync(input, cancellationToken);

    public Task<SetUserSkillEnabledResultDto> SetUserSkillEnabledAsync(
        SetUserSkillEnabledRequestDto input,
        CancellationToken cancellationToken = default)
        => _userSkillBaseService.SetEnabledAsync(input, cancellationToken);
}
