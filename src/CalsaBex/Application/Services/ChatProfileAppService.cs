/*
 * Reads and updates a single chat profile, made of a nickname and an optional avatar image, stored
 * through the system configuration grain. UpdateCurrentAsync validates the nickname, optionally
 * uploads a new avatar through the images domain service, saves the new state to the grain, and
 * then deletes the avatar it replaced. If any step throws, it deletes the image it just uploaded.
 * Both public methods return a DTO built by MapToDtoAsync, which resolves the stored avatar ids
 * into URLs.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.DTOs;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Users;

namespace CalsaBex.Application.Services;

[AutoConstructor]
public partial class ChatProfileAppService : ApplicationService
{
    internal const int MaxNicknameLength = 32;

    private readonly IGrainFactory _grainFactory;
    private readonly IImagesDomainService _imagesDomainService;
    private readonly ICurrentUser _currentUser;

    public async Task<ChatProfileDto> GetCurrentAsync()
    {
        var state = await _grainFactory.GetSystemConfigurationGrain().GetChatProfileAsync();
        return await MapToDtoAsync(state);
    }

    /// <summary>
    /// A supplied avatar stream takes precedence over removeAvatar, and with neither the stored
    /// avatar carries over unchanged. The nickname is required on every update.
    /// </summary>
    public async Task<ChatProfileDto> UpdateCurrentAsync(
        string? nickname,
        bool removeAvatar,
        Stream? avatarStream,
        string? avatarFileName,
        string? avatarContentType,
        long avatarFileSize)
    {
        // Runs before anything is uploaded, so an invalid nickname leaves no image to clean up.
        var trimmedNickname = NormalizeNickname(nickname);
        var grain = _grainFactory.GetSystemConfigurationGrain();
        var currentState = await grain.GetChatProfileAsync();
        var nextState = new ChatProfileState
        {
            Nickname = trimmedNickname,
            AvatarOwnerId = currentState.AvatarOwnerId,
            AvatarImageId = currentState.AvatarImageId,
            UpdatedAt = DateTimeOffset.UtcNow
        };

        // Records what this call uploads and what it replaces, so the catch can undo the first and
        // the success path can delete the second.
        string? uploadedOwnerId = null;
        string? uploadedImageId = null;
        var previousOwnerId = currentState.AvatarOwnerId;
        var previousImageId = currentState.AvatarImageId;

        try
        {
            if (avatarStream is not null)
            {
                if (string.IsNullOrWhiteSpace(avatarFileName))
                {
                    throw new UserFriendlyException("Avatar file name is required.");
                }

                var normalizedContentType = string.IsNullOrWhiteSpace(avatarContentType)
                    ? "application/octet-stream"
                    : avatarContentType.Trim();

                var (isValid, errorMessage) = _imagesDomainService.ValidateImage(avatarFileName, normalizedContentType, avatarFileSize);
                if (!isValid)
                {
                    throw new UserFriendlyException(errorMessage);
                }

                // The image is owned by an id derived from the current user, and the upload
                // result's SessionId becomes the stored owner id.
                var profileOwnerId = _imagesDomainService.CreateProfileOwnerId(_currentUser.Id);
                var uploadResult = await _imagesDomainService.UploadImageAsync(
                    avatarStream,
                    profileOwnerId,
                    avatarFileName,
                    normalizedContentType,
                    _currentUser.Id);

                uploadedOwnerId = uploadResult.SessionId;
                uploadedImageId = uploadResult.ImageId;
                nextState.AvatarOwnerId = uploadResult.SessionId;
                nextState.AvatarImageId = uploadResult.ImageId;
            }
            else if (removeAvatar)
            {
                nextState.AvatarOwnerId = null;
                nextState.AvatarImageId = null;
            }

            // The grain is written before the old avatar is deleted, so a failed save never leaves
            // the profile pointing at a deleted image.
            await grain.SetChatProfileAsync(nextState);

            // The old avatar is deleted only when it existed and either id changed, compared
            // case-insensitively; saving the same ids again keeps it.
            if (!string.IsNullOrWhiteSpace(previousOwnerId) &&
                !string.IsNullOrWhiteSpace(previousImageId) &&
                (!string.Equals(previousOwnerId, nextState.AvatarOwnerId, StringComparison.OrdinalIgnoreCase) ||
                 !string.Equals(previousImageId, nextState.AvatarImageId, StringComparison.OrdinalIgnoreCase)))
            {
                await SafeDeleteAvatarAsync(previousOwnerId, previousImageId);
            }

            return await MapToDtoAsync(nextState);
        }
        catch
        {
            // Any exception removes the newly uploaded image. SafeDeleteAvatarAsync swallows its
            // own errors, so the original exception is the one rethrown.
            if (!string.IsNullOrWhiteSpace(uploadedOwnerId) &&
                !string.IsNullOrWhiteSpace(uploadedImageId))
            {
                await SafeDeleteAvatarAsync(uploadedOwnerId, uploadedImageId);
            }

            throw;
        }
    }

    private static string? NormalizeNickname(string? nickname)
    {
        var trimmedNickname = nickname?.Trim();
        if (string.IsNullOrWhiteSpace(trimmedNickname))
        {
            throw new UserFriendlyException("Nickname is required.");
        }

        // Length is checked after trimming, so " abc " counts as 3 characters; 32 characters pass
        // and 33 throw.
        if (trimmedNickname.Length > MaxNicknameLength)
        {
            throw new UserFriendlyException($"Nickname must be {MaxNicknameLength} characters or fewer.");
        }

        return trimmedNickname;
    }

    private async Task<ChatProfileDto> MapToDtoAsync(ChatProfileState state)
    {
        string? avatarPreviewUrl = null;
        string? avatarCalreroImageUrl = null;
        string? avatarImageId = null;

        var hasCustomAvatar = !string.IsNullOrWhiteSpace(state.AvatarOwnerId) && !string.IsNullOrWhiteSpace(state.AvatarImageId);
        if (hasCustomAvatar)
        {
            var resolvedAvatar = await _imagesDomainService.ResolveImageReferenceAsync(state.AvatarOwnerId!, state.AvatarImageId!);
            // An avatar whose ids no longer resolve is reported as having no custom avatar, with
            // null URLs, instead of as an error.
            if (resolvedAvatar is not null)
            {
                avatarPreviewUrl = resolvedAvatar.PreviewUrl;
                avatarCalreroImageUrl = resolvedAvatar.CalreroImageUrl;
                avatarImageId = resolvedAvatar.ImageId;
            }
            else
            {
                hasCustomAvatar = false;
            }
        }

        return new ChatProfileDto
        {
            Nickname = string.IsNullOrWhiteSpace(state.Nickname) ? null : state.Nickname,
            HasCustomNickname = !string.IsNullOrWhiteSpace(state.Nickname),
            AvatarImageId = avatarImageId,
            AvatarPreviewUrl = avatarPreviewUrl,
            AvatarCalreroImageUrl = avatarCalreroImageUrl,
            HasCustomAvatar = hasCustomAvatar,
            UpdatedAt = state.UpdatedAt
        };
    }

    /// <summary>
    /// Cleanup failures are only logged, so a saved update, or one that is already failing, does
    /// not gain a new error from cleanup.
    /// </summary>
    private async Task SafeDeleteAvatarAsync(string ownerId, string imageId)
    {
        try
        {
            await _imagesDomainService.DeleteImageAsync(ownerId, imageId);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(
                ex,
                "Failed to clean up obsolete chat profile avatar. Owner={OwnerId}, Image={ImageId}",
                ownerId,
                imageId);
        }
    }
}
