/*
 * Form-bound model pairing an uploaded image with a session id, which defaults to an empty string.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

public class UploadImageFormRequest
{
    [Volo.Abp.Validation.DisableValidation]
    public IFormFile? File { get; set; }
    public string SessionId { get; set; } = string.Empty;
}
