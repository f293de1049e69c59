/*
 * Completes a GitHub OAuth sign-in for a client that already holds an authorization code. The code
 * is exchanged for an access token at the configured OAuth host. That token is then used to fetch
 * the signed-in user from the configured API host, and both are returned together. The client
 * credentials come from configuration and are not copied into the response. Each failed step
 * returns 400 with Success false and an Error text, and an exception returns 500. The internal
 * types read GitHub's snake_case JSON, while the public ones define this endpoint's request and
 * response.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// The [controller] token resolves to GitHubOAuth, so the single action is served at POST
/// api/GitHubOAuth/callback.
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class GitHubOAuthController : ControllerBase
{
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

    [HttpPost("callback")]
    public async Task<ActionResult<GitHubOAuthResponse>> Callback([FromBody] GitHubOAuthCallbackRequest request)
    {
        try
        {
            _logger.LogInformation("GitHub OAuth callback received");

            // Both values are read from configuration on every request and must be non-empty, or
            // the request stops with 400 before any outbound call.
            var clientId = _configuration["GitHub:ClientId"];
            var clientSecret = _configuration["GitHub:ClientSecret"];

            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
            {
                _logger.LogError("GitHub OAuth credentials not configured");
                return BadRequest(new GitHubOAuthResponse
                {
                    Success = false,
                    Error = "GitHub OAuth not configured on server"
                });
            }

            // GitHub's API rejects requests that lack a User-Agent header. Accept application/json
            // makes the token endpoint answer in JSON rather than form-encoded text.
            var httpClient = _httpClientFactory.CreateClient();
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("TallaTia");
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // Exchange code for access token
            var tokenRequestData = new
            {
                client_id = clientId,
                client_secret = clientSecret,
                code = request.Code,
                redirect_uri = request.RedirectUri
            };

            // The anonymous type's member names become the snake_case field names the token
            // endpoint expects; Code and RedirectUri come straight from the caller.
            var jsonContent = JsonSerializer.Serialize(tokenRequestData);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

            // The configured base must end in a slash for the relative path to be appended. A base
            // path ending /gh/ gives /gh/login/oauth/access_token, while /gh gives
            // /login/oauth/access_token.
            var tokenResponse = await httpClient.PostAsync(new Uri(new Uri(_configuration["GitHub:OAuthBaseUrl"] ?? "https://github.com/"), "login/oauth/access_token"), content);

            if (!tokenResponse.IsSuccessStatusCode)
            {
                // The response body is read only for the log; the caller sees just the status
                // code.
                var errorContent = await tokenResponse.Content.ReadAsStringAsync();
                _logger.LogError("GitHub token exchange failed: {StatusCode} - {Content}",
                    tokenResponse.StatusCode, errorContent);

                return BadRequest(new GitHubOAuthResponse
                {
                    Success = false,
                    Error = $"Failed to exchange token: {tokenResponse.StatusCode}"
                });
            }

            var tokenResponseContent = await tokenResponse.Content.ReadAsStringAsync();
            // Only the length is logged, so the token text itself is not written to the log.
            _logger.LogInformation("GitHub token response received ({Length} characters)", tokenResponseContent.Length);

            var tokenData = JsonSerializer.Deserialize<GitHubTokenResponse>(tokenResponseContent, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // A successful reply whose JSON lacks access_token keeps the empty-string default and
            // is rejected here, just like a null body.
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

            // Fetch user information
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenData.AccessToken);
            // The same client is reused for the user call, so the JSON Accept header from the
            // token step is cleared before GitHub's own media type is added. The bearer token just
            // obtained is attached in the line above.
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.github+json"));

            // The same trailing-slash rule as the token call applies to ApiBaseUrl.
            var userResponse = await httpClient.GetAsync(new Uri(new Uri(_configuration["GitHub:ApiBaseUrl"] ?? "https://api.github.com/"), "user"));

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
            var userData = JsonSerializer.Deserialize<GitHubUser>(userContent, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // Deserialize returns null only for a JSON null body; missing fields keep their
            // defaults, so Login can still be empty at this point.
            if (userData == null)
            {
                _logger.LogError("Invalid user data response from GitHub");
                return BadRequest(new GitHubOAuthResponse
                {
                    Success = false,
                    Error = "Invalid user data response from GitHub"
                });
            }

            _logger.LogInformation("Successfully fetched GitHub user: {Login}", userData.Login);

            // TokenType falls back to bearer when GitHub omits it, and only four user fields are
            // copied into the public GitHubUserInfo.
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
            _logger.LogError(ex, "Error during GitHub OAuth callback");
            // The exception is logged but its text is not returned; the caller gets a fixed
            // message.
            return StatusCode(500, new GitHubOAuthResponse
            {
                Success = false,
                Error = "Internal server error during OAuth callback"
            });
        }
    }
}

// DTOs for OAuth response
public class GitHubOAuthCallbackRequest
{
    /// <summary>
    /// Code and RedirectUri are forwarded to the token exchange; all three properties default to
    /// empty strings when the body omits them.
    /// </summary>
    public string Code { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string RedirectUri { get; set; } = string.Empty;
}

/// <summary>
/// On failure only Success and Error are set; on success the token fields and User are filled
/// instead.
/// </summary>
public class GitHubOAuthResponse
{
    public bool Success { get; set; }
    public string? AccessToken { get; set; }
    public string? TokenType { get; set; }
    public string? Scope { get; set; }
    public GitHubUserInfo? User { get; set; }
    public string? Error { get; set; }
}

public class GitHubUserInfo
{
    public string Login { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? AvatarUrl { get; set; }
    public string? Email { get; set; }
}

// Internal response types (for GitHub API)
internal class GitHubTokenResponse
{
    /// <summary>
    /// JsonPropertyName maps GitHub's snake_case fields. AccessToken defaults to empty, so a
    /// missing field is caught by the empty check in Callback.
    /// </summary>
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; } = string.Empty;

    [JsonPropertyName("token_type")]
    public string? TokenType { get; set; }

    [JsonPropertyName("scope")]
    public string? Scope { get; set; }
}

/// <summary>
/// The subset of GitHub's user object that Callback reads; JSON fields not declared here are
/// ignored during deserialization.
/// </summary>
internal class GitHubUser
{
    [JsonPropertyName("login")]
    public string Login { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("avatar_url")]
    public string AvatarUrl { get; set; } = string.Empty;

    [JsonPropertyName("email")]
    public string? Email { get; set; }
}
