using Microsoft.AspNetCore.Http;
using Volo.Abp.Validation;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Multipart form request for updating personal profile information.
/// </summary>
public class UpdateChatProfileFormRequest
{
    /// <summary>
    /// Display name for personal chat profile.
    /// </summary>
    public string Nickname { get; set; } = string.Empty;

    /// <summary>
    /// Whether to clear the current avatar.
    /// </summary>
    public bool RemoveAvatar { get; set; }

    /// <summary>
    /// Uploaded avatar image file.
    /// </summary>
    [DisableValidation]
    public IFormFile? AvatarFile { get; set; }
}
