#pragma warning disable 1591, 16000, 162, 219, 414
using global::System;
using global::System.Buffers;
using global::System.CodeDom.Compiler;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Diagnostics;
using global::System.Diagnostics.CodeAnalysis;
using global::System.Reflection;
using global::System.Runtime.CompilerServices;
using global::System.Runtime.Serialization;
using global::Orleans;
using global::Orleans.Runtime;
using global::Orleans.Serialization.GeneratedCodeHelpers;
namespace OrleansCodeGen.CalsaBex.Orleans
{
    /// <summary>Proxy class for <see cref="global::CalsaBex.Orleans.IHistoricalTimelineGrain"/></summary>
    [ExcludeFromCodeCoverage]
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)] 
    internal sealed class Proxy_CalsaBex_Orleans_IHistoricalTimelineGrain : global::Orleans.Runtime.GrainReference, global::CalsaBex.Orleans.IHistoricalTimelineGrain
    {
        private readonly global::OrleansCodeGen.CalsaBex.DomainServices.Copier_HistoricalTimelineEventWriteModel _copier_HistoricalTimelineEventWriteModel_0683C8F29D84CB16;
        private readonly global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.DomainServices.HistoricalTimelineEventWriteModel> _copier_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7;
        private readonly global::OrleansCodeGen.CalsaBex.DomainServices.Copier_HistoricalTimelineQuery _copier_HistoricalTimelineQuery_EBB14BAA8327DFE8;

        /// <summary>Initializes a new instance of the <see cref="Proxy_CalsaBex_Orleans_IHistoricalTimelineGrain"/> class.</summary>
        public Proxy_CalsaBex_Orleans_IHistoricalTimelineGrain(global::Orleans.Runtime.GrainReferenceShared arg0, global::Orleans.Runtime.IdSpan arg1) : base(arg0, arg1)
        {
            _copier_HistoricalTimelineEventWriteModel_0683C8F29D84CB16 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.DomainServices.Copier_HistoricalTimelineEventWriteModel>(this, this.CodecProvider);
            _copier_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.DomainServices.HistoricalTimelineEventWriteModel>>(this, this.CodecProvider);
            _copier_HistoricalTimelineQuery_EBB14BAA8327DFE8 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.DomainServices.Copier_HistoricalTimelineQuery>(this, this.CodecProvider);
        }

        /// <inheritdoc />
        global::System.Threading.Tasks.Task<global::CalsaBex.DomainServices.HistoricalTimelineBatchRecordResult> global::CalsaBex.Orleans.IHistoricalTimelineGrain.RecordAsync(global::CalsaBex.DomainServices.HistoricalTimelineEventWriteModel arg0)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67();
            using var ctx = base.CopyContextPool.GetContext();
            request.arg0 = _copier_HistoricalTimelineEventWriteModel_0683C8F29D84CB16.DeepCopy(arg0, ctx);
            var task = base.InvokeAsync<global::CalsaBex.DomainServices.HistoricalTimelineBatchRecordResult>(request);
            return task.AsTask();
        }

        /// <inheritdoc />
        global::System.Threading.Tasks.Task<global::CalsaBex.DomainServices.HistoricalTimelineBatchRecordResult> global::CalsaBex.Orleans.IHistoricalTimelineGrain.RecordBatchAsync(global::System.Collections.Generic.List<global::CalsaBex.DomainServices.HistoricalTimelineEventWriteModel> arg0)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E();
            using var ctx = base.CopyContextPool.GetContext();
            request.arg0 = _copier_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7.DeepCopy(arg0, ctx);
            var task = base.InvokeAsync<global::CalsaBex.DomainServices.HistoricalTimelineBatchRecordResult>(request);
            return task.AsTask();
        }

        /// <inheritdoc />
        global::System.Threading.Tasks.Task<global::CalsaBex.DomainServices.HistoricalTimelineQueryResult> global::CalsaBex.Orleans.IHistoricalTimelineGrain.QueryAsync(global::CalsaBex.DomainServices.HistoricalTimelineQuery arg0)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A();
            using var ctx = base.CopyContextPool.GetContext();
            request.arg0 = _copier_HistoricalTimelineQuery_EBB14BAA8327DFE8.DeepCopy(arg0, ctx);
            var task = base.InvokeAsync<global::CalsaBex.DomainServices.HistoricalTimelineQueryResult>(request);
            return task.AsTask();
        }

        /// <inheritdoc />
        global::System.Threading.Tasks.Task<global::CalsaBex.DomainServices.HistoricalTimelineDailyActivitySummary> global::CalsaBex.Orleans.IHistoricalTimelineGrain.QueryDailyActivitySummaryAsync(global::System.DateTime arg0, global::System.DateTime arg1)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_B8D88B8E();
            request.arg0 = arg0;
            request.arg1 = arg1;
            var task = base.InvokeAsync<global::CalsaBex.DomainServices.HistoricalTimelineDailyActivitySummary>(request);
            return task.AsTask();
        }

        /// <inheritdoc />
        global::System.Threading.Tasks.Task global::CalsaBex.Orleans.IHistoricalTimelineGrain.FlushAsync()
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_FE4F5CBA();
            var task = base.InvokeAsync(request);
            return task.AsTask();
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("FieldDeclaration", "SA1313:Parameter names should begin with lower-case letter", Justification = "Generated Code")]
    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "Generated Code")]
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [SuppressMessage("Usage", "CA2225: Operator overloads have named alternates", Justification = "Generated code")]
    [ExcludeFromCodeCoverage]
    public sealed class Codec_Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E : global::Orleans.Serialization.Codecs.IFieldCodec<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E>
    {
        private readonly global::Orleans.Serialization.Codecs.ListCodec<global::CalsaBex.DomainServices.HistoricalTimelineEventWriteModel> _codec_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7;
        private readonly global::System.Type _codecFieldType = typeof(global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E);
        private readonly global::System.Type _type_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7 = typeof(global::System.Collections.Generic.List<global::CalsaBex.DomainServices.HistoricalTimelineEventWriteModel>);
        /// <summary>Initializes a new instance of the <see cref="Codec_Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E"/> class.</summary>
        public Codec_Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCodec<global::CalsaBex.DomainServices.HistoricalTimelineEventWriteModel>>(this, codecProvider);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            _codec_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7.WriteField(ref writer, 0, _type_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7, instance.arg0);
        }
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TInput>(ref global::Orleans.Serialization.Buffers.Reader<TInput> reader, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E instance)
        {
            uint fieldId = 0;
            var header = default(global::Orleans.Serialization.WireProtocol.Field);
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += header.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.arg0 = _codec_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            if (value is null)
            {
                global::Orleans.Serialization.Codecs.ReferenceCodec.WriteNullReference(ref writer, fieldIdDelta);
            }
            else
            {
                global::Orleans.Serialization.Codecs.ReferenceCodec.MarkValueField(writer.Session);
                writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
                this.Serialize(ref writer, value);
                writer.WriteEndObject();
            }
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E ReadValue<TInput>(ref global::Orleans.Serialization.Buffers.Reader<TInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E, TInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            var result = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E();
            global::Orleans.Serialization.Codecs.ReferenceCodec.MarkValueField(reader.Session);
            this.Deserialize(ref reader, result);
            return result;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [ExcludeFromCodeCoverage]
    public sealed class Copier_Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E : global::Orleans.Serialization.Cloning.IDeepCopier<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E>
    {
        private readonly global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.DomainServices.HistoricalTimelineEventWriteModel> _copier_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7;
        /// <summary>Initializes a new instance of the <see cref="Copier_Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E"/> class.</summary>
        public Copier_Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _copier_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.DomainServices.HistoricalTimelineEventWriteModel>>(this, codecProvider);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E DeepCopy(global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            if (original is null) return null;
            return new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_1E21608E()
            {
                arg0 = _copier_List_HistoricalTimelineEventWriteModel_A31BEC5679A348A7.DeepCopy(original.arg0, context)
            };
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("FieldDeclaration", "SA1313:Parameter names should begin with lower-case letter", Justification = "Generated Code")]
    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "Generated Code")]
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [SuppressMessage("Usage", "CA2225: Operator overloads have named alternates", Justification = "Generated code")]
    [ExcludeFromCodeCoverage]
    public sealed class Codec_Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67 : global::Orleans.Serialization.Codecs.IFieldCodec<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67>
    {
        private readonly global::OrleansCodeGen.CalsaBex.DomainServices.Codec_HistoricalTimelineEventWriteModel _codec_HistoricalTimelineEventWriteModel_0683C8F29D84CB16;
        private readonly global::System.Type _codecFieldType = typeof(global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67);
        private readonly global::System.Type _type_HistoricalTimelineEventWriteModel_0683C8F29D84CB16 = typeof(global::CalsaBex.DomainServices.HistoricalTimelineEventWriteModel);
        /// <summary>Initializes a new instance of the <see cref="Codec_Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67"/> class.</summary>
        public Codec_Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_HistoricalTimelineEventWriteModel_0683C8F29D84CB16 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.DomainServices.Codec_HistoricalTimelineEventWriteModel>(this, codecProvider);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67 instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            _codec_HistoricalTimelineEventWriteModel_0683C8F29D84CB16.WriteField(ref writer, 0, _type_HistoricalTimelineEventWriteModel_0683C8F29D84CB16, instance.arg0);
        }
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TInput>(ref global::Orleans.Serialization.Buffers.Reader<TInput> reader, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67 instance)
        {
            uint fieldId = 0;
            var header = default(global::Orleans.Serialization.WireProtocol.Field);
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += header.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.arg0 = _codec_HistoricalTimelineEventWriteModel_0683C8F29D84CB16.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67 value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            if (value is null)
            {
                global::Orleans.Serialization.Codecs.ReferenceCodec.WriteNullReference(ref writer, fieldIdDelta);
            }
            else
            {
                global::Orleans.Serialization.Codecs.ReferenceCodec.MarkValueField(writer.Session);
                writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
                this.Serialize(ref writer, value);
                writer.WriteEndObject();
            }
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67 ReadValue<TInput>(ref global::Orleans.Serialization.Buffers.Reader<TInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67, TInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            var result = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67();
            global::Orleans.Serialization.Codecs.ReferenceCodec.MarkValueField(reader.Session);
            this.Deserialize(ref reader, result);
            return result;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [ExcludeFromCodeCoverage]
    public sealed class Copier_Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67 : global::Orleans.Serialization.Cloning.IDeepCopier<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67>
    {
        private readonly global::OrleansCodeGen.CalsaBex.DomainServices.Copier_HistoricalTimelineEventWriteModel _copier_HistoricalTimelineEventWriteModel_0683C8F29D84CB16;
        /// <summary>Initializes a new instance of the <see cref="Copier_Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67"/> class.</summary>
        public Copier_Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _copier_HistoricalTimelineEventWriteModel_0683C8F29D84CB16 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.DomainServices.Copier_HistoricalTimelineEventWriteModel>(this, codecProvider);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67 DeepCopy(global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67 original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            if (original is null) return null;
            return new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_654FBB67()
            {
                arg0 = _copier_HistoricalTimelineEventWriteModel_0683C8F29D84CB16.DeepCopy(original.arg0, context)
            };
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("FieldDeclaration", "SA1313:Parameter names should begin with lower-case letter", Justification = "Generated Code")]
    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "Generated Code")]
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [SuppressMessage("Usage", "CA2225: Operator overloads have named alternates", Justification = "Generated code")]
    [ExcludeFromCodeCoverage]
    public sealed class Codec_Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A : global::Orleans.Serialization.Codecs.IFieldCodec<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A>
    {
        private readonly global::OrleansCodeGen.CalsaBex.DomainServices.Codec_HistoricalTimelineQuery _codec_HistoricalTimelineQuery_EBB14BAA8327DFE8;
        private readonly global::System.Type _codecFieldType = typeof(global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A);
        private readonly global::System.Type _type_HistoricalTimelineQuery_EBB14BAA8327DFE8 = typeof(global::CalsaBex.DomainServices.HistoricalTimelineQuery);
        /// <summary>Initializes a new instance of the <see cref="Codec_Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A"/> class.</summary>
        public Codec_Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_HistoricalTimelineQuery_EBB14BAA8327DFE8 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.DomainServices.Codec_HistoricalTimelineQuery>(this, codecProvider);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            _codec_HistoricalTimelineQuery_EBB14BAA8327DFE8.WriteField(ref writer, 0, _type_HistoricalTimelineQuery_EBB14BAA8327DFE8, instance.arg0);
        }
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TInput>(ref global::Orleans.Serialization.Buffers.Reader<TInput> reader, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A instance)
        {
            uint fieldId = 0;
            var header = default(global::Orleans.Serialization.WireProtocol.Field);
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += header.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.arg0 = _codec_HistoricalTimelineQuery_EBB14BAA8327DFE8.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            if (value is null)
            {
                global::Orleans.Serialization.Codecs.ReferenceCodec.WriteNullReference(ref writer, fieldIdDelta);
            }
            else
            {
                global::Orleans.Serialization.Codecs.ReferenceCodec.MarkValueField(writer.Session);
                writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
                this.Serialize(ref writer, value);
                writer.WriteEndObject();
            }
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A ReadValue<TInput>(ref global::Orleans.Serialization.Buffers.Reader<TInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A, TInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            var result = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A();
            global::Orleans.Serialization.Codecs.ReferenceCodec.MarkValueField(reader.Session);
            this.Deserialize(ref reader, result);
            return result;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [ExcludeFromCodeCoverage]
    public sealed class Copier_Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A : global::Orleans.Serialization.Cloning.IDeepCopier<global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A>
    {
        private readonly global::OrleansCodeGen.CalsaBex.DomainServices.Copier_HistoricalTimelineQuery _copier_HistoricalTimelineQuery_EBB14BAA8327DFE8;
        /// <summary>Initializes a new instance of the <see cref="Copier_Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A"/> class.</summary>
        public Copier_Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _copier_HistoricalTimelineQuery_EBB14BAA8327DFE8 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.DomainServices.Copier_HistoricalTimelineQuery>(this, codecProvider);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A DeepCopy(global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            if (original is null) return null;
            return new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHistoricalTimelineGrain_GrainReference_734E0D8A()
            {
                arg0 = _copier_HistoricalTimelineQuery_EBB14BAA8327DFE8.DeepCopy(original.arg0, context)
            };
        }
    }
}
#pragma warning restore 1591, 16000, 162, 219, 414
