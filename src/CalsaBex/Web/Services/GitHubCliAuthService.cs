/*
 * Reports whether the GitHub CLI is installed and logged in to github.com, and hands out its
 * session token after checking it against the GitHub REST API. Both public methods start from
 * ProbeAsync, which runs `gh auth status` and turns the outcome into a GitHubCliStatusProbe
 * record. GetStatusAsync maps that record straight to a status response. GetSessionTokenAsync
 * continues only when the probe shows an authenticated CLI, then runs `gh auth token` and calls
 * the /user endpoint with the token. Failures it recognises come back as responses with an error
 * code and remediation hints rather than as exceptions, and logged token values pass through
 * MaskToken.
 */
#pragma warning disable CA1848

using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Services;

/// <summary>
/// Reads GitHub authentication state by delegating to the system GitHub CLI.
/// </summary>
public sealed class GitHubCliAuthService : IGitHubCliAuthService
{
    private const string GitHubHost = "github.com";
    private const string GitHubCliInstallUrl = "https://cli.github.com/";
    private const string AuthSource = "gh-cli";
    /// <summary>
    /// Takes the first word after "account" or "as", ignoring case, as the login. For a line such
    /// as "Logged in to github.com account sample-user (keyring)", the login group is
    /// "sample-user".
    /// </summary>
    private static readonly Regex AccountRegex = new(
        @"(?:account|as)\s+(?<login>[A-Za-z0-9-]+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Captures the rest of the "Token scopes:" line, up to the line break, so that ParseScopes can
    /// split it.
    /// </summary>
    private static readonly Regex TokenScopesRegex = new(
        @"Token scopes:\s*(?<scopes>[^\r\n]+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Case-insensitive matching lets the /user payload bind even when property casing differs from
    /// the JsonPropertyName attributes on GitHubApiUserPayload.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    private readonly IGitHubCliCommandRunner _commandRunner;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<GitHubCliAuthService> _logger;
    /// <summary>
    /// Read only in FetchGitHubUserAsync, for the GitHub:ApiBaseUrl key.
    /// </summary>
    private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;

    /// <summary>
    /// Initializes a new instance of the <see cref="GitHubCliAuthService"/> class.
    /// </summary>
    /// <param name="commandRunner">The GitHub CLI command runner.</param>
    /// <param name="httpClientFactory">The HTTP client factory.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="configuration">The settings; GitHub:ApiBaseUrl is the GitHub REST API address.</param>
    public GitHubCliAuthService(
        IGitHubCliCommandRunner commandRunner,
        IHttpClientFactory httpClientFactory,
        ILogger<GitHubCliAuthService> logger,
        Microsoft.Extensions.Configuration.IConfiguration configuration)
    {
        _commandRunner = commandRunner;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _configuration = configuration;
    }

    /// <summary>
    /// Gets the current GitHub CLI authentication status.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The GitHub CLI authentication status.</returns>
    public async Task<GitHubAuthStatusResponse> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        var probe = await ProbeAsync(cancellationToken);
        return BuildStatusResponse(probe);
    }

    /// <summary>
    /// Gets the session token and user information from GitHub CLI.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The GitHub auth token response.</returns>
    public async Task<GitHubAuthTokenResponse> GetSessionTokenAsync(CancellationToken cancellationToken = default)
    {
        var probe = await ProbeAsync(cancellationToken);
        // The token command is attempted only after `gh auth status` has just succeeded; otherwise
        // the status failure is returned unchanged as a token failure.
        if (!probe.GhAvailable || !probe.IsAuthenticated)
        {
            return BuildTokenFailureResponse(probe);
        }

        // The executable is checked for again here, because the CLI can become unavailable between
        // the status command and the token command.
        var tokenResult = await _commandRunner.RunAsync(["auth", "token", "--hostname", GitHubHost], cancellationToken);
        if (tokenResult.IsExecutableMissing)
        {
            _logger.LogInformation("GitHub CLI executable was unavailable when requesting a session token.");
            return BuildTokenFailureResponse(CreateMissingCliProbe());
        }

        // Trimmed so that trailing whitespace from stdout does not become part of the bearer
        // token. An empty result counts as a failure even when the process exited successfully.
        var accessToken = tokenResult.StdOut.Trim();
        if (!tokenResult.Succeeded || string.IsNullOrWhiteSpace(accessToken))
        {
            // Passes the scopes from the earlier status probe so that the failure response still
            // reports them, while the error classification comes from the token command's own
            // output.
            var tokenProbe = CreateFailureProbeFromCommand(tokenResult.CombinedOutput, probe.Scopes);
            _logger.LogInformation(
                "GitHub CLI token command failed with {ErrorCode}: {Summary}",
                tokenProbe.ErrorCode,
                tokenProbe.Error);
            return BuildTokenFailureResponse(tokenProbe);
        }

        // The /user call confirms that the token works and supplies the full profile, which the
        // probe only has as a login parsed from text.
        var user = await FetchGitHubUserAsync(accessToken, cancellationToken);
        if (user is null)
        {
            _logger.LogInformation(
                "GitHub CLI token was acquired but user lookup failed. Token={MaskedToken}",
                MaskToken(accessToken));

            // Success is false, but GhAvailable and IsAuthenticated stay true, so callers can tell
            // a working CLI login with a failed API lookup apart from a CLI problem. No access
            // token is returned in this case.
            return new GitHubAuthTokenResponse
            {
                Success = false,
                AuthSource = AuthSource,
                GhAvailable = true,
                IsAuthenticated = true,
                Scopes = probe.Scopes.ToList(),
                ErrorCode = "github_user_lookup_failed",
                Error = "Failed to fetch GitHub user information from the active gh session.",
                RemediationCommand = "gh auth status --hostname github.com",
                RemediationMessage = "Verify your GitHub CLI login state, then refresh status and retry."
            };
        }

        _logger.LogInformation(
            "GitHub CLI session token ready for {Login}. Token={MaskedToken}",
            user.Login,
            MaskToken(accessToken));

        // AccessToken is set only on this path, and User comes from the API rather than from the
        // probe's parsed login.
        return new GitHubAuthTokenResponse
        {
            Success = true,
            AuthSource = AuthSource,
            GhAvailable = true,
            IsAuthenticated = true,
            AccessToken = accessToken,
            TokenType = "bearer",
            User = user,
            Scopes = probe.Scopes.ToList()
        };
    }

    /// <summary>
    /// Classifies the `gh auth status` result into one of three shapes: CLI missing, authenticated
    /// with login and scopes parsed from the text, or a failure probe built by
    /// CreateFailureProbeFromCommand.
    /// </summary>
    private async Task<GitHubCliStatusProbe> ProbeAsync(CancellationToken cancellationToken)
    {
        var authResult = await _commandRunner.RunAsync(["auth", "status", "--hostname", GitHubHost], cancellationToken);
        if (authResult.IsExecutableMissing)
        {
            _logger.LogInformation("GitHub CLI executable 'gh' was not found in PATH.");
            return CreateMissingCliProbe();
        }

        // The login and scope lines are searched for in stdout and stderr together.
        var combinedOutput = authResult.CombinedOutput;

        if (authResult.Succeeded)
        {
            var login = TryExtractLogin(combinedOutput);
            var scopes = ParseScopes(combinedOutput);
            _logger.LogInformation(
                "GitHub CLI auth status succeeded for {Host}; login={Login}",
                GitHubHost,
                login ?? "unknown");

            // When no login can be parsed, User stays null but IsAuthenticated is still true,
            // because the command's success alone decides authentication.
            return new GitHubCliStatusProbe(
                GhAvailable: true,
                IsAuthenticated: true,
                User: string.IsNullOrWhiteSpace(login) ? null : new GitHubUserInfo { Login = login },
                Scopes: scopes,
                ErrorCode: null,
                Error: null,
                RemediationCommand: null,
                RemediationUrl: null,
                RemediationMessage: null);
        }

        var failureProbe = CreateFailureProbeFromCommand(combinedOutput);
        _logger.LogInformation(
            "GitHub CLI auth status failed with {ErrorCode}: {Summary}",
            failureProbe.ErrorCode,
            failureProbe.Error);
        return failureProbe;
    }

    /// <summary>
    /// Returns null on a non-success HTTP status, a missing payload or login, or an HTTP,
    /// cancellation or JSON exception. The caller treats null as a failed lookup.
    /// </summary>
    private async Task<GitHubUserInfo?> FetchGitHubUserAsync(string accessToken, CancellationToken cancellationToken)
    {
        try
        {
            // Sets a bearer token, GitHub's JSON media type and a User-Agent, which the GitHub API
            // requires, on this client's default headers before the request.
            var client = _httpClientFactory.CreateClient();
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/vnd.github+json"));
            client.DefaultRequestHeaders.UserAgent.ParseAdd("TallaTia");

            // The base comes from GitHub:ApiBaseUrl, falling back to the public API root. "user"
            // is resolved relative to it, so it is appended when the base path ends in a slash and
            // replaces the last segment otherwise.
            using var response = await client.GetAsync(new Uri(new Uri(_configuration["GitHub:ApiBaseUrl"] ?? "https://api.github.com/"), "user"), cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogInformation(
                    "GitHub /user lookup failed with HTTP {StatusCode}. Token={MaskedToken}",
                    response.StatusCode,
                    MaskToken(accessToken));
                return null;
            }

            await using var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken);
            var payload = await JsonSerializer.DeserializeAsync<GitHubApiUserPayload>(responseStream, SerializerOptions, cancellationToken);
            // GitHubUserInfo is built only when a non-blank login is present.
            if (payload is null || string.IsNullOrWhiteSpace(payload.Login))
            {
                return null;
            }

            return new GitHubUserInfo
            {
                Login = payload.Login,
                Name = payload.Name,
                AvatarUrl = payload.AvatarUrl,
                Email = payload.Email
            };
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            // TaskCanceledException covers both timeouts and caller cancellation, so cancellation
            // also yields null here instead of propagating.
            _logger.LogInformation(
                ex,
                "GitHub /user lookup threw for the active gh session. Token={MaskedToken}",
                MaskToken(accessToken));
            return null;
        }
    }

    /// <summary>
    /// Used when either the status command or the token command reports the executable as missing.
    /// It points to the install page rather than to a command.
    /// </summary>
    private static GitHubCliStatusProbe CreateMissingCliProbe()
    {
        return new GitHubCliStatusProbe(
            GhAvailable: false,
            IsAuthenticated: false,
            User: null,
            Scopes: Array.Empty<string>(),
            ErrorCode: "gh_not_installed",
            Error: "GitHub CLI (`gh`) is not installed or is not available in PATH.",
            RemediationCommand: null,
            RemediationUrl: GitHubCliInstallUrl,
            RemediationMessage: "Install GitHub CLI, then click refresh status.");
    }

    /// <summary>
    /// A not-logged-in message gives gh_not_logged_in with `gh auth login` as the fix, and any
    /// other output gives gh_command_failed with a shortened copy of the output. Scopes carried
    /// forward through defaultScopes are kept; otherwise the list is empty.
    /// </summary>
    private static GitHubCliStatusProbe CreateFailureProbeFromCommand(string output, IReadOnlyList<string>? defaultScopes = null)
    {
        if (LooksNotLoggedIn(output))
        {
            return new GitHubCliStatusProbe(
                GhAvailable: true,
                IsAuthenticated: false,
                User: null,
                Scopes: defaultScopes ?? Array.Empty<string>(),
                ErrorCode: "gh_not_logged_in",
                Error: "GitHub CLI is installed but not logged in to github.com.",
                RemediationCommand: "gh auth login",
                RemediationUrl: null,
                RemediationMessage: "Run `gh auth login`, then refresh status.");
        }

        return new GitHubCliStatusProbe(
            GhAvailable: true,
            IsAuthenticated: false,
            User: null,
            Scopes: defaultScopes ?? Array.Empty<string>(),
            ErrorCode: "gh_command_failed",
            Error: SummarizeCommandOutput(output),
            RemediationCommand: "gh auth status --hostname github.com",
            RemediationUrl: null,
            RemediationMessage: "Review the gh command output, fix the local CLI issue, then refresh status.");
    }

    /// <summary>
    /// Copies the probe field by field into a status response, putting Scopes into a new list.
    /// </summary>
    private static GitHubAuthStatusResponse BuildStatusResponse(GitHubCliStatusProbe probe)
    {
        return new GitHubAuthStatusResponse
        {
            AuthSource = AuthSource,
            GhAvailable = probe.GhAvailable,
            IsAuthenticated = probe.IsAuthenticated,
            User = probe.User,
            Scopes = probe.Scopes.ToList(),
            ErrorCode = probe.ErrorCode,
            Error = probe.Error,
            RemediationCommand = probe.RemediationCommand,
            RemediationUrl = probe.RemediationUrl,
            RemediationMessage = probe.RemediationMessage
        };
    }

    /// <summary>
    /// Same mapping as BuildStatusResponse, with Success fixed to false and no access token.
    /// </summary>
    private static GitHubAuthTokenResponse BuildTokenFailureResponse(GitHubCliStatusProbe probe)
    {
        return new GitHubAuthTokenResponse
        {
            Success = false,
            AuthSource = AuthSource,
            GhAvailable = probe.GhAvailable,
            IsAuthenticated = probe.IsAuthenticated,
            User = probe.User,
            Scopes = probe.Scopes.ToList(),
            ErrorCode = probe.ErrorCode,
            Error = probe.Error,
            RemediationCommand = probe.RemediationCommand,
            RemediationUrl = probe.RemediationUrl,
            RemediationMessage = probe.RemediationMessage
        };
    }

    /// <summary>
    /// Returns null for blank output or when nothing matches; otherwise it returns the login group
    /// of the first match.
    /// </summary>
    private static string? TryExtractLogin(string output)
    {
        if (string.IsNullOrWhiteSpace(output))
        {
            return null;
        }

        var match = AccountRegex.Match(output);
        if (match is null || !match.Success)
        {
            return null;
        }

        return match.Groups["login"].Value.Trim();
    }

    /// <summary>
    /// For "Token scopes: 'repo', 'read:org', 'REPO'", the split gives three quoted entries, the
    /// quotes are trimmed, and the case-insensitive Distinct keeps the first of each, producing
    /// ["repo", "read:org"]. No match gives an empty array.
    /// </summary>
    private static IReadOnlyList<string> ParseScopes(string output)
    {
        var match = TokenScopesRegex.Match(output);
        if (match is null || !match.Success)
        {
            return Array.Empty<string>();
        }

        return match.Groups["scopes"]
            .Value
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(scope => scope.Trim('\'', '"'))
            .Where(scope => !string.IsNullOrWhiteSpace(scope))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Runs case-insensitive substring checks against phrases in CLI output, and any hit classifies
    /// the failure as not logged in.
    /// </summary>
    private static bool LooksNotLoggedIn(string output)
    {
        return output.Contains("not logged", StringComparison.OrdinalIgnoreCase)
            || output.Contains("not logged into", StringComparison.OrdinalIgnoreCase)
            || output.Contains("Run `gh auth login`", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Blank output gets a fixed message. Otherwise line breaks become spaces and the text is
    /// capped, so 300 characters of output become the first 240 plus "...".
    /// </summary>
    private static string SummarizeCommandOutput(string output)
    {
        if (string.IsNullOrWhiteSpace(output))
        {
            return "GitHub CLI command failed without diagnostic output.";
        }

        var normalized = output.Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", " ", StringComparison.Ordinal)
            .Trim();

        return normalized.Length <= 240 ? normalized : normalized[..240] + "...";
    }

    /// <summary>
    /// A 10-character token "abcdefghij" is logged as "abcd...ghij". A token of 8 or fewer
    /// characters becomes that many asterisks, so short tokens show no characters at all.
    /// </summary>
    private static string MaskToken(string token)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            return "<empty>";
        }

        return token.Length > 8
            ? token[..4] + "..." + token[^4..]
            : new string('*', token.Length);
    }

    /// <summary>
    /// Internal result of a probe, read by both response builders and by GetSessionTokenAsync. The
    /// error and remediation fields are null on success.
    /// </summary>
    private sealed record GitHubCliStatusProbe(
        bool GhAvailable,
        bool IsAuthenticated,
        GitHubUserInfo? User,
        IReadOnlyList<string> Scopes,
        string? ErrorCode,
        string? Error,
        string? RemediationCommand,
        string? RemediationUrl,
        string? RemediationMessage);

    /// <summary>
    /// Holds the /user response. FetchGitHubUserAsync requires only login to be non-blank.
    /// </summary>
    private sealed class GitHubApiUserPayload
    {
        [System.Text.Json.Serialization.JsonPropertyName("login")]
        public string Login { get; set; } = string.Empty;

        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string? Name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("avatar_url")]
        public string? AvatarUrl { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("email")]
        public string? Email { get; set; }
    }
}
