/*
 * Defines four protobuf message types for listing and deleting shared custom avatars, each
 * implementing the Google.Protobuf buffer-message contract. Serialization goes from WriteTo
 * through CodedOutputStream.WriteRawMessage, which calls back into InternalWriteTo. Parsing goes
 * from MergeFrom(CodedInputStream) through ReadRawMessage into InternalMergeFrom, which reads tags
 * until input ends or an end-group tag appears. Field data unknown to a type is kept in an
 * UnknownFieldSet and written back out, so it survives a parse-and-write cycle. The list request
 * has no fields, the delete request carries one string at field 1, and both responses carry a
 * repeated HeroCustomAvatarDto at field 1.
 */
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace CalsaBex.HttpApi.GrpcContracts.Hero.V1;

public sealed partial class ListSharedCustomAvatarsRequest : IMessage<ListSharedCustomAvatarsRequest>, IBufferMessage
{
    /// <summary>
    /// Factory the library's parse methods use to get a fresh empty instance before merging bytes
    /// into it.
    /// </summary>
    private static readonly MessageParser<ListSharedCustomAvatarsRequest> _parser = new(() => new ListSharedCustomAvatarsRequest());

    /// <summary>
    /// Stays null until an unrecognised field is read or merged in; every member checks for null,
    /// so an empty set costs nothing when hashing, sizing or writing.
    /// </summary>
    private UnknownFieldSet? _unknownFields;

    public static MessageParser<ListSharedCustomAvatarsRequest> Parser => _parser;

    /// <summary>
    /// Resolved by position in the reflection descriptor's message list on each access, so it
    /// depends on this message keeping slot 16 there.
    /// </summary>
    public static MessageDescriptor Descriptor => HeroReflection.Descriptor.MessageTypes[16];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public ListSharedCustomAvatarsRequest()
    {
    }

    /// <summary>
    /// Only unknown fields need copying because this type declares no fields of its own.
    /// </summary>
    public ListSharedCustomAvatarsRequest(ListSharedCustomAvatarsRequest other) : this()
    {
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public ListSharedCustomAvatarsRequest Clone() => new(this);

    public override bool Equals(object? other) => Equals(other as ListSharedCustomAvatarsRequest);

    public bool Equals(ListSharedCustomAvatarsRequest? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        // The static object.Equals overload treats two null sets as equal, so any two instances
        // without unknown data compare equal.
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        // Starts from 1 and XORs in each present part; without unknown fields every instance
        // hashes to 1.
        var hash = 1;
        if (_unknownFields is not null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (_unknownFields is not null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        // With no unknown fields the encoded size is 0, which is valid: an empty message is zero
        // bytes on the wire.
        var size = 0;

        if (_unknownFields is not null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    public void MergeFrom(ListSharedCustomAvatarsRequest? other)
    {
        if (other is null)
        {
            return;
        }

        // The library merges the other set's fields into this one and returns the result, which
        // may be a new set when this one was null.
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
        // loop normally.
        while ((tag = input.ReadTag()) != 0)
        {
            // A low three bits of 4 is the end-group wire type, which closes a group this message
            // was nested in, so reading stops without consuming more.
            if ((tag & 7U) == 4U)
            {
                return;
            }

            // Every tag lands here, since this type has no known fields; the field is kept rather
            // than dropped.
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
        }
    }
}

public sealed partial class ListSharedCustomAvatarsResponse : IMessage<ListSharedCustomAvatarsResponse>, IBufferMessage
{
    private static readonly MessageParser<ListSharedCustomAvatarsResponse> _parser = new(() => new ListSharedCustomAvatarsResponse());

    private UnknownFieldSet? _unknownFields;

    public static MessageParser<ListSharedCustomAvatarsResponse> Parser => _parser;

    public static MessageDescriptor Descriptor => HeroReflection.Descriptor.MessageTypes[17];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Readonly and exposed with no setter, so callers change the list in place rather than
    /// replacing it.
    /// </summary>
    private readonly RepeatedField<HeroCustomAvatarDto> result_ = [];

    public ListSharedCustomAvatarsResponse()
    {
    }

    public ListSharedCustomAvatarsResponse(ListSharedCustomAvatarsResponse other) : this()
    {
        // The copy gets its own list, so adding to or removing from one instance's Result does not
        // affect the other.
        result_ = other.result_.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public ListSharedCustomAvatarsResponse Clone() => new(this);

    public const int ResultFieldNumber = 1;

    public RepeatedField<HeroCustomAvatarDto> Result => result_;

    public override bool Equals(object? other) => Equals(other as ListSharedCustomAvatarsResponse);

    public bool Equals(ListSharedCustomAvatarsResponse? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        // RepeatedField equality compares count and elements in order, so the same avatars in a
        // different order are not equal.
        if (!result_.Equals(other.result_))
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        var hash = 1;
        hash ^= result_.GetHashCode();
        if (_unknownFields is not null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // Each element is written as tag 10, a length prefix and the element bytes; an empty list
        // writes nothing.
        result_.WriteTo(ref output, _repeated_result_codec);
        if (_unknownFields is not null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        var size = 0;
        // Must match what InternalWriteTo emits, because the library sizes buffers from this value
        // before writing.
        size += result_.CalculateSize(_repeated_result_codec);
        if (_unknownFields is not null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    public void MergeFrom(ListSharedCustomAvatarsResponse? other)
    {
        if (other is null)
        {
            return;
        }

        // Appends rather than replaces: merging a response with 3 avatars into one with 2 leaves
        // 5.
        result_.Add(other.result_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7U) == 4U)
            {
                return;
            }

            switch (tag)
            {
                // Tag 10 is field 1 shifted left by 3 OR wire type 2 (length-delimited): 1 << 3 |
                // 2 = 10.
                case 10:
                    // Reads one element per occurrence of the tag, so a field repeated across the
                    // stream keeps appending.
                    result_.AddEntriesFrom(ref input, _repeated_result_codec);
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

    /// <summary>
    /// Pairs tag 10 with the element parser; reading, writing and sizing all share it, so they
    /// agree on the encoding.
    /// </summary>
    private static readonly FieldCodec<HeroCustomAvatarDto> _repeated_result_codec
        = FieldCodec.ForMessage(10, HeroCustomAvatarDto.Parser);
}

public sealed partial class DeleteSharedCustomAvatarRequest : IMessage<DeleteSharedCustomAvatarRequest>, IBufferMessage
{
    private static readonly MessageParser<DeleteSharedCustomAvatarRequest> _parser = new(() => new DeleteSharedCustomAvatarRequest());

    private UnknownFieldSet? _unknownFields;

    public static MessageParser<DeleteSharedCustomAvatarRequest> Parser => _parser;

    public static MessageDescriptor Descriptor => HeroReflection.Descriptor.MessageTypes[18];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public DeleteSharedCustomAvatarRequest()
    {
    }

    public DeleteSharedCustomAvatarRequest(DeleteSharedCustomAvatarRequest other) : this()
    {
        // Strings are immutable, so sharing the reference between copies is enough.
        avatarId_ = other.avatarId_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public DeleteSharedCustomAvatarRequest Clone() => new(this);

    public const int AvatarIdFieldNumber = 1;

    /// <summary>
    /// Defaults to the empty string and the setter rejects null, so AvatarId is never null and
    /// Length checks below are safe.
    /// </summary>
    private string avatarId_ = "";

    public string AvatarId
    {
        get => avatarId_;
        // CheckNotNull throws ArgumentNullException for null instead of storing it.
        set => avatarId_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public override bool Equals(object? other) => Equals(other as DeleteSharedCustomAvatarRequest);

    public bool Equals(DeleteSharedCustomAvatarRequest? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (AvatarId != other.AvatarId)
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        var hash = 1;
        // Skips the empty default so an instance with no id hashes the same as a fresh one.
        if (AvatarId.Length != 0)
        {
            hash ^= AvatarId.GetHashCode();
        }

        if (_unknownFields is not null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // Empty ids are not written at all, matching the proto3 rule that default values are
        // omitted.
        if (AvatarId.Length != 0)
        {
            // Raw tag 10 is field 1 with wire type 2; the string follows as a length prefix plus
            // UTF-8 bytes.
            output.WriteRawTag(10);
            output.WriteString(AvatarId);
        }

        if (_unknownFields is not null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        var size = 0;
        if (AvatarId.Length != 0)
        {
            // One byte for tag 10 plus the length-prefixed string; for "abc" that is 1 + (1 + 3) =
            // 5 bytes.
            size += 1 + CodedOutputStream.ComputeStringSize(AvatarId);
        }

        if (_unknownFields is not null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    public void MergeFrom(DeleteSharedCustomAvatarRequest? other)
    {
        if (other is null)
        {
            return;
        }

        // An empty id in other does not clear this one, so merging only overwrites with a set
        // value.
        if (other.AvatarId.Length != 0)
        {
            AvatarId = other.AvatarId;
        }

        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7U) == 4U)
            {
                return;
            }

            switch (tag)
            {
                case 10:
                    // A later occurrence of field 1 overwrites an earlier one, so the last value
                    // in the stream wins.
                    AvatarId = input.ReadString();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}

public sealed partial class DeleteSharedCustomAvatarResponse : IMessage<DeleteSharedCustomAvatarResponse>, IBufferMessage
{
    private static readonly MessageParser<DeleteSharedCustomAvatarResponse> _parser = new(() => new DeleteSharedCustomAvatarResponse());

    private UnknownFieldSet? _unknownFields;

    public static MessageParser<DeleteSharedCustomAvatarResponse> Parser => _parser;

    public static MessageDescriptor Descriptor => HeroReflection.Descriptor.MessageTypes[19];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Same layout and behaviour as the list response: a repeated avatar field at number 1 with tag
    /// 10.
    /// </summary>
    private readonly RepeatedField<HeroCustomAvatarDto> result_ = [];

    public DeleteSharedCustomAvatarResponse()
    {
    }

    public DeleteSharedCustomAvatarResponse(DeleteSharedCustomAvatarResponse other) : this()
    {
        result_ = other.result_.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public DeleteSharedCustomAvatarResponse Clone() => new(this);

    public const int ResultFieldNumber = 1;

    public RepeatedField<HeroCustomAvatarDto> Result => result_;

    public override bool Equals(object? other) => Equals(other as DeleteSharedCustomAvatarResponse);

    public bool Equals(DeleteSharedCustomAvatarResponse? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (!result_.Equals(other.result_))
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        var hash = 1;
        hash ^= result_.GetHashCode();
        if (_unknownFields is not null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        result_.WriteTo(ref output, _repeated_result_codec);
        if (_unknownFields is not null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        var size = 0;
        size += result_.CalculateSize(_repeated_result_codec);
        if (_unknownFields is not null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    public void MergeFrom(DeleteSharedCustomAvatarResponse? other)
    {
        if (other is null)
        {
            return;
        }

        // Appends the other response's avatars after this one's, keeping both lists' order.
        result_.Add(other.result_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7U) == 4U)
            {
                return;
            }

            switch (tag)
            {
                case 10:
                    // Each occurrence of tag 10 adds elements, so a stream split across several
                    // tag 10 entries builds one combined list.
                    result_.AddEntriesFrom(ref input, _repeated_result_codec);
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

    /// <summary>
    /// Shares tag and parser with the write and size paths of this type, keeping them consistent
    /// with parsing.
    /// </summary>
    private static readonly FieldCodec<HeroCustomAvatarDto> _repeated_result_codec
        = FieldCodec.ForMessage(10, HeroCustomAvatarDto.Parser);
}
