using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
/// Keeps each favorite as one JSON file: &lt;root&gt;/&lt;catalogId&gt;/&lt;favoriteId&gt;.json in the
/// server default workspace, &lt;root&gt;/sessions/&lt;sessionId&gt;/&lt;catalogId&gt;/&lt;favoriteId&gt;.json in a
/// session's workspace. The root is the active save's "favorites" data folder.
/// </summary>
public sealed class FavoritesStore(IConfiguration configuration) : IFavoritesStore, ISingletonDependency
{
    private const string FileExtension = ".json";
    private const int MaxTokenLength = 128;

    public string RootDirectoryPath => SaveLayoutResolver.Resolve(configuration).ResolveDataPath("favorites");

    public int MaxPayloadBytes => 256 * 1024;

    public string ValidateToken(string? value, string parameterName)
    {
        var token = value?.Trim();
        if (string.IsNullOrEmpty(token) ||
            token.Length > MaxTokenLength ||
            token.Trim('.').Length == 0 ||
            token.Contains("..", StringComparison.Ordinal) ||
            !token.All(character => char.IsAsciiLetterOrDigit(character) || character is '-' or '_' or '.'))
        {
            throw new BusinessException(FavoritesErrors.FavoriteInvalid, $"{parameterName} must be 1-{MaxTokenLength} letters, digits, '-', '_' or '.'.");
        }

        return token;
    }

    public string ValidateFileName(string? value, string parameterName) => ValidateToken(value, parameterName) + FileExtension;

    public async Task<IReadOnlyList<FavoriteEnvelope>> ListAsync(string catalogId, string? sessionId = null, CancellationToken cancellationToken = default)
    {
        var directory = ResolveDirectory(catalogId, sessionId);
        if (!Directory.Exists(directory))
        {
            return [];
        }

        var envelopes = new List<FavoriteEnvelope>();
        foreach (var path in Directory.EnumerateFiles(directory, "*" + FileExtension).Order(StringComparer.Ordinal))
        {
            envelopes.Add(await ReadFileAsync(path, cancellationToken));
        }

        return envelopes;
    }

    public async Task<FavoriteEnvelope?> ReadAsync(string catalogId, string favoriteId, string? sessionId = null, CancellationToken cancellationToken = default)
    {
        var path = ResolvePath(catalogId, favoriteId, sessionId);
        return File.Exists(path) ? await ReadFileAsync(path, cancellationToken) : null;
    }

    public async Task WriteAsync(FavoriteEnvelope envelope, CancellationToken cancellationToken = default)
    {
        var bytes = Encoding.UTF8.GetByteCount(envelope.Payload.GetRawText());
        if (bytes > MaxPayloadBytes)
        {
            throw new FavoritesPayloadTooLargeException(bytes, MaxPayloadBytes);
        }

        var path = ResolvePath(envelope.CatalogId, envelope.FavoriteId, envelope.SessionId);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Written beside the target first, so a reader never sees a half-written file.
        var temporaryPath = path + ".tmp";
        await File.WriteAllTextAsync(temporaryPath, JsonSerializer.Serialize(envelope), cancellationToken);
        File.Move(temporaryPath, path, overwrite: true);
    }

    public Task<bool> DeleteAsync(string catalogId, string favoriteId, string? sessionId = null, CancellationToken cancellationToken = default)
    {
        var path = ResolvePath(catalogId, favoriteId, sessionId);
        if (!File.Exists(path))
        {
            return Task.FromResult(false);
        }

        File.Delete(path);
        return Task.FromResult(true);
    }

    private string ResolveDirectory(string catalogId, string? sessionId)
    {
        var catalog = ValidateToken(catalogId, nameof(catalogId));
        return sessionId is null
            ? Path.Combine(RootDirectoryPath, catalog)
            : Path.Combine(RootDirectoryPath, "sessions", ValidateToken(sessionId, nameof(sessionId)), catalog);
    }

    private string ResolvePath(string catalogId, string favoriteId, string? sessionId) =>
        Path.Combine(ResolveDirectory(catalogId, sessionId), ValidateFileName(favoriteId, nameof(favoriteId)));

    private static async Task<FavoriteEnvelope> ReadFileAsync(string path, CancellationToken cancellationToken)
    {
        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<FavoriteEnvelope>(stream, cancellationToken: cancellationToken)
            ?? throw new BusinessException(FavoritesErrors.FavoriteInvalid, $"The favorite file '{Path.GetFileName(path)}' is empty.");
    }
}
