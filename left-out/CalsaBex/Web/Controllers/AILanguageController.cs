/*
 * Exposes the current user's AI language preference over HTTP under api/system/ai-language, with
 * one endpoint to set it and three to read it. Each action passes the work to AILanguageAppService
 * and wraps the result in a JSON body with Success set to true. Failures are turned into ErrorDto
 * responses. The set endpoint maps UserFriendlyException to 400 and any other exception to 500,
 * while the read endpoints map every exception to 500.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers
{
    /// <summary>
    /// Controller for AI language preference management
    /// </summary>
    [ApiController]
    [Route("api/system")]
    public class AILanguageController : AbpControllerBase
    {
        /// <summary>
        /// Every action goes through this service; the controller keeps no preference state of its
        /// own.
        /// </summary>
        private readonly AILanguageAppService _aiLanguageAppService;
        private readonly ILogger<AILanguageController> _logger;

        public AILanguageController(AILanguageAppService aiLanguageAppService, ILogger<AILanguageController> logger)
        {
            _aiLanguageAppService = aiLanguageAppService;
            _logger = logger;
        }

        /// <summary>
        /// Set AI language preference for the current user
        /// </summary>
        /// <param name="request">Request containing the preferred language</param>
        /// <returns>Updated AI language preference</returns>
        [HttpPost("ai-language")]
        [ProducesResponseType(typeof(AILanguageResponseDto), 200)]
        [ProducesResponseType(typeof(ErrorDto), 400)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        [Produces("application/json")]
        public async Task<ActionResult<AILanguageResponseDto>> SetAILanguage([FromBody] SetAILanguageRequestDto request)
        {
            try
            {
                // Both the requested language and the client's current interface language go to
                // the service; Language may be null, and the log shows that case as "null
                // (follow)".
                await _aiLanguageAppService.SetAILanguageAsync(request.Language, request.CurrentInterfaceLanguage);
                // This runs only after the service call returns, so a failed set leaves only the
                // warning or error entry from the catch blocks.
                _logger.LogInformation("AI language preference set to: {Language}, Current interface language: {CurrentInterfaceLanguage}", 
                    request.Language ?? "null (follow)", request.CurrentInterfaceLanguage ?? "null");
                // The response echoes request.Language instead of reading the stored value back,
                // so it shows what was asked for, not what the service stored.
                return Ok(new AILanguageResponseDto
                {
                    Language = request.Language,
                    Success = true
                });
            }
            catch (Volo.Abp.UserFriendlyException ex)
            {
                // This catch must stay above the general Exception catch; C# rejects a specific
                // catch placed after a more general one.
                _logger.LogWarning(ex, "Failed to set AI language preference: {Message}", ex.Message);
                
                // The exception message goes to the client unchanged, so any text the service puts
                // in a UserFriendlyException becomes the 400 error body.
                return BadRequest(new ErrorDto
                {
                    Error = ex.Message
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to set AI language preference");
                // Other failures return a fixed message, so exception details appear only in the
                // log entry above.
                return StatusCode(500, new ErrorDto
                {
                    Error = "Failed to set AI language preference. Please try again."
                });
            }
        }

        /// <summary>
        /// Get AI language preference for the current user
        /// </summary>
        /// <returns>AI language preference</returns>
        [HttpGet("ai-language")]
        [ProducesResponseType(typeof(AILanguageResponseDto), 200)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        [Produces("application/json")]
        public async Task<ActionResult<AILanguageResponseDto>> GetAILanguage()
        {
            try
            {
                // A null result is returned as a null Language with Success true, not as an error;
                // only the log replaces it, with "null (follow)".
                var language = await _aiLanguageAppService.GetAILanguageAsync();
                _logger.LogInformation("AI language preference retrieved: {Language}", language ?? "null (follow)");
                return Ok(new AILanguageResponseDto
                {
                    Language = language,
                    Success = true
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get AI language preference");
                // This endpoint has no 400 branch, so a UserFriendlyException from the service
                // also ends up here as a 500.
                return StatusCode(500, new ErrorDto
                {
                    Error = "Failed to get AI language preference. Please try again."
                });
            }
        }

        /// <summary>
        /// Get last known interface language for the current user
        /// </summary>
        /// <returns>Last known interface language</returns>
        [HttpGet("ai-language/last-known-interface")]
        [ProducesResponseType(typeof(object), 200)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        [Produces("application/json")]
        public async Task<ActionResult> GetLastKnownInterfaceLanguage()
        {
            try
            {
                var languageCode = await _aiLanguageAppService.GetLastKnownInterfaceLanguageAsync();
                // The "zh-CN" fallback is applied to both the log and the response, so a caller
                // never receives a null LanguageCode here.
                _logger.LogInformation("Last known interface language retrieved: {Language}", languageCode ?? "zh-CN");
                // The body is an anonymous object, so its JSON shape is set here rather than by a
                // DTO; the declared 200 type is only object.
                return Ok(new
                {
                    LanguageCode = languageCode ?? "zh-CN",
                    Success = true
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get last known interface language");
                return StatusCode(500, new ErrorDto
                {
                    Error = "Failed to get last known interface language. Please try again."
                });
            }
        }

        /// <summary>
        /// Get the effective AI generation language (follow mode resolved)
        /// </summary>
        /// <returns>Effective AI generation language (zh-CN or en)</returns>
        [HttpGet("ai-language/effective")]
        [ProducesResponseType(typeof(object), 200)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        [Produces("application/json")]
        public async Task<ActionResult> GetEffectiveAILanguage()
        {
            try
            {
                // Unlike the last-known endpoint, no fallback is applied: whatever the service
                // resolves, including null, is returned as is.
                var language = await _aiLanguageAppService.GetEffectiveAILanguageAsync();
                _logger.LogInformation("Effective AI language retrieved: {Language}", language);
                return Ok(new
                {
                    Language = language,
                    Success = true
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get effective AI language");
                // Same handling as the other read endpoints: the error is logged with the
                // exception and a fixed message goes back with status 500.
                return StatusCode(500, new ErrorDto
                {
                    Error = "Failed to get effective AI language. Please try again."
                });
            }
        }
    }
}
