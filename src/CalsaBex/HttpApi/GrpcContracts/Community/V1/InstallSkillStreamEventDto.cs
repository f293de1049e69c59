/*
 * Defines the protobuf message for one event in a skill install stream. It has fifteen fields:
 * fourteen strings and a Timestamp for when the event occurred. Bytes come in through Parser or
 * MergeFrom(CodedInputStream), which route into InternalMergeFrom, and go out through WriteTo,
 * which routes into InternalWriteTo; CalculateSize must agree condition for condition with what
 * InternalWriteTo emits. Five string fields treat an empty value as absent, while nine others
 * track explicit presence through a null backing field with matching Has and Clear members. Tags
 * the schema does not know are kept in _unknownFields, so a parse-then-write round trip preserves
 * them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Community.V1 {
#region Messages
/// <summary>
/// Skill install stream event DTO.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class InstallSkillStreamEventDto : pb::IMessage<InstallSkillStreamEventDto>
    , pb::IBufferMessage
{
    /// <summary>
    /// The parser builds each message from this factory, starting from a fresh default instance and
    /// merging the input into it, so parsed messages never share field state with one another.
    /// </summary>
    private static readonly pb::MessageParser<InstallSkillStreamEventDto> _parser = new pb::MessageParser<InstallSkillStreamEventDto>(() => new InstallSkillStreamEventDto());
    /// <summary>
    /// Holds wire fields whose tags this type does not recognise and stays null until the first one
    /// arrives. Equals, GetHashCode, CalculateSize, InternalWriteTo and both merge paths all take
    /// it into account, so unrecognised data survives copying and re-serialising.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<InstallSkillStreamEventDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 selects the third message type in the file descriptor exposed by
      // SkillInstallStreamReflection, so the index is tied to the order of messages in that
      // descriptor.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SkillInstallStreamReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Leaves the five empty-means-absent strings at "" and every presence-tracked string, along
    /// with OccurredAt, at null (unset).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public InstallSkillStreamEventDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public InstallSkillStreamEventDto(InstallSkillStreamEventDto other) : this() {
      // Copies the backing fields rather than the properties so null presence state carries over:
      // a field cleared in other stays unset here instead of turning into a set "". Strings are
      // immutable, so sharing their references is harmless.
      eventType_ = other.eventType_;
      skillId_ = other.skillId_;
      source_ = other.source_;
      skillSlug_ = other.skillSlug_;
      normalizedSkillKey_ = other.normalizedSkillKey_;
      installReference_ = other.installReference_;
      commandPreview_ = other.commandPreview_;
      version_ = other.version_;
      status_ = other.status_;
      userMessage_ = other.userMessage_;
      diagnosticMessage_ = other.diagnosticMessage_;
      latestLine_ = other.latestLine_;
      // Timestamp is a mutable message, so it is cloned; sharing it would let a later change to
      // one copy's OccurredAt show up in the other.
      occurredAt_ = other.occurredAt_ != null ? other.occurredAt_.Clone() : null;
      installTarget_ = other.installTarget_;
      skillBaseId_ = other.skillBaseId_;
      // Unknown fields are cloned as well, and a null set stays null.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public InstallSkillStreamEventDto Clone() {
      // Deep copy through the copy constructor, so the clone can be mutated without affecting this
      // instance.
      return new InstallSkillStreamEventDto(this);
    }

    /// <summary>Field number for the "event_type" field.</summary>
    public const int EventTypeFieldNumber = 1;
    /// <summary>
    /// Empty-means-absent field: "" is both the default and the value that is never put on the
    /// wire, so a receiver cannot tell an unset event_type from one set to "".
    /// </summary>
    private string eventType_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string EventType {
      get { return eventType_; }
      set {
        // CheckNotNull throws ArgumentNullException on null instead of resetting the field; assign
        // "" to go back to the default.
        eventType_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "skill_id" field.</summary>
    public const int SkillIdFieldNumber = 2;
    private string skillId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SkillId {
      get { return skillId_; }
      set {
        skillId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "source" field.</summary>
    public const int SourceFieldNumber = 3;
    private string source_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Source {
      get { return source_; }
      set {
        source_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "skill_slug" field.</summary>
    public const int SkillSlugFieldNumber = 4;
    private string skillSlug_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SkillSlug {
      get { return skillSlug_; }
      set {
        skillSlug_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "normalized_skill_key" field.</summary>
    public const int NormalizedSkillKeyFieldNumber = 5;
    /// <summary>
    /// Value the getter returns while the field is unset; it lives apart from the backing field so
    /// that null can mean "not set".
    /// </summary>
    private static readonly string NormalizedSkillKeyDefaultValue = "";

    /// <summary>
    /// Null means not set. Any non-null value, including "", counts as present and is serialised.
    /// </summary>
    private string normalizedSkillKey_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string NormalizedSkillKey {
      // Reading an unset field yields "" rather than null, so callers who need to tell unset from
      // empty must use HasNormalizedSkillKey.
      get { return normalizedSkillKey_ ?? NormalizedSkillKeyDefaultValue; }
      set {
        normalizedSkillKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "normalized_skill_key" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasNormalizedSkillKey {
      // Tests the backing field rather than the getter, because the getter never returns null.
      get { return normalizedSkillKey_ != null; }
    }
    /// <summary>Clears the value of the "normalized_skill_key" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearNormalizedSkillKey() {
      // Restores the unset state: the getter returns "", HasNormalizedSkillKey is false and the
      // field is left out of the output. Assigning "" instead would keep it present and written.
      normalizedSkillKey_ = null;
    }

    /// <summary>Field number for the "install_reference" field.</summary>
    public const int InstallReferenceFieldNumber = 6;
    private static readonly string InstallReferenceDefaultValue = "";

    /// <summary>
    /// Same presence pattern as normalized_skill_key: null until assigned, "" when read while
    /// unset.
    /// </summary>
    private string installReference_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string InstallReference {
      get { return installReference_ ?? InstallReferenceDefaultValue; }
      set {
        installReference_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "install_reference" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasInstallReference {
      get { return installReference_ != null; }
    }
    /// <summary>Clears the value of the "install_reference" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearInstallReference() {
      installReference_ = null;
    }

    /// <summary>Field number for the "command_preview" field.</summary>
    public const int CommandPreviewFieldNumber = 7;
    private static readonly string CommandPreviewDefaultValue = "";

    private string commandPreview_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string CommandPreview {
      get { return commandPreview_ ?? CommandPreviewDefaultValue; }
      set {
        commandPreview_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "command_preview" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCommandPreview {
      get { return commandPreview_ != null; }
    }
    /// <summary>Clears the value of the "command_preview" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCommandPreview() {
      commandPreview_ = null;
    }

    /// <summary>Field number for the "version" field.</summary>
    public const int VersionFieldNumber = 8;
    private static readonly string VersionDefaultValue = "";

    private string version_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Version {
      get { return version_ ?? VersionDefaultValue; }
      set {
        version_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "version" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasVersion {
      get { return version_ != null; }
    }
    /// <summary>Clears the value of the "version" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearVersion() {
      version_ = null;
    }

    /// <summary>Field number for the "status" field.</summary>
    public const int StatusFieldNumber = 9;
    /// <summary>
    /// Empty-means-absent like event_type, so it sits among the presence-tracked fields without Has
    /// or Clear members.
    /// </summary>
    private string status_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Status {
      get { return status_; }
      set {
        status_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "user_message" field.</summary>
    public const int UserMessageFieldNumber = 10;
    private static readonly string UserMessageDefaultValue = "";

    private string userMessage_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string UserMessage {
      get { return userMessage_ ?? UserMessageDefaultValue; }
      set {
        userMessage_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "user_message" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasUserMessage {
      get { return userMessage_ != null; }
    }
    /// <summary>Clears the value of the "user_message" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearUserMessage() {
      userMessage_ = null;
    }

    /// <summary>Field number for the "diagnostic_message" field.</summary>
    public const int DiagnosticMessageFieldNumber = 11;
    private static readonly string DiagnosticMessageDefaultValue = "";

    private string diagnosticMessage_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string DiagnosticMessage {
      get { return diagnosticMessage_ ?? DiagnosticMessageDefaultValue; }
      set {
        diagnosticMessage_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "diagnostic_message" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasDiagnosticMessage {
      get { return diagnosticMessage_ != null; }
    }
    /// <summary>Clears the value of the "diagnostic_message" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearDiagnosticMessage() {
      diagnosticMessage_ = null;
    }

    /// <summary>Field number for the "latest_line" field.</summary>
    public const int LatestLineFieldNumber = 12;
    private static readonly string LatestLineDefaultValue = "";

    private string latestLine_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LatestLine {
      get { return latestLine_ ?? LatestLineDefaultValue; }
      set {
        latestLine_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "latest_line" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasLatestLine {
      get { return latestLine_ != null; }
    }
    /// <summary>Clears the value of the "latest_line" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearLatestLine() {
      latestLine_ = null;
    }

    /// <summary>Field number for the "occurred_at" field.</summary>
    public const int OccurredAtFieldNumber = 13;
    /// <summary>
    /// Message-typed field whose presence is simply occurredAt_ != null, so it needs no separate
    /// Has or Clear member.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp occurredAt_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp OccurredAt {
      get { return occurredAt_; }
      set {
        // No null check here, so assigning null unsets the field. A non-null instance is stored as
        // given, not copied, so the caller's later changes to that Timestamp show up in this
        // message.
        occurredAt_ = value;
      }
    }

    /// <summary>Field number for the "install_target" field.</summary>
    public const int InstallTargetFieldNumber = 14;
    private static readonly string InstallTargetDefaultValue = "";

    private string installTarget_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string InstallTarget {
      get { return installTarget_ ?? InstallTargetDefaultValue; }
      set {
        installTarget_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "install_target" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasInstallTarget {
      get { return installTarget_ != null; }
    }
    /// <summary>Clears the value of the "install_target" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearInstallTarget() {
      installTarget_ = null;
    }

    /// <summary>Field number for the "skill_base_id" field.</summary>
    public const int SkillBaseIdFieldNumber = 15;
    private static readonly string SkillBaseIdDefaultValue = "";

    private string skillBaseId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SkillBaseId {
      get { return skillBaseId_ ?? SkillBaseIdDefaultValue; }
      set {
        skillBaseId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "skill_base_id" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSkillBaseId {
      get { return skillBaseId_ != null; }
    }
    /// <summary>Clears the value of the "skill_base_id" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSkillBaseId() {
      skillBaseId_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast yields null for any other type, and the typed overload then returns false.
      return Equals(other as InstallSkillStreamEventDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(InstallSkillStreamEventDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      // Comparing an instance with itself skips the field-by-field walk.
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares values through the getters; fields are checked in field-number order and the
      // first difference ends the comparison.
      if (EventType != other.EventType) return false;
      if (SkillId != other.SkillId) return false;
      if (Source != other.Source) return false;
      if (SkillSlug != other.SkillSlug) return false;
      if (NormalizedSkillKey != other.NormalizedSkillKey) return false;
      if (InstallReference != other.InstallReference) return false;
      if (CommandPreview != other.CommandPreview) return false;
      if (Version != other.Version) return false;
      if (Status != other.Status) return false;
      if (UserMessage != other.UserMessage) return false;
      if (DiagnosticMessage != other.DiagnosticMessage) return false;
      if (LatestLine != other.LatestLine) return false;
      // object.Equals treats two nulls as equal and one null as unequal; otherwise it defers to
      // Timestamp's own equality.
      if (!object.Equals(OccurredAt, other.OccurredAt)) return false;
      if (InstallTarget != other.InstallTarget) return false;
      if (SkillBaseId != other.SkillBaseId) return false;
      // Unknown fields count too, so two messages with identical known fields but different
      // unrecognised data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each present field, so absent fields contribute
      // nothing.
      int hash = 1;
      // Empty-means-absent fields contribute only when non-empty, the same rule used for
      // serialising them.
      if (EventType.Length != 0) hash ^= EventType.GetHashCode();
      if (SkillId.Length != 0) hash ^= SkillId.GetHashCode();
      if (Source.Length != 0) hash ^= Source.GetHashCode();
      if (SkillSlug.Length != 0) hash ^= SkillSlug.GetHashCode();
      // Presence-tracked fields contribute whenever they are set, even when set to "".
      if (HasNormalizedSkillKey) hash ^= NormalizedSkillKey.GetHashCode();
      if (HasInstallReference) hash ^= InstallReference.GetHashCode();
      if (HasCommandPreview) hash ^= CommandPreview.GetHashCode();
      if (HasVersion) hash ^= Version.GetHashCode();
      if (Status.Length != 0) hash ^= Status.GetHashCode();
      if (HasUserMessage) hash ^= UserMessage.GetHashCode();
      if (HasDiagnosticMessage) hash ^= DiagnosticMessage.GetHashCode();
      if (HasLatestLine) hash ^= LatestLine.GetHashCode();
      // Uses Timestamp's own hash, and only when the field is present.
      if (occurredAt_ != null) hash ^= OccurredAt.GetHashCode();
      if (HasInstallTarget) hash ^= InstallTarget.GetHashCode();
      if (HasSkillBaseId) hash ^= SkillBaseId.GetHashCode();
      // Unrecognised data also shifts the hash, in step with Equals comparing it.
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON text for diagnostics; the DebuggerDisplay attribute on the
      // class shows this string in the debugger.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage drives InternalWriteTo through IBufferMessage. Enclosing messages compute
      // length prefixes from CalculateSize, so the two methods must stay in agreement.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field-number order. Each raw tag is the field number
      // shifted left three bits, combined with wire type 2 (length-delimited); for event_type,
      // 1<<3|2 = 10.
      if (EventType.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(EventType);
      }
      if (SkillId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(SkillId);
      }
      if (Source.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Source);
      }
      if (SkillSlug.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(SkillSlug);
      }
      if (HasNormalizedSkillKey) {
        output.WriteRawTag(42);
        output.WriteString(NormalizedSkillKey);
      }
      if (HasInstallReference) {
        output.WriteRawTag(50);
        output.WriteString(InstallReference);
      }
      if (HasCommandPreview) {
        output.WriteRawTag(58);
        output.WriteString(CommandPreview);
      }
      if (HasVersion) {
        output.WriteRawTag(66);
        output.WriteString(Version);
      }
      // Status is field 9, so it is written between version and user_message with tag 9<<3|2 = 74.
      if (Status.Length != 0) {
        output.WriteRawTag(74);
        output.WriteString(Status);
      }
      if (HasUserMessage) {
        output.WriteRawTag(82);
        output.WriteString(UserMessage);
      }
      if (HasDiagnosticMessage) {
        output.WriteRawTag(90);
        output.WriteString(DiagnosticMessage);
      }
      if (HasLatestLine) {
        output.WriteRawTag(98);
        output.WriteString(LatestLine);
      }
      // The Timestamp is length-delimited too, with tag 13<<3|2 = 106; WriteMessage writes its
      // size and then its own fields.
      if (occurredAt_ != null) {
        output.WriteRawTag(106);
        output.WriteMessage(OccurredAt);
      }
      if (HasInstallTarget) {
        output.WriteRawTag(114);
        output.WriteString(InstallTarget);
      }
      if (HasSkillBaseId) {
        // Tag 15<<3|2 = 122 is the largest here and still below 128, so every tag in this message
        // fits in one varint byte.
        output.WriteRawTag(122);
        output.WriteString(SkillBaseId);
      }
      // Unrecognised fields are appended after the known ones in the form they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must mirror InternalWriteTo condition for condition, or length prefixes computed from this
      // size would not match the bytes written.
      int size = 0;
      if (EventType.Length != 0) {
        // One byte for the tag, plus ComputeStringSize, which counts the varint length prefix and
        // the UTF-8 bytes. An EventType of "ok" costs 1 + 1 + 2 = 4 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(EventType);
      }
      if (SkillId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SkillId);
      }
      if (Source.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Source);
      }
      if (SkillSlug.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SkillSlug);
      }
      if (HasNormalizedSkillKey) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(NormalizedSkillKey);
      }
      if (HasInstallReference) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(InstallReference);
      }
      if (HasCommandPreview) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CommandPreview);
      }
      if (HasVersion) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Version);
      }
      if (Status.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Status);
      }
      if (HasUserMessage) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(UserMessage);
      }
      if (HasDiagnosticMessage) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DiagnosticMessage);
      }
      if (HasLatestLine) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LatestLine);
      }
      if (occurredAt_ != null) {
        // ComputeMessageSize covers the Timestamp's own size plus its length prefix. Presence, not
        // content, decides whether the field is written, so an all-default Timestamp still costs 1
        // + 1 = 2 bytes.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(OccurredAt);
      }
      if (HasInstallTarget) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(InstallTarget);
      }
      if (HasSkillBaseId) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SkillBaseId);
      }
      if (_unknownFields != null) {
        // Adds the bytes of the unrecognised fields exactly as InternalWriteTo will write them.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(InstallSkillStreamEventDto other) {
      // Merging from null leaves this message unchanged.
      if (other == null) {
        return;
      }
      // Empty-means-absent fields overwrite only when other's value is non-empty, so an empty
      // value cannot erase data here. If this EventType is "started" and other's is "", the result
      // stays "started".
      if (other.EventType.Length != 0) {
        EventType = other.EventType;
      }
      if (other.SkillId.Length != 0) {
        SkillId = other.SkillId;
      }
      if (other.Source.Length != 0) {
        Source = other.Source;
      }
      if (other.SkillSlug.Length != 0) {
        SkillSlug = other.SkillSlug;
      }
      // Presence-tracked fields overwrite whenever other has them set, even to "". A set-but-empty
      // NormalizedSkillKey in other replaces a non-empty value here and marks the field present.
      if (other.HasNormalizedSkillKey) {
        NormalizedSkillKey = other.NormalizedSkillKey;
      }
      if (other.HasInstallReference) {
        InstallReference = other.InstallReference;
      }
      if (other.HasCommandPreview) {
        CommandPreview = other.CommandPreview;
      }
      if (other.HasVersion) {
        Version = other.Version;
      }
      if (other.Status.Length != 0) {
        Status = other.Status;
      }
      if (other.HasUserMessage) {
        UserMessage = other.UserMessage;
      }
      if (other.HasDiagnosticMessage) {
        DiagnosticMessage = other.DiagnosticMessage;
      }
      if (other.HasLatestLine) {
        LatestLine = other.LatestLine;
      }
      // The Timestamp is merged field by field rather than replaced. A new instance is created
      // first when this one is absent, so other's Timestamp object never becomes shared with this
      // message.
      if (other.occurredAt_ != null) {
        if (occurredAt_ == null) {
          OccurredAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        OccurredAt.MergeFrom(other.OccurredAt);
      }
      if (other.HasInstallTarget) {
        InstallTarget = other.InstallTarget;
      }
      if (other.HasSkillBaseId) {
        SkillBaseId = other.SkillBaseId;
      }
      // Combines both sets of unrecognised fields; the result stays null only when both sides are
      // null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage routes into InternalMergeFrom. Existing values remain unless the input
      // overrides them, so parsing into a populated message merges rather than resets.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length-limited nested message,
      // which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of a tag hold the wire type, and 4 marks the end of a group; returning
      // here leaves that tag to whoever is reading the enclosing group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Unrecognised tags are kept rather than rejected. That includes a known field number
            // arriving with an unexpected wire type: field 1 sent as a varint carries tag 1<<3|0 =
            // 8, misses case 10 and lands here.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Each read assigns, so if a scalar field appears more than once in the input, the
            // last occurrence wins.
            EventType = input.ReadString();
            break;
          }
          case 18: {
            SkillId = input.ReadString();
            break;
          }
          case 26: {
            Source = input.ReadString();
            break;
          }
          case 34: {
            SkillSlug = input.ReadString();
            break;
          }
          case 42: {
            // Any read of this field marks it present, so a zero-length value on the wire still
            // makes HasNormalizedSkillKey true.
            NormalizedSkillKey = input.ReadString();
            break;
          }
          case 50: {
            InstallReference = input.ReadString();
            break;
          }
          case 58: {
            CommandPreview = input.ReadString();
            break;
          }
          case 66: {
            Version = input.ReadString();
            break;
          }
          case 74: {
            Status = input.ReadString();
            break;
          }
          case 82: {
            UserMessage = input.ReadString();
            break;
          }
          case 90: {
            DiagnosticMessage = input.ReadString();
            break;
          }
          case 98: {
            LatestLine = input.ReadString();
            break;
          }
          case 106: {
            // A Timestamp is created only on the first occurrence, so repeated occurrences of
            // field 13 merge into the same instance rather than replacing it.
            if (occurredAt_ == null) {
              OccurredAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(OccurredAt);
            break;
          }
          case 114: {
            InstallTarget = input.ReadString();
            break;
          }
          case 122: {
            // Tag 122 is field 15 with wire type 2; after this case the loop continues with the
            // next tag until the input ends.
            SkillBaseId = input.ReadString();
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
