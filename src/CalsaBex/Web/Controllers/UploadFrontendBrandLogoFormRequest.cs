/*
 * Form-bound model holding only a brand logo file, which is excluded from ABP's automatic
 * validation.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

public class UploadFrontendBrandLogoFormRequest
{
    [Volo.Abp.Validation.DisableValidation]
    public IFormFile? File { get; set; }
}
