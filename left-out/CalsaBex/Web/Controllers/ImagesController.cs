/*
 * Handles per-session image upload, deletion and lookup over HTTP under api/images, forwarding
 * each request to IImagesAppService. Upload and delete check their inputs first and throw
 * UserFriendlyException before any service call, and they log before and after the service work.
 * The two GET actions pass route values straight through with no checks or logs. Upload has the
 * service validate the name, content type and size before it opens the file stream and hands it
 * over.
 */
using CalsaBex.Application;
using CalsaBex.Application.DTOs;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// 图片相关业务的HTTP API
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class ImagesController(
    IImagesAppService imagesAppService,
    ILogger<ImagesController> logger) : AbpControllerBase
{
    /// <summary>
    /// 50 * 1024 * 1024 = 52,428,800 bytes. A const is needed here so it can be used as the
    /// RequestSizeLimit attribute argument; larger request bodies are refused before the action
    /// runs.
    /// </summary>
    private const long MaxRequestSize = 50 * 1024 * 1024; // 50MB

    /// <summary>
    /// 上传图片（HTTP multipart/form-data）
    /// </summary>
    [HttpPost("upload")]
    [RequestSizeLimit(MaxRequestSize)]
    public async Task<ImageUploadResponseDto> Upload(IFormFile file, [FromForm] string sessionId)
    {
        // file is null when the form has no matching file field. Length 0 catches an empty file,
        // so both cases stop here.
        if (file == null || file.Length == 0)
            throw new UserFriendlyException("No file provided");

        if (string.IsNullOrEmpty(sessionId))
            throw new UserFriendlyException("Session ID is required");

        logger.LogInformation("Uploading image: {FileName}, Size: {Size}, Session: {SessionId}",
            file.FileName, file.Length, sessionId);

        // 验证图片
        var contentType = file.ContentType ?? "application/octet-stream";
        // Without a client-sent type the value is application/octet-stream. The same value goes to
        // validation and to upload, so the two calls see the same content type.
        var (isValid, message) = imagesAppService.ValidateImage(file.FileName, contentType, file.Length);

        if (!isValid)
            throw new UserFriendlyException(message);

        // 上传图片
        using var stream = file.OpenReadStream();
        // The stream is opened only after validation passes. The using disposes it at method end,
        // after the awaited upload has finished reading it.
        var result = await imagesAppService.UploadImageAsync(stream, sessionId, file.FileName, contentType);

        logger.LogInformation("Image uploaded successfully: {ImageId}", result.ImageId);

        return result;
    }

    /// <summary>
    /// 删除图片（通过 sessionId 和 imageId）
    /// </summary>
    [HttpDelete("{sessionId}/{imageId}")]
    public async Task<bool> Delete(string sessionId, string imageId)
    {
        // Both ids are checked before logging or calling the service; a missing one aborts the
        // request with its own message.
        if (string.IsNullOrEmpty(sessionId))
            throw new UserFriendlyException("Session ID is required");

        if (string.IsNullOrEmpty(imageId))
            throw new UserFriendlyException("Image ID is required");

        logger.LogInformation("Deleting image: {ImageId}, Session: {SessionId}", imageId, sessionId);

        // The service's bool is logged and then returned as the response body as it stands.
        var result = await imagesAppService.DeleteImageAsync(sessionId, imageId);

        logger.LogInformation("Image delete result: {Result}", result);

        return result;
    }

    /// <summary>
    /// 获取图片信息
    /// </summary>
    [HttpGet("{sessionId}/{imageId}")]
    public async Task<ImageInfoDto?> GetImageInfo(string sessionId, string imageId)
    {
        // No input checks here; a null from the service is returned to the caller as is.
        var result = await imagesAppService.GetImageInfoAsync(sessionId, imageId);
        return result;
    }

    /// <summary>
    /// 获取会话所有图片
    /// </summary>
    [HttpGet("session/{sessionId}")]
    public async Task<List<ImageInfoDto>> GetSessionImages(string sessionId)
    {
        var result = await imagesAppService.GetSessionImagesAsync(sessionId);
        return result;
    }
}
