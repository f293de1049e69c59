#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1;

#region Messages

/// <summary>
///     Concurrency overclock state value.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class ConcurrencyOverclockStateDto : pb::IMessage<ConcurrencyOverclockStateDto>
    , pb::IBufferMessage
{
    private static readonly pb::MessageParser<ConcurrencyOverclockStateDto> _parser = new pb::MessageParser<ConcurrencyOverclockStateDto>(() => new ConcurrencyOverclockStateDto());

    private pb::UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "total_count" field.</summary>
    public const int TotalCountFieldNumber = 1;

    private int totalCount_;

    /// <summary>Field number for the "last_activated_at_utc" field.</summary>
    public const int LastActivatedAtUtcFieldNumber = 2;

    private global::Google.Protobuf.WellKnownTypes.Timestamp lastActivatedAtUtc_;

    /// <summary>Field number for the "active_until_utc" field.</summary>
    public const int ActiveUntilUtcFieldNumber = 3;

    private global::Google.Protobuf.WellKnownTypes.Timestamp activeUntilUtc_;

    /// <summary>Field number for the "cooldown_until_utc" field.</summary>
    public const int CooldownUntilUtcFieldNumber = 4;

    private global::Google.Protobuf.WellKnownTypes.Timestamp cooldownUntilUtc_;

    /// <summary>Field number for the "boost_amount" field.</summary>
    public const int BoostAmountFieldNumber = 5;

    private int boostAmount_;

    /// <summary>Field number for the "is_active" field.</summary>
    public const int IsActiveFieldNumber = 6;

    private bool isActive_;

    /// <summary>Gets a parser for ConcurrencyOverclockStateDto</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ConcurrencyOverclockStateDto> Parser => _parser;

    /// <summary>Gets the reflection descriptor for ConcurrencyOverclockStateDto</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor => global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.DiagnosticsReflection.Descriptor.MessageTypes[22];

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor => Descriptor;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ConcurrencyOverclockStateDto" /> class.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ConcurrencyOverclockStateDto()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ConcurrencyOverclockStateDto" /> class.
    /// </summary>
    /// <param name="other">The message to copy from.</param>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ConcurrencyOverclockStateDto(ConcurrencyOverclockStateDto other) : this()
    {
        totalCount_ = other.totalCount_;
        lastActivatedAtUtc_ = other.lastActivatedAtUtc_ != null ? other.lastActivatedAtUtc_.Clone() : null;
        activeUntilUtc_ = other.activeUntilUtc_ != null ? other.activeUntilUtc_.Clone() : null;
        cooldownUntilUtc_ = other.cooldownUntilUtc_ != null ? other.cooldownUntilUtc_.Clone() : null;
        boostAmount_ = other.boostAmount_;
        isActive_ = other.isActive_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ConcurrencyOverclockStateDto Clone()
    {
        return new ConcurrencyOverclockStateDto(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int TotalCount
    {
        get => totalCount_;
        set => totalCount_ = value;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp LastActivatedAtUtc
    {
        get => lastActivatedAtUtc_;
        set => lastActivatedAtUtc_ = value;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp ActiveUntilUtc
    {
        get => activeUntilUtc_;
        set => activeUntilUtc_ = value;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp CooldownUntilUtc
    {
        get => cooldownUntilUtc_;
        set => cooldownUntilUtc_ = value;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int BoostAmount
    {
        get => boostAmount_;
        set => boostAmount_ = value;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsActive
    {
        get => isActive_;
        set => isActive_ = value;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as ConcurrencyOverclockStateDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ConcurrencyOverclockStateDto other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (TotalCount != other.TotalCount)
        {
            return false;
        }

        if (!Equals(LastActivatedAtUtc, other.LastActivatedAtUtc))
        {
            return false;
        }

        if (!Equals(ActiveUntilUtc, other.ActiveUntilUtc))
        {
            return false;
        }

        if (!Equals(CooldownUntilUtc, other.CooldownUntilUtc))
        {
            return false;
        }

        if (BoostAmount != other.BoostAmount)
        {
            return false;
        }

        if (IsActive != other.IsActive)
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        var hash = 1;
        if (TotalCount != 0)
        {
            hash ^= TotalCount.GetHashCode();
        }

        if (lastActivatedAtUtc_ != null)
        {
            hash ^= LastActivatedAtUtc.GetHashCode();
        }

        if (activeUntilUtc_ != null)
        {
            hash ^= ActiveUntilUtc.GetHashCode();
        }

        if (cooldownUntilUtc_ != null)
        {
            hash ^= CooldownUntilUtc.GetHashCode();
        }

        if (BoostAmount != 0)
        {
            hash ^= BoostAmount.GetHashCode();
        }

        if (IsActive)
        {
            hash ^= IsActive.GetHashCode();
        }

        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
    {
        if (TotalCount != 0)
        {
            output.WriteRawTag(8);
            output.WriteInt32(TotalCount);
        }

        if (lastActivatedAtUtc_ != null)
        {
            output.WriteRawTag(18);
            output.WriteMessage(LastActivatedAtUtc);
        }

        if (activeUntilUtc_ != null)
        {
            output.WriteRawTag(26);
            output.WriteMessage(ActiveUntilUtc);
        }

        if (cooldownUntilUtc_ != null)
        {
            output.WriteRawTag(34);
            output.WriteMessage(CooldownUntilUtc);
        }

        if (BoostAmount != 0)
        {
            output.WriteRawTag(40);
            output.WriteInt32(BoostAmount);
        }

        if (IsActive)
        {
            output.WriteRawTag(48);
            output.WriteBool(IsActive);
        }

        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        var size = 0;
        if (TotalCount != 0)
        {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(TotalCount);
        }

        if (lastActivatedAtUtc_ != null)
        {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastActivatedAtUtc);
        }

        if (activeUntilUtc_ != null)
        {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(ActiveUntilUtc);
        }

        if (cooldownUntilUtc_ != null)
        {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(CooldownUntilUtc);
        }

        if (BoostAmount != 0)
        {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(BoostAmount);
        }

        if (IsActive)
        {
            size += 1 + 1;
        }

        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ConcurrencyOverclockStateDto other)
    {
        if (other == null)
        {
            return;
        }

        if (other.TotalCount != 0)
        {
            TotalCount = other.TotalCount;
        }

        if (other.lastActivatedAtUtc_ != null)
        {
            if (lastActivatedAtUtc_ == null)
            {
                LastActivatedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }

            LastActivatedAtUtc.MergeFrom(other.LastActivatedAtUtc);
        }

        if (other.activeUntilUtc_ != null)
        {
            if (activeUntilUtc_ == null)
            {
                ActiveUntilUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }

            ActiveUntilUtc.MergeFrom(other.ActiveUntilUtc);
        }

        if (other.cooldownUntilUtc_ != null)
        {
            if (cooldownUntilUtc_ == null)
            {
                CooldownUntilUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }

            CooldownUntilUtc.MergeFrom(other.CooldownUntilUtc);
        }

        if (other.BoostAmount != 0)
        {
            BoostAmount = other.BoostAmount;
        }

        if (other.IsActive)
        {
            IsActive = other.IsActive;
        }

        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0u)
        {
            if ((tag & 7u) == 4u)
            {
                // Abort on any end group tag.
                return;
            }

            switch (tag)
            {
                default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                    TotalCount = input.ReadInt32();
                    break;
                case 18:
                    {
                        if (lastActivatedAtUtc_ == null)
                        {
                            LastActivatedAtUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
                        }

                        input.ReadMessage(LastActivatedAtUtc);
                        break;
                    }
                case 26:
                    {
                        if (activeUntilUtc_ == null)
                        {
                            ActiveUntilUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
                        }

                        input.ReadMessage(ActiveUntilUtc);
                        break;
                    }
                case 34:
                    {
                        if (cooldownUntilUtc_ == null)
                        {
                            CooldownUntilUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
                        }

                        input.ReadMessage(CooldownUntilUtc);
                        break;
                    }
                case 40:
                    BoostAmount = input.ReadInt32();
                    break;
                case 48:
                    IsActive = input.ReadBool();
                    break;
            }
        }
    }
}

/// <summary>
///     Concurrency overclock trigger outcome value.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class ConcurrencyOverclockTriggerResultDto : pb::IMessage<ConcurrencyOverclockTriggerResultDto>
    , pb::IBufferMessage
{
    private static readonly pb::MessageParser<ConcurrencyOverclockTriggerResultDto> _parser = new pb::MessageParser<ConcurrencyOverclockTriggerResultDto>(() => new ConcurrencyOverclockTriggerResultDto());

    private pb::UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "activated" field.</summary>
    public const int ActivatedFieldNumber = 1;

    private bool activated_;

    /// <summary>Field number for the "reason_code" field.</summary>
    public const int ReasonCodeFieldNumber = 2;

    private static readonly string ReasonCodeDefaultValue = "";

    private string reasonCode_;

    /// <summary>Field number for the "state" field.</summary>
    public const int StateFieldNumber = 3;

    private global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyOverclockStateDto state_;

    /// <summary>Field number for the "status" field.</summary>
    public const int StatusFieldNumber = 4;

    private global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyStatusDto status_;

    /// <summary>Gets a parser for ConcurrencyOverclockTriggerResultDto</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ConcurrencyOverclockTriggerResultDto> Parser => _parser;

    /// <summary>Gets the reflection descriptor for ConcurrencyOverclockTriggerResultDto</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor => global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.DiagnosticsReflection.Descriptor.MessageTypes[23];

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor => Descriptor;

    /// <summary>
    ///     Initializes a new instance of the
    ///     <see cref="ConcurrencyOverclockTriggerResultDto" />
    ///     class.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ConcurrencyOverclockTriggerResultDto()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the
    ///     <see cref="ConcurrencyOverclockTriggerResultDto" />
    ///     class.
    /// </summary>
    /// <param name="other">The message to copy from.</param>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ConcurrencyOverclockTriggerResultDto(ConcurrencyOverclockTriggerResultDto other) : this()
    {
        activated_ = other.activated_;
        reasonCode_ = other.reasonCode_;
        state_ = other.state_ != null ? other.state_.Clone() : null;
        status_ = other.status_ != null ? other.status_.Clone() : null;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ConcurrencyOverclockTriggerResultDto Clone()
    {
        return new ConcurrencyOverclockTriggerResultDto(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Activated
    {
        get => activated_;
        set => activated_ = value;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ReasonCode
    {
        get => reasonCode_ ?? ReasonCodeDefaultValue;
        set => reasonCode_ = pb::ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    /// <summary>Gets whether the "reason_code" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasReasonCode => reasonCode_ != null;

    /// <summary>Clears the value of the "reason_code" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearReasonCode()
    {
        reasonCode_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyOverclockStateDto State
    {
        get => state_;
        set => state_ = value;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyStatusDto Status
    {
        get => status_;
        set => status_ = value;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as ConcurrencyOverclockTriggerResultDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ConcurrencyOverclockTriggerResultDto other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (Activated != other.Activated)
        {
            return false;
        }

        if (ReasonCode != other.ReasonCode)
        {
            return false;
        }

        if (!Equals(State, other.State))
        {
            return false;
        }

        if (!Equals(Status, other.Status))
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        var hash = 1;
        if (Activated)
        {
            hash ^= Activated.GetHashCode();
        }

        if (HasReasonCode)
        {
            hash ^= ReasonCode.GetHashCode();
        }

        if (state_ != null)
        {
            hash ^= State.GetHashCode();
        }

        if (status_ != null)
        {
            hash ^= Status.GetHashCode();
        }

        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
    {
        if (Activated)
        {
            output.WriteRawTag(8);
            output.WriteBool(Activated);
        }

        if (HasReasonCode)
        {
            output.WriteRawTag(18);
            output.WriteString(ReasonCode);
        }

        if (state_ != null)
        {
            output.WriteRawTag(26);
            output.WriteMessage(State);
        }

        if (status_ != null)
        {
            output.WriteRawTag(34);
            output.WriteMessage(Status);
        }

        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        var size = 0;
        if (Activated)
        {
            size += 1 + 1;
        }

        if (HasReasonCode)
        {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(ReasonCode);
        }

        if (state_ != null)
        {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(State);
        }

        if (status_ != null)
        {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(Status);
        }

        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ConcurrencyOverclockTriggerResultDto other)
    {
        if (other == null)
        {
            return;
        }

        if (other.Activated)
        {
            Activated = other.Activated;
        }

        if (other.HasReasonCode)
        {
            ReasonCode = other.ReasonCode;
        }

        if (other.state_ != null)
        {
            if (state_ == null)
            {
                State = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyOverclockStateDto();
            }

            State.MergeFrom(other.State);
        }

        if (other.status_ != null)
        {
            if (status_ == null)
            {
                Status = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyStatusDto();
            }

            Status.MergeFrom(other.Status);
        }

        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0u)
        {
            if ((tag & 7u) == 4u)
            {
                // Abort on any end group tag.
                return;
            }

            switch (tag)
            {
                default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                    Activated = input.ReadBool();
                    break;
                case 18:
                    ReasonCode = input.ReadString();
                    break;
                case 26:
                    {
                        if (state_ == null)
                        {
                            State = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyOverclockStateDto();
                        }

                        input.ReadMessage(State);
                        break;
                    }
                case 34:
                    {
                        if (status_ == null)
                        {
                            Status = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ConcurrencyStatusDto();
                        }

                        input.ReadMessage(Status);
                        break;
                    }
            }
        }
    }
}

#endregion
#endregion
