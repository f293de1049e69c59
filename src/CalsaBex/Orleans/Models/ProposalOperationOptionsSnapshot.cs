using System.Collections.Generic;
using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.DomainServices;

namespace CalsaBex.Orleans.Models;

/// <summary>
/// Serializable snapshot of the operation options map for a proposal message.
/// OptionKey values are serialized as strings to maintain wire-format stability.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.ProposalOperationOptionsSnapshot")]
public record ProposalOperationOptionsSnapshot
{
    /// <summary>
    /// The operation type for which these options were resolved.
    /// e.g. "execute-proposal", "archive-proposal", "revoke-archive", etc.
    /// </summary>
    [Id(0)]
    public required string Operation { get; init; }

    /// <summary>
    /// All captured option values, keyed by OptionKey string value.
    /// </summary>
    [Id(2)]
    public Dictionary<string, string> Attributes { get; init; } = new();
}
