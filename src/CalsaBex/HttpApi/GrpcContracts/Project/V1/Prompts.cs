/*
 * Holds the protobuf descriptor for the prompts contract and the `ListPromptsRequest` message
 * type. `PromptsReflection` builds the descriptor once, from an embedded base64 blob plus the
 * Timestamp dependency, and maps each message name to its CLR type, parser and property names.
 * `ListPromptsRequest.Descriptor` reads entry 0 of that table, so the order of the type-info
 * entries is tied to message positions in the descriptor. The request carries one optional string
 * tag; a null backing field means "unset", and writing, sizing, hashing and merging all check
 * `HasTag`. Unrecognized fields read from the wire are kept in `_unknownFields`, so they survive
 * re-serialization.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Project.V1 {

/// <summary>
/// Static holder for the file descriptor; every message type here reaches its own descriptor
/// through it.
/// </summary>
public static class PromptsReflection {

  #region Descriptor
  /// <summary>File descriptor for prompts.proto</summary>
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  /// <summary>
  /// Assigned only in the static constructor, which runs before the first access to `Descriptor`,
  /// so callers never see the field before it is built.
  /// </summary>
  private static pbr::FileDescriptor descriptor;

  static PromptsReflection() {
    // The concatenated chunks form a single base64 string holding the serialized descriptor. If
    // decoding throws, the exception comes out as a `TypeInitializationException` on first use of
    // this class, and every later use fails too.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "CiFoYWdpY29kZS9wcm9qZWN0L3YxL3Byb21wdHMucHJvdG8SE2hhZ2ljb2Rl",
          "LnByb2plY3QudjEaH2dvb2dsZS9wcm90b2J1Zi90aW1lc3RhbXAucHJvdG8i",
          "LgoSTGlzdFByb21wdHNSZXF1ZXN0EhAKA3RhZxgBIAEoCUgAiAEBQgYKBF90",
          "YWciRQoTTGlzdFByb21wdHNSZXNwb25zZRIuCgZyZXN1bHQYASADKAsyHi5o",
          "YWdpY29kZS5wcm9qZWN0LnYxLlByb21wdERUTyJaChpSZWZyZXNoUHJvbXB0",
          "SW1hZ2VzUmVxdWVzdBI8CgRib2R5GAEgASgLMi4uaGFnaWNvZGUucHJvamVj",
          "dC52MS5Qcm9tcHRJbWFnZVJlZnJlc2hSZXF1ZXN0ImEKG1JlZnJlc2hQcm9t",
          "cHRJbWFnZXNSZXNwb25zZRJCCgZyZXN1bHQYASABKAsyMi5oYWdpY29kZS5w",
          "cm9qZWN0LnYxLlByb21wdEltYWdlUmVmcmVzaFJlc3BvbnNlRHRvIu0DChVQ",
          "cm9tcHRJbWFnZVN1bW1hcnlEdG8SDgoGc3RhdHVzGAEgASgJEhAKA3VybBgC",
          "IAEoCUgAiAEBEhAKA2FsdBgDIAEoCUgBiAEBEhYKCXNpZ25hdHVyZRgEIAEo",
          "CUgCiAEBEi4KCnVwZGF0ZWRfYXQYBSABKAsyGi5nb29nbGUucHJvdG9idWYu",
          "VGltZXN0YW1wEhwKD3N0YWdlX3N0eWxlX2tleRgGIAEoCUgDiAEBEh4KEXN0",
          "YWdlX3N0eWxlX2xhYmVsGAcgASgJSASIAQESFgoJYXJ0X3N0eWxlGAggASgJ",
          "SAWIAQESGQoMZGlzcGxheV9tb2RlGAkgASgJSAaIAQESHQoQcHJvbXB0X2Rp",
          "cmVjdGlvbhgKIAEoCUgHiAEBEhMKBnNvdXJjZRgLIAEoCUgIiAEBEhoKDWVy",
          "cm9yX21lc3NhZ2UYDCABKAlICYgBAUIGCgRfdXJsQgYKBF9hbHRCDAoKX3Np",
          "Z25hdHVyZUISChBfc3RhZ2Vfc3R5bGVfa2V5QhQKEl9zdGFnZV9zdHlsZV9s",
          "YWJlbEIMCgpfYXJ0X3N0eWxlQg8KDV9kaXNwbGF5X21vZGVCEwoRX3Byb21w",
          "dF9kaXJlY3Rpb25CCQoHX3NvdXJjZUIQCg5fZXJyb3JfbWVzc2FnZSLgAgob",
          "UHJvbXB0U2NlbmFyaW9Db25maWd1cmF0aW9uEg8KB2VuYWJsZWQYASABKAgS",
          "FwoKc2NyaXB0X2tleRgCIAEoCUgAiAEBEhYKCWdyb3VwX2tleRgDIAEoCUgB",
          "iAEBEhcKCnNvcnRfb3JkZXIYBCABKAVIAogBARIdChBkaXNwbGF5X25hbWVf",
          "a2V5GAUgASgJSAOIAQESGQoMZGlzcGxheV9uYW1lGAYgASgJSASIAQESHAoP",
          "ZGVzY3JpcHRpb25fa2V5GAcgASgJSAWIAQESGAoLZGVzY3JpcHRpb24YCCAB",
          "KAlIBogBAUINCgtfc2NyaXB0X2tleUIMCgpfZ3JvdXBfa2V5Qg0KC19zb3J0",
          "X29yZGVyQhMKEV9kaXNwbGF5X25hbWVfa2V5Qg8KDV9kaXNwbGF5X25hbWVC",
          "EgoQX2Rlc2NyaXB0aW9uX2tleUIOCgxfZGVzY3JpcHRpb24ioQQKCVByb21w",
          "dERUTxIKCgJpZBgBIAEoCRIQCghzY2VuYXJpbxgCIAEoCRIOCgZsb2NhbGUY",
          "AyABKAkSDwoHdmVyc2lvbhgEIAEoCRIYCgtkZXNjcmlwdGlvbhgFIAEoCUgA",
          "iAEBEhEKBGljb24YBiABKAlIAYgBARIcCg9zdGFnZV9zdHlsZV9rZXkYByAB",
          "KAlIAogBARIeChFzdGFnZV9zdHlsZV9sYWJlbBgIIAEoCUgDiAEBEhYKCWFy",
          "dF9zdHlsZRgJIAEoCUgEiAEBEhkKDGRpc3BsYXlfbW9kZRgKIAEoCUgFiAEB",
          "Eh0KEHByb21wdF9kaXJlY3Rpb24YCyABKAlIBogBARJBCg1pbWFnZV9zdW1t",
          "YXJ5GAwgASgLMiouaGFnaWNvZGUucHJvamVjdC52MS5Qcm9tcHRJbWFnZVN1",
          "bW1hcnlEdG8SDAoEdGFncxgNIAMoCRJQChZzY2VuYXJpb19jb25maWd1cmF0",
          "aW9uGA4gASgLMjAuaGFnaWNvZGUucHJvamVjdC52MS5Qcm9tcHRTY2VuYXJp",
          "b0NvbmZpZ3VyYXRpb25CDgoMX2Rlc2NyaXB0aW9uQgcKBV9pY29uQhIKEF9z",
          "dGFnZV9zdHlsZV9rZXlCFAoSX3N0YWdlX3N0eWxlX2xhYmVsQgwKCl9hcnRf",
          "c3R5bGVCDwoNX2Rpc3BsYXlfbW9kZUITChFfcHJvbXB0X2RpcmVjdGlvbiK2",
          "AQoZUHJvbXB0SW1hZ2VSZWZyZXNoSXRlbUR0bxIRCglwcm9tcHRfaWQYASAB",
          "KAkSDgoGc3RhdHVzGAIgASgJEhEKCWNhY2hlX2hpdBgDIAEoCBIUCgdtZXNz",
          "YWdlGAQgASgJSACIAQESQQoNaW1hZ2Vfc3VtbWFyeRgFIAEoCzIqLmhhZ2lj",
          "b2RlLnByb2plY3QudjEuUHJvbXB0SW1hZ2VTdW1tYXJ5RHRvQgoKCF9tZXNz",
          "YWdlIqQBCh1Qcm9tcHRJbWFnZVJlZnJlc2hSZXNwb25zZUR0bxIXCg90b3Rh",
          "bF9yZXF1ZXN0ZWQYASABKAUSEwoLcmVhZHlfY291bnQYAiABKAUSFAoMZmFp",
          "bGVkX2NvdW50GAMgASgFEj8KB3Jlc3VsdHMYBCADKAsyLi5oYWdpY29kZS5w",
          "cm9qZWN0LnYxLlByb21wdEltYWdlUmVmcmVzaEl0ZW1EdG8iLwoZUHJvbXB0",
          "SW1hZ2VSZWZyZXNoUmVxdWVzdBISCgpwcm9tcHRfaWRzGAEgAygJMuwBCg5Q",
          "cm9tcHRzU2VydmljZRJgCgtMaXN0UHJvbXB0cxInLmhhZ2ljb2RlLnByb2pl",
          "Y3QudjEuTGlzdFByb21wdHNSZXF1ZXN0GiguaGFnaWNvZGUucHJvamVjdC52",
          "MS5MaXN0UHJvbXB0c1Jlc3BvbnNlEngKE1JlZnJlc2hQcm9tcHRJbWFnZXMS",
          "Ly5oYWdpY29kZS5wcm9qZWN0LnYxLlJlZnJlc2hQcm9tcHRJbWFnZXNSZXF1",
          "ZXN0GjAuaGFnaWNvZGUucHJvamVjdC52MS5SZWZyZXNoUHJvbXB0SW1hZ2Vz",
          "UmVzcG9uc2VCKaoCJlBDb2RlLkh0dHBBcGkuR3JwY0NvbnRyYWN0cy5Qcm9q",
          "ZWN0LlYxYgZwcm90bzM="
        ));
    // The first array lists dependency descriptors that must already be built. Each type-info
    // entry is matched by position to a message in the decoded descriptor, and `Descriptor`
    // properties index `MessageTypes` the same way, so reordering entries breaks that lookup. The
    // second name array lists oneof names; for `ListPromptsRequest` it holds "Tag", which lines up
    // with the `HasTag`/`ClearTag` presence members.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
      new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
      new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
        new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ListPromptsRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ListPromptsRequest.Parser, new string[]{ "Tag" }, new string[]{ "Tag" }, null, null, null),
        new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ListPromptsResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.ListPromptsResponse.Parser, new string[]{ "Result" }, null, null, null, null),
        new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RefreshPromptImagesRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RefreshPromptImagesRequest.Parser, new string[]{ "Body" }, null, null, null, null),
        new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RefreshPromptImagesResponse), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.RefreshPromptImagesResponse.Parser, new string[]{ "Result" }, null, null, null, null),
        new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptImageSummaryDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptImageSummaryDto.Parser, new string[]{ "Status", "Url", "Alt", "Signature", "UpdatedAt", "StageStyleKey", "StageStyleLabel", "ArtStyle", "DisplayMode", "PromptDirection", "Source", "ErrorMessage" }, new string[]{ "Url", "Alt", "Signature", "StageStyleKey", "StageStyleLabel", "ArtStyle", "DisplayMode", "PromptDirection", "Source", "ErrorMessage" }, null, null, null),
        new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptScenarioConfiguration), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptScenarioConfiguration.Parser, new string[]{ "Enabled", "ScriptKey", "GroupKey", "SortOrder", "DisplayNameKey", "DisplayName", "DescriptionKey", "Description" }, new string[]{ "ScriptKey", "GroupKey", "SortOrder", "DisplayNameKey", "DisplayName", "DescriptionKey", "Description" }, null, null, null),
        new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptDTO), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptDTO.Parser, new string[]{ "Id", "Scenario", "Locale", "Version", "Description", "Icon", "StageStyleKey", "StageStyleLabel", "ArtStyle", "DisplayMode", "PromptDirection", "ImageSummary", "Tags", "ScenarioConfiguration" }, new string[]{ "Description", "Icon", "StageStyleKey", "StageStyleLabel", "ArtStyle", "DisplayMode", "PromptDirection" }, null, null, null),
        new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptImageRefreshItemDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptImageRefreshItemDto.Parser, new string[]{ "PromptId", "Status", "CacheHit", "Message", "ImageSummary" }, new string[]{ "Message" }, null, null, null),
        new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptImageRefreshResponseDto), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptImageRefreshResponseDto.Parser, new string[]{ "TotalRequested", "ReadyCount", "FailedCount", "Results" }, null, null, null, null),
        new pbr::GeneratedClrTypeInfo(typeof(global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptImageRefreshRequest), global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptImageRefreshRequest.Parser, new string[]{ "PromptIds" }, null, null, null, null)
      }));
  }
  #endregion

}
#region Messages
/// <summary>
/// Request message with one optional string field, number 1, whose set/unset state is tracked
/// separately from its value.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class ListPromptsRequest : pb::IMessage<ListPromptsRequest>
    , pb::IBufferMessage {
  /// <summary>
  /// The parser's factory makes a fresh empty instance for each parse, which `InternalMergeFrom`
  /// then fills.
  /// </summary>
  private static readonly pb::MessageParser<ListPromptsRequest> _parser = new pb::MessageParser<ListPromptsRequest>(() => new ListPromptsRequest());
  /// <summary>
  /// Stays null until an unrecognized field is read or merged in; null means there is nothing extra
  /// to write, hash or size.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<ListPromptsRequest> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 0 matches the first type-info entry registered in the static constructor.
    get { return global::CalsaBex.HttpApi.GrpcContracts.Project.V1.PromptsReflection.Descriptor.MessageTypes[0]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ListPromptsRequest() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ListPromptsRequest(ListPromptsRequest other) : this() {
    // Strings are immutable, so sharing the reference is enough; a null stays null, so an unset
    // tag stays unset in the copy.
    tag_ = other.tag_;
    // A null set on the source stays null on the copy.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ListPromptsRequest Clone() {
    return new ListPromptsRequest(this);
  }

  /// <summary>Field number for the "tag" field.</summary>
  public const int TagFieldNumber = 1;
  /// <summary>
  /// Returned by the getter when the field is unset.
  /// </summary>
  private readonly static string TagDefaultValue = "";

  /// <summary>
  /// Null means unset; any non-null value, including "", counts as set.
  /// </summary>
  private string tag_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string Tag {
    // Reading gives "" both when unset and when explicitly set to "", so callers who need to tell
    // these apart must use `HasTag`.
    get { return tag_ ?? TagDefaultValue; }
    set {
      // A null value throws `ArgumentNullException`; call `ClearTag` to return to the unset state.
      tag_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }
  /// <summary>Gets whether the "tag" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasTag {
    // Presence depends only on the backing field being non-null.
    get { return tag_ != null; }
  }
  /// <summary>Clears the value of the "tag" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearTag() {
    // Going back to null makes `HasTag` false and leaves the field out of the next serialization.
    tag_ = null;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    // The `as` cast gives null for any other type, which the typed overload treats as not equal.
    return Equals(other as ListPromptsRequest);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(ListPromptsRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Compares through the getter and then the unknown fields.
    if (Tag != other.Tag) return false;
    // The static `object.Equals` handles either side being null before calling the set's own
    // equality.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each present part; an unset tag adds nothing.
    int hash = 1;
    if (HasTag) hash ^= Tag.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Produces JSON-style text, which the `DebuggerDisplay` attribute also shows.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Passes control back through the buffer path, which calls `InternalWriteTo` below.
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (HasTag) {
      // Tag byte 10 is (field 1 << 3) | wire type 2: 8 | 2 = 10, marking a length-delimited field.
      output.WriteRawTag(10);
      // Writes a varint length prefix followed by the UTF-8 bytes.
      output.WriteString(Tag);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (HasTag) {
      // One byte for tag 10 plus the length-prefixed string; for "abc" that is 1 + (1 + 3) = 5
      // bytes.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Tag);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(ListPromptsRequest other) {
    if (other == null) {
      // Merging from null leaves this instance unchanged.
      return;
    }
    // Only a set tag in the source overrides this one; an unset source tag keeps the current
    // value.
    if (other.HasTag) {
      Tag = other.Tag;
    }
    // Unknown fields from both sides are combined rather than replaced.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Reading goes through the buffer path, which ends up in `InternalMergeFrom`.
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // `ReadTag` returns 0 at the end of input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
      // The low three bits hold the wire type, and 4 is an end-group marker, so parsing of this
      // message stops there.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not handled below, including field 1 with a wire type other than 2, is
            // stored as unknown rather than dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If field 1 appears more than once, each read overwrites the last, so the final
            // occurrence wins.
            Tag = input.ReadString();
            break;
          }
        }
      }
    }
}

#endregion

}

#endregion Designer generated code
