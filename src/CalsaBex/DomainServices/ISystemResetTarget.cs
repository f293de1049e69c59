/*
 * Each reset target has a name, a Grain or Database kind, and a cancellable ResetAsync that
 * returns an outcome.
 */
namespace CalsaBex.DomainServices;

public interface ISystemResetTarget
{
    string Name { get; }

    SystemResetTargetKind Kind { get; }

    Task<SystemResetTargetOutcome> ResetAsync(CancellationToken cancellationToken);
}

public enum SystemResetTargetKind
{
    Grain,
    Database
}
