namespace TallaTia.Libs.Core.Process;

/// <summary>Supplies the resource limits applied to each agent CLI process at launch.</summary>
public interface ICliResourceLimitProvider
{
    /// <summary>The current limits, or <c>null</c> when none apply.</summary>
    CliResourceLimits? GetCurrent();

    /// <summary>Reloads the limits from their source and returns them.</summary>
    Task<CliResourceLimits?> RefreshAsync(CancellationToken cancellationToken);
}
