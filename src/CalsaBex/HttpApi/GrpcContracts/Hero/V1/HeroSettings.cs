/*
 * Defines two protobuf message classes for hero settings. HeroModelBranchDto groups two lists of
 * HeroModelSettingDto entries under an agent CLI id, name, family and a model catalog source.
 * HeroSoulPresetDto holds one preset with an id, optional label and summary keys, soul text and a
 * sort order. In each class, writing runs from WriteTo into InternalWriteTo, and CalculateSize
 * applies the same field checks so a length prefix matches the bytes actually written. Parsing
 * runs from MergeFrom(CodedInputStream) into InternalMergeFrom, which dispatches on wire tags and
 * keeps unrecognised fields in _unknownFields so they are written back out.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Hero.V1 {

  #region Messages
  /// <summary>
  /// Model branch DTO
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class HeroModelBranchDto : pb::IMessage<HeroModelBranchDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// A single shared parser whose factory lambda builds a fresh empty instance for every parse,
    /// so parsed messages never share field or list state.
    /// </summary>
    private static readonly pb::MessageParser<HeroModelBranchDto> _parser = new pb::MessageParser<HeroModelBranchDto>(() => new HeroModelBranchDto());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<HeroModelBranchDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Resolves the descriptor as entry 35 of the message list in HeroSettingsReflection's file
      // descriptor; reflection-based tools such as JsonFormatter read field names and numbers from
      // it.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroSettingsReflection.Descriptor.MessageTypes[35]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Holds fields read under tags this class does not handle. It stays null until one arrives,
    /// and the write, size, equality, hash and merge paths all check or carry it so those bytes
    /// survive a round trip.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroModelBranchDto() {
      // Partial hook; with no implementing declaration the call is removed, and construction
      // leaves every field at its initialiser.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroModelBranchDto(HeroModelBranchDto other) : this() {
      // Copy constructor: strings are immutable, so assigning them is enough, while the two lists
      // are cloned so that adding to or clearing the copy's lists does not affect the source.
      agentCliId_ = other.agentCliId_;
      agentCliName_ = other.agentCliName_;
      agentCliFamily_ = other.agentCliFamily_;
      systemDefaultItems_ = other.systemDefaultItems_.Clone();
      customItems_ = other.customItems_.Clone();
      modelCatalogSource_ = other.modelCatalogSource_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroModelBranchDto Clone() {
      return new HeroModelBranchDto(this);
    }

    /// <summary>Field number for the "agent_cli_id" field.</summary>
    public const int AgentCliIdFieldNumber = 1;
    /// <summary>
    /// Proto3 scalar without presence tracking: the empty string is the default, is never written,
    /// and a receiver cannot tell it from an absent field.
    /// </summary>
    private string agentCliId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string AgentCliId {
      get { return agentCliId_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, which keeps the backing field
        // non-null so that the Length checks elsewhere never dereference null.
        agentCliId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "agent_cli_name" field.</summary>
    public const int AgentCliNameFieldNumber = 2;
    private string agentCliName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string AgentCliName {
      get { return agentCliName_; }
      set {
        agentCliName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "agent_cli_family" field.</summary>
    public const int AgentCliFamilyFieldNumber = 3;
    private string agentCliFamily_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string AgentCliFamily {
      get { return agentCliFamily_; }
      set {
        agentCliFamily_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "system_default_items" field.</summary>
    public const int SystemDefaultItemsFieldNumber = 4;
    /// <summary>
    /// Codec for field 4 with wire tag 34, which is (4 &lt;&lt; 3) | 2 for a length-delimited
    /// embedded message; each list element is written as its own tag, length and body.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroModelSettingDto> _repeated_systemDefaultItems_codec
        = pb::FieldCodec.ForMessage(34, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroModelSettingDto.Parser);
    /// <summary>
    /// Read-only field with no setter: callers add or clear entries in place, and both merge paths
    /// append to this same list instead of replacing it.
    /// </summary>
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroModelSettingDto> systemDefaultItems_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroModelSettingDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroModelSettingDto> SystemDefaultItems {
      get { return systemDefaultItems_; }
    }

    /// <summary>Field number for the "custom_items" field.</summary>
    public const int CustomItemsFieldNumber = 5;
    /// <summary>
    /// Same shape as the field 4 codec, but with tag 42, which is (5 &lt;&lt; 3) | 2.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroModelSettingDto> _repeated_customItems_codec
        = pb::FieldCodec.ForMessage(42, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroModelSettingDto.Parser);
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroModelSettingDto> customItems_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroModelSettingDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroModelSettingDto> CustomItems {
      get { return customItems_; }
    }

    /// <summary>Field number for the "model_catalog_source" field.</summary>
    public const int ModelCatalogSourceFieldNumber = 7;
    /// <summary>
    /// Field number 7. No field 6 is declared in this class, so an incoming tag of 50 falls to the
    /// default parse branch and is kept in _unknownFields.
    /// </summary>
    private string modelCatalogSource_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ModelCatalogSource {
      get { return modelCatalogSource_; }
      set {
        modelCatalogSource_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast yields null for any other type, and the typed overload turns that null into
      // false.
      return Equals(other as HeroModelBranchDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(HeroModelBranchDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (AgentCliId != other.AgentCliId) return false;
      if (AgentCliName != other.AgentCliName) return false;
      if (AgentCliFamily != other.AgentCliFamily) return false;
      // RepeatedField equality compares counts and then elements position by position, so the same
      // items in a different order make the two messages unequal.
      if(!systemDefaultItems_.Equals(other.systemDefaultItems_)) return false;
      if(!customItems_.Equals(other.customItems_)) return false;
      if (ModelCatalogSource != other.ModelCatalogSource) return false;
      // Object.Equals treats two null unknown sets as equal, so messages that never received
      // unknown tags still compare equal on this last step.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each non-empty string plus both list hashes; empty
      // strings leave the running value untouched.
      int hash = 1;
      if (AgentCliId.Length != 0) hash ^= AgentCliId.GetHashCode();
      if (AgentCliName.Length != 0) hash ^= AgentCliName.GetHashCode();
      if (AgentCliFamily.Length != 0) hash ^= AgentCliFamily.GetHashCode();
      hash ^= systemDefaultItems_.GetHashCode();
      hash ^= customItems_.GetHashCode();
      if (ModelCatalogSource.Length != 0) hash ^= ModelCatalogSource.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as diagnostic JSON through its descriptor, and the DebuggerDisplay
      // attribute on the class shows this same text.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands the stream to the buffer-based writer, which calls back into InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order and only when non-empty. Tag byte 10 is (1 << 3)
      // | 2, a length-delimited field, and WriteString follows it with the UTF-8 byte length and
      // the bytes.
      if (AgentCliId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(AgentCliId);
      }
      if (AgentCliName.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(AgentCliName);
      }
      if (AgentCliFamily.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(AgentCliFamily);
      }
      // An empty list writes nothing; otherwise the list writes one tagged element per entry, in
      // list order.
      systemDefaultItems_.WriteTo(ref output, _repeated_systemDefaultItems_codec);
      customItems_.WriteTo(ref output, _repeated_customItems_codec);
      if (ModelCatalogSource.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(ModelCatalogSource);
      }
      // Unknown fields are written after every known field, so a parsed and re-written message
      // keeps them, though possibly at a different position than they arrived.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must skip exactly the fields InternalWriteTo skips, since callers use the result as a
      // length prefix. For AgentCliId "abc" the term is 1 tag byte plus ComputeStringSize, which
      // is 1 length byte plus 3 UTF-8 bytes, giving 5.
      int size = 0;
      if (AgentCliId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AgentCliId);
      }
      if (AgentCliName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AgentCliName);
      }
      if (AgentCliFamily.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AgentCliFamily);
      }
      // Each list adds a tag byte, a length prefix and the body size for every element, and adds 0
      // when it is empty.
      size += systemDefaultItems_.CalculateSize(_repeated_systemDefaultItems_codec);
      size += customItems_.CalculateSize(_repeated_customItems_codec);
      if (ModelCatalogSource.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ModelCatalogSource);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(HeroModelBranchDto other) {
      // A null source is ignored rather than throwing.
      if (other == null) {
        return;
      }
      // A string is overwritten only when the source value is non-empty, so a merge can never
      // reset a field here back to empty.
      if (other.AgentCliId.Length != 0) {
        AgentCliId = other.AgentCliId;
      }
      if (other.AgentCliName.Length != 0) {
        AgentCliName = other.AgentCliName;
      }
      if (other.AgentCliFamily.Length != 0) {
        AgentCliFamily = other.AgentCliFamily;
      }
      // Lists are appended to, not replaced: merging a branch with two system items into one that
      // already has two leaves four, duplicates included.
      systemDefaultItems_.Add(other.systemDefaultItems_);
      customItems_.Add(other.customItems_);
      if (other.ModelCatalogSource.Length != 0) {
        ModelCatalogSource = other.ModelCatalogSource;
      }
      // Combines both unknown sets; the result stays null only when both sides were null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads to the end of the input and merges into the current values, so parsing into an
      // already populated instance follows the overwrite and append rules of the tag switch below.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the current message or stream, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 closes a group, so reaching one ends this message's fields; the method returns
      // instead of treating it as a field.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not listed below, including a known field number sent with an unexpected
            // wire type, is stored rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If the same scalar tag appears twice, the later value overwrites the earlier one, so
            // the last occurrence wins.
            AgentCliId = input.ReadString();
            break;
          }
          case 18: {
            AgentCliName = input.ReadString();
            break;
          }
          case 26: {
            AgentCliFamily = input.ReadString();
            break;
          }
          case 34: {
            // Each occurrence of tag 34 adds one parsed element, so entries end up in wire order
            // even when other fields are interleaved between them.
            systemDefaultItems_.AddEntriesFrom(ref input, _repeated_systemDefaultItems_codec);
            break;
          }
          case 42: {
            customItems_.AddEntriesFrom(ref input, _repeated_customItems_codec);
            break;
          }
          case 58: {
            ModelCatalogSource = input.ReadString();
            break;
          }
        }
      }
    }
  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class HeroSoulPresetDto : pb::IMessage<HeroSoulPresetDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Same parser pattern as HeroModelBranchDto, giving a fresh preset per parse.
    /// </summary>
    private static readonly pb::MessageParser<HeroSoulPresetDto> _parser = new pb::MessageParser<HeroSoulPresetDto>(() => new HeroSoulPresetDto());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<HeroSoulPresetDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Entry 36 of the same file descriptor's message list.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroSettingsReflection.Descriptor.MessageTypes[36]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroSoulPresetDto() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroSoulPresetDto(HeroSoulPresetDto other) : this() {
      // Plain assignment copies every field. The label and summary fields copy their null state as
      // well, so the copy keeps whether each field was set.
      id_ = other.id_;
      labelKey_ = other.labelKey_;
      summaryKey_ = other.summaryKey_;
      soul_ = other.soul_;
      sortOrder_ = other.sortOrder_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroSoulPresetDto Clone() {
      return new HeroSoulPresetDto(this);
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 1;
    /// <summary>
    /// Id has no presence tracking: an empty string means unset and is not written.
    /// </summary>
    private string id_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Id {
      get { return id_; }
      set {
        id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "label_key" field.</summary>
    public const int LabelKeyFieldNumber = 2;
    /// <summary>
    /// The value returned while label_key is unset. The backing field itself stays null, so an
    /// unset field can be told apart from an explicitly empty one.
    /// </summary>
    private readonly static string LabelKeyDefaultValue = "";

    /// <summary>
    /// Null means absent. Unlike Id, assigning an empty string marks this field present, and it
    /// will then be written.
    /// </summary>
    private string labelKey_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LabelKey {
      // Falls back to the default, so readers never get null even when the field is unset.
      get { return labelKey_ ?? LabelKeyDefaultValue; }
      set {
        labelKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "label_key" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasLabelKey {
      get { return labelKey_ != null; }
    }
    /// <summary>Clears the value of the "label_key" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearLabelKey() {
      // Clearing stores null rather than an empty string, so HasLabelKey becomes false and the
      // field is skipped on write.
      labelKey_ = null;
    }

    /// <summary>Field number for the "summary_key" field.</summary>
    public const int SummaryKeyFieldNumber = 3;
    private readonly static string SummaryKeyDefaultValue = "";

    /// <summary>
    /// Same presence scheme as labelKey_: null means absent, and any non-null string, including an
    /// empty one, means present.
    /// </summary>
    private string summaryKey_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SummaryKey {
      get { return summaryKey_ ?? SummaryKeyDefaultValue; }
      set {
        summaryKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "summary_key" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSummaryKey {
      get { return summaryKey_ != null; }
    }
    /// <summary>Clears the value of the "summary_key" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSummaryKey() {
      summaryKey_ = null;
    }

    /// <summary>Field number for the "soul" field.</summary>
    public const int SoulFieldNumber = 4;
    private string soul_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Soul {
      get { return soul_; }
      set {
        soul_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "sort_order" field.</summary>
    public const int SortOrderFieldNumber = 5;
    /// <summary>
    /// Zero is the default and is not written. Negative values are accepted and take 10 bytes on
    /// the wire as a sign-extended varint.
    /// </summary>
    private int sortOrder_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int SortOrder {
      get { return sortOrder_; }
      set {
        sortOrder_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as HeroSoulPresetDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(HeroSoulPresetDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Id != other.Id) return false;
      // Compares through the properties, so an unset key on either side is compared as the default
      // value.
      if (LabelKey != other.LabelKey) return false;
      if (SummaryKey != other.SummaryKey) return false;
      if (Soul != other.Soul) return false;
      if (SortOrder != other.SortOrder) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (Id.Length != 0) hash ^= Id.GetHashCode();
      if (HasLabelKey) hash ^= LabelKey.GetHashCode();
      if (HasSummaryKey) hash ^= SummaryKey.GetHashCode();
      if (Soul.Length != 0) hash ^= Soul.GetHashCode();
      if (SortOrder != 0) hash ^= SortOrder.GetHashCode();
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
      if (Id.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Id);
      }
      // Written whenever present, even when empty: a preset with LabelKey set to an empty string
      // sends tag 18 and a zero length, two bytes in all.
      if (HasLabelKey) {
        output.WriteRawTag(18);
        output.WriteString(LabelKey);
      }
      if (HasSummaryKey) {
        output.WriteRawTag(26);
        output.WriteString(SummaryKey);
      }
      if (Soul.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(Soul);
      }
      // Tag 40 is (5 << 3) | 0, a varint field; for SortOrder 3 this writes the two bytes 40 and
      // 3.
      if (SortOrder != 0) {
        output.WriteRawTag(40);
        output.WriteInt32(SortOrder);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Mirrors the checks in InternalWriteTo. A preset with only Id "p1" and SortOrder 3 totals 1
      // + 3 for the id plus 1 + 1 for the order, 6 bytes.
      int size = 0;
      if (Id.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
      }
      if (HasLabelKey) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LabelKey);
      }
      if (HasSummaryKey) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SummaryKey);
      }
      if (Soul.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Soul);
      }
      if (SortOrder != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SortOrder);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(HeroSoulPresetDto other) {
      if (other == null) {
        return;
      }
      if (other.Id.Length != 0) {
        Id = other.Id;
      }
      // Presence, not emptiness, decides here, so an explicitly empty label in the source does
      // overwrite a non-empty label in this instance.
      if (other.HasLabelKey) {
        LabelKey = other.LabelKey;
      }
      if (other.HasSummaryKey) {
        SummaryKey = other.SummaryKey;
      }
      if (other.Soul.Length != 0) {
        Soul = other.Soul;
      }
      // A zero sort order in the source cannot reset this one, because zero counts as unset.
      if (other.SortOrder != 0) {
        SortOrder = other.SortOrder;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            Id = input.ReadString();
            break;
          }
          case 18: {
            // Reading any string, even an empty one, makes labelKey_ non-null, so an empty label
            // received on the wire stays marked as present.
            LabelKey = input.ReadString();
            break;
          }
          case 26: {
            SummaryKey = input.ReadString();
            break;
          }
          case 34: {
            Soul = input.ReadString();
            break;
          }
          case 40: {
            // ReadInt32 decodes the varint and keeps its low 32 bits, so the 10-byte encoding of a
            // negative order gives back the original negative value.
            SortOrder = input.ReadInt32();
            break;
          }
        }
      }
    }

  }
  #endregion

}

#endregion Designer generated code
