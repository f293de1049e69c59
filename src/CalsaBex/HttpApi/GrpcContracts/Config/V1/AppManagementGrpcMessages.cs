/*
 * Defines two protobuf message classes for the app management config contract.
 * MessageDatabaseOverviewDto carries paths, file counts, sizes and a last-modified Timestamp.
 * MessageDatabaseFileQueryRequestDto carries two paging integers and three optional string
 * filters. Each class is parsed through its static Parser, which builds an empty instance and
 * fills it through InternalMergeFrom, and is serialized through WriteTo, which hands off to
 * InternalWriteTo; CalculateSize must report exactly the byte count that InternalWriteTo emits.
 * The overview message leaves empty strings and zeros off the wire, while the query request tracks
 * presence for its strings by keeping null for unset, and both keep unrecognized fields in
 * _unknownFields and write them back out.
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
  public sealed partial class MessageDatabaseOverviewDto : pb::IMessage<MessageDatabaseOverviewDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The parser is static and shared, but its factory lambda builds a fresh empty message for
    /// every parse, so parsed instances never share state.
    /// </summary>
    private static readonly pb::MessageParser<MessageDatabaseOverviewDto> _parser = new pb::MessageParser<MessageDatabaseOverviewDto>(() => new MessageDatabaseOverviewDto());
    /// <summary>
    /// Holds fields read with tags this class does not recognize. It stays null until the first
    /// such field arrives, and it is written after the known fields so a parse-and-write round trip
    /// keeps that data.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<MessageDatabaseOverviewDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this message's descriptor by its fixed position in the reflection descriptor's
      // message list, so the index must match this type's place in that list; the query request
      // class below uses the next index.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Config.V1.AppManagementReflection.Descriptor.MessageTypes[37]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // The explicit interface implementation lets code that only holds an IMessage reach the same
      // static descriptor.
      get { return Descriptor; }
    }

    /// <summary>Field number for the "ActiveSaveId" field.</summary>
    public const int ActiveSaveIdFieldNumber = 1;
    /// <summary>
    /// Strings start as "" rather than null, so the getters and the Length checks in
    /// InternalWriteTo, CalculateSize, GetHashCode and MergeFrom never meet null.
    /// </summary>
    private string activeSaveId_ = "";

    /// <summary>Field number for the "SavesRootPath" field.</summary>
    public const int SavesRootPathFieldNumber = 2;
    private string savesRootPath_ = "";

    /// <summary>Field number for the "SystemDataRootPath" field.</summary>
    public const int SystemDataRootPathFieldNumber = 3;
    private string systemDataRootPath_ = "";

    /// <summary>Field number for the "ActiveSaveDataRootPath" field.</summary>
    public const int ActiveSaveDataRootPathFieldNumber = 4;
    private string activeSaveDataRootPath_ = "";

    /// <summary>Field number for the "DirectoryPath" field.</summary>
    public const int DirectoryPathFieldNumber = 5;
    private string directoryPath_ = "";

    /// <summary>Field number for the "FileCount" field.</summary>
    public const int FileCountFieldNumber = 6;
    /// <summary>
    /// Integer fields default to 0. That is also the value treated as unset, and it is never
    /// written to the wire.
    /// </summary>
    private int fileCount_;

    /// <summary>Field number for the "TotalSizeBytes" field.</summary>
    public const int TotalSizeBytesFieldNumber = 7;
    /// <summary>
    /// A 64-bit field, so totals above the int range (about 2 GiB) fit; it is encoded as an int64
    /// varint.
    /// </summary>
    private long totalSizeBytes_;

    /// <summary>Field number for the "FormattedTotalSize" field.</summary>
    public const int FormattedTotalSizeFieldNumber = 8;
    private string formattedTotalSize_ = "";

    /// <summary>Field number for the "InvalidFileCount" field.</summary>
    public const int InvalidFileCountFieldNumber = 9;
    private int invalidFileCount_;

    /// <summary>Field number for the "LastModifiedAt" field.</summary>
    public const int LastModifiedAtFieldNumber = 10;
    /// <summary>
    /// This is the only field that can be null. Null means the timestamp is absent, so the code
    /// checks for it before writing, sizing, hashing or merging.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp lastModifiedAt_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MessageDatabaseOverviewDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MessageDatabaseOverviewDto(MessageDatabaseOverviewDto other) : this() {
      // Strings and integers are copied by plain assignment, because strings are immutable. The
      // Timestamp is cloned so that changing the copy's LastModifiedAt never alters the source.
      activeSaveId_ = other.activeSaveId_;
      savesRootPath_ = other.savesRootPath_;
      systemDataRootPath_ = other.systemDataRootPath_;
      activeSaveDataRootPath_ = other.activeSaveDataRootPath_;
      directoryPath_ = other.directoryPath_;
      fileCount_ = other.fileCount_;
      totalSizeBytes_ = other.totalSizeBytes_;
      formattedTotalSize_ = other.formattedTotalSize_;
      invalidFileCount_ = other.invalidFileCount_;
      lastModifiedAt_ = other.lastModifiedAt_ != null ? other.lastModifiedAt_.Clone() : null;
      // Unknown fields are deep-copied as well; a null set stays null.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MessageDatabaseOverviewDto Clone() {
      // Produces a deep copy through the copy constructor above, so the clone and the original can
      // be modified independently.
      return new MessageDatabaseOverviewDto(this);
    }

    /// <summary>Field number for the "ActiveSaveId" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ActiveSaveId {
      get { return activeSaveId_; }
      set {
        // Every string setter rejects null through CheckNotNull, which keeps the non-null
        // invariant. To clear a string, assign "".
        activeSaveId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "SavesRootPath" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SavesRootPath {
      get { return savesRootPath_; }
      set {
        savesRootPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "SystemDataRootPath" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SystemDataRootPath {
      get { return systemDataRootPath_; }
      set {
        systemDataRootPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "ActiveSaveDataRootPath" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ActiveSaveDataRootPath {
      get { return activeSaveDataRootPath_; }
      set {
        activeSaveDataRootPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "DirectoryPath" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string DirectoryPath {
      get { return directoryPath_; }
      set {
        directoryPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "FileCount" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int FileCount {
      get { return fileCount_; }
      set {
        fileCount_ = value;
      }
    }

    /// <summary>Field number for the "TotalSizeBytes" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long TotalSizeBytes {
      get { return totalSizeBytes_; }
      set {
        totalSizeBytes_ = value;
      }
    }

    /// <summary>Field number for the "FormattedTotalSize" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string FormattedTotalSize {
      get { return formattedTotalSize_; }
      set {
        formattedTotalSize_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "InvalidFileCount" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int InvalidFileCount {
      get { return invalidFileCount_; }
      set {
        invalidFileCount_ = value;
      }
    }

    /// <summary>Field number for the "LastModifiedAt" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp LastModifiedAt {
      get { return lastModifiedAt_; }
      set {
        // Unlike the string setters, this one has no null check. Assigning null removes the
        // timestamp, and it is then neither serialized nor hashed.
        lastModifiedAt_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The 'as' cast turns any object of another type into null, which the typed overload then
      // rejects with false.
      return Equals(other as MessageDatabaseOverviewDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(MessageDatabaseOverviewDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String == in C# compares values ordinally, not references.
      if (ActiveSaveId != other.ActiveSaveId) return false;
      if (SavesRootPath != other.SavesRootPath) return false;
      if (SystemDataRootPath != other.SystemDataRootPath) return false;
      if (ActiveSaveDataRootPath != other.ActiveSaveDataRootPath) return false;
      if (DirectoryPath != other.DirectoryPath) return false;
      if (FileCount != other.FileCount) return false;
      if (TotalSizeBytes != other.TotalSizeBytes) return false;
      if (FormattedTotalSize != other.FormattedTotalSize) return false;
      if (InvalidFileCount != other.InvalidFileCount) return false;
      // object.Equals treats two nulls as equal, and otherwise defers to Timestamp's value
      // equality.
      if (!object.Equals(LastModifiedAt, other.LastModifiedAt)) return false;
      // Unknown fields count toward equality too, so two messages with the same known values but
      // different unknown data compare unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // The hash starts at 1 and XORs in each field that differs from its default. Default fields
      // add nothing, which matches Equals treating a default field and a never-set field as the
      // same.
      int hash = 1;
      if (ActiveSaveId.Length != 0) hash ^= ActiveSaveId.GetHashCode();
      if (SavesRootPath.Length != 0) hash ^= SavesRootPath.GetHashCode();
      if (SystemDataRootPath.Length != 0) hash ^= SystemDataRootPath.GetHashCode();
      if (ActiveSaveDataRootPath.Length != 0) hash ^= ActiveSaveDataRootPath.GetHashCode();
      if (DirectoryPath.Length != 0) hash ^= DirectoryPath.GetHashCode();
      if (FileCount != 0) hash ^= FileCount.GetHashCode();
      if (TotalSizeBytes != 0L) hash ^= TotalSizeBytes.GetHashCode();
      if (FormattedTotalSize.Length != 0) hash ^= FormattedTotalSize.GetHashCode();
      if (InvalidFileCount != 0) hash ^= InvalidFileCount.GetHashCode();
      // Tests the backing field first, so GetHashCode is never called on a null timestamp.
      if (lastModifiedAt_ != null) hash ^= LastModifiedAt.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Returns the message as JSON text from the diagnostic formatter; the DebuggerDisplay
      // attribute on the class shows this text.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage sends the output through the buffer-based path, which ends in
      // InternalWriteTo.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag byte is (field number << 3) | wire type. Field 1 with length-delimited type 2
      // gives 10, field 6 as varint type 0 gives 48, and field 10 as a message (type 2) gives 82.
      // Fields are written in field-number order and only when non-default, so "" or 0 produces no
      // bytes.
      if (ActiveSaveId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ActiveSaveId);
      }
      if (SavesRootPath.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(SavesRootPath);
      }
      if (SystemDataRootPath.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(SystemDataRootPath);
      }
      if (ActiveSaveDataRootPath.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(ActiveSaveDataRootPath);
      }
      if (DirectoryPath.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(DirectoryPath);
      }
      // Example: FileCount 3 writes byte 48 and then byte 3, two bytes in total; a FileCount of 0
      // writes nothing.
      if (FileCount != 0) {
        output.WriteRawTag(48);
        output.WriteInt32(FileCount);
      }
      if (TotalSizeBytes != 0L) {
        output.WriteRawTag(56);
        output.WriteInt64(TotalSizeBytes);
      }
      if (FormattedTotalSize.Length != 0) {
        output.WriteRawTag(66);
        output.WriteString(FormattedTotalSize);
      }
      if (InvalidFileCount != 0) {
        output.WriteRawTag(72);
        output.WriteInt32(InvalidFileCount);
      }
      // The timestamp is written as a nested message with a length prefix.
      if (lastModifiedAt_ != null) {
        output.WriteRawTag(82);
        output.WriteMessage(LastModifiedAt);
      }
      if (_unknownFields != null) {
        // Unknown fields always follow all known fields.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // This must mirror InternalWriteTo field by field. Each tag costs 1 byte, because every
      // field number here is at most 15, so every tag stays below 128 and fits in a single varint
      // byte.
      int size = 0;
      if (ActiveSaveId.Length != 0) {
        // ComputeStringSize includes the length prefix. For ActiveSaveId "abc" the total is 1 tag
        // byte + 1 length byte + 3 UTF-8 bytes = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ActiveSaveId);
      }
      if (SavesRootPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SavesRootPath);
      }
      if (SystemDataRootPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SystemDataRootPath);
      }
      if (ActiveSaveDataRootPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ActiveSaveDataRootPath);
      }
      if (DirectoryPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DirectoryPath);
      }
      if (FileCount != 0) {
        // A negative int32 costs 10 bytes for its value, because int32 varints are sign-extended
        // to 64 bits.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(FileCount);
      }
      if (TotalSizeBytes != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(TotalSizeBytes);
      }
      if (FormattedTotalSize.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FormattedTotalSize);
      }
      if (InvalidFileCount != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(InvalidFileCount);
      }
      if (lastModifiedAt_ != null) {
        // ComputeMessageSize adds the nested Timestamp's encoded size plus its length prefix.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastModifiedAt);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(MessageDatabaseOverviewDto other) {
      // Merging from null does nothing rather than throwing.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so MergeFrom can never reset a field to "" or 0. For
      // example, merging an other whose FileCount is 0 into a message with FileCount 5 keeps 5.
      if (other.ActiveSaveId.Length != 0) {
        ActiveSaveId = other.ActiveSaveId;
      }
      if (other.SavesRootPath.Length != 0) {
        SavesRootPath = other.SavesRootPath;
      }
      if (other.SystemDataRootPath.Length != 0) {
        SystemDataRootPath = other.SystemDataRootPath;
      }
      if (other.ActiveSaveDataRootPath.Length != 0) {
        ActiveSaveDataRootPath = other.ActiveSaveDataRootPath;
      }
      if (other.DirectoryPath.Length != 0) {
        DirectoryPath = other.DirectoryPath;
      }
      if (other.FileCount != 0) {
        FileCount = other.FileCount;
      }
      if (other.TotalSizeBytes != 0L) {
        TotalSizeBytes = other.TotalSizeBytes;
      }
      if (other.FormattedTotalSize.Length != 0) {
        FormattedTotalSize = other.FormattedTotalSize;
      }
      if (other.InvalidFileCount != 0) {
        InvalidFileCount = other.InvalidFileCount;
      }
      // The timestamp is merged field by field into the existing instance rather than replaced,
      // and an empty one is created first when none exists. Example: this Seconds 100, Nanos 5
      // merged with other Seconds 200, Nanos 0 gives Seconds 200, Nanos 5.
      if (other.lastModifiedAt_ != null) {
        if (lastModifiedAt_ == null) {
          LastModifiedAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        LastModifiedAt.MergeFrom(other.LastModifiedAt);
      }
      // UnknownFieldSet.MergeFrom adds other's unknown fields and returns the set to keep,
      // creating one if this message had none, which is why the result is reassigned.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage reads the input into this instance through InternalMergeFrom. Existing
      // values are merged into, not cleared first.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. If a scalar tag appears
      // more than once, each read overwrites the last, so the final occurrence wins.
      while ((tag = input.ReadTag()) != 0) {
        // The low three bits of a tag hold its wire type, and type 4 closes a group, so returning
        // here hands control back to whichever caller opened that group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default: {
            // Any tag not listed below falls through to here and is kept instead of failing. That
            // includes a known field number sent with another wire type: field 6 sent as
            // length-delimited arrives as tag 50, not 48.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          }
          case 10: {
            // Decoded values go through the property setters, and ReadString yields a string
            // rather than null, so the non-null invariant holds after parsing.
            ActiveSaveId = input.ReadString();
            break;
          }
          case 18: {
            SavesRootPath = input.ReadString();
            break;
          }
          case 26: {
            SystemDataRootPath = input.ReadString();
            break;
          }
          case 34: {
            ActiveSaveDataRootPath = input.ReadString();
            break;
          }
          case 42: {
            DirectoryPath = input.ReadString();
            break;
          }
          case 48: {
            FileCount = input.ReadInt32();
            break;
          }
          case 56: {
            TotalSizeBytes = input.ReadInt64();
            break;
          }
          case 66: {
            FormattedTotalSize = input.ReadString();
            break;
          }
          case 72: {
            InvalidFileCount = input.ReadInt32();
            break;
          }
          case 82: {
            // A repeated field 10 in the input merges into the same Timestamp rather than
            // replacing it, matching MergeFrom above.
            if (lastModifiedAt_ == null) {
              LastModifiedAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(LastModifiedAt);
            break;
          }
        }
      }
    }

  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class MessageDatabaseFileQueryRequestDto : pb::IMessage<MessageDatabaseFileQueryRequestDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Same pattern as the overview parser: one shared parser that creates a fresh instance for
    /// each parse.
    /// </summary>
    private static readonly pb::MessageParser<MessageDatabaseFileQueryRequestDto> _parser = new pb::MessageParser<MessageDatabaseFileQueryRequestDto>(() => new MessageDatabaseFileQueryRequestDto());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<MessageDatabaseFileQueryRequestDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Uses the list position immediately after the overview message's.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Config.V1.AppManagementReflection.Descriptor.MessageTypes[38]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>Field number for the "SkipCount" field.</summary>
    public const int SkipCountFieldNumber = 1;
    /// <summary>
    /// The paging values are plain integers, so 0 counts as unset and is never sent; a receiver
    /// cannot tell an explicit 0 from an absent value.
    /// </summary>
    private int skipCount_;

    /// <summary>Field number for the "MaxResultCount" field.</summary>
    public const int MaxResultCountFieldNumber = 2;
    private int maxResultCount_;

    /// <summary>Field number for the "ShardKey" field.</summary>
    public const int ShardKeyFieldNumber = 3;
    /// <summary>
    /// The getter returns this value while the backing field is null, so callers always get a
    /// string.
    /// </summary>
    private static readonly string ShardKeyDefaultValue = "";
    /// <summary>
    /// Null means unset. Unlike the overview message, an explicit "" here is a present value and is
    /// sent on the wire.
    /// </summary>
    private string shardKey_;

    /// <summary>Field number for the "FileName" field.</summary>
    public const int FileNameFieldNumber = 4;
    private static readonly string FileNameDefaultValue = "";
    private string fileName_;

    /// <summary>Field number for the "ValidationStatus" field.</summary>
    public const int ValidationStatusFieldNumber = 5;
    private static readonly string ValidationStatusDefaultValue = "";
    private string validationStatus_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MessageDatabaseFileQueryRequestDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MessageDatabaseFileQueryRequestDto(MessageDatabaseFileQueryRequestDto other) : this() {
      skipCount_ = other.skipCount_;
      maxResultCount_ = other.maxResultCount_;
      // Copying the string references is enough because strings are immutable; a null (unset)
      // field stays unset in the copy.
      shardKey_ = other.shardKey_;
      fileName_ = other.fileName_;
      validationStatus_ = other.validationStatus_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MessageDatabaseFileQueryRequestDto Clone() {
      return new MessageDatabaseFileQueryRequestDto(this);
    }

    /// <summary>Field number for the "SkipCount" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int SkipCount {
      get { return skipCount_; }
      set {
        skipCount_ = value;
      }
    }

    /// <summary>Field number for the "MaxResultCount" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int MaxResultCount {
      get { return maxResultCount_; }
      set {
        maxResultCount_ = value;
      }
    }

    /// <summary>Field number for the "ShardKey" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ShardKey {
      // The getter never returns null, so an unset ShardKey reads as "".
      get { return shardKey_ ?? ShardKeyDefaultValue; }
      set {
        shardKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "ShardKey" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasShardKey {
      // Tells unset apart from explicitly empty: after ShardKey = "" this is true, even though
      // ShardKey reads "".
      get { return shardKey_ != null; }
    }
    /// <summary>Clears the value of the "ShardKey" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearShardKey() {
      // Clearing returns the field to unset. Assigning null through the setter throws instead.
      shardKey_ = null;
    }

    /// <summary>Field number for the "FileName" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string FileName {
      get { return fileName_ ?? FileNameDefaultValue; }
      set {
        fileName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "FileName" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasFileName {
      get { return fileName_ != null; }
    }
    /// <summary>Clears the value of the "FileName" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearFileName() {
      fileName_ = null;
    }

    /// <summary>Field number for the "ValidationStatus" field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ValidationStatus {
      get { return validationStatus_ ?? ValidationStatusDefaultValue; }
      set {
        validationStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "ValidationStatus" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasValidationStatus {
      get { return validationStatus_ != null; }
    }
    /// <summary>Clears the value of the "ValidationStatus" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearValidationStatus() {
      validationStatus_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as MessageDatabaseFileQueryRequestDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(MessageDatabaseFileQueryRequestDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (SkipCount != other.SkipCount) return false;
      if (MaxResultCount != other.MaxResultCount) return false;
      // Compares the values returned by the getters, which map an unset field to "".
      if (ShardKey != other.ShardKey) return false;
      if (FileName != other.FileName) return false;
      if (ValidationStatus != other.ValidationStatus) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (SkipCount != 0) hash ^= SkipCount.GetHashCode();
      if (MaxResultCount != 0) hash ^= MaxResultCount.GetHashCode();
      // Presence, not the value, decides whether each optional string contributes to the hash.
      if (HasShardKey) hash ^= ShardKey.GetHashCode();
      if (HasFileName) hash ^= FileName.GetHashCode();
      if (HasValidationStatus) hash ^= ValidationStatus.GetHashCode();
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
      // SkipCount is field 1 as a varint, giving tag 8, and MaxResultCount is field 2, giving tag
      // 16; both are skipped when 0.
      if (SkipCount != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(SkipCount);
      }
      if (MaxResultCount != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(MaxResultCount);
      }
      // A present string is written even when empty: ShardKey "" emits the tag byte 26 followed by
      // the length byte 0.
      if (HasShardKey) {
        output.WriteRawTag(26);
        output.WriteString(ShardKey);
      }
      if (HasFileName) {
        output.WriteRawTag(34);
        output.WriteString(FileName);
      }
      if (HasValidationStatus) {
        output.WriteRawTag(42);
        output.WriteString(ValidationStatus);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (SkipCount != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SkipCount);
      }
      if (MaxResultCount != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(MaxResultCount);
      }
      // Sizing follows presence in the same way, so a present but empty ShardKey costs 2 bytes.
      if (HasShardKey) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ShardKey);
      }
      if (HasFileName) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FileName);
      }
      if (HasValidationStatus) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ValidationStatus);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(MessageDatabaseFileQueryRequestDto other) {
      // Merging from null does nothing.
      if (other == null) {
        return;
      }
      if (other.SkipCount != 0) {
        SkipCount = other.SkipCount;
      }
      if (other.MaxResultCount != 0) {
        MaxResultCount = other.MaxResultCount;
      }
      // Merging follows presence, so an explicitly empty string in other overwrites this message's
      // value. The integer fields above still overwrite only when nonzero.
      if (other.HasShardKey) {
        ShardKey = other.ShardKey;
      }
      if (other.HasFileName) {
        FileName = other.FileName;
      }
      if (other.HasValidationStatus) {
        ValidationStatus = other.ValidationStatus;
      }
      // Adds other's unknown fields and reassigns the returned set, as in the overview message.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Fills this instance from the stream through InternalMergeFrom without clearing it first.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // The end-group check works the same way as in the overview parser and returns control to
        // the enclosing reader.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default: {
            // Unmatched tags are kept so they are written back out unchanged.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          }
          case 8: {
            SkipCount = input.ReadInt32();
            break;
          }
          case 16: {
            MaxResultCount = input.ReadInt32();
            break;
          }
          case 26: {
            // Reading a string always sets presence, even when it is empty: input bytes 26, 0
            // leave HasShardKey true with ShardKey "".
            ShardKey = input.ReadString();
            break;
          }
          case 34: {
            FileName = input.ReadString();
            break;
          }
          case 42: {
            ValidationStatus = input.ReadString();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
