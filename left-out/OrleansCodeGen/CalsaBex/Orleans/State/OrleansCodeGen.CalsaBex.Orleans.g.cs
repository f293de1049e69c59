namespace OrleansCodeGen.CalsaBex.Orleans.State
{
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0"), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Codec_DailyAchievementPendingRewardGrantState : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState>
    {
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState);

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 0U, instance.RewardId);
            global::Orleans.Serialization.Codecs.Int64Codec.WriteField(ref writer, 1U, instance.Amount);
            global::Orleans.Serialization.Codecs.DateTimeCodec.WriteField(ref writer, 1U, instance.OccurredAtUtc);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1U, instance.SourceCategory);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState instance)
        {
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field header = default;
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += header.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.RewardId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                instance.Amount = global::Orleans.Serialization.Codecs.Int64Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 2)
            {
                instance.OccurredAtUtc = global::Orleans.Serialization.Codecs.DateTimeCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 3)
            {
                instance.SourceCategory = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            writer.WriteStartObject(fieldIdDelta, expectedType, this._codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState, TReaderInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            var result = new global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState();
            global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
            this.Deserialize(ref reader, result);
            return result;
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0"), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Copier_DailyAchievementPendingRewardGrantState : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState>
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState DeepCopy(global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            if (context.TryGetCopy<global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState>(original, out var result)) return result;
            result = new global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState();
            context.RecordCopy(original, result);
            result.RewardId = original.RewardId;
            result.Amount = original.Amount;
            result.OccurredAtUtc = original.OccurredAtUtc;
            result.SourceCategory = original.SourceCategory;
            return result;
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0"), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class Activator_DailyAchievementPendingRewardGrantState : global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState>
    {
        public global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState Create()
        {
            return new global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState();
        }
    }
} // OrleansCodeGen.PCode.Orleans.State

namespace OrleansCodeGen.CalsaBex.Orleans.State
{
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0"), global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Codec_DailyAchievementState : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.Orleans.State.DailyAchievementState>
    {
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<string, global::CalsaBex.Orleans.State.DailyAchievementBucketState> _codec_Dictionary_String_DailyAchievementBucketState_D9F9BC5997E4900F;
        private readonly global::Orleans.Serialization.Codecs.HashSetCodec<string> _codec_HashSet_String_D18AD11B4E451C52;
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<string, string> _codec_Dictionary_String_String_9E46B25FC6F82EA1;
        private readonly global::Orleans.Serialization.Codecs.NullableCodec<global::System.DateTime> _codec_Nullable_DateTime_903F50C765EE9502;
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<string, global::System.Collections.Generic.HashSet<string>> _codec_Dictionary_String_HashSet_String_E08F6BED4C8094FB;
        private readonly global::OrleansCodeGen.CalsaBex.Orleans.Codec_DailyAchievementNotification _codec_DailyAchievementNotification_57728DCF51956007;
        private readonly global::Orleans.Serialization.Codecs.ListCodec<global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState> _codec_List_DailyAchievementPendingGlobalForwardState_953EAD81EB080050;
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<string, global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState> _codec_Dictionary_String_DailyAchievementPendingRewardGrantState_7F6132E2E1977EB4;
        private readonly global::Orleans.Serialization.Codecs.DictionaryCodec<string, int> _codec_Dictionary_String_Int32_E64FA6551E5F7FB4;
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.Orleans.State.DailyAchievementState);
        private readonly global::System.Type _type_Dictionary_String_DailyAchievementBucketState_D9F9BC5997E4900F = typeof(global::System.Collections.Generic.Dictionary<string, global::CalsaBex.Orleans.State.DailyAchievementBucketState>);
        private readonly global::System.Type _type_HashSet_String_D18AD11B4E451C52 = typeof(global::System.Collections.Generic.HashSet<string>);
        private readonly global::System.Type _type_Dictionary_String_String_9E46B25FC6F82EA1 = typeof(global::System.Collections.Generic.Dictionary<string, string>);
        private readonly global::System.Type _type_Nullable_DateTime_903F50C765EE9502 = typeof(global::System.Nullable<global::System.DateTime>);
        private readonly global::System.Type _type_Dictionary_String_HashSet_String_E08F6BED4C8094FB = typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.HashSet<string>>);
        private readonly global::System.Type _type_DailyAchievementNotification_57728DCF51956007 = typeof(global::CalsaBex.Orleans.DailyAchievementNotification);
        private readonly global::System.Type _type_List_DailyAchievementPendingGlobalForwardState_953EAD81EB080050 = typeof(global::System.Collections.Generic.List<global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState>);
        private readonly global::System.Type _type_Dictionary_String_DailyAchievementPendingRewardGrantState_7F6132E2E1977EB4 = typeof(global::System.Collections.Generic.Dictionary<string, global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState>);
        private readonly global::System.Type _type_Dictionary_String_Int32_E64FA6551E5F7FB4 = typeof(global::System.Collections.Generic.Dictionary<string, int>);

        public Codec_DailyAchievementState(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            this._codec_Dictionary_String_DailyAchievementBucketState_D9F9BC5997E4900F = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<string, global::CalsaBex.Orleans.State.DailyAchievementBucketState>>(this, codecProvider);
            this._codec_HashSet_String_D18AD11B4E451C52 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.HashSetCodec<string>>(this, codecProvider);
            this._codec_Dictionary_String_String_9E46B25FC6F82EA1 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<string, string>>(this, codecProvider);
            this._codec_Nullable_DateTime_903F50C765EE9502 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.NullableCodec<global::System.DateTime>>(this, codecProvider);
            this._codec_Dictionary_String_HashSet_String_E08F6BED4C8094FB = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<string, global::System.Collections.Generic.HashSet<string>>>(this, codecProvider);
            this._codec_DailyAchievementNotification_57728DCF51956007 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.Orleans.Codec_DailyAchievementNotification>(this, codecProvider);
            this._codec_List_DailyAchievementPendingGlobalForwardState_953EAD81EB080050 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCodec<global::CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState>>(this, codecProvider);
            this._codec_Dictionary_String_DailyAchievementPendingRewardGrantState_7F6132E2E1977EB4 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<string, global::CalsaBex.Orleans.State.DailyAchievementPendingRewardGrantState>>(this, codecProvider);
            this._codec_Dictionary_String_Int32_E64FA6551E5F7FB4 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.DictionaryCodec<string, int>>(this, codecProvider);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::CalsaBex.Orleans.State.DailyAchievementState instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 0U, instance.UserId);
            this._codec_Nullable_DateTime_903F50C765EE9502.WriteField(ref writer, 1U, this._type_Nullable_DateTime_903F50C765EE9502, instance.CycleStartedAtUtc);
            this._codec_Nullable_DateTime_903F50C765EE9502.WriteField(ref writer, 1U, this._type_Nullable_DateTime_903F50C765EE9502, instance.LastSeenAtUtc);
            this._codec_Nullable_DateTime_903F50C765EE9502.WriteField(ref writer, 1U, this._type_Nullable_DateTime_903F50C765EE9502, instance.UpdatedAtUtc);
            this._codec_Dictionary_String_DailyAchievementBucketState_D9F9BC5997E4900F.WriteField(ref writer, 1U, this._type_Dictionary_String_DailyAchievementBucketState_D9F9BC5997E4900F, instance.Buckets);
            this._codec_HashSet_String_D18AD11B4E451C52.WriteField(ref writer, 1U, this._type_HashSet_String_D18AD11B4E451C52, instance.ProcessedSourceKeys);
            this._codec_DailyAchievementNotification_57728DCF51956007.WriteField(ref writer, 1U, this._type_DailyAchievementNotification_57728DCF51956007, instance.LatestNotification);
            global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1U, instance.LastOnlineGrowthNotificationIdentity);
            this._codec_Dictionary_String_DailyAchievementPendingRewardGrantState_7F6132E2E1977EB4.WriteField(ref writer, 1U, this._type_Dictionary_String_DailyAchievementPendingRewardGrantState_7F6132E2E1977EB4, instance.PendingRewardGrants);
            this._codec_Dictionary_String_Int32_E64FA6551E5F7FB4.WriteField(ref writer, 1U, this._type_Dictionary_String_Int32_E64FA6551E5F7FB4, instance.SessionLifecycleStages);
            this._codec_HashSet_String_D18AD11B4E451C52.WriteField(ref writer, 1U, this._type_HashSet_String_D18AD11B4E451C52, instance.CompletedFullCycleSessionIds);
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 1U, instance.CurrentConcurrentSessions);
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, 1U, instance.PeakConcurrentSessions);
            this._codec_DailyAchievementNotification_57728DCF51956007.WriteField(ref writer, 1U, this._type_DailyAchievementNotification_57728DCF51956007, instance.LatestAchievementNotification);
            this._codec_Dictionary_String_HashSet_String_E08F6BED4C8094FB.WriteField(ref writer, 1U, this._type_Dictionary_String_HashSet_String_E08F6BED4C8094FB, instance.DistinctSourceValues);
            this._codec_Dictionary_String_String_9E46B25FC6F82EA1.WriteField(ref writer, 1U, this._type_Dictionary_String_String_9E46B25FC6F82EA1, instance.CompletionContexts);
            this._codec_HashSet_String_D18AD11B4E451C52.WriteField(ref writer, 1U, this._type_HashSet_String_D18AD11B4E451C52, instance.ForwardedDerivedGlobalSignals);
            this._codec_List_DailyAchievementPendingGlobalForwardState_953EAD81EB080050.WriteField(ref writer, 1U, this._type_List_DailyAchievementPendingGlobalForwardState_953EAD81EB080050, instance.PendingGlobalForwards);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::CalsaBex.Orleans.State.DailyAchievementState instance)
        {
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field header = default;
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            if (header.IsEndBaseOrEndObject)
            {
                return;
            }

            fieldId += header.FieldIdDelta;
            if (fieldId == 0)
            {
                instance.UserId = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 1)
            {
                instance.CycleStartedAtUtc = this._codec_Nullable_DateTime_903F50C765EE9502.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 2)
            {
                instance.LastSeenAtUtc = this._codec_Nullable_DateTime_903F50C765EE9502.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 3)
            {
                instance.UpdatedAtUtc = this._codec_Nullable_DateTime_903F50C765EE9502.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 4)
            {
                instance.Buckets = this._codec_Dictionary_String_DailyAchievementBucketState_D9F9BC5997E4900F.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 5)
            {
                instance.ProcessedSourceKeys = this._codec_HashSet_String_D18AD11B4E451C52.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 6)
            {
                instance.LatestNotification = this._codec_DailyAchievementNotification_57728DCF51956007.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 7)
            {
                instance.LastOnlineGrowthNotificationIdentity = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 8)
            {
                instance.PendingRewardGrants = this._codec_Dictionary_String_DailyAchievementPendingRewardGrantState_7F6132E2E1977EB4.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 9)
            {
                instance.SessionLifecycleStages = this._codec_Dictionary_String_Int32_E64FA6551E5F7FB4.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 10)
            {
                instance.CompletedFullCycleSessionIds = this._codec_HashSet_String_D18AD11B4E451C52.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 11)
            {
                instance.CurrentConcurrentSessions = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 12)
            {
                instance.PeakConcurrentSessions = global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 13)
            {
                instance.LatestAchievementNotification = this._codec_DailyAchievementNotification_57728DCF51956007.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 14)
            {
                instance.DistinctSourceValues = this._codec_Dictionary_String_HashSet_String_E08F6BED4C8094FB.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 15)
            {
                instance.CompletionContexts = this._codec_Dictionary_String_String_9E46B25FC6F82EA1.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 16)
            {
                instance.ForwardedDerivedGlobalSignals = this._codec_HashSet_String_D18AD11B4E451C52.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                if (header.IsEndBaseOrEndObject)
                {
                    return;
                }

                fieldId += header.FieldIdDelta;
            }

            if (fieldId == 17)
            {
                instance.PendingGlobalForwards = this._codec_List_DailyAchievementPendingGlobalForwardState_953EAD81EB080050.ReadValue(ref reader, header);
                global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            }

            global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.Orleans.State.DailyAchievementState value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
            {
                return;
            }

            writer.WriteStartObject(fieldIdDelta, expectedType, this._codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.Orleans.State.DailyAchievementState ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            if (field.IsReference)
            {
                return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::CalsaBex.Orleans.State.DailyAchievementState, TReaderInput>(ref reader, field);
            }

            field.EnsureWireTypeTagDelimited();
            var result = new global::CalsaBex.Orleans.State.DailyAchievementState();
            global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
            this.Deserialize(ref reader, result);
            return result;
        }
    }
} // OrleansCodeGen.PCode.Orleans.State
