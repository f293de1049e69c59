using System.Text.Json;

namespace CalsaBex.Application;

/// <summary>
/// Shared constants of the application layer.
/// </summary>
public static class PCodeConsts
{
    /// <summary>
    /// The options hero configuration JSON is written and read with (web defaults, camelCase, as
    /// the hero provider resolver reads it).
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
}
