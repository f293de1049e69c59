/*
 * Defines two protobuf message classes, a limits snapshot and its per-provider entries, that read
 * and write the protobuf binary format through the Google.Protobuf runtime. TokenMonitorLimitsDto
 * holds a timestamp, an optional refresh interval and a repeated list of
 * TokenMonitorLimitProviderDto, and each provider entry carries strings, a timestamp, a repeated
 * list of window messages, an optional double and a nested reset-credits message. Bytes reach an
 * instance through the static Parser or MergeFrom(CodedInputStream), which route into
 * InternalMergeFrom and dispatch on wire tags. Output goes through WriteTo into InternalWriteTo,
 * and CalculateSize computes the same byte count from the same presence tests.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1 {

  #region Messages
  /// <summary>
  /// Top-level message whose three fields use numbers 1 to 3 and tags 10, 16 and 26. Nested
  /// provider entries are decoded with TokenMonitorLimitProviderDto's Parser.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class TokenMonitorLimitsDto : pb::IMessage<TokenMonitorLimitsDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Single shared parser. Its factory creates an empty instance that parsing then fills.
    /// </summary>
    private static readonly pb::MessageParser<TokenMonitorLimitsDto> _parser = new pb::MessageParser<TokenMonitorLimitsDto>(() => new TokenMonitorLimitsDto());
    /// <summary>
    /// Holds input fields that no case in InternalMergeFrom recognises. It stays null until the
    /// first such field arrives, and every null check below then skips it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Bit 1 records whether refresh_ms was assigned. No other bit is used in this class.
    /// </summary>
    private int _hasBits0;
    private static readonly int RefreshMsDefaultValue = 0;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<TokenMonitorLimitsDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 36 selects this message from the descriptor built by StatisticsReflection.
      // Reflection and the JSON output of ToString rely on it.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StatisticsReflection.Descriptor.MessageTypes[36]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TokenMonitorLimitsDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TokenMonitorLimitsDto(TokenMonitorLimitsDto other) : this() {
      // Copies the presence bits along with the value so HasRefreshMs matches the source. The
      // timestamp and list are cloned (RepeatedField.Clone clones message elements), so later
      // edits to the copy leave the source untouched.
      _hasBits0 = other._hasBits0;
      updatedAtUtc_ = other.updatedAtUtc_ != null ? other.updatedAtUtc_.Clone() : null;
      refreshMs_ = other.refreshMs_;
      providers_ = other.providers_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TokenMonitorLimitsDto Clone() {
      return new TokenMonitorLimitsDto(this);
    }

    /// <summary>Field number for the "updated_at_utc" field.</summary>
    public const int UpdatedAtUtcFieldNumber = 1;
    private global::Google.Protobuf.WellKnownTypes.Timestamp updatedAtUtc_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp UpdatedAtUtc {
      get { return updatedAtUtc_; }
      set {
        updatedAtUtc_ = value;
      }
    }

    /// <summary>Field number for the "refresh_ms" field.</summary>
    public const int RefreshMsFieldNumber = 2;
    private int refreshMs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int RefreshMs {
      // An unset field reads as 0, the same as an explicit 0. Only HasRefreshMs tells the two
      // apart.
      get { if ((_hasBits0 & 1) != 0) { return refreshMs_; } else { return RefreshMsDefaultValue; } }
      set {
        // Any assignment, including 0, marks the field present, so it will be written.
        _hasBits0 |= 1;
        refreshMs_ = value;
      }
    }
    /// <summary>Gets whether the "refresh_ms" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasRefreshMs {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "refresh_ms" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearRefreshMs() {
      // Clears only the bit. refreshMs_ keeps its old number, but the getter hides it and
      // serialization skips it.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "providers" field.</summary>
    public const int ProvidersFieldNumber = 3;
    /// <summary>
    /// Tag 26 is field 3 with wire type 2, that is (3 &lt;&lt; 3) | 2. The codec frames each
    /// provider with this tag and a length prefix.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorLimitProviderDto> _repeated_providers_codec
        = pb::FieldCodec.ForMessage(26, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorLimitProviderDto.Parser);
    /// <summary>
    /// Readonly and never null. Callers change the list through the Providers getter, because there
    /// is no setter.
    /// </summary>
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorLimitProviderDto> providers_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorLimitProviderDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorLimitProviderDto> Providers {
      get { return providers_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as TokenMonitorLimitsDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(TokenMonitorLimitsDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares the timestamp by value (two nulls are equal), the list element by element in
      // order, and the unknown fields too. Messages that differ only in unrecognised data are
      // therefore unequal.
      if (!object.Equals(UpdatedAtUtc, other.UpdatedAtUtc)) return false;
      if (RefreshMs != other.RefreshMs) return false;
      if(!providers_.Equals(other.providers_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each present field. Absent fields contribute nothing.
      int hash = 1;
      if (updatedAtUtc_ != null) hash ^= UpdatedAtUtc.GetHashCode();
      if (HasRefreshMs) hash ^= RefreshMs.GetHashCode();
      hash ^= providers_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Produces the JSON form of the message. The class's DebuggerDisplay attribute shows this
      // text.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls back into InternalWriteTo through the buffer-based write path.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (updatedAtUtc_ != null) {
        // Tag 10 is field 1 with wire type 2: (1 << 3) | 2. A null timestamp writes nothing, so
        // its absence survives a round trip.
        output.WriteRawTag(10);
        output.WriteMessage(UpdatedAtUtc);
      }
      if (HasRefreshMs) {
        // Tag 16 is field 2 with wire type 0 (varint). Because the has-bit is tested, an explicit
        // 0 is still sent.
        output.WriteRawTag(16);
        output.WriteInt32(RefreshMs);
      }
      // Writes tag 26 and a length-prefixed body for each element. An empty list writes nothing.
      providers_.WriteTo(ref output, _repeated_providers_codec);
      if (_unknownFields != null) {
        // Unknown fields go out after the known ones, so data this class does not recognise passes
        // through re-serialization.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (updatedAtUtc_ != null) {
        // Every tag here is below 128 and costs one byte. For example, RefreshMs = 300 encodes as
        // a two-byte varint, giving 1 + 2 = 3. A negative int32 takes 10 bytes because it is
        // sign-extended.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(UpdatedAtUtc);
      }
      if (HasRefreshMs) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(RefreshMs);
      }
      // Counts one tag byte, a length prefix and the body for each element.
      size += providers_.CalculateSize(_repeated_providers_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(TokenMonitorLimitsDto other) {
      if (other == null) {
        return;
      }
      // The timestamp is merged into this side's instance, not swapped for other's. An empty
      // Timestamp is created first when this side has none.
      if (other.updatedAtUtc_ != null) {
        if (updatedAtUtc_ == null) {
          UpdatedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        UpdatedAtUtc.MergeFrom(other.UpdatedAtUtc);
      }
      // Copied only when other has it set. Otherwise this side keeps its value and its has-bit.
      if (other.HasRefreshMs) {
        RefreshMs = other.RefreshMs;
      }
      // Appends other's elements after the existing ones. Nothing is deduplicated, so merging the
      // same message twice doubles the list.
      providers_.Add(other.providers_);
      // Unknown fields from both sides are combined, not replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Existing field values are not cleared first. Parsed data merges into what is already
      // there.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the current message, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 ends a group. Returning here hands control back to the caller that opened
        // it.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Unmatched tags are kept for rewriting, including known field numbers that arrive
            // with another wire type (such as field 2 as tag 18).
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            if (updatedAtUtc_ == null) {
              // If field 1 occurs more than once, later occurrences merge into the same Timestamp.
              UpdatedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(UpdatedAtUtc);
            break;
          }
          case 16: {
            // Goes through the setter, so a decoded 0 still counts as present. With repeated
            // occurrences, the last value wins.
            RefreshMs = input.ReadInt32();
            break;
          }
          case 26: {
            // Each tag-26 occurrence decodes one provider and appends it, keeping arrival order
            // even when other fields are interleaved.
            providers_.AddEntriesFrom(ref input, _repeated_providers_codec);
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// One provider entry inside TokenMonitorLimitsDto.Providers. Field numbers 1 to 7 map to tags
  /// 10, 18, 26, 34, 42, 49 and 58.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class TokenMonitorLimitProviderDto : pb::IMessage<TokenMonitorLimitProviderDto>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<TokenMonitorLimitProviderDto> _parser = new pb::MessageParser<TokenMonitorLimitProviderDto>(() => new TokenMonitorLimitProviderDto());
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Bit 1 records whether balance_usd was assigned. plan_label tracks presence through null
    /// instead.
    /// </summary>
    private int _hasBits0;
    /// <summary>
    /// Returned by PlanLabel while planLabel_ is null.
    /// </summary>
    private static readonly string PlanLabelDefaultValue = "";
    private static readonly double BalanceUsdDefaultValue = 0D;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<TokenMonitorLimitProviderDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 37 selects this message from the same StatisticsReflection descriptor.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StatisticsReflection.Descriptor.MessageTypes[37]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TokenMonitorLimitProviderDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TokenMonitorLimitProviderDto(TokenMonitorLimitProviderDto other) : this() {
      // Strings are shared because they are immutable. planLabel_ is copied even when null, so
      // presence carries over. The timestamp, windows and reset credits are cloned.
      _hasBits0 = other._hasBits0;
      provider_ = other.provider_;
      status_ = other.status_;
      planLabel_ = other.planLabel_;
      updatedAtUtc_ = other.updatedAtUtc_ != null ? other.updatedAtUtc_.Clone() : null;
      windows_ = other.windows_.Clone();
      balanceUsd_ = other.balanceUsd_;
      resetCredits_ = other.resetCredits_ != null ? other.resetCredits_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TokenMonitorLimitProviderDto Clone() {
      return new TokenMonitorLimitProviderDto(this);
    }

    /// <summary>Field number for the "provider" field.</summary>
    public const int ProviderFieldNumber = 1;
    private string provider_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Provider {
      get { return provider_; }
      set {
        // Passing null throws ArgumentNullException. An empty string is the way to clear this
        // field, and it is then neither written nor hashed.
        provider_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "status" field.</summary>
    public const int StatusFieldNumber = 2;
    private string status_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Status {
      get { return status_; }
      set {
        status_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "plan_label" field.</summary>
    public const int PlanLabelFieldNumber = 3;
    private string planLabel_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string PlanLabel {
      // An absent label reads as "". HasPlanLabel separates this from an explicit empty label.
      get { return planLabel_ ?? PlanLabelDefaultValue; }
      set {
        planLabel_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "plan_label" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPlanLabel {
      // Presence here means the backing field is not null, rather than a bit in _hasBits0.
      get { return planLabel_ != null; }
    }
    /// <summary>Clears the value of the "plan_label" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPlanLabel() {
      // Setting null directly is the only way back to absent, because the setter rejects null.
      planLabel_ = null;
    }

    /// <summary>Field number for the "updated_at_utc" field.</summary>
    public const int UpdatedAtUtcFieldNumber = 4;
    private global::Google.Protobuf.WellKnownTypes.Timestamp updatedAtUtc_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp UpdatedAtUtc {
      get { return updatedAtUtc_; }
      set {
        updatedAtUtc_ = value;
      }
    }

    /// <summary>Field number for the "windows" field.</summary>
    public const int WindowsFieldNumber = 5;
    /// <summary>
    /// Tag 42 is field 5 with wire type 2: (5 &lt;&lt; 3) | 2.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorLimitWindowDto> _repeated_windows_codec
        = pb::FieldCodec.ForMessage(42, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorLimitWindowDto.Parser);
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorLimitWindowDto> windows_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorLimitWindowDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorLimitWindowDto> Windows {
      get { return windows_; }
    }

    /// <summary>Field number for the "balance_usd" field.</summary>
    public const int BalanceUsdFieldNumber = 6;
    private double balanceUsd_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public double BalanceUsd {
      // An unset balance reads as 0.0. HasBalanceUsd distinguishes it from an explicit zero.
      get { if ((_hasBits0 & 1) != 0) { return balanceUsd_; } else { return BalanceUsdDefaultValue; } }
      set {
        _hasBits0 |= 1;
        balanceUsd_ = value;
      }
    }
    /// <summary>Gets whether the "balance_usd" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasBalanceUsd {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "balance_usd" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearBalanceUsd() {
      // Clears only bit 1. The stored double stays but is hidden and skipped.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "reset_credits" field.</summary>
    public const int ResetCreditsFieldNumber = 7;
    private global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorResetCreditsDto resetCredits_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorResetCreditsDto ResetCredits {
      get { return resetCredits_; }
      set {
        resetCredits_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as TokenMonitorLimitProviderDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(TokenMonitorLimitProviderDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String fields are compared by ordinal value through their getters, so an absent label
      // compares equal to "".
      if (Provider != other.Provider) return false;
      if (Status != other.Status) return false;
      if (PlanLabel != other.PlanLabel) return false;
      if (!object.Equals(UpdatedAtUtc, other.UpdatedAtUtc)) return false;
      if(!windows_.Equals(other.windows_)) return false;
      // Compares raw bits. A NaN equals itself when its bits match, and 0.0 differs from -0.0.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(BalanceUsd, other.BalanceUsd)) return false;
      if (!object.Equals(ResetCredits, other.ResetCredits)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Empty strings are skipped, matching their omission on the wire.
      if (Provider.Length != 0) hash ^= Provider.GetHashCode();
      if (Status.Length != 0) hash ^= Status.GetHashCode();
      if (HasPlanLabel) hash ^= PlanLabel.GetHashCode();
      if (updatedAtUtc_ != null) hash ^= UpdatedAtUtc.GetHashCode();
      hash ^= windows_.GetHashCode();
      // Hashes the raw bits, consistent with the bitwise equality above.
      if (HasBalanceUsd) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(BalanceUsd);
      if (resetCredits_ != null) hash ^= ResetCredits.GetHashCode();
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
      // Provider and Status are written only when non-empty, so "" and unset look the same on the
      // wire.
      if (Provider.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Provider);
      }
      if (Status.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Status);
      }
      // Written whenever present, even if empty. An explicit "" costs two bytes: tag 26 and a zero
      // length.
      if (HasPlanLabel) {
        output.WriteRawTag(26);
        output.WriteString(PlanLabel);
      }
      if (updatedAtUtc_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(UpdatedAtUtc);
      }
      // Written between fields 4 and 6, so output stays in ascending field-number order.
      windows_.WriteTo(ref output, _repeated_windows_codec);
      if (HasBalanceUsd) {
        // Tag 49 is (6 << 3) | 1, wire type 1, which is fixed 64-bit. The value follows as 8
        // bytes.
        output.WriteRawTag(49);
        output.WriteDouble(BalanceUsd);
      }
      if (resetCredits_ != null) {
        output.WriteRawTag(58);
        output.WriteMessage(ResetCredits);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Provider.Length != 0) {
        // Counts the UTF-8 byte length plus its varint length prefix. For example, "abc" gives 1 +
        // 1 + 3 = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Provider);
      }
      if (Status.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Status);
      }
      if (HasPlanLabel) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PlanLabel);
      }
      if (updatedAtUtc_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(UpdatedAtUtc);
      }
      size += windows_.CalculateSize(_repeated_windows_codec);
      if (HasBalanceUsd) {
        // A tag byte plus a fixed 8-byte double gives 9 bytes, whatever the value.
        size += 1 + 8;
      }
      if (resetCredits_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ResetCredits);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(TokenMonitorLimitProviderDto other) {
      if (other == null) {
        return;
      }
      // Only non-empty strings overwrite this side. An empty Provider or Status in other cannot
      // clear the value here.
      if (other.Provider.Length != 0) {
        Provider = other.Provider;
      }
      if (other.Status.Length != 0) {
        Status = other.Status;
      }
      // A present label is copied even when empty, so an explicit "" does overwrite.
      if (other.HasPlanLabel) {
        PlanLabel = other.PlanLabel;
      }
      if (other.updatedAtUtc_ != null) {
        if (updatedAtUtc_ == null) {
          UpdatedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        UpdatedAtUtc.MergeFrom(other.UpdatedAtUtc);
      }
      // Windows from other are appended, not matched or deduplicated.
      windows_.Add(other.windows_);
      if (other.HasBalanceUsd) {
        BalanceUsd = other.BalanceUsd;
      }
      // Reset credits merge recursively into this side's instance, creating an empty one first if
      // needed.
      if (other.resetCredits_ != null) {
        if (resetCredits_ == null) {
          ResetCredits = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorResetCreditsDto();
        }
        ResetCredits.MergeFrom(other.ResetCredits);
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
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Tags that match no case below are stored for rewriting, as in the parent message.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            Provider = input.ReadString();
            break;
          }
          case 18: {
            Status = input.ReadString();
            break;
          }
          case 26: {
            // A decoded empty string still marks the label present.
            PlanLabel = input.ReadString();
            break;
          }
          case 34: {
            if (updatedAtUtc_ == null) {
              UpdatedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(UpdatedAtUtc);
            break;
          }
          case 42: {
            // Each tag-42 occurrence decodes one window and appends it.
            windows_.AddEntriesFrom(ref input, _repeated_windows_codec);
            break;
          }
          case 49: {
            // Reads 8 bytes. The setter sets bit 1, so a decoded 0.0 counts as present.
            BalanceUsd = input.ReadDouble();
            break;
          }
          case 58: {
            // Repeated occurrences of field 7 merge into the same ResetCredits instance instead of
            // replacing it.
            if (resetCredits_ == null) {
              ResetCredits = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorResetCreditsDto();
            }
            input.ReadMessage(ResetCredits);
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
