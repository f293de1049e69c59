using MessagePack;

namespace CalsaBex.Models;

/// <summary>
/// Wakes the originating session to check the final state of an automatic compose-and-commit;
/// it carries no message body, only the base id, time and target (the session group).
/// </summary>
[MessagePackObject]
public sealed class AutoComposeCommitCompletedDto : SignalRDtoBase
{
    public AutoComposeCommitCompletedDto()
    {
        Type = SignalRDtoType.AutoComposeCommitCompleted;
    }
}
