/*
 * Lists the reasons a scheduled message reset can be refused.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public enum ScheduledMessageResetRefusal
{
    Unsupported,
    QuotaUnavailable,
    WindowUnavailable,
    ResetPassed
}
