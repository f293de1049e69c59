/*
 * Turns raw gRPC string parameters into typed values, throwing a warning-level BusinessException
 * with the invalid-request code for text that cannot be parsed.
 */
using Microsoft.Extensions.Logging;

namespace CalsaBex.Web.GrpcServices;

public static class GrpcParams
{
    private const string GrpcInvalidRequest = "PCode.Grpc.InvalidRequest";

    public static TEnum? Enum<TEnum>(string value) where TEnum : struct, System.Enum
    {
        // Blank or whitespace text means "not given" and yields null rather than an error.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Matching ignores case, and numeric text is accepted as well, as Enum.TryParse allows.
        if (!System.Enum.TryParse<TEnum>(value, true, out var parsed))
        {
            throw new Volo.Abp.BusinessException(
                GrpcInvalidRequest,
                $"'{value}' is not a valid {typeof(TEnum).Name}.",
                logLevel: LogLevel.Warning);
        }

        return parsed;
    }

    public static List<Guid>? Guids(IEnumerable<string> values)
    {
        // The first unparsable value throws while ToList runs, so no partial list is returned.
        var ids = values.Select(value => Guid.TryParse(value, out var id)
            ? id
            : throw new Volo.Abp.BusinessException(
                GrpcInvalidRequest,
                $"'{value}' is not a valid id.",
                logLevel: LogLevel.Warning)).ToList();
        // An empty input yields null, so "no ids" is treated the same as an absent filter.
        return ids.Count == 0 ? null : ids;
    }
}
