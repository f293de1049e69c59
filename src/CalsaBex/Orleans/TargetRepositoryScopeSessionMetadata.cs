/*
 * Reads and rewrites parts of a session's JSON metadata string. Read swallows JSON errors and
 * returns null for anything unusable, while ReplaceRepositories and MarkFallback parse through
 * ParseObject, set one top-level key and serialize the whole object back with other keys kept.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

internal static class TargetRepositoryScopeSessionMetadata
{
    public static TargetRepositoryScopeDto? Read(string? sessionMetadata)
    {
        if (string.IsNullOrWhiteSpace(sessionMetadata))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(sessionMetadata);
            if (document.RootElement.ValueKind != JsonValueKind.Object ||
                !document.RootElement.TryGetProperty("targetRepositoryScope", out var scopeElement) ||
                scopeElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            // A missing or non-string mode or accessType becomes an empty string below, leaving
            // Validate to decide whether that is acceptable.
            var mode = scopeElement.TryGetProperty("mode", out var modeElement) && modeElement.ValueKind == JsonValueKind.String
                ? modeElement.GetString()
                : null;
            var accessType = scopeElement.TryGetProperty("accessType", out var accessTypeElement) && accessTypeElement.ValueKind == JsonValueKind.String
                ? accessTypeElement.GetString()
                : null;
            var scope = new TargetRepositoryScopeDto
            {
                Mode = mode ?? string.Empty,
                AccessType = accessType ?? string.Empty
            };

            // A null result from Validate means the scope passed; any other result rejects it, so
            // callers get null just as for absent metadata.
            return TargetRepositoryScopeDto.Validate(scope, "targetRepositoryScope") is null ? scope : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string ReplaceRepositories(string? sessionMetadata, IReadOnlyList<TargetRepositoryDto> repositories)
    {
        var root = ParseObject(sessionMetadata);
        // The key is replaced wholesale, not merged; the anonymous type fixes the lowercase JSON
        // names, and an empty list writes [].
        root["targetRepositories"] = JsonSerializer.SerializeToNode(repositories.Select(repository => new
        {
            path = repository.Path,
            name = repository.Name,
            displayName = repository.DisplayName,
            accessType = repository.AccessType
        }).ToList());

        return root.ToJsonString();
    }

    public static string MarkFallback(string? sessionMetadata)
    {
        var root = ParseObject(sessionMetadata);
        root["targetRepositoryScopeFallback"] = true;
        return root.ToJsonString();
    }

    private static JsonObject ParseObject(string? sessionMetadata)
    {
        if (string.IsNullOrWhiteSpace(sessionMetadata))
        {
            return [];
        }

        // Blank input, a JSON null or a non-object root such as an array gives a new empty object,
        // dropping that content; malformed JSON is not caught here and throws JsonException.
        return JsonNode.Parse(sessionMetadata) as JsonObject ?? [];
    }

}
