/*
 * Serializable holder for the list of recently changed repository entries, which starts empty for
 * new state.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.RecentChangedRepoState")]
public sealed class RecentChangedRepoState
{
    [Id(0)]
    public List<RecentChangedRepoEntry> Entries { get; set; } = new();
}
