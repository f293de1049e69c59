/*
 * Exception signalling that a system reset is already in progress.
 */
using System;

namespace CalsaBex.Application.Services;

public sealed class SystemResetInProgressException : Exception
{
    public SystemResetInProgressException()
        : base("A system reset is already in progress.")
    {
    }
}
