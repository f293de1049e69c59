/*
 * Holds one hero model setting as a protobuf message: fourteen scalar fields (ten strings, one
 * int, three bools), a repeated string list, a string-to-string map, a repeated list of
 * HeroModelFieldConstraintDto messages and one optional nested MagpieModelCatalogEntryDto. Values
 * come in through the property setters, through MergeFrom of another instance, or from bytes via
 * Parser, which fills a new instance tag by tag in InternalMergeFrom. Bytes go out through
 * WriteTo, which reaches InternalWriteTo, and CalculateSize gives the exact byte count.
 * InternalWriteTo, CalculateSize, InternalMergeFrom and the static codecs must agree on every
 * field's tag, or written output will not parse back. Default-valued fields are left off the wire,
 * except Summary and Icon, which track presence through null, and unrecognized tags are kept in
 * _unknownFields and written back out.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1 {
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class HeroModelSettingDto : pb::IMessage<HeroModelSettingDto>
      , global::System.IEquatable<HeroModelSettingDto>
      , pb::IDeepCloneable<HeroModelSettingDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// A shared parser with no state of its own; its factory makes a fresh empty instance for each
    /// parse, and InternalMergeFrom then fills it.
    /// </summary>
    private static readonly pb::MessageParser<HeroModelSettingDto> _parser = new pb::MessageParser<HeroModelSettingDto>(() => new HeroModelSettingDto());
    /// <summary>
    /// Holds input fields whose tags match no case in InternalMergeFrom; it stays null until the
    /// first such field arrives. It is copied, compared, hashed, sized and written along with the
    /// known fields.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<HeroModelSettingDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 20 is this message's position in the message list of the SystemReflection file
      // descriptor. It must stay in step with that descriptor, or reflection and JSON formatting
      // will describe a different message type.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.SystemReflection.Descriptor.MessageTypes[20]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroModelSettingDto() {
      // OnConstruction is a partial hook that every constructor runs, the copy constructor
      // included through this(). With no implementing declaration, the call has no effect.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroModelSettingDto(HeroModelSettingDto other) : this() {
      // Strings are immutable, so sharing the references is enough. The collections below are
      // cloned so that changes to the copy's lists or map leave the source untouched.
      id_ = other.id_;
      name_ = other.name_;
      family_ = other.family_;
      agentCliId_ = other.agentCliId_;
      agentCliFamily_ = other.agentCliFamily_;
      summary_ = other.summary_;
      icon_ = other.icon_;
      sourceLabel_ = other.sourceLabel_;
      sortOrder_ = other.sortOrder_;
      supportsImage_ = other.supportsImage_;
      isReadOnly_ = other.isReadOnly_;
      isEditable_ = other.isEditable_;
      source_ = other.source_;
      sourceTemplateId_ = other.sourceTemplateId_;
      compatiblePrimaryFamilies_ = other.compatiblePrimaryFamilies_.Clone();
      defaultParameters_ = other.defaultParameters_.Clone();
      fieldConstraints_ = other.fieldConstraints_.Clone();
      // The nested message is cloned deeply when present, and null stays null, so the copy has the
      // same presence and WriteTo omits the field in the same way.
      magpieCapabilities_ = other.magpieCapabilities_ != null ? other.magpieCapabilities_.Clone() : null;
      // Unknown fields are cloned too, so the copy keeps the unrecognized data the source carried.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroModelSettingDto Clone() {
      // Makes a deep copy through the copy constructor, so changing the result's collections or
      // nested message does not affect this instance.
      return new HeroModelSettingDto(this);
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 1;
    /// <summary>
    /// A plain string field: its default is the empty string, and it is never null because the
    /// setter rejects null. An empty value counts as unset and is not written.
    /// </summary>
    private string id_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Id {
      get { return id_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, so a plain string field is cleared by
        // assigning an empty string.
        id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 2;
    private string name_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Name {
      get { return name_; }
      set {
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "family" field.</summary>
    public const int FamilyFieldNumber = 3;
    private string family_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Family {
      get { return family_; }
      set {
        family_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "agent_cli_id" field.</summary>
    public const int AgentCliIdFieldNumber = 4;
    private string agentCliId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string AgentCliId {
      get { return agentCliId_; }
      set {
        agentCliId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "agent_cli_family" field.</summary>
    public const int AgentCliFamilyFieldNumber = 5;
    private string agentCliFamily_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string AgentCliFamily {
      get { return agentCliFamily_; }
      set {
        agentCliFamily_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "summary" field.</summary>
    public const int SummaryFieldNumber = 6;
    /// <summary>
    /// The getter returns this while summary_ is null, so readers never see null even when the
    /// field was never set.
    /// </summary>
    private static readonly string SummaryDefaultValue = "";

    /// <summary>
    /// Unlike the plain strings above, null here means absent. Assigning an empty string makes
    /// HasSummary true, and WriteTo then emits tag 50 with a zero length, two bytes in all.
    /// </summary>
    private string summary_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Summary {
      get { return summary_ ?? SummaryDefaultValue; }
      set {
        summary_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "summary" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSummary {
      // GetHashCode, InternalWriteTo, CalculateSize and MergeFrom use this presence test in place
      // of a length check.
      get { return summary_ != null; }
    }
    /// <summary>Clears the value of the "summary" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSummary() {
      // Puts the field back to absent: the getter then returns the empty default and the field is
      // left out of the output.
      summary_ = null;
    }

    /// <summary>Field number for the "icon" field.</summary>
    public const int IconFieldNumber = 7;
    private static readonly string IconDefaultValue = "";

    /// <summary>
    /// Uses the same presence scheme as summary_: null is absent, and an assigned empty string
    /// still counts as set and is written under tag 58.
    /// </summary>
    private string icon_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Icon {
      get { return icon_ ?? IconDefaultValue; }
      set {
        icon_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "icon" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasIcon {
      get { return icon_ != null; }
    }
    /// <summary>Clears the value of the "icon" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearIcon() {
      icon_ = null;
    }

    /// <summary>Field number for the "source_label" field.</summary>
    public const int SourceLabelFieldNumber = 8;
    private string sourceLabel_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SourceLabel {
      get { return sourceLabel_; }
      set {
        sourceLabel_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "sort_order" field.</summary>
    public const int SortOrderFieldNumber = 9;
    /// <summary>
    /// Zero is the default and is left out of the output. Negative values are allowed and encode as
    /// ten-byte varints, because int32 is sign-extended on the wire.
    /// </summary>
    private int sortOrder_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int SortOrder {
      get { return sortOrder_; }
      set {
        sortOrder_ = value;
      }
    }

    /// <summary>Field number for the "supports_image" field.</summary>
    public const int SupportsImageFieldNumber = 10;
    /// <summary>
    /// False is the default and is not written, so a receiver cannot tell an explicit false from an
    /// absent field. The same holds for the two bools below.
    /// </summary>
    private bool supportsImage_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool SupportsImage {
      get { return supportsImage_; }
      set {
        supportsImage_ = value;
      }
    }

    /// <summary>Field number for the "is_read_only" field.</summary>
    public const int IsReadOnlyFieldNumber = 11;
    private bool isReadOnly_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsReadOnly {
      get { return isReadOnly_; }
      set {
        isReadOnly_ = value;
      }
    }

    /// <summary>Field number for the "is_editable" field.</summary>
    public const int IsEditableFieldNumber = 12;
    private bool isEditable_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsEditable {
      get { return isEditable_; }
      set {
        isEditable_ = value;
      }
    }

    /// <summary>Field number for the "source" field.</summary>
    public const int SourceFieldNumber = 13;
    private string source_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Source {
      get { return source_; }
      set {
        source_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "source_template_id" field.</summary>
    public const int SourceTemplateIdFieldNumber = 14;
    private string sourceTemplateId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SourceTemplateId {
      get { return sourceTemplateId_; }
      set {
        sourceTemplateId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "compatible_primary_families" field.</summary>
    public const int CompatiblePrimaryFamiliesFieldNumber = 15;
    /// <summary>
    /// The codec for each element of the repeated string field. Tag 122 is field 15 shifted left
    /// three bits plus wire type 2, and it is written once before every element.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_compatiblePrimaryFamilies_codec
        = pb::FieldCodec.ForString(122);
    /// <summary>
    /// The field is readonly and its property has no setter, so callers edit the list in place
    /// instead of assigning a new one.
    /// </summary>
    private readonly pbc::RepeatedField<string> compatiblePrimaryFamilies_ = new pbc::RepeatedField<string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> CompatiblePrimaryFamilies {
      get { return compatiblePrimaryFamilies_; }
    }

    /// <summary>Field number for the "default_parameters" field.</summary>
    public const int DefaultParametersFieldNumber = 16;
    /// <summary>
    /// Each map entry travels as a nested message under tag 130 (field 16, wire type 2), with its
    /// key under tag 10 and its value under tag 18 inside it. A key or value missing from an entry
    /// defaults to empty.
    /// </summary>
    private static readonly pbc::MapField<string, string>.Codec _map_defaultParameters_codec
        = new pbc::MapField<string, string>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForString(18, ""), 130);
    /// <summary>
    /// Parsing or merging an entry whose key already exists replaces that key's value instead of
    /// adding a second entry.
    /// </summary>
    private readonly pbc::MapField<string, string> defaultParameters_ = new pbc::MapField<string, string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::MapField<string, string> DefaultParameters {
      get { return defaultParameters_; }
    }

    /// <summary>Field number for the "field_constraints" field.</summary>
    public const int FieldConstraintsFieldNumber = 17;
    /// <summary>
    /// Elements are length-delimited HeroModelFieldConstraintDto messages under tag 138 (field 17,
    /// wire type 2), and each is parsed with that type's own Parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelFieldConstraintDto> _repeated_fieldConstraints_codec
        = pb::FieldCodec.ForMessage(138, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelFieldConstraintDto.Parser);
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelFieldConstraintDto> fieldConstraints_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelFieldConstraintDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelFieldConstraintDto> FieldConstraints {
      get { return fieldConstraints_; }
    }

    /// <summary>Field number for the "magpie_capabilities" field.</summary>
    public const int MagpieCapabilitiesFieldNumber = 18;
    /// <summary>
    /// A nested message with presence through null: null means absent and nothing is written. The
    /// setter accepts null, which clears the field.
    /// </summary>
    private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieModelCatalogEntryDto magpieCapabilities_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieModelCatalogEntryDto MagpieCapabilities {
      get { return magpieCapabilities_; }
      set {
        magpieCapabilities_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The 'as' cast gives null for null or any other type, and the typed overload turns that
      // into false.
      return Equals(other as HeroModelSettingDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(HeroModelSettingDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares through the getters, so an unset Summary or Icon matches one that was explicitly
      // set to an empty string.
      if (Id != other.Id) return false;
      if (Name != other.Name) return false;
      if (Family != other.Family) return false;
      if (AgentCliId != other.AgentCliId) return false;
      if (AgentCliFamily != other.AgentCliFamily) return false;
      if (Summary != other.Summary) return false;
      if (Icon != other.Icon) return false;
      if (SourceLabel != other.SourceLabel) return false;
      if (SortOrder != other.SortOrder) return false;
      if (SupportsImage != other.SupportsImage) return false;
      if (IsReadOnly != other.IsReadOnly) return false;
      if (IsEditable != other.IsEditable) return false;
      if (Source != other.Source) return false;
      if (SourceTemplateId != other.SourceTemplateId) return false;
      // RepeatedField equality compares elements in order, so the same families in a different
      // order make the messages unequal.
      if(!compatiblePrimaryFamilies_.Equals(other.compatiblePrimaryFamilies_)) return false;
      // MapField equality ignores entry order but needs the same keys with equal values.
      if (!DefaultParameters.Equals(other.DefaultParameters)) return false;
      if(!fieldConstraints_.Equals(other.fieldConstraints_)) return false;
      // object.Equals treats two nulls as equal and otherwise calls the nested message's own
      // Equals.
      if (!object.Equals(MagpieCapabilities, other.MagpieCapabilities)) return false;
      // Unknown fields count toward equality, so two instances with the same known values differ
      // if only one carries unrecognized data.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in each field's hash, skipping default-valued scalars so they add
      // nothing. The collections are always mixed in.
      int hash = 1;
      if (Id.Length != 0) hash ^= Id.GetHashCode();
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (Family.Length != 0) hash ^= Family.GetHashCode();
      if (AgentCliId.Length != 0) hash ^= AgentCliId.GetHashCode();
      if (AgentCliFamily.Length != 0) hash ^= AgentCliFamily.GetHashCode();
      if (HasSummary) hash ^= Summary.GetHashCode();
      if (HasIcon) hash ^= Icon.GetHashCode();
      if (SourceLabel.Length != 0) hash ^= SourceLabel.GetHashCode();
      if (SortOrder != 0) hash ^= SortOrder.GetHashCode();
      if (SupportsImage != false) hash ^= SupportsImage.GetHashCode();
      if (IsReadOnly != false) hash ^= IsReadOnly.GetHashCode();
      if (IsEditable != false) hash ^= IsEditable.GetHashCode();
      if (Source.Length != 0) hash ^= Source.GetHashCode();
      if (SourceTemplateId.Length != 0) hash ^= SourceTemplateId.GetHashCode();
      hash ^= compatiblePrimaryFamilies_.GetHashCode();
      hash ^= DefaultParameters.GetHashCode();
      hash ^= fieldConstraints_.GetHashCode();
      if (magpieCapabilities_ != null) hash ^= MagpieCapabilities.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON for diagnostics; the DebuggerDisplay attribute on the class
      // shows this same string in the debugger.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage passes control to InternalWriteTo below through the buffer-based write
      // path.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field number, each after its one-byte tag (field number
      // shifted left three bits plus wire type). For example, 10 is field 1 with wire type 2 for
      // length-delimited strings, and 72 is field 9 with wire type 0 for varints.
      if (Id.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Id);
      }
      if (Name.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Name);
      }
      if (Family.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Family);
      }
      if (AgentCliId.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(AgentCliId);
      }
      if (AgentCliFamily.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(AgentCliFamily);
      }
      // Summary and Icon are written whenever they are present, even when empty, unlike the
      // strings above, which are skipped when empty.
      if (HasSummary) {
        output.WriteRawTag(50);
        output.WriteString(Summary);
      }
      if (HasIcon) {
        output.WriteRawTag(58);
        output.WriteString(Icon);
      }
      if (SourceLabel.Length != 0) {
        output.WriteRawTag(66);
        output.WriteString(SourceLabel);
      }
      if (SortOrder != 0) {
        output.WriteRawTag(72);
        output.WriteInt32(SortOrder);
      }
      // Each bool is written only when true, as its tag followed by a single byte.
      if (SupportsImage != false) {
        output.WriteRawTag(80);
        output.WriteBool(SupportsImage);
      }
      if (IsReadOnly != false) {
        output.WriteRawTag(88);
        output.WriteBool(IsReadOnly);
      }
      if (IsEditable != false) {
        output.WriteRawTag(96);
        output.WriteBool(IsEditable);
      }
      if (Source.Length != 0) {
        output.WriteRawTag(106);
        output.WriteString(Source);
      }
      if (SourceTemplateId.Length != 0) {
        output.WriteRawTag(114);
        output.WriteString(SourceTemplateId);
      }
      // The collections write themselves: each string element under tag 122, each map entry as a
      // nested message under tag 130 and each constraint under tag 138. An empty collection writes
      // nothing.
      compatiblePrimaryFamilies_.WriteTo(ref output, _repeated_compatiblePrimaryFamilies_codec);
      defaultParameters_.WriteTo(ref output, _map_defaultParameters_codec);
      fieldConstraints_.WriteTo(ref output, _repeated_fieldConstraints_codec);
      if (magpieCapabilities_ != null) {
        // Tag 146 for field 18 does not fit in seven bits, so its varint takes two bytes: 146 (the
        // low seven bits, 18, with the continuation bit set) and then 1.
        output.WriteRawTag(146, 1);
        output.WriteMessage(MagpieCapabilities);
      }
      // Unknown fields are written last, after all the known fields.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // This must mirror InternalWriteTo field for field. When this message is nested, the sum
      // becomes its length prefix, so any mismatch corrupts the enclosing output.
      int size = 0;
      if (Id.Length != 0) {
        // Counts one tag byte plus the length-prefixed UTF-8 body; for an Id of "abc" this is 1 +
        // (1 length byte + 3) = 5 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
      }
      if (Name.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (Family.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Family);
      }
      if (AgentCliId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AgentCliId);
      }
      if (AgentCliFamily.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AgentCliFamily);
      }
      if (HasSummary) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Summary);
      }
      if (HasIcon) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Icon);
      }
      if (SourceLabel.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SourceLabel);
      }
      if (SortOrder != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SortOrder);
      }
      if (SupportsImage != false) {
        // Counts one tag byte plus one byte for the bool value.
        size += 1 + 1;
      }
      if (IsReadOnly != false) {
        size += 1 + 1;
      }
      if (IsEditable != false) {
        size += 1 + 1;
      }
      if (Source.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Source);
      }
      if (SourceTemplateId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SourceTemplateId);
      }
      size += compatiblePrimaryFamilies_.CalculateSize(_repeated_compatiblePrimaryFamilies_codec);
      size += defaultParameters_.CalculateSize(_map_defaultParameters_codec);
      size += fieldConstraints_.CalculateSize(_repeated_fieldConstraints_codec);
      if (magpieCapabilities_ != null) {
        // Counts two bytes for the varint tag (146, 1), plus the nested message's length prefix
        // and body.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(MagpieCapabilities);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(HeroModelSettingDto other) {
      // A null source does nothing instead of raising an error.
      if (other == null) {
        return;
      }
      // Scalars are copied only when they are non-default in other, so a merge cannot reset a
      // field. With this.SortOrder at 5 and other.SortOrder at 0, SortOrder stays 5.
      if (other.Id.Length != 0) {
        Id = other.Id;
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.Family.Length != 0) {
        Family = other.Family;
      }
      if (other.AgentCliId.Length != 0) {
        AgentCliId = other.AgentCliId;
      }
      if (other.AgentCliFamily.Length != 0) {
        AgentCliFamily = other.AgentCliFamily;
      }
      // Presence-tracked fields are copied whenever other has them set, so an explicit empty
      // Summary in other does overwrite a non-empty one here.
      if (other.HasSummary) {
        Summary = other.Summary;
      }
      if (other.HasIcon) {
        Icon = other.Icon;
      }
      if (other.SourceLabel.Length != 0) {
        SourceLabel = other.SourceLabel;
      }
      if (other.SortOrder != 0) {
        SortOrder = other.SortOrder;
      }
      if (other.SupportsImage != false) {
        SupportsImage = other.SupportsImage;
      }
      if (other.IsReadOnly != false) {
        IsReadOnly = other.IsReadOnly;
      }
      if (other.IsEditable != false) {
        IsEditable = other.IsEditable;
      }
      if (other.Source.Length != 0) {
        Source = other.Source;
      }
      if (other.SourceTemplateId.Length != 0) {
        SourceTemplateId = other.SourceTemplateId;
      }
      // The repeated fields append other's items after the existing ones and keep duplicates. The
      // map overwrites the values of matching keys and adds the other entries.
      compatiblePrimaryFamilies_.Add(other.compatiblePrimaryFamilies_);
      defaultParameters_.MergeFrom(other.defaultParameters_);
      fieldConstraints_.Add(other.fieldConstraints_);
      if (other.magpieCapabilities_ != null) {
        // An absent nested message is first created empty and then merged field by field, so
        // values already in it stay unless other overrides them.
        if (magpieCapabilities_ == null) {
          MagpieCapabilities = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieModelCatalogEntryDto();
        }
        MagpieCapabilities.MergeFrom(other.MagpieCapabilities);
      }
      // Unknown fields from both instances are combined.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom. Reading into an instance that already has data
      // merges into it instead of replacing it, by the same rules as meeting the same fields twice
      // in one input.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length-limited nested message,
      // which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 marks the end of a group; returning here lets an enclosing group parse
      // continue after it.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not matched below, including a known field number sent with an unexpected
            // wire type, is stored instead of dropped, so serializing again keeps it.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // A later occurrence of a scalar tag overwrites an earlier one, so the last value in the
          // input wins.
          case 10: {
            Id = input.ReadString();
            break;
          }
          case 18: {
            Name = input.ReadString();
            break;
          }
          case 26: {
            Family = input.ReadString();
            break;
          }
          case 34: {
            AgentCliId = input.ReadString();
            break;
          }
          case 42: {
            AgentCliFamily = input.ReadString();
            break;
          }
          // Reading Summary through its setter marks it present even when the value on the wire is
          // empty.
          case 50: {
            Summary = input.ReadString();
            break;
          }
          case 58: {
            Icon = input.ReadString();
            break;
          }
          case 66: {
            SourceLabel = input.ReadString();
            break;
          }
          case 72: {
            // ReadInt32 accepts the ten-byte sign-extended form, so negative SortOrder values come
            // back unchanged.
            SortOrder = input.ReadInt32();
            break;
          }
          case 80: {
            SupportsImage = input.ReadBool();
            break;
          }
          case 88: {
            IsReadOnly = input.ReadBool();
            break;
          }
          case 96: {
            IsEditable = input.ReadBool();
            break;
          }
          case 106: {
            Source = input.ReadString();
            break;
          }
          case 114: {
            SourceTemplateId = input.ReadString();
            break;
          }
          // Each occurrence adds one string, so repeated tags build up the list in input order.
          case 122: {
            compatiblePrimaryFamilies_.AddEntriesFrom(ref input, _repeated_compatiblePrimaryFamilies_codec);
            break;
          }
          // ReadTag gives the decoded tag 130 even though it takes two bytes on the wire. Each
          // occurrence adds or replaces one map entry.
          case 130: {
            defaultParameters_.AddEntriesFrom(ref input, _map_defaultParameters_codec);
            break;
          }
          case 138: {
            fieldConstraints_.AddEntriesFrom(ref input, _repeated_fieldConstraints_codec);
            break;
          }
          case 146: {
            // If the nested message appeared earlier in the input, a later occurrence is merged
            // into the existing instance instead of replacing it.
            if (magpieCapabilities_ == null) {
              MagpieCapabilities = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.MagpieModelCatalogEntryDto();
            }
            input.ReadMessage(MagpieCapabilities);
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
