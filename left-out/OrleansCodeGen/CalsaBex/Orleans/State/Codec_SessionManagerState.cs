/*
 * Serializes, deep-copies and creates SessionManagerState objects for Orleans. The state holds
 * session code counters, an initialized flag, nullable UTC timestamps, an allocation source string
 * and overclock figures. Serialize writes ten fields in a fixed order with ids 0 to 9. Deserialize
 * must read them back in that same order, because it reaches each expected id by adding up header
 * deltas. One nullable DateTime codec, set in the constructor, serves all four timestamp fields.
 * The copier assigns members directly, which is enough because every member is a value type or a
 * string.
 */
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.Reflection;
using global::Orleans;
using global::Orleans.Serialization.Cloning;
using global::Orleans.Concurrency;
using global::Orleans.Metadata;
using global::Orleans.Serialization.Codecs;
using global::Orleans.Serialization.GeneratedCodeHelpers;
using global::Orleans.Serialization.Serializers;
using global::Orleans.Serialization.Invocation;
using global::Orleans.Serialization.WireProtocol;
using global::CalsaBex.Orleans;
using global::CalsaBex.Orleans.State;

namespace OrleansCodeGen.CalsaBex.Orleans.State
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0"), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute, global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Codec_SessionManagerState : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Orleans.State.SessionManagerState>
    {
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Orleans.State.SessionManagerState);
        /// <summary>
        /// Shared by LastInitializedAtUtc, LastCheckpointedAtUtc, LastOverclockActivatedAtUtc and
        /// OverclockActiveUntilUtc, for both writing and reading.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.NullableCodec<global::System.DateTime> _codec_Nullable_DateTime_903F50C765EE9502;
        /// <summary>
        /// Expected type passed with each of the four nullable timestamp fields.
        /// </summary>
        private readonly global::System.Type _type_Nullable_DateTime_903F50C765EE9502 = typeof(global::System.Nullable<global::System.DateTime>);
        public Codec_SessionManagerState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_Nullable_DateTime_903F50C765EE9502 = OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.NullableCodec<global::System.DateTime>>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Orleans.State.SessionManagerState instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // The first field uses delta 0, so NextSessionCode is id 0. Each later field uses
            // delta 1, giving ids 1 through 9 in the order written.
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 0, instance.NextSessionCode);
            // Delta 1 makes IsInitialized id 1, which matches the fieldId == 1 block in
            // Deserialize.
            global::Orleans.Serialization.Codecs.BoolCodec.WriteField(ref writer, 1, instance.IsInitialized);
            // Written through the nullable codec, so an unset timestamp is written as null rather
            // than as a default DateTime.
            this._codec_Nullable_DateTime_903F50C765EE9502.WriteField(ref writer, 1U, this._type_Nullable_DateTime_903F50C765EE9502, instance.LastInitializedAtUtc);
            this._codec_Nullable_DateTime_903F50C765EE9502.WriteField(ref writer, 1U, this._type_Nullable_DateTime_903F50C765EE9502, instance.LastCheckpointedAtUtc);
            // LastAllocationSource becomes id 4, and the string codec deals with a null value.
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1U, instance.LastAllocationSource);
            // Id 5. Reordering or inserting a write here shifts every later id, and Deserialize's
            // blocks would then need the same change.
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 1U, instance.LastCheckpointedNextSessionCode);
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 1U, instance.OverclockTotalCount);
            this._codec_Nullable_DateTime_903F50C765EE9502.WriteField(ref writer, 1U, this._type_Nullable_DateTime_903F50C765EE9502, instance.LastOverclockActivatedAtUtc);
            this._codec_Nullable_DateTime_903F50C765EE9502.WriteField(ref writer, 1U, this._type_Nullable_DateTime_903F50C765EE9502, instance.OverclockActiveUntilUtc);
            // Id 9, the last field. Deserialize does not look for the end marker after reading it.
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 1U, instance.OverclockBoostAmount);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Orleans.State.SessionManagerState instance)
        {
            // Running id built from header deltas, starting at 0.
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field header = default;
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            // With no fields at all, every member keeps its constructor value.
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            // Each block below reads one field, reads the next header and adds its delta, so
            // fieldId climbs through 0 to 9. Example: deltas 0, 1, 2 give ids 0, 1, 3, so the id 2
            // block is skipped, LastInitializedAtUtc keeps its default, and LastCheckpointedAtUtc
            // is read.
            fieldId += header.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.NextSessionCode = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            // IsInitialized is read only when the running id lands exactly on 1.
            if (fieldId == 1)
            {
                instance.IsInitialized = global::Orleans.Serialization.Codecs.BoolCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                // An end marker here stops reading and leaves ids 2 to 9 at their defaults. This
                // covers data that holds only the first two fields.
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 2)
            {
                // Reads into a DateTime? through the same shared nullable codec used on the write
                // side.
                instance.LastInitializedAtUtc = this._codec_Nullable_DateTime_903F50C765EE9502.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 3)
            {
                instance.LastCheckpointedAtUtc = this._codec_Nullable_DateTime_903F50C765EE9502.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 4)
            {
                // Id 4 holds LastAllocationSource, read through the string codec.
                instance.LastAllocationSource = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 5)
            {
                instance.LastCheckpointedNextSessionCode = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 6)
            {
                // Ids 6 to 9 hold the overclock count, the two overclock timestamps and the boost
                // amount, in the order Serialize wrote them.
                instance.OverclockTotalCount = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 7)
            {
                instance.LastOverclockActivatedAtUtc = this._codec_Nullable_DateTime_903F50C765EE9502.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 8)
            {
                instance.OverclockActiveUntilUtc = this._codec_Nullable_DateTime_903F50C765EE9502.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 9)
            {
                instance.OverclockBoostAmount = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                // The header after the last known field is not checked; it goes to the helper
                // below.
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            // Finishes the object. It is also reached with a header whose id passed every block,
            // such as an id above 9.
            OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Orleans.State.SessionManagerState value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A null or already-written object is written as a reference field, and the method
            // returns.
            if (ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            // Start and end markers enclose the fields, naming SessionManagerState as the actual
            // type.
            writer.WriteStartObject(fieldIdDelta, expectedType, this._codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.SessionManagerState ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference field returns the object already read earlier in this session.
            if (field.IsReference)
            {
                return ReferenceCodec.ReadReference<global::CalsaBex.Orleans.State.SessionManagerState, TReaderInput>(ref reader, field);
            }

            // Requires the delimited form that WriteField produces. The wire's field type is not
            // checked, so non-reference data is read as SessionManagerState.
            field.EnsureWireTypeTagDelimited();
            var result = new global::CalsaBex.Orleans.State.SessionManagerState();
            // The object is recorded before its fields are read, so any reference to it met while
            // reading resolves to result.
            ReferenceCodec.RecordObject(reader.Session, result);
            this.Deserialize(ref reader, result);
            return result;
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0"), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute, global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Copier_SessionManagerState : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Orleans.State.SessionManagerState>
    {
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.SessionManagerState DeepCopy(global::CalsaBex.Orleans.State.SessionManagerState original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Returns an earlier copy from this context, so the same object is copied only once.
            if (context.TryGetCopy<global::CalsaBex.Orleans.State.SessionManagerState>(original, out var existing))
            {
                return existing;
            }

            var result = new global::CalsaBex.Orleans.State.SessionManagerState();
            // The copy is recorded before members are assigned, so any later request in this
            // context for original gets result.
            context.RecordCopy(original, result);
            // No nested copier is needed: the copy and the original cannot affect each other
            // through any of these ten members.
            result.NextSessionCode = original.NextSessionCode;
            result.IsInitialized = original.IsInitialized;
            result.LastInitializedAtUtc = original.LastInitializedAtUtc;
            result.LastCheckpointedAtUtc = original.LastCheckpointedAtUtc;
            result.LastAllocationSource = original.LastAllocationSource;
            result.LastCheckpointedNextSessionCode = original.LastCheckpointedNextSessionCode;
            result.OverclockTotalCount = original.OverclockTotalCount;
            result.LastOverclockActivatedAtUtc = original.LastOverclockActivatedAtUtc;
            result.OverclockActiveUntilUtc = original.OverclockActiveUntilUtc;
            result.OverclockBoostAmount = original.OverclockBoostAmount;
            return result;
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0"), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute, global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_SessionManagerState : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Orleans.State.SessionManagerState>
    {
        /// <summary>
        /// Returns a new instance holding the constructor's defaults.
        /// </summary>
        public global::CalsaBex.Orleans.State.SessionManagerState Create() => new global::CalsaBex.Orleans.State.SessionManagerState();
    }
}
