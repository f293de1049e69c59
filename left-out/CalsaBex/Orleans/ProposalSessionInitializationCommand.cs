namespace CalsaBex.Orleans;

using global::Orleans;
using CalsaBex.Application.Contracts;
using CalsaBex.Models;

/// <summary>
/// 草案会话初始化命令，用于初始化或验证会话Id
/// </summary>
[GenerateSerializer]
public record ProposalSessionInitializationCommand(
    [property: Id(0)] SessionId SessionId,
    [property: Id(1)] string? Title,
    [property: Id(2)] string? ChiefComplaint,
    [property: Id(3)] string? ProjectPath,
    [property: Id(5)] bool IsDefaultTitle,
    [property: Id(6)] string? OriginalChiefComplaint,
    [property: Id(7)] string? CorrelationId,
    [property: Id(8)] string? SessionMetadataSnapshot,
    [property: Id(9)] string? ProposalContentLanguage,
    [property: Id(10)] int Attempt = 1,
    [property: Id(11)] bool IsFinalAttempt = true)
{
}
