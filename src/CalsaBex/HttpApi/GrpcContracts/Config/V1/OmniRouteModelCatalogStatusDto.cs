/*
 * A protobuf message holds the status of a model catalog: a repeated list of entry messages, two
 * optional timestamps, a stale flag, a source string, and three fields with explicit presence
 * (last error, refresh duration, API endpoint). Bytes come in through the static parser and
 * InternalMergeFrom, which dispatches on wire tags. Bytes go out through InternalWriteTo.
 * CalculateSize must test exactly the same conditions as InternalWriteTo, or the computed length
 * will not match the bytes written. The two string fields track presence with a null backing
 * value, and the integer uses bit 1 of _hasBits0, so an explicit empty string or zero can be told
 * apart from an unset field.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace CalsaBex.HttpApi.GrpcContracts.Config.V1;

[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class OmniRouteModelCatalogStatusDto : pb::IMessage<OmniRouteModelCatalogStatusDto>
    , pb::IBufferMessage
{
    /// <summary>
    /// Collects fields whose tags this message does not recognise, so they survive a parse and
    /// re-serialise round trip and count in Equals. It stays null until the first such field is
    /// read or merged.
    /// </summary>
    private pb::UnknownFieldSet? _unknownFields;
    /// <summary>
    /// Bit value 1 marks RefreshDurationMs as set. It is the only bit used here, and it is copied
    /// by the copy constructor and cleared by ClearRefreshDurationMs.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<OmniRouteModelCatalogStatusDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the descriptor up by position in the reflection class's message list, so it depends
      // on that list's order.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmnirouteReflection.Descriptor.MessageTypes[11]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// The factory yields an empty instance that parsing then fills through MergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<OmniRouteModelCatalogStatusDto> _parser = new pb::MessageParser<OmniRouteModelCatalogStatusDto>(() => new OmniRouteModelCatalogStatusDto());
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteModelCatalogEntryDto> entries_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteModelCatalogEntryDto>();
    /// <summary>
    /// Tag 10 is field 1 shifted left three bits with wire type 2 (length-delimited): (1 &lt;&lt;
    /// 3) | 2 = 10. The same codec is used for writing, sizing and reading entries, so all three
    /// agree on framing.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteModelCatalogEntryDto> _repeated_entries_codec = pb::FieldCodec.ForMessage(10, global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteModelCatalogEntryDto.Parser);

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OmniRouteModelCatalogStatusDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OmniRouteModelCatalogStatusDto(OmniRouteModelCatalogStatusDto other) : this() {
      // Copying the presence bits keeps HasRefreshDurationMs the same in the copy, even when the
      // stored value is 0.
      _hasBits0 = other._hasBits0;
      entries_ = other.entries_.Clone();
      // The null check keeps an unset timestamp unset. Otherwise the mutable Timestamp is cloned,
      // so later edits to either message do not leak into the other.
      lastAttemptedAtUtc_ = other.lastAttemptedAtUtc_ != null ? other.lastAttemptedAtUtc_.Clone() : null;
      lastSuccessfulRefreshAtUtc_ = other.lastSuccessfulRefreshAtUtc_ != null ? other.lastSuccessfulRefreshAtUtc_.Clone() : null;
      isStale_ = other.isStale_;
      source_ = other.source_;
      lastError_ = other.lastError_;
      refreshDurationMs_ = other.refreshDurationMs_;
      apiEndpoint_ = other.apiEndpoint_;
      // UnknownFieldSet.Clone returns null for a null set, so a source with no unknown fields
      // yields a copy with none.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OmniRouteModelCatalogStatusDto Clone() {
      return new OmniRouteModelCatalogStatusDto(this);
    }

    /// <summary>Field number for the "entries" field.</summary>
    public const int EntriesFieldNumber = 1;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Config.V1.OmniRouteModelCatalogEntryDto> Entries {
      get { return entries_; }
    }

    /// <summary>Field number for the "last_attempted_at_utc" field.</summary>
    public const int LastAttemptedAtUtcFieldNumber = 2;
    /// <summary>
    /// Null means the field is absent. The getter returns null rather than a default Timestamp, so
    /// callers must check before use.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp? lastAttemptedAtUtc_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp LastAttemptedAtUtc {
      get { return lastAttemptedAtUtc_; }
      set {
        lastAttemptedAtUtc_ = value;
      }
    }

    /// <summary>Field number for the "last_successful_refresh_at_utc" field.</summary>
    public const int LastSuccessfulRefreshAtUtcFieldNumber = 3;
    private global::Google.Protobuf.WellKnownTypes.Timestamp? lastSuccessfulRefreshAtUtc_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp LastSuccessfulRefreshAtUtc {
      get { return lastSuccessfulRefreshAtUtc_; }
      set {
        lastSuccessfulRefreshAtUtc_ = value;
      }
    }

    /// <summary>Field number for the "is_stale" field.</summary>
    public const int IsStaleFieldNumber = 4;
    private bool isStale_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsStale {
      get { return isStale_; }
      set {
        isStale_ = value;
      }
    }

    /// <summary>Field number for the "source" field.</summary>
    public const int SourceFieldNumber = 5;
    /// <summary>
    /// With implicit presence, an empty string is never written, so after a round trip an empty
    /// Source and an unset one look the same.
    /// </summary>
    private string source_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Source {
      get { return source_; }
      set {
        // Assigning null throws ArgumentNullException instead of storing it. The same guard sits
        // on every string setter here.
        source_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "last_error" field.</summary>
    public const int LastErrorFieldNumber = 6;
    private readonly static string LastErrorDefaultValue = "";

    /// <summary>
    /// Null means unset. The getter substitutes an empty string, so only HasLastError can show
    /// whether an empty value was set explicitly.
    /// </summary>
    private string lastError_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LastError {
      get { return lastError_ ?? LastErrorDefaultValue; }
      set {
        lastError_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "last_error" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasLastError {
      get { return lastError_ != null; }
    }
    /// <summary>Clears the value of the "last_error" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearLastError() {
      // After clearing, HasLastError is false and the field is skipped by InternalWriteTo and
      // CalculateSize.
      lastError_ = null;
    }

    /// <summary>Field number for the "refresh_duration_ms" field.</summary>
    public const int RefreshDurationMsFieldNumber = 7;
    private readonly static int RefreshDurationMsDefaultValue = 0;

    private int refreshDurationMs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int RefreshDurationMs {
      // The stored integer is returned only while bit 1 is set. After ClearRefreshDurationMs the
      // old number stays in the field, but the getter hides it and reports 0.
      get { if ((_hasBits0 & 1) != 0) { return refreshDurationMs_; } else { return RefreshDurationMsDefaultValue; } }
      set {
        _hasBits0 |= 1;
        refreshDurationMs_ = value;
      }
    }
    /// <summary>Gets whether the "refresh_duration_ms" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasRefreshDurationMs {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "refresh_duration_ms" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearRefreshDurationMs() {
      // Only the presence bit is cleared. The backing value is left in place but becomes
      // unreachable through the getter.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "api_endpoint" field.</summary>
    public const int ApiEndpointFieldNumber = 8;
    private readonly static string ApiEndpointDefaultValue = "";

    private string apiEndpoint_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ApiEndpoint {
      get { return apiEndpoint_ ?? ApiEndpointDefaultValue; }
      set {
        apiEndpoint_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "api_endpoint" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasApiEndpoint {
      get { return apiEndpoint_ != null; }
    }
    /// <summary>Clears the value of the "api_endpoint" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearApiEndpoint() {
      apiEndpoint_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object? other) {
      // The "as" cast turns any other type into null, which the typed overload answers with false.
      return Equals(other as OmniRouteModelCatalogStatusDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(OmniRouteModelCatalogStatusDto? other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // RepeatedField equality compares element by element in order, so the same entries in a
      // different order are unequal.
      if(!entries_.Equals(other.entries_)) return false;
      // Static object.Equals treats two nulls as equal and a single null as unequal before it
      // calls Timestamp equality.
      if (!object.Equals(LastAttemptedAtUtc, other.LastAttemptedAtUtc)) return false;
      if (!object.Equals(LastSuccessfulRefreshAtUtc, other.LastSuccessfulRefreshAtUtc)) return false;
      if (IsStale != other.IsStale) return false;
      if (Source != other.Source) return false;
      // Comparison goes through the getters, so an unset LastError and one explicitly set to an
      // empty string compare equal here, although HasLastError differs.
      if (LastError != other.LastError) return false;
      // Likewise an unset RefreshDurationMs and an explicit 0 both read as 0 and compare equal.
      if (RefreshDurationMs != other.RefreshDurationMs) return false;
      if (ApiEndpoint != other.ApiEndpoint) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Fields are XOR-folded in only when present or non-default. Entries are always included,
      // since an empty list has its own hash.
      int hash = 1;
      hash ^= entries_.GetHashCode();
      if (lastAttemptedAtUtc_ != null) hash ^= LastAttemptedAtUtc.GetHashCode();
      if (lastSuccessfulRefreshAtUtc_ != null) hash ^= LastSuccessfulRefreshAtUtc.GetHashCode();
      if (IsStale != false) hash ^= IsStale.GetHashCode();
      if (Source.Length != 0) hash ^= Source.GetHashCode();
      if (HasLastError) hash ^= LastError.GetHashCode();
      if (HasRefreshDurationMs) hash ^= RefreshDurationMs.GetHashCode();
      if (HasApiEndpoint) hash ^= ApiEndpoint.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Produces JSON text for debugging, which the DebuggerDisplay attribute on the class also
      // shows.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes back into InternalWriteTo through the buffer-message interface.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each entry is written with tag 10 and a length prefix. An empty list writes nothing.
      entries_.WriteTo(ref output, _repeated_entries_codec);
      if (lastAttemptedAtUtc_ != null) {
        // 18 = (2 << 3) | 2: field 2, length-delimited.
        output.WriteRawTag(18);
        output.WriteMessage(LastAttemptedAtUtc);
      }
      if (lastSuccessfulRefreshAtUtc_ != null) {
        // 26 = (3 << 3) | 2: field 3, length-delimited.
        output.WriteRawTag(26);
        output.WriteMessage(LastSuccessfulRefreshAtUtc);
      }
      if (IsStale != false) {
        // 32 = (4 << 3) | 0: field 4 as a varint. False is the default and is skipped.
        output.WriteRawTag(32);
        output.WriteBool(IsStale);
      }
      if (Source.Length != 0) {
        // 42 = (5 << 3) | 2. An empty Source is skipped.
        output.WriteRawTag(42);
        output.WriteString(Source);
      }
      if (HasLastError) {
        // 50 = (6 << 3) | 2. The string is written whenever it is set, even if it is empty.
        output.WriteRawTag(50);
        output.WriteString(LastError);
      }
      if (HasRefreshDurationMs) {
        // 56 = (7 << 3) | 0. The number is written whenever bit 1 is set, even for 0. A negative
        // value takes a ten-byte varint.
        output.WriteRawTag(56);
        output.WriteInt32(RefreshDurationMs);
      }
      if (HasApiEndpoint) {
        // 66 = (8 << 3) | 2, written whenever set.
        output.WriteRawTag(66);
        output.WriteString(ApiEndpoint);
      }
      if (_unknownFields != null) {
        // Unknown fields go last, after all known fields.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Each "1 +" below counts the single tag byte. For example, Source "abc" adds 1 tag + 1
      // length + 3 bytes = 5.
      int size = 0;
      size += entries_.CalculateSize(_repeated_entries_codec);
      if (lastAttemptedAtUtc_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastAttemptedAtUtc);
      }
      if (lastSuccessfulRefreshAtUtc_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastSuccessfulRefreshAtUtc);
      }
      if (IsStale != false) {
        // One tag byte plus one varint byte for true.
        size += 1 + 1;
      }
      if (Source.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Source);
      }
      if (HasLastError) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LastError);
      }
      if (HasRefreshDurationMs) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(RefreshDurationMs);
      }
      if (HasApiEndpoint) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ApiEndpoint);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(OmniRouteModelCatalogStatusDto? other) {
      // Merging from null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // Entries are appended, not replaced, so merging the same message twice duplicates its
      // entries.
      entries_.Add(other.entries_);
      if (other.lastAttemptedAtUtc_ != null) {
        if (lastAttemptedAtUtc_ == null) {
          // An empty Timestamp is created first so the incoming one has a target to merge into
          // field by field.
          LastAttemptedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        LastAttemptedAtUtc.MergeFrom(other.LastAttemptedAtUtc);
      }
      if (other.lastSuccessfulRefreshAtUtc_ != null) {
        if (lastSuccessfulRefreshAtUtc_ == null) {
          LastSuccessfulRefreshAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        LastSuccessfulRefreshAtUtc.MergeFrom(other.LastSuccessfulRefreshAtUtc);
      }
      // Only true is copied, so merging a message whose flag is false can never reset this one to
      // false.
      if (other.IsStale != false) {
        IsStale = other.IsStale;
      }
      // An empty incoming Source leaves the current value untouched.
      if (other.Source.Length != 0) {
        Source = other.Source;
      }
      // A present LastError is copied even when it is empty, because the check is on presence, not
      // length.
      if (other.HasLastError) {
        LastError = other.LastError;
      }
      if (other.HasRefreshDurationMs) {
        RefreshDurationMs = other.RefreshDurationMs;
      }
      if (other.HasApiEndpoint) {
        ApiEndpoint = other.ApiEndpoint;
      }
      // Unknown fields from both sides are combined rather than overwritten.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom on the buffered input.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group. Returning here leaves that tag to the enclosing
        // parser.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any unmatched tag is kept, including a known field number arriving with a different
            // wire type. For example, field 7 sent length-delimited has tag 58 and lands here.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10:
            // Each tag-10 occurrence appends one more entry.
            entries_.AddEntriesFrom(ref input, _repeated_entries_codec);
            break;
          case 18: {
            // If the timestamp occurs more than once, later occurrences merge into the existing
            // instance instead of replacing it.
            if (lastAttemptedAtUtc_ == null) {
              LastAttemptedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(LastAttemptedAtUtc);
            break;
          }
          case 26: {
            if (lastSuccessfulRefreshAtUtc_ == null) {
              LastSuccessfulRefreshAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(LastSuccessfulRefreshAtUtc);
            break;
          }
          case 32: {
            // For repeated scalar tags, the last value read wins.
            IsStale = input.ReadBool();
            break;
          }
          case 42: {
            Source = input.ReadString();
            break;
          }
          case 50: {
            LastError = input.ReadString();
            break;
          }
          case 56: {
            // Going through the setter sets the presence bit, so an explicit 0 on the wire still
            // makes HasRefreshDurationMs true.
            RefreshDurationMs = input.ReadInt32();
            break;
          }
          case 66: {
            ApiEndpoint = input.ReadString();
            break;
          }
        }
      }
    }
  }
