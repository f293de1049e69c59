/*
 * Makes sure a self-host environment file exists in the data directory that the vault service
 * provides, and that it carries the current directory path and port. If the file already exists
 * its text is read; otherwise the text comes from the injected loader, which by default downloads
 * a template from the configured URL. Three keys are upserted one after another, and the file is
 * written only when the text actually changed, so repeated calls with the same port leave it
 * untouched.
 */
using System.Net.Http;
using System.Globalization;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Application.Services;

public sealed class OmniRouteManagedWorkspaceService
{
    private readonly ILogger<OmniRouteManagedWorkspaceService> _logger;
    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly OmniRouteOptions _options;
    /// <summary>
    /// Supplies the starting text when no environment file exists yet; passing null to the
    /// constructor selects LoadTemplateDefaultAsync.
    /// </summary>
    private readonly Func<CancellationToken, Task<string>> _loadTemplateAsync;

    internal OmniRouteManagedWorkspaceService(
        ILogger<OmniRouteManagedWorkspaceService> logger,
        ISystemManagedVaultService systemManagedVaultService,
        IHttpClientFactory httpClientFactory,
        OmniRouteOptions options,
        Func<CancellationToken, Task<string>> loadTemplateAsync)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _systemManagedVaultService = systemManagedVaultService ?? throw new ArgumentNullException(nameof(systemManagedVaultService));
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _loadTemplateAsync = loadTemplateAsync ?? LoadTemplateDefaultAsync;
    }

    public async Task<OmniRouteManagedWorkspaceInfo> EnsureWorkspaceAsync(
        int managedPort,
        CancellationToken cancellationToken = default)
    {
        var directory = await _systemManagedVaultService.EnsureOmniRouteDataDirectoryAsync(cancellationToken);
        string effectiveContents;
        if (File.Exists(directory.EnvironmentFilePath))
        {
            effectiveContents = await File.ReadAllTextAsync(directory.EnvironmentFilePath, cancellationToken);
        }
        else
        {
            effectiveContents = await _loadTemplateAsync(cancellationToken);
        }

        // Invariant culture keeps the port as plain digits, so 8080 becomes "8080" under any
        // current culture.
        var managedPortText = managedPort.ToString(CultureInfo.InvariantCulture);
        var reconciledContents = UpsertManagedEnvValue(effectiveContents, "DATA_DIR", directory.DirectoryPath);
        reconciledContents = UpsertManagedEnvValue(reconciledContents, "PORT", managedPortText);
        reconciledContents = UpsertManagedEnvValue(reconciledContents, "OMNIROUTE_PORT", managedPortText);
        // Because the upsert turns every CRLF into LF, a file saved with CRLF line endings never
        // compares equal here and is rewritten once with LF endings.
        if (!string.Equals(effectiveContents, reconciledContents, StringComparison.Ordinal))
        {
            await File.WriteAllTextAsync(directory.EnvironmentFilePath, reconciledContents, cancellationToken);
            _logger.LogInformation(
                "Reconciled OmniRoute self-host environment file at '{EnvironmentFilePath}'.",
                directory.EnvironmentFilePath);
        }

        return new OmniRouteManagedWorkspaceInfo(
            directory.Vault,
            directory.DirectoryPath,
            directory.EnvironmentFilePath);
    }

    /// <summary>
    /// Throws InvalidOperationException when the URL is blank, and HttpRequestException on a
    /// non-success status; both propagate out of EnsureWorkspaceAsync.
    /// </summary>
    private async Task<string> LoadTemplateDefaultAsync(CancellationToken cancellationToken)
    {
        var templateUrl = _options.EnvTemplateUrl?.Trim();
        if (string.IsNullOrWhiteSpace(templateUrl))
        {
            throw new InvalidOperationException("OmniRoute self-host .env template URL is not configured.");
        }

        using var client = _httpClientFactory.CreateClient(nameof(OmniRouteManagedWorkspaceService));
        using var response = await client.GetAsync(templateUrl, cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync(cancellationToken);
    }

    /// <summary>
    /// Each line is matched after its leading whitespace is trimmed, case-insensitively, against
    /// KEY=, #KEY= or # KEY=; including the '=' keeps PORT from matching OMNIROUTE_PORT. The first
    /// match becomes an uncommented KEY=value and later matches are deleted, so "PORT=1\n# PORT=2"
    /// with value 3 yields "PORT=3".
    /// </summary>
    private static string UpsertManagedEnvValue(string contents, string key, string value)
    {
        var lines = contents
            .Replace("\r\n", "\n", StringComparison.Ordinal)
            .Split('\n')
            .ToList();

        var assignment = $"{key}={value}";
        var replaced = false;
        for (var index = 0; index < lines.Count; index++)
        {
            var trimmed = lines[index].TrimStart();
            if (trimmed.StartsWith($"{key}=", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith($"#{key}=", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith($"# {key}=", StringComparison.OrdinalIgnoreCase))
            {
                if (!replaced)
                {
                    lines[index] = assignment;
                    replaced = true;
                }
                else
                {
                    lines.RemoveAt(index);
                    // Stepping back re-examines the line that shifted into this slot after the
                    // removal.
                    index--;
                }
            }
        }

        if (!replaced)
        {
            // A blank separator line is added only when the last line has text: "A=1" becomes
            // "A=1\n\nPORT=3", while "A=1\n" already ends in an empty element and becomes
            // "A=1\nPORT=3".
            if (lines.Count > 0 && lines[^1].Length > 0)
            {
                lines.Add(string.Empty);
            }

            lines.Add(assignment);
        }

        return string.Join('\n', lines);
    }
}
