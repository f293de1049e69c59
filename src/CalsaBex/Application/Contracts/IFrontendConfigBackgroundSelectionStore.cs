/*
 * Resets the selected background image tied to a given image ID.
 */
namespace CalsaBex.Application.Contracts;

public interface IFrontendConfigBackgroundSelectionStore
{
    Task ResetSelectedBackgroundImageAsync(
        string imageId,
        CancellationToken cancellationToken = default);
}
