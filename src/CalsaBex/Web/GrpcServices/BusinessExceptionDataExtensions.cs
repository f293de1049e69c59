/*
 * Adds a chaining helper that stores a value, which may be null, under a name in a
 * BusinessException's Data dictionary and returns the same exception.
 */
using Grpc.Core;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices;

/// <summary>
/// BusinessException mapping parameter
/// </summary>
public static class BusinessExceptionDataExtensions
{
    public static BusinessException WithNullableData(this BusinessException exception, string name, object? value)
    {
        // Uses the indexer, so an existing entry with the same name is replaced rather than
        // causing an error.
        exception.Data[name] = value;
        return exception;
    }
}
