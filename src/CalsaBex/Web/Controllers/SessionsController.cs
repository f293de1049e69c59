/*
 * Exports a session either as Markdown text returned inline or as a downloadable JSON or Markdown
 * file. metadataScope is passed through to decide which metadata the export includes. The export
 * service is resolved from the request's services on each call rather than injected, and a null
 * result from it becomes a 404 with an ErrorDto.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using System;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
public class SessionsController : AbpControllerBase
{
    [HttpGet("{sessionId:guid}/export-text")]
    [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [Produces("text/markdown")]
    public async Task<IActionResult> ExportSessionText(
        Guid sessionId,
        [FromQuery] SessionExportMetadataScope metadataScope = SessionExportMetadataScope.All)
    {
        var exportService = HttpContext.RequestServices.GetRequiredService<ISessionExportService>();
        var content = await exportService.ExportTextAsync(Models.SessionId.New(sessionId), metadataScope);

        if (content == null)
        {
            return NotFound(new ErrorDto { Error = "Session not found" });
        }

        // The text is returned with UTF-8 encoding named in the content type header.
        return Content(content, "text/markdown", System.Text.Encoding.UTF8);
    }

    [HttpGet("{sessionId:guid}/export")]
    [ProducesResponseType(typeof(FileContentResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [Produces("application/json", "text/markdown")]
    public async Task<IActionResult> ExportSession(
        Guid sessionId,
        [FromQuery] SessionExportFormat format = SessionExportFormat.Json,
        [FromQuery] SessionExportMetadataScope metadataScope = SessionExportMetadataScope.All)
    {
        var exportService = HttpContext.RequestServices.GetRequiredService<ISessionExportService>();
        var exportFile = await exportService.ExportAsync(Models.SessionId.New(sessionId), format, metadataScope);

        if (exportFile == null)
        {
            return NotFound(new ErrorDto { Error = "Session not found" });
        }

        // Only FileNameStar is set, so the name travels in the encoded filename* form and keeps
        // non-ASCII characters. The attachment type tells browsers to download the file rather
        // than display it.
        Response.Headers[HeaderNames.ContentDisposition] = new ContentDispositionHeaderValue("attachment")
        {
            FileNameStar = exportFile.FileName
        }.ToString();

        // The export text is encoded to UTF-8 bytes in memory before sending. File is called
        // without a download name, so the Content-Disposition header set above is the one sent.
        return File(Encoding.UTF8.GetBytes(exportFile.Content), exportFile.MediaType);
    }
}
