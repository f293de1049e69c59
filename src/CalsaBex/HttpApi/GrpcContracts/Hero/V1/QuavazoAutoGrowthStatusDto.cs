/*
 * Holds one protobuf message describing an automatic-growth status: a status string, today's
 * online minutes and earnings, a daily cap, current and next milestone minutes, a next reward
 * amount, a last-heartbeat timestamp and a day key. The properties store the values, and two of
 * them track explicit presence through bits in a shared bitmask. InternalWriteTo and CalculateSize
 * must skip exactly the same fields, so that the computed size matches the written bytes.
 * InternalMergeFrom parses wire tags back into the same properties. Tags it does not recognise are
 * kept in an unknown-field set, so they survive a parse-and-write round trip.
 */
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.WellKnownTypes;
using System;
using pb = global::Google.Protobuf;

namespace CalsaBex.HttpApi.GrpcContracts.Hero.V1;

/// <summary>
/// 智识之力自动增长状态。
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class QuavazoAutoGrowthStatusDto : pb::IMessage<QuavazoAutoGrowthStatusDto>, IEquatable<QuavazoAutoGrowthStatusDto>, pb::IDeepCloneable<QuavazoAutoGrowthStatusDto>, pb::IBufferMessage
{
    /// <summary>
    /// Holds tags read from the wire that match no known field; it stays null until the first such
    /// tag appears, and it is included in equality, hashing, size and output.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bitmask for the two optional fields: bit 1 marks NextMilestoneMinutes as set and
    /// bit 2 marks NextRewardAmount as set.
    /// </summary>
    private int _hasBits0;

    /// <summary>
    /// Gets the parser.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageParser<QuavazoAutoGrowthStatusDto> Parser
    {
        // Returns the shared static parser, which builds each message through the parameterless
        // constructor and then fills it via MergeFrom.
        get { return _parser; }
    }

    /// <summary>
    /// Gets the descriptor.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor
    {
        // Looks up this message's descriptor by its position in the reflection class's list of
        // message types, so the index must match the order in the schema.
        get { return AchievementsReflection.Descriptor.MessageTypes[22]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor
    {
        // Satisfies the non-generic IMessage interface by forwarding to the static descriptor.
        get { return Descriptor; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="QuavazoAutoGrowthStatusDto"/> class.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public QuavazoAutoGrowthStatusDto()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="QuavazoAutoGrowthStatusDto"/> class.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public QuavazoAutoGrowthStatusDto(QuavazoAutoGrowthStatusDto other)
        : this()
    {
        // Copying the presence bits together with the backing fields keeps the Has* properties
        // identical in the copy.
        _hasBits0 = other._hasBits0;
        status_ = other.status_;
        onlineMinutesToday_ = other.onlineMinutesToday_;
        earnedToday_ = other.earnedToday_;
        dailyCap_ = other.dailyCap_;
        currentMilestoneMinutes_ = other.currentMilestoneMinutes_;
        nextMilestoneMinutes_ = other.nextMilestoneMinutes_;
        nextRewardAmount_ = other.nextRewardAmount_;
        // The timestamp is a mutable message, so it is cloned; otherwise later edits to one copy's
        // timestamp would show up in the other.
        lastHeartbeatAtUtc_ = other.lastHeartbeatAtUtc_ != null ? other.lastHeartbeatAtUtc_.Clone() : null;
        todayKeyUtc_ = other.todayKeyUtc_;
        // Unknown fields are cloned too, so merging into the copy cannot change the source.
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Clone.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public QuavazoAutoGrowthStatusDto Clone()
    {
        // Produces a deep copy through the copy constructor.
        return new QuavazoAutoGrowthStatusDto(this);
    }

    /// <summary>
    /// Field number for the "status" field.
    /// </summary>
    public const int StatusFieldNumber = 1;

    /// <summary>
    /// Starts as the empty string, which proto3 treats as the default and therefore omits on the
    /// wire.
    /// </summary>
    private string status_ = "";

    /// <summary>
    /// 当前状态。
    /// Status.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Status
    {
        get { return status_; }
        set
        {
            // Null is rejected with an ArgumentNullException; to reset the field, assign ""
            // instead.
            status_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
        }
    }

    /// <summary>
    /// Field number for the "online_minutes_today" field.
    /// </summary>
    public const int OnlineMinutesTodayFieldNumber = 2;

    private int onlineMinutesToday_;

    /// <summary>
    /// OnlineMinutesToday.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int OnlineMinutesToday
    {
        get { return onlineMinutesToday_; }
        set
        {
            // No range check is done, so negative values are stored and serialised as they are.
            onlineMinutesToday_ = value;
        }
    }

    /// <summary>
    /// Field number for the "earned_today" field.
    /// </summary>
    public const int EarnedTodayFieldNumber = 3;

    private long earnedToday_;

    /// <summary>
    /// EarnedToday.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long EarnedToday
    {
        get { return earnedToday_; }
        set
        {
            earnedToday_ = value;
        }
    }

    /// <summary>
    /// Field number for the "daily_cap" field.
    /// </summary>
    public const int DailyCapFieldNumber = 4;

    private long dailyCap_;

    /// <summary>
    /// DailyCap.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long DailyCap
    {
        get { return dailyCap_; }
        set
        {
            dailyCap_ = value;
        }
    }

    /// <summary>
    /// Field number for the "current_milestone_minutes" field.
    /// </summary>
    public const int CurrentMilestoneMinutesFieldNumber = 5;

    private int currentMilestoneMinutes_;

    /// <summary>
    /// CurrentMilestoneMinutes.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CurrentMilestoneMinutes
    {
        get { return currentMilestoneMinutes_; }
        set
        {
            currentMilestoneMinutes_ = value;
        }
    }

    /// <summary>
    /// Field number for the "next_milestone_minutes" field.
    /// </summary>
    public const int NextMilestoneMinutesFieldNumber = 6;

    private int nextMilestoneMinutes_;

    /// <summary>
    /// NextMilestoneMinutes.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int NextMilestoneMinutes
    {
        // While the presence bit is clear, the getter returns the static default of 0 even if the
        // backing field still holds an older value.
        get { return HasNextMilestoneMinutes ? nextMilestoneMinutes_ : NextMilestoneMinutesDefaultValue; }
        set
        {
            // Any assignment, including 0, marks the field present, so a later write emits it.
            _hasBits0 |= 1;
            nextMilestoneMinutes_ = value;
        }
    }

    /// <summary>
    /// Gets whether the "next_milestone_minutes" field is set
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasNextMilestoneMinutes
    {
        // Checks bit 1 of the presence mask.
        get { return (_hasBits0 & 1) != 0; }
    }

    /// <summary>
    /// Clears the value of the "next_milestone_minutes" field
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearNextMilestoneMinutes()
    {
        // Clears only the presence bit; the backing value is left in place but hidden by the
        // getter.
        _hasBits0 &= ~1;
    }

    /// <summary>
    /// Field number for the "next_reward_amount" field.
    /// </summary>
    public const int NextRewardAmountFieldNumber = 7;

    private long nextRewardAmount_;

    /// <summary>
    /// NextRewardAmount.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long NextRewardAmount
    {
        // Works the same way as NextMilestoneMinutes, but uses bit 2 and falls back to 0L.
        get { return HasNextRewardAmount ? nextRewardAmount_ : NextRewardAmountDefaultValue; }
        set
        {
            // Marks the field present even when the value is 0L.
            _hasBits0 |= 2;
            nextRewardAmount_ = value;
        }
    }

    /// <summary>
    /// Gets whether the "next_reward_amount" field is set
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasNextRewardAmount
    {
        // Checks bit 2 of the presence mask.
        get { return (_hasBits0 & 2) != 0; }
    }

    /// <summary>
    /// Clears the value of the "next_reward_amount" field
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearNextRewardAmount()
    {
        // Clears bit 2 only, so the getter falls back to the default again.
        _hasBits0 &= ~2;
    }

    /// <summary>
    /// Field number for the "last_heartbeat_at_utc" field.
    /// </summary>
    public const int LastHeartbeatAtUtcFieldNumber = 8;

    /// <summary>
    /// Null means the timestamp is absent; no presence bit is used for this field.
    /// </summary>
    private Timestamp lastHeartbeatAtUtc_;

    /// <summary>
    /// LastHeartbeatAtUtc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Timestamp LastHeartbeatAtUtc
    {
        get { return lastHeartbeatAtUtc_; }
        set
        {
            // Null is accepted here and removes the timestamp from the message.
            lastHeartbeatAtUtc_ = value;
        }
    }

    /// <summary>
    /// Field number for the "today_key_utc" field.
    /// </summary>
    public const int TodayKeyUtcFieldNumber = 9;

    private string todayKeyUtc_ = "";

    /// <summary>
    /// TodayKeyUtc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string TodayKeyUtc
    {
        get { return todayKeyUtc_; }
        set
        {
            // Null is rejected just as it is for Status.
            todayKeyUtc_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
        }
    }

    /// <summary>
    /// Determines whether the specified object is equal to this instance.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        // Any object that is not this message type becomes null after the cast and compares
        // unequal.
        return Equals(other as QuavazoAutoGrowthStatusDto);
    }

    /// <summary>
    /// Determines whether the specified message is equal to this instance.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(QuavazoAutoGrowthStatusDto other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        // Comparisons go through the getters. An optional field whose bit is clear therefore
        // equals one explicitly set to 0, because both read as 0.
        if (Status != other.Status) return false;
        if (OnlineMinutesToday != other.OnlineMinutesToday) return false;
        if (EarnedToday != other.EarnedToday) return false;
        if (DailyCap != other.DailyCap) return false;
        if (CurrentMilestoneMinutes != other.CurrentMilestoneMinutes) return false;
        if (NextMilestoneMinutes != other.NextMilestoneMinutes) return false;
        if (NextRewardAmount != other.NextRewardAmount) return false;
        // object.Equals treats two null timestamps as equal and otherwise compares the timestamps
        // by value.
        if (!object.Equals(LastHeartbeatAtUtc, other.LastHeartbeatAtUtc)) return false;
        if (TodayKeyUtc != other.TodayKeyUtc) return false;
        // Two messages whose known fields match still differ if they carried different unknown
        // tags.
        return object.Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Computes hash code for this instance.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        // XOR-combines hashes only for non-default or present fields, so an unset field
        // contributes nothing.
        var hashCode = 1;
        if (Status.Length != 0) hashCode ^= Status.GetHashCode();
        if (OnlineMinutesToday != 0) hashCode ^= OnlineMinutesToday.GetHashCode();
        if (EarnedToday != 0L) hashCode ^= EarnedToday.GetHashCode();
        if (DailyCap != 0L) hashCode ^= DailyCap.GetHashCode();
        if (CurrentMilestoneMinutes != 0) hashCode ^= CurrentMilestoneMinutes.GetHashCode();
        // A present field holding 0 hashes to 0, and XOR with 0 leaves the hash unchanged, which
        // keeps hashing consistent with the getter-based Equals.
        if (HasNextMilestoneMinutes) hashCode ^= NextMilestoneMinutes.GetHashCode();
        if (HasNextRewardAmount) hashCode ^= NextRewardAmount.GetHashCode();
        if (lastHeartbeatAtUtc_ != null) hashCode ^= LastHeartbeatAtUtc.GetHashCode();
        if (TodayKeyUtc.Length != 0) hashCode ^= TodayKeyUtc.GetHashCode();
        if (_unknownFields != null)
        {
            hashCode ^= _unknownFields.GetHashCode();
        }
        return hashCode;
    }

    /// <summary>
    /// Returns a string representation of this object.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        // Renders the message as diagnostic JSON; the DebuggerDisplay attribute uses this as well.
        return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Writes the fields in this message to a coded output
    /// stream.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output)
    {
        // Hands off to the buffer-based InternalWriteTo below.
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
    {
        // Proto3 scalars are written only when they differ from their default, so an empty Status
        // produces no bytes at all.
        if (Status.Length != 0)
        {
            // A tag is the field number shifted left by three, OR'd with the wire type: field 1
            // with the length-delimited type 2 gives 8 + 2 = 10.
            output.WriteRawTag(10);
            output.WriteString(Status);
        }
        // Field 2 with the varint type 0 gives 2 × 8 = 16; fields 3 to 7 follow the same pattern
        // as 24, 32, 40, 48 and 56.
        if (OnlineMinutesToday != 0)
        {
            output.WriteRawTag(16);
            output.WriteInt32(OnlineMinutesToday);
        }
        if (EarnedToday != 0L)
        {
            output.WriteRawTag(24);
            output.WriteInt64(EarnedToday);
        }
        if (DailyCap != 0L)
        {
            output.WriteRawTag(32);
            output.WriteInt64(DailyCap);
        }
        if (CurrentMilestoneMinutes != 0)
        {
            output.WriteRawTag(40);
            output.WriteInt32(CurrentMilestoneMinutes);
        }
        // The optional fields are written whenever their presence bit is set, even if the value is
        // 0.
        if (HasNextMilestoneMinutes)
        {
            output.WriteRawTag(48);
            output.WriteInt32(NextMilestoneMinutes);
        }
        if (HasNextRewardAmount)
        {
            output.WriteRawTag(56);
            output.WriteInt64(NextRewardAmount);
        }
        if (lastHeartbeatAtUtc_ != null)
        {
            // Field 8 as a length-delimited embedded message gives 64 + 2 = 66; field 9 likewise
            // gives 74.
            output.WriteRawTag(66);
            output.WriteMessage(LastHeartbeatAtUtc);
        }
        if (TodayKeyUtc.Length != 0)
        {
            output.WriteRawTag(74);
            output.WriteString(TodayKeyUtc);
        }
        if (_unknownFields != null)
        {
            // Unknown fields are appended after the known ones, in the order they were read.
            _unknownFields.WriteTo(ref output);
        }
    }

    /// <summary>
    /// Calculates the size of this message's fields.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        // Each field's condition must mirror InternalWriteTo, or the length prefixes of enclosing
        // messages would be wrong.
        var size = 0;
        // Every field number is at most 15, so each tag fits in one varint byte, which gives the
        // constant 1. Example: OnlineMinutesToday = 300 costs 1 + 2 = 3 bytes, and a negative
        // int32 always costs 1 + 10 bytes.
        if (Status.Length != 0) size += 1 + pb::CodedOutputStream.ComputeStringSize(Status);
        if (OnlineMinutesToday != 0) size += 1 + pb::CodedOutputStream.ComputeInt32Size(OnlineMinutesToday);
        if (EarnedToday != 0L) size += 1 + pb::CodedOutputStream.ComputeInt64Size(EarnedToday);
        if (DailyCap != 0L) size += 1 + pb::CodedOutputStream.ComputeInt64Size(DailyCap);
        if (CurrentMilestoneMinutes != 0) size += 1 + pb::CodedOutputStream.ComputeInt32Size(CurrentMilestoneMinutes);
        if (HasNextMilestoneMinutes) size += 1 + pb::CodedOutputStream.ComputeInt32Size(NextMilestoneMinutes);
        if (HasNextRewardAmount) size += 1 + pb::CodedOutputStream.ComputeInt64Size(NextRewardAmount);
        // ComputeMessageSize includes the timestamp's own length prefix as well as its body.
        if (lastHeartbeatAtUtc_ != null) size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastHeartbeatAtUtc);
        if (TodayKeyUtc.Length != 0) size += 1 + pb::CodedOutputStream.ComputeStringSize(TodayKeyUtc);
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    /// <summary>
    /// Merges the given message into this one.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(QuavazoAutoGrowthStatusDto other)
    {
        // Merging null is a no-op rather than an error.
        if (other == null)
        {
            return;
        }
        // Only non-default scalars overwrite this message. Merging a message whose Status is ""
        // therefore keeps the current Status.
        if (other.Status.Length != 0)
        {
            Status = other.Status;
        }
        if (other.OnlineMinutesToday != 0)
        {
            OnlineMinutesToday = other.OnlineMinutesToday;
        }
        if (other.EarnedToday != 0L)
        {
            EarnedToday = other.EarnedToday;
        }
        if (other.DailyCap != 0L)
        {
            DailyCap = other.DailyCap;
        }
        if (other.CurrentMilestoneMinutes != 0)
        {
            CurrentMilestoneMinutes = other.CurrentMilestoneMinutes;
        }
        // Presence decides the merge for the optional fields, so an explicit 0 in other does
        // overwrite this message's value.
        if (other.HasNextMilestoneMinutes)
        {
            NextMilestoneMinutes = other.NextMilestoneMinutes;
        }
        if (other.HasNextRewardAmount)
        {
            NextRewardAmount = other.NextRewardAmount;
        }
        // The timestamp is merged field by field into an existing or newly created instance rather
        // than replaced, so the two messages never share a Timestamp object.
        if (other.lastHeartbeatAtUtc_ != null)
        {
            if (lastHeartbeatAtUtc_ == null)
            {
                LastHeartbeatAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            LastHeartbeatAtUtc.MergeFrom(other.LastHeartbeatAtUtc);
        }
        if (other.TodayKeyUtc.Length != 0)
        {
            TodayKeyUtc = other.TodayKeyUtc;
        }
        // Unknown fields from both messages are combined, with this message's set created if it
        // was null.
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Merges the given message into this one.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input)
    {
        // Hands off to the buffer-based InternalMergeFrom.
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
        uint tag;
        // Reads tags until ReadTag returns 0 at the end of input. A tag with wire type 4 ends a
        // group, so parsing stops there and leaves the rest to the caller.
        while ((tag = input.ReadTag()) != 0)
        if ((tag & 7) == 4)
        {
          // Abort on any end group tag.
          return;
        }
        else
        switch(tag) {
            // Any unrecognised tag, including a known field number arriving with an unexpected
            // wire type, is saved rather than dropped.
            default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
            case 10: {
            // When a scalar field appears more than once, the last occurrence wins, because each
            // read simply overwrites the previous value.
            Status = input.ReadString();
            break;
            }
            case 16: {
            OnlineMinutesToday = input.ReadInt32();
            break;
            }
            case 24: {
            EarnedToday = input.ReadInt64();
            break;
            }
            case 32: {
            DailyCap = input.ReadInt64();
            break;
            }
            case 40: {
            CurrentMilestoneMinutes = input.ReadInt32();
            break;
            }
            case 48: {
            // Assigning through the property sets the presence bit, so a parsed 0 still counts as
            // present.
            NextMilestoneMinutes = input.ReadInt32();
            break;
            }
            case 56: {
            NextRewardAmount = input.ReadInt64();
            break;
            }
            case 66: {
            // Repeated occurrences of the timestamp merge into the same instance instead of
            // replacing it.
            if (lastHeartbeatAtUtc_ == null)
            {
                LastHeartbeatAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(LastHeartbeatAtUtc);
            break;
            }
            case 74: {
            TodayKeyUtc = input.ReadString();
            break;
            }
        }
    }

    /// <summary>
    /// Static parser returned by Parser; its factory supplies the empty instance that each parse
    /// fills.
    /// </summary>
    private static readonly MessageParser<QuavazoAutoGrowthStatusDto> _parser = new MessageParser<QuavazoAutoGrowthStatusDto>(() => new QuavazoAutoGrowthStatusDto());
    /// <summary>
    /// Values the optional getters return while their presence bit is clear.
    /// </summary>
    private static readonly int NextMilestoneMinutesDefaultValue = 0;
    private static readonly long NextRewardAmountDefaultValue = 0L;
}
