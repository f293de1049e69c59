/*
 * Turns a failed HTTP status and a response body object into an ABP BusinessException. CodeFor
 * folds the status into a fixed set of codes, Create serializes the body once to JSON, and
 * MessageOf reads its message from that JSON before falling back to a reason phrase for the
 * status.
 */
using Volo.Abp;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Services;

// Builds a BusinessException from a failed status and its response body. The code is
// "PCode.Grpc.Http{status}" (unknown statuses fall back to 400 or 500), the body's
// well-known error/message/detail/title property is promoted to the exception's
// Message, and the body's top-level properties are copied into its Data. The
// exception is logged at Warning level.
public static class ApiFailure
{
    /// <summary>
    /// Web defaults give camelCase property names, so the "error" and "message" lookups below match
    /// C# properties named Error or Message. Null properties are dropped and never reach Data.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
    };

    private static readonly HashSet<int> KnownStatuses =
    [
        400, 401, 403, 404, 408, 409, 410, 413, 422, 429, 500, 501, 502, 503, 504,
    ];

    private static readonly Dictionary<int, string> ReasonPhrases = new()
    {
        [400] = "Bad Request", [401] = "Unauthorized", [403] = "Forbidden", [404] = "Not Found",
        [408] = "Request Timeout", [409] = "Conflict", [410] = "Gone", [413] = "Payload Too Large",
        [422] = "Unprocessable Entity", [429] = "Too Many Requests", [500] = "Internal Server Error",
        [501] = "Not Implemented", [502] = "Bad Gateway", [503] = "Service Unavailable", [504] = "Gateway Timeout",
    };

    public static string CodeFor(int status)
    {
        // Example: 418 is not listed and is below 500, so it maps to 400. 599 maps to 500 and 503
        // stays as it is. Informational, success and redirect statuses also map to 400.
        int normalized = KnownStatuses.Contains(status)
            ? status
            : status >= 500 ? 500 : 400;
        return $"PCode.Grpc.Http{normalized}";
    }

    public static BusinessException Create(int status, object body)
    {
        ArgumentNullException.ThrowIfNull(body);

        // Serializing with the runtime type instead of object includes every property of the
        // body's actual class.
        JsonElement parsed = JsonSerializer.SerializeToElement(body, body.GetType(), JsonOptions);

        BusinessException exception = new(
            CodeFor(status),
            MessageOf(status, parsed),
            logLevel: LogLevel.Warning);

        // A body that serializes to an array or a scalar adds nothing to Data. Only an object's
        // top-level properties are copied.
        if (parsed.ValueKind == JsonValueKind.Object)
        {
            foreach (JsonProperty property in parsed.EnumerateObject())
            {
                // Clone gives each Data value its own copy, independent of parsed.
                exception.WithData(property.Name, property.Value.Clone());
            }
        }

        return exception;
    }

    private static string MessageOf(int status, JsonElement element)
    {
        if (element.ValueKind == JsonValueKind.Object)
        {
            // Keys are tried in this order, so a body with both "error" and "message" reports
            // "error". A key whose value is blank or of another kind falls through to the next
            // key.
            foreach (string key in new[] { "error", "message", "detail", "title" })
            {
                if (element.TryGetProperty(key, out JsonElement value))
                {
                    if (value.ValueKind == JsonValueKind.String &&
                        !string.IsNullOrWhiteSpace(value.GetString()))
                    {
                        return value.GetString()!;
                    }

                    // A nested object may carry the message in its own "message" property.
                    if (value.ValueKind == JsonValueKind.Object &&
                        value.TryGetProperty("message", out JsonElement nested) &&
                        nested.ValueKind == JsonValueKind.String)
                    {
                        return nested.GetString()!;
                    }
                }
            }
        }

        // Example: status 404 with no usable key gives "Not Found". 418 has no phrase, so it gives
        // the generic sentence containing 418.
        return ReasonPhrases.TryGetValue(status, out string? phrase)
            ? phrase
            : $"The request failed with status {status}.";
    }
}
