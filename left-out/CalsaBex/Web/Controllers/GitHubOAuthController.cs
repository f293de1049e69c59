/*
 * Exchanges a GitHub OAuth authorization code, posted to api/GitHubOAuth/callback, for an access
 * token, then fetches that account's profile and returns both in one GitHubOAuthResponse. The
 * client id and secret come from configuration and go only into the server's own request to
 * GitHub. Control runs through a fixed chain: configuration check, token exchange, token parse,
 * user lookup, user parse. A failed step returns 400 with Success false, and a thrown exception
 * returns 500. One HttpClient makes both GitHub calls, so its default headers are changed between
 * them.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Controller for handling GitHub OAuth callback and token exchange
/// This endpoint keeps the GitHub Client Secret secure on the server side
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class GitHubOAuthController : ControllerBase
{
    /// <summary>
    /// Injected services only; no state is kept between requests, and each call to Callback creates
    /// its own HttpClient.
    /// </summary>
    private readonly ILogger<GitHubOAuthController> _logger;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConfiguration _configuration;

    public GitHubOAuthController(
        ILogger<GitHubOAuthController> logger,
        IHttpClientFactory httpClientFactory,
        IConfiguration configuration)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
    }

    /// <summary>
    /// Handle GitHub OAuth callback and exchange authorization code for access token
    /// </summary>
    /// <param name="request">Request containing authorization code</param>
    /// <returns>Access token and user information</returns>
    [HttpPost("callback")]
    public async Task<ActionResult<GitHubOAuthResponse>> Callback(
        [FromBody] GitHubOAuthCallbackRequest request)
    {
        try
        {
            _logger.LogInformation("GitHub OAuth callback received");

            // Get GitHub OAuth credentials from configuration
            var clientId = _configuration["GitHub:ClientId"];
            var clientSecret = _configuration["GitHub:ClientSecret"];

            // A missing or empty id or secret stops the flow before any network call and returns
            // 400.
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
            {
                _logger.LogError("GitHub OAuth credentials not configured");
                return BadRequest(new GitHubOAuthResponse
                {
                    Success = false,
                    Error = "GitHub OAuth not configured on server"
                });
            }

            // Exchange authorization code for access token
            var httpClient = _httpClientFactory.CreateClient();
            // GitHub's API rejects requests without a User-Agent, and the JSON Accept value makes
            // the token endpoint reply in JSON instead of its form-encoded default.
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("TallaTia");
            httpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));

            // The snake_case property names are serialized as written and must match GitHub's
            // token parameters; Code and RedirectUri are passed on as received, and a null becomes
            // JSON null.
            var tokenRequest = new
            {
                client_id = clientId,
                client_secret = clientSecret,
                code = request.Code,
                redirect_uri = request.RedirectUri
            };

            var tokenContent = new StringContent(
                JsonSerializer.Serialize(tokenRequest),
                System.Text.Encoding.UTF8,
                "application/json");

            var tokenResponse = await httpClient.PostAsync(
                "https://github.com/login/oauth/access_token",
                tokenContent);

            // Only a non-2xx status is caught here; the body goes to the log while the caller sees
            // only the status code.
            if (!tokenResponse.IsSuccessStatusCode)
            {
                var errorContent = await tokenResponse.Content.ReadAsStringAsync();
                _logger.LogError("GitHub token exchange failed: {StatusCode} - {Content}",
                    tokenResponse.StatusCode, errorContent);

                return BadRequest(new GitHubOAuthResponse
                {
                    Success = false,
                    Error = $"Failed to exchange token: {tokenResponse.StatusCode}"
                });
            }

            var tokenContentString = await tokenResponse.Content.ReadAsStringAsync();
            _logger.LogDebug("GitHub token response received: {Length} characters", tokenContentString.Length);

            // Case-insensitive matching lets JSON keys bind to the token type's properties
            // whatever their letter case.
            var tokenData = JsonSerializer.Deserialize<GitHubTokenResponse>(
                tokenContentString,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // A 2xx status does not guarantee a token, so a body without one, or the JSON literal
            // null, ends the flow here.
            if (tokenData == null || string.IsNullOrEmpty(tokenData.AccessToken))
            {
                _logger.LogError("Invalid token response from GitHub");
                return BadRequest(new GitHubOAuthResponse
                {
                    Success = false,
                    Error = "Invalid token response from GitHub"
                });
            }

            _logger.LogInformation("Successfully obtained access token from GitHub");

            // Fetch user information from GitHub
            httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", tokenData.AccessToken);
            // Clearing first removes the JSON type set earlier, so the user request carries only
            // GitHub's media type, along with the Bearer header set just above.
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/vnd.github+json"));

            var userResponse = await httpClient.GetAsync("https://api.github.com/user");

            if (!userResponse.IsSuccessStatusCode)
            {
                _logger.LogError("Failed to fetch GitHub user info: {StatusCode}", userResponse.StatusCode);
                return BadRequest(new GitHubOAuthResponse
                {
                    Success = false,
                    Error = "Failed to fetch user information"
                });
            }

            var userContent = await userResponse.Content.ReadAsStringAsync();
            var userData = JsonSerializer.Deserialize<GitHubUser>(
                userContent,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // Only a null result is rejected; a profile with missing fields still succeeds and
            // leaves those fields null.
            if (userData == null)
            {
                _logger.LogError("Invalid user data response from GitHub");
                return BadRequest(new GitHubOAuthResponse
                {
                    Success = false,
                    Error = "Invalid user data response from GitHub"
                });
            }

            // TokenType falls back to "bearer" when GitHub omits it, and the access token is
            // returned to the caller along with the profile.
            _logger.LogInformation("Successfully fetched GitHub user: {Login}", userData.Login);

            // Return successful response
            return Ok(new GitHubOAuthResponse
            {
                Success = true,
                AccessToken = tokenData.AccessToken,
                TokenType = tokenData.TokenType ?? "bearer",
                Scope = tokenData.Scope,
                User = new GitHubUserInfo
                {
                    Login = userData.Login,
                    Name = userData.Name,
                    AvatarUrl = userData.AvatarUrl,
                    Email = userData.Email
                }
            });
        }
        catch (Exception ex)
        {
            // Any exception, such as a network failure or malformed JSON from either call, ends
            // here; details go only to the log, and the caller gets a fixed message with status
            // 500.
            _logger.LogError(ex, "Error during GitHub OAuth callback");
            return StatusCode(500, new GitHubOAuthResponse
            {
                Success = false,
                Error = "Internal server error during OAuth callback"
            });
        }
    }
}
