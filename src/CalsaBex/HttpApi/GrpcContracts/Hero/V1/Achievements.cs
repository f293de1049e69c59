/*
 * Defines two protobuf message classes for the Hero V1 achievements contract. One is a response
 * wrapping a single nested user-points snapshot. The other is a group record with two string keys,
 * an integer order and a list of achievement key strings. In each class, WriteTo and
 * MergeFrom(CodedInputStream) hand off to the protobuf runtime, which calls back into
 * InternalWriteTo and InternalMergeFrom; CalculateSize must count exactly the bytes
 * InternalWriteTo emits. Fields holding their default (null message, empty string, zero) are not
 * written, sized or hashed. Tags with no matching case are kept in _unknownFields and written back
 * out after the known fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Hero.V1 {
#region Messages
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public sealed partial class GetUserPointsResponse : pb::IMessage<GetUserPointsResponse>
    , global::System.IEquatable<GetUserPointsResponse>
    , pb::IDeepCloneable<GetUserPointsResponse>
    , pb::IBufferMessage
{
    /// <summary>
    /// Stays null until a tag with no matching case is parsed; after that it carries those raw
    /// fields so a parse followed by a write keeps them.
    /// </summary>
    private pb::UnknownFieldSet? _unknownFields;

    /// <summary>Field number for the "result" field.</summary>
    public const int ResultFieldNumber = 1;

    /// <summary>
    /// Null means the field is absent, so InternalWriteTo, CalculateSize and GetHashCode all skip
    /// it.
    /// </summary>
    private global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.UserPointsSnapshotDto? result_;

    /// <summary>
    /// Parser
    /// </summary>
    private static readonly pb::MessageParser<GetUserPointsResponse> _parser = new pb::MessageParser<GetUserPointsResponse>(() => new GetUserPointsResponse());
    /// <summary>
    /// The shared parser builds each instance through the parameterless constructor and then merges
    /// the input bytes into it.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<GetUserPointsResponse> Parser { get { return _parser; } }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the descriptor up by position in the file descriptor's MessageTypes list, so the
      // index has to match this message's place among the messages that descriptor declares.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.AchievementsReflection.Descriptor.MessageTypes[9]; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public GetUserPointsResponse() {
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public GetUserPointsResponse(GetUserPointsResponse other) : this() {
      // Deep copy: the nested snapshot is cloned so later edits to the copy never reach the
      // source, and a null source field stays null.
      result_ = other.result_ != null ? other.result_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public GetUserPointsResponse Clone() {
      return new GetUserPointsResponse(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.UserPointsSnapshotDto Result {
      get { return result_; }
      set {
        // No null check here, so assigning null clears the field and it is then omitted on the
        // wire.
        result_ = value;
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object? other) {
      // The as cast yields null for any other type, which the typed overload turns into false.
      return Equals(other as GetUserPointsResponse);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(GetUserPointsResponse? other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals tolerates null on either side, so two messages that both lack Result compare
      // equal on this field.
      if (!object.Equals(Result, other.Result)) return false;
      // Unknown fields count too, so two messages with the same Result but different unrecognized
      // data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      // Starts at 1 and XORs in each present part; an absent Result adds nothing, so it hashes
      // like an empty message.
      int hash = 1;
      if (result_ != null) hash ^= Result.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes back into InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (result_ != null) {
        // Tag 10 is field number 1 shifted left three bits, with wire type 2 (length-delimited):
        // (1 << 3) | 2 = 10.
        output.WriteRawTag(10);
        // Writes a varint length prefix followed by the nested message's bytes.
        output.WriteMessage(Result);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      int size = 0;
      if (result_ != null) {
        // One byte for tag 10, plus ComputeMessageSize, which includes the length varint; a 5-byte
        // snapshot counts 1 + 1 + 5 = 7.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Result);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(GetUserPointsResponse other) {
      // Merging from null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // The nested message is merged rather than replaced, so fields set in this Result but unset
      // in other's survive; an empty instance is created first when this side has none.
      if (other.result_ != null) {
        if (result_ == null) {
          Result = new global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.UserPointsSnapshotDto();
        }
        Result.MergeFrom(other.Result);
      }
      // Unknown fields from both sides are combined.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom below.
      input.ReadRawMessage(this);
    }
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        // The low three bits hold the wire type; 4 marks the end of an enclosing group, so parsing
        // of this message stops there.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag without a case, including field 1 sent with an unexpected wire type, is
            // stored as an unknown field.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Repeated occurrences of field 1 merge into the same instance instead of replacing
            // it, matching protobuf's rule for embedded messages.
            if (result_ == null) {
              Result = new global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.UserPointsSnapshotDto();
            }
            input.ReadMessage(Result);
            break;
          }
        }
      }
    }

}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public sealed partial class AchievementProductBehaviorGroupDto : pb::IMessage<AchievementProductBehaviorGroupDto>
    , global::System.IEquatable<AchievementProductBehaviorGroupDto>
    , pb::IDeepCloneable<AchievementProductBehaviorGroupDto>
    , pb::IBufferMessage
{
    /// <summary>
    /// Same role as in the response class: unrecognized tags kept for write-back.
    /// </summary>
    private pb::UnknownFieldSet? _unknownFields;

    /// <summary>Field number for the "group_key" field.</summary>
    public const int GroupKeyFieldNumber = 1;

    /// <summary>
    /// Starts empty; the setter rejects null, so the Length checks elsewhere never see null.
    /// </summary>
    private string groupKey_ = "";

    /// <summary>Field number for the "category_key" field.</summary>
    public const int CategoryKeyFieldNumber = 2;

    private string categoryKey_ = "";

    /// <summary>Field number for the "group_order" field.</summary>
    public const int GroupOrderFieldNumber = 3;

    /// <summary>
    /// Zero is the default and is treated as unset, so a real order of 0 is never written.
    /// </summary>
    private int groupOrder_;

    /// <summary>Field number for the "achievement_keys" field.</summary>
    public const int AchievementKeysFieldNumber = 4;

    /// <summary>
    /// Tag 34 is field 4 with wire type 2, (4 &lt;&lt; 3) | 2; each string is written under its own
    /// tag.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_achievementKeys_codec
        = pb::FieldCodec.ForString(34);
    /// <summary>
    /// Readonly and exposed only through a getter, so callers edit the list in place rather than
    /// replacing it.
    /// </summary>
    private readonly pbc::RepeatedField<string> achievementKeys_ = new pbc::RepeatedField<string>();

    /// <summary>
    /// Parser
    /// </summary>
    private static readonly pb::MessageParser<AchievementProductBehaviorGroupDto> _parser = new pb::MessageParser<AchievementProductBehaviorGroupDto>(() => new AchievementProductBehaviorGroupDto());
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<AchievementProductBehaviorGroupDto> Parser { get { return _parser; } }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.AchievementsReflection.Descriptor.MessageTypes[10]; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public AchievementProductBehaviorGroupDto() {
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public AchievementProductBehaviorGroupDto(AchievementProductBehaviorGroupDto other) : this() {
      groupKey_ = other.groupKey_;
      categoryKey_ = other.categoryKey_;
      groupOrder_ = other.groupOrder_;
      // The list is cloned so the copies do not share it; the string elements are immutable, so
      // sharing those references is harmless.
      achievementKeys_ = other.achievementKeys_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public AchievementProductBehaviorGroupDto Clone() {
      return new AchievementProductBehaviorGroupDto(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string GroupKey {
      get { return groupKey_; }
      set {
        // CheckNotNull throws ArgumentNullException on null.
        groupKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string CategoryKey {
      get { return categoryKey_; }
      set {
        categoryKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public int GroupOrder {
      get { return groupOrder_; }
      set {
        groupOrder_ = value;
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pbc::RepeatedField<string> AchievementKeys {
      get { return achievementKeys_; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object? other) {
      return Equals(other as AchievementProductBehaviorGroupDto);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(AchievementProductBehaviorGroupDto? other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // C# string != compares ordinally, so keys differing only in case are unequal.
      if (GroupKey != other.GroupKey) return false;
      if (CategoryKey != other.CategoryKey) return false;
      if (GroupOrder != other.GroupOrder) return false;
      // RepeatedField equality compares elements pairwise in order, so the same keys in a
      // different order make the messages unequal.
      if(!achievementKeys_.Equals(other.achievementKeys_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      int hash = 1;
      // Empty strings and zero are skipped so defaults leave the hash unchanged.
      if (GroupKey.Length != 0) hash ^= GroupKey.GetHashCode();
      if (CategoryKey.Length != 0) hash ^= CategoryKey.GetHashCode();
      if (GroupOrder != 0) hash ^= GroupOrder.GetHashCode();
      // The list is always hashed, even when empty.
      hash ^= achievementKeys_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (GroupKey.Length != 0) {
        // Tags 10 and 18 are fields 1 and 2 as length-delimited; 24 is field 3 as a varint, (3 <<
        // 3) | 0.
        output.WriteRawTag(10);
        output.WriteString(GroupKey);
      }
      if (CategoryKey.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(CategoryKey);
      }
      if (GroupOrder != 0) {
        output.WriteRawTag(24);
        // Negative values are sign-extended to a 10-byte varint, so an order of -1 costs 11 bytes
        // with its tag while 5 costs 2.
        output.WriteInt32(GroupOrder);
      }
      // Writes tag, length and UTF-8 bytes for each element; an empty list writes nothing.
      achievementKeys_.WriteTo(ref output, _repeated_achievementKeys_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      int size = 0;
      if (GroupKey.Length != 0) {
        // One tag byte plus the length varint and UTF-8 bytes; "abc" counts 1 + 1 + 3 = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(GroupKey);
      }
      if (CategoryKey.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CategoryKey);
      }
      if (GroupOrder != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(GroupOrder);
      }
      // Sums tag, length and bytes for each element under the same codec used for writing.
      size += achievementKeys_.CalculateSize(_repeated_achievementKeys_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(AchievementProductBehaviorGroupDto other) {
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so an empty string or zero in other can never clear a
      // value already set here.
      if (other.GroupKey.Length != 0) {
        GroupKey = other.GroupKey;
      }
      if (other.CategoryKey.Length != 0) {
        CategoryKey = other.CategoryKey;
      }
      if (other.GroupOrder != 0) {
        GroupOrder = other.GroupOrder;
      }
      // Appends rather than replaces, so merging the same source twice duplicates its keys.
      achievementKeys_.Add(other.achievementKeys_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A later occurrence of the same field overwrites an earlier one.
            GroupKey = input.ReadString();
            break;
          }
          case 18: {
            CategoryKey = input.ReadString();
            break;
          }
          case 24: {
            GroupOrder = input.ReadInt32();
            break;
          }
          case 34: {
            // Each occurrence of tag 34 appends one string, so keys accumulate in wire order.
            achievementKeys_.AddEntriesFrom(ref input, _repeated_achievementKeys_codec);
            break;
          }
        }
      }
    }

}

#endregion

}

#endregion Designer generated code
