using CalsaBex.Models.LLM.Anthropic;
using CalsaBex.Models.LLM.OpenAi;
using CalsaBex.Models.LLM.OpenAiResponses;
using System;
using System.CodeDom.Compiler;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace OrleansCodeGen.CalsaBex.Models {
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [ExcludeFromCodeCoverage]
    internal sealed class Activator_ResultContentBlock :
        global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.ResultContentBlock>
    {
        public global::CalsaBex.Models.ResultContentBlock Create() => new global::CalsaBex.Models.ResultContentBlock();
    }
}

namespace OrleansCodeGen.CalsaBex.Models
{
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [ExcludeFromCodeCoverage]
    public sealed class Codec_SessionActivityFailureEntry :
        global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.SessionActivityFailureEntry>
    {
        private readonly global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityFailureEntry> _activator;
        private readonly global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.SessionId> _codec_SessionId_52BE09FB66728399;
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Models.SessionActivityFailureEntry);
        private readonly global::System.Type _type_SessionId_52BE09FB66728399 = typeof(global::CalsaBex.Models.SessionId);
        public Codec_SessionActivityFailureEntry(
            global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityFailureEntry> _activator,
            global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            this._activator = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.UnwrapService<global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityFailureEntry>>(this, _activator);
            _codec_SessionId_52BE09FB66728399 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.SessionId>>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Models.SessionActivityFailureEntry instance)
            where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            _codec_SessionId_52BE09FB66728399.WriteField(ref writer, 0, _type_SessionId_52BE09FB66728399, instance.SessionId);
            global::Orleans.Serialization.Codecs.DateTimeCodec.WriteField(ref writer, 1, instance.OccurredAt);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Models.SessionActivityFailureEntry instance)
        {
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field field = default;
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
            if (field.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += field.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.SessionId = _codec_SessionId_52BE09FB66728399.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += field.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                instance.OccurredAt = global::Orleans.Serialization.Codecs.DateTimeCodec.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
            }

            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref field);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Models.SessionActivityFailureEntry value)
            where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            if (value is null || value.GetType() == typeof(global::CalsaBex.Models.SessionActivityFailureEntry))
            {
                if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
                {
                    return;
                }

                writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
                this.Serialize(ref writer, value);
                writer.WriteEndObject();
            }
            else
            {
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.SerializeUnexpectedType(ref writer, fieldIdDelta, expectedType, value);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Models.SessionActivityFailureEntry ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Models.SessionActivityFailureEntry, TReaderInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            global::System.Type valueType = field.FieldType;
            if (valueType is null || valueType == _codecFieldType)
            {
                var result = _activator.Create();
                global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
                this.Deserialize(ref reader, result);
                return result;
            }

            return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.DeserializeUnexpectedType<TReaderInput, global::CalsaBex.Models.SessionActivityFailureEntry>(ref reader, ref field);
        }
    }
}

namespace OrleansCodeGen.CalsaBex.Models
{
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [ExcludeFromCodeCoverage]
    public sealed class Copier_SessionActivityFailureEntry :
        global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Models.SessionActivityFailureEntry>
    {
        private readonly global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityFailureEntry> _activator;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Models.SessionActivityFailureEntry DeepCopy(global::CalsaBex.Models.SessionActivityFailureEntry original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            if (context.TryGetCopy<global::CalsaBex.Models.SessionActivityFailureEntry>(original, out var result))
            {
                return result;
            }

            if (original.GetType() != typeof(global::CalsaBex.Models.SessionActivityFailureEntry))
            {
                return context.DeepCopy(original);
            }

            result = _activator.Create();
            context.RecordCopy(original, result);
            this.DeepCopy(original, result, context);
            return result;
        }

        public Copier_SessionActivityFailureEntry(global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityFailureEntry> _activator)
        {
            this._activator = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.UnwrapService<global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityFailureEntry>>(this, _activator);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void DeepCopy(global::CalsaBex.Models.SessionActivityFailureEntry input, global::CalsaBex.Models.SessionActivityFailureEntry output, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            output.SessionId = input.SessionId;
            output.OccurredAt = input.OccurredAt;
        }
    }
}

namespace OrleansCodeGen.CalsaBex.Models
{
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [ExcludeFromCodeCoverage]
    public sealed class Codec_SessionActivityRunningSessionEntry :
        global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.SessionActivityRunningSessionEntry>
    {
        private readonly global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityRunningSessionEntry> _activator;
        private readonly global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.SessionId> _codec_SessionId_52BE09FB66728399;
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Models.SessionActivityRunningSessionEntry);
        private readonly global::System.Type _type_SessionId_52BE09FB66728399 = typeof(global::CalsaBex.Models.SessionId);
        public Codec_SessionActivityRunningSessionEntry(
            global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityRunningSessionEntry> _activator,
            global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            this._activator = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.UnwrapService<global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityRunningSessionEntry>>(this, _activator);
            _codec_SessionId_52BE09FB66728399 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.SessionId>>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Models.SessionActivityRunningSessionEntry instance)
            where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            _codec_SessionId_52BE09FB66728399.WriteField(ref writer, 0, _type_SessionId_52BE09FB66728399, instance.SessionId);
            global::Orleans.Serialization.Codecs.DateTimeCodec.WriteField(ref writer, 1, instance.StartedAt);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Models.SessionActivityRunningSessionEntry instance)
        {
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field field = default;
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
            if (field.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += field.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.SessionId = _codec_SessionId_52BE09FB66728399.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
                if (field.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += field.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                instance.StartedAt = global::Orleans.Serialization.Codecs.DateTimeCodec.ReadValue(ref reader, field);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref field);
            }

            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref field);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Models.SessionActivityRunningSessionEntry value)
            where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            if (value is null || value.GetType() == typeof(global::CalsaBex.Models.SessionActivityRunningSessionEntry))
            {
                if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
                {
                    return;
                }

                writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
                this.Serialize(ref writer, value);
                writer.WriteEndObject();
            }
            else
            {
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.SerializeUnexpectedType(ref writer, fieldIdDelta, expectedType, value);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Models.SessionActivityRunningSessionEntry ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Models.SessionActivityRunningSessionEntry, TReaderInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            global::System.Type valueType = field.FieldType;
            if (valueType is null || valueType == _codecFieldType)
            {
                var result = _activator.Create();
                global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
                this.Deserialize(ref reader, result);
                return result;
            }

            return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.DeserializeUnexpectedType<TReaderInput, global::CalsaBex.Models.SessionActivityRunningSessionEntry>(ref reader, ref field);
        }
    }
}

namespace OrleansCodeGen.CalsaBex.Models
{
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [ExcludeFromCodeCoverage]
    public sealed class Copier_SessionActivityRunningSessionEntry :
        global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Models.SessionActivityRunningSessionEntry>
    {
        private readonly global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityRunningSessionEntry> _activator;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Models.SessionActivityRunningSessionEntry DeepCopy(global::CalsaBex.Models.SessionActivityRunningSessionEntry original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            if (context.TryGetCopy<global::CalsaBex.Models.SessionActivityRunningSessionEntry>(original, out var result))
            {
                return result;
            }

            if (original.GetType() != typeof(global::CalsaBex.Models.SessionActivityRunningSessionEntry))
            {
                return context.DeepCopy(original);
            }

            result = _activator.Create();
            context.RecordCopy(original, result);
            this.DeepCopy(original, result, context);
            return result;
        }

        public Copier_SessionActivityRunningSessionEntry(global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityRunningSessionEntry> _activator)
        {
            this._activator = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.UnwrapService<global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Models.SessionActivityRunningSessionEntry>>(this, _activator);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void DeepCopy(global::CalsaBex.Models.SessionActivityRunningSessionEntry input, global::CalsaBex.Models.SessionActivityRunningSessionEntry output, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            output.SessionId = input.SessionId;
            output.StartedAt = input.StartedAt;
        }
    }
}
