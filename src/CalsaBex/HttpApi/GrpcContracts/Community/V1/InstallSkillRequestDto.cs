/*
 * Holds a Protocol Buffers message of six string fields for a skill install request, with the
 * parsing, serialization, merging, cloning and equality the library calls into. Id, Source and
 * SkillSlug use implicit presence: they default to "" and are left off the wire when empty.
 * Version, InstallTarget and SkillBaseId track presence through a null backing field, so their Has
 * properties can tell an unset value from one set to "". InternalWriteTo and CalculateSize test
 * the same condition for each field, so the computed size matches the bytes written. Parsing goes
 * through InternalMergeFrom, which keeps tags it doesn't recognise in _unknownFields so they are
 * written back out on re-serialization.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Community.V1 {

  /// <summary>
  /// The debugger shows the JSON diagnostic text that ToString produces.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class InstallSkillRequestDto : pb::IMessage<InstallSkillRequestDto>
      , pb::IBufferMessage
      , global::System.IEquatable<InstallSkillRequestDto>{
    /// <summary>
    /// Shared parser whose factory yields a fresh empty instance for each parse, so the parser
    /// holds no per-message state.
    /// </summary>
    private static readonly pb::MessageParser<InstallSkillRequestDto> _parser = new pb::MessageParser<InstallSkillRequestDto>(() => new InstallSkillRequestDto());
    /// <summary>
    /// Stays null until an unrecognised field is read, and every use below either checks for null
    /// or passes it to an UnknownFieldSet helper.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<InstallSkillRequestDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The descriptor is fetched by position from SkillGalleryReflection's message list, so the
      // index has to match this message's place there.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Community.V1.SkillGalleryReflection.Descriptor.MessageTypes[52]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public InstallSkillRequestDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public InstallSkillRequestDto(InstallSkillRequestDto other) : this() {
      id_ = other.id_;
      source_ = other.source_;
      skillSlug_ = other.skillSlug_;
      version_ = other.version_;
      installTarget_ = other.installTarget_;
      skillBaseId_ = other.skillBaseId_;
      // Strings are immutable, so copying the references is enough, but the unknown field set is
      // cloned so the two messages don't share it.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public InstallSkillRequestDto Clone() {
      return new InstallSkillRequestDto(this);
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 1;
    /// <summary>
    /// Implicit-presence field: it starts as "" and the setter rejects null, so Id is never null
    /// and an empty value is treated as absent on the wire.
    /// </summary>
    private string id_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Id {
      get { return id_; }
      set {
        // CheckNotNull throws ArgumentNullException for null, so a string field can't be cleared
        // by assigning null.
        id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "source" field.</summary>
    public const int SourceFieldNumber = 2;
    private string source_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Source {
      get { return source_; }
      set {
        source_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "skill_slug" field.</summary>
    public const int SkillSlugFieldNumber = 3;
    private string skillSlug_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SkillSlug {
      get { return skillSlug_; }
      set {
        skillSlug_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "version" field.</summary>
    public const int VersionFieldNumber = 4;
    /// <summary>
    /// Returned by the Version getter while the field is unset.
    /// </summary>
    private static readonly string VersionDefaultValue = "";

    /// <summary>
    /// Null means unset. The setter never stores null, so it is null only in a fresh instance,
    /// after ClearVersion, or when copied from an unset message.
    /// </summary>
    private string version_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Version {
      get { return version_ ?? VersionDefaultValue; }
      set {
        version_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "version" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasVersion {
      get { return version_ != null; }
    }
    /// <summary>Clears the value of the "version" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearVersion() {
      version_ = null;
    }

    /// <summary>Field number for the "install_target" field.</summary>
    public const int InstallTargetFieldNumber = 5;
    private static readonly string InstallTargetDefaultValue = "";

    /// <summary>
    /// Same presence scheme as version_: null is unset and the getter falls back to "".
    /// </summary>
    private string installTarget_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string InstallTarget {
      get { return installTarget_ ?? InstallTargetDefaultValue; }
      set {
        installTarget_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "install_target" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasInstallTarget {
      get { return installTarget_ != null; }
    }
    /// <summary>Clears the value of the "install_target" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearInstallTarget() {
      installTarget_ = null;
    }

    /// <summary>Field number for the "skill_base_id" field.</summary>
    public const int SkillBaseIdFieldNumber = 6;
    private static readonly string SkillBaseIdDefaultValue = "";

    /// <summary>
    /// Same presence scheme as version_: null is unset and the getter falls back to "".
    /// </summary>
    private string skillBaseId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SkillBaseId {
      get { return skillBaseId_ ?? SkillBaseIdDefaultValue; }
      set {
        skillBaseId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "skill_base_id" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSkillBaseId {
      get { return skillBaseId_ != null; }
    }
    /// <summary>Clears the value of the "skill_base_id" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSkillBaseId() {
      skillBaseId_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as-cast yields null for any other type, and the typed overload reports null as
      // unequal.
      return Equals(other as InstallSkillRequestDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(InstallSkillRequestDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared through their getters, so an unset optional field and one set to ""
      // compare equal here.
      if (Id != other.Id) return false;
      if (Source != other.Source) return false;
      if (SkillSlug != other.SkillSlug) return false;
      if (Version != other.Version) return false;
      if (InstallTarget != other.InstallTarget) return false;
      if (SkillBaseId != other.SkillBaseId) return false;
      // object.Equals covers the case where both sets are null; otherwise UnknownFieldSet's own
      // equality decides.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each field that would be serialized, plus the unknown
      // set if there is one, so an all-default message hashes to 1.
      int hash = 1;
      if (Id.Length != 0) hash ^= Id.GetHashCode();
      if (Source.Length != 0) hash ^= Source.GetHashCode();
      if (SkillSlug.Length != 0) hash ^= SkillSlug.GetHashCode();
      if (HasVersion) hash ^= Version.GetHashCode();
      if (HasInstallTarget) hash ^= InstallTarget.GetHashCode();
      if (HasSkillBaseId) hash ^= SkillBaseId.GetHashCode();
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
      // The library wraps the stream in a write context and calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Id.Length != 0) {
        // Each tag byte is (field number << 3) | 2, where 2 is the wire type for length-delimited
        // strings: field 1 gives 10 and field 6 gives 50. All six are below 128, so each fits in
        // one varint byte.
        output.WriteRawTag(10);
        output.WriteString(Id);
      }
      if (Source.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Source);
      }
      if (SkillSlug.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(SkillSlug);
      }
      // An optional field is written whenever it is set, even to "", unlike the three fields
      // above.
      if (HasVersion) {
        output.WriteRawTag(34);
        output.WriteString(Version);
      }
      if (HasInstallTarget) {
        output.WriteRawTag(42);
        output.WriteString(InstallTarget);
      }
      if (HasSkillBaseId) {
        output.WriteRawTag(50);
        output.WriteString(SkillBaseId);
      }
      // Unknown fields are written last, after the known fields in ascending field-number order.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Each present field costs one tag byte plus ComputeStringSize, which counts the length
      // prefix and the UTF-8 bytes. For example, Id "abc" adds 1 + (1 + 3) = 5.
      int size = 0;
      if (Id.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
      }
      if (Source.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Source);
      }
      if (SkillSlug.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SkillSlug);
      }
      if (HasVersion) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Version);
      }
      if (HasInstallTarget) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(InstallTarget);
      }
      if (HasSkillBaseId) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SkillBaseId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(InstallSkillRequestDto other) {
      // A null source leaves this message unchanged.
      if (other == null) {
        return;
      }
      // An empty implicit field in other counts as absent and keeps this message's value, but a
      // set optional field overwrites even when it is empty.
      if (other.Id.Length != 0) {
        Id = other.Id;
      }
      if (other.Source.Length != 0) {
        Source = other.Source;
      }
      if (other.SkillSlug.Length != 0) {
        SkillSlug = other.SkillSlug;
      }
      if (other.HasVersion) {
        Version = other.Version;
      }
      if (other.HasInstallTarget) {
        InstallTarget = other.InstallTarget;
      }
      if (other.HasSkillBaseId) {
        SkillBaseId = other.SkillBaseId;
      }
      // Unknown fields from both messages are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // The library wraps the stream in a parse context and calls InternalMergeFrom. Existing
      // values change only where the input carries the field.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of a tag are its wire type, and wire type 4 marks the end of a group,
      // which ends this message when it is read as a group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          // An unrecognised tag, including a known field number sent with an unexpected wire type,
          // is stored in _unknownFields instead of causing an error.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If the same field appears again, the later value overwrites the earlier one, so the
            // last value wins.
            Id = input.ReadString();
            break;
          }
          case 18: {
            Source = input.ReadString();
            break;
          }
          case 26: {
            SkillSlug = input.ReadString();
            break;
          }
          case 34: {
            Version = input.ReadString();
            break;
          }
          case 42: {
            InstallTarget = input.ReadString();
            break;
          }
          case 50: {
            SkillBaseId = input.ReadString();
            break;
          }
        }
      }
    }
  }
}

#endregion Designer generated code
