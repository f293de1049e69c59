/*
 * Form-bound model holding only a session background image file, skipped by ABP validation.
 */
using Microsoft.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

public class UploadSessionBackgroundImageFormRequest
{
    [Volo.Abp.Validation.DisableValidation]
    public Microsoft.AspNetCore.Http.IFormFile? File { get; set; }
}
