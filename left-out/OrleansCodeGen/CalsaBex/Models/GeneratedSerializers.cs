/*
 * Orleans wire serializers and a deep copier for the CalsaBex message models. Each value is
 * written as a chain of field headers whose ids are deltas from the previous one, and read back by
 * summing those deltas and matching the running id in ascending order. Codec_MessageContentBlock
 * only handles the base-class fields; Codec_ImageContentBlock calls it first and then writes its
 * own section after an end-base marker. Copier_ImageContentBlock follows the same
 * base-then-derived order for in-memory copies. All collaborating codecs come from the
 * ICodecProvider at construction and are reused for every call.
 */
#pragma warning disable 162
#pragma warning disable 219
#pragma warning restore 169
#pragma warning disable 414
#pragma warning disable 649
#pragma warning disable 693
#pragma warning disable 8019
#pragma warning disable CS0105
#pragma warning disable CS1574
#pragma warning disable CS1591
#pragma warning disable CS1573
#pragma warning disable CS8018
#pragma warning restore CS0105
#region Metadata Info

namespace OrleansCodeGen.CalsaBex.Models
{
    // CalsaBex.Models.MessageContentBlock
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Codec_MessageContentBlock : global::Orleans.Serialization.Serializers.AbstractTypeSerializer<global::CalsaBex.Models.MessageContentBlock>
    {
        /// <summary>
        /// Binds to the compiler-generated backing field of the Type property, so Deserialize can
        /// assign the value straight into the field rather than through a property setter.
        /// </summary>
        [global::System.Runtime.CompilerServices.UnsafeAccessor(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Field, Name = "<Type>k__BackingField")]
        private static extern ref global::CalsaBex.Models.ContentBlockType accessField_1(global::CalsaBex.Models.MessageContentBlock instance);

        /// <summary>
        /// Codec for the ContentBlockType value, resolved once in the constructor and used for both
        /// writing and reading field 1.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.ContentBlockType> _codec_ContentBlockType_C2B081C0C5607C1C;
        /// <summary>
        /// Declared type passed with field 1 so the enum codec can tell whether the runtime type
        /// matches what the reader will expect.
        /// </summary>
        private readonly global::System.Type _type_ContentBlockType_C2B081C0C5607C1C = typeof(global::CalsaBex.Models.ContentBlockType);

        /// <summary>
        /// Runs when the provider builds this serializer; each later Serialize or Deserialize call
        /// reuses the resolved enum codec.
        /// </summary>
        public Codec_MessageContentBlock(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_ContentBlockType_C2B081C0C5607C1C = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.ContentBlockType>>(this, codecProvider);
        }

        /// <summary>
        /// Writes the base-class fields with ids built from deltas: Id with delta 0 gets id 0, then
        /// each delta of 1 adds one, so Type is 1, Order is 2 and MetadataJson is 3. Deserialize
        /// relies on exactly these ids. No start or end marker is written here; the calling codec
        /// supplies them.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Models.MessageContentBlock instance)
        {
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 0, instance.Id);
            _codec_ContentBlockType_C2B081C0C5607C1C.WriteField(ref writer, 1, _type_ContentBlockType_C2B081C0C5607C1C, instance.Type);
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 1, instance.Order);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.MetadataJson);
        }

        /// <summary>
        /// Fills an existing instance from the base-class section, so the caller creates the object
        /// and decides what follows this section.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Models.MessageContentBlock instance)
        {
            // Running field id; every header adds its delta, so the reader must see fields in
            // ascending id order.
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field field = default;

            // Each branch reads its value and then the next header, so one header is always
            // pending when the next branch tests fieldId.
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
            // An end marker at any point ends the section early; fields never reached keep
            // whatever the instance already held.
            if (field.IsEndBaseOrEndObject) return;
            fieldId += field.FieldIdDelta;
            // Branches skip ids that were not sent. For example, if Id is followed by a header
            // with delta 2, fieldId becomes 2, the Type branch is passed over and Order is read
            // next.
            if (fieldId == 0)
            {
                instance.Id = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject) return;
                fieldId += field.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                // Writes through the backing-field accessor declared above, because Type is not
                // assigned through its property here.
                accessField_1(instance) = _codec_ContentBlockType_C2B081C0C5607C1C.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject) return;
                fieldId += field.FieldIdDelta;
            }

            if (fieldId == 2)
            {
                instance.Order = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject) return;
                fieldId += field.FieldIdDelta;
            }

            if (fieldId == 3)
            {
                instance.MetadataJson = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
            }

            // Handles any header still pending, such as an id above 3, so that reading stops on
            // this section's end marker.
            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref field);
        }
    }

    /// <summary>
    /// Full field codec for ImageContentBlock: it serializes the base section through
    /// Codec_MessageContentBlock, then its own fields, and handles references, null and unexpected
    /// runtime types in WriteField and ReadValue.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Codec_ImageContentBlock : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.ImageContentBlock>, global::Orleans.Serialization.Serializers.IBaseCodec<global::CalsaBex.Models.ImageContentBlock>
    {
        /// <summary>
        /// Base-class serializer; Serialize and Deserialize both call it first so the base section
        /// comes before the image fields on the wire.
        /// </summary>
        private readonly Codec_MessageContentBlock _baseTypeSerializer;

        /// <summary>
        /// One nullable-int codec serves both Width and Height.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.NullableCodec<int> _codec_Nullable_Int32_357E11221A99D3E1;
        /// <summary>
        /// Concrete type written in the object header; ReadValue compares the incoming field type
        /// against it to decide whether to build this type directly.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Models.ImageContentBlock);
        private readonly global::System.Type _type_Nullable_Int32_357E11221A99D3E1 = typeof(int?);

        /// <summary>
        /// Resolves the base serializer and the nullable-int codec from the provider once, for
        /// reuse on every call.
        /// </summary>
        public Codec_ImageContentBlock(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _baseTypeSerializer = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<Codec_MessageContentBlock>(this, codecProvider);
            _codec_Nullable_Int32_357E11221A99D3E1 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.NullableCodec<int>>(this, codecProvider);
        }

        /// <summary>
        /// Output is the base section, an end-base marker, then the image fields. Ids restart after
        /// the marker, so Source with delta 4 gets id 4, and each delta of 1 gives MediaType 5,
        /// Detail 6, Width 7, Height 8 and AltText 9.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Models.ImageContentBlock instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // Must come before WriteEndBase, because Deserialize reads the base section first and
            // expects the marker to close it.
            _baseTypeSerializer.Serialize(ref writer, instance);
            writer.WriteEndBase();
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 4, instance.Source);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.MediaType);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.Detail);
            // Width and Height go through the nullable codec, which lets them be absent (null) as
            // well as a number.
            _codec_Nullable_Int32_357E11221A99D3E1.WriteField(ref writer, 1, _type_Nullable_Int32_357E11221A99D3E1, instance.Width);
            _codec_Nullable_Int32_357E11221A99D3E1.WriteField(ref writer, 1, _type_Nullable_Int32_357E11221A99D3E1, instance.Height);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.AltText);
        }

        /// <summary>
        /// Mirrors Serialize: the base serializer consumes the base section up to and including its
        /// end marker, and then this method reads the image fields until the object's end marker.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Models.ImageContentBlock instance)
        {
            // Base fields must be read first, because their section comes before the image fields
            // in the stream.
            _baseTypeSerializer.Deserialize(ref reader, instance);
            // Running id for this section alone; ids restart here, so the first image field
            // arrives with a delta of 4.
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field field = default;
            // Each pass reads one header and then tries the known ids in ascending order. For
            // example, fields 4 and then 7 give fieldId 4, then 4+3=7, so the branches for 5 and 6
            // are passed over and Width is read.
            while (true)
            {
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                // The end-object marker ends the loop; that marker has already been read by this
                // point, so nothing is left to skip.
                if (field.IsEndBaseOrEndObject) break;
                fieldId += field.FieldIdDelta;
                if (fieldId == 4)
                {
                    instance.Source = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject) break;
                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 5)
                {
                    instance.MediaType = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject) break;
                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 6)
                {
                    instance.Detail = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject) break;
                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 7)
                {
                    instance.Width = _codec_Nullable_Int32_357E11221A99D3E1.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject) break;
                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 8)
                {
                    instance.Height = _codec_Nullable_Int32_357E11221A99D3E1.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject) break;
                    fieldId += field.FieldIdDelta;
                }

                if (fieldId == 9)
                {
                    instance.AltText = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                    if (field.IsEndBaseOrEndObject) break;
                    fieldId++;
                }

                // Reached with a header for an id that no branch handled. Its value is skipped,
                // and the loop then reads the next header.
                global::Orleans.Serialization.Codecs.ConsumeFieldExtension.ConsumeUnknownField(ref reader, ref field);
            }
        }

        /// <summary>
        /// Writes one ImageContentBlock as a field of an enclosing object, with its header, body
        /// and end-object marker.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Models.ImageContentBlock value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A subclass instance is handed to the generic path so that its own codec writes it
            // and its actual type is recorded; a null value falls through to the reference check.
            if (value is object && value.GetType() != typeof(global::CalsaBex.Models.ImageContentBlock))
            {
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.SerializeUnexpectedType(ref writer, fieldIdDelta, expectedType, value);
                return;
            }

            // Writes a reference marker instead of a body for null, or for an object already
            // written in this session, which keeps shared or cyclic references intact.
            if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            // The header carries both the expected and the concrete type, so the reader can tell
            // whether it may construct ImageContentBlock directly.
            writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads one ImageContentBlock field: a back-reference, an object of exactly this type, or
        /// some other type handed off to the generic path.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Models.ImageContentBlock ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference field points to an object read earlier in this session, so that same
            // instance is returned instead of a new one.
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Models.ImageContentBlock, TReaderInput>(ref reader, field);
            }

            // Only a tag-delimited (object-shaped) field is accepted past this point; any other
            // wire type is rejected.
            field.EnsureWireTypeTagDelimited();
            global::CalsaBex.Models.ImageContentBlock result = default;
            var fieldType = field.FieldType;
            // A null field type means the writer's concrete type equalled the expected one, so a
            // plain ImageContentBlock is built in that case too.
            if (fieldType == null || fieldType == _codecFieldType)
            {
                result = new global::CalsaBex.Models.ImageContentBlock();
                // Recorded before its fields are read, so references inside the body that point
                // back to this object resolve to the instance being filled.
                global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);

                this.Deserialize<TReaderInput>(ref reader, result);
                return result;
            }

            // Any other concrete type in the stream is resolved and read by the generic path.
            return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.DeserializeUnexpectedType<TReaderInput, global::CalsaBex.Models.ImageContentBlock>(ref reader, ref field);
        }
    }

    /// <summary>
    /// Field codec for MessageHeroSnapshotDto, a flat type with no base section: WriteField and
    /// ReadValue wrap Serialize and Deserialize with the same reference and type handling as the
    /// image codec.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Codec_MessageHeroSnapshotDto : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.MessageHeroSnapshotDto>, global::Orleans.Serialization.Serializers.IBaseCodec<global::CalsaBex.Models.MessageHeroSnapshotDto>
    {
        /// <summary>
        /// Nullable codec for ExecutorType, so that a missing provider type can travel as null.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.NullableCodec<global::CalsaBex.Models.AIProviderType> _codec_Nullable_AIProviderType_6DE14E90DF1DE769;
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Models.MessageHeroSnapshotDto);
        private readonly global::System.Type _type_Nullable_AIProviderType_6DE14E90DF1DE769 = typeof(global::CalsaBex.Models.AIProviderType?);

        public Codec_MessageHeroSnapshotDto(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_Nullable_AIProviderType_6DE14E90DF1DE769 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.NullableCodec<global::CalsaBex.Models.AIProviderType>>(this, codecProvider);
        }

        /// <summary>
        /// Field ids run from 0 to 5 in declaration order: HeroId 0, HeroName 1, HeroIcon 2,
        /// ExecutorType 3, Source 4, StageKey 5. Deserialize must match this order.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Models.MessageHeroSnapshotDto instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 0, instance.HeroId);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.HeroName);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.HeroIcon);
            _codec_Nullable_AIProviderType_6DE14E90DF1DE769.WriteField(ref writer, 1, _type_Nullable_AIProviderType_6DE14E90DF1DE769, instance.ExecutorType);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.Source);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.StageKey);
        }

        /// <summary>
        /// Uses the same running-id scheme as the base content-block serializer, with early return
        /// on an end marker and branches that skip any id not present.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Models.MessageHeroSnapshotDto instance)
        {
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field field = default;

            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
            if (field.IsEndBaseOrEndObject) return;
            fieldId += field.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.HeroId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject) return;
                fieldId += field.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                instance.HeroName = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject) return;
                fieldId += field.FieldIdDelta;
            }

            if (fieldId == 2)
            {
                instance.HeroIcon = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject) return;
                fieldId += field.FieldIdDelta;
            }

            if (fieldId == 3)
            {
                instance.ExecutorType = _codec_Nullable_AIProviderType_6DE14E90DF1DE769.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject) return;
                fieldId += field.FieldIdDelta;
            }

            if (fieldId == 4)
            {
                instance.Source = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject) return;
                fieldId += field.FieldIdDelta;
            }

            if (fieldId == 5)
            {
                instance.StageKey = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
            }

            // Handles whatever header is still pending, such as an id above 5, and stops on the
            // end-object marker.
            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref field);
        }

        /// <summary>
        /// A subclass instance goes to the generic path; null and repeated objects become reference
        /// markers; otherwise the object is framed with start and end markers around Serialize.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Models.MessageHeroSnapshotDto value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            if (value is object && value.GetType() != typeof(global::CalsaBex.Models.MessageHeroSnapshotDto))
            {
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.SerializeUnexpectedType(ref writer, fieldIdDelta, expectedType, value);
                return;
            }

            if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        /// <summary>
        /// New instances are recorded in the session before Deserialize runs, so that nested
        /// back-references to them resolve.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Models.MessageHeroSnapshotDto ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Models.MessageHeroSnapshotDto, TReaderInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            global::CalsaBex.Models.MessageHeroSnapshotDto result = default;
            var fieldType = field.FieldType;
            if (fieldType == null || fieldType == _codecFieldType)
            {
                result = new global::CalsaBex.Models.MessageHeroSnapshotDto();
                global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);

                this.Deserialize<TReaderInput>(ref reader, result);
                return result;
            }

            return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.DeserializeUnexpectedType<TReaderInput, global::CalsaBex.Models.MessageHeroSnapshotDto>(ref reader, ref field);
        }
    }

    /// <summary>
    /// Deep copier for ImageContentBlock: the base copier copies the inherited members first, and
    /// then the image members are assigned.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Copier_ImageContentBlock : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Models.ImageContentBlock>, global::Orleans.Serialization.Cloning.IBaseCopier<global::CalsaBex.Models.ImageContentBlock>
    {
        /// <summary>
        /// Copier for the base type, taken from the provider; the name is used as written and no
        /// code for it appears in this document.
        /// </summary>
        private readonly Copier_MessageContentBlock _baseTypeCopier;

        /// <summary>
        /// Entry point for copying one object; it returns an existing copy, passes subclasses on,
        /// or builds and fills a new instance.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Models.ImageContentBlock DeepCopy(global::CalsaBex.Models.ImageContentBlock original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // A copy already made in this context is returned, so an object reached twice yields
            // one shared copy and cycles end.
            if (context.TryGetCopy<global::CalsaBex.Models.ImageContentBlock>(original, out var result))
            {
                return result;
            }

            // A subclass instance is handed to the context, which picks the copier for its actual
            // type and so keeps the extra members.
            if (original.GetType() != typeof(global::CalsaBex.Models.ImageContentBlock))
            {
                return context.DeepCopy(original);
            }

            result = new global::CalsaBex.Models.ImageContentBlock();
            // Recorded before members are copied, so that any path leading back to the original
            // during the copy finds this result.
            context.RecordCopy(original, result);
            this.DeepCopy(original, result, context);
            return result;
        }

        /// <summary>
        /// The base copier is resolved once and reused for every copy.
        /// </summary>
        public Copier_ImageContentBlock(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _baseTypeCopier = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<Copier_MessageContentBlock>(this, codecProvider);
        }

        /// <summary>
        /// Fills output from input; the caller owns output, and both the base and the image members
        /// are overwritten.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void DeepCopy(global::CalsaBex.Models.ImageContentBlock input, global::CalsaBex.Models.ImageContentBlock output, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Base members are copied first, matching the order the codec uses for the wire form.
            _baseTypeCopier.DeepCopy(input, output, context);
            // Plain assignment is enough here: strings cannot be changed once made, and Width and
            // Height are nullable value types, so the copy never shares anything mutable with the
            // original.
            output.Source = input.Source;
            output.MediaType = input.MediaType;
            output.Detail = input.Detail;
            output.Width = input.Width;
            output.Height = input.Height;
            output.AltText = input.AltText;
        }
    }
}
#endregion
