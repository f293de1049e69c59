/*
 * Defines a protocol buffer message that reports a VS Code server's runtime state: a status, a
 * list of active capabilities, host and port settings, base URL, auth mode, source and secret
 * details, the last attempt time, the last error and a status message. Reading goes through Parser
 * or MergeFrom(CodedInputStream), and InternalMergeFrom routes each wire tag to a property setter.
 * Writing goes through WriteTo into InternalWriteTo, and CalculateSize must predict the same byte
 * count. Optional strings and the timestamp track presence by a null backing field, and the two
 * ports track it by bits in _hasBits0, while Status and the two bools are sent only when
 * non-default. Fields the reader does not recognise are kept in _unknownFields, so they survive a
 * read-write round trip.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace CalsaBex.HttpApi.GrpcContracts.Session.V1 {

  #region Messages
  /// <summary>
  /// A mutable message class with no locking, so concurrent setters or MergeFrom calls on one
  /// instance need outside synchronisation; the debugger shows its JSON from ToString.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class VsCodeServerRuntimeStatusDto : pb::IMessage<VsCodeServerRuntimeStatusDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Holds fields whose tags this class does not handle. It stays null until the reader meets
    /// such a field, and InternalWriteTo writes it back after all known fields so unrecognised data
    /// is not lost.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Static parser shared across calls; its factory builds an empty instance that input is then
    /// merged into.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<VsCodeServerRuntimeStatusDto> Parser => _parser;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Looks up this message's descriptor by position 10 in the reflection class's message list, so
    /// the lookup depends on the order of messages in that schema.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor => global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionWorkspaceReflection.Descriptor.MessageTypes[10];

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public VsCodeServerRuntimeStatusDto() {
    }

    /// <summary>
    /// Deep-copies the mutable parts: the capability list and the timestamp are cloned, so edits to
    /// the copy do not reach the source, while strings are immutable and can be shared. _hasBits0
    /// is copied so the port presence flags match the copied values.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public VsCodeServerRuntimeStatusDto(VsCodeServerRuntimeStatusDto other) : this() {
      _hasBits0 = other._hasBits0;
      status_ = other.status_;
      activeCapabilities_ = other.activeCapabilities_.Clone();
      host_ = other.host_;
      configuredPort_ = other.configuredPort_;
      effectivePort_ = other.effectivePort_;
      baseUrl_ = other.baseUrl_;
      authMode_ = other.authMode_;
      source_ = other.source_;
      sourceLocked_ = other.sourceLocked_;
      hasSecret_ = other.hasSecret_;
      secretSource_ = other.secretSource_;
      lastAttemptedAtUtc_ = other.lastAttemptedAtUtc_ != null ? other.lastAttemptedAtUtc_.Clone() : null;
      lastError_ = other.lastError_;
      statusMessage_ = other.statusMessage_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Returns an independent copy built by the copy constructor above.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public VsCodeServerRuntimeStatusDto Clone() => new VsCodeServerRuntimeStatusDto(this);

    /// <summary>Field number for the "status" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int StatusFieldNumber = 1;
    /// <summary>
    /// Status has no presence flag: it starts empty, and serialization, hashing and MergeFrom all
    /// treat an empty value as unset. Assigning null throws ArgumentNullException, as do the other
    /// string setters.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Status {
      get { return status_; }
      set { status_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    /// <summary>Field number for the "active_capabilities" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int ActiveCapabilitiesFieldNumber = 2;
    /// <summary>
    /// Exposes the live list by reference; callers add or remove entries in place, but the list
    /// object itself cannot be replaced.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public pbc::RepeatedField<string> ActiveCapabilities => activeCapabilities_;

    /// <summary>Field number for the "host" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int HostFieldNumber = 3;
    /// <summary>
    /// Presence is the backing field being non-null. The getter maps unset to an empty string, so
    /// only HasHost tells an unset host from one set to empty; BaseUrl, AuthMode, Source,
    /// SecretSource, LastError and StatusMessage follow the same scheme.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Host {
      get { return host_ ?? HostDefaultValue; }
      set { host_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }
    /// <summary>Gets whether the "host" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool HasHost => host_ != null;
    /// <summary>Clears the value of the "host" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearHost() {
      // Resetting to null makes HasHost false, so the host is no longer written, hashed or merged.
      host_ = null;
    }

    /// <summary>Field number for the "configured_port" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int ConfiguredPortFieldNumber = 4;
    /// <summary>
    /// An int cannot be null, so presence lives in bit 1 of _hasBits0. Setting any value, including
    /// 0, marks the field present so it is then serialized, and while the bit is clear the getter
    /// returns 0.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int ConfiguredPort {
      get { if ((_hasBits0 & 1) != 0) { return configuredPort_; } else { return ConfiguredPortDefaultValue; } }
      set {
        _hasBits0 |= 1;
        configuredPort_ = value;
      }
    }
    /// <summary>Gets whether the "configured_port" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool HasConfiguredPort => (_hasBits0 & 1) != 0;
    /// <summary>Clears the value of the "configured_port" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearConfiguredPort() {
      // Only the bit is cleared; the old number stays in configuredPort_, but the getter hides it
      // by returning the default 0.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "effective_port" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int EffectivePortFieldNumber = 5;
    /// <summary>
    /// Same scheme as ConfiguredPort on bit 2 of _hasBits0; the two bits are independent, so either
    /// port can be present without the other.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int EffectivePort {
      get { if ((_hasBits0 & 2) != 0) { return effectivePort_; } else { return EffectivePortDefaultValue; } }
      set {
        _hasBits0 |= 2;
        effectivePort_ = value;
      }
    }
    /// <summary>Gets whether the "effective_port" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool HasEffectivePort => (_hasBits0 & 2) != 0;
    /// <summary>Clears the value of the "effective_port" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearEffectivePort() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "base_url" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int BaseUrlFieldNumber = 6;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string BaseUrl {
      get { return baseUrl_ ?? BaseUrlDefaultValue; }
      set { baseUrl_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }
    /// <summary>Gets whether the "base_url" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool HasBaseUrl => baseUrl_ != null;
    /// <summary>Clears the value of the "base_url" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearBaseUrl() {
      baseUrl_ = null;
    }

    /// <summary>Field number for the "auth_mode" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int AuthModeFieldNumber = 7;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string AuthMode {
      get { return authMode_ ?? AuthModeDefaultValue; }
      set { authMode_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }
    /// <summary>Gets whether the "auth_mode" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool HasAuthMode => authMode_ != null;
    /// <summary>Clears the value of the "auth_mode" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearAuthMode() {
      authMode_ = null;
    }

    /// <summary>Field number for the "source" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int SourceFieldNumber = 8;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Source {
      get { return source_ ?? SourceDefaultValue; }
      set { source_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }
    /// <summary>Gets whether the "source" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool HasSource => source_ != null;
    /// <summary>Clears the value of the "source" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearSource() {
      source_ = null;
    }

    /// <summary>Field number for the "source_locked" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int SourceLockedFieldNumber = 9;
    /// <summary>
    /// Plain bool with no presence flag: false is the default and is never written, so a receiver
    /// cannot tell false from absent.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool SourceLocked {
      get { return sourceLocked_; }
      set { sourceLocked_ = value; }
    }

    /// <summary>Field number for the "has_secret" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int HasSecretFieldNumber = 10;
    /// <summary>
    /// This is the data field number 10, not a presence check for another field; like SourceLocked
    /// it is written only when true.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool HasSecret {
      get { return hasSecret_; }
      set { hasSecret_ = value; }
    }

    /// <summary>Field number for the "secret_source" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int SecretSourceFieldNumber = 11;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string SecretSource {
      get { return secretSource_ ?? SecretSourceDefaultValue; }
      set { secretSource_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }
    /// <summary>Gets whether the "secret_source" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool HasSecretSource => secretSource_ != null;
    /// <summary>Clears the value of the "secret_source" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearSecretSource() {
      secretSource_ = null;
    }

    /// <summary>Field number for the "last_attempted_at_utc" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int LastAttemptedAtUtcFieldNumber = 12;
    /// <summary>
    /// Presence is the reference being non-null, and the setter accepts null, which clears the
    /// field. The getter returns the stored instance, so changes made through it change this
    /// message.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp LastAttemptedAtUtc {
      get { return lastAttemptedAtUtc_; }
      set { lastAttemptedAtUtc_ = value; }
    }

    /// <summary>Field number for the "last_error" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int LastErrorFieldNumber = 13;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string LastError {
      get { return lastError_ ?? LastErrorDefaultValue; }
      set { lastError_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }
    /// <summary>Gets whether the "last_error" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool HasLastError => lastError_ != null;
    /// <summary>Clears the value of the "last_error" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearLastError() {
      lastError_ = null;
    }

    /// <summary>Field number for the "status_message" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public const int StatusMessageFieldNumber = 14;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string StatusMessage {
      get { return statusMessage_ ?? StatusMessageDefaultValue; }
      set { statusMessage_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }
    /// <summary>Gets whether the "status_message" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool HasStatusMessage => statusMessage_ != null;
    /// <summary>Clears the value of the "status_message" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearStatusMessage() {
      statusMessage_ = null;
    }

    /// <summary>
    /// Routes to the typed overload; an object of another type becomes null there and compares
    /// unequal.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) => Equals(other as VsCodeServerRuntimeStatusDto);
    /// <summary>
    /// Compares field by field through the getters, so an unset string or port equals one
    /// explicitly set to its default: an unset Host equals Host set to empty, and an unset
    /// ConfiguredPort equals one set to 0.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(VsCodeServerRuntimeStatusDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Status != other.Status) return false;
      // RepeatedField equality compares the count and then each element in order, so the same
      // capabilities in a different order are unequal.
      if (!activeCapabilities_.Equals(other.activeCapabilities_)) return false;
      if (Host != other.Host) return false;
      if (ConfiguredPort != other.ConfiguredPort) return false;
      if (EffectivePort != other.EffectivePort) return false;
      if (BaseUrl != other.BaseUrl) return false;
      if (AuthMode != other.AuthMode) return false;
      if (Source != other.Source) return false;
      if (SourceLocked != other.SourceLocked) return false;
      if (HasSecret != other.HasSecret) return false;
      if (SecretSource != other.SecretSource) return false;
      // object.Equals handles one or both timestamps being null before it calls Timestamp's own
      // Equals.
      if (!object.Equals(LastAttemptedAtUtc, other.LastAttemptedAtUtc)) return false;
      if (LastError != other.LastError) return false;
      if (StatusMessage != other.StatusMessage) return false;
      // Unknown fields take part too, so two messages that differ only in unrecognised data are
      // unequal.
      return Equals(_unknownFields, other._unknownFields);
    }
    /// <summary>
    /// Starts from 1 and XORs in the hash of each field that is present or non-default; absent
    /// fields add nothing. For a message with only SourceLocked set to true, the result is 1 XOR
    /// true's hash XOR the empty capability list's hash.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (Status.Length != 0) hash ^= Status.GetHashCode();
      hash ^= activeCapabilities_.GetHashCode();
      if (HasHost) hash ^= Host.GetHashCode();
      if (HasConfiguredPort) hash ^= ConfiguredPort.GetHashCode();
      if (HasEffectivePort) hash ^= EffectivePort.GetHashCode();
      if (HasBaseUrl) hash ^= BaseUrl.GetHashCode();
      if (HasAuthMode) hash ^= AuthMode.GetHashCode();
      if (HasSource) hash ^= Source.GetHashCode();
      if (SourceLocked != false) hash ^= SourceLocked.GetHashCode();
      if (HasSecret != false) hash ^= HasSecret.GetHashCode();
      if (HasSecretSource) hash ^= SecretSource.GetHashCode();
      if (lastAttemptedAtUtc_ != null) hash ^= LastAttemptedAtUtc.GetHashCode();
      if (HasLastError) hash ^= LastError.GetHashCode();
      if (HasStatusMessage) hash ^= StatusMessage.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }
    /// <summary>
    /// Produces a JSON rendering meant for logs and the debugger, not for exchange with other
    /// systems.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() => pb::JsonFormatter.ToDiagnosticString(this);
    /// <summary>
    /// The stream serializes the message by calling back into InternalWriteTo below.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) => output.WriteRawMessage(this);
    /// <summary>
    /// Writes fields in ascending field-number order, each after a raw tag equal to field number
    /// times 8 plus wire type. Status is 1*8+2=10 (length-delimited), ConfiguredPort is 4*8+0=32
    /// (varint) and LastAttemptedAtUtc is 12*8+2=98, so changing a field number means changing the
    /// matching tag here and the case in InternalMergeFrom.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Status.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Status);
      }
      // The codec carries tag 18 (2*8+2), so each capability is written as its own
      // length-delimited entry, and an empty list writes nothing.
      activeCapabilities_.WriteTo(ref output, _repeated_activeCapabilities_codec);
      if (HasHost) {
        output.WriteRawTag(26);
        output.WriteString(Host);
      }
      if (HasConfiguredPort) {
        output.WriteRawTag(32);
        output.WriteInt32(ConfiguredPort);
      }
      if (HasEffectivePort) {
        output.WriteRawTag(40);
        output.WriteInt32(EffectivePort);
      }
      if (HasBaseUrl) {
        output.WriteRawTag(50);
        output.WriteString(BaseUrl);
      }
      if (HasAuthMode) {
        output.WriteRawTag(58);
        output.WriteString(AuthMode);
      }
      if (HasSource) {
        output.WriteRawTag(66);
        output.WriteString(Source);
      }
      if (SourceLocked != false) {
        output.WriteRawTag(72);
        output.WriteBool(SourceLocked);
      }
      if (HasSecret != false) {
        output.WriteRawTag(80);
        output.WriteBool(HasSecret);
      }
      if (HasSecretSource) {
        output.WriteRawTag(90);
        output.WriteString(SecretSource);
      }
      if (lastAttemptedAtUtc_ != null) {
        output.WriteRawTag(98);
        // WriteMessage writes the timestamp's length before its bytes, so the reader knows where
        // the nested message ends.
        output.WriteMessage(LastAttemptedAtUtc);
      }
      if (HasLastError) {
        output.WriteRawTag(106);
        output.WriteString(LastError);
      }
      if (HasStatusMessage) {
        output.WriteRawTag(114);
        output.WriteString(StatusMessage);
      }
      // Unknown fields go last, after all known ones, in the form they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }
    /// <summary>
    /// Must give exactly the byte count InternalWriteTo produces, branch for branch. Each leading 1
    /// is the tag, which fits in one byte because every field number here is 15 or less. A
    /// ConfiguredPort of 8080 costs 1 + 2 = 3 bytes, because 8080 needs two varint bytes, while a
    /// negative port costs 1 + 10.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Status.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Status);
      }
      size += activeCapabilities_.CalculateSize(_repeated_activeCapabilities_codec);
      if (HasHost) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Host);
      }
      if (HasConfiguredPort) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ConfiguredPort);
      }
      if (HasEffectivePort) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(EffectivePort);
      }
      if (HasBaseUrl) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(BaseUrl);
      }
      if (HasAuthMode) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AuthMode);
      }
      if (HasSource) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Source);
      }
      if (SourceLocked != false) {
        // A bool varint is always one byte, so the tag plus the value is 2.
        size += 1 + 1;
      }
      if (HasSecret != false) {
        size += 1 + 1;
      }
      if (HasSecretSource) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SecretSource);
      }
      if (lastAttemptedAtUtc_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastAttemptedAtUtc);
      }
      if (HasLastError) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LastError);
      }
      if (HasStatusMessage) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(StatusMessage);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(VsCodeServerRuntimeStatusDto other) {
      if (other == null) {
        return;
      }
      if (other.Status.Length != 0) {
        Status = other.Status;
      }
      // Appends, so merging the same message twice repeats its capabilities: [a] merged with [a,
      // b] gives [a, a, b].
      activeCapabilities_.Add(other.activeCapabilities_);
      if (other.HasHost) {
        Host = other.Host;
      }
      if (other.HasConfiguredPort) {
        ConfiguredPort = other.ConfiguredPort;
      }
      if (other.HasEffectivePort) {
        EffectivePort = other.EffectivePort;
      }
      if (other.HasBaseUrl) {
        BaseUrl = other.BaseUrl;
      }
      if (other.HasAuthMode) {
        AuthMode = other.AuthMode;
      }
      if (other.HasSource) {
        Source = other.Source;
      }
      // Because false is never carried over, a merge cannot turn SourceLocked or HasSecret from
      // true back to false.
      if (other.SourceLocked != false) {
        SourceLocked = other.SourceLocked;
      }
      if (other.HasSecret != false) {
        HasSecret = other.HasSecret;
      }
      if (other.HasSecretSource) {
        SecretSource = other.SecretSource;
      }
      // The timestamp is merged field by field into this message's own instance, which is created
      // first if needed, so this message never shares other's Timestamp object.
      if (other.lastAttemptedAtUtc_ != null) {
        if (lastAttemptedAtUtc_ == null) {
          LastAttemptedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        LastAttemptedAtUtc.MergeFrom(other.LastAttemptedAtUtc);
      }
      if (other.HasLastError) {
        LastError = other.LastError;
      }
      if (other.HasStatusMessage) {
        StatusMessage = other.StatusMessage;
      }
      // The static merge returns the combined set, which may be a new instance, so the result is
      // assigned back.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }
    /// <summary>
    /// Reads from a stream into this instance. Existing values stay unless the input overwrites
    /// them, so reusing an instance merges into it rather than replacing it.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) => input.ReadRawMessage(this);
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          return;
        }
        // Each case matches field number times 8 plus wire type, so a known field number that
        // arrives with a different wire type falls to default and is kept as an unknown field
        // without an exception being thrown.
        switch (tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A scalar field that appears more than once is overwritten each time, so the last
            // value on the wire wins.
            Status = input.ReadString();
            break;
          }
          case 18: {
            // Appends one string per occurrence of tag 18, in wire order.
            activeCapabilities_.AddEntriesFrom(ref input, _repeated_activeCapabilities_codec);
            break;
          }
          case 26: {
            Host = input.ReadString();
            break;
          }
          case 32: {
            ConfiguredPort = input.ReadInt32();
            break;
          }
          case 40: {
            EffectivePort = input.ReadInt32();
            break;
          }
          case 50: {
            BaseUrl = input.ReadString();
            break;
          }
          case 58: {
            AuthMode = input.ReadString();
            break;
          }
          case 66: {
            Source = input.ReadString();
            break;
          }
          case 72: {
            SourceLocked = input.ReadBool();
            break;
          }
          case 80: {
            HasSecret = input.ReadBool();
            break;
          }
          case 90: {
            SecretSource = input.ReadString();
            break;
          }
          case 98: {
            // Repeated occurrences of field 12 merge into the same Timestamp instead of replacing
            // it, following protobuf's rule for embedded messages.
            if (lastAttemptedAtUtc_ == null) {
              LastAttemptedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(LastAttemptedAtUtc);
            break;
          }
          case 106: {
            LastError = input.ReadString();
            break;
          }
          case 114: {
            StatusMessage = input.ReadString();
            break;
          }
        }
      }
    }
    private static readonly pb::MessageParser<VsCodeServerRuntimeStatusDto> _parser = new pb::MessageParser<VsCodeServerRuntimeStatusDto>(() => new VsCodeServerRuntimeStatusDto());
    /// <summary>
    /// Starts empty rather than null so the Status getter never returns null and needs no default
    /// lookup.
    /// </summary>
    private string status_ = "";
    private readonly pbc::RepeatedField<string> activeCapabilities_ = new pbc::RepeatedField<string>();
    /// <summary>
    /// Codec for the capability list, fixed to tag 18 (field 2, length-delimited); it is used for
    /// writing, sizing and reading.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_activeCapabilities_codec = pb::FieldCodec.ForString(18);
    /// <summary>
    /// Returned by the Host getter while host_ is null; the other DefaultValue fields below play
    /// the same role for their fields.
    /// </summary>
    private static readonly string HostDefaultValue = "";
    private string host_;
    private static readonly int ConfiguredPortDefaultValue = 0;
    private int configuredPort_;
    private static readonly int EffectivePortDefaultValue = 0;
    private int effectivePort_;
    private static readonly string BaseUrlDefaultValue = "";
    private string baseUrl_;
    private static readonly string AuthModeDefaultValue = "";
    private string authMode_;
    private static readonly string SourceDefaultValue = "";
    private string source_;
    private bool sourceLocked_;
    private bool hasSecret_;
    private static readonly string SecretSourceDefaultValue = "";
    private string secretSource_;
    private global::Google.Protobuf.WellKnownTypes.Timestamp lastAttemptedAtUtc_;
    private static readonly string LastErrorDefaultValue = "";
    private string lastError_;
    private static readonly string StatusMessageDefaultValue = "";
    private string statusMessage_;
    /// <summary>
    /// Bit 1 records ConfiguredPort presence and bit 2 EffectivePort presence; no other bits are
    /// used in this class.
    /// </summary>
    private int _hasBits0;
  }

  #endregion

}
