/*
 * Holds one protobuf message made of plain strings, a Timestamp, three string-to-string maps, a
 * string list, a list of requirement messages, several nested messages and an optional icon
 * string. Writing runs WriteTo → WriteRawMessage → InternalWriteTo, which emits fields in
 * ascending field-number order; CalculateSize must predict exactly the bytes that method writes.
 * Reading runs through Parser or MergeFrom(CodedInputStream) → ReadRawMessage → InternalMergeFrom,
 * which dispatches on wire tags and keeps unrecognised fields in _unknownFields so they are
 * written back out unchanged. Empty strings and null messages count as unset and are skipped when
 * writing, hashing and merging, while Icon tracks presence on its own so an explicitly set empty
 * icon is still sent.
 */
using pb = global::Google.Protobuf;

namespace CalsaBex.HttpApi.GrpcContracts.Community.V1;

/// <summary>
/// The debugger shows the JSON text from ToString, and "nq" stops it from wrapping that text in
/// quotes.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class CommunityGalleryTaskDetailDto : global::Google.Protobuf.IMessage<CommunityGalleryTaskDetailDto>, pb::IBufferMessage
{
    /// <summary>
    /// The parser's factory makes an empty instance, which the parser then fills through MergeFrom.
    /// </summary>
    private static readonly global::Google.Protobuf.MessageParser<CommunityGalleryTaskDetailDto> _parser = new global::Google.Protobuf.MessageParser<CommunityGalleryTaskDetailDto>(() => new CommunityGalleryTaskDetailDto());
    /// <summary>
    /// Stays null until parsing or merging meets a field this type does not declare;
    /// InternalWriteTo then writes these fields after all known fields.
    /// </summary>
    private global::Google.Protobuf.UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.MessageParser<CommunityGalleryTaskDetailDto> Parser => _parser;

    /// <summary>
    /// Picks this message from the reflection descriptor's message list by position, so the index
    /// depends on the order of messages in the schema.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor => global::CalsaBex.HttpApi.GrpcContracts.Community.V1.HagitaskGalleryReflection.Descriptor.MessageTypes[20];

    /// <summary>
    /// Explicit interface implementation, so code holding only an IMessage gets the same static
    /// descriptor.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor => Descriptor;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CommunityGalleryTaskDetailDto()
    {
    }

    /// <summary>
    /// Deep copy: strings are immutable and shared, and every nested message, map and list is
    /// cloned, so changing the copy never changes the source.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CommunityGalleryTaskDetailDto(CommunityGalleryTaskDetailDto other) : this()
    {
        taskId_ = other.taskId_;
        version_ = other.version_;
        publisher_ = other.publisher_;
        source_ = other.source_;
        // Clones the timestamp only when present, which keeps an absent timestamp absent in the
        // copy.
        publishedAt_ = other.publishedAt_ != null ? other.publishedAt_.Clone() : null;
        // Clone gives the copy its own map, because the readonly map fields have no setter and
        // cannot be swapped later.
        name_ = other.name_.Clone();
        summary_ = other.summary_.Clone();
        description_ = other.description_.Clone();
        category_ = other.category_;
        tags_ = other.tags_.Clone();
        compatibility_ = other.compatibility_ != null ? other.compatibility_.Clone() : null;
        requirements_ = other.requirements_.Clone();
        resources_ = other.resources_ != null ? other.resources_.Clone() : null;
        package_ = other.package_ != null ? other.package_.Clone() : null;
        documentation_ = other.documentation_ != null ? other.documentation_.Clone() : null;
        localization_ = other.localization_ != null ? other.localization_.Clone() : null;
        // Copies the raw field rather than the Icon property, so an unset icon (null) stays unset
        // instead of becoming a set empty string.
        icon_ = other.icon_;
        // Unknown fields are cloned too, so a copy re-serializes to the same bytes as the source.
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CommunityGalleryTaskDetailDto Clone()
    {
        return new CommunityGalleryTaskDetailDto(this);
    }

    /// <summary>Field number for the "task_id" field.</summary>
    public const int TaskIdFieldNumber = 1;
    /// <summary>
    /// Defaults to empty, and the setter rejects null, so this field is never null; an empty value
    /// is treated as unset and is not written.
    /// </summary>
    private string taskId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string TaskId
    {
        get { return taskId_; }
        set {
            // CheckNotNull throws ArgumentNullException for null; to clear the field, assign an
            // empty string.
            taskId_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    /// <summary>Field number for the "version" field.</summary>
    public const int VersionFieldNumber = 2;
    private string version_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Version
    {
        get { return version_; }
        set {
            version_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    /// <summary>Field number for the "publisher" field.</summary>
    public const int PublisherFieldNumber = 3;
    private string publisher_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Publisher
    {
        get { return publisher_; }
        set {
            publisher_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    /// <summary>Field number for the "source" field.</summary>
    public const int SourceFieldNumber = 4;
    private string source_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Source
    {
        get { return source_; }
        set {
            source_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    /// <summary>Field number for the "published_at" field.</summary>
    public const int PublishedAtFieldNumber = 5;
    /// <summary>
    /// Null means absent; the setter accepts null, which clears the field and stops it from being
    /// written.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp publishedAt_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp PublishedAt
    {
        get { return publishedAt_; }
        set {
            publishedAt_ = value;
        }
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 6;
    /// <summary>
    /// Each map entry goes on the wire as its own small message: key with tag 10 = (1&lt;&lt;3)|2,
    /// value with tag 18 = (2&lt;&lt;3)|2, and the entry itself with tag 50 = (6&lt;&lt;3)|2, wire
    /// type 2 meaning length-delimited.
    /// </summary>
    private static readonly global::Google.Protobuf.Collections.MapField<string, string>.Codec _map_name_codec
        = new global::Google.Protobuf.Collections.MapField<string, string>.Codec(global::Google.Protobuf.FieldCodec.ForString(10U, ""), global::Google.Protobuf.FieldCodec.ForString(18U, ""), 50U);
    /// <summary>
    /// Readonly and exposed without a setter: callers add and remove entries on this instance, and
    /// Clone and MergeFrom work on its contents.
    /// </summary>
    private readonly global::Google.Protobuf.Collections.MapField<string, string> name_ = new global::Google.Protobuf.Collections.MapField<string, string>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.Collections.MapField<string, string> Name
    {
        get { return name_; }
    }

    /// <summary>Field number for the "summary" field.</summary>
    public const int SummaryFieldNumber = 7;
    /// <summary>
    /// Same entry layout as the name map, under entry tag 58 = (7&lt;&lt;3)|2.
    /// </summary>
    private static readonly global::Google.Protobuf.Collections.MapField<string, string>.Codec _map_summary_codec
        = new global::Google.Protobuf.Collections.MapField<string, string>.Codec(global::Google.Protobuf.FieldCodec.ForString(10U, ""), global::Google.Protobuf.FieldCodec.ForString(18U, ""), 58U);
    private readonly global::Google.Protobuf.Collections.MapField<string, string> summary_ = new global::Google.Protobuf.Collections.MapField<string, string>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.Collections.MapField<string, string> Summary
    {
        get { return summary_; }
    }

    /// <summary>Field number for the "description" field.</summary>
    public const int DescriptionFieldNumber = 8;
    /// <summary>
    /// Same entry layout as the name map, under entry tag 66 = (8&lt;&lt;3)|2.
    /// </summary>
    private static readonly global::Google.Protobuf.Collections.MapField<string, string>.Codec _map_description_codec
        = new global::Google.Protobuf.Collections.MapField<string, string>.Codec(global::Google.Protobuf.FieldCodec.ForString(10U, ""), global::Google.Protobuf.FieldCodec.ForString(18U, ""), 66U);
    private readonly global::Google.Protobuf.Collections.MapField<string, string> description_ = new global::Google.Protobuf.Collections.MapField<string, string>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.Collections.MapField<string, string> Description
    {
        get { return description_; }
    }

    /// <summary>Field number for the "category" field.</summary>
    public const int CategoryFieldNumber = 9;
    private string category_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Category
    {
        get { return category_; }
        set {
            category_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    /// <summary>Field number for the "tags" field.</summary>
    public const int TagsFieldNumber = 10;
    /// <summary>
    /// Tag 82 = (10&lt;&lt;3)|2; each string goes out as its own tagged record, because strings
    /// cannot be packed.
    /// </summary>
    private static readonly global::Google.Protobuf.FieldCodec<string> _repeated_tags_codec
        = global::Google.Protobuf.FieldCodec.ForString(82U);
    /// <summary>
    /// Readonly list; callers change its contents, and MergeFrom appends to it.
    /// </summary>
    private readonly global::Google.Protobuf.Collections.RepeatedField<string> tags_ = new global::Google.Protobuf.Collections.RepeatedField<string>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.Collections.RepeatedField<string> Tags
    {
        get { return tags_; }
    }

    /// <summary>Field number for the "compatibility" field.</summary>
    public const int CompatibilityFieldNumber = 11;
    private global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryCompatibilityDto compatibility_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryCompatibilityDto Compatibility
    {
        get { return compatibility_; }
        set {
            compatibility_ = value;
        }
    }

    /// <summary>Field number for the "requirements" field.</summary>
    public const int RequirementsFieldNumber = 12;
    /// <summary>
    /// Tag 98 = (12&lt;&lt;3)|2; each requirement is written as a length-delimited message and read
    /// back through that type's Parser.
    /// </summary>
    private static readonly global::Google.Protobuf.FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryRequirementDto> _repeated_requirements_codec
        = global::Google.Protobuf.FieldCodec.ForMessage(98U, global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryRequirementDto.Parser);
    private readonly global::Google.Protobuf.Collections.RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryRequirementDto> requirements_ = new global::Google.Protobuf.Collections.RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryRequirementDto>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.Collections.RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryRequirementDto> Requirements
    {
        get { return requirements_; }
    }

    /// <summary>Field number for the "resources" field.</summary>
    public const int ResourcesFieldNumber = 13;
    private global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryResourcesDto resources_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryResourcesDto Resources
    {
        get { return resources_; }
        set {
            resources_ = value;
        }
    }

    /// <summary>Field number for the "package" field.</summary>
    public const int PackageFieldNumber = 14;
    private global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryPackageDto package_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryPackageDto Package
    {
        get { return package_; }
        set {
            package_ = value;
        }
    }

    /// <summary>Field number for the "documentation" field.</summary>
    public const int DocumentationFieldNumber = 15;
    private global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryDocumentationDto documentation_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryDocumentationDto Documentation
    {
        get { return documentation_; }
        set {
            documentation_ = value;
        }
    }

    /// <summary>Field number for the "localization" field.</summary>
    public const int LocalizationFieldNumber = 16;
    private global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryLocalizationDto localization_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryLocalizationDto Localization
    {
        get { return localization_; }
        set {
            localization_ = value;
        }
    }

    /// <summary>Field number for the "icon" field.</summary>
    public const int IconFieldNumber = 17;
    /// <summary>
    /// Kept nullable so that "never set" (null) can be told apart from "set to empty string"; this
    /// is what HasIcon reports.
    /// </summary>
    private string icon_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Icon
    {
        // Readers never see null: an unset icon reads as the empty default.
        get { return icon_ ?? IconDefaultValue; }
        set {
            icon_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
        }
    }
    private static readonly string IconDefaultValue = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasIcon {
        // True after any assignment, even of an empty string, until ClearIcon is called.
        get { return icon_ != null; }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearIcon() {
        // Returns the field to unset, so it is no longer written or hashed and MergeFrom will not
        // copy it.
        icon_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
        // The as-cast turns any object of another type into null, which the typed overload then
        // rejects.
        return Equals(other as CommunityGalleryTaskDetailDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(CommunityGalleryTaskDetailDto other) {
        // Null is never equal, and the same reference is always equal without comparing fields.
        if (ReferenceEquals(other, null)) {
            return false;
        }
        if (ReferenceEquals(other, this)) {
            return true;
        }
        // String fields compare by value with ordinal equality.
        if (TaskId != other.TaskId) return false;
        if (Version != other.Version) return false;
        if (Publisher != other.Publisher) return false;
        if (Source != other.Source) return false;
        // object.Equals treats two nulls as equal and a null against a non-null as unequal, then
        // defers to the message's own Equals.
        if (!object.Equals(PublishedAt, other.PublishedAt)) return false;
        // Maps compare by their entries, not by reference.
        if (!Name.Equals(other.Name)) return false;
        if (!Summary.Equals(other.Summary)) return false;
        if (!Description.Equals(other.Description)) return false;
        if (Category != other.Category) return false;
        // Lists compare element by element, in order, so the same tags in a different order are
        // unequal.
        if(!tags_.Equals(other.tags_)) return false;
        if (!object.Equals(Compatibility, other.Compatibility)) return false;
        if(!requirements_.Equals(other.requirements_)) return false;
        if (!object.Equals(Resources, other.Resources)) return false;
        if (!object.Equals(Package, other.Package)) return false;
        if (!object.Equals(Documentation, other.Documentation)) return false;
        if (!object.Equals(Localization, other.Localization)) return false;
        // Compared through the getter, so an unset icon and an empty one both read as "".
        if (Icon != other.Icon) return false;
        // Unknown fields take part too, so two messages that differ only in unrecognised data are
        // unequal.
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
        // Starts at 1 and XORs in the hash of each field that is set; fields at their default add
        // nothing, in line with how Equals sees defaults.
        int hash = 1;
        if (TaskId.Length != 0) hash ^= TaskId.GetHashCode();
        if (Version.Length != 0) hash ^= Version.GetHashCode();
        if (Publisher.Length != 0) hash ^= Publisher.GetHashCode();
        if (Source.Length != 0) hash ^= Source.GetHashCode();
        if (publishedAt_ != null) hash ^= PublishedAt.GetHashCode();
        hash ^= Name.GetHashCode();
        hash ^= Summary.GetHashCode();
        hash ^= Description.GetHashCode();
        if (Category.Length != 0) hash ^= Category.GetHashCode();
        hash ^= tags_.GetHashCode();
        if (compatibility_ != null) hash ^= Compatibility.GetHashCode();
        hash ^= requirements_.GetHashCode();
        if (resources_ != null) hash ^= Resources.GetHashCode();
        if (package_ != null) hash ^= Package.GetHashCode();
        if (documentation_ != null) hash ^= Documentation.GetHashCode();
        if (localization_ != null) hash ^= Localization.GetHashCode();
        // The icon is hashed only when HasIcon is true, so an unset icon leaves the hash
        // unchanged.
        if (HasIcon) hash ^= Icon.GetHashCode();
        if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
        // Produces the JSON diagnostic form, which the DebuggerDisplay attribute above also uses.
        return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls back into InternalWriteTo below; the size it writes must agree with
      // CalculateSize.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 10 = (1<<3)|2 sits in front of the length-prefixed UTF-8 string; an empty string is
      // skipped, so readers see the default.
      if (TaskId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(TaskId);
      }
      if (Version.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Version);
      }
      if (Publisher.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Publisher);
      }
      if (Source.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(Source);
      }
      // Tag 42 = (5<<3)|2; the timestamp is written as a nested length-delimited message, only
      // when present.
      if (publishedAt_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(PublishedAt);
      }
      // Writes one tagged entry per key in each map; an empty map writes nothing.
      name_.WriteTo(ref output, _map_name_codec);
      summary_.WriteTo(ref output, _map_summary_codec);
      description_.WriteTo(ref output, _map_description_codec);
      // Tag 74 = (9<<3)|2 for the category string.
      if (Category.Length != 0) {
        output.WriteRawTag(74);
        output.WriteString(Category);
      }
      tags_.WriteTo(ref output, _repeated_tags_codec);
      // Nested messages use tags 90, 106, 114 and 122, each (field<<3)|2 for fields 11, 13, 14 and
      // 15, and are written only when not null.
      if (compatibility_ != null) {
        output.WriteRawTag(90);
        output.WriteMessage(Compatibility);
      }
      requirements_.WriteTo(ref output, _repeated_requirements_codec);
      if (resources_ != null) {
        output.WriteRawTag(106);
        output.WriteMessage(Resources);
      }
      if (package_ != null) {
        output.WriteRawTag(114);
        output.WriteMessage(Package);
      }
      if (documentation_ != null) {
        output.WriteRawTag(122);
        output.WriteMessage(Documentation);
      }
      if (localization_ != null) {
        // Field 16 gives (16<<3)|2 = 130, which is above 127, so its varint takes two bytes:
        // 130&127 | 128 = 130, then 130>>7 = 1.
        output.WriteRawTag(130, 1);
        output.WriteMessage(Localization);
      }
      if (HasIcon) {
        // Field 17 gives (17<<3)|2 = 138, encoded as bytes 138, 1; it is written whenever HasIcon
        // is true, even for an empty string.
        output.WriteRawTag(138, 1);
        output.WriteString(Icon);
      }
      if (_unknownFields != null) {
        // Unrecognised fields kept from parsing go last, after every known field.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
        // Must stay in step with InternalWriteTo: each field adds its tag length plus its payload,
        // under the same conditions that decide whether it is written.
        int size = 0;
        if (TaskId.Length != 0) {
            // One tag byte plus ComputeStringSize, which counts the length prefix and the UTF-8
            // bytes; for "abc" that is 1 + (1 + 3) = 5.
            size += 1 + pb::CodedOutputStream.ComputeStringSize(TaskId);
        }
        if (Version.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Version);
        }
        if (Publisher.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Publisher);
        }
        if (Source.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Source);
        }
        if (publishedAt_ != null) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(PublishedAt);
        }
        // Map and list sizes include one tag per entry or element, taken from their codecs.
        size += name_.CalculateSize(_map_name_codec);
        size += summary_.CalculateSize(_map_summary_codec);
        size += description_.CalculateSize(_map_description_codec);
        if (Category.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Category);
        }
        size += tags_.CalculateSize(_repeated_tags_codec);
        if (compatibility_ != null) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(Compatibility);
        }
        size += requirements_.CalculateSize(_repeated_requirements_codec);
        if (resources_ != null) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(Resources);
        }
        if (package_ != null) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(Package);
        }
        if (documentation_ != null) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(Documentation);
        }
        if (localization_ != null) {
            // Two bytes for the tag here, since fields 16 and 17 need two-byte varint tags (130,1
            // and 138,1).
            size += 2 + pb::CodedOutputStream.ComputeMessageSize(Localization);
        }
        if (HasIcon) {
            size += 2 + pb::CodedOutputStream.ComputeStringSize(Icon);
        }
        if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(CommunityGalleryTaskDetailDto other) {
        // Merging from null leaves this message unchanged.
        if (other == null) {
            return;
        }
        // Plain strings in the source replace ours only when not empty, so an unset source field
        // never wipes a value here.
        if (other.TaskId.Length != 0) {
            TaskId = other.TaskId;
        }
        if (other.Version.Length != 0) {
            Version = other.Version;
        }
        if (other.Publisher.Length != 0) {
            Publisher = other.Publisher;
        }
        if (other.Source.Length != 0) {
            Source = other.Source;
        }
        // Nested messages merge field by field instead of being replaced; an empty target is
        // created first so there is something to merge into.
        if (other.publishedAt_ != null) {
            if (publishedAt_ == null) {
                PublishedAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            PublishedAt.MergeFrom(other.PublishedAt);
        }
        // Entries from the source are added, and for a shared key the source's value replaces
        // ours.
        name_.MergeFrom(other.name_);
        summary_.MergeFrom(other.summary_);
        description_.MergeFrom(other.description_);
        if (other.Category.Length != 0) {
            Category = other.Category;
        }
        // Lists are appended to, not replaced, so duplicates from both sides are kept.
        tags_.Add(other.tags_);
        if (other.compatibility_ != null) {
            if (compatibility_ == null) {
                Compatibility = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryCompatibilityDto();
            }
            Compatibility.MergeFrom(other.Compatibility);
        }
        requirements_.Add(other.requirements_);
        if (other.resources_ != null) {
            if (resources_ == null) {
                Resources = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryResourcesDto();
            }
            Resources.MergeFrom(other.Resources);
        }
        if (other.package_ != null) {
            if (package_ == null) {
                Package = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryPackageDto();
            }
            Package.MergeFrom(other.Package);
        }
        if (other.documentation_ != null) {
            if (documentation_ == null) {
                Documentation = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryDocumentationDto();
            }
            Documentation.MergeFrom(other.Documentation);
        }
        if (other.localization_ != null) {
            if (localization_ == null) {
                Localization = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryLocalizationDto();
            }
            Localization.MergeFrom(other.Localization);
        }
        // Copied whenever the source has the icon set, so an explicitly empty icon overwrites a
        // non-empty one here.
        if (other.HasIcon) {
            Icon = other.Icon;
        }
        // Combines both sets of unknown fields, so neither side's unrecognised data is lost.
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage hands the stream to InternalMergeFrom; the fields read are merged into the
      // current values and do not replace the whole message.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group; returning here lets an enclosing group reader take
        // over.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag not listed below, including a known field number sent with an unexpected
            // wire type, is stored as an unknown field instead of failing.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If a string field appears more than once, the last value read wins.
            TaskId = input.ReadString();
            break;
          }
          case 18: {
            Version = input.ReadString();
            break;
          }
          case 26: {
            Publisher = input.ReadString();
            break;
          }
          case 34: {
            Source = input.ReadString();
            break;
          }
          case 42: {
            // A repeated occurrence of a message field merges into the object already read,
            // matching protobuf merge rules.
            if (publishedAt_ == null) {
              PublishedAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(PublishedAt);
            break;
          }
          case 50: {
            // Each occurrence of the tag carries one map entry; a later entry with the same key
            // replaces the earlier one.
            name_.AddEntriesFrom(ref input, _map_name_codec);
            break;
          }
          case 58: {
            summary_.AddEntriesFrom(ref input, _map_summary_codec);
            break;
          }
          case 66: {
            description_.AddEntriesFrom(ref input, _map_description_codec);
            break;
          }
          case 74: {
            Category = input.ReadString();
            break;
          }
          case 82: {
            // Each occurrence carries one string, appended in wire order.
            tags_.AddEntriesFrom(ref input, _repeated_tags_codec);
            break;
          }
          case 90: {
            if (compatibility_ == null) {
              Compatibility = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryCompatibilityDto();
            }
            input.ReadMessage(Compatibility);
            break;
          }
          case 98: {
            // Each occurrence carries one requirement message, appended in wire order.
            requirements_.AddEntriesFrom(ref input, _repeated_requirements_codec);
            break;
          }
          case 106: {
            if (resources_ == null) {
              Resources = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryResourcesDto();
            }
            input.ReadMessage(Resources);
            break;
          }
          case 114: {
            if (package_ == null) {
              Package = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryPackageDto();
            }
            input.ReadMessage(Package);
            break;
          }
          case 122: {
            if (documentation_ == null) {
              Documentation = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryDocumentationDto();
            }
            input.ReadMessage(Documentation);
            break;
          }
          // ReadTag returns the decoded varint, so the two bytes 130,1 written for field 16 arrive
          // here as 130.
          case 130: {
            if (localization_ == null) {
              Localization = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.CommunityGalleryLocalizationDto();
            }
            input.ReadMessage(Localization);
            break;
          }
          case 138: {
            // Assigning through the setter marks the icon as present, even when the wire value is
            // empty.
            Icon = input.ReadString();
            break;
          }
        }
      }
    }
}
