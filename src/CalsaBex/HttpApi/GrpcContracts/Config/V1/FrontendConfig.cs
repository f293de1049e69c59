/*
 * Defines two protobuf message classes. The first is a token-usage reset rule made of an on/off
 * flag, a notification-channels sub-message and an optional sound key. The second is a container
 * of nine optional rule sub-messages, one of which is that reset rule. Writing runs through
 * CalculateSize and InternalWriteTo. Parsing runs through a tag loop in InternalMergeFrom. Both
 * classes follow one pattern: private backing fields, a static Parser, a descriptor looked up in
 * FrontendConfigReflection, a deep Clone, field-wise Equals and GetHashCode, and two MergeFrom
 * overloads. Wire fields the classes do not recognize are kept in _unknownFields, so they survive
 * a parse-and-write round trip.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Config.V1 {
#region Messages
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed partial class FrontendConfigTokenUsageResetRuleDto : pb::IMessage<FrontendConfigTokenUsageResetRuleDto>
    , pb::IBufferMessage
{
  /// <summary>
  /// The parser builds each instance with the parameterless constructor and then fills it through
  /// MergeFrom. Parser.ParseFrom is the usual entry point for decoding this message from bytes or
  /// streams.
  /// </summary>
  private static readonly pb::MessageParser<FrontendConfigTokenUsageResetRuleDto> _parser = new pb::MessageParser<FrontendConfigTokenUsageResetRuleDto>(() => new FrontendConfigTokenUsageResetRuleDto());
  /// <summary>
  /// Holds the wire fields whose tags this class does not recognize. It stays null until such a
  /// field appears, and it is written back out after the known fields, so unrecognized data is not
  /// lost when a message is re-sent.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  public static pb::MessageParser<FrontendConfigTokenUsageResetRuleDto> Parser { get { return _parser; } }

  public static pbr::MessageDescriptor Descriptor {
    // Finds this message by its position in the file descriptor's message list, so the index has
    // to match the descriptor's message order. Reflection-based code, such as the JSON formatting
    // in ToString, depends on this lookup.
    get { return global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigReflection.Descriptor.MessageTypes[41]; }
  }

  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  public FrontendConfigTokenUsageResetRuleDto() {
  }

  /// <summary>
  /// Makes a deep copy: Channels is cloned, so edits to the copy never reach the source. The bool
  /// and the string are immutable, so the copy can share them as they are.
  /// </summary>
  public FrontendConfigTokenUsageResetRuleDto(FrontendConfigTokenUsageResetRuleDto other) : this() {
    enabled_ = other.enabled_;
    channels_ = other.channels_ != null ? other.channels_.Clone() : null;
    soundKey_ = other.soundKey_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  public FrontendConfigTokenUsageResetRuleDto Clone() {
    return new FrontendConfigTokenUsageResetRuleDto(this);
  }

  /// <summary>Field number for the "enabled" field.</summary>
  public const int EnabledFieldNumber = 1;
  /// <summary>
  /// Plain proto3 bool with no presence tracking: false is both the default and "not sent", so a
  /// receiver cannot tell an explicit false from a missing field.
  /// </summary>
  private bool enabled_;
  public bool Enabled {
    get { return enabled_; }
    set {
      enabled_ = value;
    }
  }

  /// <summary>Field number for the "channels" field.</summary>
  public const int ChannelsFieldNumber = 2;
  private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigGlobalNotificationChannelsDto channels_;
  public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigGlobalNotificationChannelsDto Channels {
    get { return channels_; }
    set {
      channels_ = value;
    }
  }

  /// <summary>Field number for the "sound_key" field.</summary>
  public const int SoundKeyFieldNumber = 3;
  /// <summary>
  /// Null here means the field is unset; sound_key tracks presence this way, unlike Enabled.
  /// </summary>
  private string soundKey_;
  public string SoundKey {
    // An unset field reads as SoundKeyDefaultValue rather than null, so callers never see null.
    // Use HasSoundKey to tell an unset key from one set to the default value.
    get { return soundKey_ ?? SoundKeyDefaultValue; }
    set {
      // Passing null throws ArgumentNullException; call ClearSoundKey to unset the field instead.
      soundKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }
  /// <summary>Gets whether the "sound_key" field is set</summary>
  public bool HasSoundKey {
    get { return soundKey_ != null; }
  }
  /// <summary>Clears the value of the "sound_key" field</summary>
  public void ClearSoundKey() {
    // After this call, HasSoundKey is false, the getter returns the default, and the field is left
    // out of serialization and of GetHashCode.
    soundKey_ = null;
  }
  private static readonly string SoundKeyDefaultValue = "";

  /// <summary>
  /// Any argument of another type becomes null through the as cast and compares unequal.
  /// </summary>
  public override bool Equals(object other) {
    return Equals(other as FrontendConfigTokenUsageResetRuleDto);
  }

  /// <summary>
  /// Compares the fields in declaration order and returns at the first difference. Channels uses
  /// object.Equals, so two nulls match, while null never matches a present but empty sub-message.
  /// Unknown fields count too, so two messages that differ only in unrecognized data are unequal.
  /// </summary>
  public bool Equals(FrontendConfigTokenUsageResetRuleDto other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Enabled != other.Enabled) return false;
    if (!object.Equals(Channels, other.Channels)) return false;
    if (SoundKey != other.SoundKey) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each field that is set. Unset fields add nothing, so a
    // fresh instance hashes to 1.
    int hash = 1;
    if (Enabled != false) hash ^= Enabled.GetHashCode();
    if (channels_ != null) hash ^= Channels.GetHashCode();
    if (HasSoundKey) hash ^= SoundKey.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  public override string ToString() {
    // Produces JSON through the descriptor for logging and debugging; the DebuggerDisplay
    // attribute on the class shows the same text.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  /// <summary>
  /// Goes through WriteRawMessage, which ends up in InternalWriteTo below. CalculateSize must agree
  /// byte for byte with what InternalWriteTo emits, because the length prefixes of nested messages
  /// are taken from it.
  /// </summary>
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (Enabled != false) {
      // Tag 8 is the field number shifted left three bits, combined with wire type 0 (varint): (1
      // << 3) | 0 = 8.
      output.WriteRawTag(8);
      output.WriteBool(Enabled);
    }
    if (channels_ != null) {
      // Tag 18 = (2 << 3) | 2, where wire type 2 means length-delimited. WriteMessage writes the
      // sub-message's length before its bytes.
      output.WriteRawTag(18);
      output.WriteMessage(Channels);
    }
    // The check is on HasSoundKey, not on the value. A key explicitly set to the same value as the
    // default is still written; an unset key is not.
    if (HasSoundKey) {
      // Tag 26 = (3 << 3) | 2, a length-delimited string.
      output.WriteRawTag(26);
      output.WriteString(SoundKey);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  public int CalculateSize() {
    int size = 0;
    if (Enabled != false) {
      // One byte for tag 8 plus one byte for the bool varint. For example, Enabled true with
      // nothing else set gives a size of 2.
      size += 1 + 1;
    }
    if (channels_ != null) {
      // One tag byte plus ComputeMessageSize, which covers both the length prefix and the nested
      // body. The tags of field numbers 1 to 15 fit in a single byte.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Channels);
    }
    if (HasSoundKey) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(SoundKey);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  /// <summary>
  /// Merges field by field. A false Enabled in other never overwrites a true here (this true, other
  /// false: the result stays true). Channels is merged recursively rather than replaced. SoundKey
  /// is copied only when other has it set.
  /// </summary>
  public void MergeFrom(FrontendConfigTokenUsageResetRuleDto other) {
    if (other == null) {
      return;
    }
    if (other.Enabled != false) {
      Enabled = other.Enabled;
    }
    if (other.channels_ != null) {
      // Creates an empty target first so the nested MergeFrom has an instance to copy into.
      if (channels_ == null) {
        Channels = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigGlobalNotificationChannelsDto();
      }
      Channels.MergeFrom(other.Channels);
    }
    if (other.HasSoundKey) {
      SoundKey = other.SoundKey;
    }
    // Adds other's unknown fields to this message's set, creating the set if needed.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  /// <summary>
  /// Goes through ReadRawMessage into InternalMergeFrom. Values already present are kept unless the
  /// input overwrites or merges into them.
  /// </summary>
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop. Each tag is (field number <<
    // 3) | wire type.
    while ((tag = input.ReadTag()) != 0) {
    // Low three bits equal to 4 mean wire type 4, which closes an enclosing group. The loop hands
    // control back to the caller instead of reading it as a field.
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    switch(tag) {
        default:
          // Any tag not listed below is stored in _unknownFields rather than rejected. This
          // includes a known field number sent with an unexpected wire type: field 1 sent with
          // wire type 2 gives tag 10, which misses case 8.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          // If field 1 appears more than once, the last value read wins.
          Enabled = input.ReadBool();
          break;
        }
        case 18: {
          // A second field-2 entry in the input merges into the existing Channels instead of
          // replacing it, the same way MergeFrom behaves.
          if (channels_ == null) {
            Channels = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigGlobalNotificationChannelsDto();
          }
          input.ReadMessage(Channels);
          break;
        }
        case 26: {
          // Assigns through the setter, so HasSoundKey becomes true even for a zero-length string
          // on the wire.
          SoundKey = input.ReadString();
          break;
        }
      }
    }
  }

}

[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed partial class FrontendConfigGlobalRulesDto : pb::IMessage<FrontendConfigGlobalRulesDto>
    , pb::IBufferMessage
{
  /// <summary>
  /// Same parser pattern as the reset rule; each instance starts with all nine rules null.
  /// </summary>
  private static readonly pb::MessageParser<FrontendConfigGlobalRulesDto> _parser = new pb::MessageParser<FrontendConfigGlobalRulesDto>(() => new FrontendConfigGlobalRulesDto());
  private pb::UnknownFieldSet _unknownFields;
  public static pb::MessageParser<FrontendConfigGlobalRulesDto> Parser { get { return _parser; } }

  public static pbr::MessageDescriptor Descriptor {
    // Index 42 in the same message list, one after the reset rule's 41; both indexes must match
    // the descriptor's order.
    get { return global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigReflection.Descriptor.MessageTypes[42]; }
  }

  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  public FrontendConfigGlobalRulesDto() {
  }

  /// <summary>
  /// Each of the nine rules is cloned only when present. Null stays null, and the copy shares no
  /// mutable sub-message with the source.
  /// </summary>
  public FrontendConfigGlobalRulesDto(FrontendConfigGlobalRulesDto other) : this() {
    allSessionsStopped_ = other.allSessionsStopped_ != null ? other.allSessionsStopped_.Clone() : null;
    allSessionsIdle_ = other.allSessionsIdle_ != null ? other.allSessionsIdle_.Clone() : null;
    workspaceBecomesActive_ = other.workspaceBecomesActive_ != null ? other.workspaceBecomesActive_.Clone() : null;
    concurrentSessionThreshold_ = other.concurrentSessionThreshold_ != null ? other.concurrentSessionThreshold_.Clone() : null;
    longRunningSession_ = other.longRunningSession_ != null ? other.longRunningSession_.Clone() : null;
    aggregateFailure_ = other.aggregateFailure_ != null ? other.aggregateFailure_.Clone() : null;
    tokenUsageWarning_ = other.tokenUsageWarning_ != null ? other.tokenUsageWarning_.Clone() : null;
    tokenUsageExhausted_ = other.tokenUsageExhausted_ != null ? other.tokenUsageExhausted_.Clone() : null;
    tokenUsageReset_ = other.tokenUsageReset_ != null ? other.tokenUsageReset_.Clone() : null;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  public FrontendConfigGlobalRulesDto Clone() {
    return new FrontendConfigGlobalRulesDto(this);
  }

  /// <summary>Field number for the "all_sessions_stopped" field.</summary>
  public const int AllSessionsStoppedFieldNumber = 1;
  /// <summary>
  /// Every rule field here is a nested message whose presence is marked by null: a null rule is
  /// absent from the wire, skipped by GetHashCode, InternalWriteTo and CalculateSize, and matched
  /// only by another null in Equals.
  /// </summary>
  private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAllSessionsStoppedRuleDto allSessionsStopped_;
  public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAllSessionsStoppedRuleDto AllSessionsStopped {
    get { return allSessionsStopped_; }
    set {
      // The setters accept null, which marks the rule as absent. No copy is made, so the assigned
      // instance stays shared with the caller, and later changes to it show up here.
      allSessionsStopped_ = value;
    }
  }

  /// <summary>Field number for the "all_sessions_idle" field.</summary>
  public const int AllSessionsIdleFieldNumber = 2;
  private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAllSessionsIdleRuleDto allSessionsIdle_;
  public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAllSessionsIdleRuleDto AllSessionsIdle {
    get { return allSessionsIdle_; }
    set {
      allSessionsIdle_ = value;
    }
  }

  /// <summary>Field number for the "workspace_becomes_active" field.</summary>
  public const int WorkspaceBecomesActiveFieldNumber = 3;
  private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigWorkspaceBecomesActiveRuleDto workspaceBecomesActive_;
  public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigWorkspaceBecomesActiveRuleDto WorkspaceBecomesActive {
    get { return workspaceBecomesActive_; }
    set {
      workspaceBecomesActive_ = value;
    }
  }

  /// <summary>Field number for the "concurrent_session_threshold" field.</summary>
  public const int ConcurrentSessionThresholdFieldNumber = 4;
  private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigConcurrentSessionThresholdRuleDto concurrentSessionThreshold_;
  public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigConcurrentSessionThresholdRuleDto ConcurrentSessionThreshold {
    get { return concurrentSessionThreshold_; }
    set {
      concurrentSessionThreshold_ = value;
    }
  }

  /// <summary>Field number for the "long_running_session" field.</summary>
  public const int LongRunningSessionFieldNumber = 5;
  private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigLongRunningSessionRuleDto longRunningSession_;
  public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigLongRunningSessionRuleDto LongRunningSession {
    get { return longRunningSession_; }
    set {
      longRunningSession_ = value;
    }
  }

  /// <summary>Field number for the "aggregate_failure" field.</summary>
  public const int AggregateFailureFieldNumber = 6;
  private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAggregateFailureRuleDto aggregateFailure_;
  public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAggregateFailureRuleDto AggregateFailure {
    get { return aggregateFailure_; }
    set {
      aggregateFailure_ = value;
    }
  }

  /// <summary>Field number for the "token_usage_warning" field.</summary>
  public const int TokenUsageWarningFieldNumber = 7;
  private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageWarningRuleDto tokenUsageWarning_;
  public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageWarningRuleDto TokenUsageWarning {
    get { return tokenUsageWarning_; }
    set {
      tokenUsageWarning_ = value;
    }
  }

  /// <summary>Field number for the "token_usage_exhausted" field.</summary>
  public const int TokenUsageExhaustedFieldNumber = 8;
  private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageExhaustedRuleDto tokenUsageExhausted_;
  public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageExhaustedRuleDto TokenUsageExhausted {
    get { return tokenUsageExhausted_; }
    set {
      tokenUsageExhausted_ = value;
    }
  }

  /// <summary>Field number for the "token_usage_reset" field.</summary>
  public const int TokenUsageResetFieldNumber = 9;
  private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageResetRuleDto tokenUsageReset_;
  public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageResetRuleDto TokenUsageReset {
    get { return tokenUsageReset_; }
    set {
      tokenUsageReset_ = value;
    }
  }

  public override bool Equals(object other) {
    return Equals(other as FrontendConfigGlobalRulesDto);
  }

  /// <summary>
  /// Compares the nine rules in field order with object.Equals. Two absent rules match, but an
  /// absent rule never equals one that is present and empty.
  /// </summary>
  public bool Equals(FrontendConfigGlobalRulesDto other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (!object.Equals(AllSessionsStopped, other.AllSessionsStopped)) return false;
    if (!object.Equals(AllSessionsIdle, other.AllSessionsIdle)) return false;
    if (!object.Equals(WorkspaceBecomesActive, other.WorkspaceBecomesActive)) return false;
    if (!object.Equals(ConcurrentSessionThreshold, other.ConcurrentSessionThreshold)) return false;
    if (!object.Equals(LongRunningSession, other.LongRunningSession)) return false;
    if (!object.Equals(AggregateFailure, other.AggregateFailure)) return false;
    if (!object.Equals(TokenUsageWarning, other.TokenUsageWarning)) return false;
    if (!object.Equals(TokenUsageExhausted, other.TokenUsageExhausted)) return false;
    if (!object.Equals(TokenUsageReset, other.TokenUsageReset)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  public override int GetHashCode() {
    int hash = 1;
    // XORs in the hash of each present rule; absent rules leave the value unchanged, so an empty
    // container hashes to 1.
    if (allSessionsStopped_ != null) hash ^= AllSessionsStopped.GetHashCode();
    if (allSessionsIdle_ != null) hash ^= AllSessionsIdle.GetHashCode();
    if (workspaceBecomesActive_ != null) hash ^= WorkspaceBecomesActive.GetHashCode();
    if (concurrentSessionThreshold_ != null) hash ^= ConcurrentSessionThreshold.GetHashCode();
    if (longRunningSession_ != null) hash ^= LongRunningSession.GetHashCode();
    if (aggregateFailure_ != null) hash ^= AggregateFailure.GetHashCode();
    if (tokenUsageWarning_ != null) hash ^= TokenUsageWarning.GetHashCode();
    if (tokenUsageExhausted_ != null) hash ^= TokenUsageExhausted.GetHashCode();
    if (tokenUsageReset_ != null) hash ^= TokenUsageReset.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Every rule is length-delimited, so each tag is (field << 3) | 2: field 1 gives 10, field 2
    // gives 18, and so on up to field 9, which gives 74. Rules are written in ascending
    // field-number order.
    if (allSessionsStopped_ != null) {
      output.WriteRawTag(10);
      output.WriteMessage(AllSessionsStopped);
    }
    if (allSessionsIdle_ != null) {
      output.WriteRawTag(18);
      output.WriteMessage(AllSessionsIdle);
    }
    if (workspaceBecomesActive_ != null) {
      output.WriteRawTag(26);
      output.WriteMessage(WorkspaceBecomesActive);
    }
    if (concurrentSessionThreshold_ != null) {
      output.WriteRawTag(34);
      output.WriteMessage(ConcurrentSessionThreshold);
    }
    if (longRunningSession_ != null) {
      output.WriteRawTag(42);
      output.WriteMessage(LongRunningSession);
    }
    if (aggregateFailure_ != null) {
      output.WriteRawTag(50);
      output.WriteMessage(AggregateFailure);
    }
    if (tokenUsageWarning_ != null) {
      output.WriteRawTag(58);
      output.WriteMessage(TokenUsageWarning);
    }
    if (tokenUsageExhausted_ != null) {
      output.WriteRawTag(66);
      output.WriteMessage(TokenUsageExhausted);
    }
    if (tokenUsageReset_ != null) {
      output.WriteRawTag(74);
      output.WriteMessage(TokenUsageReset);
    }
    // Unknown fields are written last, after all nine rules.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  public int CalculateSize() {
    int size = 0;
    if (allSessionsStopped_ != null) {
      // Each present rule costs one tag byte, since field numbers 1 to 9 all stay below 16, plus
      // the length-prefixed body from ComputeMessageSize.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(AllSessionsStopped);
    }
    if (allSessionsIdle_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(AllSessionsIdle);
    }
    if (workspaceBecomesActive_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(WorkspaceBecomesActive);
    }
    if (concurrentSessionThreshold_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(ConcurrentSessionThreshold);
    }
    if (longRunningSession_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(LongRunningSession);
    }
    if (aggregateFailure_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(AggregateFailure);
    }
    if (tokenUsageWarning_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TokenUsageWarning);
    }
    if (tokenUsageExhausted_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TokenUsageExhausted);
    }
    if (tokenUsageReset_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TokenUsageReset);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  /// <summary>
  /// Merges each rule recursively. A rule present only in other becomes a fresh instance merged
  /// from it. A rule absent in other leaves this one's copy untouched, so MergeFrom can add or
  /// update rules but never remove one.
  /// </summary>
  public void MergeFrom(FrontendConfigGlobalRulesDto other) {
    if (other == null) {
      return;
    }
    if (other.allSessionsStopped_ != null) {
      // Creates an empty rule as the merge target; the same step repeats for each of the nine
      // fields below.
      if (allSessionsStopped_ == null) {
        AllSessionsStopped = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAllSessionsStoppedRuleDto();
      }
      AllSessionsStopped.MergeFrom(other.AllSessionsStopped);
    }
    if (other.allSessionsIdle_ != null) {
      if (allSessionsIdle_ == null) {
        AllSessionsIdle = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAllSessionsIdleRuleDto();
      }
      AllSessionsIdle.MergeFrom(other.AllSessionsIdle);
    }
    if (other.workspaceBecomesActive_ != null) {
      if (workspaceBecomesActive_ == null) {
        WorkspaceBecomesActive = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigWorkspaceBecomesActiveRuleDto();
      }
      WorkspaceBecomesActive.MergeFrom(other.WorkspaceBecomesActive);
    }
    if (other.concurrentSessionThreshold_ != null) {
      if (concurrentSessionThreshold_ == null) {
        ConcurrentSessionThreshold = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigConcurrentSessionThresholdRuleDto();
      }
      ConcurrentSessionThreshold.MergeFrom(other.ConcurrentSessionThreshold);
    }
    if (other.longRunningSession_ != null) {
      if (longRunningSession_ == null) {
        LongRunningSession = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigLongRunningSessionRuleDto();
      }
      LongRunningSession.MergeFrom(other.LongRunningSession);
    }
    if (other.aggregateFailure_ != null) {
      if (aggregateFailure_ == null) {
        AggregateFailure = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAggregateFailureRuleDto();
      }
      AggregateFailure.MergeFrom(other.AggregateFailure);
    }
    if (other.tokenUsageWarning_ != null) {
      if (tokenUsageWarning_ == null) {
        TokenUsageWarning = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageWarningRuleDto();
      }
      TokenUsageWarning.MergeFrom(other.TokenUsageWarning);
    }
    if (other.tokenUsageExhausted_ != null) {
      if (tokenUsageExhausted_ == null) {
        TokenUsageExhausted = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageExhaustedRuleDto();
      }
      TokenUsageExhausted.MergeFrom(other.TokenUsageExhausted);
    }
    if (other.tokenUsageReset_ != null) {
      if (tokenUsageReset_ == null) {
        TokenUsageReset = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageResetRuleDto();
      }
      TokenUsageReset.MergeFrom(other.TokenUsageReset);
    }
    // Keeps the unknown fields from both messages.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  /// <summary>
  /// Same tag loop as the reset rule's parser, with one case per rule. ReadMessage reads each
  /// nested rule within the bounds of its length prefix.
  /// </summary>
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
        // Tag 10 = (1 << 3) | 2. A rule that appears twice in the input is merged into the
        // instance built the first time, not replaced.
        case 10: {
          if (allSessionsStopped_ == null) {
            AllSessionsStopped = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAllSessionsStoppedRuleDto();
          }
          input.ReadMessage(AllSessionsStopped);
          break;
        }
        case 18: {
          if (allSessionsIdle_ == null) {
            AllSessionsIdle = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAllSessionsIdleRuleDto();
          }
          input.ReadMessage(AllSessionsIdle);
          break;
        }
        case 26: {
          if (workspaceBecomesActive_ == null) {
            WorkspaceBecomesActive = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigWorkspaceBecomesActiveRuleDto();
          }
          input.ReadMessage(WorkspaceBecomesActive);
          break;
        }
        case 34: {
          if (concurrentSessionThreshold_ == null) {
            ConcurrentSessionThreshold = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigConcurrentSessionThresholdRuleDto();
          }
          input.ReadMessage(ConcurrentSessionThreshold);
          break;
        }
        case 42: {
          if (longRunningSession_ == null) {
            LongRunningSession = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigLongRunningSessionRuleDto();
          }
          input.ReadMessage(LongRunningSession);
          break;
        }
        case 50: {
          if (aggregateFailure_ == null) {
            AggregateFailure = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAggregateFailureRuleDto();
          }
          input.ReadMessage(AggregateFailure);
          break;
        }
        case 58: {
          if (tokenUsageWarning_ == null) {
            TokenUsageWarning = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageWarningRuleDto();
          }
          input.ReadMessage(TokenUsageWarning);
          break;
        }
        case 66: {
          if (tokenUsageExhausted_ == null) {
            TokenUsageExhausted = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageExhaustedRuleDto();
          }
          input.ReadMessage(TokenUsageExhausted);
          break;
        }
        // Tag 74 = (9 << 3) | 2. The nested bytes are parsed by
        // FrontendConfigTokenUsageResetRuleDto's InternalMergeFrom above.
        case 74: {
          if (tokenUsageReset_ == null) {
            TokenUsageReset = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigTokenUsageResetRuleDto();
          }
          input.ReadMessage(TokenUsageReset);
          break;
        }
      }
    }
  }

}

#endregion

}

#endregion Designer generated code
