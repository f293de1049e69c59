/*
 * Carries one period's figures (a period string, a token total, a double cost and six optional
 * int64 counters) as a protobuf message that can be parsed, written, compared, cloned and merged.
 * Parsing runs from Parser or MergeFrom(CodedInputStream) into InternalMergeFrom, which sends each
 * wire tag to a property setter. Writing runs from WriteTo into InternalWriteTo, and CalculateSize
 * must report exactly the bytes that method emits. The six optional counters share _hasBits0, one
 * bit each: setters set the bit and Clear methods drop it. Their getters, the Has properties, the
 * writer, the size count, the merge and the hash all read that bit, while the first three fields
 * have no bit and count as absent whenever they hold their default.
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
  public sealed partial class TokenMonitorHistoryPeriodDto : pb::IMessage<TokenMonitorHistoryPeriodDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The parser creates each instance through the public parameterless constructor, so
    /// OnConstruction also runs for parsed messages before the wire data is merged in.
    /// </summary>
    private static readonly pb::MessageParser<TokenMonitorHistoryPeriodDto> _parser = new pb::MessageParser<TokenMonitorHistoryPeriodDto>(() => new TokenMonitorHistoryPeriodDto());
    /// <summary>
    /// Holds fields whose tags this class does not handle, so they can be written back out
    /// unchanged; it stays null until the first such field is read or merged.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits for the optional counters: 1 cacheReadTokens, 2 cacheWriteTokens, 4
    /// outputTokens, 8 timedTokens, 16 timedOutputTokens, 32 timedDurationMs. Period, TotalTokens
    /// and CostUsd have no bit.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<TokenMonitorHistoryPeriodDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Picks this message by its position, 8, in the message types of the StatisticsReflection
      // file descriptor.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StatisticsReflection.Descriptor.MessageTypes[8]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TokenMonitorHistoryPeriodDto() {
      // Calls the partial hook; if no part of the class implements OnConstruction, the call does
      // nothing.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TokenMonitorHistoryPeriodDto(TokenMonitorHistoryPeriodDto other) : this() {
      // Copying the bits carries presence over, so a copy reports the same Has values as the
      // source, even for counters explicitly set to 0.
      _hasBits0 = other._hasBits0;
      // Backing fields are assigned directly instead of through the setters, so presence comes
      // only from the copied _hasBits0 and no extra bits get set.
      period_ = other.period_;
      totalTokens_ = other.totalTokens_;
      costUsd_ = other.costUsd_;
      cacheReadTokens_ = other.cacheReadTokens_;
      cacheWriteTokens_ = other.cacheWriteTokens_;
      outputTokens_ = other.outputTokens_;
      timedTokens_ = other.timedTokens_;
      timedOutputTokens_ = other.timedOutputTokens_;
      timedDurationMs_ = other.timedDurationMs_;
      // The unknown fields are cloned rather than shared by reference, so a later merge into
      // either message leaves the other unchanged.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TokenMonitorHistoryPeriodDto Clone() {
      // Builds the copy through the copy constructor; the period string is shared, and strings are
      // immutable, while every other known field is a value type.
      return new TokenMonitorHistoryPeriodDto(this);
    }

    /// <summary>Field number for the "period" field.</summary>
    public const int PeriodFieldNumber = 1;
    private string period_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Period {
      get { return period_; }
      set {
        // Null is rejected with ArgumentNullException. The empty string is the value that means
        // "not set" and is never written to the wire.
        period_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "totalTokens" field.</summary>
    public const int TotalTokensFieldNumber = 2;
    private long totalTokens_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long TotalTokens {
      get { return totalTokens_; }
      set {
        // There is no presence tracking here: setting 0 cannot be told apart from never setting
        // it, and 0 is not serialized.
        totalTokens_ = value;
      }
    }

    /// <summary>Field number for the "costUsd" field.</summary>
    public const int CostUsdFieldNumber = 3;
    private double costUsd_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public double CostUsd {
      get { return costUsd_; }
      set {
        costUsd_ = value;
      }
    }

    /// <summary>Field number for the "cacheReadTokens" field.</summary>
    public const int CacheReadTokensFieldNumber = 4;
    /// <summary>
    /// The value the getter returns while bit 1 of _hasBits0 is clear.
    /// </summary>
    private readonly static long CacheReadTokensDefaultValue = 0L;

    private long cacheReadTokens_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CacheReadTokens {
      // Returns the stored value only while bit 1 is set. After ClearCacheReadTokens the old
      // number stays in cacheReadTokens_ but is hidden behind the default.
      get { if ((_hasBits0 & 1) != 0) { return cacheReadTokens_; } else { return CacheReadTokensDefaultValue; } }
      set {
        // Any assignment, including 0, marks the field present. For example, CacheReadTokens = 0
        // makes HasCacheReadTokens true and causes tag 32 and a single zero byte to be written.
        _hasBits0 |= 1;
        cacheReadTokens_ = value;
      }
    }
    /// <summary>Gets whether the "cacheReadTokens" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCacheReadTokens {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "cacheReadTokens" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCacheReadTokens() {
      // Only the presence bit is cleared. The stored number is left in place, and the getter
      // returns 0 from now on.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "cacheWriteTokens" field.</summary>
    public const int CacheWriteTokensFieldNumber = 5;
    private readonly static long CacheWriteTokensDefaultValue = 0L;

    private long cacheWriteTokens_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CacheWriteTokens {
      // Same pattern with bit 2; a cleared or never-set field reads as 0.
      get { if ((_hasBits0 & 2) != 0) { return cacheWriteTokens_; } else { return CacheWriteTokensDefaultValue; } }
      set {
        _hasBits0 |= 2;
        cacheWriteTokens_ = value;
      }
    }
    /// <summary>Gets whether the "cacheWriteTokens" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCacheWriteTokens {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "cacheWriteTokens" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCacheWriteTokens() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "outputTokens" field.</summary>
    public const int OutputTokensFieldNumber = 6;
    private readonly static long OutputTokensDefaultValue = 0L;

    private long outputTokens_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long OutputTokens {
      // Same pattern with bit 4.
      get { if ((_hasBits0 & 4) != 0) { return outputTokens_; } else { return OutputTokensDefaultValue; } }
      set {
        _hasBits0 |= 4;
        outputTokens_ = value;
      }
    }
    /// <summary>Gets whether the "outputTokens" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasOutputTokens {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "outputTokens" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearOutputTokens() {
      _hasBits0 &= ~4;
    }

    /// <summary>Field number for the "timedTokens" field.</summary>
    public const int TimedTokensFieldNumber = 7;
    private readonly static long TimedTokensDefaultValue = 0L;

    private long timedTokens_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long TimedTokens {
      // Same pattern with bit 8.
      get { if ((_hasBits0 & 8) != 0) { return timedTokens_; } else { return TimedTokensDefaultValue; } }
      set {
        _hasBits0 |= 8;
        timedTokens_ = value;
      }
    }
    /// <summary>Gets whether the "timedTokens" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTimedTokens {
      get { return (_hasBits0 & 8) != 0; }
    }
    /// <summary>Clears the value of the "timedTokens" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTimedTokens() {
      _hasBits0 &= ~8;
    }

    /// <summary>Field number for the "timedOutputTokens" field.</summary>
    public const int TimedOutputTokensFieldNumber = 8;
    private readonly static long TimedOutputTokensDefaultValue = 0L;

    private long timedOutputTokens_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long TimedOutputTokens {
      // Same pattern with bit 16.
      get { if ((_hasBits0 & 16) != 0) { return timedOutputTokens_; } else { return TimedOutputTokensDefaultValue; } }
      set {
        _hasBits0 |= 16;
        timedOutputTokens_ = value;
      }
    }
    /// <summary>Gets whether the "timedOutputTokens" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTimedOutputTokens {
      get { return (_hasBits0 & 16) != 0; }
    }
    /// <summary>Clears the value of the "timedOutputTokens" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTimedOutputTokens() {
      _hasBits0 &= ~16;
    }

    /// <summary>Field number for the "timedDurationMs" field.</summary>
    public const int TimedDurationMsFieldNumber = 9;
    private readonly static long TimedDurationMsDefaultValue = 0L;

    private long timedDurationMs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long TimedDurationMs {
      // Same pattern with bit 32, the highest bit this message uses.
      get { if ((_hasBits0 & 32) != 0) { return timedDurationMs_; } else { return TimedDurationMsDefaultValue; } }
      set {
        _hasBits0 |= 32;
        timedDurationMs_ = value;
      }
    }
    /// <summary>Gets whether the "timedDurationMs" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTimedDurationMs {
      get { return (_hasBits0 & 32) != 0; }
    }
    /// <summary>Clears the value of the "timedDurationMs" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTimedDurationMs() {
      _hasBits0 &= ~32;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // Any object that is not a TokenMonitorHistoryPeriodDto, null included, becomes null through
      // the as cast and so compares unequal.
      return Equals(other as TokenMonitorHistoryPeriodDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(TokenMonitorHistoryPeriodDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared through their getters, so presence itself is not compared. An unset
      // counter and one set to 0 are equal here, even though only the second is serialized.
      if (Period != other.Period) return false;
      if (TotalTokens != other.TotalTokens) return false;
      // The comparison is bitwise: NaN equals a NaN with the same bits, and 0.0 differs from -0.0.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(CostUsd, other.CostUsd)) return false;
      if (CacheReadTokens != other.CacheReadTokens) return false;
      if (CacheWriteTokens != other.CacheWriteTokens) return false;
      if (OutputTokens != other.OutputTokens) return false;
      if (TimedTokens != other.TimedTokens) return false;
      if (TimedOutputTokens != other.TimedOutputTokens) return false;
      if (TimedDurationMs != other.TimedDurationMs) return false;
      // Unknown fields take part as well, so two messages with the same known values but different
      // extra wire data are unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // A term is mixed in only where the field would be written. A counter set to 0 adds the hash
      // of 0L, which is 0, so it hashes the same as an unset one, matching Equals.
      if (Period.Length != 0) hash ^= Period.GetHashCode();
      if (TotalTokens != 0L) hash ^= TotalTokens.GetHashCode();
      if (CostUsd != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(CostUsd);
      if (HasCacheReadTokens) hash ^= CacheReadTokens.GetHashCode();
      if (HasCacheWriteTokens) hash ^= CacheWriteTokens.GetHashCode();
      if (HasOutputTokens) hash ^= OutputTokens.GetHashCode();
      if (HasTimedTokens) hash ^= TimedTokens.GetHashCode();
      if (HasTimedOutputTokens) hash ^= TimedOutputTokens.GetHashCode();
      if (HasTimedDurationMs) hash ^= TimedDurationMs.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Produces JSON diagnostic text, which the DebuggerDisplay attribute also shows.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage hands control to InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order. Each tag is (field number << 3) | wire type, for
      // example 10 = 1<<3|2 for the length-delimited string and 16 = 2<<3|0 for a varint.
      if (Period.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Period);
      }
      if (TotalTokens != 0L) {
        output.WriteRawTag(16);
        output.WriteInt64(TotalTokens);
      }
      // Tag 25 is 3<<3|1, the fixed 64-bit type. Because -0.0 == 0D is true, negative zero is
      // skipped and reads back as 0.
      if (CostUsd != 0D) {
        output.WriteRawTag(25);
        output.WriteDouble(CostUsd);
      }
      // Optional counters are written whenever their bit is set, even when the value is 0.
      if (HasCacheReadTokens) {
        output.WriteRawTag(32);
        output.WriteInt64(CacheReadTokens);
      }
      if (HasCacheWriteTokens) {
        output.WriteRawTag(40);
        output.WriteInt64(CacheWriteTokens);
      }
      if (HasOutputTokens) {
        output.WriteRawTag(48);
        output.WriteInt64(OutputTokens);
      }
      if (HasTimedTokens) {
        output.WriteRawTag(56);
        output.WriteInt64(TimedTokens);
      }
      if (HasTimedOutputTokens) {
        output.WriteRawTag(64);
        output.WriteInt64(TimedOutputTokens);
      }
      if (HasTimedDurationMs) {
        output.WriteRawTag(72);
        output.WriteInt64(TimedDurationMs);
      }
      if (_unknownFields != null) {
        // Unknown fields are written last, after all known fields.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must add up exactly the bytes InternalWriteTo emits, since the result is used to size
      // output and length prefixes.
      int size = 0;
      if (Period.Length != 0) {
        // The 1 is the one-byte tag, since field numbers up to 15 fit in one byte.
        // ComputeStringSize adds the length varint and the UTF-8 bytes, so a 7-character ASCII
        // period costs 1+1+7 = 9 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Period);
      }
      if (TotalTokens != 0L) {
        // Int64 values are varints: 1 byte for 0–127 and 10 bytes for any negative number. For
        // example, TotalTokens = 300 costs 1+2 = 3 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(TotalTokens);
      }
      if (CostUsd != 0D) {
        // A double is always 8 fixed bytes after its tag.
        size += 1 + 8;
      }
      if (HasCacheReadTokens) {
        // Counted whenever present, so a counter set to 0 adds 1+1 = 2 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CacheReadTokens);
      }
      if (HasCacheWriteTokens) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CacheWriteTokens);
      }
      if (HasOutputTokens) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(OutputTokens);
      }
      if (HasTimedTokens) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(TimedTokens);
      }
      if (HasTimedOutputTokens) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(TimedOutputTokens);
      }
      if (HasTimedDurationMs) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(TimedDurationMs);
      }
      if (_unknownFields != null) {
        // The set reports its own encoded size, tags included.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(TokenMonitorHistoryPeriodDto other) {
      // A null source makes the merge a no-op.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so a merge can never reset Period, TotalTokens or
      // CostUsd. Merging a source with TotalTokens 0 into a target holding 500 leaves 500.
      if (other.Period.Length != 0) {
        Period = other.Period;
      }
      if (other.TotalTokens != 0L) {
        TotalTokens = other.TotalTokens;
      }
      if (other.CostUsd != 0D) {
        CostUsd = other.CostUsd;
      }
      // For counters presence decides: a source with CacheReadTokens explicitly 0 overwrites a
      // target's 40 with 0 and marks the field present in the target.
      if (other.HasCacheReadTokens) {
        CacheReadTokens = other.CacheReadTokens;
      }
      if (other.HasCacheWriteTokens) {
        CacheWriteTokens = other.CacheWriteTokens;
      }
      if (other.HasOutputTokens) {
        OutputTokens = other.OutputTokens;
      }
      if (other.HasTimedTokens) {
        TimedTokens = other.TimedTokens;
      }
      if (other.HasTimedOutputTokens) {
        TimedOutputTokens = other.TimedOutputTokens;
      }
      if (other.HasTimedDurationMs) {
        TimedDurationMs = other.TimedDurationMs;
      }
      // The source's unknown fields are added to this message's set, which is created if it is
      // still null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage hands control to InternalMergeFrom. Reading into a message that already
      // holds values merges the new data in rather than replacing the message.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 closes a group. Returning leaves that tag for a surrounding group reader to
      // handle.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not matched below, including a known field number sent with a different wire
            // type, is stored as an unknown field instead of causing a failure.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Values go through the setters, so counters read from the wire get their presence
            // bits set even when they are 0. If a field repeats, the last value wins.
            Period = input.ReadString();
            break;
          }
          case 16: {
            TotalTokens = input.ReadInt64();
            break;
          }
          case 25: {
            // Tag 25 reads a fixed 8-byte double, the same layout InternalWriteTo writes.
            CostUsd = input.ReadDouble();
            break;
          }
          case 32: {
            CacheReadTokens = input.ReadInt64();
            break;
          }
          case 40: {
            CacheWriteTokens = input.ReadInt64();
            break;
          }
          case 48: {
            OutputTokens = input.ReadInt64();
            break;
          }
          case 56: {
            TimedTokens = input.ReadInt64();
            break;
          }
          case 64: {
            TimedOutputTokens = input.ReadInt64();
            break;
          }
          case 72: {
            // Tag 72 is 9<<3|0, the varint for field 9. Its setter sets bit 32.
            TimedDurationMs = input.ReadInt64();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
