/*
 * Holds the result of previewing one file from a vault as a protobuf message, and converts it to
 * and from the protobuf wire format. Most string, number and bool fields use implicit presence: an
 * empty, zero or false value is never written and cannot be told apart from an unset one. The
 * error_code, message and content fields instead keep a nullable backing field, so HasX reports
 * whether they were set. Writing goes from WriteTo into InternalWriteTo, and CalculateSize must
 * match it byte for byte. Parsing goes through Parser or MergeFrom(CodedInputStream) into
 * InternalMergeFrom, which keeps any tags it does not recognise so a round trip preserves them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Project.V1 {
#region Messages
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class VaultFilePreviewResponseDto : pb::IMessage<VaultFilePreviewResponseDto>
    , pb::IBufferMessage
{
    /// <summary>
    /// Collects tags read during parsing that match no case in InternalMergeFrom. It stays null
    /// until one appears, and is then compared, hashed, sized and written along with the known
    /// fields.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>Field number for the "vault_id" field.</summary>
    public const int VaultIdFieldNumber = 1;
    /// <summary>Field number for the "vault_name" field.</summary>
    public const int VaultNameFieldNumber = 2;
    /// <summary>Field number for the "physical_path" field.</summary>
    public const int PhysicalPathFieldNumber = 3;
    /// <summary>Field number for the "relative_path" field.</summary>
    public const int RelativePathFieldNumber = 4;
    /// <summary>Field number for the "file_name" field.</summary>
    public const int FileNameFieldNumber = 5;
    /// <summary>Field number for the "extension" field.</summary>
    public const int ExtensionFieldNumber = 6;
    /// <summary>Field number for the "size_bytes" field.</summary>
    public const int SizeBytesFieldNumber = 7;
    /// <summary>
    /// Zero means unset: a zero size is neither written nor copied over another value by MergeFrom.
    /// </summary>
    private long sizeBytes_;
    /// <summary>Field number for the "last_modified_utc" field.</summary>
    public const int LastModifiedUtcFieldNumber = 8;
    /// <summary>
    /// Null means the timestamp is absent. Being a nested message, its presence is tracked by the
    /// reference, and it is deep-cloned and merged field by field instead of being assigned.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp lastModifiedUtc_;
    /// <summary>Field number for the "status" field.</summary>
    public const int StatusFieldNumber = 9;
    /// <summary>Field number for the "error_code" field.</summary>
    public const int ErrorCodeFieldNumber = 10;
    /// <summary>
    /// A null here means error_code was never set or was cleared. Any string, even an empty one,
    /// counts as set and is written with tag 82.
    /// </summary>
    private string errorCode_;
    /// <summary>Field number for the "message" field.</summary>
    public const int MessageFieldNumber = 11;
    private string message_;
    /// <summary>Field number for the "preview_supported" field.</summary>
    public const int PreviewSupportedFieldNumber = 12;
    private bool previewSupported_;
    /// <summary>Field number for the "content_truncated" field.</summary>
    public const int ContentTruncatedFieldNumber = 13;
    private bool contentTruncated_;
    /// <summary>Field number for the "content" field.</summary>
    public const int ContentFieldNumber = 14;
    /// <summary>
    /// Follows the same presence rule as errorCode_: null keeps content off the wire, while an
    /// explicitly set empty string is still written with tag 114.
    /// </summary>
    private string content_;

    /// <summary>
    /// Entry point for parsing from bytes or streams; see _parser for how instances are created.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<VaultFilePreviewResponseDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this message's descriptor by its position in the vault schema's message list, so
      // the index has to match the order of messages in that schema.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Project.V1.VaultReflection.Descriptor.MessageTypes[19]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public VaultFilePreviewResponseDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public VaultFilePreviewResponseDto(VaultFilePreviewResponseDto other) : this() {
      // Strings are immutable, so copying references is enough. Only the Timestamp, a mutable
      // message, is cloned, so edits to the copy never reach the source.
      vaultId_ = other.vaultId_;
      vaultName_ = other.vaultName_;
      physicalPath_ = other.physicalPath_;
      relativePath_ = other.relativePath_;
      fileName_ = other.fileName_;
      extension_ = other.extension_;
      sizeBytes_ = other.sizeBytes_;
      lastModifiedUtc_ = other.lastModifiedUtc_ != null ? other.lastModifiedUtc_.Clone() : null;
      status_ = other.status_;
      errorCode_ = other.errorCode_;
      message_ = other.message_;
      previewSupported_ = other.previewSupported_;
      contentTruncated_ = other.contentTruncated_;
      content_ = other.content_;
      // Unknown fields are cloned too, so a copy serializes to the same bytes as its source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public VaultFilePreviewResponseDto Clone() {
      return new VaultFilePreviewResponseDto(this);
    }

    /// <summary>
    /// Implicit-presence strings start empty rather than null, so their getters never return null
    /// and the Length checks further down need no null test.
    /// </summary>
    private string vaultId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string VaultId {
      get { return vaultId_; }
      set {
        // Null is rejected with an exception. To make this field unset, assign an empty string
        // instead.
        vaultId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string vaultName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string VaultName {
      get { return vaultName_; }
      set {
        vaultName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string physicalPath_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string PhysicalPath {
      get { return physicalPath_; }
      set {
        physicalPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string relativePath_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RelativePath {
      get { return relativePath_; }
      set {
        relativePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string fileName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string FileName {
      get { return fileName_; }
      set {
        fileName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string extension_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Extension {
      get { return extension_; }
      set {
        extension_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long SizeBytes {
      get { return sizeBytes_; }
      set {
        sizeBytes_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp LastModifiedUtc {
      get { return lastModifiedUtc_; }
      set {
        // There is no null check here: assigning null removes the timestamp, which then drops out
        // of hashing, sizing and the wire.
        lastModifiedUtc_ = value;
      }
    }

    private string status_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Status {
      get { return status_; }
      set {
        status_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ErrorCode {
      // Falls back to an empty string while unset, so readers never see null. A set empty value
      // reads the same, so check HasErrorCode where the difference matters.
      get { return errorCode_ ?? ErrorCodeDefaultValue; }
      set {
        errorCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "error_code" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasErrorCode {
      get { return errorCode_ != null; }
    }
    /// <summary>Clears the value of the "error_code" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearErrorCode() {
      // Returns the field to unset, so HasErrorCode becomes false and the field is no longer
      // written or copied by MergeFrom.
      errorCode_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Message {
      get { return message_ ?? MessageDefaultValue; }
      set {
        message_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "message" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMessage {
      get { return message_ != null; }
    }
    /// <summary>Clears the value of the "message" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMessage() {
      message_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool PreviewSupported {
      get { return previewSupported_; }
      set {
        previewSupported_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool ContentTruncated {
      get { return contentTruncated_; }
      set {
        contentTruncated_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Content {
      get { return content_ ?? ContentDefaultValue; }
      set {
        content_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "content" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasContent {
      get { return content_ != null; }
    }
    /// <summary>Clears the value of the "content" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearContent() {
      content_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast turns an object of any other type into null, which the typed overload reports
      // as unequal.
      return Equals(other as VaultFilePreviewResponseDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(VaultFilePreviewResponseDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares field by field through the getters, so an unset optional string and one set to
      // empty compare equal here.
      if (VaultId != other.VaultId) return false;
      if (VaultName != other.VaultName) return false;
      if (PhysicalPath != other.PhysicalPath) return false;
      if (RelativePath != other.RelativePath) return false;
      if (FileName != other.FileName) return false;
      if (Extension != other.Extension) return false;
      if (SizeBytes != other.SizeBytes) return false;
      // object.Equals covers the null cases. Two absent timestamps are equal, one absent and one
      // present are not, and otherwise Timestamp's own value equality decides.
      if (!object.Equals(LastModifiedUtc, other.LastModifiedUtc)) return false;
      if (Status != other.Status) return false;
      if (ErrorCode != other.ErrorCode) return false;
      if (Message != other.Message) return false;
      if (PreviewSupported != other.PreviewSupported) return false;
      if (ContentTruncated != other.ContentTruncated) return false;
      if (Content != other.Content) return false;
      // Unknown fields count too, so two messages that differ only in fields this schema does not
      // know are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Each field holding a non-default value XORs its hash into a seed of 1. Default fields add
      // nothing, so a fresh instance hashes to 1.
      int hash = 1;
      if (VaultId.Length != 0) hash ^= VaultId.GetHashCode();
      if (VaultName.Length != 0) hash ^= VaultName.GetHashCode();
      if (PhysicalPath.Length != 0) hash ^= PhysicalPath.GetHashCode();
      if (RelativePath.Length != 0) hash ^= RelativePath.GetHashCode();
      if (FileName.Length != 0) hash ^= FileName.GetHashCode();
      if (Extension.Length != 0) hash ^= Extension.GetHashCode();
      if (SizeBytes != 0L) hash ^= SizeBytes.GetHashCode();
      if (lastModifiedUtc_ != null) hash ^= LastModifiedUtc.GetHashCode();
      if (Status.Length != 0) hash ^= Status.GetHashCode();
      // Optional strings contribute according to presence rather than length, so a set empty error
      // code still changes the hash.
      if (HasErrorCode) hash ^= ErrorCode.GetHashCode();
      if (HasMessage) hash ^= Message.GetHashCode();
      if (PreviewSupported != false) hash ^= PreviewSupported.GetHashCode();
      if (ContentTruncated != false) hash ^= ContentTruncated.GetHashCode();
      if (HasContent) hash ^= Content.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON for diagnostics; the DebuggerDisplay attribute on the class
      // shows this same text in the debugger.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to the buffer-based writer, which calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag byte is the field number shifted left three bits plus the wire type. VaultId is
      // field 1 and length-delimited (type 2), so its tag is 1*8+2 = 10. Fields are written in
      // field-number order.
      if (VaultId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(VaultId);
      }
      if (VaultName.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(VaultName);
      }
      if (PhysicalPath.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(PhysicalPath);
      }
      if (RelativePath.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(RelativePath);
      }
      if (FileName.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(FileName);
      }
      if (Extension.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(Extension);
      }
      if (SizeBytes != 0L) {
        // SizeBytes is field 7 written as a varint (wire type 0), so its tag is 7*8+0 = 56.
        output.WriteRawTag(56);
        output.WriteInt64(SizeBytes);
      }
      // Tests the backing field so that an absent timestamp is skipped. Field 8 is
      // length-delimited, so its tag is 8*8+2 = 66.
      if (lastModifiedUtc_ != null) {
        output.WriteRawTag(66);
        output.WriteMessage(LastModifiedUtc);
      }
      if (Status.Length != 0) {
        output.WriteRawTag(74);
        output.WriteString(Status);
      }
      // Optional strings are written whenever present, even when empty, so a receiver can see that
      // they were set.
      if (HasErrorCode) {
        output.WriteRawTag(82);
        output.WriteString(ErrorCode);
      }
      if (HasMessage) {
        output.WriteRawTag(90);
        output.WriteString(Message);
      }
      // False is the default and is skipped; true goes out as tag 96 (12*8+0) followed by one
      // byte.
      if (PreviewSupported != false) {
        output.WriteRawTag(96);
        output.WriteBool(PreviewSupported);
      }
      if (ContentTruncated != false) {
        output.WriteRawTag(104);
        output.WriteBool(ContentTruncated);
      }
      if (HasContent) {
        output.WriteRawTag(114);
        output.WriteString(Content);
      }
      // Unknown fields are appended after all known ones, in the order they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must add up exactly to what InternalWriteTo emits, field for field, because the library
      // relies on it to size buffers and length prefixes before writing.
      int size = 0;
      if (VaultId.Length != 0) {
        // The leading 1 is the tag byte. Every tag here is below 128, so it fits in one varint
        // byte. ComputeStringSize adds the length prefix and the UTF-8 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(VaultId);
      }
      if (VaultName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(VaultName);
      }
      if (PhysicalPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PhysicalPath);
      }
      if (RelativePath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RelativePath);
      }
      if (FileName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FileName);
      }
      if (Extension.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Extension);
      }
      if (SizeBytes != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(SizeBytes);
      }
      if (lastModifiedUtc_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastModifiedUtc);
      }
      if (Status.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Status);
      }
      if (HasErrorCode) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ErrorCode);
      }
      if (HasMessage) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Message);
      }
      if (PreviewSupported != false) {
        // A bool always takes one tag byte plus one value byte.
        size += 1 + 1;
      }
      if (ContentTruncated != false) {
        size += 1 + 1;
      }
      if (HasContent) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Content);
      }
      if (_unknownFields != null) {
        // Unknown fields compute their own size, tags included.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(VaultFilePreviewResponseDto other) {
      // Merging null does nothing rather than throwing.
      if (other == null) {
        return;
      }
      // Implicit-presence fields are copied only when non-default, so a merge can overwrite a
      // value but never reset it. For example, merging a source whose SizeBytes is 0 leaves a
      // target SizeBytes of 500 unchanged.
      if (other.VaultId.Length != 0) {
        VaultId = other.VaultId;
      }
      if (other.VaultName.Length != 0) {
        VaultName = other.VaultName;
      }
      if (other.PhysicalPath.Length != 0) {
        PhysicalPath = other.PhysicalPath;
      }
      if (other.RelativePath.Length != 0) {
        RelativePath = other.RelativePath;
      }
      if (other.FileName.Length != 0) {
        FileName = other.FileName;
      }
      if (other.Extension.Length != 0) {
        Extension = other.Extension;
      }
      if (other.SizeBytes != 0L) {
        SizeBytes = other.SizeBytes;
      }
      // The timestamp is merged into the existing one rather than replaced, with an empty one
      // created first if none is present. The source's set fields then overwrite within it.
      if (other.lastModifiedUtc_ != null) {
        if (lastModifiedUtc_ == null) {
          LastModifiedUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        LastModifiedUtc.MergeFrom(other.LastModifiedUtc);
      }
      if (other.Status.Length != 0) {
        Status = other.Status;
      }
      // Optional strings are copied whenever the source has them set, including set to empty, so
      // unlike the fields above they can be overwritten with an empty value.
      if (other.HasErrorCode) {
        ErrorCode = other.ErrorCode;
      }
      if (other.HasMessage) {
        Message = other.Message;
      }
      if (other.PreviewSupported != false) {
        PreviewSupported = other.PreviewSupported;
      }
      if (other.ContentTruncated != false) {
        ContentTruncated = other.ContentTruncated;
      }
      if (other.HasContent) {
        Content = other.Content;
      }
      // Unknown fields from both messages are combined; the target's own unknown fields are not
      // replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Parsing into an existing instance merges into it rather than clearing it first.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // The low three bits of a tag are the wire type, and type 4 closes a group. Returning here
        // leaves that tag for the enclosing group's reader.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag not matched below is kept as an unknown field rather than dropped. This
            // includes a known field number arriving with an unexpected wire type, such as field 1
            // as a varint (tag 8).
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Each case matches the exact tag that InternalWriteTo writes. When a scalar field
          // appears more than once, each read overwrites the last, so the final value wins.
          case 10: {
            VaultId = input.ReadString();
            break;
          }
          case 18: {
            VaultName = input.ReadString();
            break;
          }
          case 26: {
            PhysicalPath = input.ReadString();
            break;
          }
          case 34: {
            RelativePath = input.ReadString();
            break;
          }
          case 42: {
            FileName = input.ReadString();
            break;
          }
          case 50: {
            Extension = input.ReadString();
            break;
          }
          case 56: {
            SizeBytes = input.ReadInt64();
            break;
          }
          case 66: {
            // A repeated timestamp field merges into the one already read rather than replacing
            // it.
            if (lastModifiedUtc_ == null) {
              LastModifiedUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(LastModifiedUtc);
            break;
          }
          case 74: {
            Status = input.ReadString();
            break;
          }
          case 82: {
            ErrorCode = input.ReadString();
            break;
          }
          case 90: {
            Message = input.ReadString();
            break;
          }
          case 96: {
            PreviewSupported = input.ReadBool();
            break;
          }
          case 104: {
            ContentTruncated = input.ReadBool();
            break;
          }
          // Reading content sets its presence, so HasContent becomes true even when the string is
          // empty.
          case 114: {
            Content = input.ReadString();
            break;
          }
        }
      }
    }

    /// <summary>
    /// Factory behind Parser; each parse starts from a new empty instance, so parsed messages never
    /// share state.
    /// </summary>
    private static readonly pb::MessageParser<VaultFilePreviewResponseDto> _parser = new pb::MessageParser<VaultFilePreviewResponseDto>(() => new VaultFilePreviewResponseDto());
    /// <summary>
    /// These defaults are what the optional string getters return while their backing field is
    /// null.
    /// </summary>
    private static readonly string ErrorCodeDefaultValue = "";
    private static readonly string MessageDefaultValue = "";
    private static readonly string ContentDefaultValue = "";
}

#endregion
}

#endregion Designer generated code
