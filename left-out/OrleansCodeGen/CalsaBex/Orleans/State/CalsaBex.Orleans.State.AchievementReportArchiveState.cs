/*
 * Converts an AchievementReportArchiveState to and from the Orleans binary wire format, and makes
 * deep copies of it for Orleans. Writing goes through WriteField, which emits a null or
 * back-reference marker when it can and otherwise wraps Serialize's output in start and end object
 * markers. Reading mirrors that path: ReadValue resolves references, then creates the instance and
 * registers it before Deserialize fills it. The object's only member, Snapshot, is handled by a
 * nested codec and a nested copier that each constructor takes from the codec provider.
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
    public sealed class Codec_AchievementReportArchiveState : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Orleans.State.AchievementReportArchiveState>
    {
        /// <summary>
        /// Passed to WriteStartObject as the actual runtime type, so the writer can compare it with
        /// the caller's expected type when it writes the object header.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Orleans.State.AchievementReportArchiveState);
        /// <summary>
        /// Codec for the Snapshot property, resolved once in the constructor and reused for every
        /// write and read of that field.
        /// </summary>
        private readonly Codec_AchievementReportArchiveSnapshot _codec_AchievementReportArchiveSnapshot_9265420FF48250FB;
        private readonly global::System.Type _type_AchievementReportArchiveSnapshot_9265420FF48250FB = typeof(global::CalsaBex.Orleans.AchievementReportArchiveSnapshot);

        /// <summary>
        /// The nested snapshot codec comes from the provider rather than being constructed here, so
        /// it shares the provider's codec set and configuration.
        /// </summary>
        public Codec_AchievementReportArchiveState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_AchievementReportArchiveSnapshot_9265420FF48250FB = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<Codec_AchievementReportArchiveSnapshot>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Orleans.State.AchievementReportArchiveState value)
            where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // Returns true after writing a null marker or a back-reference to an object already
            // written in this session, in which case no object body follows.
            if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            // Everything written between this marker and WriteEndObject forms the delimited body
            // that ReadValue later requires through EnsureWireTypeTagDelimited.
            writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Orleans.State.AchievementReportArchiveState instance)
            where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // Snapshot is the first and only field, so its id delta is 0 and its absolute id is 0,
            // which is the id that Deserialize matches.
            _codec_AchievementReportArchiveSnapshot_9265420FF48250FB.WriteField(ref writer, 0, _type_AchievementReportArchiveSnapshot_9265420FF48250FB, instance.Snapshot);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.AchievementReportArchiveState ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference header stands for null or for an object already read in this session, so
            // the existing instance is returned and no new one is built.
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Orleans.State.AchievementReportArchiveState, TReaderInput>(ref reader, field);
            }

            // Any other header must open a tag-delimited object; a value written with a different
            // wire type is rejected here before anything is allocated.
            field.EnsureWireTypeTagDelimited();
            var result = new global::CalsaBex.Orleans.State.AchievementReportArchiveState();
            // The instance is registered before its fields are read, so a back-reference to it
            // inside its own body resolves to this same object.
            global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
            this.Deserialize(ref reader, result);
            return result;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Orleans.State.AchievementReportArchiveState instance)
        {
            // Field ids on the wire are deltas from the previous field, so this running total
            // starts at 0 and each header adds its delta.
            uint fieldId = 0;
            var header = new global::Orleans.Serialization.WireProtocol.Field();
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            // An object written with no fields ends right away, and Snapshot keeps whatever value
            // the parameterless constructor gave it.
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += header.FieldIdDelta;

            // A delta of 0 gives id 0, which is Snapshot; the header that follows it is read so
            // that the end-of-object check below sees it.
            if (fieldId == 0)
            {
                instance.Snapshot = _codec_AchievementReportArchiveSnapshot_9265420FF48250FB.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            // The header left over at this point, whether the end marker or a field with an id
            // that did not match, is handed to the helper to finish the object.
            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Copier_AchievementReportArchiveState : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Orleans.State.AchievementReportArchiveState>
    {
        private readonly Copier_AchievementReportArchiveSnapshot _copier_AchievementReportArchiveSnapshot_9265420FF48250FB;

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.AchievementReportArchiveState DeepCopy(global::CalsaBex.Orleans.State.AchievementReportArchiveState original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // If this original has already been copied in the current context, that copy is
            // returned, so shared or cyclic graphs keep the same shape in the copy.
            if (context.TryGetCopy<global::CalsaBex.Orleans.State.AchievementReportArchiveState>(original, out var result))
            {
                return result;
            }

            result = new global::CalsaBex.Orleans.State.AchievementReportArchiveState();
            // The copy is recorded before Snapshot is copied, so any path from the snapshot back
            // to this object reaches the new copy instead of copying it again.
            context.RecordCopy(original, result);
            // The snapshot gets its own deep copy through its copier, so the copy and the original
            // do not share a Snapshot instance.
            result.Snapshot = _copier_AchievementReportArchiveSnapshot_9265420FF48250FB.DeepCopy(original.Snapshot, context);
            return result;
        }

        public Copier_AchievementReportArchiveState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            // The snapshot copier is taken from the same provider that supplies the codecs.
            _copier_AchievementReportArchiveSnapshot_9265420FF48250FB = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<Copier_AchievementReportArchiveSnapshot>(this, codecProvider);
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_AchievementReportArchiveState : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Orleans.State.AchievementReportArchiveState>
    {
        /// <summary>
        /// Hands back an instance built by the parameterless constructor, with every property at
        /// the value that constructor gives it.
        /// </summary>
        public global::CalsaBex.Orleans.State.AchievementReportArchiveState Create()
        {
            return new global::CalsaBex.Orleans.State.AchievementReportArchiveState();
        }
    }
}
