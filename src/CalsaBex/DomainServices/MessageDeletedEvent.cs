/*
 * Record for a message-deletion event that adds no members to SessionMessageEvent, so equality,
 * hashing and its text form all defer to the base record. EqualityContract names this type so
 * record equality can tell it apart from other event types with the same base data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Orleans;

namespace CalsaBex.DomainServices;

[GenerateSerializer]
[Alias("CalsaBex.DomainServices.MessageDeletedEvent")]
public sealed record MessageDeletedEvent : SessionMessageEvent
{
    public MessageDeletedEvent() : base() { }

    /// <summary>
    /// Copy constructor used by `with` expressions; SetsRequiredMembers lets it stand in for
    /// setting the base's required members.
    /// </summary>
    [SetsRequiredMembers]
    private MessageDeletedEvent(MessageDeletedEvent original)
        : base(original) { }

    // ── Override virtuals for equality and hash ────────────────────────────

    protected override Type EqualityContract => typeof(MessageDeletedEvent);

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("MessageDeletedEvent");
        builder.Append(" { ");
        // PrintMembers returns true only when it wrote something, so the trailing space appears
        // only before a non-empty member list.
        if (PrintMembers(builder))
            builder.Append(" ");
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
        => base.PrintMembers(builder);

    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// The reference check returns early for the same instance before the base comparison runs.
    /// </summary>
    public bool Equals(MessageDeletedEvent? other)
        => (object)this == other || base.Equals(other);
}
