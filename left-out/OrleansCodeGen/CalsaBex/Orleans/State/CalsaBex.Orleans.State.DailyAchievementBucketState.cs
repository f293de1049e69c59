/*
 * Converts a DailyAchievementBucketState to and from the Orleans wire format and produces deep
 * copies of it. Progress and TotalRewardEarned go through the library's static integer codecs; the
 * nullable long, the nullable DateTime and the HashSet of ints go through codec instances that the
 * constructor takes from the codec provider. Serialize writes the five properties in a fixed order
 * with delta-encoded field ids, and Deserialize walks the same ids in ascending order, so the two
 * methods must stay in step. The copier reuses value-type properties directly and deep-copies only
 * the set.
 */
using Orleans.Serialization;

namespace OrleansCodeGen.CalsaBex.Orleans.State
{
    using global::Orleans.Serialization.Codecs;
    using global::Orleans.Serialization.Serializers;
    using global::System;
    using global::System.Collections.Generic;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Codec_DailyAchievementBucketState : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Orleans.State.DailyAchievementBucketState>
    {
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Orleans.State.DailyAchievementBucketState);
        /// <summary>
        /// Handles the ClaimedThresholds set; the matching _type field is passed as the expected
        /// type so that the writer can compare it with the set's runtime type.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.HashSetCodec<int> _codec_HashSet_Int32_4911A7BAEACFEB4E;
        private readonly global::Orleans.Serialization.Codecs.NullableCodec<long> _codec_Nullable_Int64_B03065B9B22678A8;
        private readonly global::Orleans.Serialization.Codecs.NullableCodec<global::System.DateTime> _codec_Nullable_DateTime_903F50C765EE9502;
        private readonly global::System.Type _type_HashSet_Int32_4911A7BAEACFEB4E = typeof(global::System.Collections.Generic.HashSet<int>);
        private readonly global::System.Type _type_Nullable_Int64_B03065B9B22678A8 = typeof(global::System.Nullable<long>);
        private readonly global::System.Type _type_Nullable_DateTime_903F50C765EE9502 = typeof(global::System.Nullable<global::System.DateTime>);

        public Codec_DailyAchievementBucketState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            // Only the three composite or nullable members need codec instances; the int and long
            // fields use static codecs and need nothing stored.
            _codec_HashSet_Int32_4911A7BAEACFEB4E = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.HashSetCodec<int>>(this, codecProvider);
            _codec_Nullable_Int64_B03065B9B22678A8 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.NullableCodec<long>>(this, codecProvider);
            _codec_Nullable_DateTime_903F50C765EE9502 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.NullableCodec<global::System.DateTime>>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Orleans.State.DailyAchievementBucketState value)
            where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // Null values and objects already written in this session become a single reference
            // field, and the method returns without writing a body.
            if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Orleans.State.DailyAchievementBucketState instance)
            where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // Ids are written as deltas: Progress is 0, and each later call passes 1, giving
            // absolute ids 1, 2, 3 and 4 for TotalRewardEarned, LastRewardAmount, UpdatedAtUtc and
            // ClaimedThresholds, the same numbers that Deserialize tests against.
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 0, instance.Progress);
            global::Orleans.Serialization.Codecs.Int64Codec.WriteField(ref writer, 1, instance.TotalRewardEarned);
            _codec_Nullable_Int64_B03065B9B22678A8.WriteField(ref writer, 1, _type_Nullable_Int64_B03065B9B22678A8, instance.LastRewardAmount);
            _codec_Nullable_DateTime_903F50C765EE9502.WriteField(ref writer, 1, _type_Nullable_DateTime_903F50C765EE9502, instance.UpdatedAtUtc);
            // A new property would have to be written after this line with delta 1, becoming id 5,
            // so that the ids of streams written earlier keep their meaning.
            _codec_HashSet_Int32_4911A7BAEACFEB4E.WriteField(ref writer, 1, _type_HashSet_Int32_4911A7BAEACFEB4E, instance.ClaimedThresholds);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.DailyAchievementBucketState ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // Covers null and back-references to an object already read in this session; no new
            // object is built for either.
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Orleans.State.DailyAchievementBucketState, TReaderInput>(ref reader, field);
            }

            // The body must be tag-delimited, the form that WriteField produces with
            // WriteStartObject and WriteEndObject.
            field.EnsureWireTypeTagDelimited();
            var result = new global::CalsaBex.Orleans.State.DailyAchievementBucketState();
            // Registered before Deserialize runs, so nested references back to this object resolve
            // to the instance being filled.
            global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
            this.Deserialize(ref reader, result);
            return result;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Orleans.State.DailyAchievementBucketState instance)
        {
            uint fieldId = 0;
            var header = new global::Orleans.Serialization.WireProtocol.Field();
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            // An empty body leaves every property at its constructor value.
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += header.FieldIdDelta;

            // Each block handles one id and only runs when the running total equals it, so a
            // missing field is passed over. For example, if a stream carries Progress at delta 0
            // and then a header with delta 2, fieldId goes 0 then 2, the id 1 block is skipped,
            // and TotalRewardEarned keeps its default.
            if (fieldId == 0)
            {
                instance.Progress = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                // The end marker can appear after any field, so each block checks for it before it
                // adds the next delta.
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                instance.TotalRewardEarned = global::Orleans.Serialization.Codecs.Int64Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 2)
            {
                // The nullable codec reads either a value or null, so a LastRewardAmount that was
                // null on write comes back as null.
                instance.LastRewardAmount = _codec_Nullable_Int64_B03065B9B22678A8.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 3)
            {
                instance.UpdatedAtUtc = _codec_Nullable_DateTime_903F50C765EE9502.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            // The last known field reads the next header without checking it, because the helper
            // below deals with the end marker and any fields left over.
            if (fieldId == 4)
            {
                instance.ClaimedThresholds = _codec_HashSet_Int32_4911A7BAEACFEB4E.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            // Any header that no block matched, such as an id above 4, also ends up here.
            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Copier_DailyAchievementBucketState : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Orleans.State.DailyAchievementBucketState>
    {
        /// <summary>
        /// Only the set needs a copier; the other four properties are value types or nullable value
        /// types and are copied by assignment.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.HashSetCopier<int> _copier_HashSet_Int32_4911A7BAEACFEB4E;

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.DailyAchievementBucketState DeepCopy(global::CalsaBex.Orleans.State.DailyAchievementBucketState original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Returns the copy already made for this original in this context, so shared
            // references stay shared in the copy.
            if (context.TryGetCopy<global::CalsaBex.Orleans.State.DailyAchievementBucketState>(original, out var result))
            {
                return result;
            }

            result = new global::CalsaBex.Orleans.State.DailyAchievementBucketState();
            // Recorded before the fields are filled, so references that lead back to this original
            // resolve to this copy.
            context.RecordCopy(original, result);
            // The int, the long and the two nullable values are copied by assignment, which for
            // value types gives the copy its own values.
            result.Progress = original.Progress;
            result.TotalRewardEarned = original.TotalRewardEarned;
            result.LastRewardAmount = original.LastRewardAmount;
            result.UpdatedAtUtc = original.UpdatedAtUtc;
            // The set is copied through its copier, so adding a threshold to the copy does not
            // change the original's set.
            result.ClaimedThresholds = _copier_HashSet_Int32_4911A7BAEACFEB4E.DeepCopy(original.ClaimedThresholds, context);
            return result;
        }

        public Copier_DailyAchievementBucketState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _copier_HashSet_Int32_4911A7BAEACFEB4E = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.HashSetCopier<int>>(this, codecProvider);
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_DailyAchievementBucketState : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Orleans.State.DailyAchievementBucketState>
    {
        /// <summary>
        /// Builds a fresh instance through the parameterless constructor.
        /// </summary>
        public global::CalsaBex.Orleans.State.DailyAchievementBucketState Create()
        {
            return new global::CalsaBex.Orleans.State.DailyAchievementBucketState();
        }
    }
}
