/*
 * Declares four serializable result enums for steering and question delivery, each with a stable
 * Alias; members take implicit values from 0 in declaration order.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("PCode.Orleans.Dto.SteerOutcome")]
public enum SteerOutcome
{
    Consumed,
    NotConsumed
}

[GenerateSerializer]
[Alias("PCode.Orleans.Dto.UserQuestionDeliveryResult")]
public enum UserQuestionDeliveryResult
{
    Delivered,

    NotPending,

    NotSupported
}

[GenerateSerializer]
[Alias("PCode.Orleans.Dto.SteerDeliveryResult")]
public enum SteerDeliveryResult
{
    Accepted,

    NotRunning,

    NotSupported
}

/// <summary>
/// Unlike SteerDeliveryResult, this adds Queued and NotFound outcomes.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.Dto.SessionSteerOutcome")]
public enum SessionSteerOutcome
{
    Steered,

    Queued,

    NotFound,

    NotSteerable
}
