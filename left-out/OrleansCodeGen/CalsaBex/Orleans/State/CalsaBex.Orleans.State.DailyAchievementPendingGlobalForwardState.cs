/*
 * Serializes and deserializes a DailyAchievementPendingGlobalForwardState for Orleans and provides
 * a deep copier and an activator for it. The type's nine properties (seven strings, a DateTime and
 * an int) all use the library's static codecs, so neither the codec nor the copier needs a
 * constructor or any stored sub-codecs. Serialize writes the properties with ids 0 through 8 in
 * declaration order, and Deserialize reads them back in that order, matching each id to a
 * property. Copying is a field-by-field assignment, because none of these types needs a deeper
 * copy.
 */
using Orleans.Serialization;

namespace OrleansCodeGen.CalsaBex.Orleans.State
{
    using global::Orleans.Serialization.Codecs;
    using global::Orleans.Serialization.Serializers;
    using global::System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Codec_DailyAchievementPendingGlobalForwardState : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState>
    {
        /// <summary>
        /// Passed to WriteStartObject so that the header records the actual type against the
        /// expected type the caller supplies.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState);

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState value)
            where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A null value or one already written in this session is written as a reference, and
            // the method returns without writing a body.
            if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState instance)
            where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // ViewerId starts at id 0, and each later field passes delta 1, which gives ids 1
            // through 8 in the order the calls appear; reordering these calls would change which
            // id each property carries on the wire.
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 0, instance.ViewerId);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.SourceAction);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.SourceDedupeKey);
            // OccurredAtUtc is a plain DateTime, written with the DateTime codec and not a
            // nullable one, so it always has a value on the wire; it is id 3.
            global::Orleans.Serialization.Codecs.DateTimeCodec.WriteField(ref writer, 1, instance.OccurredAtUtc);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.ProjectId);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.RepositoryId);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.SessionId);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.MetadataJson);
            // AttemptCount is the last field, id 8; a new property would go after it as id 9 so
            // that the ids already in use keep their meaning.
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 1, instance.AttemptCount);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference header yields null or the instance already read in this session, without
            // building a new object.
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState, TReaderInput>(ref reader, field);
            }

            // The field must open a delimited object, or reading stops here before an instance is
            // created.
            field.EnsureWireTypeTagDelimited();
            var result = new global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState();
            // Recording the instance first lets any reference back to it inside its own body
            // resolve to this object.
            global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
            this.Deserialize(ref reader, result);
            return result;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState instance)
        {
            // Ids arrive as deltas; fieldId keeps the running total that the blocks below compare
            // against 0 through 8.
            uint fieldId = 0;
            var header = new global::Orleans.Serialization.WireProtocol.Field();
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            // With no fields in the body, all nine properties keep their constructor values.
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += header.FieldIdDelta;

            // Each block runs only when the running total equals its id, so properties whose ids
            // do not appear in the stream are left untouched. If ViewerId at id 0 is followed by a
            // header with delta 3, fieldId becomes 3, so SourceAction and SourceDedupeKey are
            // skipped and OccurredAtUtc is read next.
            if (fieldId == 0)
            {
                instance.ViewerId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                // The end marker may come after any field, so every block except the last checks
                // for it before it adds the next delta.
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                instance.SourceAction = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 2)
            {
                instance.SourceDedupeKey = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 3)
            {
                // Read with the plain DateTime codec, matching the codec that Serialize uses for
                // this id.
                instance.OccurredAtUtc = global::Orleans.Serialization.Codecs.DateTimeCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 4)
            {
                instance.ProjectId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 5)
            {
                instance.RepositoryId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 6)
            {
                instance.SessionId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 7)
            {
                instance.MetadataJson = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 8)
            {
                // As the last known field, AttemptCount reads the following header without
                // checking it; the helper below handles both the end marker and any unmatched id.
                instance.AttemptCount = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            // Takes the last header read, including any id higher than 8 that no block handled,
            // and completes the object.
            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Copier_DailyAchievementPendingGlobalForwardState : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState>
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState DeepCopy(global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Returns the copy already made for this original in this context, which keeps shared
            // references shared.
            if (context.TryGetCopy<global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState>(original, out var result))
            {
                return result;
            }

            result = new global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState();
            // The copy is recorded before its fields are assigned, in line with the other copiers.
            context.RecordCopy(original, result);
            // Strings are immutable in .NET, so the copy can share the original's string instances
            // without either side being able to change them.
            result.ViewerId = original.ViewerId;
            result.SourceAction = original.SourceAction;
            result.SourceDedupeKey = original.SourceDedupeKey;
            // DateTime and the int below are value types, so assignment gives the copy independent
            // values.
            result.OccurredAtUtc = original.OccurredAtUtc;
            result.ProjectId = original.ProjectId;
            result.RepositoryId = original.RepositoryId;
            result.SessionId = original.SessionId;
            result.MetadataJson = original.MetadataJson;
            result.AttemptCount = original.AttemptCount;
            return result;
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_DailyAchievementPendingGlobalForwardState : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState>
    {
        /// <summary>
        /// Builds a fresh instance through the parameterless constructor, with every property at
        /// its default value.
        /// </summary>
        public global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState Create()
        {
            return new global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState();
        }
    }
}
