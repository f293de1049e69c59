/*
 * Per-repository operation outcomes: cloned, already present, skipped, or failed; alreadyPresent
 * is written in camelCase.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

public static class MonoSpecsRepositoryOperationStatuses
{
    public const string Cloned = "cloned";
    public const string AlreadyPresent = "alreadyPresent";
    public const string Skipped = "skipped";
    public const string Failed = "failed";
}
