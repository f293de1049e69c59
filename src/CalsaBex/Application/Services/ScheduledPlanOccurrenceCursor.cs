using System.Buffers.Text;

namespace CalsaBex.Application.Services;

/// <summary>
/// Turns an occurrence paging position into the opaque cursor handed to clients (URL-safe
/// base64 of its JSON form) and back.
/// </summary>
public static class ScheduledPlanOccurrenceCursor
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static string Encode(ScheduledPlanOccurrenceCursorPosition position)
    {
        ArgumentNullException.ThrowIfNull(position);
        return Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(position, JsonOptions));
    }

    /// <summary>
    /// Returns false for any text that is not a cursor this class wrote: bad base64, bad JSON or
    /// missing parts.
    /// </summary>
    public static bool TryDecode(string cursor, [NotNullWhen(true)] out ScheduledPlanOccurrenceCursorPosition? position)
    {
        position = null;
        if (string.IsNullOrEmpty(cursor))
        {
            return false;
        }

        try
        {
            var decoded = JsonSerializer.Deserialize<ScheduledPlanOccurrenceCursorPosition>(Base64Url.DecodeFromChars(cursor), JsonOptions);
            if (decoded?.Query?.DisplayTimeZone is null || decoded.PlanId is null || decoded.Fingerprint is null)
            {
                return false;
            }

            position = decoded;
            return true;
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            return false;
        }
    }
}
