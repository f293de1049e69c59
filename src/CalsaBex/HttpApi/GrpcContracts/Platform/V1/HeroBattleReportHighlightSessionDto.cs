/*
 * Holds one protobuf message with a session identifier, four optional text fields, three 32-bit
 * counters and an optional UTC timestamp, and converts it to and from the protobuf binary wire
 * format. Parsing goes through InternalMergeFrom, which maps each wire tag to a property setter.
 * Writing goes through InternalWriteTo, which emits the same fields in field-number order.
 * CalculateSize must apply the same presence tests as InternalWriteTo so that the computed length
 * matches the bytes written. Fields the parser does not recognise are kept in _unknownFields, and
 * Equals, hashing, size, writing and merging all carry them along, so unknown data survives a
 * parse and re-serialise round trip.
 */
using System;
using System.Runtime.CompilerServices;
using Grpc.Core;
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1 {

  /// <summary>
  /// The debugger shows an instance through ToString, which renders the message as diagnostic JSON
  /// rather than listing raw fields.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class HeroBattleReportHighlightSessionDto : pb::IMessage<HeroBattleReportHighlightSessionDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory creates an empty instance for each parse; the static Parser
    /// property returns it.
    /// </summary>
    private static readonly pb::MessageParser<HeroBattleReportHighlightSessionDto> _parser = new pb::MessageParser<HeroBattleReportHighlightSessionDto>(() => new HeroBattleReportHighlightSessionDto());
    /// <summary>
    /// Stays null until a tag outside fields 1 to 9 is read or merged in; every later use checks
    /// for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<HeroBattleReportHighlightSessionDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this message's descriptor by its position in the message list of the statistics
      // reflection descriptor, so the index must follow the order of messages declared there.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StatisticsReflection.Descriptor.MessageTypes[49]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroBattleReportHighlightSessionDto() {
    }

    /// <summary>
    /// Deep copy: strings are immutable and can be shared, but the timestamp is a mutable message
    /// and is cloned so that changing the copy does not change the source.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroBattleReportHighlightSessionDto(HeroBattleReportHighlightSessionDto other) : this() {
      sessionId_ = other.sessionId_;
      title_ = other.title_;
      sessionCode_ = other.sessionCode_;
      sessionType_ = other.sessionType_;
      proposalName_ = other.proposalName_;
      activityCount_ = other.activityCount_;
      completedAssistanceCount_ = other.completedAssistanceCount_;
      proposalExecutedCount_ = other.proposalExecutedCount_;
      // A null timestamp stays null, so the copy keeps the "not set" state instead of gaining an
      // empty timestamp.
      lastActivityAtUtc_ = other.lastActivityAtUtc_ != null ? other.lastActivityAtUtc_.Clone() : null;
      // Unknown fields are cloned as well, so the copy serialises to the same bytes as the source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroBattleReportHighlightSessionDto Clone() {
      return new HeroBattleReportHighlightSessionDto(this);
    }

    /// <summary>Field number for the "session_id" field.</summary>
    public const int SessionIdFieldNumber = 1;
    /// <summary>
    /// Session id has no presence flag: the empty string is both the default and the "not set"
    /// value, so an empty id is never written to the wire.
    /// </summary>
    private string sessionId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SessionId {
      get { return sessionId_; }
      set {
        // Null is rejected here, so the field always holds a string and the Length checks
        // elsewhere cannot fail on null.
        sessionId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "title" field.</summary>
    public const int TitleFieldNumber = 2;
    private readonly static string TitleDefaultValue = "";

    /// <summary>
    /// Null here means "not set"; the getter still returns the empty default, so callers must use
    /// HasTitle to tell an unset title from an explicitly empty one.
    /// </summary>
    private string title_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Title {
      get { return title_ ?? TitleDefaultValue; }
      set {
        title_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "title" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTitle {
      // True even when the title was set to "", and that set-but-empty value is still written to
      // the wire.
      get { return title_ != null; }
    }
    /// <summary>Clears the value of the "title" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTitle() {
      // After clearing, Title reads as "" again and the field is left out of serialisation,
      // hashing and merging.
      title_ = null;
    }

    /// <summary>Field number for the "session_code" field.</summary>
    public const int SessionCodeFieldNumber = 3;
    private readonly static string SessionCodeDefaultValue = "";

    private string sessionCode_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SessionCode {
      get { return sessionCode_ ?? SessionCodeDefaultValue; }
      set {
        sessionCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "session_code" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSessionCode {
      get { return sessionCode_ != null; }
    }
    /// <summary>Clears the value of the "session_code" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSessionCode() {
      // Same presence pattern as the title: the field is null when unset and reads as the empty
      // default.
      sessionCode_ = null;
    }

    /// <summary>Field number for the "session_type" field.</summary>
    public const int SessionTypeFieldNumber = 4;
    private readonly static string SessionTypeDefaultValue = "";

    private string sessionType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SessionType {
      get { return sessionType_ ?? SessionTypeDefaultValue; }
      set {
        sessionType_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "session_type" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSessionType {
      get { return sessionType_ != null; }
    }
    /// <summary>Clears the value of the "session_type" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSessionType() {
      sessionType_ = null;
    }

    /// <summary>Field number for the "proposal_name" field.</summary>
    public const int ProposalNameFieldNumber = 5;
    private readonly static string ProposalNameDefaultValue = "";

    private string proposalName_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ProposalName {
      get { return proposalName_ ?? ProposalNameDefaultValue; }
      set {
        proposalName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "proposal_name" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasProposalName {
      get { return proposalName_ != null; }
    }
    /// <summary>Clears the value of the "proposal_name" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearProposalName() {
      proposalName_ = null;
    }

    /// <summary>Field number for the "activity_count" field.</summary>
    public const int ActivityCountFieldNumber = 6;
    /// <summary>
    /// The three counters have no presence flag: zero means absent, so setting a counter to 0
    /// cannot be told apart from never setting it.
    /// </summary>
    private int activityCount_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int ActivityCount {
      get { return activityCount_; }
      set {
        activityCount_ = value;
      }
    }

    /// <summary>Field number for the "completed_assistance_count" field.</summary>
    public const int CompletedAssistanceCountFieldNumber = 7;
    private int completedAssistanceCount_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CompletedAssistanceCount {
      get { return completedAssistanceCount_; }
      set {
        completedAssistanceCount_ = value;
      }
    }

    /// <summary>Field number for the "proposal_executed_count" field.</summary>
    public const int ProposalExecutedCountFieldNumber = 8;
    private int proposalExecutedCount_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int ProposalExecutedCount {
      get { return proposalExecutedCount_; }
      set {
        proposalExecutedCount_ = value;
      }
    }

    /// <summary>Field number for the "last_activity_at_utc" field.</summary>
    public const int LastActivityAtUtcFieldNumber = 9;
    /// <summary>
    /// Null means the timestamp is absent; unlike the strings, the getter returns null instead of a
    /// default instance.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp lastActivityAtUtc_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp LastActivityAtUtc {
      get { return lastActivityAtUtc_; }
      set {
        // Assigns the reference as given, without a null check or a copy, so the caller and this
        // message share the same timestamp object.
        lastActivityAtUtc_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // A non-message object or null turns into a null argument, which the typed overload answers
      // with false.
      return Equals(other as HeroBattleReportHighlightSessionDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(HeroBattleReportHighlightSessionDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The string fields are compared through their getters, which return "" when unset.
      if (SessionId != other.SessionId) return false;
      if (Title != other.Title) return false;
      if (SessionCode != other.SessionCode) return false;
      if (SessionType != other.SessionType) return false;
      if (ProposalName != other.ProposalName) return false;
      if (ActivityCount != other.ActivityCount) return false;
      if (CompletedAssistanceCount != other.CompletedAssistanceCount) return false;
      if (ProposalExecutedCount != other.ProposalExecutedCount) return false;
      // object.Equals treats two null timestamps as equal and otherwise uses the timestamp's own
      // value equality.
      if (!object.Equals(LastActivityAtUtc, other.LastActivityAtUtc)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts from 1 and XORs in the hash of each field that would be serialised, so defaulted
      // fields do not change the result.
      int hash = 1;
      if (SessionId.Length != 0) hash ^= SessionId.GetHashCode();
      if (HasTitle) hash ^= Title.GetHashCode();
      if (HasSessionCode) hash ^= SessionCode.GetHashCode();
      if (HasSessionType) hash ^= SessionType.GetHashCode();
      if (HasProposalName) hash ^= ProposalName.GetHashCode();
      if (ActivityCount != 0) hash ^= ActivityCount.GetHashCode();
      if (CompletedAssistanceCount != 0) hash ^= CompletedAssistanceCount.GetHashCode();
      if (ProposalExecutedCount != 0) hash ^= ProposalExecutedCount.GetHashCode();
      // Tested on the backing field, because the public getter could return null.
      if (lastActivityAtUtc_ != null) hash ^= LastActivityAtUtc.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Goes through the buffer-based writer, which then calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag is (field number << 3) | wire type. For example, session_id is field 1 with
      // length-delimited type 2, so (1 << 3) | 2 = 10, and the last-activity timestamp is field 9,
      // giving (9 << 3) | 2 = 74.
      if (SessionId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(SessionId);
      }
      if (HasTitle) {
        output.WriteRawTag(18);
        output.WriteString(Title);
      }
      if (HasSessionCode) {
        output.WriteRawTag(26);
        output.WriteString(SessionCode);
      }
      if (HasSessionType) {
        output.WriteRawTag(34);
        output.WriteString(SessionType);
      }
      if (HasProposalName) {
        output.WriteRawTag(42);
        output.WriteString(ProposalName);
      }
      // Counters use wire type 0 (varint): field 6 gives (6 << 3) | 0 = 48. A negative count is
      // sign-extended by WriteInt32 and takes ten bytes.
      if (ActivityCount != 0) {
        output.WriteRawTag(48);
        output.WriteInt32(ActivityCount);
      }
      if (CompletedAssistanceCount != 0) {
        output.WriteRawTag(56);
        output.WriteInt32(CompletedAssistanceCount);
      }
      if (ProposalExecutedCount != 0) {
        output.WriteRawTag(64);
        output.WriteInt32(ProposalExecutedCount);
      }
      if (lastActivityAtUtc_ != null) {
        // An embedded message is written as its length followed by its bytes, so an empty
        // timestamp still produces a tag and a zero length.
        output.WriteRawTag(74);
        output.WriteMessage(LastActivityAtUtc);
      }
      // Unknown fields are written last, after all the known ones.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (SessionId.Length != 0) {
        // Every field number here is below 16, so each tag takes one byte. For example, SessionId
        // "abc" counts 1 tag byte + 1 length byte + 3 UTF-8 bytes = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SessionId);
      }
      if (HasTitle) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Title);
      }
      if (HasSessionCode) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SessionCode);
      }
      if (HasSessionType) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SessionType);
      }
      if (HasProposalName) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProposalName);
      }
      if (ActivityCount != 0) {
        // Varint size: a count of 150 takes 2 bytes, so it adds 3 with the tag, and any negative
        // value takes 10 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ActivityCount);
      }
      if (CompletedAssistanceCount != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(CompletedAssistanceCount);
      }
      if (ProposalExecutedCount != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ProposalExecutedCount);
      }
      if (lastActivityAtUtc_ != null) {
        // ComputeMessageSize includes the length prefix as well as the timestamp's own bytes.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastActivityAtUtc);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(HeroBattleReportHighlightSessionDto other) {
      // Merging from null does nothing, so there is no need to guard calls.
      if (other == null) {
        return;
      }
      // Only fields present in other overwrite this one. An unset or empty field, or a zero
      // counter, in other leaves the current value in place, so merging cannot reset a field to
      // its default.
      if (other.SessionId.Length != 0) {
        SessionId = other.SessionId;
      }
      if (other.HasTitle) {
        Title = other.Title;
      }
      if (other.HasSessionCode) {
        SessionCode = other.SessionCode;
      }
      if (other.HasSessionType) {
        SessionType = other.SessionType;
      }
      if (other.HasProposalName) {
        ProposalName = other.ProposalName;
      }
      if (other.ActivityCount != 0) {
        ActivityCount = other.ActivityCount;
      }
      if (other.CompletedAssistanceCount != 0) {
        CompletedAssistanceCount = other.CompletedAssistanceCount;
      }
      if (other.ProposalExecutedCount != 0) {
        ProposalExecutedCount = other.ProposalExecutedCount;
      }
      // The timestamp is merged field by field into the existing instance rather than replaced,
      // and a new instance is created first when none exists. This keeps the source's timestamp
      // object from being shared.
      if (other.lastActivityAtUtc_ != null) {
        if (lastActivityAtUtc_ == null) {
          LastActivityAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        LastActivityAtUtc.MergeFrom(other.LastActivityAtUtc);
      }
      // Returns the combined set, which can still be null when neither message has unknown fields.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads fields until the stream ends. Repeated fields are applied in order, so for a scalar
      // field the last occurrence in the input wins.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group. Returning here leaves that tag for the caller that
        // started the group to handle.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch (tag) {
          default:
            // Any tag not listed below, including a known field number arriving with a different
            // wire type, is kept as an unknown field and not dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            SessionId = input.ReadString();
            break;
          }
          case 18: {
            // Reading even an empty string sets HasTitle, so presence survives the round trip.
            Title = input.ReadString();
            break;
          }
          case 26: {
            SessionCode = input.ReadString();
            break;
          }
          case 34: {
            SessionType = input.ReadString();
            break;
          }
          case 42: {
            ProposalName = input.ReadString();
            break;
          }
          case 48: {
            ActivityCount = input.ReadInt32();
            break;
          }
          case 56: {
            CompletedAssistanceCount = input.ReadInt32();
            break;
          }
          case 64: {
            ProposalExecutedCount = input.ReadInt32();
            break;
          }
          case 74: {
            // A repeated timestamp field merges into the instance already there instead of
            // replacing it, in line with protobuf rules for embedded messages.
            if (lastActivityAtUtc_ == null) {
              LastActivityAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            // Reads the length prefix and limits parsing of the timestamp to that many bytes.
            input.ReadMessage(LastActivityAtUtc);
            break;
          }
        }
      }
    }
  }
}
#endregion
