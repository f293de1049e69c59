using System;
using System.Threading.Tasks;
using Orleans;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;

namespace CalsaBex.Orleans.Grains;

/// <summary>
/// Releases the due scheduled messages of one session and returns the next due time, if any.
/// </summary>
public interface IScheduledMessageSessionGateway
{
    /// <summary>
    /// A null result means no next due time is returned.
    /// </summary>
    Task<DateTime?> ReleaseDueAsync(string sessionId);
}
