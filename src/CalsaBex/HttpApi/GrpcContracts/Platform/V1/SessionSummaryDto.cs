/*
 * Holds one session's list summary as a Protocol Buffers message and converts it to and from the
 * binary wire format. Parsing goes through InternalMergeFrom, which reads tags until the input
 * ends and sends each one either to a field or to the unknown-field set. Writing goes through
 * InternalWriteTo, which emits only non-default fields in field-number order, and CalculateSize
 * must count exactly the bytes that writer produces. The copy constructor, MergeFrom, Equals,
 * GetHashCode and both serialization paths each list every field, so a field added to one must be
 * handled in all of them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1;

#region Messages
/// <summary>
/// Session 列表摘要（用于列表页）。
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class SessionSummaryDto : pb::IMessage<SessionSummaryDto>
    , pb::IBufferMessage
{
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<SessionSummaryDto> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // The descriptor is looked up by position 20 in DiagnosticsReflection's message list, so that
    // index has to match this message's place in that list.
    get { return global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.DiagnosticsReflection.Descriptor.MessageTypes[20]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public SessionSummaryDto() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public SessionSummaryDto(SessionSummaryDto other) : this() {
    // Strings are immutable, so they are shared. chatExecutorType_ is copied raw, null included,
    // so the copy keeps the same set or unset state.
    sessionId_ = other.sessionId_;
    title_ = other.title_;
    status_ = other.status_;
    isActive_ = other.isActive_;
    chatExecutorType_ = other.chatExecutorType_;
    // ChatHero and both maps are cloned rather than shared, so edits to the copy's nested data do
    // not reach the source.
    chatHero_ = other.chatHero_ != null ? other.chatHero_.Clone() : null;
    stageExecutorMap_ = other.stageExecutorMap_.Clone();
    stageHeroSelectionMap_ = other.stageHeroSelectionMap_.Clone();
    // Unknown fields are copied as well, so a clone still writes out fields this schema does not
    // recognise.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public SessionSummaryDto Clone() {
    return new SessionSummaryDto(this);
  }

  /// <summary>Field number for the "session_id" field.</summary>
  public const int SessionIdFieldNumber = 1;
  private string sessionId_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string SessionId {
    get { return sessionId_; }
    set {
      // Null throws ArgumentNullException. The empty string is the default, and it is skipped when
      // writing.
      sessionId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "title" field.</summary>
  public const int TitleFieldNumber = 2;
  private string title_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string Title {
    get { return title_; }
    set {
      title_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "status" field.</summary>
  public const int StatusFieldNumber = 3;
  private string status_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string Status {
    get { return status_; }
    set {
      status_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "is_active" field.</summary>
  public const int IsActiveFieldNumber = 4;
  private bool isActive_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool IsActive {
    get { return isActive_; }
    set {
      isActive_ = value;
    }
  }

  /// <summary>Field number for the "chat_executor_type" field.</summary>
  public const int ChatExecutorTypeFieldNumber = 5;
  /// <summary>
  /// Null here means "not set", which is distinct from holding an empty string; only this field
  /// tracks presence.
  /// </summary>
  private string chatExecutorType_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string ChatExecutorType {
    // When the field is unset the getter returns the empty default, so callers need
    // HasChatExecutorType to tell unset apart from empty.
    get { return chatExecutorType_ ?? ChatExecutorTypeDefaultValue; }
    set {
      chatExecutorType_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }
  /// <summary>Gets whether the "chat_executor_type" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasChatExecutorType {
    get { return chatExecutorType_ != null; }
  }
  /// <summary>Clears the value of the "chat_executor_type" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearChatExecutorType() {
    // After clearing, the field is no longer written, counted in CalculateSize, or mixed into the
    // hash.
    chatExecutorType_ = null;
  }

  /// <summary>Field number for the "chat_hero" field.</summary>
  public const int ChatHeroFieldNumber = 6;
  private global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ChatHeroSummaryDto chatHero_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ChatHeroSummaryDto ChatHero {
    get { return chatHero_; }
    set {
      // Null is accepted and removes the nested message, so field 6 is then neither written nor
      // counted.
      chatHero_ = value;
    }
  }

  /// <summary>Field number for the "stage_executor_map" field.</summary>
  public const int StageExecutorMapFieldNumber = 7;
  /// <summary>
  /// The map is readonly and exposed through a getter only. Callers change its contents, and the
  /// instance is never replaced, so the copy constructor and MergeFrom can rely on it being
  /// non-null.
  /// </summary>
  private readonly pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageExecutorInfoDto> stageExecutorMap_ = new pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageExecutorInfoDto>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageExecutorInfoDto> StageExecutorMap {
    get { return stageExecutorMap_; }
  }

  /// <summary>Field number for the "stage_hero_selection_map" field.</summary>
  public const int StageHeroSelectionMapFieldNumber = 8;
  private readonly pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageHeroSelectionDto> stageHeroSelectionMap_ = new pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageHeroSelectionDto>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageHeroSelectionDto> StageHeroSelectionMap {
    get { return stageHeroSelectionMap_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as SessionSummaryDto);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(SessionSummaryDto other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Fields are compared through the public getters. As a result, an unset ChatExecutorType and
    // one set to the empty string compare equal here.
    if (SessionId != other.SessionId) return false;
    if (Title != other.Title) return false;
    if (Status != other.Status) return false;
    if (IsActive != other.IsActive) return false;
    if (ChatExecutorType != other.ChatExecutorType) return false;
    // object.Equals covers the cases where either or both nested messages are null.
    if (!object.Equals(ChatHero, other.ChatHero)) return false;
    if (!StageExecutorMap.Equals(other.StageExecutorMap)) return false;
    if (!StageHeroSelectionMap.Equals(other.StageHeroSelectionMap)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Only non-default scalar fields are XORed in, so an untouched message hashes to 1 combined
    // with the two map hashes.
    int hash = 1;
    if (SessionId.Length != 0) hash ^= SessionId.GetHashCode();
    if (Title.Length != 0) hash ^= Title.GetHashCode();
    if (Status.Length != 0) hash ^= Status.GetHashCode();
    if (IsActive != false) hash ^= IsActive.GetHashCode();
    if (HasChatExecutorType) hash ^= ChatExecutorType.GetHashCode();
    if (chatHero_ != null) hash ^= ChatHero.GetHashCode();
    hash ^= StageExecutorMap.GetHashCode();
    hash ^= StageHeroSelectionMap.GetHashCode();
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
  /// <summary>
  /// Each raw tag is (field number &lt;&lt; 3) | wire type. For example, 10 = 1&lt;&lt;3|2 is a
  /// length-delimited string, and 32 = 4&lt;&lt;3|0 is a varint bool.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (SessionId.Length != 0) {
      output.WriteRawTag(10);
      output.WriteString(SessionId);
    }
    if (Title.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(Title);
    }
    if (Status.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(Status);
    }
    if (IsActive != false) {
      output.WriteRawTag(32);
      output.WriteBool(IsActive);
    }
    if (HasChatExecutorType) {
      output.WriteRawTag(42);
      output.WriteString(ChatExecutorType);
    }
    if (chatHero_ != null) {
      output.WriteRawTag(50);
      output.WriteMessage(ChatHero);
    }
    // Each map writes one entry per key, with each entry under its own tag; an empty map writes
    // nothing.
    stageExecutorMap_.WriteTo(ref output, _map_stageExecutorMap_codec);
    stageHeroSelectionMap_.WriteTo(ref output, _map_stageHeroSelectionMap_codec);
    // Unknown fields are written last, after all known fields.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // The result must match InternalWriteTo byte for byte. Every field number here is at most 15,
    // so each tag fits in the single byte that the "1 +" counts.
    int size = 0;
    if (SessionId.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(SessionId);
    }
    if (Title.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Title);
    }
    if (Status.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Status);
    }
    if (IsActive != false) {
      // This counts one tag byte plus one varint byte for true; false is never written.
      size += 1 + 1;
    }
    if (HasChatExecutorType) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ChatExecutorType);
    }
    if (chatHero_ != null) {
      // ComputeMessageSize already includes the length prefix in front of the nested message's
      // bytes.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChatHero);
    }
    size += stageExecutorMap_.CalculateSize(_map_stageExecutorMap_codec);
    size += stageHeroSelectionMap_.CalculateSize(_map_stageHeroSelectionMap_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(SessionSummaryDto other) {
    // A null source leaves this message unchanged.
    if (other == null) {
      return;
    }
    // Empty strings and false in the source never overwrite, so a merge cannot reset a field to
    // its default. For example, Title "A" merged with a source Title of "" stays "A".
    if (other.SessionId.Length != 0) {
      SessionId = other.SessionId;
    }
    if (other.Title.Length != 0) {
      Title = other.Title;
    }
    if (other.Status.Length != 0) {
      Status = other.Status;
    }
    if (other.IsActive != false) {
      IsActive = other.IsActive;
    }
    if (other.HasChatExecutorType) {
      ChatExecutorType = other.ChatExecutorType;
    }
    // ChatHero is merged field by field into the existing instance, which is created first if
    // missing, rather than being replaced outright.
    if (other.chatHero_ != null) {
      if (chatHero_ == null) {
        ChatHero = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ChatHeroSummaryDto();
      }
      ChatHero.MergeFrom(other.ChatHero);
    }
    // Keys present in the source replace the same keys here, and keys found only here are kept.
    stageExecutorMap_.MergeFrom(other.stageExecutorMap_);
    stageHeroSelectionMap_.MergeFrom(other.stageHeroSelectionMap_);
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input or current length limit, and that ends the loop.
    while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Tags that are not matched are kept so they can be written back out. This includes a
            // known field number with an unexpected wire type: tag 34 (field 4, wire type 2) lands
            // here, because only 32 is matched.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If a scalar field appears more than once, each read overwrites the last, so the
            // final occurrence wins.
            SessionId = input.ReadString();
            break;
          }
          case 18: {
            Title = input.ReadString();
            break;
          }
          case 26: {
            Status = input.ReadString();
            break;
          }
          case 32: {
            IsActive = input.ReadBool();
            break;
          }
          case 42: {
            ChatExecutorType = input.ReadString();
            break;
          }
          case 50: {
            // If chat_hero appears more than once, later occurrences are merged into the same
            // instance instead of replacing it.
            if (chatHero_ == null) {
              ChatHero = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ChatHeroSummaryDto();
            }
            input.ReadMessage(ChatHero);
            break;
          }
          case 58: {
            // Each occurrence of tag 58 carries exactly one key/value entry, so this case runs
            // once per entry. A repeated key leaves the value from the later entry.
            stageExecutorMap_.AddEntriesFrom(ref input, _map_stageExecutorMap_codec);
            break;
          }
          case 66: {
            stageHeroSelectionMap_.AddEntriesFrom(ref input, _map_stageHeroSelectionMap_codec);
            break;
          }
      }
    }
  }

  /// <summary>
  /// The parser builds an empty instance and then merges the input into it.
  /// </summary>
  private static readonly pb::MessageParser<SessionSummaryDto> _parser = new pb::MessageParser<SessionSummaryDto>(() => new SessionSummaryDto());
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// The getter returns this value while chat_executor_type is unset.
  /// </summary>
  private static readonly string ChatExecutorTypeDefaultValue = "";

  /// <summary>
  /// Inside each entry, the key uses tag 10 (field 1, length-delimited) with an empty-string
  /// default, and the value uses tag 18 (field 2, message). The entry itself is framed by tag 58 =
  /// 7&lt;&lt;3|2.
  /// </summary>
  private static readonly pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageExecutorInfoDto>.Codec _map_stageExecutorMap_codec
      = new pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageExecutorInfoDto>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForMessage(18, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageExecutorInfoDto.Parser), 58);
  /// <summary>
  /// This uses the same entry layout, with the outer tag 66 = 8&lt;&lt;3|2 for field 8.
  /// </summary>
  private static readonly pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageHeroSelectionDto>.Codec _map_stageHeroSelectionMap_codec
      = new pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageHeroSelectionDto>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForMessage(18, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.StageHeroSelectionDto.Parser), 66);
}

#endregion

#endregion
