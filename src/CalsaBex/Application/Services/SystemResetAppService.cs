using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.DomainServices;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Runs every registered reset target once, grain state before database data, after the caller
/// typed the confirmation word. Only one reset runs at a time in the process.
/// </summary>
[AutoConstructor]
public partial class SystemResetAppService : ApplicationService, ISystemResetAppService
{
    private const string ConfirmationText = "RESET";

    /// <summary>
    /// Static, because the service itself is transient: the gate must span every instance.
    /// </summary>
    private static readonly SemaphoreSlim ResetGate = new(1, 1);

    private readonly IEnumerable<ISystemResetTarget> _targets;
    private readonly ILogger<SystemResetAppService> _logger;

    public async Task<SystemResetResultDto> ResetAsync(
        SystemResetRequestDto request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!string.Equals(request.Confirmation, ConfirmationText, StringComparison.Ordinal))
        {
            throw new ArgumentException("Confirmation must be RESET.", nameof(request));
        }

        if (!await ResetGate.WaitAsync(0, cancellationToken))
        {
            throw new SystemResetInProgressException();
        }

        try
        {
            _logger.LogWarning("System reset started");
            var results = new List<SystemResetTargetResultDto>();
            foreach (var target in _targets.OrderBy(target => target.Kind))
            {
                results.Add(await ResetTargetAsync(target, cancellationToken));
            }

            var result = new SystemResetResultDto
            {
                Success = results.All(item => item.Status != nameof(SystemResetTargetStatus.Failed)),
                // Anything actually cleared leaves caches and running grains holding old data.
                RestartRecommended = results.Any(item => item.Status == nameof(SystemResetTargetStatus.Succeeded)),
                Targets = results
            };
            _logger.LogWarning(
                "System reset finished: Success={Success}, Targets={TargetCount}",
                result.Success,
                results.Count);
            return result;
        }
        finally
        {
            ResetGate.Release();
        }
    }

    /// <summary>
    /// A target that throws is reported as failed and the reset goes on; cancellation still ends
    /// the whole reset.
    /// </summary>
    private async Task<SystemResetTargetResultDto> ResetTargetAsync(
        ISystemResetTarget target,
        CancellationToken cancellationToken)
    {
        SystemResetTargetOutcome outcome;
        try
        {
            outcome = await target.ResetAsync(cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "System reset target {Target} failed", target.Name);
            outcome = new SystemResetTargetOutcome(SystemResetTargetStatus.Failed, 0, ex.Message);
        }

        return new SystemResetTargetResultDto
        {
            Name = target.Name,
            Kind = target.Kind.ToString(),
            Status = outcome.Status.ToString(),
            Count = outcome.Count,
            Message = outcome.Message ?? string.Empty
        };
    }
}
