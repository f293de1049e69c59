/*
 * Serializes, deep-copies and creates RecentChangedRepoState objects for Orleans, whose only data
 * is the Entries list of RecentChangedRepoEntry. WriteField puts start and end markers around
 * Serialize, which writes Entries as field 0 through a list codec obtained once in the
 * constructor. ReadValue creates an empty instance, records it for reference tracking and lets
 * Deserialize fill Entries from the stream. WriteField, ReadValue and the copier all treat each
 * value as exactly RecentChangedRepoState, without looking at its runtime type.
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
    public sealed class Codec_RecentChangedRepoState : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Orleans.State.RecentChangedRepoState>
    {
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Orleans.State.RecentChangedRepoState);
        /// <summary>
        /// List codec for Entries, set in the constructor. Serialize and Deserialize both depend on
        /// it.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.ListCodec<global::CalsaBex.Orleans.RecentChangedRepoEntry> _codec_List_RecentChangedRepoEntry_B790028978C7CC3F;
        /// <summary>
        /// Expected type given to the list codec when writing field 0.
        /// </summary>
        private readonly global::System.Type _type_List_RecentChangedRepoEntry_B790028978C7CC3F = typeof(global::System.Collections.Generic.List<global::CalsaBex.Orleans.RecentChangedRepoEntry>);
        public Codec_RecentChangedRepoState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_List_RecentChangedRepoEntry_B790028978C7CC3F = OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCodec<global::CalsaBex.Orleans.RecentChangedRepoEntry>>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Orleans.State.RecentChangedRepoState instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // Delta 0 from the starting id 0 makes Entries field 0. A null list is handled inside
            // the list codec.
            this._codec_List_RecentChangedRepoEntry_B790028978C7CC3F.WriteField(ref writer, 0U, this._type_List_RecentChangedRepoEntry_B790028978C7CC3F, instance.Entries);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Orleans.State.RecentChangedRepoState instance)
        {
            // Sum of header deltas. It starts at 0 to line up with the delta 0 that Serialize
            // writes.
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field header = default;
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            // An empty object ends here, and Entries keeps the value the constructor gave it.
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += header.FieldIdDelta;
            // Id 0 is the only id handled here. If the first header has a larger delta, this block
            // is skipped and Entries is left untouched.
            if (fieldId == 0)
            {
                instance.Entries = this._codec_List_RecentChangedRepoEntry_B790028978C7CC3F.ReadValue(ref reader, header);
                // The header after Entries is read but not checked. The helper below deals with
                // it, whether it is the end marker or another field.
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            // Finishes the object from whichever header is current.
            OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Orleans.State.RecentChangedRepoState value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A null value, or an object already written in this session, is written as a short
            // reference field and nothing else follows.
            if (ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            // The actual type passed is the codec's own type. A derived instance is therefore
            // written as RecentChangedRepoState, with only Entries.
            writer.WriteStartObject(fieldIdDelta, expectedType, this._codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.RecentChangedRepoState ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // Resolves an object that appeared earlier in the same stream instead of reading new
            // data.
            if (field.IsReference)
            {
                return ReferenceCodec.ReadReference<global::CalsaBex.Orleans.State.RecentChangedRepoState, TReaderInput>(ref reader, field);
            }

            // Requires the delimited form that WriteField's start and end markers produce. The
            // wire's field type is not consulted before the instance is created.
            field.EnsureWireTypeTagDelimited();
            var result = new global::CalsaBex.Orleans.State.RecentChangedRepoState();
            // The object is registered before Deserialize runs, so a reference back to it from
            // inside its own Entries resolves to result.
            ReferenceCodec.RecordObject(reader.Session, result);
            this.Deserialize(ref reader, result);
            return result;
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0"), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute, global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Copier_RecentChangedRepoState : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Orleans.State.RecentChangedRepoState>
    {
        /// <summary>
        /// List copier for Entries, set in the constructor.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.Orleans.RecentChangedRepoEntry> _copier_List_RecentChangedRepoEntry_B790028978C7CC3F;
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.RecentChangedRepoState DeepCopy(global::CalsaBex.Orleans.State.RecentChangedRepoState original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // An object already copied in this context returns that same copy, which keeps shared
            // references shared and ends cycles.
            if (context.TryGetCopy<global::CalsaBex.Orleans.State.RecentChangedRepoState>(original, out var existing))
            {
                return existing;
            }

            var result = new global::CalsaBex.Orleans.State.RecentChangedRepoState();
            // The copy is recorded before Entries is copied, so a path from Entries back to
            // original reuses result.
            context.RecordCopy(original, result);
            // Entries is deep-copied, so the copy and the original do not share a list.
            result.Entries = this._copier_List_RecentChangedRepoEntry_B790028978C7CC3F.DeepCopy(original.Entries, context);
            return result;
        }

        public Copier_RecentChangedRepoState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _copier_List_RecentChangedRepoEntry_B790028978C7CC3F = OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.Orleans.RecentChangedRepoEntry>>(this, codecProvider);
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0"), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute, global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_RecentChangedRepoState : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Orleans.State.RecentChangedRepoState>
    {
        /// <summary>
        /// Returns a new instance holding the constructor's defaults.
        /// </summary>
        public global::CalsaBex.Orleans.State.RecentChangedRepoState Create() => new global::CalsaBex.Orleans.State.RecentChangedRepoState();
    }
}
