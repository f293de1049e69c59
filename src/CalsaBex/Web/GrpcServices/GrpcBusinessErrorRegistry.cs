/*
 * Maps business error codes to gRPC status codes by searching the registered error tables in the
 * order they were supplied.
 */
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices;

public sealed class GrpcBusinessErrorRegistry
{
    private readonly IReadOnlyList<IGrpcBusinessErrorTable> _tables;

    public GrpcBusinessErrorRegistry(IEnumerable<IGrpcBusinessErrorTable> tables)
    {
        // Copies the tables into an array once, so the lookup order is fixed at construction.
        _tables = tables.ToArray();
    }

    public IReadOnlyList<IGrpcBusinessErrorTable> Tables => _tables;

    /// <summary>
    /// The first table that contains the code wins. A null, empty or unknown code falls back to
    /// InvalidArgument.
    /// </summary>
    public StatusCode Resolve(string? code)
    {
        if (!string.IsNullOrEmpty(code))
        {
            foreach (var table in _tables)
            {
                if (table.Codes.TryGetValue(code, out var statusCode))
                {
                    return statusCode;
                }
            }
        }

        return StatusCode.InvalidArgument;
    }
}
