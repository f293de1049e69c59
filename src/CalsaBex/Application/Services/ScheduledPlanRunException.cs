/*
 * An exception that carries, besides its message, an optional read-only dictionary of failure
 * details, null when omitted.
 */
using TallaTia.Libs.Providers;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts;
using CalsaBex.Models;
using CalsaBex.Orleans;
using System.Text.Json;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed class ScheduledPlanRunException(string message, IReadOnlyDictionary<string, object?>? failurePayload = null)
    : Exception(message)
{
    public IReadOnlyDictionary<string, object?>? FailurePayload { get; } = failurePayload;
}
