/*
 * Form-bound model for a custom avatar upload that can name a hero by id or by draft token, plus
 * the uploaded file.
 */
using Microsoft.AspNetCore.Http;

namespace CalsaBex.Web.Controllers;

public class HeroCustomAvatarUploadFormRequest
{
    public Guid? HeroId { get; set; }

    public string? DraftToken { get; set; }

    [Volo.Abp.Validation.DisableValidation]
    public IFormFile? File { get; set; }
}
