namespace CalsaBex.DomainServices;

/// <summary>
/// Checkbox progress of an OpenSpec tasks file: checked items over all checkbox items.
/// </summary>
public sealed class OpenSpecTaskProgress
{
    public int Completed { get; init; }

    public int Total { get; init; }
}
