namespace CalsaBex.Application;

/// <summary>
/// Opens once hero progression has initialized; the OpenCode model catalog refresh waits for it,
/// because the refresh writes entries that belong to the initialized heroes.
/// </summary>
public sealed class OpenCodeModelCatalogStartupSignal
{
    private readonly TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public bool IsReady => _ready.Task.IsCompleted;

    public void MarkReady() => _ready.TrySetResult();

    public Task WaitAsync(CancellationToken cancellationToken) => _ready.Task.WaitAsync(cancellationToken);
}

/// <summary>
/// Opens once the OpenCode runtime startup has finished, warmed up or skipped, so work that needs
/// the runtime does not race its start.
/// </summary>
public sealed class OpenCodeRuntimeStartupSignal
{
    private readonly TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public bool IsReady => _ready.Task.IsCompleted;

    public void MarkReady() => _ready.TrySetResult();

    public Task WaitAsync(CancellationToken cancellationToken) => _ready.Task.WaitAsync(cancellationToken);
}
