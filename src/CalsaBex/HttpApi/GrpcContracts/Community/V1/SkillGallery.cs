#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Community.V1 {

  #region Messages
  /// <summary>
  /// Public discovery response for the repository-source entry.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class SkillGalleryRepositoryDiscoveryDto : pb::IMessage<SkillGalleryRepositoryDiscoveryDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One parser is shared by every caller. Its factory builds an empty message that parsing then
    /// fills through MergeFrom, so each parse starts from the defaults declared below.
    /// </summary>
    private static readonly pb::MessageParser<SkillGalleryRepositoryDiscoveryDto> _parser = new pb::MessageParser<SkillGalleryRepositoryDiscoveryDto>(() => new SkillGalleryRepositoryDiscoveryDto());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<SkillGalleryRepositoryDiscoveryDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this message's descriptor by position 40 in the file descriptor's message list.
      // The index has to follow the message order of the schema, or reflection and JSON formatting
      // get the wrong descriptor.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SkillGalleryReflection.Descriptor.MessageTypes[40]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Holds fields read from the wire whose tags this class does not recognize. It stays null
    /// until the first such field arrives, and it is written back out after the known fields so a
    /// parse-then-write round trip keeps them.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SkillGalleryRepositoryDiscoveryDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SkillGalleryRepositoryDiscoveryDto(SkillGalleryRepositoryDiscoveryDto other) : this() {
      // Copies the backing fields rather than the properties, so an optional field that is null
      // stays unset in the copy instead of becoming "". Strings are immutable, so sharing their
      // references is enough.
      mode_ = other.mode_;
      requestedQuery_ = other.requestedQuery_;
      normalizedSource_ = other.normalizedSource_;
      repositoryUrl_ = other.repositoryUrl_;
      outcome_ = other.outcome_;
      errorCode_ = other.errorCode_;
      message_ = other.message_;
      // Unknown fields go through UnknownFieldSet.Clone instead of sharing the same set object
      // with the source message.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SkillGalleryRepositoryDiscoveryDto Clone() {
      // Returns a separate message built by the copy constructor, so later setter calls on either
      // message do not affect the other.
      return new SkillGalleryRepositoryDiscoveryDto(this);
    }

    /// <summary>Field number for the "mode" field.</summary>
    public const int ModeFieldNumber = 1;
    /// <summary>
    /// Mode has no presence tracking: "" is both its default and its unset state, so a message
    /// whose Mode is "" writes nothing for field 1.
    /// </summary>
    private string mode_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Mode {
      get { return mode_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, so Mode returns to its unset state
        // only by assigning "". Every string setter in this file follows the same rule.
        mode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "requested_query" field.</summary>
    public const int RequestedQueryFieldNumber = 2;
    /// <summary>
    /// The getter returns this while the field is unset, so readers see "" and never null. Presence
    /// is tracked separately by whether the backing field is null.
    /// </summary>
    private readonly static string RequestedQueryDefaultValue = "";

    /// <summary>
    /// Null means never set or cleared. An assigned "" still counts as present and is serialized as
    /// tag 18 followed by a zero length.
    /// </summary>
    private string requestedQuery_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RequestedQuery {
      get { return requestedQuery_ ?? RequestedQueryDefaultValue; }
      set {
        requestedQuery_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "requested_query" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasRequestedQuery {
      // Checks the backing field rather than the getter, because the getter maps null to "" and
      // would hide the difference.
      get { return requestedQuery_ != null; }
    }
    /// <summary>Clears the value of the "requested_query" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearRequestedQuery() {
      // Resetting to null drops field 2 from serialization, size and merging. Equals still
      // compares it through the getter, so a cleared field and one set to "" compare equal.
      requestedQuery_ = null;
    }

    /// <summary>Field number for the "normalized_source" field.</summary>
    public const int NormalizedSourceFieldNumber = 3;
    private readonly static string NormalizedSourceDefaultValue = "";

    /// <summary>
    /// Has the same presence rules as RequestedQuery: null when unset, and written whenever
    /// assigned, even when empty.
    /// </summary>
    private string normalizedSource_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string NormalizedSource {
      get { return normalizedSource_ ?? NormalizedSourceDefaultValue; }
      set {
        normalizedSource_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "normalized_source" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasNormalizedSource {
      get { return normalizedSource_ != null; }
    }
    /// <summary>Clears the value of the "normalized_source" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearNormalizedSource() {
      normalizedSource_ = null;
    }

    /// <summary>Field number for the "repository_url" field.</summary>
    public const int RepositoryUrlFieldNumber = 4;
    private readonly static string RepositoryUrlDefaultValue = "";

    /// <summary>
    /// RepositoryUrl keeps its own presence, independent of NormalizedSource. Either field can be
    /// present without the other.
    /// </summary>
    private string repositoryUrl_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RepositoryUrl {
      get { return repositoryUrl_ ?? RepositoryUrlDefaultValue; }
      set {
        repositoryUrl_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "repository_url" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasRepositoryUrl {
      get { return repositoryUrl_ != null; }
    }
    /// <summary>Clears the value of the "repository_url" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearRepositoryUrl() {
      repositoryUrl_ = null;
    }

    /// <summary>Field number for the "outcome" field.</summary>
    public const int OutcomeFieldNumber = 5;
    /// <summary>
    /// Outcome works like Mode and has no presence: only a non-empty value is written as field 5,
    /// and one that is missing reads back as "".
    /// </summary>
    private string outcome_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Outcome {
      get { return outcome_; }
      set {
        outcome_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "error_code" field.</summary>
    public const int ErrorCodeFieldNumber = 6;
    private readonly static string ErrorCodeDefaultValue = "";

    /// <summary>
    /// Optional like the other nullable strings. HasErrorCode tells an explicitly empty error code
    /// apart from one that was never sent.
    /// </summary>
    private string errorCode_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ErrorCode {
      get { return errorCode_ ?? ErrorCodeDefaultValue; }
      set {
        errorCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "error_code" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasErrorCode {
      get { return errorCode_ != null; }
    }
    /// <summary>Clears the value of the "error_code" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearErrorCode() {
      errorCode_ = null;
    }

    /// <summary>Field number for the "message" field.</summary>
    public const int MessageFieldNumber = 7;
    private readonly static string MessageDefaultValue = "";

    /// <summary>
    /// Message is the last optional string, field 7, and uses tag 58 on the wire.
    /// </summary>
    private string message_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Message {
      get { return message_ ?? MessageDefaultValue; }
      set {
        message_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "message" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMessage {
      get { return message_ != null; }
    }
    /// <summary>Clears the value of the "message" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMessage() {
      message_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast yields null for a null argument or any other type, and the typed overload
      // rejects null, so comparing against a different type returns false.
      return Equals(other as SkillGalleryRepositoryDiscoveryDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(SkillGalleryRepositoryDiscoveryDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares through the getters, so each optional string counts as "" when unset. The !=
      // operator on strings is an ordinal, case-sensitive comparison.
      if (Mode != other.Mode) return false;
      if (RequestedQuery != other.RequestedQuery) return false;
      if (NormalizedSource != other.NormalizedSource) return false;
      if (RepositoryUrl != other.RepositoryUrl) return false;
      if (Outcome != other.Outcome) return false;
      if (ErrorCode != other.ErrorCode) return false;
      if (Message != other.Message) return false;
      // Unknown fields take part in equality, so two messages with the same known fields but
      // different unrecognized data are not equal. The static Equals also handles either side
      // being null.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each field that is counted.
      int hash = 1;
      // Mode and Outcome count only when non-empty, and the optional strings count whenever they
      // are present. These are the same conditions InternalWriteTo uses.
      if (Mode.Length != 0) hash ^= Mode.GetHashCode();
      if (HasRequestedQuery) hash ^= RequestedQuery.GetHashCode();
      if (HasNormalizedSource) hash ^= NormalizedSource.GetHashCode();
      if (HasRepositoryUrl) hash ^= RepositoryUrl.GetHashCode();
      if (Outcome.Length != 0) hash ^= Outcome.GetHashCode();
      if (HasErrorCode) hash ^= ErrorCode.GetHashCode();
      if (HasMessage) hash ^= Message.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON text for diagnostics. The DebuggerDisplay attribute on the
      // class shows this string in the debugger.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Delegates to the buffer-based writer, which calls InternalWriteTo below with a write
      // context over this stream.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order. Each tag is the field number shifted left three
      // bits, OR'd with wire type 2 (length-delimited). For example, Mode is (1 << 3) | 2 = 10 and
      // Message is (7 << 3) | 2 = 58.
      if (Mode.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Mode);
      }
      // Presence decides, not content: a RequestedQuery set to "" is still written as tag 18
      // followed by a zero length byte.
      if (HasRequestedQuery) {
        output.WriteRawTag(18);
        output.WriteString(RequestedQuery);
      }
      if (HasNormalizedSource) {
        output.WriteRawTag(26);
        output.WriteString(NormalizedSource);
      }
      if (HasRepositoryUrl) {
        output.WriteRawTag(34);
        output.WriteString(RepositoryUrl);
      }
      if (Outcome.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(Outcome);
      }
      if (HasErrorCode) {
        output.WriteRawTag(50);
        output.WriteString(ErrorCode);
      }
      if (HasMessage) {
        output.WriteRawTag(58);
        output.WriteString(Message);
      }
      // Unrecognized fields kept from parsing are appended after all known fields.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Has to mirror InternalWriteTo condition for condition. Otherwise the length prefix used
      // when this message is nested or framed disagrees with the bytes actually written.
      int size = 0;
      if (Mode.Length != 0) {
        // One byte covers the tag, because field numbers 1 to 15 fit in a single tag byte.
        // ComputeStringSize adds the length varint and the UTF-8 bytes, so Mode "abc" gives 1 + 1
        // + 3 = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Mode);
      }
      if (HasRequestedQuery) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RequestedQuery);
      }
      if (HasNormalizedSource) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(NormalizedSource);
      }
      if (HasRepositoryUrl) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RepositoryUrl);
      }
      if (Outcome.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Outcome);
      }
      if (HasErrorCode) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ErrorCode);
      }
      if (HasMessage) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Message);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(SkillGalleryRepositoryDiscoveryDto other) {
      // A null source is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // Only values that are set overwrite this message. An empty Mode or an unset optional field
      // in other leaves the current value alone, so merging can never clear a field.
      if (other.Mode.Length != 0) {
        Mode = other.Mode;
      }
      if (other.HasRequestedQuery) {
        RequestedQuery = other.RequestedQuery;
      }
      if (other.HasNormalizedSource) {
        NormalizedSource = other.NormalizedSource;
      }
      if (other.HasRepositoryUrl) {
        RepositoryUrl = other.RepositoryUrl;
      }
      if (other.Outcome.Length != 0) {
        Outcome = other.Outcome;
      }
      if (other.HasErrorCode) {
        ErrorCode = other.ErrorCode;
      }
      if (other.HasMessage) {
        Message = other.Message;
      }
      // Combines the unknown fields of both messages instead of replacing this message's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads through the buffer-based parser, which drives InternalMergeFrom. Parsing merges into
      // the existing values rather than resetting them first.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of a tag are the wire type. Wire type 4 marks an end-group tag, which
      // closes an enclosing group, so reading this message stops there.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // Tags that match no case fall to the default branch and are kept as unknown fields instead
      // of failing. This includes a known field number sent with an unexpected wire type, such as
      // tag 8 for field 1 as a varint.
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // When a tag appears more than once, each read overwrites the previous value, so the
            // last occurrence wins.
            Mode = input.ReadString();
            break;
          }
          case 18: {
            // Any value read here, even "", marks RequestedQuery as present, because the setter
            // stores a non-null string.
            RequestedQuery = input.ReadString();
            break;
          }
          case 26: {
            NormalizedSource = input.ReadString();
            break;
          }
          case 34: {
            RepositoryUrl = input.ReadString();
            break;
          }
          case 42: {
            Outcome = input.ReadString();
            break;
          }
          case 50: {
            ErrorCode = input.ReadString();
            break;
          }
          case 58: {
            Message = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Public trust summary projected alongside a skill result.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class TrustedSkillProviderTrustSummaryDto : pb::IMessage<TrustedSkillProviderTrustSummaryDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The shared parser for trust summaries. Its factory starts each parse from an empty message.
    /// </summary>
    private static readonly pb::MessageParser<TrustedSkillProviderTrustSummaryDto> _parser = new pb::MessageParser<TrustedSkillProviderTrustSummaryDto>(() => new TrustedSkillProviderTrustSummaryDto());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<TrustedSkillProviderTrustSummaryDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Position 41 in the same descriptor list, right after the discovery message at 40. It must
      // follow the schema's message order in the same way.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SkillGalleryReflection.Descriptor.MessageTypes[41]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Unrecognized wire fields are kept here, null until the first one is read.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TrustedSkillProviderTrustSummaryDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TrustedSkillProviderTrustSummaryDto(TrustedSkillProviderTrustSummaryDto other) : this() {
      // The copy keeps both optional rule fields null when they are unset in the source. IsPreset
      // is a value type and is copied directly.
      providerId_ = other.providerId_;
      displayName_ = other.displayName_;
      badgeLabel_ = other.badgeLabel_;
      matchedRuleType_ = other.matchedRuleType_;
      matchedRuleValue_ = other.matchedRuleValue_;
      isPreset_ = other.isPreset_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TrustedSkillProviderTrustSummaryDto Clone() {
      return new TrustedSkillProviderTrustSummaryDto(this);
    }

    /// <summary>Field number for the "provider_id" field.</summary>
    public const int ProviderIdFieldNumber = 1;
    /// <summary>
    /// ProviderId, DisplayName and BadgeLabel have no presence tracking. For each, "" is both the
    /// default and the unset state, and the field is written only when non-empty.
    /// </summary>
    private string providerId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ProviderId {
      get { return providerId_; }
      set {
        providerId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "display_name" field.</summary>
    public const int DisplayNameFieldNumber = 2;
    private string displayName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string DisplayName {
      get { return displayName_; }
      set {
        displayName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "badge_label" field.</summary>
    public const int BadgeLabelFieldNumber = 3;
    private string badgeLabel_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string BadgeLabel {
      get { return badgeLabel_; }
      set {
        badgeLabel_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "matched_rule_type" field.</summary>
    public const int MatchedRuleTypeFieldNumber = 4;
    private readonly static string MatchedRuleTypeDefaultValue = "";

    /// <summary>
    /// Null means unset. HasMatchedRuleType tells an explicitly empty rule type apart from one that
    /// was never sent, while the getter still returns "" for both.
    /// </summary>
    private string matchedRuleType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string MatchedRuleType {
      get { return matchedRuleType_ ?? MatchedRuleTypeDefaultValue; }
      set {
        matchedRuleType_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "matched_rule_type" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMatchedRuleType {
      get { return matchedRuleType_ != null; }
    }
    /// <summary>Clears the value of the "matched_rule_type" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMatchedRuleType() {
      matchedRuleType_ = null;
    }

    /// <summary>Field number for the "matched_rule_value" field.</summary>
    public const int MatchedRuleValueFieldNumber = 5;
    private readonly static string MatchedRuleValueDefaultValue = "";

    /// <summary>
    /// Tracked independently of MatchedRuleType, so either field can be present without the other.
    /// </summary>
    private string matchedRuleValue_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string MatchedRuleValue {
      get { return matchedRuleValue_ ?? MatchedRuleValueDefaultValue; }
      set {
        matchedRuleValue_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "matched_rule_value" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMatchedRuleValue {
      get { return matchedRuleValue_ != null; }
    }
    /// <summary>Clears the value of the "matched_rule_value" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMatchedRuleValue() {
      matchedRuleValue_ = null;
    }

    /// <summary>Field number for the "is_preset" field.</summary>
    public const int IsPresetFieldNumber = 6;
    /// <summary>
    /// A plain bool: false is the default and is never written, so false and absent cannot be told
    /// apart on the wire.
    /// </summary>
    private bool isPreset_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsPreset {
      get { return isPreset_; }
      set {
        isPreset_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as TrustedSkillProviderTrustSummaryDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(TrustedSkillProviderTrustSummaryDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ProviderId != other.ProviderId) return false;
      if (DisplayName != other.DisplayName) return false;
      if (BadgeLabel != other.BadgeLabel) return false;
      if (MatchedRuleType != other.MatchedRuleType) return false;
      if (MatchedRuleValue != other.MatchedRuleValue) return false;
      // IsPreset is compared by value. The optional rule strings are compared through their
      // getters, as in the discovery message.
      if (IsPreset != other.IsPreset) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (ProviderId.Length != 0) hash ^= ProviderId.GetHashCode();
      if (DisplayName.Length != 0) hash ^= DisplayName.GetHashCode();
      if (BadgeLabel.Length != 0) hash ^= BadgeLabel.GetHashCode();
      if (HasMatchedRuleType) hash ^= MatchedRuleType.GetHashCode();
      if (HasMatchedRuleValue) hash ^= MatchedRuleValue.GetHashCode();
      // A false IsPreset leaves the hash unchanged, matching its omission from the wire. A true
      // value XORs in the hash of true.
      if (IsPreset != false) hash ^= IsPreset.GetHashCode();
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
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (ProviderId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ProviderId);
      }
      if (DisplayName.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(DisplayName);
      }
      if (BadgeLabel.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(BadgeLabel);
      }
      if (HasMatchedRuleType) {
        output.WriteRawTag(34);
        output.WriteString(MatchedRuleType);
      }
      if (HasMatchedRuleValue) {
        output.WriteRawTag(42);
        output.WriteString(MatchedRuleValue);
      }
      if (IsPreset != false) {
        // Tag 48 is (6 << 3) | 0. Wire type 0 is a varint, and a bool is written as a single
        // varint byte.
        output.WriteRawTag(48);
        output.WriteBool(IsPreset);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (ProviderId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProviderId);
      }
      if (DisplayName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DisplayName);
      }
      if (BadgeLabel.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(BadgeLabel);
      }
      if (HasMatchedRuleType) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(MatchedRuleType);
      }
      if (HasMatchedRuleValue) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(MatchedRuleValue);
      }
      if (IsPreset != false) {
        // One tag byte plus one value byte, because a true bool always encodes as the single byte
        // 1.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(TrustedSkillProviderTrustSummaryDto other) {
      if (other == null) {
        return;
      }
      if (other.ProviderId.Length != 0) {
        ProviderId = other.ProviderId;
      }
      if (other.DisplayName.Length != 0) {
        DisplayName = other.DisplayName;
      }
      if (other.BadgeLabel.Length != 0) {
        BadgeLabel = other.BadgeLabel;
      }
      if (other.HasMatchedRuleType) {
        MatchedRuleType = other.MatchedRuleType;
      }
      if (other.HasMatchedRuleValue) {
        MatchedRuleValue = other.MatchedRuleValue;
      }
      // Only a true IsPreset carries over, so merging a message whose IsPreset is false never
      // turns this message's true back to false.
      if (other.IsPreset != false) {
        IsPreset = other.IsPreset;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits equal to 4 mean an end-group tag. Reading stops there and leaves the
      // remaining input to the enclosing reader.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // Tags not listed below, including field numbers that arrive with the wrong wire type, are
      // stored as unknown fields rather than rejected.
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            ProviderId = input.ReadString();
            break;
          }
          case 18: {
            DisplayName = input.ReadString();
            break;
          }
          case 26: {
            BadgeLabel = input.ReadString();
            break;
          }
          case 34: {
            MatchedRuleType = input.ReadString();
            break;
          }
          case 42: {
            MatchedRuleValue = input.ReadString();
            break;
          }
          case 48: {
            // ReadBool reads a varint and treats any nonzero value as true. A repeated tag 48
            // overwrites the earlier value.
            IsPreset = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
