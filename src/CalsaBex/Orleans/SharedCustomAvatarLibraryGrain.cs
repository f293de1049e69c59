/*
 * Keeps an ordered index of shared custom avatars in a YAML document, while the avatar records
 * themselves live in a separate storage service. Each change reads the whole document, edits the
 * list in memory and writes it back. Sort orders are renumbered as 10, 20, 30 and so on after
 * every change. When avatars are returned, storage supplies each record, and the index overrides
 * its sort order and, when present, its preview URLs. Index entries whose record is missing from
 * storage are left out of the results.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

internal sealed class SharedCustomAvatarLibraryGrain(
    SharedCustomAvatarLibraryYamlStore yamlStore,
    IHeroCustomAvatarStorageService heroCustomAvatarStorageService,
    ILogger<SharedCustomAvatarLibraryGrain> logger)
    : Grain, ISharedCustomAvatarLibraryGrain {
    public override async Task OnActivateAsync(CancellationToken cancellationToken) {
        await base.OnActivateAsync(cancellationToken);
        logger.LogInformation("Activated SharedCustomAvatarLibraryGrain for key {Key}", this.GetPrimaryKeyString());
    }

    public async Task<List<HeroCustomAvatarDto>> GetListAsync() {
        var document = await yamlStore.ReadAsync();
        return await MaterializeListAsync(document);
    }

    /// <summary>
    /// Returns null unless the avatar is in both the index and storage. An empty preview map in the
    /// index keeps the preview URLs from storage.
    /// </summary>
    public async Task<HeroCustomAvatarDto?> GetAsync(string avatarId) {
        var normalizedAvatarId = NormalizeAvatarId(avatarId);
        var document = await yamlStore.ReadAsync();
        var entry = document.Avatars.FirstOrDefault(item => string.Equals(item.AvatarId, normalizedAvatarId, StringComparison.OrdinalIgnoreCase));
        if (entry is null) {
            return null;
        }

        var avatar = await heroCustomAvatarStorageService.GetSharedAvatarAsync(normalizedAvatarId);
        if (avatar is null) {
            return null;
        }

        avatar.SortOrder = entry.SortOrder;
        if (entry.PreviewUrlsBySize.Count > 0) {
            avatar.PreviewUrlsBySize = new Dictionary<string, string>(entry.PreviewUrlsBySize, StringComparer.Ordinal);
        }

        return avatar;
    }

    public async Task<HeroCustomAvatarDto> RegisterUploadAsync(HeroCustomAvatarDto avatar) {
        ArgumentNullException.ThrowIfNull(avatar);
        // UploadToken is used when AvatarId is null. If both are blank, NormalizeAvatarId throws
        // ArgumentException.
        var normalizedAvatarId = NormalizeAvatarId(avatar.AvatarId ?? avatar.UploadToken);
        // The avatar must already be in storage; this method only adds or refreshes its index
        // entry.
        var persistedAvatar = await heroCustomAvatarStorageService.GetSharedAvatarAsync(normalizedAvatarId)
                              ?? throw new InvalidOperationException($"Shared avatar '{normalizedAvatarId}' is missing from storage.");
        var document = await yamlStore.ReadAsync();
        var existingIndex = document.Avatars.FindIndex(item => string.Equals(item.AvatarId, normalizedAvatarId, StringComparison.OrdinalIgnoreCase));
        // An existing avatar keeps its position. A new avatar goes after the last entry: a last
        // SortOrder of 30 gives 40, and an empty list gives 10.
        var nextSortOrder = existingIndex >= 0
            ? document.Avatars[existingIndex].SortOrder
            : ((document.Avatars.LastOrDefault()?.SortOrder ?? 0) + 10);

        var entry = new SharedCustomAvatarLibraryEntryDocument {
            AvatarId = normalizedAvatarId,
            FileName = persistedAvatar.FileName,
            ContentType = persistedAvatar.ContentType,
            UpdatedAtUtc = persistedAvatar.UpdatedAtUtc,
            SortOrder = nextSortOrder,
            PreviewUrlsBySize = new Dictionary<string, string>(persistedAvatar.PreviewUrlsBySize, StringComparer.Ordinal),
        };

        if (existingIndex >= 0) {
            document.Avatars[existingIndex] = entry;
        } else {
            document.Avatars.Add(entry);
        }

        // Renumbers the whole list so the new or replaced entry ends up on the 10-step sequence
        // before the document is saved.
        Reindex(document.Avatars);
        await yamlStore.WriteAsync(document);

        // Reads the avatar back so the caller gets the merged storage and index view; this relies
        // on storage still holding the avatar.
        return (await GetAsync(normalizedAvatarId))!;
    }

    public async Task<List<HeroCustomAvatarDto>> DeleteAsync(string avatarId) {
        var normalizedAvatarId = NormalizeAvatarId(avatarId);
        var document = await yamlStore.ReadAsync();
        // The YAML document is written only when an entry was removed, but the storage record is
        // deleted either way.
        var removed = document.Avatars.RemoveAll(item => string.Equals(item.AvatarId, normalizedAvatarId, StringComparison.OrdinalIgnoreCase));
        if (removed > 0) {
            Reindex(document.Avatars);
            await yamlStore.WriteAsync(document);
        }

        await heroCustomAvatarStorageService.DeleteSharedAvatarAsync(normalizedAvatarId);
        return await MaterializeListAsync(document);
    }

    public async Task<List<HeroCustomAvatarDto>> ReorderAsync(List<string> avatarIds) {
        // Ids match case-insensitively, and duplicates are dropped after the first. A blank id in
        // the list throws, and a null list keeps the previous order.
        var normalizedOrder = (avatarIds ?? [])
            .Select(NormalizeAvatarId)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        var document = await yamlStore.ReadAsync();
        var entriesById = document.Avatars.ToDictionary(item => item.AvatarId, StringComparer.OrdinalIgnoreCase);
        var reordered = new List<SharedCustomAvatarLibraryEntryDocument>(document.Avatars.Count);

        foreach (var avatarId in normalizedOrder) {
            // Ids that are not in the index are skipped.
            if (!entriesById.TryGetValue(avatarId, out var entry)) {
                continue;
            }

            reordered.Add(entry);
            entriesById.Remove(avatarId);
        }

        // Entries that were not named keep their previous relative order and follow the named
        // ones. For example, with index A,B,C and input [C], the result is C,A,B.
        reordered.AddRange(entriesById.Values.OrderBy(item => item.SortOrder).ThenBy(item => item.AvatarId, StringComparer.OrdinalIgnoreCase));
        document.Avatars = reordered;
        // Renumbered in the new order: Reindex would sort by the old orders first and undo it.
        for (var index = 0; index < reordered.Count; index++)
        {
            reordered[index].SortOrder = (index + 1) * 10;
        }
        await yamlStore.WriteAsync(document);

        return await MaterializeListAsync(document);
    }

    private async Task<List<HeroCustomAvatarDto>> MaterializeListAsync(SharedCustomAvatarLibraryDocument document) {
        var avatars = new List<HeroCustomAvatarDto>(document.Avatars.Count);
        // Orders entries by SortOrder, with ties broken by id case-insensitively, and looks up
        // each one in storage one after another.
        foreach (var entry in document.Avatars.OrderBy(item => item.SortOrder).ThenBy(item => item.AvatarId, StringComparer.OrdinalIgnoreCase)) {
            var avatar = await heroCustomAvatarStorageService.GetSharedAvatarAsync(entry.AvatarId);
            if (avatar is null) {
                continue;
            }

            avatar.SortOrder = entry.SortOrder;
            if (entry.PreviewUrlsBySize.Count > 0) {
                avatar.PreviewUrlsBySize = new Dictionary<string, string>(entry.PreviewUrlsBySize, StringComparer.Ordinal);
            }

            avatars.Add(avatar);
        }

        return avatars;
    }

    /// <summary>
    /// Sorts by the current SortOrder, with ties broken by id, and then renumbers. For example,
    /// orders 10, 10 and 50 for ids b, a and c become a=10, b=20, c=30.
    /// </summary>
    private static void Reindex(List<SharedCustomAvatarLibraryEntryDocument> avatars) {
        avatars.Sort((left, right) => {
            var sortCompare = left.SortOrder.CompareTo(right.SortOrder);
            return sortCompare != 0
                ? sortCompare
                : StringComparer.OrdinalIgnoreCase.Compare(left.AvatarId, right.AvatarId);
        });

        for (var index = 0; index < avatars.Count; index++) {
            avatars[index].SortOrder = (index + 1) * 10;
        }
    }

    /// <summary>
    /// Trims the id but keeps its case; the lookups in this grain compare ids case-insensitively.
    /// </summary>
    private static string NormalizeAvatarId(string? avatarId) {
        var normalized = avatarId?.Trim();
        if (string.IsNullOrWhiteSpace(normalized)) {
            throw new ArgumentException("Avatar id is required.", nameof(avatarId));
        }

        return normalized;
    }
}
