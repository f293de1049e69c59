/*
 * Pairs a payload of any type with cache headers, each header name holding several values.
 */
namespace CalsaBex.Application.Contracts;

public sealed record DocsPresetProxyResult<T>(
    T Payload,
    IReadOnlyDictionary<string, string[]> CacheHeaders);
