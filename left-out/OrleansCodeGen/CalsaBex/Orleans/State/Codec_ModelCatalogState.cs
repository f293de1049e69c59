/*
 * Serializes, deep-copies and creates ModelCatalogState objects for Orleans, covering its Version
 * number and its EntriesByAgentCliId dictionary from string keys to lists of
 * ModelCatalogEntryState. The codec's WriteField puts start and end markers around Serialize,
 * which writes Version as field 0 and the dictionary as field 1. ReadValue builds a fresh instance
 * and hands it to Deserialize, which walks the field headers in that same order. The copier
 * follows the same split: its public DeepCopy handles repeated objects and derived types, then the
 * base DeepCopy copies the two members. Both the codec and the copier get their dictionary helper
 * from the codec provider once, in their constructors.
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
    public sealed class Codec_ModelCatalogState : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Orleans.State.ModelCatalogState>, global::Orleans.Serialization.Serializers.IBaseCodec<global::CalsaBex.Orleans.State.ModelCatalogState>
    {
        /// <summary>
        /// Passed to WriteStartObject as the actual type, and compared with the wire's field type
        /// in ReadValue to decide whether this codec reads the data itself.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Orleans.State.ModelCatalogState);
        /// <summary>
        /// Set once in the constructor and reused for every write and read of EntriesByAgentCliId,
        /// so Serialize and Deserialize depend on construction having finished.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<string, global::System.Collections.Generic.List<global::CalsaBex.Orleans.ModelCatalogEntryState>> _codec_Dictionary_String_List_ModelCatalogEntryState_3A5FE35D720E75D6;
        /// <summary>
        /// Expected type handed to the dictionary codec when writing field 1.
        /// </summary>
        private readonly global::System.Type _type_Dictionary_String_List_ModelCatalogEntryState_3A5FE35D720E75D6 = typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::CalsaBex.Orleans.ModelCatalogEntryState>>);
        public Codec_ModelCatalogState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_Dictionary_String_List_ModelCatalogEntryState_3A5FE35D720E75D6 = OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<string, global::System.Collections.Generic.List<global::CalsaBex.Orleans.ModelCatalogEntryState>>>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Orleans.State.ModelCatalogState instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // Field ids are written as deltas from the previous id. Version goes out with delta 0,
            // which gives it id 0.
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 0, instance.Version);
            // Delta 1 after id 0 gives the dictionary id 1. The dictionary codec writes its own
            // nested framing and deals with a null dictionary itself.
            this._codec_Dictionary_String_List_ModelCatalogEntryState_3A5FE35D720E75D6.WriteField(ref writer, 1U, this._type_Dictionary_String_List_ModelCatalogEntryState_3A5FE35D720E75D6, instance.EntriesByAgentCliId);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Orleans.State.ModelCatalogState instance)
        {
            // Running sum of header deltas. It starts at 0 to line up with the delta 0 that
            // Serialize writes first.
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field header = default;
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            // An object with no fields ends here, and Version and EntriesByAgentCliId keep the
            // values the constructor gave them.
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            // Example: data written by Serialize carries deltas 0 then 1, so fieldId becomes 0 for
            // Version and then 1 for the dictionary. If the first delta is 1, the Version block is
            // skipped and Version keeps its default.
            fieldId += header.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.Version = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                instance.EntriesByAgentCliId = this._codec_Dictionary_String_List_ModelCatalogEntryState_3A5FE35D720E75D6.ReadValue(ref reader, header);
                // The header read after the dictionary is not checked here; it goes to the final
                // helper whether or not it is the end marker.
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            // Finishes the object from the current header. This step is also reached with a header
            // whose id matched neither block.
            OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Orleans.State.ModelCatalogState value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A value whose runtime type is derived from ModelCatalogState goes to the helper for
            // unexpected types, because this codec writes only this type's two fields. A null
            // value passes on to the reference check below.
            if (value is not null && value.GetType() != typeof(global::CalsaBex.Orleans.State.ModelCatalogState))
            {
                OrleansGeneratedCodeHelper.SerializeUnexpectedType(ref writer, fieldIdDelta, expectedType, value);
                return;
            }

            // Writes a null or a back-reference to an object already written in this session, then
            // returns. Otherwise the object is new and its full contents follow.
            if (ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            // Start and end markers enclose the fields so Deserialize can tell where the object
            // stops.
            writer.WriteStartObject(fieldIdDelta, expectedType, this._codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.ModelCatalogState ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference field points to an object already read in this session and carries no
            // new data.
            if (field.IsReference)
            {
                return ReferenceCodec.ReadReference<global::CalsaBex.Orleans.State.ModelCatalogState, TReaderInput>(ref reader, field);
            }

            // WriteField encloses objects in start and end markers, and this call requires that
            // delimited form.
            field.EnsureWireTypeTagDelimited();
            global::System.Type valueType = field.FieldType;
            // This codec reads the data itself when the wire names no type or names exactly
            // ModelCatalogState. Any other type goes to the unexpected-type helper, matching the
            // derived-type branch in WriteField.
            if (valueType is null || valueType == this._codecFieldType)
            {
                var result = new global::CalsaBex.Orleans.State.ModelCatalogState();
                // The object is recorded before its fields are read, so a reference back to it
                // from inside its own dictionary resolves to this instance.
                ReferenceCodec.RecordObject(reader.Session, result);
                this.Deserialize(ref reader, result);
                return result;
            }

            return OrleansGeneratedCodeHelper.DeserializeUnexpectedType<TReaderInput, global::CalsaBex.Orleans.State.ModelCatalogState>(ref reader, ref field);
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0"), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute, global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Copier_ModelCatalogState : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Orleans.State.ModelCatalogState>, global::Orleans.Serialization.Cloning.IBaseCopier<global::CalsaBex.Orleans.State.ModelCatalogState>
    {
        /// <summary>
        /// Set in the constructor and used by the base DeepCopy for the dictionary and its lists.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.DictionaryCopier<string, global::System.Collections.Generic.List<global::CalsaBex.Orleans.ModelCatalogEntryState>> _copier_Dictionary_String_List_ModelCatalogEntryState_3A5FE35D720E75D6;
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.ModelCatalogState DeepCopy(global::CalsaBex.Orleans.State.ModelCatalogState original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Returns the copy already made in this context, so an object reached twice or through
            // a cycle is copied once.
            if (context.TryGetCopy<global::CalsaBex.Orleans.State.ModelCatalogState>(original, out var existing))
            {
                return existing;
            }

            // A derived instance is passed back to the context so that the copier for its own type
            // runs instead of this one.
            if (original.GetType() != typeof(global::CalsaBex.Orleans.State.ModelCatalogState))
            {
                return context.DeepCopy(original);
            }

            var result = new global::CalsaBex.Orleans.State.ModelCatalogState();
            // The copy is recorded before the members are copied, so a cycle leading back to
            // original during the dictionary copy finds result.
            context.RecordCopy(original, result);
            this.DeepCopy(original, result, context);
            return result;
        }

        public Copier_ModelCatalogState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _copier_Dictionary_String_List_ModelCatalogEntryState_3A5FE35D720E75D6 = OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCopier<string, global::System.Collections.Generic.List<global::CalsaBex.Orleans.ModelCatalogEntryState>>>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void DeepCopy(global::CalsaBex.Orleans.State.ModelCatalogState input, global::CalsaBex.Orleans.State.ModelCatalogState output, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Version is an int and copies by value. The dictionary is deep-copied so that output
            // shares no dictionary or lists with input.
            output.Version = input.Version;
            output.EntriesByAgentCliId = this._copier_Dictionary_String_List_ModelCatalogEntryState_3A5FE35D720E75D6.DeepCopy(input.EntriesByAgentCliId, context);
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0"), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute, global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Activator_ModelCatalogState : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Orleans.State.ModelCatalogState>
    {
        /// <summary>
        /// Returns a new instance holding the constructor's defaults.
        /// </summary>
        public global::CalsaBex.Orleans.State.ModelCatalogState Create() => new global::CalsaBex.Orleans.State.ModelCatalogState();
    }
}
