using System.Threading.Tasks;
using CalsaBex.Models;

namespace CalsaBex.Orleans.PostStateActions.Registrations;

internal sealed class ArchivePostStateAction : IPostStateAction
{
    public const string ActionKey = "archive";

    public string Key => ActionKey;

    public string LabelKey => "settings.postStateActions.actions.archive";

    public bool Terminal => true;

    /// <summary>
    /// Only sessions that ended Completed or ExecutionCompleted are archived; any other status
    /// skips the action.
    /// </summary>
    public bool CanRun(PostStateActionContext context)
    {
        return context.Event.Status is SessionStatus.Completed or SessionStatus.ExecutionCompleted;
    }

    public Task<PostStateActionResult> ExecuteAsync(PostStateActionContext context)
    {
        return context.Host.ArchiveAsync();
    }
}
