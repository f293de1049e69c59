/*
 * Holds one database file's details as a Protocol Buffers message: shard key, file name, byte size
 * and its formatted text, last-modified and last-validated timestamps, validation status and
 * message, two permission flags and a path. Values live in private backing fields, and the string
 * setters reject null, so strings stay non-null and empty means unset. InternalWriteTo and
 * CalculateSize test the same default conditions, so the computed size matches the bytes written.
 * InternalMergeFrom reads tags back into the same fields and keeps unmatched ones in
 * _unknownFields, which are written out again on serialization. Clone, Equals and GetHashCode each
 * cover all eleven fields plus the unknown fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Config.V1 {

#region Messages
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
public sealed partial class MessageDatabaseFileDetailDto : pb::IMessage<MessageDatabaseFileDetailDto>
    , pb::IBufferMessage
{
  /// <summary>
  /// Shared parser whose factory lambda hands each parse a fresh empty message, which
  /// InternalMergeFrom then fills from the input.
  /// </summary>
  private static readonly pb::MessageParser<MessageDatabaseFileDetailDto> _parser = new pb::MessageParser<MessageDatabaseFileDetailDto>(() => new MessageDatabaseFileDetailDto());
  /// <summary>
  /// Collects fields read from input whose tags match no case in InternalMergeFrom. It stays null
  /// until such a field appears, so the write, size and hash paths test for null before using it.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<MessageDatabaseFileDetailDto> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Looks up this type's descriptor by its position, 41, in the file descriptor's message list,
    // so this index must follow the order of message types in that descriptor.
    get { return global::CalsaBex.HttpApi.GrpcContracts.Config.V1.AppManagementReflection.Descriptor.MessageTypes[41]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    // The interface member forwards to the static descriptor, so code holding only an IMessage
    // sees the same descriptor.
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public MessageDatabaseFileDetailDto() {
    // OnConstruction is a partial hook. If no partial implementation is declared, the language
    // removes this call. The copy constructor also reaches it through this().
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public MessageDatabaseFileDetailDto(MessageDatabaseFileDetailDto other) : this() {
    // Strings are immutable and the setters replace them rather than edit them, so copying the
    // references keeps the copy independent. Scalars and bools are copied by value.
    shardKey_ = other.shardKey_;
    fileName_ = other.fileName_;
    sizeBytes_ = other.sizeBytes_;
    formattedSize_ = other.formattedSize_;
    // Timestamp is a mutable message, so it is cloned rather than shared. A null source stays
    // null, which keeps an unset timestamp unset in the copy.
    lastModifiedAt_ = other.lastModifiedAt_ != null ? other.lastModifiedAt_.Clone() : null;
    validationStatus_ = other.validationStatus_;
    validationMessage_ = other.validationMessage_;
    canValidate_ = other.canValidate_;
    canDelete_ = other.canDelete_;
    filePath_ = other.filePath_;
    lastValidatedAt_ = other.lastValidatedAt_ != null ? other.lastValidatedAt_.Clone() : null;
    // Unknown fields are copied as well, so a clone serializes to the same bytes as its source.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public MessageDatabaseFileDetailDto Clone() {
    // Delegates to the copy constructor, so both timestamps in the clone are separate instances.
    return new MessageDatabaseFileDetailDto(this);
  }

  /// <summary>Field number for the "shard_key" field.</summary>
  public const int ShardKeyFieldNumber = 1;
  /// <summary>
  /// Starts as the empty string rather than null. Write, size, hash and merge all treat a length of
  /// zero as "not set".
  /// </summary>
  private string shardKey_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string ShardKey {
    get { return shardKey_; }
    set {
      // CheckNotNull throws ArgumentNullException on null, so assigning ShardKey = null fails and
      // leaves the previous value in place.
      shardKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "file_name" field.</summary>
  public const int FileNameFieldNumber = 2;
  private string fileName_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string FileName {
    get { return fileName_; }
    set {
      fileName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "size_bytes" field.</summary>
  public const int SizeBytesFieldNumber = 3;
  /// <summary>
  /// Zero is the unset value. A size of 0 is never written and cannot override another value during
  /// a merge.
  /// </summary>
  private long sizeBytes_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long SizeBytes {
    get { return sizeBytes_; }
    set {
      sizeBytes_ = value;
    }
  }

  /// <summary>Field number for the "formatted_size" field.</summary>
  public const int FormattedSizeFieldNumber = 4;
  private string formattedSize_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string FormattedSize {
    get { return formattedSize_; }
    set {
      formattedSize_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "last_modified_at" field.</summary>
  public const int LastModifiedAtFieldNumber = 5;
  /// <summary>
  /// Null means the timestamp is absent. The setter has no null check, so assigning null clears the
  /// field and drops it from output.
  /// </summary>
  private global::Google.Protobuf.WellKnownTypes.Timestamp lastModifiedAt_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::Google.Protobuf.WellKnownTypes.Timestamp LastModifiedAt {
    get { return lastModifiedAt_; }
    set {
      lastModifiedAt_ = value;
    }
  }

  /// <summary>Field number for the "validation_status" field.</summary>
  public const int ValidationStatusFieldNumber = 6;
  private string validationStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string ValidationStatus {
    get { return validationStatus_; }
    set {
      validationStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "validation_message" field.</summary>
  public const int ValidationMessageFieldNumber = 7;
  private string validationMessage_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string ValidationMessage {
    get { return validationMessage_; }
    set {
      validationMessage_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "can_validate" field.</summary>
  public const int CanValidateFieldNumber = 8;
  /// <summary>
  /// False is the unset value: only true is written, hashed or merged.
  /// </summary>
  private bool canValidate_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool CanValidate {
    get { return canValidate_; }
    set {
      canValidate_ = value;
    }
  }

  /// <summary>Field number for the "can_delete" field.</summary>
  public const int CanDeleteFieldNumber = 9;
  private bool canDelete_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool CanDelete {
    get { return canDelete_; }
    set {
      canDelete_ = value;
    }
  }

  /// <summary>Field number for the "file_path" field.</summary>
  public const int FilePathFieldNumber = 10;
  private string filePath_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string FilePath {
    get { return filePath_; }
    set {
      filePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "last_validated_at" field.</summary>
  public const int LastValidatedAtFieldNumber = 11;
  private global::Google.Protobuf.WellKnownTypes.Timestamp lastValidatedAt_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::Google.Protobuf.WellKnownTypes.Timestamp LastValidatedAt {
    get { return lastValidatedAt_; }
    set {
      lastValidatedAt_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    // The as-cast yields null for any other type, and the typed overload answers false for null.
    return Equals(other as MessageDatabaseFileDetailDto);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(MessageDatabaseFileDetailDto other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // String comparisons here are by value, so two separately built messages with the same text
    // compare equal.
    if (ShardKey != other.ShardKey) return false;
    if (FileName != other.FileName) return false;
    if (SizeBytes != other.SizeBytes) return false;
    if (FormattedSize != other.FormattedSize) return false;
    // object.Equals returns true when both sides are null and otherwise calls Timestamp's own
    // Equals, which compares contents rather than references.
    if (!object.Equals(LastModifiedAt, other.LastModifiedAt)) return false;
    if (ValidationStatus != other.ValidationStatus) return false;
    if (ValidationMessage != other.ValidationMessage) return false;
    if (CanValidate != other.CanValidate) return false;
    if (CanDelete != other.CanDelete) return false;
    if (FilePath != other.FilePath) return false;
    if (!object.Equals(LastValidatedAt, other.LastValidatedAt)) return false;
    // Unknown fields take part in equality. Two messages with identical known fields differ if
    // only one of them parsed an extra unrecognized tag.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each non-default field. A message with every field at
    // its default and no unknown fields therefore hashes to 1. Equal messages skip the same
    // fields, so their hashes match.
    int hash = 1;
    if (ShardKey.Length != 0) hash ^= ShardKey.GetHashCode();
    if (FileName.Length != 0) hash ^= FileName.GetHashCode();
    if (SizeBytes != 0L) hash ^= SizeBytes.GetHashCode();
    if (FormattedSize.Length != 0) hash ^= FormattedSize.GetHashCode();
    if (lastModifiedAt_ != null) hash ^= LastModifiedAt.GetHashCode();
    if (ValidationStatus.Length != 0) hash ^= ValidationStatus.GetHashCode();
    if (ValidationMessage.Length != 0) hash ^= ValidationMessage.GetHashCode();
    if (CanValidate != false) hash ^= CanValidate.GetHashCode();
    if (CanDelete != false) hash ^= CanDelete.GetHashCode();
    if (FilePath.Length != 0) hash ^= FilePath.GetHashCode();
    if (lastValidatedAt_ != null) hash ^= LastValidatedAt.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Produces the JSON diagnostic text that the DebuggerDisplay attribute on the class shows.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // WriteRawMessage routes back to InternalWriteTo below, so that method is where the wire
    // layout is decided.
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Fields are written in ascending field number. Each tag is (field number << 3) | wire type.
    // For example, ShardKey is field 1 with length-delimited type 2, giving 8 | 2 = 10, and
    // SizeBytes is field 3 as a varint, giving 24.
    if (ShardKey.Length != 0) {
      output.WriteRawTag(10);
      output.WriteString(ShardKey);
    }
    if (FileName.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(FileName);
    }
    if (SizeBytes != 0L) {
      output.WriteRawTag(24);
      output.WriteInt64(SizeBytes);
    }
    if (FormattedSize.Length != 0) {
      output.WriteRawTag(34);
      output.WriteString(FormattedSize);
    }
    // Field 5 as a length-delimited message gives tag (5 << 3) | 2 = 42. WriteMessage writes the
    // timestamp's length before its bytes.
    if (lastModifiedAt_ != null) {
      output.WriteRawTag(42);
      output.WriteMessage(LastModifiedAt);
    }
    if (ValidationStatus.Length != 0) {
      output.WriteRawTag(50);
      output.WriteString(ValidationStatus);
    }
    if (ValidationMessage.Length != 0) {
      output.WriteRawTag(58);
      output.WriteString(ValidationMessage);
    }
    // Field 8 as a varint gives tag 64. Only a true value reaches the wire.
    if (CanValidate != false) {
      output.WriteRawTag(64);
      output.WriteBool(CanValidate);
    }
    if (CanDelete != false) {
      output.WriteRawTag(72);
      output.WriteBool(CanDelete);
    }
    if (FilePath.Length != 0) {
      output.WriteRawTag(82);
      output.WriteString(FilePath);
    }
    if (lastValidatedAt_ != null) {
      output.WriteRawTag(90);
      output.WriteMessage(LastValidatedAt);
    }
    if (_unknownFields != null) {
      // Unknown fields go out after all known ones, so data from a newer sender survives a
      // read-and-write round trip.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // This total must equal what InternalWriteTo emits. Each "1 +" counts a one-byte tag, which
    // holds because every tag here is below 128.
    int size = 0;
    if (ShardKey.Length != 0) {
      // ComputeStringSize counts the length prefix plus the UTF-8 bytes, so ShardKey "abc" adds 1
      // + (1 + 3) = 5.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ShardKey);
    }
    if (FileName.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(FileName);
    }
    if (SizeBytes != 0L) {
      // Int64 is varint-encoded. A SizeBytes of 300 takes 2 bytes, plus the tag makes 3. A
      // negative value takes 10 bytes.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(SizeBytes);
    }
    if (FormattedSize.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(FormattedSize);
    }
    if (lastModifiedAt_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastModifiedAt);
    }
    if (ValidationStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ValidationStatus);
    }
    if (ValidationMessage.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ValidationMessage);
    }
    if (CanValidate != false) {
      // One tag byte plus a one-byte varint for true.
      size += 1 + 1;
    }
    if (CanDelete != false) {
      size += 1 + 1;
    }
    if (FilePath.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(FilePath);
    }
    if (lastValidatedAt_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastValidatedAt);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(MessageDatabaseFileDetailDto other) {
    // Merging from null leaves this message unchanged.
    if (other == null) {
      return;
    }
    // Only non-default values overwrite. An empty string in other never clears a value here, so
    // merging FileName "" into FileName "a" keeps "a".
    if (other.ShardKey.Length != 0) {
      ShardKey = other.ShardKey;
    }
    if (other.FileName.Length != 0) {
      FileName = other.FileName;
    }
    if (other.SizeBytes != 0L) {
      SizeBytes = other.SizeBytes;
    }
    if (other.FormattedSize.Length != 0) {
      FormattedSize = other.FormattedSize;
    }
    // A present timestamp is merged into this message's own instance, created first if absent,
    // rather than assigned. This message therefore never holds a reference to other's timestamp.
    if (other.lastModifiedAt_ != null) {
      if (lastModifiedAt_ == null) {
        LastModifiedAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
      }
      LastModifiedAt.MergeFrom(other.LastModifiedAt);
    }
    if (other.ValidationStatus.Length != 0) {
      ValidationStatus = other.ValidationStatus;
    }
    if (other.ValidationMessage.Length != 0) {
      ValidationMessage = other.ValidationMessage;
    }
    // Merging false cannot turn a true flag off, because false counts as unset.
    if (other.CanValidate != false) {
      CanValidate = other.CanValidate;
    }
    if (other.CanDelete != false) {
      CanDelete = other.CanDelete;
    }
    if (other.FilePath.Length != 0) {
      FilePath = other.FilePath;
    }
    if (other.lastValidatedAt_ != null) {
      if (lastValidatedAt_ == null) {
        LastValidatedAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
      }
      LastValidatedAt.MergeFrom(other.LastValidatedAt);
    }
    // Unknown fields from both messages are combined rather than replaced.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // ReadRawMessage routes to InternalMergeFrom. Reading into a message that already has values
    // merges into them instead of resetting it.
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
      // A wire type of 4 in the low three bits marks the end of a group. Returning here hands
      // control back to the reader that opened the group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag without a case lands here, including a known field number sent with an
            // unexpected wire type. Field 3 sent length-delimited arrives as tag 26, not 24, so it
            // is kept as an unknown field.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If a string field appears more than once in the input, the last occurrence wins.
            ShardKey = input.ReadString();
            break;
          }
          case 18: {
            FileName = input.ReadString();
            break;
          }
          case 24: {
            SizeBytes = input.ReadInt64();
            break;
          }
          case 34: {
            FormattedSize = input.ReadString();
            break;
          }
          case 42: {
            // Repeated occurrences of field 5 merge into the same Timestamp instance instead of
            // replacing it.
            if (lastModifiedAt_ == null) {
              LastModifiedAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(LastModifiedAt);
            break;
          }
          case 50: {
            ValidationStatus = input.ReadString();
            break;
          }
          case 58: {
            ValidationMessage = input.ReadString();
            break;
          }
          case 64: {
            // ReadBool reads a varint, and any non-zero value gives true.
            CanValidate = input.ReadBool();
            break;
          }
          case 72: {
            CanDelete = input.ReadBool();
            break;
          }
          case 82: {
            FilePath = input.ReadString();
            break;
          }
          case 90: {
            if (lastValidatedAt_ == null) {
              LastValidatedAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(LastValidatedAt);
            break;
          }
      }
    }
  }
}

#endregion

}

#endregion Designer generated code
