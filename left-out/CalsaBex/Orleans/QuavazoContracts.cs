/*
 * Defines the request payloads sent to the Quavazo grain, each marked for Orleans serialization.
 * Every type has a fixed alias and numbered members, so the wire format is tied to those ids
 * rather than to class or property names. Nested lists carry per-user, per-host and per-binding
 * items.
 */
using System;
using System.Collections.Generic;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Quavazo 在线状态上报请求。
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoPresenceReportRequest")]
public sealed class QuavazoPresenceReportRequest
{
    /// <summary>
    /// The Id values identify members in serialized form, so changing or reusing one breaks
    /// compatibility with data already written under the old numbering.
    /// </summary>
    [Id(0)]
    public List<QuavazoPresenceUserRequest> Users { get; set; } = new();

    [Id(1)]
    public List<QuavazoPresenceHostRequest> Hosts { get; set; } = new();
}

/// <summary>
/// Quavazo 单个用户的在线上报请求。
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoPresenceUserRequest")]
public sealed class QuavazoPresenceUserRequest
{
    [Id(0)]
    public string UserId { get; set; } = string.Empty;
}

/// <summary>
/// Quavazo 单个上报宿主记录的请求。
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoPresenceHostRequest")]
public sealed class QuavazoPresenceHostRequest
{
    [Id(0)]
    public string HostId { get; set; } = string.Empty;

    /// <summary>
    /// Lists the user ids attached to this host record, which also carries an observation time and
    /// an expiry time.
    /// </summary>
    [Id(1)]
    public List<string> GrantedUserIds { get; set; } = new();

    [Id(2)]
    public DateTime ObservedAt { get; set; }

    [Id(3)]
    public DateTime ExpiresAt { get; set; }
}

/// <summary>
/// Quavazo gain 请求。
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoRewardGrantRequest")]
public sealed class QuavazoRewardGrantRequest
{
    [Id(0)]
    public string RequestId { get; set; } = string.Empty;

    [Id(1)]
    public string UserId { get; set; } = string.Empty;

    [Id(2)]
    public long Amount { get; set; }

    [Id(3)]
    public QuavazoRewardKind RewardKind { get; set; }

    [Id(4)]
    public string Reason { get; set; } = string.Empty;

    [Id(5)]
    public DateTime OccurredAtUtc { get; set; }

    /// <summary>
    /// Keys are compared ignoring case, so calling Add with "Source" after "source" throws, the
    /// indexer overwrites the existing entry, and lookups with either spelling find it.
    /// </summary>
    [Id(6)]
    public Dictionary<string, string?> Metadata { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// Quavazo Hero 绑定对账请求。
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoHeroBindingReconciliationRequest")]
public sealed class QuavazoHeroBindingReconciliationRequest
{
    [Id(0)]
    public List<QuavazoHeroBindingReconciliationItemRequest> Bindings { get; set; } = new();
}

/// <summary>
/// Quavazo 单个 Hero 绑定的请求。
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoHeroBindingReconciliationItemRequest")]
public sealed class QuavazoHeroBindingReconciliationItemRequest
{
    [Id(0)]
    public string UserId { get; set; } = string.Empty;

    [Id(1)]
    public string UserGAgentActorId { get; set; } = string.Empty;
}
