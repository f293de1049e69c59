/*
 * Serializes, deserializes and deep-copies two DTOs, a roster that extends a catalog item and a
 * selectable hero, for Orleans, and creates empty instances of them. WriteField and ReadValue
 * handle the outer object: null or repeated references, start and end markers, and values whose
 * runtime type is a subclass. Serialize and Deserialize handle the fields inside it. Each field id
 * is written as a delta from the previous id, so the ids chosen in Serialize must match the ids
 * tested in Deserialize. The roster codec and copier run the catalog-item base codec or copier
 * before their own fields, and its member list goes through the Orleans list codec and copier.
 */
#pragma warning disable CS0162, CS0219, CS1591, CS1573, CS8019, CS1570, CS1584, CS1658
namespace OrleansCodeGen.CalsaBex.Application.Contracts.Dto {
    #pragma warning disable CS0162,CS0219,CS1591,CS1573,CS8019,CS1570,CS1584,CS1658
    using global::Orleans.Serialization;
    #pragma warning disable 169

    /// <summary>
    /// Codec for HeroScenarioRosterDto. The base-class fields are written first and closed with an
    /// end-base marker, then the roster's own fields follow. That order is what lets Deserialize
    /// restart its field-id count at zero after the base section.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Codec_HeroScenarioRosterDto : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto>, global::Orleans.Serialization.Codecs.IFieldCodec, global::Orleans.Serialization.Serializers.IBaseCodec<global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto>, global::Orleans.Serialization.Serializers.IBaseCodec
    {
        /// <summary>
        /// Codec for the HeroScenarioCatalogItemDto base class, which Serialize and Deserialize
        /// call before touching the roster's own fields.
        /// </summary>
        private readonly global::OrleansCodeGen.CalsaBex.Application.Contracts.Dto.Codec_HeroScenarioCatalogItemDto _baseTypeSerializer;
        /// <summary>
        /// List codec for the Members property. It is resolved once in the constructor and reused
        /// for every write and read.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.ListCodec<global::CalsaBex.Application.Contracts.Dto.HeroScenarioMemberDto> _codec_List_HeroScenarioMemberDto_C65A94B701012AFC;
        /// <summary>
        /// Declared type of Members, passed as the expected type when the list is written.
        /// </summary>
        private readonly global::System.Type _type_List_HeroScenarioMemberDto_C65A94B701012AFC = typeof(global::System.Collections.Generic.List<global::CalsaBex.Application.Contracts.Dto.HeroScenarioMemberDto>);
        /// <summary>
        /// Declared type of the roster. WriteStartObject receives it, and ReadValue compares the
        /// incoming field type against it to decide whether to build a roster directly.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto);

        /// <summary>
        /// Resolves the base codec and the list codec from the provider, so both are ready before
        /// any Serialize or Deserialize call.
        /// </summary>
        public Codec_HeroScenarioRosterDto(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _baseTypeSerializer = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.Application.Contracts.Dto.Codec_HeroScenarioCatalogItemDto>(this, codecProvider);
            _codec_List_HeroScenarioMemberDto_C65A94B701012AFC = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCodec<global::CalsaBex.Application.Contracts.Dto.HeroScenarioMemberDto>>(this, codecProvider);
        }

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto instance)
        where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // The base fields must come first. Deserialize reads them back with the base codec
            // before it looks for the roster's own ids.
            _baseTypeSerializer.Serialize(ref writer, instance);
            // Marks where the base section ends. The roster's field ids after this point count
            // from zero again.
            writer.WriteEndBase();
            // The ids are cumulative deltas: 5 gives Version id 5, then +1 gives Members 6, +12
            // gives Kind 18, +1 gives IsLocked 19 and +1 gives LockReason 20. These are the same
            // ids Deserialize checks.
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 5, instance.Version);
            _codec_List_HeroScenarioMemberDto_C65A94B701012AFC.WriteField(ref writer, 1, _type_List_HeroScenarioMemberDto_C65A94B701012AFC, instance.Members);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 12, instance.Kind);
            global::Orleans.Serialization.Codecs.BoolCodec.WriteField(ref writer, 1, instance.IsLocked);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.LockReason);
        }

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto instance)
        {
            // Reads the base section first, matching the write order in Serialize.
            _baseTypeSerializer.Deserialize(ref reader, instance);
            // Field ids are rebuilt by adding each header's delta to this running total, which
            // starts at zero for the roster's own section.
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field field = default;
            while (true)
            {
                // Each pass reads one header. An end-base or end-object marker stops the loop, so
                // a missing trailing field simply leaves its property unchanged.
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject)
                {
                    break;
                }

                // Example: a first delta of 5 gives id 5. If Version was not written and the first
                // delta is 6, the Version block is skipped and Members matches at id 6.
                fieldId += field.FieldIdDelta;
                // The id checks run in ascending order. Each matched block reads the next header
                // and advances fieldId, so several known fields can be consumed in one pass of the
                // loop.
                if (fieldId == 5)
                {
                    instance.Version = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        break;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 6)
                {
                    instance.Members = _codec_List_HeroScenarioMemberDto_C65A94B701012AFC.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        break;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 18)
                {
                    instance.Kind = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        break;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 19)
                {
                    instance.IsLocked = global::Orleans.Serialization.Codecs.BoolCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        break;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 20)
                {
                    instance.LockReason = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        break;
                    }

                    fieldId += 1;
                }

                // Reached with a field that none of the id checks above matched, for example an id
                // above 20. That field is skipped, and the loop reads the next header.
                global::Orleans.Serialization.Codecs.ConsumeFieldExtension.ConsumeUnknownField(ref reader, ref field);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto value)
        where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // Only null or an exact HeroScenarioRosterDto is written by this codec. A subclass
            // instance goes to the helper below so its own codec writes it.
            if (value is null || value.GetType() == typeof(global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto))
            {
                // When this returns true, the value (null or an object already written in this
                // session) has been fully encoded as a reference, and nothing more is written.
                if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
                {
                    return;
                }

                // Brackets the fields between start and end markers, recording the expected type
                // alongside this codec's type.
                writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
                this.Serialize(ref writer, value);
                writer.WriteEndObject();
                return;
            }

            // Subclass instances are passed on so the codec for their runtime type writes them.
            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.SerializeUnexpectedType(ref writer, fieldIdDelta, expectedType, value);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference field points at an object read earlier in the session, so that same
            // instance is returned rather than a new one.
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto, TReaderInput>(ref reader, field);
            }

            // A roster must be encoded as a delimited object with start and end markers. Any other
            // wire type is rejected here.
            field.EnsureWireTypeTagDelimited();
            var valueType = field.FieldType;
            // A null field type or the roster type itself means this codec can build the object.
            // Any other type is handed to the helper below.
            if (valueType is null || valueType == _codecFieldType)
            {
                var result = new global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto();
                // The object is recorded before its fields are read, so any reference to it from
                // inside its own fields resolves to this same instance.
                global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
                this.Deserialize(ref reader, result);
                return result;
            }

            // Reads a value whose encoded type is not exactly the roster, using the codec for that
            // type.
            return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.DeserializeUnexpectedType<TReaderInput, global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto>(ref reader, ref field);
        }
    }

    /// <summary>
    /// Deep copier for the roster. The base-class copier fills the inherited properties, then this
    /// copier fills the roster's own.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Copier_HeroScenarioRosterDto : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto>, global::Orleans.Serialization.Cloning.IDeepCopier, global::Orleans.Serialization.Cloning.IBaseCopier<global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto>, global::Orleans.Serialization.Cloning.IBaseCopier
    {
        private readonly global::OrleansCodeGen.CalsaBex.Application.Contracts.Dto.Copier_HeroScenarioCatalogItemDto _baseTypeCopier;
        private readonly global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.Application.Contracts.Dto.HeroScenarioMemberDto> _copier_List_HeroScenarioMemberDto_C65A94B701012AFC;

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto DeepCopy(global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // If this original was already copied in this context, the earlier copy is returned,
            // so shared references and cycles stay shared in the copy.
            if (context.TryGetCopy<global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto>(original, out var result))
            {
                return result;
            }
            
            // A subclass instance is copied through the context, so the copier for its runtime
            // type handles the fields this class does not know about.
            if (original.GetType() != typeof(global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto))
            {
                return context.DeepCopy<global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto>(original);
            }

            result = new global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto();
            // Recording the pair before filling the copy lets a nested reference back to the
            // original resolve to this copy.
            context.RecordCopy(original, result);
            this.DeepCopy(original, result, context);
            return result;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void DeepCopy(global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto input, global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto output, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Copies the inherited catalog-item properties first, in the same base-then-derived
            // order the codec uses.
            _baseTypeCopier.DeepCopy(input, output, context);
            output.Version = input.Version;
            // Members gets a new list copied through the list copier, so the copy never shares a
            // mutable list with the original.
            output.Members = this._copier_List_HeroScenarioMemberDto_C65A94B701012AFC.DeepCopy(input.Members, context);
            // Strings are immutable, so Kind and LockReason can share their references with the
            // original.
            output.Kind = input.Kind;
            output.IsLocked = input.IsLocked;
            output.LockReason = input.LockReason;
        }

        /// <summary>
        /// Resolves the base copier and the list copier from the provider, for use by DeepCopy.
        /// </summary>
        public Copier_HeroScenarioRosterDto(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _baseTypeCopier = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.Application.Contracts.Dto.Copier_HeroScenarioCatalogItemDto>(this, codecProvider);
            _copier_List_HeroScenarioMemberDto_C65A94B701012AFC = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.Application.Contracts.Dto.HeroScenarioMemberDto>>(this, codecProvider);
        }
    }

    /// <summary>
    /// Creates empty rosters through the parameterless constructor when the serializer asks for a
    /// new instance.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_HeroScenarioRosterDto : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto>
    {
        public global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto Create() => new global::CalsaBex.Application.Contracts.Dto.HeroScenarioRosterDto();
    }

    /// <summary>
    /// Codec for HeroScenarioSelectableHeroDto. It has no base-class section, so its nine fields
    /// start at id 0 and run in order.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Codec_HeroScenarioSelectableHeroDto : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto>, global::Orleans.Serialization.Codecs.IFieldCodec, global::Orleans.Serialization.Serializers.IBaseCodec<global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto>, global::Orleans.Serialization.Serializers.IBaseCodec
    {
        /// <summary>
        /// Codec for the AIProviderType enum, used for the ExecutorType property.
        /// </summary>
        private readonly global::OrleansCodeGen.CalsaBex.Models.Codec_AIProviderType _codec_AIProviderType_66DCD61ACCB0048F;
        /// <summary>
        /// Declared type of ExecutorType, passed as the expected type when it is written.
        /// </summary>
        private readonly global::System.Type _type_AIProviderType_66DCD61ACCB0048F = typeof(global::CalsaBex.Models.AIProviderType);
        /// <summary>
        /// Declared type of the hero DTO. WriteStartObject receives it, and ReadValue compares the
        /// incoming field type against it.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto);

        /// <summary>
        /// Resolves the enum codec from the provider before any Serialize or Deserialize call.
        /// </summary>
        public Codec_HeroScenarioSelectableHeroDto(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_AIProviderType_66DCD61ACCB0048F = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.Models.Codec_AIProviderType>(this, codecProvider);
        }

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto instance)
        where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // Id has delta 0, so it gets id 0. Each later field has delta 1, giving Name 1, Icon
            // 2, Description 3, ExecutorType 4, IsEnabled 5, IsBuiltIn 6, IsReadOnly 7 and
            // SortOrder 8.
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 0, instance.Id);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.Name);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.Icon);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.Description);
            this._codec_AIProviderType_66DCD61ACCB0048F.WriteField(ref writer, 1, _type_AIProviderType_66DCD61ACCB0048F, instance.ExecutorType);
            global::Orleans.Serialization.Codecs.BoolCodec.WriteField(ref writer, 1, instance.IsEnabled);
            global::Orleans.Serialization.Codecs.BoolCodec.WriteField(ref writer, 1, instance.IsBuiltIn);
            global::Orleans.Serialization.Codecs.BoolCodec.WriteField(ref writer, 1, instance.IsReadOnly);
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 1, instance.SortOrder);
        }

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto instance)
        {
            // Running field id, rebuilt by adding each header's delta to this total.
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field field = default;
            // If the first header is already the end marker, the object was written with no fields
            // and every property keeps its default.
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field); if (!field.IsEndBaseOrEndObject)
            {
                fieldId += field.FieldIdDelta;
                // The checks walk the ids 0 through 8 in order. Each matched block reads the next
                // header, and an end marker there returns early, so a shorter field list still
                // ends cleanly.
                if (fieldId == 0)
                {
                    instance.Id = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 1)
                {
                    instance.Name = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 2)
                {
                    instance.Icon = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 3)
                {
                    instance.Description = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 4)
                {
                    // ExecutorType is read through the enum codec rather than a primitive codec.
                    instance.ExecutorType = this._codec_AIProviderType_66DCD61ACCB0048F.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 5)
                {
                    instance.IsEnabled = global::Orleans.Serialization.Codecs.BoolCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 6)
                {
                    instance.IsBuiltIn = global::Orleans.Serialization.Codecs.BoolCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 7)
                {
                    instance.IsReadOnly = global::Orleans.Serialization.Codecs.BoolCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject)
                    {
                        return;
                    }

                    fieldId += field.FieldIdDelta;
                }

                // After SortOrder the next header is read but not checked here. The call below
                // deals with it.
                if (fieldId == 8)
                {
                    instance.SortOrder = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                }

                // Finishes the object using the header last read, including when an id did not
                // match any of the checks above.
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref field);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto value)
        where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // Only null or an exact instance of this type is written directly. Subclasses go to
            // the helper below.
            if (value is null || value.GetType() == typeof(global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto))
            {
                // When this returns true, null or an already-written object has been encoded as a
                // reference, and no object body follows.
                if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
                {
                    return;
                }

                // Brackets the hero's fields between start and end markers.
                writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
                this.Serialize(ref writer, value);
                writer.WriteEndObject();
                return;
            }

            // Subclass instances are passed on so the codec for their runtime type writes them.
            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.SerializeUnexpectedType(ref writer, fieldIdDelta, expectedType, value);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference field returns the instance already read earlier in this session.
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto, TReaderInput>(ref reader, field);
            }

            // The hero must be encoded as a delimited object. Any other wire type is rejected
            // here.
            field.EnsureWireTypeTagDelimited();
            var valueType = field.FieldType;
            // A null field type or this exact type means a new hero is built here. Any other type
            // is read by the helper below.
            if (valueType is null || valueType == _codecFieldType)
            {
                var result = new global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto();
                // Recorded before Deserialize runs, so any reference to this object met while
                // reading its fields resolves to it.
                global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
                this.Deserialize(ref reader, result);
                return result;
            }

            return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.DeserializeUnexpectedType<TReaderInput, global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto>(ref reader, ref field);
        }
    }

    /// <summary>
    /// Deep copier for the hero DTO, which has no base-class copier and no collection fields.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Copier_HeroScenarioSelectableHeroDto : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto>, global::Orleans.Serialization.Cloning.IDeepCopier, global::Orleans.Serialization.Cloning.IBaseCopier<global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto>, global::Orleans.Serialization.Cloning.IBaseCopier
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto DeepCopy(global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Returns the copy already made for this original in this context, so shared
            // references stay shared.
            if (context.TryGetCopy<global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto>(original, out var result))
            {
                return result;
            }
            
            // A subclass instance is copied through the context, using the copier for its runtime
            // type.
            if (original.GetType() != typeof(global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto))
            {
                return context.DeepCopy<global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto>(original);
            }

            result = new global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto();
            // Recording the pair before filling the copy lets nested references back to the
            // original resolve to this copy.
            context.RecordCopy(original, result);
            this.DeepCopy(original, result, context);
            return result;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void DeepCopy(global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto input, global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto output, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Every property is a string, an enum, a bool or an int, so plain assignment gives an
            // independent copy.
            output.Id = input.Id;
            output.Name = input.Name;
            output.Icon = input.Icon;
            output.Description = input.Description;
            output.ExecutorType = input.ExecutorType;
            output.IsEnabled = input.IsEnabled;
            output.IsBuiltIn = input.IsBuiltIn;
            output.IsReadOnly = input.IsReadOnly;
            output.SortOrder = input.SortOrder;
        }
    }

    /// <summary>
    /// Creates empty hero DTOs through the parameterless constructor when the serializer asks for a
    /// new instance.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_HeroScenarioSelectableHeroDto : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto>
    {
        public global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto Create() => new global::CalsaBex.Application.Contracts.Dto.HeroScenarioSelectableHeroDto();
    }
}
#pragma warning restore 169
#pragma warning restore CS0162,CS0219,CS1591,CS1573,CS8019,CS1570,CS1584,CS1658

#pragma warning restore CS0162, CS0219, CS1591, CS1573, CS8019, CS1570, CS1584, CS1658
