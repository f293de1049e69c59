/*
 * Defines a protocol buffers message holding five ordered lists of settings entries (agent CLIs,
 * models, model branches, trait presets, soul presets), a string-keyed compatibility matrix of
 * dynamic `Value` entries, and two optional catalog-status sub-messages. Writing runs from
 * `WriteTo` into `InternalWriteTo`, and parsing runs from `Parser` or
 * `MergeFrom(CodedInputStream)` into `InternalMergeFrom`, which dispatches on each wire tag. The
 * static codecs carry the tag of each collection field and are shared by writing, sizing and
 * parsing. So the codec tags, the switch cases and the raw tags written for fields 7 and 8 must
 * agree.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1 {

  /// <summary>
  /// Equality, hashing, cloning, merging and the wire format all cover the same eight fields plus
  /// any kept unknown fields, so a field added to one of these methods has to be added to each of
  /// the others.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class HeroSystemSettingsDto : pb::IMessage<HeroSystemSettingsDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Each parse through this parser starts from a fresh empty instance and fills it through the
    /// merge path, so parsing never touches an existing object.
    /// </summary>
    private static readonly pb::MessageParser<HeroSystemSettingsDto> _parser = new pb::MessageParser<HeroSystemSettingsDto>(() => new HeroSystemSettingsDto());
    /// <summary>
    /// Stays null until parsing meets a tag not listed in the switch or a merge brings unknown
    /// fields in; every use either checks for null or goes through the static `UnknownFieldSet`
    /// helpers, which take null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<HeroSystemSettingsDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The descriptor is looked up by position in the reflection class's list of message types,
      // so the index must keep pointing at this message's entry there.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.SystemReflection.Descriptor.MessageTypes[27]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroSystemSettingsDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroSystemSettingsDto(HeroSystemSettingsDto other) : this() {
      // Every collection and sub-message is cloned rather than shared, so later edits to the copy
      // do not show through in the source message.
      agentClis_ = other.agentClis_.Clone();
      models_ = other.models_.Clone();
      modelBranches_ = other.modelBranches_.Clone();
      compatibilityMatrix_ = other.compatibilityMatrix_.Clone();
      traitPresets_ = other.traitPresets_.Clone();
      soulPresets_ = other.soulPresets_.Clone();
      // A null sub-message stays null in the copy, so an absent field stays absent instead of
      // becoming an empty message.
      modelCatalog_ = other.modelCatalog_ != null ? other.modelCatalog_.Clone() : null;
      openCodeModelCatalog_ = other.openCodeModelCatalog_ != null ? other.openCodeModelCatalog_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HeroSystemSettingsDto Clone() {
      return new HeroSystemSettingsDto(this);
    }

    public const int AgentClisFieldNumber = 1;
    /// <summary>
    /// Tag 10 is field number 1 shifted left by three bits, with wire type 2 (length-delimited) in
    /// the low bits: (1 &lt;&lt; 3) | 2 = 10. The other list codecs follow the same rule, giving
    /// 18, 26, 42 and 50.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroAgentCliSettingDto> _repeated_agentClis_codec
        = pb::FieldCodec.ForMessage(10, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroAgentCliSettingDto.Parser);
    /// <summary>
    /// Read-only with a getter only: callers add or remove entries in place, the list is never
    /// null, and an empty list writes nothing to the wire.
    /// </summary>
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroAgentCliSettingDto> agentClis_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroAgentCliSettingDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroAgentCliSettingDto> AgentClis {
      get { return agentClis_; }
    }

    public const int ModelsFieldNumber = 2;
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelSettingDto> _repeated_models_codec
        = pb::FieldCodec.ForMessage(18, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelSettingDto.Parser);
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelSettingDto> models_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelSettingDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelSettingDto> Models {
      get { return models_; }
    }

    public const int ModelBranchesFieldNumber = 3;
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelBranchDto> _repeated_modelBranches_codec
        = pb::FieldCodec.ForMessage(26, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelBranchDto.Parser);
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelBranchDto> modelBranches_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelBranchDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroModelBranchDto> ModelBranches {
      get { return modelBranches_; }
    }

    public const int CompatibilityMatrixFieldNumber = 4;
    /// <summary>
    /// Each map entry goes on the wire as a nested message under tag 34 ((4 &lt;&lt; 3) | 2).
    /// Inside that message the key is field 1 (tag 10, defaulting to the empty string) and the
    /// value is field 2 (tag 18).
    /// </summary>
    private static readonly pbc::MapField<string, global::Google.Protobuf.WellKnownTypes.Value>.Codec _map_compatibilityMatrix_codec
        = new pbc::MapField<string, global::Google.Protobuf.WellKnownTypes.Value>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForMessage(18, global::Google.Protobuf.WellKnownTypes.Value.Parser), 34);
    private readonly pbc::MapField<string, global::Google.Protobuf.WellKnownTypes.Value> compatibilityMatrix_ = new pbc::MapField<string, global::Google.Protobuf.WellKnownTypes.Value>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::MapField<string, global::Google.Protobuf.WellKnownTypes.Value> CompatibilityMatrix {
      get { return compatibilityMatrix_; }
    }

    public const int TraitPresetsFieldNumber = 5;
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroTraitPresetDto> _repeated_traitPresets_codec
        = pb::FieldCodec.ForMessage(42, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroTraitPresetDto.Parser);
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroTraitPresetDto> traitPresets_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroTraitPresetDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroTraitPresetDto> TraitPresets {
      get { return traitPresets_; }
    }

    public const int SoulPresetsFieldNumber = 6;
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroSoulPresetDto> _repeated_soulPresets_codec
        = pb::FieldCodec.ForMessage(50, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroSoulPresetDto.Parser);
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroSoulPresetDto> soulPresets_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroSoulPresetDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroSoulPresetDto> SoulPresets {
      get { return soulPresets_; }
    }

    public const int ModelCatalogFieldNumber = 7;
    /// <summary>
    /// Null means the field is absent. Only a non-null value is written, counted in the size, or
    /// hashed.
    /// </summary>
    private global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ModelCatalogStatusDto modelCatalog_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ModelCatalogStatusDto ModelCatalog {
      get { return modelCatalog_; }
      // The setter takes null as well, which clears the field so that field 7 is left out on the
      // next write.
      set {
        modelCatalog_ = value;
      }
    }

    public const int OpenCodeModelCatalogFieldNumber = 8;
    private global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.OpenCodeModelCatalogStatusDto openCodeModelCatalog_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.OpenCodeModelCatalogStatusDto OpenCodeModelCatalog {
      get { return openCodeModelCatalog_; }
      set {
        openCodeModelCatalog_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as HeroSystemSettingsDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(HeroSystemSettingsDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // List comparison is element by element and in order, so the same entries in a different
      // order make the messages unequal.
      if(!agentClis_.Equals(other.agentClis_)) return false;
      if(!models_.Equals(other.models_)) return false;
      if(!modelBranches_.Equals(other.modelBranches_)) return false;
      // Map comparison goes by key and value, so the order of entries does not matter here.
      if (!CompatibilityMatrix.Equals(other.CompatibilityMatrix)) return false;
      if(!traitPresets_.Equals(other.traitPresets_)) return false;
      if(!soulPresets_.Equals(other.soulPresets_)) return false;
      // `object.Equals` returns true when both sides are null and false when only one is. An unset
      // catalog and a set but empty one therefore compare unequal.
      if (!object.Equals(ModelCatalog, other.ModelCatalog)) return false;
      if (!object.Equals(OpenCodeModelCatalog, other.OpenCodeModelCatalog)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Fields are combined with XOR starting from 1. Equal messages hash alike because each term
      // comes from a field that `Equals` also compares, and null sub-messages are skipped just as
      // equality treats them.
      int hash = 1;
      hash ^= agentClis_.GetHashCode();
      hash ^= models_.GetHashCode();
      hash ^= modelBranches_.GetHashCode();
      hash ^= CompatibilityMatrix.GetHashCode();
      hash ^= traitPresets_.GetHashCode();
      hash ^= soulPresets_.GetHashCode();
      if (modelCatalog_ != null) hash ^= ModelCatalog.GetHashCode();
      if (openCodeModelCatalog_ != null) hash ^= OpenCodeModelCatalog.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // `WriteRawMessage` calls back into `InternalWriteTo` below, so the actual field encoding
      // lives only there.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field-number order, and each list or map writes one tagged
      // record per element.
      agentClis_.WriteTo(ref output, _repeated_agentClis_codec);
      models_.WriteTo(ref output, _repeated_models_codec);
      modelBranches_.WriteTo(ref output, _repeated_modelBranches_codec);
      compatibilityMatrix_.WriteTo(ref output, _map_compatibilityMatrix_codec);
      traitPresets_.WriteTo(ref output, _repeated_traitPresets_codec);
      soulPresets_.WriteTo(ref output, _repeated_soulPresets_codec);
      if (modelCatalog_ != null) {
        // Raw tag 58 is (7 << 3) | 2. `WriteMessage` then writes the length prefix followed by the
        // sub-message body, which is the layout that `ReadMessage` expects in `InternalMergeFrom`.
        output.WriteRawTag(58);
        output.WriteMessage(ModelCatalog);
      }
      if (openCodeModelCatalog_ != null) {
        output.WriteRawTag(66);
        output.WriteMessage(OpenCodeModelCatalog);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // The total must equal exactly what `InternalWriteTo` produces, because writers size buffers
      // and length prefixes from it.
      int size = 0;
      size += agentClis_.CalculateSize(_repeated_agentClis_codec);
      size += models_.CalculateSize(_repeated_models_codec);
      size += modelBranches_.CalculateSize(_repeated_modelBranches_codec);
      size += compatibilityMatrix_.CalculateSize(_map_compatibilityMatrix_codec);
      size += traitPresets_.CalculateSize(_repeated_traitPresets_codec);
      size += soulPresets_.CalculateSize(_repeated_soulPresets_codec);
      if (modelCatalog_ != null) {
        // Tags 58 and 66 are below 128, so each fits in one varint byte. `ComputeMessageSize` adds
        // the length prefix to the body, so a 5-byte catalog body counts 1 + 1 + 5 = 7.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ModelCatalog);
      }
      if (openCodeModelCatalog_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(OpenCodeModelCatalog);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(HeroSystemSettingsDto other) {
      // A null source is ignored and leaves this message unchanged.
      if (other == null) {
        return;
      }
      // Lists are appended, not replaced: two existing agent CLI entries merged with three from
      // `other` leave five.
      agentClis_.Add(other.agentClis_);
      models_.Add(other.models_);
      modelBranches_.Add(other.modelBranches_);
      // Entries from `other` are added to the map, and for a key present on both sides the entry
      // from `other` wins.
      compatibilityMatrix_.MergeFrom(other.compatibilityMatrix_);
      traitPresets_.Add(other.traitPresets_);
      soulPresets_.Add(other.soulPresets_);
      // A present sub-message is merged field by field into the existing one. An empty instance is
      // created first if this side has none, so unset fields on `other` never wipe values already
      // here.
      if (other.modelCatalog_ != null) {
        if (modelCatalog_ == null) {
          ModelCatalog = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ModelCatalogStatusDto();
        }
        ModelCatalog.MergeFrom(other.ModelCatalog);
      }
      if (other.openCodeModelCatalog_ != null) {
        if (openCodeModelCatalog_ == null) {
          OpenCodeModelCatalog = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.OpenCodeModelCatalogStatusDto();
        }
        OpenCodeModelCatalog.MergeFrom(other.OpenCodeModelCatalog);
      }
      // Unknown fields from both sides are combined, and the result stays null when both are null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // `ReadRawMessage` routes into `InternalMergeFrom`, which adds to the current contents and
      // does not clear them first. Parsing into a used instance therefore accumulates data.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // `ReadTag` returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group. Returning here hands control back to the reader of
        // the enclosing group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Tags this message does not know are kept in `_unknownFields`, so writing the message
            // again passes them through unchanged.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Each occurrence of tag 10 adds one element, so entries spread across the input are
            // gathered in the order they arrive.
            agentClis_.AddEntriesFrom(ref input, _repeated_agentClis_codec);
            break;
          }
          case 18: {
            models_.AddEntriesFrom(ref input, _repeated_models_codec);
            break;
          }
          case 26: {
            modelBranches_.AddEntriesFrom(ref input, _repeated_modelBranches_codec);
            break;
          }
          case 34: {
            // Each occurrence adds one entry. If a key repeats, the later entry replaces the
            // earlier one.
            compatibilityMatrix_.AddEntriesFrom(ref input, _map_compatibilityMatrix_codec);
            break;
          }
          case 42: {
            traitPresets_.AddEntriesFrom(ref input, _repeated_traitPresets_codec);
            break;
          }
          case 50: {
            soulPresets_.AddEntriesFrom(ref input, _repeated_soulPresets_codec);
            break;
          }
          case 58: {
            // If field 7 appears more than once, later occurrences merge into the same instance
            // rather than replacing it, matching what `MergeFrom(HeroSystemSettingsDto)` does for
            // sub-messages.
            if (modelCatalog_ == null) {
              ModelCatalog = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ModelCatalogStatusDto();
            }
            input.ReadMessage(ModelCatalog);
            break;
          }
          case 66: {
            if (openCodeModelCatalog_ == null) {
              OpenCodeModelCatalog = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.OpenCodeModelCatalogStatusDto();
            }
            input.ReadMessage(OpenCodeModelCatalog);
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
