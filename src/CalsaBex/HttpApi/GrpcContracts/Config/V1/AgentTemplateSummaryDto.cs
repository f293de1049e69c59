/*
 * Holds the summary of one agent template as a protocol buffers message with ten fields: seven
 * single strings, two repeated string lists and a nested tag-groups message. Each single string
 * tracks presence through a nullable backing field. Values come in through the property setters,
 * through MergeFrom with another instance, or through InternalMergeFrom while parsing wire data,
 * and they go out through InternalWriteTo. CalculateSize must agree byte for byte with what
 * InternalWriteTo emits, because an enclosing message writes that size as this message's length
 * prefix. The copy constructor, Equals, GetHashCode, both merge paths and both write paths each
 * walk the same fields, so a new field has to be added to every one of them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Config.V1 {

  #region Messages
  /// <summary>
  /// 模板摘要
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class AgentTemplateSummaryDto : pb::IMessage<AgentTemplateSummaryDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory produces an empty instance; Parser.ParseFrom then fills that
    /// instance through MergeFrom(CodedInputStream).
    /// </summary>
    private static readonly pb::MessageParser<AgentTemplateSummaryDto> _parser = new pb::MessageParser<AgentTemplateSummaryDto>(() => new AgentTemplateSummaryDto());
    /// <summary>
    /// Stays null until parsing meets a tag this class does not handle; those bytes are kept so
    /// that writing, equality and copying carry them along.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Returned by Id while id_ is null, so callers never receive a null string even when the field
    /// is absent.
    /// </summary>
    private static readonly string IdDefaultValue = "";

    /// <summary>
    /// Null means the field is absent on the wire, which is a different state from being set to the
    /// empty string.
    /// </summary>
    private string id_;

    private static readonly string TemplateTypeDefaultValue = "";

    private string templateType_;

    private static readonly string NameDefaultValue = "";

    private string name_;

    private static readonly string SummaryDefaultValue = "";

    private string summary_;

    private static readonly string PathDefaultValue = "";

    private string path_;

    /// <summary>
    /// Tag 50 is field 6 with wire type 2 (6 &lt;&lt; 3 | 2); the codec writes each list element
    /// under its own tag rather than as one packed block.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_tags_codec
        = pb::FieldCodec.ForString(50);
    /// <summary>
    /// Readonly and exposed directly by Tags, so callers change the list in place and never swap
    /// the instance.
    /// </summary>
    private readonly pbc::RepeatedField<string> tags_ = new pbc::RepeatedField<string>();

    /// <summary>
    /// Has no Has property; null itself marks the nested message as absent, and every path tests it
    /// for null.
    /// </summary>
    private CalsaBex.HttpApi.GrpcContracts.Config.V1.AgentTemplateTagGroupsDto tagGroups_;

    private static readonly string PreviewTextDefaultValue = "";

    private string previewText_;

    private static readonly string LanguageDefaultValue = "";

    private string language_;

    /// <summary>
    /// Tag 82 is field 10 with wire type 2 (10 &lt;&lt; 3 | 2), again with one tag written per
    /// element.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_availableLanguages_codec
        = pb::FieldCodec.ForString(82);
    private readonly pbc::RepeatedField<string> availableLanguages_ = new pbc::RepeatedField<string>();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<AgentTemplateSummaryDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the message up by its position in the reflection descriptor's message list, so that
      // index has to match where this message sits in that list.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Config.V1.TemplatesReflection.Descriptor.MessageTypes[14]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AgentTemplateSummaryDto() {
    }

    /// <summary>
    /// Strings are immutable, so sharing their references is enough, while the lists, the nested
    /// message and the unknown fields are cloned so that later edits to either copy stay separate.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AgentTemplateSummaryDto(AgentTemplateSummaryDto other) : this() {
      id_ = other.id_;
      templateType_ = other.templateType_;
      name_ = other.name_;
      summary_ = other.summary_;
      path_ = other.path_;
      tags_ = other.tags_.Clone();
      // Keeps an absent TagGroups absent in the copy instead of turning it into an empty message.
      tagGroups_ = other.tagGroups_ != null ? other.tagGroups_.Clone() : null;
      previewText_ = other.previewText_;
      language_ = other.language_;
      availableLanguages_ = other.availableLanguages_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AgentTemplateSummaryDto Clone() {
      return new AgentTemplateSummaryDto(this);
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 1;
    /// <summary>
    /// 模板 URI
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Id {
      // When unset, the getter falls back to the default, so Id reads the same whether the field
      // is absent or set to an empty value; use HasId to tell the two apart.
      get { return id_ ?? IdDefaultValue; }
      set {
        // Assigning null throws ArgumentNullException; ClearId is the way to make the field
        // absent.
        id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "id" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasId {
      // True even when Id was set to an empty string, and in that case InternalWriteTo still emits
      // the field.
      get { return id_ != null; }
    }
    /// <summary>Clears the value of the "id" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearId() {
      // After clearing, Id returns the default, HasId is false, and the field is no longer written
      // or counted in CalculateSize.
      id_ = null;
    }

    /// <summary>Field number for the "template_type" field.</summary>
    public const int TemplateTypeFieldNumber = 2;
    /// <summary>
    /// 模板类型：team/workflow
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string TemplateType {
      get { return templateType_ ?? TemplateTypeDefaultValue; }
      set {
        templateType_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "template_type" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTemplateType {
      get { return templateType_ != null; }
    }
    /// <summary>Clears the value of the "template_type" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTemplateType() {
      templateType_ = null;
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 3;
    /// <summary>
    /// 显示名称
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Name {
      get { return name_ ?? NameDefaultValue; }
      set {
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "name" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasName {
      get { return name_ != null; }
    }
    /// <summary>Clears the value of the "name" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearName() {
      name_ = null;
    }

    /// <summary>Field number for the "summary" field.</summary>
    public const int SummaryFieldNumber = 4;
    /// <summary>
    /// 一句话描述
    /// </summary>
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
      get { return summary_ != null; }
    }
    /// <summary>Clears the value of the "summary" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSummary() {
      summary_ = null;
    }

    /// <summary>Field number for the "path" field.</summary>
    public const int PathFieldNumber = 5;
    /// <summary>
    /// 模板文件路径
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Path {
      get { return path_ ?? PathDefaultValue; }
      set {
        path_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "path" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPath {
      get { return path_ != null; }
    }
    /// <summary>Clears the value of the "path" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPath() {
      path_ = null;
    }

    /// <summary>Field number for the "tags" field.</summary>
    public const int TagsFieldNumber = 6;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> Tags {
      // Read-only property: replace the contents with Clear and Add on the returned list.
      get { return tags_; }
    }

    /// <summary>Field number for the "tag_groups" field.</summary>
    public const int TagGroupsFieldNumber = 7;
    /// <summary>
    /// 分组后的标签
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CalsaBex.HttpApi.GrpcContracts.Config.V1.AgentTemplateTagGroupsDto TagGroups {
      get { return tagGroups_; }
      set {
        // Unlike the string setters, this one accepts null, and assigning null makes the nested
        // message absent.
        tagGroups_ = value;
      }
    }

    /// <summary>Field number for the "preview_text" field.</summary>
    public const int PreviewTextFieldNumber = 8;
    /// <summary>
    /// 列表展示摘要
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string PreviewText {
      get { return previewText_ ?? PreviewTextDefaultValue; }
      set {
        previewText_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "preview_text" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPreviewText {
      get { return previewText_ != null; }
    }
    /// <summary>Clears the value of the "preview_text" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPreviewText() {
      previewText_ = null;
    }

    /// <summary>Field number for the "language" field.</summary>
    public const int LanguageFieldNumber = 9;
    /// <summary>
    /// 模板语言
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Language {
      get { return language_ ?? LanguageDefaultValue; }
      set {
        language_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "language" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasLanguage {
      get { return language_ != null; }
    }
    /// <summary>Clears the value of the "language" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearLanguage() {
      language_ = null;
    }

    /// <summary>Field number for the "available_languages" field.</summary>
    public const int AvailableLanguagesFieldNumber = 10;
    /// <summary>
    /// 可用语言列表
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> AvailableLanguages {
      get { return availableLanguages_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as AgentTemplateSummaryDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AgentTemplateSummaryDto other) {
      // A null argument is never equal, and the reference check skips the field comparison when an
      // instance is compared with itself.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares through the getters, so an absent field and a field set to the default compare as
      // equal here.
      if (Id != other.Id) return false;
      if (TemplateType != other.TemplateType) return false;
      if (Name != other.Name) return false;
      if (Summary != other.Summary) return false;
      if (Path != other.Path) return false;
      // RepeatedField equality checks the lists element by element and in order, so ["a","b"] and
      // ["b","a"] differ.
      if(!tags_.Equals(other.tags_)) return false;
      // object.Equals handles null on either side, so two absent TagGroups are equal, and one
      // present with one absent are not.
      if (!object.Equals(TagGroups, other.TagGroups)) return false;
      if (PreviewText != other.PreviewText) return false;
      if (Language != other.Language) return false;
      if(!availableLanguages_.Equals(other.availableLanguages_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Combines the field hashes with XOR, starting from 1, and includes a string only when its
      // Has property is true.
      int hash = 1;
      if (HasId) hash ^= Id.GetHashCode();
      if (HasTemplateType) hash ^= TemplateType.GetHashCode();
      if (HasName) hash ^= Name.GetHashCode();
      if (HasSummary) hash ^= Summary.GetHashCode();
      if (HasPath) hash ^= Path.GetHashCode();
      hash ^= tags_.GetHashCode();
      if (tagGroups_ != null) hash ^= TagGroups.GetHashCode();
      if (HasPreviewText) hash ^= PreviewText.GetHashCode();
      if (HasLanguage) hash ^= Language.GetHashCode();
      hash ^= availableLanguages_.GetHashCode();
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
      // Writes fields in field-number order and skips absent ones; tag 10 is field 1 with wire
      // type 2 (1 << 3 | 2), followed by the length-prefixed UTF-8 string.
      if (HasId) {
        output.WriteRawTag(10);
        output.WriteString(Id);
      }
      if (HasTemplateType) {
        output.WriteRawTag(18);
        output.WriteString(TemplateType);
      }
      if (HasName) {
        output.WriteRawTag(26);
        output.WriteString(Name);
      }
      if (HasSummary) {
        output.WriteRawTag(34);
        output.WriteString(Summary);
      }
      if (HasPath) {
        output.WriteRawTag(42);
        output.WriteString(Path);
      }
      // An empty list writes nothing, and otherwise the tag 50 and the string are written once per
      // element.
      tags_.WriteTo(ref output, _repeated_tags_codec);
      if (tagGroups_ != null) {
        // Tag 58 is field 7 with wire type 2; WriteMessage writes the nested message's size and
        // then its bytes.
        output.WriteRawTag(58);
        output.WriteMessage(TagGroups);
      }
      if (HasPreviewText) {
        output.WriteRawTag(66);
        output.WriteString(PreviewText);
      }
      if (HasLanguage) {
        output.WriteRawTag(74);
        output.WriteString(Language);
      }
      availableLanguages_.WriteTo(ref output, _repeated_availableLanguages_codec);
      // Unknown fields kept from parsing are written last, so data this class does not understand
      // survives being read and written again.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (HasId) {
        // Each tag costs 1 byte because every tag here is below 128 and so fits in one varint
        // byte; ComputeStringSize adds the length prefix and the UTF-8 bytes, so Id "abc" counts 1
        // + 1 + 3 = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
      }
      if (HasTemplateType) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(TemplateType);
      }
      if (HasName) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (HasSummary) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Summary);
      }
      if (HasPath) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Path);
      }
      // Counts the tag and length-prefixed string for every element, so two tags "x" and "yz" add
      // (1+1+1) + (1+1+2) = 7.
      size += tags_.CalculateSize(_repeated_tags_codec);
      if (tagGroups_ != null) {
        // ComputeMessageSize includes the nested message's own length prefix, so it must match the
        // WriteMessage call in InternalWriteTo.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(TagGroups);
      }
      if (HasPreviewText) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PreviewText);
      }
      if (HasLanguage) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Language);
      }
      size += availableLanguages_.CalculateSize(_repeated_availableLanguages_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AgentTemplateSummaryDto other) {
      // Merging null changes nothing.
      if (other == null) {
        return;
      }
      // Only fields present in other overwrite this instance, so a field absent in other never
      // clears a value held here.
      if (other.HasId) {
        Id = other.Id;
      }
      if (other.HasTemplateType) {
        TemplateType = other.TemplateType;
      }
      if (other.HasName) {
        Name = other.Name;
      }
      if (other.HasSummary) {
        Summary = other.Summary;
      }
      if (other.HasPath) {
        Path = other.Path;
      }
      // Appends rather than replaces, so merging the same source twice duplicates its tags.
      tags_.Add(other.tags_);
      if (other.tagGroups_ != null) {
        // Creates an empty nested message when none exists and then merges into it, so nested
        // fields are combined field by field rather than replaced as a whole.
        if (tagGroups_ == null) {
          TagGroups = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.AgentTemplateTagGroupsDto();
        }
        TagGroups.MergeFrom(other.TagGroups);
      }
      if (other.HasPreviewText) {
        PreviewText = other.PreviewText;
      }
      if (other.HasLanguage) {
        Language = other.Language;
      }
      availableLanguages_.Add(other.availableLanguages_);
      // Combines both unknown-field sets, which keeps unrecognized data from both sides.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage hands control to InternalMergeFrom below, which reads into this instance
      // rather than into a new one.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // The cases match whole tags, so a known field number arriving with a different wire type,
      // such as field 1 as tag 8, falls to default.
      switch(tag) {
          default:
            // Stores the unrecognized field, including its bytes, instead of failing, so
            // InternalWriteTo can emit it again.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If the same field appears more than once in the input, each later value overwrites
            // the earlier one.
            Id = input.ReadString();
            break;
          }
          case 18: {
            TemplateType = input.ReadString();
            break;
          }
          case 26: {
            Name = input.ReadString();
            break;
          }
          case 34: {
            Summary = input.ReadString();
            break;
          }
          case 42: {
            Path = input.ReadString();
            break;
          }
          case 50: {
            // Appends each occurrence to whatever the list already holds, so parsing into a filled
            // instance extends the list.
            tags_.AddEntriesFrom(ref input, _repeated_tags_codec);
            break;
          }
          case 58: {
            // A second occurrence of field 7 is merged into the same nested instance instead of
            // replacing it.
            if (tagGroups_ == null) {
              TagGroups = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.AgentTemplateTagGroupsDto();
            }
            input.ReadMessage(TagGroups);
            break;
          }
          case 66: {
            PreviewText = input.ReadString();
            break;
          }
          case 74: {
            Language = input.ReadString();
            break;
          }
          case 82: {
            // Like tags, each occurrence of tag 82 is appended to the existing available-languages
            // list.
            availableLanguages_.AddEntriesFrom(ref input, _repeated_availableLanguages_codec);
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
