using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
/// Runs a scheduled plan by creating one session under the ordinary rules.
///
/// Each trigger produces a fresh session. The stored payload is deserialized back into the
/// existing create-session request, so the executor owns no DTO of its own and stays coupled
/// to the one path that already exists. A CalreroTask plan draws a fresh hero from its Agent
/// Pool on every trigger — never a hero stored in the payload.
///
/// A plan with a preflight sends its seed message only once that preflight passes;
/// otherwise the session is archived without its first message.
/// </summary>
public sealed class ScheduledPlanExecutor : IScheduledPlanExecutor, ITransientDependency
{
    /// <summary>
    /// Deserializes stored plan payloads with the JSON web defaults, the same way a
    /// create-session request is read from the wire.
    /// </summary>
    private static readonly JsonSerializerOptions s_payloadOptions = new(JsonSerializerDefaults.Web);

    private readonly IProposalSessionCreationService _proposalSessionCreationService;
    private readonly ICalreroTaskSessionCreationService _calreroTaskSessionCreationService;
    private readonly IAgentPoolSelector _agentPoolSelector;
    private readonly IPlanPreflightRunner _planPreflightRunner;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<ScheduledPlanExecutor> _logger;

    /// <summary>
    /// Initializes the executor with the two session-creation paths it fans out to, the agent
    /// pool selector, the preflight runner that gates a plan's first message, and the clock
    /// used to stamp every session the run creates.
    /// </summary>
    public ScheduledPlanExecutor(
        IProposalSessionCreationService proposalSessionCreationService,
        ICalreroTaskSessionCreationService calreroTaskSessionCreationService,
        IAgentPoolSelector agentPoolSelector,
        IPlanPreflightRunner planPreflightRunner,
        TimeProvider timeProvider,
        ILogger<ScheduledPlanExecutor> logger)
    {
        _proposalSessionCreationService = proposalSessionCreationService;
        _calreroTaskSessionCreationService = calreroTaskSessionCreationService;
        _agentPoolSelector = agentPoolSelector;
        _planPreflightRunner = planPreflightRunner;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<SessionResponseDto> RunAsync(ScheduledPlan plan, string trigger, CancellationToken cancellationToken = default, string? confirmationSkippedReason = null)
    {
        ArgumentNullException.ThrowIfNull(plan);

        // Only the two triggers the origin record knows are accepted; an unknown trigger is a
        // caller error and is thrown as an argument error, not wrapped as a run failure.
        if (trigger is not ("scheduled" or "manual"))
        {
            throw new ArgumentException($"Unsupported trigger '{trigger}'.", nameof(trigger));
        }

        // The origin is stamped once, before dispatch, so every session this run creates carries
        // the same time, name and trigger, along with any reason the confirmation was skipped.
        var origin = new SessionOrigin(
            plan.Id,
            plan.Name,
            trigger,
            _timeProvider.GetUtcNow(),
            confirmationSkippedReason);

        try
        {
            // A plan type outside the two known ones fails here as a run exception and passes
            // through the filter below unlogged.
            return plan.Type switch
            {
                "proposal" => await RunProposalAsync(plan, origin, cancellationToken),
                "hagitask" => await RunCalreroTaskAsync(plan, origin, cancellationToken),
                _ => throw new ScheduledPlanRunException($"Unsupported plan type '{plan.Type}'."),
            };
        }
        catch (Exception exception) when (exception is not ScheduledPlanRunException)
        {
            _logger.LogWarning(exception, "Scheduled plan {PlanId} ({Trigger}) could not create a session.", plan.Id, trigger);
            // Every other failure is logged with its stack and rethrown as a run exception
            // carrying only the message, so callers handle one exception type whatever path
            // failed.
            throw new ScheduledPlanRunException(exception.Message);
        }
    }

    /// <summary>
    /// Creates a proposal session from the plan's stored create-session request.
    /// </summary>
    private async Task<SessionResponseDto> RunProposalAsync(ScheduledPlan plan, SessionOrigin origin, CancellationToken cancellationToken)
    {
        var request = DeserializePayload<CreateSessionRequest>(plan);
        return await _proposalSessionCreationService.CreateAsync(
            request,
            origin: origin,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// A CalreroTask plan needs an agent pool, because the hero is drawn fresh on every trigger; any
    /// hero id in the stored payload is overwritten below.
    /// </summary>
    private async Task<SessionResponseDto> RunCalreroTaskAsync(ScheduledPlan plan, SessionOrigin origin, CancellationToken cancellationToken)
    {
        if (plan.AgentPool is null)
        {
            throw new ScheduledPlanRunException("The CalreroTask plan has no agent pool.");
        }

        var request = DeserializePayload<CreateCalreroTaskSessionRequest>(plan);
        // The selection is made before creation, so two triggers of the same plan may land on
        // different heroes.
        request.HeroId = _agentPoolSelector.SelectHeroId(plan.AgentPool);

        var creationResult = await _calreroTaskSessionCreationService.CreateAsync(
            request,
            origin: origin,
            cancellationToken: cancellationToken,
            preDispatchGate: plan.Preflight is { } preflight
                ? CreatePreflightGate(plan, origin, preflight, cancellationToken)
                : null);
        if (creationResult.Succeeded)
        {
            return creationResult.Session!;
        }

        // The failure payload's "error" entry, when present, becomes the message; the whole
        // payload still rides on the exception for the caller.
        var error = creationResult.FailurePayload is not null &&
                    creationResult.FailurePayload.TryGetValue("error", out var value)
            ? value?.ToString()
            : null;
        throw new ScheduledPlanRunException(
            error ?? "CalreroTask session creation failed.",
            creationResult.FailurePayload);
    }

    /// <summary>
    /// Builds the pre-dispatch gate that runs a plan's preflight against the session once it
    /// and its working directory exist.
    /// </summary>
    private CalreroTaskPreDispatchGate CreatePreflightGate(ScheduledPlan plan, SessionOrigin origin, PlanPreflight preflight, CancellationToken cancellationToken)
    {
        // The gate runs only once the session and its working directory exist, so the preflight
        // sees the real directory, project and trigger of this session.
        return async context =>
        {
            PlanPreflightResult result;
            try
            {
                result = await _planPreflightRunner.RunAsync(
                    preflight,
                    new PlanPreflightContext(
                        context.SessionId,
                        context.WorkingDirectory,
                        context.ProjectId,
                        context.ProjectPath,
                        plan.Id,
                        plan.Name,
                        origin.Trigger),
                    cancellationToken);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // A runner that throws counts as a failed preflight with reason "runner-error" and
                // empty output, so the session is archived rather than the run failing.
                // Cancellation is not caught and still propagates.
                _logger.LogWarning(
                    exception,
                    "Preflight of plan {PlanId} failed to run for session {SessionId}.",
                    plan.Id,
                    context.SessionId);
                result = new PlanPreflightResult(false, "runner-error", null, "");
            }

            if (result.Passed)
            {
                _logger.LogInformation(
                    "Preflight of plan {PlanId} passed for session {SessionId}; sending the first message.",
                    plan.Id,
                    context.SessionId);
                return true;
            }

            _logger.LogWarning(
                "Preflight of plan {PlanId} did not pass for session {SessionId} (reason {Reason}, exit code {ExitCode}); " +
                "the session is archived without its first message. Output: {Output}",
                plan.Id,
                context.SessionId,
                result.Reason,
                result.ExitCode,
                result.Output);
            // False tells the creation service to archive the session without sending its seed
            // message.
            return false;
        };
    }

    private static TRequest DeserializePayload<TRequest>(ScheduledPlan plan) where TRequest : class
    {
        // A payload of JSON null deserializes to null and is reported as a plan with no inputs.
        var request = JsonSerializer.Deserialize<TRequest>(plan.Payload, s_payloadOptions);
        return request ?? throw new ScheduledPlanRunException($"Plan '{plan.Id}' has no inputs.");
    }
}
