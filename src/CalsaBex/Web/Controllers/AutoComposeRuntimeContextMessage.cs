namespace CalsaBex.Web.Controllers;

/// <summary>
/// The runtime context an auto-compose commit request carries in its message: the git profile to
/// commit as, and the co-author, Signed-off-by and pull-rebase choices. Version lets readers of
/// this context message tell its shape apart.
/// </summary>
public sealed class AutoComposeRuntimeContextMessage
{
    public int Version { get; set; }
    public AutoComposeGitProfileContext? GitProfile { get; set; }
    public AutoComposeCoAuthoredByContext? CoAuthoredBy { get; set; }
    public AutoComposeToggleContext? SignedOffBy { get; set; }
    public AutoComposeToggleContext? PullRebaseBeforePush { get; set; }
}

public sealed class AutoComposeGitProfileContext
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
}

/// <summary>
/// Name and email stay null when not given, so "not given" is kept apart from a value.
/// </summary>
public sealed class AutoComposeCoAuthoredByContext
{
    public string Mode { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? Email { get; set; }
}

public sealed class AutoComposeToggleContext
{
    public bool Enabled { get; set; }
}
