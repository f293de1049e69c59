using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp;

namespace CalsaBex.Web.Services;

/// <summary>
/// Decides whether the current user may use the images of an owner: a draft owner, a profile
/// owner, or a session (by its GUID). Refusals are business errors with the image codes the
/// image endpoints translate (not found, forbidden, invalid session ID).
/// </summary>
public sealed class ImageAccessAppService(IImagesDomainService images, ISessionRepository sessions) : IImageAccessAppService
{
    public async Task EnsureAccessAsync(string sessionId, bool allowMissingDraft, Guid? currentUserId)
    {
        if (images.IsDraftOwnerId(sessionId))
        {
            // A draft that has no metadata yet is accepted only where the caller allows it, e.g.
            // the first upload into a new draft.
            switch (await images.GetDraftOwnerAccessStateAsync(sessionId, currentUserId, allowMissingDraft))
            {
                case DraftOwnerAccessState.Allowed:
                    return;
                case DraftOwnerAccessState.NotFound:
                    throw NotFound();
                default:
                    throw Forbidden();
            }
        }

        if (images.IsProfileOwnerId(sessionId))
        {
            if (!await images.CanAccessProfileOwnerAsync(sessionId, currentUserId))
            {
                throw Forbidden();
            }

            return;
        }

        if (!Guid.TryParse(sessionId, out var sessionGuid))
        {
            throw new BusinessException("PCode.Images.InvalidSessionId", "Session ID must be a valid GUID.");
        }

        var session = await sessions.FindAsync(SessionId.New(sessionGuid)) ?? throw NotFound();

        // A session without a creator, or a call without a user, is not tied to one user.
        if (session.CreatorId.HasValue && currentUserId.HasValue && session.CreatorId.Value != currentUserId.Value)
        {
            throw Forbidden();
        }
    }

    private static BusinessException NotFound() => new("PCode.Images.NotFound", "Image owner not found.");

    private static BusinessException Forbidden() => new("PCode.Images.Forbidden", "Images of this owner are not accessible.");
}
