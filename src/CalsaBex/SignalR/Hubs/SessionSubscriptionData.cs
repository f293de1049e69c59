using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using Orleans;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.SignalR.Hubs;

/// <summary>
/// Result of subscribing to a session, combining existence, access outcome, backlog messages and
/// the confirmation sent back.
/// </summary>
public class SessionSubscriptionData
{
    /// <summary>
    /// Whether the session exists.
    /// </summary>
    public bool Exists { get; set; }

    /// <summary>
    /// Access result for the subscription against this session. Defaults to "active".
    /// </summary>
    public string AccessState { get; set; } = "active";

    /// <summary>
    /// Starts empty so a missing session or refused access still serializes as an empty list, not
    /// null.
    /// </summary>
    public List<SessionMessage> Messages { get; set; } = new();
    /// <summary>
    /// Required so every result carries a confirmation, even when the session does not exist.
    /// </summary>
    public required SubscriptionConfirmedResponse ConfirmationResponse { get; set; }
}
