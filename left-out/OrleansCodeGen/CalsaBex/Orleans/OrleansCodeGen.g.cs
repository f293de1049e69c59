namespace OrleansCodeGen.CalsaBex.Orleans {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public sealed class Codec_SessionState : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Orleans.SessionState>, global::Orleans.Serialization.Codecs.IFieldCodec, global::Orleans.Serialization.Serializers.IBaseCodec<global::CalsaBex.Orleans.SessionState>, global::Orleans.Serialization.Serializers.IBaseCodec
    {
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Orleans.SessionState);
        private readonly global::System.Type _type_WorkspaceArchiveState_BB7108275E65FDF2 = typeof(global::CalsaBex.Orleans.State.WorkspaceArchiveState);
        private readonly global::OrleansCodeGen.CalsaBex.Orleans.State.Codec_WorkspaceArchiveState _codec_WorkspaceArchiveState_BB7108275E65FDF2;
        private readonly global::System.Type _type_CessionId_357F1C4A290408A8 = typeof(global::CalsaBex.Models.CessionId);
        private readonly global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.CessionId> _codec_CessionId_357F1C4A290408A8;
        private readonly global::System.Type _type_Nullable_AIProviderType_6DE14E90DF1DE769 = typeof(global::System.Nullable<global::CalsaBex.Models.AIProviderType>);
        private readonly global::Orleans.Serialization.Codecs.NullableCodec<global::CalsaBex.Models.AIProviderType> _codec_Nullable_AIProviderType_6DE14E90DF1DE769;
        private readonly global::System.Type _type_ChatHeroSummaryDto_15A51B4E80975697 = typeof(global::CalsaBex.Models.ChatHeroSummaryDto);
        private readonly global::OrleansCodeGen.CalsaBex.Models.Codec_ChatHeroSummaryDto _codec_ChatHeroSummaryDto_15A51B4E80975697;
        private readonly global::System.Type _type_HeroSoulSnapshotState_E0296725345502A6 = typeof(global::CalsaBex.Orleans.State.HeroSoulSnapshotState);
        private readonly global::OrleansCodeGen.CalsaBex.Orleans.State.Codec_HeroSoulSnapshotState _codec_HeroSoulSnapshotState_E0296725345502A6;
        private readonly global::System.Type _type_HeroTraitSnapshotState_ECA8910ECFDA090D = typeof(global::CalsaBex.Orleans.State.HeroTraitSnapshotState);
        private readonly global::OrleansCodeGen.CalsaBex.Orleans.State.Codec_HeroTraitSnapshotState _codec_HeroTraitSnapshotState_ECA8910ECFDA090D;
        private readonly global::System.Type _type_ConcurrentQueue_PendingMessage_8AF4817CBDAC4B6C = typeof(global::System.Collections.Concurrent.ConcurrentQueue<global::CalsaBex.Orleans.Models.PendingMessage>);
        private readonly global::Orleans.Serialization.Codecs.IFieldCodec<global::System.Collections.Concurrent.ConcurrentQueue<global::CalsaBex.Orleans.Models.PendingMessage>> _codec_ConcurrentQueue_PendingMessage_8AF4817CBDAC4B6C;
        private readonly global::System.Type _type_Nullable_DateTime_903F50C765EE9502 = typeof(global::System.Nullable<global::System.DateTime>);
        private readonly global::Orleans.Serialization.Codecs.NullableCodec<global::System.DateTime> _codec_Nullable_DateTime_903F50C765EE9502;
        private readonly global::System.Type _type_List_ScheduledMessage_71DFD7E803C7F0A6 = typeof(global::System.Collections.Generic.List<global::CalsaBex.Orleans.Models.ScheduledMessage>);
        private readonly global::Orleans.Serialization.Codecs.ListCodec<global::CalsaBex.Orleans.Models.ScheduledMessage> _codec_List_ScheduledMessage_71DFD7E803C7F0A6;
        private readonly global::System.Type _type_SessionId_52BE09FB66728399 = typeof(global::CalsaBex.Models.SessionId);
        private readonly global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.SessionId> _codec_SessionId_52BE09FB66728399;
        private readonly global::System.Type _type_Dictionary_String_StageExecutorInfo_1C72ADB4AF37579C = typeof(global::System.Collections.Generic.Dictionary<string, global::CalsaBex.Orleans.StageExecutorInfo>);
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<string, global::CalsaBex.Orleans.StageExecutorInfo> _codec_Dictionary_String_StageExecutorInfo_1C72ADB4AF37579C;
        private readonly global::System.Type _type_Dictionary_ProposalStageExecutorKey_StageExecutorInfo_9DC49A4CD139DD7B = typeof(global::System.Collections.Generic.Dictionary<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Orleans.StageExecutorInfo>);
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Orleans.StageExecutorInfo> _codec_Dictionary_ProposalStageExecutorKey_StageExecutorInfo_9DC49A4CD139DD7B;
        private readonly global::System.Type _type_Dictionary_ProposalStageExecutorKey_StageHeroSelectionDto_EBE97CCDE651B688 = typeof(global::System.Collections.Generic.Dictionary<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Models.StageHeroSelectionDto>);
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Models.StageHeroSelectionDto> _codec_Dictionary_ProposalStageExecutorKey_StageHeroSelectionDto_EBE97CCDE651B688;
        private readonly global::System.Type _type_Dictionary_ProposalStageExecutorKey_HeroSoulSnapshotState_C30CA8AF9EEF116B = typeof(global::System.Collections.Generic.Dictionary<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Orleans.State.HeroSoulSnapshotState>);
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Orleans.State.HeroSoulSnapshotState> _codec_Dictionary_ProposalStageExecutorKey_HeroSoulSnapshotState_C30CA8AF9EEF116B;
        private readonly global::System.Type _type_Dictionary_ProposalStageExecutorKey_HeroTraitSnapshotState_FC9139DE84062D60 = typeof(global::System.Collections.Generic.Dictionary<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Orleans.State.HeroTraitSnapshotState>);
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Orleans.State.HeroTraitSnapshotState> _codec_Dictionary_ProposalStageExecutorKey_HeroTraitSnapshotState_FC9139DE84062D60;

        [global::System.Runtime.CompilerServices.UnsafeAccessorAttribute(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Field, Name = "<ArchiveState>k__BackingField")]
        private static extern ref global::CalsaBex.Orleans.State.WorkspaceArchiveState accessField_4(global::CalsaBex.Orleans.SessionState instance);
        [global::System.Runtime.CompilerServices.UnsafeAccessorAttribute(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Field, Name = "<ChatExecutorType>k__BackingField")]
        private static extern ref global::System.Nullable<global::CalsaBex.Models.AIProviderType> accessField_9(global::CalsaBex.Orleans.SessionState instance);
        [global::System.Runtime.CompilerServices.UnsafeAccessorAttribute(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Field, Name = "<RepairAttemptCount>k__BackingField")]
        private static extern ref int accessField_6(global::CalsaBex.Orleans.SessionState instance);
        [global::System.Runtime.CompilerServices.UnsafeAccessorAttribute(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Field, Name = "<StageExecutorMap>k__BackingField")]
        private static extern ref global::System.Collections.Generic.Dictionary<string, global::CalsaBex.Orleans.StageExecutorInfo> accessField_7(global::CalsaBex.Orleans.SessionState instance);

        public Codec_SessionState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            _codec_WorkspaceArchiveState_BB7108275E65FDF2 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.Orleans.State.Codec_WorkspaceArchiveState>(this, codecProvider);
            _codec_CessionId_357F1C4A290408A8 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.CessionId>>(this, codecProvider);
            _codec_Nullable_AIProviderType_6DE14E90DF1DE769 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.NullableCodec<global::CalsaBex.Models.AIProviderType>>(this, codecProvider);
            _codec_ChatHeroSummaryDto_15A51B4E80975697 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.Models.Codec_ChatHeroSummaryDto>(this, codecProvider);
            _codec_HeroSoulSnapshotState_E0296725345502A6 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.Orleans.State.Codec_HeroSoulSnapshotState>(this, codecProvider);
            _codec_HeroTraitSnapshotState_ECA8910ECFDA090D = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.Orleans.State.Codec_HeroTraitSnapshotState>(this, codecProvider);
            _codec_ConcurrentQueue_PendingMessage_8AF4817CBDAC4B6C = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.IFieldCodec<global::System.Collections.Concurrent.ConcurrentQueue<global::CalsaBex.Orleans.Models.PendingMessage>>>(this, codecProvider);
            _codec_Nullable_DateTime_903F50C765EE9502 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.NullableCodec<global::System.DateTime>>(this, codecProvider);
            _codec_List_ScheduledMessage_71DFD7E803C7F0A6 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCodec<global::CalsaBex.Orleans.Models.ScheduledMessage>>(this, codecProvider);
            _codec_SessionId_52BE09FB66728399 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Models.SessionId>>(this, codecProvider);
            _codec_Dictionary_String_StageExecutorInfo_1C72ADB4AF37579C = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<string, global::CalsaBex.Orleans.StageExecutorInfo>>(this, codecProvider);
            _codec_Dictionary_ProposalStageExecutorKey_StageExecutorInfo_9DC49A4CD139DD7B = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Orleans.StageExecutorInfo>>(this, codecProvider);
            _codec_Dictionary_ProposalStageExecutorKey_StageHeroSelectionDto_EBE97CCDE651B688 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Models.StageHeroSelectionDto>>(this, codecProvider);
            _codec_Dictionary_ProposalStageExecutorKey_HeroSoulSnapshotState_C30CA8AF9EEF116B = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Orleans.State.HeroSoulSnapshotState>>(this, codecProvider);
            _codec_Dictionary_ProposalStageExecutorKey_HeroTraitSnapshotState_FC9139DE84062D60 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<global::CalsaBex.Orleans.ProposalStageExecutorKey, global::CalsaBex.Orleans.State.HeroTraitSnapshotState>>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Orleans.SessionState instance) where TBufferWriter: global::System.Buffers.IBufferWriter<byte>
        {
            _codec_SessionId_52BE09FB66728399.WriteField(ref writer, 0, _type_SessionId_52BE09FB66728399, instance.SessionId);
            _codec_CessionId_357F1C4A290408A8.WriteField(ref writer, 1, _type_CessionId_357F1C4A290408A8, instance.CessionId);
            _codec_ConcurrentQueue_PendingMessage_8AF4817CBDAC4B6C.WriteField(ref writer, 1, _type_ConcurrentQueue_PendingMessage_8AF4817CBDAC4B6C, instance.PendingMessages);
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 1, instance.NextBlockOrder);
            _codec_WorkspaceArchiveState_BB7108275E65FDF2.WriteField(ref writer, 1, _type_WorkspaceArchiveState_BB7108275E65FDF2, accessField_4(instance));
            global::Orleans.Serialization.Codecs.BoolCodec.WriteField(ref writer, 1, instance.IsProcessing);
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 1, accessField_6(instance));
            _codec_Dictionary_String_StageExecutorInfo_1C72ADB4AF37579C.WriteField(ref writer, 1, _type_Dictionary_String_StageExecutorInfo_1C72ADB4AF37579C, accessField_7(instance));
            _codec_Dictionary_ProposalStageExecutorKey_StageExecutorInfo_9DC49A4CD139DD7B.WriteField(ref writer, 1, _type_Dictionary_ProposalStageExecutorKey_StageExecutorInfo_9DC49A4CD139DD7B, instance.StageExecutorMapByStageKey);
            _codec_Nullable_AIProviderType_6DE14E90DF1DE769.WriteField(ref writer, 1, _type_Nullable_AIProviderType_6DE14E90DF1DE769, accessField_9(instance));
            _codec_ChatHeroSummaryDto_15A51B4E80975697.WriteField(ref writer, 1, _type_ChatHeroSummaryDto_15A51B4E80975697, instance.ChatHero);
            _codec_Dictionary_ProposalStageExecutorKey_StageHeroSelectionDto_EBE97CCDE651B688.WriteField(ref writer, 1, _type_Dictionary_ProposalStageExecutorKey_StageHeroSelectionDto_EBE97CCDE651B688, instance.StageHeroSelectionMapByStageKey);
            _codec_Nullable_AIProviderType_6DE14E90DF1DE769.WriteField(ref writer, 1, _type_Nullable_AIProviderType_6DE14E90DF1DE769, instance.CurrentExecutorType);
            _codec_HeroSoulSnapshotState_E0296725345502A6.WriteField(ref writer, 1, _type_HeroSoulSnapshotState_E0296725345502A6, instance.ChatHeroSoulSnapshot);
            _codec_Dictionary_ProposalStageExecutorKey_HeroSoulSnapshotState_C30CA8AF9EEF116B.WriteField(ref writer, 1, _type_Dictionary_ProposalStageExecutorKey_HeroSoulSnapshotState_C30CA8AF9EEF116B, instance.StageHeroSoulSnapshotMapByStageKey);
            _codec_HeroTraitSnapshotState_ECA8910ECFDA090D.WriteField(ref writer, 1, _type_HeroTraitSnapshotState_ECA8910ECFDA090D, instance.ChatHeroTraitSnapshot);
            _codec_Dictionary_ProposalStageExecutorKey_HeroTraitSnapshotState_FC9139DE84062D60.WriteField(ref writer, 1, _type_Dictionary_ProposalStageExecutorKey_HeroTraitSnapshotState_FC9139DE84062D60, instance.StageHeroTraitSnapshotMapByStageKey);
            _codec_Nullable_DateTime_903F50C765EE9502.WriteField(ref writer, 1, _type_Nullable_DateTime_903F50C765EE9502, instance.ProcessingStartedAt);
            _codec_List_ScheduledMessage_71DFD7E803C7F0A6.WriteField(ref writer, 1, _type_List_ScheduledMessage_71DFD7E803C7F0A6, instance.ScheduledMessages);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Orleans.SessionState instance)
        {
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field header = new global::Orleans.Serialization.WireProtocol.Field();
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            if (header.IsEndBaseOrEndObject) goto schemaLabel0;
            fieldId += header.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.SessionId = _codec_SessionId_52BE09FB66728399.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                instance.CessionId = _codec_CessionId_357F1C4A290408A8.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 2)
            {
                instance.PendingMessages = _codec_ConcurrentQueue_PendingMessage_8AF4817CBDAC4B6C.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 3)
            {
                instance.NextBlockOrder = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 4)
            {
                accessField_4(instance) = _codec_WorkspaceArchiveState_BB7108275E65FDF2.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 5)
            {
                instance.IsProcessing = global::Orleans.Serialization.Codecs.BoolCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 6)
            {
                accessField_6(instance) = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 7)
            {
                accessField_7(instance) = _codec_Dictionary_String_StageExecutorInfo_1C72ADB4AF37579C.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 8)
            {
                instance.StageExecutorMapByStageKey = _codec_Dictionary_ProposalStageExecutorKey_StageExecutorInfo_9DC49A4CD139DD7B.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 9)
            {
                accessField_9(instance) = _codec_Nullable_AIProviderType_6DE14E90DF1DE769.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 10)
            {
                instance.ChatHero = _codec_ChatHeroSummaryDto_15A51B4E80975697.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 11)
            {
                instance.StageHeroSelectionMapByStageKey = _codec_Dictionary_ProposalStageExecutorKey_StageHeroSelectionDto_EBE97CCDE651B688.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 12)
            {
                instance.CurrentExecutorType = _codec_Nullable_AIProviderType_6DE14E90DF1DE769.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 13)
            {
                instance.ChatHeroSoulSnapshot = _codec_HeroSoulSnapshotState_E0296725345502A6.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 14)
            {
                instance.StageHeroSoulSnapshotMapByStageKey = _codec_Dictionary_ProposalStageExecutorKey_HeroSoulSnapshotState_C30CA8AF9EEF116B.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 15)
            {
                instance.ChatHeroTraitSnapshot = _codec_HeroTraitSnapshotState_ECA8910ECFDA090D.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 16)
            {
                instance.StageHeroTraitSnapshotMapByStageKey = _codec_Dictionary_ProposalStageExecutorKey_HeroTraitSnapshotState_FC9139DE84062D60.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 17)
            {
                instance.ProcessingStartedAt = _codec_Nullable_DateTime_903F50C765EE9502.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject) goto schemaLabel0;
                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 18)
            {
                instance.ScheduledMessages = _codec_List_ScheduledMessage_71DFD7E803C7F0A6.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        schemaLabel0:
            ;
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Orleans.SessionState value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            if (value is null || value.GetType() == typeof(global::CalsaBex.Orleans.SessionState))
            {
                if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value)) return;
                writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
                this.Serialize(ref writer, value);
                writer.WriteEndObject();
            }
            else
            {
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.SerializeUnexpectedType(ref writer, fieldIdDelta, expectedType, value);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.SessionState ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Orleans.SessionState, TReaderInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            System.Type valueType = field.FieldType;

            if (valueType is null || valueType == _codecFieldType)
            {
                var result = new global::CalsaBex.Orleans.SessionState();
                global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
                this.Deserialize(ref reader, result);
                return result;
            }

            return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.DeserializeUnexpectedType<TReaderInput, global::CalsaBex.Orleans.SessionState>(ref reader, ref field);
        }
    }
}
