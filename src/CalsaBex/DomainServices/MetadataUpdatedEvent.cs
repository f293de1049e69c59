/*
 * Record for a metadata-update event that keeps its metadata as a JSON string in one serialized
 * field. The Metadata dictionary is only a view: it parses that string on each read and serializes
 * into it on init. Equality and hashing combine the base record with an ordinal comparison of the
 * JSON text. Two dictionaries holding the same entries in a different insertion order serialize
 * differently and so compare unequal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using Orleans;

namespace CalsaBex.DomainServices;

[GenerateSerializer]
[Alias("CalsaBex.DomainServices.MetadataUpdatedEvent")]
public sealed record MetadataUpdatedEvent : SessionMessageEvent
{
    /// <summary>
    /// This backing field carries serializer id 4 and is what Orleans transfers, rather than either
    /// property.
    /// </summary>
    [Id(4)]
    private readonly string metadataJson;

    public string MetadataJson
    {
        get => metadataJson;
        init => metadataJson = value;
    }

    [NotMapped]
    public Dictionary<string, object> Metadata
    {
        // A null or empty string yields an empty dictionary, and a JSON `null` literal
        // deserializes to null, which the `??` also turns into an empty dictionary. Each read
        // builds a new dictionary, so changing it leaves the event unchanged, and values come back
        // as JsonElement rather than their original types.
        get => string.IsNullOrEmpty(MetadataJson)
            ? new Dictionary<string, object>()
            : JsonSerializer.Deserialize<Dictionary<string, object>>(MetadataJson) ?? new Dictionary<string, object>();
        init => MetadataJson = JsonSerializer.Serialize(value);
    }

    public MetadataUpdatedEvent() : base()
    {
        // Starting from "{}" means Metadata reads as an empty dictionary when no metadata is set.
        metadataJson = "{}";
    }

    [SetsRequiredMembers]
    private MetadataUpdatedEvent(MetadataUpdatedEvent original) : base(original)
    {
        metadataJson = original.metadataJson;
    }

    // ── Override virtuals for equality and hash ────────────────────────────

    protected override Type EqualityContract => typeof(MetadataUpdatedEvent);

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("MetadataUpdatedEvent");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(" ");
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append($"MetadataJson = {MetadataJson}");
        builder.Append($", Metadata = {Metadata}");
        return true;
    }

    /// <summary>
    /// Hashes the same string that Equals compares, so equal events get equal hashes.
    /// </summary>
    public override int GetHashCode()
        => base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(metadataJson);

    public bool Equals(MetadataUpdatedEvent? other)
        => (object)this == other
        || (base.Equals(other)
            && EqualityComparer<string>.Default.Equals(metadataJson, other.metadataJson));
}
