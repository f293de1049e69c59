/*
 * Copies and serializes an invocation object holding seven argument fields: five strings and two
 * booleans, in field order 0 to 6. The copier duplicates an instance by assigning each field into
 * a new object. The codec writes the fields as a delimited object whose field ids are sent as
 * deltas, and reads them back by summing those deltas. WriteField and ReadValue wrap Serialize and
 * Deserialize with null and reference handling. Both sides mark the value in the session so
 * reference numbering matches between writer and reader.
 */
#pragma warning disable 162
#pragma warning disable 219
#pragma warning disable 414
#pragma warning disable 649
#pragma warning disable 693
#pragma warning disable 1591
#pragma warning disable 1998
namespace OrleansCodeGen.CalsaBex.Orleans
{
    using global::Orleans.Serialization.Codecs;
    using global::Orleans.Serialization.WireProtocol;

    #region Fields copier for type Invokable_IAIGrain_GrainReference_7A6F147C
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Copier_Invokable_IAIGrain_GrainReference_7A6F147C : global::Orleans.Serialization.Cloning.IDeepCopier<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C>, global::Orleans.Serialization.Cloning.IDeepCopier
    {
        /// <summary>
        /// Returns null for null input. Otherwise it builds a new instance and assigns each field
        /// directly. Strings are immutable and bools are values, so sharing the string references
        /// cannot let one copy change the other.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C DeepCopy(global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            if (original is null)
            {
                return null;
            }

            return new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C()
            {
                arg0 = original.arg0,
                arg1 = original.arg1,
                arg2 = original.arg2,
                arg3 = original.arg3,
                arg4 = original.arg4,
                arg5 = original.arg5,
                arg6 = original.arg6,
            };
        }
    }
    #endregion

    #region Codec for type Invokable_IAIGrain_GrainReference_7A6F147C
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Codec_Invokable_IAIGrain_GrainReference_7A6F147C : global::Orleans.Serialization.Codecs.IFieldCodec<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C>, global::Orleans.Serialization.Codecs.IFieldCodec
    {
        /// <summary>
        /// Passed to WriteStartObject as the codec's own type, so the object header can record the
        /// concrete type when it differs from the expected type.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C);
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(scoped ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C instance)
        {
            // Holds the running field id. Each header carries only the delta from the previous
            // field, so the id must start at zero and accumulate.
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field header = default;
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            // An end marker straight after the start means the object was written with no fields,
            // so every argument keeps its default.
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }
            fieldId += header.FieldIdDelta;
            // The blocks are checked in ascending id order. A delta larger than one skips the
            // blocks in between, so those arguments stay at their defaults. For example, deltas 0
            // and 3 fill arg0 and arg3 only.
            if (fieldId == 0)
            {
                instance.arg0 = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                // Each block reads the next header before the following check. An end marker here
                // stops reading early and leaves the remaining arguments unset.
                if (header.IsEndBaseOrEndObject) return;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                instance.arg1 = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) return;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 2)
            {
                instance.arg2 = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) return;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 3)
            {
                // Ids 3 and 4 hold the boolean arguments, so they are read with BoolCodec rather
                // than StringCodec.
                instance.arg3 = global::Orleans.Serialization.Codecs.BoolCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) return;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 4)
            {
                instance.arg4 = global::Orleans.Serialization.Codecs.BoolCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) return;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 5)
            {
                instance.arg5 = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) return;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 6)
            {
                instance.arg6 = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                // Unlike the earlier blocks, this one does not test for the end marker. The header
                // it reads is handed on to the final consume step.
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            // Reads forward until the end-of-object marker, so the reader stops exactly after this
            // object even if the header in hand is not yet that marker.
            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(scoped ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // The second argument of each call is a delta, not an absolute id. The first field
            // uses 0, and every later field uses 1, which produces ids 0, 1, 2, 3, 4, 5, 6 in the
            // same order that Deserialize checks.
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 0, instance.arg0);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.arg1);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.arg2);
            global::Orleans.Serialization.Codecs.BoolCodec.WriteField(ref writer, 1, instance.arg3);
            global::Orleans.Serialization.Codecs.BoolCodec.WriteField(ref writer, 1, instance.arg4);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.arg5);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.arg6);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A null value is written as a null-reference marker under the caller's delta, and no
            // object body follows.
            if (value is null)
            {
                global::Orleans.Serialization.Codecs.ReferenceCodec.WriteNullReference(ref writer, fieldIdDelta);
                return;
            }

            // Reserves a reference slot for this value. ReadValue makes the same call before
            // deserializing, so reference ids assigned later on both sides stay aligned.
            global::Orleans.Serialization.Codecs.ReferenceCodec.MarkValueField(writer.Session);
            // Start and end markers delimit the body, which lets Deserialize detect the end from
            // the header stream.
            writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference header points at an object already read in this session. That earlier
            // instance is returned instead of a new one being built.
            if (field.IsReference)
            {
                return ReferenceCodec.ReadReference<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C, TReaderInput>(ref reader, field);
            }

            // Only a tag-delimited wire type can hold the start/end-bracketed body that Serialize
            // writes, so this check runs before any fields are parsed.
            field.EnsureWireTypeTagDelimited();
            // The instance is created with no arguments set. Deserialize fills only the fields
            // present in the stream.
            var result = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IAIGrain_GrainReference_7A6F147C();
            global::Orleans.Serialization.Codecs.ReferenceCodec.MarkValueField(reader.Session);
            this.Deserialize(ref reader, result);
            return result;
        }
    }
    #endregion
}

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// An empty attribute type with no members; applying it adds metadata only.
    /// </summary>
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
#pragma warning restore 162
#pragma warning restore 219
#pragma warning restore 414
#pragma warning restore 649
#pragma warning restore 693
#pragma warning restore 1591
#pragma warning restore 1998
