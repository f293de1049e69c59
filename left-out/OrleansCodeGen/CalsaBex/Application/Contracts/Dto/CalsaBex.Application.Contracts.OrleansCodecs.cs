#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 649
#pragma warning disable 169
#pragma warning disable 1591
#pragma warning disable 8669

namespace OrleansCodeGen.CalsaBex.Application.Contracts.Dto
{
    using global::Orleans.Serialization.Cloning;
    using global::Orleans.Serialization.Serializers;
    using global::System;

    /// <summary>
    /// Clones the request DTO. Its only member is a string, and .NET strings are immutable, so
    /// assigning the reference already gives an independent copy.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]

    public sealed class Copier_DeleteTrustedSkillProviderRequestDto : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto>
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto DeepCopy(global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // If this original was already copied in the same context, the earlier copy is
            // returned, so an object reached twice in one graph maps to one clone.
            if (context.TryGetCopy<global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto>(original, out var result)) return result;
            result = new global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto();
            // The new object is registered before its members are filled, so any later lookup of
            // the same original in this context finds this result rather than starting a second
            // copy.
            context.RecordCopy(original, result);
            result.ProviderId = original.ProviderId;
            return result;
        }
    }

    /// <summary>
    /// Supplies a blank request through the parameterless constructor, for callers that need an
    /// instance before any members are set.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_DeleteTrustedSkillProviderRequestDto : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto>
    {
        public global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto Create() => new global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto();
    }

    /// <summary>
    /// Encodes the request as an object field whose body is one string field with id 0, and decodes
    /// that shape back into a new instance.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Codec_DeleteTrustedSkillProviderRequestDto : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto>
    {
        /// <summary>
        /// Passed to WriteStartObject as the value's actual type, next to the expected type the
        /// caller supplies.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto);
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // The 0 is a delta from the previous field id; as the first field in the body, its
            // absolute id is 0, which is what the fieldId == 0 branch in Deserialize expects.
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 0, instance.ProviderId);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto instance)
        {
            // Holds the running field id: it starts at 0, and each header's FieldIdDelta moves it
            // to the absolute id of the field that header introduces.
            uint fieldId = 0;
            var header = new global::Orleans.Serialization.WireProtocol.Field();
            // If the first header is already an end marker, the body was empty and ProviderId
            // keeps its constructor default.
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            if (header.IsEndBaseOrEndObject == false)
            {
                fieldId += header.FieldIdDelta;
                if (fieldId == 0)
                {
                    // The header just read tells StringCodec how the value is encoded, so it must
                    // be passed in unchanged.
                    instance.ProviderId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                    // The next header is read so that the one handed on below is whatever follows
                    // ProviderId, normally the end-object marker.
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                }

                // The helper is given the pending header and reads on to the object's end marker.
                // This also covers a body whose first field id was not 0, in which case ProviderId
                // stays unset.
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A null value, or one already written in this session, is written as a null or
            // back-reference field, and the body below is skipped.
            if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            // The start header records the field delta and the expected and actual types. The end
            // marker written after Serialize is what Deserialize stops at.
            writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference field points at an object decoded earlier in this session, so that
            // existing instance is returned and no new object is built.
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto, TReaderInput>(ref reader, field);
            }

            // Only a tag-delimited field can carry an object body with nested fields; any other
            // wire type is rejected before an instance is created.
            field.EnsureWireTypeTagDelimited();
            var result = new global::CalsaBex.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto();
            // The instance is recorded before its fields are read, so a back-reference to it later
            // in the same stream resolves to this object.
            global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
            this.Deserialize(ref reader, result);
            return result;
        }
    }
}

namespace OrleansCodeGen.CalsaBex.Application.Contracts.Dto
{
    using global::Orleans;
    using global::Orleans.Serialization.Cloning;
    using global::Orleans.Serialization.Serializers;
    using global::System;

    /// <summary>
    /// Clones a snapshot. Members declared on the base type are filled by the health-status copier
    /// into the same result. Runtime and ModelCatalog are cloned by their own copiers, so the clone
    /// does not share those nested objects with the original.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]

    public sealed class Copier_OmniRouteHealthSnapshotDto : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto>
    {
        /// <summary>
        /// Fills inherited members into an existing instance; it is not used to create an object of
        /// its own.
        /// </summary>
        private readonly Copier_HealthStatusDto _baseTypeCopier;
        private readonly Copier_OmniRouteRuntimeStatusDto _copier_OmniRouteRuntimeStatusDto_6ABB425BB8850724;
        private readonly Copier_OmniRouteModelCatalogStatusDto _copier_OmniRouteModelCatalogStatusDto_EDF87C2A711A90BE;
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto DeepCopy(global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            if (context.TryGetCopy<global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto>(original, out var result)) return result;
            result = new global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto();
            // The result is registered before the nested copies, so a cycle from Runtime or
            // ModelCatalog back to this snapshot resolves to the new result instead of recursing.
            context.RecordCopy(original, result);
            // Base-type members are filled first, into the same result object that the derived
            // members go into next.
            _baseTypeCopier.DeepCopy(original, result, context);
            // The nested copy uses the same context, so if this Runtime object was already copied
            // elsewhere in the graph, that copy is reused.
            result.Runtime = this._copier_OmniRouteRuntimeStatusDto_6ABB425BB8850724.DeepCopy(original.Runtime, context);
            result.ModelCatalog = this._copier_OmniRouteModelCatalogStatusDto_EDF87C2A711A90BE.DeepCopy(original.ModelCatalog, context);
            return result;
        }
        /// <summary>
        /// Resolves all three helper copiers once at construction, so DeepCopy only reads these
        /// fields.
        /// </summary>
        public Copier_OmniRouteHealthSnapshotDto(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _baseTypeCopier = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<Copier_HealthStatusDto>(this, codecProvider);
            _copier_OmniRouteRuntimeStatusDto_6ABB425BB8850724 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<Copier_OmniRouteRuntimeStatusDto>(this, codecProvider);
            _copier_OmniRouteModelCatalogStatusDto_EDF87C2A711A90BE = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<Copier_OmniRouteModelCatalogStatusDto>(this, codecProvider);
        }
    }

    /// <summary>
    /// Supplies a blank snapshot through its parameterless constructor.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_OmniRouteHealthSnapshotDto : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto>
    {
        public global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto Create() => new global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto();
    }

    /// <summary>
    /// Encodes a snapshot in two parts. First come the base type's members, closed by an end-base
    /// marker. Then come Runtime as field 0 and ModelCatalog as field 1, each as a nested object
    /// field written by its own codec.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Codec_OmniRouteHealthSnapshotDto : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto>
    {
        /// <summary>
        /// Writes and reads the base type's members; its output comes before the end-base marker in
        /// every snapshot body.
        /// </summary>
        private readonly Codec_HealthStatusDto _baseTypeSerializer;
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto);
        private readonly Codec_OmniRouteRuntimeStatusDto _codec_OmniRouteRuntimeStatusDto_6ABB425BB8850724;
        /// <summary>
        /// Expected types for the two nested fields. The writer compares them with each value's
        /// actual type when it writes the nested start header.
        /// </summary>
        private readonly global::System.Type _type_OmniRouteRuntimeStatusDto_6ABB425BB8850724 = typeof(global::CalsaBex.Application.Contracts.Dto.OmniRouteRuntimeStatusDto);
        
        private readonly Codec_OmniRouteModelCatalogStatusDto _codec_OmniRouteModelCatalogStatusDto_EDF87C2A711A90BE;
        private readonly global::System.Type _type_OmniRouteModelCatalogStatusDto_EDF87C2A711A90BE = typeof(global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogStatusDto);
        /// <summary>
        /// The base and member codecs are fetched once here and reused by every Serialize and
        /// Deserialize call.
        /// </summary>
        public Codec_OmniRouteHealthSnapshotDto(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _baseTypeSerializer = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<Codec_HealthStatusDto>(this, codecProvider);
            _codec_OmniRouteRuntimeStatusDto_6ABB425BB8850724 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<Codec_OmniRouteRuntimeStatusDto>(this, codecProvider);
            _codec_OmniRouteModelCatalogStatusDto_EDF87C2A711A90BE = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<Codec_OmniRouteModelCatalogStatusDto>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            _baseTypeSerializer.Serialize(ref writer, instance);
            // The end-base marker separates inherited fields from this type's own fields, which
            // lets the derived field ids start again at 0.
            writer.WriteEndBase();
            this._codec_OmniRouteRuntimeStatusDto_6ABB425BB8850724.WriteField(ref writer, 0, this._type_OmniRouteRuntimeStatusDto_6ABB425BB8850724, instance.Runtime);
            // A delta of 1 after field 0 gives ModelCatalog the absolute id 1.
            this._codec_OmniRouteModelCatalogStatusDto_EDF87C2A711A90BE.WriteField(ref writer, 1, this._type_OmniRouteModelCatalogStatusDto_EDF87C2A711A90BE, instance.ModelCatalog);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto instance)
        {
            // The base codec reads its part first. Counting for this type's fields then begins
            // from 0, matching the restart after the end-base marker.
            _baseTypeSerializer.Deserialize(ref reader, instance);
            uint fieldId = 0;
            var header = new global::Orleans.Serialization.WireProtocol.Field();
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            if (header.IsEndBaseOrEndObject == false)
            {
                // Trace: a header with delta 0 gives fieldId 0 and reads Runtime. The next header,
                // with delta 1, makes fieldId 1 and reads ModelCatalog.
                fieldId += header.FieldIdDelta;
                if (fieldId == 0)
                {
                    instance.Runtime = this._codec_OmniRouteRuntimeStatusDto_6ABB425BB8850724.ReadValue(ref reader, header);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                    // An end marker right after Runtime means ModelCatalog was not in the stream,
                    // so the method returns and leaves it at its default.
                    if (header.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += header.FieldIdDelta;
                }

                // A first header with delta 1 skips the branch above and lands here, so
                // ModelCatalog is read while Runtime keeps its default.
                if (fieldId == 1)
                {
                    instance.ModelCatalog = this._codec_OmniRouteModelCatalogStatusDto_EDF87C2A711A90BE.ReadValue(ref reader, header);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                }

                // Whatever header is pending is given to the helper, which reads on to the end of
                // the object.
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A null or already-written snapshot becomes a null or reference field, and no body is
            // written.
            if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // Back-references resolve to the snapshot instance already decoded in this session.
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto, TReaderInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            var result = new global::CalsaBex.Application.Contracts.Dto.OmniRouteHealthSnapshotDto();
            // The snapshot is recorded before its base and derived fields are read, so references
            // to it from inside its own nested objects resolve to this instance.
            global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
            this.Deserialize(ref reader, result);
            return result;
        }
    }
}

namespace OrleansCodeGen.CalsaBex.Application.Contracts.Dto
{
    using global::Orleans.Serialization.Cloning;
    using global::Orleans.Serialization.Serializers;
    using global::System;

    /// <summary>
    /// Clones a catalog entry. Because it also implements IBaseCopier, a copier for a type derived
    /// from this entry can fill the inherited members through the three-argument DeepCopy.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]

    public sealed class Copier_OmniRouteModelCatalogEntryDto : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto>, global::Orleans.Serialization.Cloning.IBaseCopier<global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto>
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto DeepCopy(global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            if (context.TryGetCopy<global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto>(original, out var result)) return result;
            // A subclass instance would lose its extra members if copied here, so the context's
            // general DeepCopy is used to pick the copier for the instance's actual type.
            if (original.GetType() != typeof(global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto))
            {
                return (global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto)context.DeepCopy(original);
            }

            result = new global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto();
            context.RecordCopy(original, result);
            // Member copying is left to the overload below, the same method that base-copier
            // callers use.
            this.DeepCopy(original, result, context);
            return result;
        }

        /// <summary>
        /// Fills an existing output from input. All four members are strings, so plain assignment
        /// gives a full copy.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void DeepCopy(global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto input, global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto output, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            output.ProviderId = input.ProviderId;
            output.ModelId = input.ModelId;
            output.QualifiedModelId = input.QualifiedModelId;
            output.OwnedBy = input.OwnedBy;
        }
    }

    /// <summary>
    /// Supplies a blank catalog entry through its parameterless constructor.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_OmniRouteModelCatalogEntryDto : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto>
    {
        public global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto Create() => new global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto();
    }

    /// <summary>
    /// Encodes a catalog entry as four string fields with ids 0 to 3. Through IBaseCodec, its
    /// Serialize and Deserialize can also write and read the inherited part of a derived type's
    /// body.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Codec_OmniRouteModelCatalogEntryDto : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto>, global::Orleans.Serialization.Serializers.IBaseCodec<global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto>
    {
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto);
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // The second arguments are deltas: 0, 1, 1 and 1 add up to the absolute ids 0, 1, 2
            // and 3 that Deserialize matches.
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 0, instance.ProviderId);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.ModelId);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.QualifiedModelId);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.OwnedBy);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto instance)
        {
            // Each branch below fires only when the running id equals its field number, so the
            // fields must arrive in ascending id order.
            uint fieldId = 0;
            var header = new global::Orleans.Serialization.WireProtocol.Field();
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            if (header.IsEndBaseOrEndObject == false)
            {
                fieldId += header.FieldIdDelta;
                if (fieldId == 0)
                {
                    // After each value the next header is read; an end marker means no more fields
                    // follow, and the method returns.
                    instance.ProviderId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                    if (header.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += header.FieldIdDelta;
                }

                // A gap is handled by the running sum. With deltas 0 then 2, ProviderId is read,
                // fieldId becomes 2, this branch is skipped and QualifiedModelId is read next,
                // leaving ModelId at its default.
                if (fieldId == 1)
                {
                    instance.ModelId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                    if (header.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += header.FieldIdDelta;
                }

                if (fieldId == 2)
                {
                    instance.QualifiedModelId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                    if (header.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += header.FieldIdDelta;
                }

                // OwnedBy is the last known field, so no early-return check follows. The pending
                // header goes straight to the end-of-object helper below.
                if (fieldId == 3)
                {
                    instance.OwnedBy = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                }

                // The pending header, usually the end marker, is consumed here so the reader is
                // left after this entry's body.
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A subclass instance is handed to a helper that writes it under its actual type. A
            // null value passes this check and is handled by the reference step next.
            if (value != null && value.GetType() != typeof(global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto))
            {
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.SerializeUnexpectedType(ref writer, fieldIdDelta, expectedType, value);
                return;
            }

            // A null or already-written entry becomes a null or reference field, and no body is
            // written.
            if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // Back-references resolve to the entry instance already decoded in this session.
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto, TReaderInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            // A header with no type, or one naming exactly this type, is decoded here. The
            // instance is recorded before its fields so that references to it resolve.
            if (field.FieldType is null || field.FieldType == _codecFieldType)
            {
                var result = new global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto();
                global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
                this.Deserialize(ref reader, result);
                return result;
            }

            // Any other type named in the header, such as a subclass, is decoded by a helper using
            // that type's codec, and the result is returned as this entry type.
            return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.DeserializeUnexpectedType<TReaderInput, global::CalsaBex.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto>(ref reader, ref field);
        }
    }
}
#pragma warning restore 612
#pragma warning restore 618
#pragma warning restore 649
#pragma warning restore 1591
#pragma warning restore 8669
