/*
 * Holds one token-monitor history sample as a protobuf message and converts it to and from the
 * protobuf binary wire format. Source and Status treat an empty string as absent. FailureReason,
 * DateKey and the three quota strings use null for unset. TotalTokens and CostUsd track presence
 * through bits in _hasBits0. InternalWriteTo, CalculateSize and InternalMergeFrom walk the same
 * fields with the same tags, so the computed size must match the bytes written and the parser must
 * accept every tag the writer emits. Merging overwrites present scalars, merges the timestamp and
 * appends to the two repeated lists, while unrecognised tags are kept in _unknownFields and
 * written back out.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1 {

  #region Messages
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class TokenMonitorHistorySampleDto : pb::IMessage<TokenMonitorHistorySampleDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory builds an empty instance that parsing then fills through
    /// InternalMergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<TokenMonitorHistorySampleDto> _parser = new pb::MessageParser<TokenMonitorHistorySampleDto>(() => new TokenMonitorHistorySampleDto());
    /// <summary>
    /// Stays null until a tag with no case in InternalMergeFrom is read or unknown fields are
    /// merged from another message; equality, hashing, sizing and writing all skip it while it is
    /// null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits for the two value-type fields: value 1 for TotalTokens and value 2 for
    /// CostUsd, since the backing values alone cannot tell an unset zero from a set one.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<TokenMonitorHistorySampleDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the descriptor up by position, so this index must match where this message sits
      // among the message types of the reflection descriptor.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StatisticsReflection.Descriptor.MessageTypes[7]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public TokenMonitorHistorySampleDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public TokenMonitorHistorySampleDto(TokenMonitorHistorySampleDto other) : this() {
      // Copies the presence bits so TotalTokens and CostUsd keep their set or unset state along
      // with their values.
      _hasBits0 = other._hasBits0;
      // The timestamp is cloned rather than shared, so changing the time in one copy does not show
      // in the other; strings are immutable and can be copied by reference.
      observedAtUtc_ = other.observedAtUtc_ != null ? other.observedAtUtc_.Clone() : null;
      source_ = other.source_;
      status_ = other.status_;
      failureReason_ = other.failureReason_;
      dateKey_ = other.dateKey_;
      totalTokens_ = other.totalTokens_;
      costUsd_ = other.costUsd_;
      // Each repeated field gets its own list through Clone, so adding or removing entries on the
      // copy leaves the source's list unchanged.
      periods_ = other.periods_.Clone();
      windows_ = other.windows_.Clone();
      quotaSource_ = other.quotaSource_;
      quotaStatus_ = other.quotaStatus_;
      quotaFailureReason_ = other.quotaFailureReason_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public TokenMonitorHistorySampleDto Clone() {
      return new TokenMonitorHistorySampleDto(this);
    }

    /// <summary>Field number for the "observed_at_utc" field.</summary>
    public const int ObservedAtUtcFieldNumber = 1;
    /// <summary>
    /// Message-typed field where null means absent; unlike the strings, the getter returns no
    /// default, so callers reading ObservedAtUtc must handle null.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp observedAtUtc_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Google.Protobuf.WellKnownTypes.Timestamp ObservedAtUtc {
      get { return observedAtUtc_; }
      set {
        observedAtUtc_ = value;
      }
    }

    /// <summary>Field number for the "source" field.</summary>
    public const int SourceFieldNumber = 2;
    private string source_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Source {
      get { return source_; }
      set {
        // Source uses implicit presence: an empty string is the default and is not written, hashed
        // or merged, and CheckNotNull rejects null with an ArgumentNullException.
        source_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "status" field.</summary>
    public const int StatusFieldNumber = 3;
    private string status_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Status {
      get { return status_; }
      set {
        status_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "failure_reason" field.</summary>
    public const int FailureReasonFieldNumber = 4;
    private static readonly string FailureReasonDefaultValue = "";

    /// <summary>
    /// Null here means the field is unset, which the getter hides by returning an empty string; use
    /// HasFailureReason to tell unset from an explicit empty value, which is still serialized.
    /// </summary>
    private string failureReason_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string FailureReason {
      get { return failureReason_ ?? FailureReasonDefaultValue; }
      set {
        failureReason_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "failure_reason" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasFailureReason {
      get { return failureReason_ != null; }
    }
    /// <summary>Clears the value of the "failure_reason" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearFailureReason() {
      failureReason_ = null;
    }

    /// <summary>Field number for the "date_key" field.</summary>
    public const int DateKeyFieldNumber = 5;
    private static readonly string DateKeyDefaultValue = "";

    /// <summary>
    /// Same null-means-unset scheme as FailureReason; clearing sets it back to null so the field is
    /// no longer written.
    /// </summary>
    private string dateKey_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string DateKey {
      get { return dateKey_ ?? DateKeyDefaultValue; }
      set {
        dateKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "date_key" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasDateKey {
      get { return dateKey_ != null; }
    }
    /// <summary>Clears the value of the "date_key" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearDateKey() {
      dateKey_ = null;
    }

    /// <summary>Field number for the "total_tokens" field.</summary>
    public const int TotalTokensFieldNumber = 6;
    private static readonly long TotalTokensDefaultValue = 0L;

    private long totalTokens_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long TotalTokens {
      // Returns the stored value only when bit 1 is set and zero otherwise, even if totalTokens_
      // still holds an older value.
      get { if ((_hasBits0 & 1) != 0) { return totalTokens_; } else { return TotalTokensDefaultValue; } }
      set {
        _hasBits0 |= 1;
        totalTokens_ = value;
      }
    }
    /// <summary>Gets whether the "total_tokens" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasTotalTokens {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "total_tokens" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearTotalTokens() {
      // Clearing only drops the presence bit and leaves totalTokens_ as it was; the getter masks
      // it and the next set overwrites it.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "cost_usd" field.</summary>
    public const int CostUsdFieldNumber = 7;
    private static readonly double CostUsdDefaultValue = 0D;

    private double costUsd_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double CostUsd {
      // Same scheme as TotalTokens but on bit value 2; a stored value is ignored until CostUsd is
      // set again.
      get { if ((_hasBits0 & 2) != 0) { return costUsd_; } else { return CostUsdDefaultValue; } }
      set {
        _hasBits0 |= 2;
        costUsd_ = value;
      }
    }
    /// <summary>Gets whether the "cost_usd" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasCostUsd {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "cost_usd" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearCostUsd() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "periods" field.</summary>
    public const int PeriodsFieldNumber = 8;
    /// <summary>
    /// Codec for field 8 with tag 66, which is 8 shifted left three bits plus wire type 2 for
    /// length-delimited; each period is read and written as its own length-prefixed entry.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorHistoryPeriodDto> _repeated_periods_codec
        = pb::FieldCodec.ForMessage(66, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorHistoryPeriodDto.Parser);
    /// <summary>
    /// Readonly list that is never replaced and is never null; Periods exposes it for in-place
    /// edits, and an empty list means no entries.
    /// </summary>
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorHistoryPeriodDto> periods_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorHistoryPeriodDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorHistoryPeriodDto> Periods {
      get { return periods_; }
    }

    /// <summary>Field number for the "windows" field.</summary>
    public const int WindowsFieldNumber = 9;
    /// <summary>
    /// Field 9 uses tag 74, which is 9 shifted left three bits plus wire type 2, one
    /// length-prefixed entry per window.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorHistoryWindowDto> _repeated_windows_codec
        = pb::FieldCodec.ForMessage(74, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorHistoryWindowDto.Parser);
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorHistoryWindowDto> windows_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorHistoryWindowDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.TokenMonitorHistoryWindowDto> Windows {
      get { return windows_; }
    }

    /// <summary>Field number for the "quota_source" field.</summary>
    public const int QuotaSourceFieldNumber = 10;
    private static readonly string QuotaSourceDefaultValue = "";

    /// <summary>
    /// QuotaSource, QuotaStatus and QuotaFailureReason follow the same null-means-unset scheme as
    /// FailureReason.
    /// </summary>
    private string quotaSource_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string QuotaSource {
      get { return quotaSource_ ?? QuotaSourceDefaultValue; }
      set {
        quotaSource_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "quota_source" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasQuotaSource {
      get { return quotaSource_ != null; }
    }
    /// <summary>Clears the value of the "quota_source" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearQuotaSource() {
      quotaSource_ = null;
    }

    /// <summary>Field number for the "quota_status" field.</summary>
    public const int QuotaStatusFieldNumber = 11;
    private static readonly string QuotaStatusDefaultValue = "";

    private string quotaStatus_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string QuotaStatus {
      get { return quotaStatus_ ?? QuotaStatusDefaultValue; }
      set {
        quotaStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "quota_status" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasQuotaStatus {
      get { return quotaStatus_ != null; }
    }
    /// <summary>Clears the value of the "quota_status" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearQuotaStatus() {
      quotaStatus_ = null;
    }

    /// <summary>Field number for the "quota_failure_reason" field.</summary>
    public const int QuotaFailureReasonFieldNumber = 12;
    private static readonly string QuotaFailureReasonDefaultValue = "";

    private string quotaFailureReason_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string QuotaFailureReason {
      get { return quotaFailureReason_ ?? QuotaFailureReasonDefaultValue; }
      set {
        quotaFailureReason_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "quota_failure_reason" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasQuotaFailureReason {
      get { return quotaFailureReason_ != null; }
    }
    /// <summary>Clears the value of the "quota_failure_reason" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearQuotaFailureReason() {
      quotaFailureReason_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as TokenMonitorHistorySampleDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(TokenMonitorHistorySampleDto other) {
      // A null argument is never equal, and the same reference is equal without comparing any
      // fields.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The timestamp compares by value, with two nulls counting as equal; strings and numbers
      // compare through their getters, so an unset optional field reads the same as one set to its
      // default.
      if (!object.Equals(ObservedAtUtc, other.ObservedAtUtc)) return false;
      if (Source != other.Source) return false;
      if (Status != other.Status) return false;
      if (FailureReason != other.FailureReason) return false;
      if (DateKey != other.DateKey) return false;
      if (TotalTokens != other.TotalTokens) return false;
      // Compares the bit patterns of the doubles, so two NaN values with the same bits are equal
      // and 0.0 differs from -0.0, unlike the == operator.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(CostUsd, other.CostUsd)) return false;
      // Repeated fields compare element by element in order.
      if(!periods_.Equals(other.periods_)) return false;
      if(!windows_.Equals(other.windows_)) return false;
      if (QuotaSource != other.QuotaSource) return false;
      if (QuotaStatus != other.QuotaStatus) return false;
      if (QuotaFailureReason != other.QuotaFailureReason) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // XOR-combines the hash of each field that is present, or non-empty for Source and Status,
      // so absent fields contribute nothing.
      int hash = 1;
      if (observedAtUtc_ != null) hash ^= ObservedAtUtc.GetHashCode();
      if (Source.Length != 0) hash ^= Source.GetHashCode();
      if (Status.Length != 0) hash ^= Status.GetHashCode();
      if (HasFailureReason) hash ^= FailureReason.GetHashCode();
      if (HasDateKey) hash ^= DateKey.GetHashCode();
      if (HasTotalTokens) hash ^= TotalTokens.GetHashCode();
      // Hashes the same bit pattern that the equality check compares.
      if (HasCostUsd) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(CostUsd);
      hash ^= periods_.GetHashCode();
      hash ^= windows_.GetHashCode();
      if (HasQuotaSource) hash ^= QuotaSource.GetHashCode();
      if (HasQuotaStatus) hash ^= QuotaStatus.GetHashCode();
      if (HasQuotaFailureReason) hash ^= QuotaFailureReason.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Renders the message as JSON text for debugging.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Goes through the buffer-based writer, which calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Writes fields in ascending field number, each preceded by a one-byte tag; for example, 10
      // is field 1 shifted left three bits plus wire type 2 for the nested timestamp.
      if (observedAtUtc_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(ObservedAtUtc);
      }
      if (Source.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Source);
      }
      if (Status.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Status);
      }
      if (HasFailureReason) {
        output.WriteRawTag(34);
        output.WriteString(FailureReason);
      }
      if (HasDateKey) {
        output.WriteRawTag(42);
        output.WriteString(DateKey);
      }
      if (HasTotalTokens) {
        // Tag 48 is field 6 with wire type 0, so the value goes out as a varint; a negative count
        // takes ten bytes.
        output.WriteRawTag(48);
        output.WriteInt64(TotalTokens);
      }
      if (HasCostUsd) {
        // Tag 57 is field 7 with wire type 1, an eight-byte fixed-width value.
        output.WriteRawTag(57);
        output.WriteDouble(CostUsd);
      }
      // The codec writes repeated entries one by one, and an empty list writes nothing.
      periods_.WriteTo(ref output, _repeated_periods_codec);
      windows_.WriteTo(ref output, _repeated_windows_codec);
      if (HasQuotaSource) {
        output.WriteRawTag(82);
        output.WriteString(QuotaSource);
      }
      if (HasQuotaStatus) {
        output.WriteRawTag(90);
        output.WriteString(QuotaStatus);
      }
      if (HasQuotaFailureReason) {
        output.WriteRawTag(98);
        output.WriteString(QuotaFailureReason);
      }
      // Unknown fields kept from parsing are appended after the known fields so they survive a
      // round trip.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Must mirror InternalWriteTo field for field; every tag used here is below 128 and takes
      // one byte, hence the leading 1 in each term.
      int size = 0;
      if (observedAtUtc_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ObservedAtUtc);
      }
      if (Source.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Source);
      }
      if (Status.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Status);
      }
      if (HasFailureReason) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FailureReason);
      }
      if (HasDateKey) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DateKey);
      }
      // For example, TotalTokens = 300 needs a two-byte varint, so this adds 1 + 2 = 3.
      if (HasTotalTokens) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(TotalTokens);
      }
      if (HasCostUsd) {
        // A double always takes one tag byte plus eight value bytes, nine in all, whatever its
        // value.
        size += 1 + 8;
      }
      size += periods_.CalculateSize(_repeated_periods_codec);
      size += windows_.CalculateSize(_repeated_windows_codec);
      if (HasQuotaSource) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(QuotaSource);
      }
      if (HasQuotaStatus) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(QuotaStatus);
      }
      if (HasQuotaFailureReason) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(QuotaFailureReason);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(TokenMonitorHistorySampleDto other) {
      // Merging null changes nothing.
      if (other == null) {
        return;
      }
      // The timestamp is merged into the existing one rather than replaced, and an empty one is
      // created first when this message has none.
      if (other.observedAtUtc_ != null) {
        if (observedAtUtc_ == null) {
          ObservedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        ObservedAtUtc.MergeFrom(other.ObservedAtUtc);
      }
      // An empty Source or Status in other leaves this value unchanged; a present optional field
      // overwrites even when it holds an empty string or zero.
      if (other.Source.Length != 0) {
        Source = other.Source;
      }
      if (other.Status.Length != 0) {
        Status = other.Status;
      }
      if (other.HasFailureReason) {
        FailureReason = other.FailureReason;
      }
      if (other.HasDateKey) {
        DateKey = other.DateKey;
      }
      if (other.HasTotalTokens) {
        TotalTokens = other.TotalTokens;
      }
      if (other.HasCostUsd) {
        CostUsd = other.CostUsd;
      }
      // Repeated fields append other's entries after the existing ones instead of replacing them.
      periods_.Add(other.periods_);
      windows_.Add(other.windows_);
      if (other.HasQuotaSource) {
        QuotaSource = other.QuotaSource;
      }
      if (other.HasQuotaStatus) {
        QuotaStatus = other.QuotaStatus;
      }
      if (other.HasQuotaFailureReason) {
        QuotaFailureReason = other.QuotaFailureReason;
      }
      // Unknown fields from both messages are combined into this message's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads through the buffer-based parser, which calls InternalMergeFrom below.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads tags until ReadTag returns 0 at the end of the input or of the enclosing
      // length-limited message.
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 marks the end of a group, and returning here hands that tag back to the caller
      // that started the group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag without a case is kept in _unknownFields instead of being dropped, including
            // a known field number sent with another wire type.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated timestamp tag merges into the value already read, so later occurrences
            // update its fields rather than replace the whole timestamp.
            if (observedAtUtc_ == null) {
              ObservedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(ObservedAtUtc);
            break;
          }
          case 18: {
            Source = input.ReadString();
            break;
          }
          case 26: {
            Status = input.ReadString();
            break;
          }
          // Assigning through the setter marks the optional field present even when the string
          // read is empty.
          case 34: {
            FailureReason = input.ReadString();
            break;
          }
          case 42: {
            DateKey = input.ReadString();
            break;
          }
          case 48: {
            // The setter also sets bit value 1 of _hasBits0, so a parsed zero still counts as
            // present.
            TotalTokens = input.ReadInt64();
            break;
          }
          case 57: {
            CostUsd = input.ReadDouble();
            break;
          }
          case 66: {
            // Each occurrence of tag 66 appends one period, so entries interleaved with other
            // fields still end up in wire order.
            periods_.AddEntriesFrom(ref input, _repeated_periods_codec);
            break;
          }
          case 74: {
            windows_.AddEntriesFrom(ref input, _repeated_windows_codec);
            break;
          }
          case 82: {
            QuotaSource = input.ReadString();
            break;
          }
          case 90: {
            QuotaStatus = input.ReadString();
            break;
          }
          case 98: {
            QuotaFailureReason = input.ReadString();
            break;
          }
        }
      }
    }

  }
  #endregion
}

#endregion Designer generated code
