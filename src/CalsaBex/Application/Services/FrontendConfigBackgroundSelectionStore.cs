using System.Text.Json;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Clears the selected session background in the frontend config when that image is removed.
/// </summary>
[AutoConstructor]
public partial class FrontendConfigBackgroundSelectionStore : IFrontendConfigBackgroundSelectionStore
{
    private readonly IFrontendConfigStore _frontendConfigStore;

    /// <summary>
    /// Another image being selected, or no config stored yet, leaves the file untouched.
    /// </summary>
    public async Task ResetSelectedBackgroundImageAsync(string imageId, CancellationToken cancellationToken = default)
    {
        var current = await _frontendConfigStore.GetAsync(cancellationToken);
        var general = current.Snapshot?.GeneralSettings;
        if (general is null ||
            string.IsNullOrWhiteSpace(imageId) ||
            !string.Equals(general.SelectedBackgroundImageId, imageId.Trim(), StringComparison.Ordinal))
        {
            return;
        }

        await _frontendConfigStore.UpdateAsync(
            new UpdateFrontendConfigRequestDto
            {
                GeneralSettings = FrontendConfigGeneralSettingsCopy.With(
                    general,
                    nameof(FrontendConfigGeneralSettingsDto.SelectedBackgroundImageId),
                    null)
            },
            cancellationToken);
    }
}

/// <summary>
/// The general settings are init-only; a copy with one member replaced goes through JSON.
/// </summary>
internal static class FrontendConfigGeneralSettingsCopy
{
    public static FrontendConfigGeneralSettingsDto With(
        FrontendConfigGeneralSettingsDto source,
        string propertyName,
        object? value)
    {
        var node = JsonSerializer.SerializeToNode(source)!.AsObject();
        node[propertyName] = JsonSerializer.SerializeToNode(value);
        return node.Deserialize<FrontendConfigGeneralSettingsDto>()!;
    }
}
