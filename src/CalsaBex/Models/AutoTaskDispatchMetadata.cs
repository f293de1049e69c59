/*
 * Stores an auto-task dispatch record as a nested JSON object inside a session's metadata string.
 * Upsert parses the metadata, updates or creates the nested object, and serializes the whole
 * document back, so unrelated top-level keys are kept. Read turns the same nested object into an
 * AutoTaskDispatchSnapshot, or returns null when there is no usable record. Both rely on
 * ParseMetadataObject, which treats empty, malformed or non-object metadata as an empty object
 * instead of throwing.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalsaBex.Models;

public static class AutoTaskDispatchMetadata
{
    /// <summary>
    /// The record sits under this top-level property, and the remaining keys name fields inside
    /// that nested object.
    /// </summary>
    private const string DispatchKey = "autoTaskDispatch";
    private const string StatusKey = "status";
    private const string UpdatedAtUtcKey = "updatedAtUtc";
    private const string ErrorKey = "error";
    private const string PromptIdKey = "promptId";
    private const string ProjectIdKey = "projectId";
    private const string ProjectNameKey = "projectName";
    private const string ProjectPathKey = "projectPath";
    private const string RepositoryPathKey = "repositoryPath";
    private const string WorkingDirectoryKey = "workingDirectory";

    public static string Upsert(
        string? sessionMetadata,
        string status,
        string? promptId = null,
        string? projectId = null,
        string? projectName = null,
        string? projectPath = null,
        string? repositoryPath = null,
        string? workingDirectory = null,
        string? error = null,
        DateTime? updatedAtUtc = null)
    {
        // Metadata that is not a JSON object is dropped here, so whatever it held is lost when the
        // result is written back.
        var jsonObject = ParseMetadataObject(sessionMetadata);
        // An existing record is updated in place, while a missing record, or one stored as a
        // non-object value, starts fresh.
        var dispatchObject = jsonObject[DispatchKey] as JsonObject ?? new JsonObject();

        // Status is stored as given, without trimming. The timestamp uses the round-trip "O"
        // format and defaults to the current UTC time.
        dispatchObject[StatusKey] = status;
        dispatchObject[UpdatedAtUtcKey] = (updatedAtUtc ?? DateTime.UtcNow).ToString("O");
        // Each optional field is rewritten on every call, and a null or blank argument deletes its
        // key. Upsert(meta, "queued") on a record holding an error and a promptId leaves only
        // status, updatedAtUtc and any keys this class does not manage.
        UpsertOptional(dispatchObject, PromptIdKey, promptId);
        UpsertOptional(dispatchObject, ProjectIdKey, projectId);
        UpsertOptional(dispatchObject, ProjectNameKey, projectName);
        UpsertOptional(dispatchObject, ProjectPathKey, projectPath);
        UpsertOptional(dispatchObject, RepositoryPathKey, repositoryPath);
        UpsertOptional(dispatchObject, WorkingDirectoryKey, workingDirectory);
        UpsertOptional(dispatchObject, ErrorKey, error);

        jsonObject[DispatchKey] = dispatchObject;
        return jsonObject.ToJsonString();
    }

    public static AutoTaskDispatchSnapshot? Read(string? sessionMetadata)
    {
        var jsonObject = ParseMetadataObject(sessionMetadata);
        if (jsonObject[DispatchKey] is not JsonObject dispatchObject)
            return null;

        var status = ReadString(dispatchObject, StatusKey);
        // A record without a non-blank status is treated as absent, even when other fields are
        // present.
        if (string.IsNullOrWhiteSpace(status))
            return null;

        return new AutoTaskDispatchSnapshot
        {
            Status = status,
            UpdatedAtUtc = TryReadDateTime(dispatchObject, UpdatedAtUtcKey),
            Error = ReadString(dispatchObject, ErrorKey),
            PromptId = ReadString(dispatchObject, PromptIdKey),
            ProjectId = ReadString(dispatchObject, ProjectIdKey),
            ProjectName = ReadString(dispatchObject, ProjectNameKey),
            ProjectPath = ReadString(dispatchObject, ProjectPathKey),
            RepositoryPath = ReadString(dispatchObject, RepositoryPathKey),
            WorkingDirectory = ReadString(dispatchObject, WorkingDirectoryKey),
        };
    }

    private static JsonObject ParseMetadataObject(string? metadata)
    {
        if (string.IsNullOrWhiteSpace(metadata))
            return new JsonObject();

        try
        {
            return JsonNode.Parse(metadata) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }

    private static void UpsertOptional(JsonObject jsonObject, string key, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            jsonObject.Remove(key);
            return;
        }

        // Stored values are trimmed, so "  abc " is saved as "abc".
        jsonObject[key] = value.Trim();
    }

    private static string? ReadString(JsonObject jsonObject, string key)
    {
        if (jsonObject[key] is not JsonValue jsonValue)
            return null;

        return jsonValue.GetValue<string?>()?.Trim();
    }

    private static DateTime? TryReadDateTime(JsonObject jsonObject, string key)
    {
        var rawValue = ReadString(jsonObject, key);
        // RoundtripKind keeps the kind encoded in the text, so a value written by Upsert from
        // UtcNow, ending in Z, comes back as UTC. A missing or unparsable value gives null.
        return DateTime.TryParse(rawValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsedValue) ? parsedValue : null;
    }
}
