/*
 * Holds one achievement event request as a protobuf message: a viewer id, a source action, an
 * occurrence timestamp, a dedupe key, three optional ids and a string-to-string metadata map.
 * Parsing starts at MergeFrom(CodedInputStream), which hands control to InternalMergeFrom to read
 * tags one at a time. Writing goes from WriteTo into InternalWriteTo, and CalculateSize must count
 * exactly the bytes that method emits. The plain strings default to empty and are skipped when
 * empty. ProjectId, RepositoryId and SessionId track presence through a null backing field, so an
 * explicitly set empty string is still sent. Fields the parser doesn't recognise are kept in
 * _unknownFields and written back out, so a round trip keeps them.
 */
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;

namespace CalsaBex.HttpApi.GrpcContracts.Hero.V1;

/// <summary>
/// The debugger shows the JSON diagnostic text that ToString produces.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class AchievementEventRequestDto : IMessage<AchievementEventRequestDto>, IBufferMessage
{
    /// <summary>
    /// Each wire tag used below is the field number times eight plus wire type 2
    /// (length-delimited), so field 1 gives tag 10 and field 8 gives tag 66.
    /// </summary>
    public const int ViewerIdFieldNumber = 1;
    public const int SourceActionFieldNumber = 2;
    public const int OccurredAtUtcFieldNumber = 3;
    public const int SourceDedupeKeyFieldNumber = 4;
    public const int ProjectIdFieldNumber = 5;
    public const int RepositoryIdFieldNumber = 6;
    public const int SessionIdFieldNumber = 7;
    public const int MetadataFieldNumber = 8;

    private static readonly MessageParser<AchievementEventRequestDto> _parser = new(() => new AchievementEventRequestDto());
    private static readonly string ProjectIdDefaultValue = "";
    private static readonly string RepositoryIdDefaultValue = "";
    private static readonly string SessionIdDefaultValue = "";
    /// <summary>
    /// Each map entry is a nested message with the key as field 1 (tag 10) and the value as field 2
    /// (tag 18), written under field 8 (tag 66).
    /// </summary>
    private static readonly MapField<string, string>.Codec _map_metadata_codec =
        new(FieldCodec.ForString(10, ""), FieldCodec.ForString(18, ""), 66);

    /// <summary>
    /// Stays null until an unrecognised field is read or merged in; every use below either checks
    /// for null or passes it to a helper that accepts null.
    /// </summary>
    private UnknownFieldSet _unknownFields;
    private string viewerId_ = "";
    private string sourceAction_ = "";
    private Timestamp occurredAtUtc_;
    private string sourceDedupeKey_ = "";
    /// <summary>
    /// Null means the field is absent; the getters fall back to the empty default, while the Has
    /// properties test this null directly.
    /// </summary>
    private string projectId_;
    private string repositoryId_;
    private string sessionId_;
    private readonly MapField<string, string> metadata_ = new();

    public AchievementEventRequestDto()
    {
    }

    public AchievementEventRequestDto(AchievementEventRequestDto other) : this()
    {
        viewerId_ = other.viewerId_;
        sourceAction_ = other.sourceAction_;
        // Timestamp is a mutable message, so it is cloned rather than shared; the map and unknown
        // fields are likewise cloned, so the copy can be changed without touching the source.
        occurredAtUtc_ = other.occurredAtUtc_ != null ? other.occurredAtUtc_.Clone() : null;
        sourceDedupeKey_ = other.sourceDedupeKey_;
        projectId_ = other.projectId_;
        repositoryId_ = other.repositoryId_;
        sessionId_ = other.sessionId_;
        metadata_ = other.metadata_.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public static MessageParser<AchievementEventRequestDto> Parser => _parser;

    public static MessageDescriptor Descriptor => AchievementsReflection.Descriptor.MessageTypes[21];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public string ViewerId
    {
        get => viewerId_;
        // Strings are guarded against null; to unset an optional id, use its Clear method instead
        // of assigning null.
        set => viewerId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public string SourceAction
    {
        get => sourceAction_;
        set => sourceAction_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public Timestamp OccurredAtUtc
    {
        get => occurredAtUtc_;
        // Unlike the strings, null is accepted here and means the timestamp is unset, so it is
        // neither written nor counted.
        set => occurredAtUtc_ = value;
    }

    public string SourceDedupeKey
    {
        get => sourceDedupeKey_;
        set => sourceDedupeKey_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public string ProjectId
    {
        get => projectId_ ?? ProjectIdDefaultValue;
        set => projectId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public bool HasProjectId => projectId_ != null;

    public void ClearProjectId()
    {
        projectId_ = null;
    }

    public string RepositoryId
    {
        get => repositoryId_ ?? RepositoryIdDefaultValue;
        set => repositoryId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public bool HasRepositoryId => repositoryId_ != null;

    public void ClearRepositoryId()
    {
        repositoryId_ = null;
    }

    public string SessionId
    {
        get => sessionId_ ?? SessionIdDefaultValue;
        set => sessionId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public bool HasSessionId => sessionId_ != null;

    public void ClearSessionId()
    {
        sessionId_ = null;
    }

    public MapField<string, string> Metadata => metadata_;

    public AchievementEventRequestDto Clone() => new(this);

    public override bool Equals(object other) => Equals(other as AchievementEventRequestDto);

    public bool Equals(AchievementEventRequestDto other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        // The timestamp and the map compare by value, and unknown fields must match as well for
        // two messages to be equal.
        if (ViewerId != other.ViewerId) return false;
        if (SourceAction != other.SourceAction) return false;
        if (!object.Equals(OccurredAtUtc, other.OccurredAtUtc)) return false;
        if (SourceDedupeKey != other.SourceDedupeKey) return false;
        if (ProjectId != other.ProjectId) return false;
        if (RepositoryId != other.RepositoryId) return false;
        if (SessionId != other.SessionId) return false;
        if (!Metadata.Equals(other.Metadata)) return false;
        return object.Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        // XORs the hash of each present field; empty defaults are left out, so a fresh instance
        // hashes to 1 XOR the empty map's hash.
        var hash = 1;
        if (ViewerId.Length != 0) hash ^= ViewerId.GetHashCode();
        if (SourceAction.Length != 0) hash ^= SourceAction.GetHashCode();
        if (occurredAtUtc_ != null) hash ^= OccurredAtUtc.GetHashCode();
        if (SourceDedupeKey.Length != 0) hash ^= SourceDedupeKey.GetHashCode();
        if (HasProjectId) hash ^= ProjectId.GetHashCode();
        if (HasRepositoryId) hash ^= RepositoryId.GetHashCode();
        if (HasSessionId) hash ^= SessionId.GetHashCode();
        hash ^= Metadata.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    /// <summary>
    /// Fields are written in ascending field number order; for example, the timestamp goes out as
    /// tag 26 (field 3) followed by its length-prefixed bytes.
    /// </summary>
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (ViewerId.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(ViewerId);
        }

        if (SourceAction.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(SourceAction);
        }

        if (occurredAtUtc_ != null)
        {
            output.WriteRawTag(26);
            output.WriteMessage(OccurredAtUtc);
        }

        if (SourceDedupeKey.Length != 0)
        {
            output.WriteRawTag(34);
            output.WriteString(SourceDedupeKey);
        }

        // Writing depends on presence, not length, so a ProjectId set to "" still emits tag 42
        // followed by a zero length.
        if (HasProjectId)
        {
            output.WriteRawTag(42);
            output.WriteString(ProjectId);
        }

        if (HasRepositoryId)
        {
            output.WriteRawTag(50);
            output.WriteString(RepositoryId);
        }

        if (HasSessionId)
        {
            output.WriteRawTag(58);
            output.WriteString(SessionId);
        }

        // Each map entry is written as its own tag-66 record via the codec.
        metadata_.WriteTo(ref output, _map_metadata_codec);
        _unknownFields?.WriteTo(ref output);
    }

    public int CalculateSize()
    {
        var size = 0;
        // Each "1 +" counts the one-byte tag; one byte suffices because every tag here is below
        // 128.
        if (ViewerId.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(ViewerId);
        if (SourceAction.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(SourceAction);
        if (occurredAtUtc_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(OccurredAtUtc);
        if (SourceDedupeKey.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(SourceDedupeKey);
        if (HasProjectId) size += 1 + CodedOutputStream.ComputeStringSize(ProjectId);
        if (HasRepositoryId) size += 1 + CodedOutputStream.ComputeStringSize(RepositoryId);
        if (HasSessionId) size += 1 + CodedOutputStream.ComputeStringSize(SessionId);
        size += metadata_.CalculateSize(_map_metadata_codec);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    public void MergeFrom(AchievementEventRequestDto other)
    {
        if (other is null)
        {
            return;
        }

        // Only non-empty strings in other overwrite this message, so empty values there leave
        // existing values unchanged.
        if (other.ViewerId.Length != 0) ViewerId = other.ViewerId;
        if (other.SourceAction.Length != 0) SourceAction = other.SourceAction;
        if (other.occurredAtUtc_ != null)
        {
            // An existing timestamp is merged field by field rather than replaced; a new one is
            // created first when none is set.
            if (occurredAtUtc_ == null)
            {
                OccurredAtUtc = new Timestamp();
            }

            OccurredAtUtc.MergeFrom(other.OccurredAtUtc);
        }

        if (other.SourceDedupeKey.Length != 0) SourceDedupeKey = other.SourceDedupeKey;
        // Optional ids copy whenever other has them set, even when the value is an empty string.
        if (other.HasProjectId) ProjectId = other.ProjectId;
        if (other.HasRepositoryId) RepositoryId = other.RepositoryId;
        if (other.HasSessionId) SessionId = other.SessionId;
        // Entries from other are added, and a key already present takes the value from other.
        metadata_.MergeFrom(other.metadata_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 at the end of the input, which ends the loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 marks the end of a group, so reading stops and control returns to the
            // enclosing reader.
            if ((tag & 7) == 4)
            {
                return;
            }

            switch (tag)
            {
                case 10:
                    ViewerId = input.ReadString();
                    break;
                case 18:
                    SourceAction = input.ReadString();
                    break;
                case 26:
                    // If the timestamp appears more than once, later occurrences merge into the
                    // same instance instead of replacing it.
                    if (occurredAtUtc_ == null)
                    {
                        OccurredAtUtc = new Timestamp();
                    }

                    input.ReadMessage(OccurredAtUtc);
                    break;
                case 34:
                    SourceDedupeKey = input.ReadString();
                    break;
                case 42:
                    ProjectId = input.ReadString();
                    break;
                case 50:
                    RepositoryId = input.ReadString();
                    break;
                case 58:
                    SessionId = input.ReadString();
                    break;
                case 66:
                    // Each tag-66 record carries a single key and value pair, added to the map.
                    metadata_.AddEntriesFrom(ref input, _map_metadata_codec);
                    break;
                default:
                    // Any other tag, including a known field number sent with an unexpected wire
                    // type, is kept as an unknown field.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
