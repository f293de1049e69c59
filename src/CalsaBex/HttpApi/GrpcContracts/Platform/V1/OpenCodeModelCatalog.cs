using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;

namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1;

[DebuggerDisplay("{ToString(),nq}")]
public sealed class OpenCodeModelCatalogEntryDto : IMessage<OpenCodeModelCatalogEntryDto>, IBufferMessage
{
    private static readonly MessageParser<OpenCodeModelCatalogEntryDto> _parser =
        new(() => new OpenCodeModelCatalogEntryDto());

    private UnknownFieldSet _unknownFields;

    public const int ProviderIdFieldNumber = 1;
    public const int ModelIdFieldNumber = 2;
    public const int QualifiedModelIdFieldNumber = 3;

    private string providerId_ = "";
    private string modelId_ = "";
    private string qualifiedModelId_ = "";

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<OpenCodeModelCatalogEntryDto> Parser => _parser;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => SystemReflection.Descriptor.MessageTypes[25];

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public OpenCodeModelCatalogEntryDto()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public OpenCodeModelCatalogEntryDto(OpenCodeModelCatalogEntryDto other) : this()
    {
        providerId_ = other.providerId_;
        modelId_ = other.modelId_;
        qualifiedModelId_ = other.qualifiedModelId_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public OpenCodeModelCatalogEntryDto Clone()
    {
        return new OpenCodeModelCatalogEntryDto(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string ProviderId
    {
        get => providerId_;
        set => providerId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string ModelId
    {
        get => modelId_;
        set => modelId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string QualifiedModelId
    {
        get => qualifiedModelId_;
        set => qualifiedModelId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as OpenCodeModelCatalogEntryDto);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(OpenCodeModelCatalogEntryDto other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (ProviderId != other.ProviderId) return false;
        if (ModelId != other.ModelId) return false;
        if (QualifiedModelId != other.QualifiedModelId) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (ProviderId.Length != 0) hash ^= ProviderId.GetHashCode();
        if (ModelId.Length != 0) hash ^= ModelId.GetHashCode();
        if (QualifiedModelId.Length != 0) hash ^= QualifiedModelId.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (ProviderId.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(ProviderId);
        }

        if (ModelId.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(ModelId);
        }

        if (QualifiedModelId.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(QualifiedModelId);
        }

        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (ProviderId.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(ProviderId);
        }

        if (ModelId.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(ModelId);
        }

        if (QualifiedModelId.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(QualifiedModelId);
        }

        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(OpenCodeModelCatalogEntryDto other)
    {
        if (other == null)
        {
            return;
        }

        if (other.ProviderId.Length != 0)
        {
            ProviderId = other.ProviderId;
        }

        if (other.ModelId.Length != 0)
        {
            ModelId = other.ModelId;
        }

        if (other.QualifiedModelId.Length != 0)
        {
            QualifiedModelId = other.QualifiedModelId;
        }

        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                return;
            }

            switch (tag)
            {
                case 10:
                    ProviderId = input.ReadString();
                    break;
                case 18:
                    ModelId = input.ReadString();
                    break;
                case 26:
                    QualifiedModelId = input.ReadString();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}

[DebuggerDisplay("{ToString(),nq}")]
public sealed class OpenCodeModelCatalogStatusDto : IMessage<OpenCodeModelCatalogStatusDto>, IBufferMessage
{
    private static readonly MessageParser<OpenCodeModelCatalogStatusDto> _parser =
        new(() => new OpenCodeModelCatalogStatusDto());

    private static readonly FieldCodec<OpenCodeModelCatalogEntryDto> _repeated_entries_codec =
        FieldCodec.ForMessage(10, OpenCodeModelCatalogEntryDto.Parser);

    private static readonly string LastErrorDefaultValue = "";
    private static readonly int RefreshDurationMsDefaultValue = 0;

    private UnknownFieldSet _unknownFields;
    private int _hasBits0;

    public const int EntriesFieldNumber = 1;
    public const int LastAttemptedAtFieldNumber = 2;
    public const int LastSuccessfulRefreshAtFieldNumber = 3;
    public const int IsStaleFieldNumber = 4;
    public const int SourceFieldNumber = 5;
    public const int LastErrorFieldNumber = 6;
    public const int RefreshDurationMsFieldNumber = 7;

    private readonly RepeatedField<OpenCodeModelCatalogEntryDto> entries_ = new();
    private Timestamp lastAttemptedAt_;
    private Timestamp lastSuccessfulRefreshAt_;
    private bool isStale_;
    private string source_ = "";
    private string lastError_;
    private int refreshDurationMs_;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<OpenCodeModelCatalogStatusDto> Parser => _parser;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => SystemReflection.Descriptor.MessageTypes[26];

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public OpenCodeModelCatalogStatusDto()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public OpenCodeModelCatalogStatusDto(OpenCodeModelCatalogStatusDto other) : this()
    {
        _hasBits0 = other._hasBits0;
        entries_ = other.entries_.Clone();
        lastAttemptedAt_ = other.lastAttemptedAt_ != null ? other.lastAttemptedAt_.Clone() : null;
        lastSuccessfulRefreshAt_ = other.lastSuccessfulRefreshAt_ != null ? other.lastSuccessfulRefreshAt_.Clone() : null;
        isStale_ = other.isStale_;
        source_ = other.source_;
        lastError_ = other.lastError_;
        refreshDurationMs_ = other.refreshDurationMs_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public OpenCodeModelCatalogStatusDto Clone()
    {
        return new OpenCodeModelCatalogStatusDto(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public RepeatedField<OpenCodeModelCatalogEntryDto> Entries => entries_;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Timestamp LastAttemptedAt
    {
        get => lastAttemptedAt_;
        set => lastAttemptedAt_ = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Timestamp LastSuccessfulRefreshAt
    {
        get => lastSuccessfulRefreshAt_;
        set => lastSuccessfulRefreshAt_ = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool IsStale
    {
        get => isStale_;
        set => isStale_ = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string Source
    {
        get => source_;
        set => source_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string LastError
    {
        get => lastError_ ?? LastErrorDefaultValue;
        set => lastError_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasLastError => lastError_ != null;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void ClearLastError()
    {
        lastError_ = null;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int RefreshDurationMs
    {
        get
        {
            if ((_hasBits0 & 1) != 0)
            {
                return refreshDurationMs_;
            }

            return RefreshDurationMsDefaultValue;
        }
        set
        {
            _hasBits0 |= 1;
            refreshDurationMs_ = value;
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasRefreshDurationMs => (_hasBits0 & 1) != 0;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void ClearRefreshDurationMs()
    {
        _hasBits0 &= ~1;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as OpenCodeModelCatalogStatusDto);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(OpenCodeModelCatalogStatusDto other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (!entries_.Equals(other.entries_)) return false;
        if (!Equals(LastAttemptedAt, other.LastAttemptedAt)) return false;
        if (!Equals(LastSuccessfulRefreshAt, other.LastSuccessfulRefreshAt)) return false;
        if (IsStale != other.IsStale) return false;
        if (Source != other.Source) return false;
        if (LastError != other.LastError) return false;
        if (RefreshDurationMs != other.RefreshDurationMs) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        hash ^= entries_.GetHashCode();
        if (lastAttemptedAt_ != null) hash ^= LastAttemptedAt.GetHashCode();
        if (lastSuccessfulRefreshAt_ != null) hash ^= LastSuccessfulRefreshAt.GetHashCode();
        if (IsStale) hash ^= IsStale.GetHashCode();
        if (Source.Length != 0) hash ^= Source.GetHashCode();
        if (HasLastError) hash ^= LastError.GetHashCode();
        if (HasRefreshDurationMs) hash ^= RefreshDurationMs.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        entries_.WriteTo(ref output, _repeated_entries_codec);
        if (lastAttemptedAt_ != null)
        {
            output.WriteRawTag(18);
            output.WriteMessage(LastAttemptedAt);
        }

        if (lastSuccessfulRefreshAt_ != null)
        {
            output.WriteRawTag(26);
            output.WriteMessage(LastSuccessfulRefreshAt);
        }

        if (IsStale)
        {
            output.WriteRawTag(32);
            output.WriteBool(IsStale);
        }

        if (Source.Length != 0)
        {
            output.WriteRawTag(42);
            output.WriteString(Source);
        }

        if (HasLastError)
        {
            output.WriteRawTag(50);
            output.WriteString(LastError);
        }

        if (HasRefreshDurationMs)
        {
            output.WriteRawTag(56);
            output.WriteInt32(RefreshDurationMs);
        }

        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        size += entries_.CalculateSize(_repeated_entries_codec);
        if (lastAttemptedAt_ != null)
        {
            size += 1 + CodedOutputStream.ComputeMessageSize(LastAttemptedAt);
        }

        if (lastSuccessfulRefreshAt_ != null)
        {
            size += 1 + CodedOutputStream.ComputeMessageSize(LastSuccessfulRefreshAt);
        }

        if (IsStale)
        {
            size += 1 + 1;
        }

        if (Source.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(Source);
        }

        if (HasLastError)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(LastError);
        }

        if (HasRefreshDurationMs)
        {
            size += 1 + CodedOutputStream.ComputeInt32Size(RefreshDurationMs);
        }

        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(OpenCodeModelCatalogStatusDto other)
    {
        if (other == null)
        {
            return;
        }

        entries_.Add(other.entries_);
        if (other.lastAttemptedAt_ != null)
        {
            if (lastAttemptedAt_ == null)
            {
                LastAttemptedAt = new Timestamp();
            }

            LastAttemptedAt.MergeFrom(other.LastAttemptedAt);
        }

        if (other.lastSuccessfulRefreshAt_ != null)
        {
            if (lastSuccessfulRefreshAt_ == null)
            {
                LastSuccessfulRefreshAt = new Timestamp();
            }

            LastSuccessfulRefreshAt.MergeFrom(other.LastSuccessfulRefreshAt);
        }

        if (other.IsStale)
        {
            IsStale = other.IsStale;
        }

        if (other.Source.Length != 0)
        {
            Source = other.Source;
        }

        if (other.HasLastError)
        {
            LastError = other.LastError;
        }

        if (other.HasRefreshDurationMs)
        {
            RefreshDurationMs = other.RefreshDurationMs;
        }

        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                return;
            }

            switch (tag)
            {
                case 10:
                    entries_.AddEntriesFrom(ref input, _repeated_entries_codec);
                    break;
                case 18:
                    if (lastAttemptedAt_ == null)
                    {
                        LastAttemptedAt = new Timestamp();
                    }

                    input.ReadMessage(LastAttemptedAt);
                    break;
                case 26:
                    if (lastSuccessfulRefreshAt_ == null)
                    {
                        LastSuccessfulRefreshAt = new Timestamp();
                    }

                    input.ReadMessage(LastSuccessfulRefreshAt);
                    break;
                case 32:
                    IsStale = input.ReadBool();
                    break;
                case 42:
                    Source = input.ReadString();
                    break;
                case 50:
                    LastError = input.ReadString();
                    break;
                case 56:
                    RefreshDurationMs = input.ReadInt32();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
