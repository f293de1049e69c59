/*
 * Three-way capability answer, with unknown kept apart from a definite unsupported.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class MagpieCapabilityValues
{
    public const string Supported = "supported";
    public const string Unsupported = "unsupported";
    public const string Unknown = "unknown";
}
