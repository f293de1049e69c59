/*
 * Exposes reading and updating of planning direction defaults as an ABP application service. The
 * service passes each call, with its cancellation token, straight to the injected store and
 * returns the store's DTO. Two exception types describe configuration problems. One carries a list
 * of validation errors for the caller, and the other wraps the error raised when a stored file
 * could not be parsed.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public class ProposalPlanningDirectionDefaultsAppService : ApplicationService, IProposalPlanningDirectionDefaultsAppService, ITransientDependency
{
    private readonly IProposalPlanningDirectionDefaultsStore _store;

    public ProposalPlanningDirectionDefaultsAppService(
        IProposalPlanningDirectionDefaultsStore store)
    {
        _store = store;
    }

    public virtual Task<ProposalPlanningDirectionDefaultsDto> GetAsync(
        CancellationToken cancellationToken = default)
    {
        return _store.LoadAsync(cancellationToken);
    }

    public virtual Task<ProposalPlanningDirectionDefaultsDto> UpdateAsync(
        ProposalPlanningDirectionDefaultsDto input,
        CancellationToken cancellationToken = default)
    {
        // No checking happens here; the input reaches the store unchanged.
        return _store.SaveAsync(input, cancellationToken);
    }
}

/// <summary>
/// Because it derives from UserFriendlyException, ABP treats its message as one that may be shown
/// to the user. It is logged at Warning level, and Errors keeps the individual problems.
/// </summary>
public sealed class ProposalPlanningDirectionDefaultsValidationException : UserFriendlyException
{
    public ProposalPlanningDirectionDefaultsValidationException(
        IReadOnlyList<ProposalPlanningDirectionDefaultsValidationErrorDto> errors)
        : base("Planning direction defaults configuration is invalid.", logLevel: LogLevel.Warning)
    {
        Errors = errors;
    }

    public IReadOnlyList<ProposalPlanningDirectionDefaultsValidationErrorDto> Errors { get; }
}

public sealed class ProposalPlanningDirectionDefaultsInvalidConfigurationException : Exception
{
    /// <summary>
    /// The parse error is kept as the inner exception so its details survive alongside the fixed
    /// message.
    /// </summary>
    public ProposalPlanningDirectionDefaultsInvalidConfigurationException(Exception innerException)
        : base("Planning direction defaults configuration is invalid: the stored file could not be parsed.", innerException)
    {
    }
}
