/*
 * Defines two protobuf message types: OpenSpecFileInfo holds one file's name, relative path, type,
 * three flags and two optional nested messages (an archive timestamp and task progress), and
 * OpenSpecFilesInfo pairs a base path with a list of OpenSpecFileInfo entries. Each type
 * serializes through the buffer-based IBufferMessage path: WriteTo and MergeFrom(CodedInputStream)
 * hand off to InternalWriteTo and InternalMergeFrom. CalculateSize must predict exactly the bytes
 * InternalWriteTo emits. Fields holding their default value (empty string, false, null) are left
 * off the wire. Fields the parser does not recognize are kept in _unknownFields, so they survive a
 * read-then-write round trip.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Session.V1 {

#region Messages
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class OpenSpecFileInfo : pb::IMessage<OpenSpecFileInfo>
    , pb::IBufferMessage
{
  /// <summary>
  /// Shared parser whose factory yields an empty message that is then filled by merging, so every
  /// parse starts from all-default fields.
  /// </summary>
  private static readonly pb::MessageParser<OpenSpecFileInfo> _parser = new pb::MessageParser<OpenSpecFileInfo>(() => new OpenSpecFileInfo());
  /// <summary>
  /// Collects wire fields that match no case in InternalMergeFrom; it stays null until such a field
  /// arrives, which is why every use checks for null first.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  public static pb::MessageParser<OpenSpecFileInfo> Parser { get { return _parser; } }

  public static pbr::MessageDescriptor Descriptor
  {
    // Looks the descriptor up by its fixed position in the message list exposed by
    // SessionsReflection.Descriptor, so this index has to match that list.
    get { return global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionsReflection.Descriptor.MessageTypes[24]; }
  }

  pbr::MessageDescriptor pb::IMessage.Descriptor
  {
    get { return Descriptor; }
  }

  public OpenSpecFileInfo()
  {
  }

  /// <summary>
  /// Strings and bools are copied directly because they are immutable values, while the nested
  /// messages and unknown fields are cloned, so changing the copy's ArchivedDate or TaskProgress
  /// leaves the source untouched.
  /// </summary>
  public OpenSpecFileInfo(OpenSpecFileInfo other) : this()
  {
    fileName_ = other.fileName_;
    relativePath_ = other.relativePath_;
    exists_ = other.exists_;
    fileType_ = other.fileType_;
    isRequired_ = other.isRequired_;
    isArchived_ = other.isArchived_;
    archivedDate_ = other.archivedDate_ != null ? other.archivedDate_.Clone() : null;
    taskProgress_ = other.taskProgress_ != null ? other.taskProgress_.Clone() : null;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  public OpenSpecFileInfo Clone()
  {
    return new OpenSpecFileInfo(this);
  }

  /// <summary>Field number for the "fileName" field.</summary>
  public const int FileNameFieldNumber = 1;
  /// <summary>
  /// Starts as an empty string and the setter rejects null, so the Length checks in the size,
  /// write, hash and merge methods never meet null.
  /// </summary>
  private string fileName_ = "";
  public string FileName
  {
    get { return fileName_; }
    set
    {
      fileName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "relativePath" field.</summary>
  public const int RelativePathFieldNumber = 2;
  private string relativePath_ = "";
  public string RelativePath
  {
    get { return relativePath_; }
    set
    {
      relativePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "exists" field.</summary>
  public const int ExistsFieldNumber = 3;
  private bool exists_;
  public bool Exists
  {
    get { return exists_; }
    set
    {
      exists_ = value;
    }
  }

  /// <summary>Field number for the "fileType" field.</summary>
  public const int FileTypeFieldNumber = 4;
  private string fileType_ = "";
  public string FileType
  {
    get { return fileType_; }
    set
    {
      fileType_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "isRequired" field.</summary>
  public const int IsRequiredFieldNumber = 5;
  private bool isRequired_;
  public bool IsRequired
  {
    get { return isRequired_; }
    set
    {
      isRequired_ = value;
    }
  }

  /// <summary>Field number for the "isArchived" field.</summary>
  public const int IsArchivedFieldNumber = 6;
  private bool isArchived_;
  public bool IsArchived
  {
    get { return isArchived_; }
    set
    {
      isArchived_ = value;
    }
  }

  /// <summary>Field number for the "archivedDate" field.</summary>
  public const int ArchivedDateFieldNumber = 7;
  /// <summary>
  /// Null means the field is absent; unlike the string setters there is no null check, and
  /// assigning null drops the timestamp from the output, the size and the hash.
  /// </summary>
  private global::Google.Protobuf.WellKnownTypes.Timestamp archivedDate_;
  public global::Google.Protobuf.WellKnownTypes.Timestamp ArchivedDate
  {
    get { return archivedDate_; }
    set
    {
      archivedDate_ = value;
    }
  }

  /// <summary>Field number for the "taskProgress" field.</summary>
  public const int TaskProgressFieldNumber = 8;
  private global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSpecTaskProgress taskProgress_;
  public global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSpecTaskProgress TaskProgress
  {
    get { return taskProgress_; }
    set
    {
      taskProgress_ = value;
    }
  }

  public override bool Equals(object other)
  {
    return Equals(other as OpenSpecFileInfo);
  }

  /// <summary>
  /// Compares every field, the nested messages by value through object.Equals (two nulls count as
  /// equal), and finally the unknown fields, so two messages differing only in unrecognized data
  /// are not equal.
  /// </summary>
  public bool Equals(OpenSpecFileInfo other)
  {
    if (ReferenceEquals(other, null))
    {
      return false;
    }
    if (ReferenceEquals(other, this))
    {
      return true;
    }
    if (FileName != other.FileName) return false;
    if (RelativePath != other.RelativePath) return false;
    if (Exists != other.Exists) return false;
    if (FileType != other.FileType) return false;
    if (IsRequired != other.IsRequired) return false;
    if (IsArchived != other.IsArchived) return false;
    if (!object.Equals(ArchivedDate, other.ArchivedDate)) return false;
    if (!object.Equals(TaskProgress, other.TaskProgress)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  public override int GetHashCode()
  {
    // Starts at 1 and XORs in only non-default fields, so a message whose fields are all at
    // defaults hashes to 1; messages that are equal under Equals get the same hash.
    int hash = 1;
    if (FileName.Length != 0) hash ^= FileName.GetHashCode();
    if (RelativePath.Length != 0) hash ^= RelativePath.GetHashCode();
    if (Exists != false) hash ^= Exists.GetHashCode();
    if (FileType.Length != 0) hash ^= FileType.GetHashCode();
    if (IsRequired != false) hash ^= IsRequired.GetHashCode();
    if (IsArchived != false) hash ^= IsArchived.GetHashCode();
    if (archivedDate_ != null) hash ^= ArchivedDate.GetHashCode();
    if (taskProgress_ != null) hash ^= TaskProgress.GetHashCode();
    if (_unknownFields != null)
    {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  public override string ToString()
  {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  public void WriteTo(pb::CodedOutputStream output)
  {
    output.WriteRawMessage(this);
  }

  /// <summary>
  /// Writes fields in ascending field-number order; each raw tag is (field number &lt;&lt; 3) |
  /// wire type, e.g. 10 = field 1 with wire type 2 (length-prefixed string) and 24 = field 3 with
  /// wire type 0 (varint bool).
  /// </summary>
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
  {
    if (FileName.Length != 0) {
      output.WriteRawTag(10);
      output.WriteString(FileName);
    }
    if (RelativePath.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(RelativePath);
    }
    if (Exists != false) {
      output.WriteRawTag(24);
      output.WriteBool(Exists);
    }
    if (FileType.Length != 0) {
      output.WriteRawTag(34);
      output.WriteString(FileType);
    }
    if (IsRequired != false) {
      output.WriteRawTag(40);
      output.WriteBool(IsRequired);
    }
    if (IsArchived != false) {
      output.WriteRawTag(48);
      output.WriteBool(IsArchived);
    }
    if (archivedDate_ != null) {
      // Tag 58 is field 7, length-prefixed; WriteMessage emits the nested message's size and then
      // its bytes.
      output.WriteRawTag(58);
      output.WriteMessage(ArchivedDate);
    }
    if (taskProgress_ != null) {
      output.WriteRawTag(66);
      output.WriteMessage(TaskProgress);
    }
    if (_unknownFields != null)
    {
      // Unknown fields are written after all known ones, so data from a newer schema is passed on
      // unchanged.
      _unknownFields.WriteTo(ref output);
    }
  }

  public int CalculateSize()
  {
    // Must mirror InternalWriteTo branch for branch; if the two disagree, the length prefix
    // written by an enclosing message will not match the bytes that follow.
    int size = 0;
    if (FileName.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(FileName);
    }
    if (RelativePath.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(RelativePath);
    }
    if (Exists != false) {
      // One byte for the tag (fields 3, 5 and 6 all fit under 16) plus one byte for the bool
      // encoded as a varint.
      size += 1 + 1;
    }
    if (FileType.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(FileType);
    }
    if (IsRequired != false) {
      size += 1 + 1;
    }
    if (IsArchived != false) {
      size += 1 + 1;
    }
    if (archivedDate_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(ArchivedDate);
    }
    if (taskProgress_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TaskProgress);
    }
    if (_unknownFields != null)
    {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  /// <summary>
  /// Copies only non-default values, so a merge cannot reset a field: merging a message whose
  /// Exists is false leaves this message's Exists true.
  /// </summary>
  public void MergeFrom(OpenSpecFileInfo other)
  {
    if (other == null)
    {
      return;
    }
    if (other.FileName.Length != 0) {
      FileName = other.FileName;
    }
    if (other.RelativePath.Length != 0) {
      RelativePath = other.RelativePath;
    }
    if (other.Exists != false) {
      Exists = other.Exists;
    }
    if (other.FileType.Length != 0) {
      FileType = other.FileType;
    }
    if (other.IsRequired != false) {
      IsRequired = other.IsRequired;
    }
    if (other.IsArchived != false) {
      IsArchived = other.IsArchived;
    }
    // Nested messages are merged field by field rather than replaced; a missing target is created
    // first so the merge has somewhere to go.
    if (other.archivedDate_ != null) {
      if (archivedDate_ == null) {
        ArchivedDate = new global::Google.Protobuf.WellKnownTypes.Timestamp();
      }
      ArchivedDate.MergeFrom(other.ArchivedDate);
    }
    if (other.taskProgress_ != null) {
      if (taskProgress_ == null) {
        TaskProgress = new global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSpecTaskProgress();
      }
      TaskProgress.MergeFrom(other.TaskProgress);
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  public void MergeFrom(pb::CodedInputStream input)
  {
    input.ReadRawMessage(this);
  }

  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
  {
    uint tag;
    // Reads tags until ReadTag returns 0 at the end of the input or of the enclosing
    // length-limited message.
    while ((tag = input.ReadTag()) != 0)
    {
      if ((tag & 7) == 4)
      {
        // Abort on any end group tag.
        return;
      }
      // Cases match the full tag (field number and wire type), so a known field number arriving
      // with an unexpected wire type falls to default and is kept as an unknown field.
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If a scalar field appears twice, the later value overwrites the earlier one.
            FileName = input.ReadString();
            break;
          }
          case 18: {
            RelativePath = input.ReadString();
            break;
          }
          case 24: {
            Exists = input.ReadBool();
            break;
          }
          case 34: {
            FileType = input.ReadString();
            break;
          }
          case 40: {
            IsRequired = input.ReadBool();
            break;
          }
          case 48: {
            IsArchived = input.ReadBool();
            break;
          }
          case 58: {
            // A repeated occurrence of field 7 merges into the timestamp already read instead of
            // replacing it, matching the behaviour of MergeFrom.
            if (archivedDate_ == null) {
              ArchivedDate = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(ArchivedDate);
            break;
          }
          case 66: {
            if (taskProgress_ == null) {
              TaskProgress = new global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSpecTaskProgress();
            }
            input.ReadMessage(TaskProgress);
            break;
          }
        }
    }
  }
}

[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class OpenSpecFilesInfo : pb::IMessage<OpenSpecFilesInfo>
    , pb::IBufferMessage
{
  private static readonly pb::MessageParser<OpenSpecFilesInfo> _parser = new pb::MessageParser<OpenSpecFilesInfo>(() => new OpenSpecFilesInfo());
  /// <summary>
  /// Codec for the repeated files field, bound to tag 18 (field 2, length-prefixed) and to
  /// OpenSpecFileInfo's parser, and shared by the write, size and read paths.
  /// </summary>
  private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSpecFileInfo> _repeated_files_codec
      = pb::FieldCodec.ForMessage(18, global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSpecFileInfo.Parser);
  private pb::UnknownFieldSet _unknownFields;
  public static pb::MessageParser<OpenSpecFilesInfo> Parser { get { return _parser; } }

  public static pbr::MessageDescriptor Descriptor
  {
    get { return global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionsReflection.Descriptor.MessageTypes[25]; }
  }

  pbr::MessageDescriptor pb::IMessage.Descriptor
  {
    get { return Descriptor; }
  }

  public OpenSpecFilesInfo()
  {
  }

  public OpenSpecFilesInfo(OpenSpecFilesInfo other) : this()
  {
    basePath_ = other.basePath_;
    // The file list is cloned rather than shared, so adding to or removing from the copy's Files
    // leaves the original's list unchanged.
    files_ = other.files_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  public OpenSpecFilesInfo Clone()
  {
    return new OpenSpecFilesInfo(this);
  }

  /// <summary>Field number for the "basePath" field.</summary>
  public const int BasePathFieldNumber = 1;
  private string basePath_ = "";
  public string BasePath
  {
    get { return basePath_; }
    set
    {
      basePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "files" field.</summary>
  public const int FilesFieldNumber = 2;
  /// <summary>
  /// Readonly with no setter: callers change the list through Files and cannot swap it out.
  /// </summary>
  private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSpecFileInfo> files_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSpecFileInfo>();
  public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSpecFileInfo> Files
  {
    get { return files_; }
  }

  public override bool Equals(object other)
  {
    return Equals(other as OpenSpecFilesInfo);
  }

  public bool Equals(OpenSpecFilesInfo other)
  {
    if (ReferenceEquals(other, null))
    {
      return false;
    }
    if (ReferenceEquals(other, this))
    {
      return true;
    }
    if (BasePath != other.BasePath) return false;
    // RepeatedField equality compares the count and then the elements in order, so the same files
    // in a different order are not equal.
    if(!files_.Equals(other.files_)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  public override int GetHashCode()
  {
    int hash = 1;
    if (BasePath.Length != 0) hash ^= BasePath.GetHashCode();
    // Folded in unconditionally; an empty list still contributes its own hash.
    hash ^= files_.GetHashCode();
    if (_unknownFields != null)
    {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  public override string ToString()
  {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  public void WriteTo(pb::CodedOutputStream output)
  {
    output.WriteRawMessage(this);
  }

  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
  {
    if (BasePath.Length != 0) {
      output.WriteRawTag(10);
      output.WriteString(BasePath);
    }
    // Writes each entry as tag 18 followed by a length-prefixed OpenSpecFileInfo; an empty list
    // writes nothing.
    files_.WriteTo(ref output, _repeated_files_codec);
    if (_unknownFields != null)
    {
      _unknownFields.WriteTo(ref output);
    }
  }

  public int CalculateSize()
  {
    int size = 0;
    if (BasePath.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(BasePath);
    }
    // Counts one tag plus one length-prefixed message per entry, matching what the codec writes.
    size += files_.CalculateSize(_repeated_files_codec);
    if (_unknownFields != null)
    {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  public void MergeFrom(OpenSpecFilesInfo other)
  {
    if (other == null)
    {
      return;
    }
    if (other.BasePath.Length != 0) {
      BasePath = other.BasePath;
    }
    // Appends rather than replaces: merging a message with 3 files into one holding 2 leaves 5
    // entries.
    files_.Add(other.files_);
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  public void MergeFrom(pb::CodedInputStream input)
  {
    input.ReadRawMessage(this);
  }

  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
  {
    uint tag;
    while ((tag = input.ReadTag()) != 0)
    {
      if ((tag & 7) == 4)
      {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            BasePath = input.ReadString();
            break;
          }
          case 18: {
            // Each tag 18 adds one parsed OpenSpecFileInfo, so entries accumulate in wire order
            // across repeated occurrences.
            files_.AddEntriesFrom(ref input, _repeated_files_codec);
            break;
          }
        }
    }
  }
}

#endregion

}

#endregion Designer generated code
