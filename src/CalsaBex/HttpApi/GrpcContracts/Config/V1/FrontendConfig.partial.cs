/*
 * Three protobuf message classes that turn config values into the protobuf binary format and back,
 * using Google.Protobuf's buffer-based read and write hooks. The first holds a flag, a string, one
 * nested policy message and two string-keyed maps of policy messages; the other two hold only
 * scalar and string fields. Each class keeps its write, size, merge and parse paths in step: a
 * field is written and sized only when it differs from its default, and parsing reads the same
 * tags back. Unknown fields met while parsing are stored and written out again after the known
 * fields, so data from newer senders survives a round trip.
 */
using System;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace CalsaBex.HttpApi.GrpcContracts.Config.V1;

/// <summary>
/// Field 3 is a nested message tracked by null rather than by value, so an absent policy and an
/// empty one are told apart on the wire. The two maps are separate fields (4 and 5) that share the
/// same key and value codecs.
/// </summary>
public sealed class FrontendConfigProviderErrorAutoRetryDto : IMessage<FrontendConfigProviderErrorAutoRetryDto>, IMessage, IEquatable<FrontendConfigProviderErrorAutoRetryDto>, IDeepCloneable<FrontendConfigProviderErrorAutoRetryDto>, IBufferMessage
{
    /// <summary>
    /// Shared parser that builds a fresh instance and then merges the input into it, so parsing
    /// never starts from a reused object.
    /// </summary>
    private static readonly MessageParser<FrontendConfigProviderErrorAutoRetryDto> _parser = new(() => new FrontendConfigProviderErrorAutoRetryDto());

    /// <summary>
    /// Map entries are encoded as small messages: key as field 1 (tag 10 = 1&lt;&lt;3|2), value as
    /// field 2 (tag 18 = 2&lt;&lt;3|2), and each entry under map field 4 (tag 34 = 4&lt;&lt;3|2).
    /// </summary>
    private static readonly MapField<string, FrontendConfigProviderErrorAutoRetryPolicyDto>.Codec _map_cliOverrides_codec
        = new(FieldCodec.ForString(10, ""), FieldCodec.ForMessage(18, FrontendConfigProviderErrorAutoRetryPolicyDto.Parser), 34);

    /// <summary>
    /// Same entry layout as the map above, but entries go under field 5, tag 42 = 5&lt;&lt;3|2,
    /// which must match the case 42 branch in InternalMergeFrom.
    /// </summary>
    private static readonly MapField<string, FrontendConfigProviderErrorAutoRetryPolicyDto>.Codec _map_retiredCliOverrides_codec
        = new(FieldCodec.ForString(10, ""), FieldCodec.ForMessage(18, FrontendConfigProviderErrorAutoRetryPolicyDto.Parser), 42);

    public const int EnabledFieldNumber = 1;
    public const int StrategyFieldNumber = 2;
    public const int DefaultPolicyFieldNumber = 3;
    public const int CliOverridesFieldNumber = 4;
    public const int RetiredCliOverridesFieldNumber = 5;

    /// <summary>
    /// Stays null until a tag this class does not handle is parsed or merged in; every consumer
    /// checks for null first.
    /// </summary>
    private UnknownFieldSet _unknownFields;
    private bool enabled_;
    private string strategy_ = "";
    private FrontendConfigProviderErrorAutoRetryPolicyDto defaultPolicy_;
    /// <summary>
    /// Readonly and exposed only through the getter, so callers change entries in place rather than
    /// replacing the map.
    /// </summary>
    private readonly MapField<string, FrontendConfigProviderErrorAutoRetryPolicyDto> cliOverrides_ = new();
    private readonly MapField<string, FrontendConfigProviderErrorAutoRetryPolicyDto> retiredCliOverrides_ = new();

    public static MessageParser<FrontendConfigProviderErrorAutoRetryDto> Parser => _parser;

    /// <summary>
    /// Looked up by position in the reflection descriptor's message list, so the index must stay in
    /// step with that list's order.
    /// </summary>
    public static MessageDescriptor Descriptor => FrontendConfigReflection.Descriptor.MessageTypes[27];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public FrontendConfigProviderErrorAutoRetryDto()
    {
    }

    /// <summary>
    /// Copy constructor behind Clone: scalars and strings are copied by value, the nested policy
    /// and both maps via their own Clone, and unknown fields via UnknownFieldSet.Clone, so the copy
    /// does not share the nested policy object or either map instance with the source.
    /// </summary>
    public FrontendConfigProviderErrorAutoRetryDto(FrontendConfigProviderErrorAutoRetryDto other) : this()
    {
        enabled_ = other.enabled_;
        strategy_ = other.strategy_;
        defaultPolicy_ = other.defaultPolicy_ != null ? other.defaultPolicy_.Clone() : null;
        cliOverrides_ = other.cliOverrides_.Clone();
        retiredCliOverrides_ = other.retiredCliOverrides_.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public FrontendConfigProviderErrorAutoRetryDto Clone() => new(this);

    public bool Enabled
    {
        get { return enabled_; }
        set { enabled_ = value; }
    }

    public string Strategy
    {
        get { return strategy_; }
        set
        {
            // Null is rejected with ArgumentNullException; the empty string is the "not set" value
            // and is what gets skipped on write.
            strategy_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    public FrontendConfigProviderErrorAutoRetryPolicyDto DefaultPolicy
    {
        get { return defaultPolicy_; }
        set
        {
            defaultPolicy_ = value;
        }
    }

    public MapField<string, FrontendConfigProviderErrorAutoRetryPolicyDto> CliOverrides => cliOverrides_;
    public MapField<string, FrontendConfigProviderErrorAutoRetryPolicyDto> RetiredCliOverrides => retiredCliOverrides_;

    public override bool Equals(object other) => Equals(other as FrontendConfigProviderErrorAutoRetryDto);

    public bool Equals(FrontendConfigProviderErrorAutoRetryDto other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (Enabled != other.Enabled) return false;
        if (Strategy != other.Strategy) return false;
        // object.Equals handles the case where either side has no policy: two nulls are equal, and
        // null against a present policy is unequal.
        if (!object.Equals(DefaultPolicy, other.DefaultPolicy)) return false;
        if (!CliOverrides.Equals(other.CliOverrides)) return false;
        if (!RetiredCliOverrides.Equals(other.RetiredCliOverrides)) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// XORs into a seed of 1, mixing in scalar fields only when they differ from their defaults, so
    /// a default-valued field leaves the hash unchanged.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = 1;
        if (Enabled != false) hash ^= Enabled.GetHashCode();
        if (Strategy.Length != 0) hash ^= Strategy.GetHashCode();
        if (defaultPolicy_ != null) hash ^= DefaultPolicy.GetHashCode();
        hash ^= CliOverrides.GetHashCode();
        hash ^= RetiredCliOverrides.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    /// <summary>
    /// Public entry point; the library calls back into InternalWriteTo with a WriteContext over the
    /// stream.
    /// </summary>
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    /// <summary>
    /// Fields are written in field-number order and defaults are skipped. For example, Enabled=true
    /// with an empty Strategy and no policy writes tag 8 and a single bool byte, then only map
    /// entries and any unknown fields.
    /// </summary>
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Enabled != false)
        {
            output.WriteRawTag(8);
            output.WriteBool(Enabled);
        }
        if (Strategy.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(Strategy);
        }
        if (defaultPolicy_ != null)
        {
            output.WriteRawTag(26);
            output.WriteMessage(DefaultPolicy);
        }
        // Each map entry is written as its own tag-34 record; an empty map writes nothing.
        cliOverrides_.WriteTo(ref output, _map_cliOverrides_codec);
        retiredCliOverrides_.WriteTo(ref output, _map_retiredCliOverrides_codec);
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    /// <summary>
    /// Must give the exact byte count InternalWriteTo produces, so every condition here mirrors a
    /// condition there.
    /// </summary>
    public int CalculateSize()
    {
        var size = 0;
        if (Enabled != false)
        {
            // One byte for tag 8 plus one byte for the bool varint.
            size += 1 + 1;
        }
        if (Strategy.Length != 0)
        {
            // One tag byte plus the string's length prefix and UTF-8 bytes, both counted by
            // ComputeStringSize.
            size += 1 + CodedOutputStream.ComputeStringSize(Strategy);
        }
        if (defaultPolicy_ != null)
        {
            size += 1 + CodedOutputStream.ComputeMessageSize(DefaultPolicy);
        }
        size += cliOverrides_.CalculateSize(_map_cliOverrides_codec);
        size += retiredCliOverrides_.CalculateSize(_map_retiredCliOverrides_codec);
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    /// <summary>
    /// Merge follows proto3 rules: a default value in the source never overwrites this instance.
    /// Merging Enabled=false onto Enabled=true leaves true, and an empty Strategy leaves the
    /// current one in place.
    /// </summary>
    public void MergeFrom(FrontendConfigProviderErrorAutoRetryDto other)
    {
        if (other == null)
        {
            return;
        }
        if (other.Enabled != false)
        {
            Enabled = other.Enabled;
        }
        if (other.Strategy.Length != 0)
        {
            Strategy = other.Strategy;
        }
        // The nested policy is merged field by field rather than replaced; an empty policy is
        // created first when this side has none, so the result is not the source's instance.
        if (other.defaultPolicy_ != null)
        {
            if (defaultPolicy_ == null)
            {
                DefaultPolicy = new FrontendConfigProviderErrorAutoRetryPolicyDto();
            }
            DefaultPolicy.MergeFrom(other.DefaultPolicy);
        }
        // Map entries from the source are added, with the source's value taking over any key both
        // maps hold.
        cliOverrides_.MergeFrom(other.cliOverrides_);
        retiredCliOverrides_.MergeFrom(other.retiredCliOverrides_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    /// <summary>
    /// Reads tags until the end of input (tag 0). Fields that appear more than once follow protobuf
    /// rules: the last scalar or string wins, and the nested message is merged into.
    /// </summary>
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            switch(tag)
            {
                default:
                    // Wire type 4 marks the end of a group, so control returns to the enclosing
                    // parser without consuming more input.
                    if ((tag & 7) == 4)
                    {
                        return;
                    }
                    // Any other tag, including a known field number with an unexpected wire type,
                    // is kept as an unknown field.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                // Tag 8 is field 1 with wire type 0 (varint).
                case 8:
                {
                    Enabled = input.ReadBool();
                    break;
                }
                case 18:
                {
                    Strategy = input.ReadString();
                    break;
                }
                case 26:
                {
                    // Repeated occurrences of field 3 merge into one policy instead of replacing
                    // it, because ReadMessage merges into the existing object.
                    if (defaultPolicy_ == null)
                    {
                        DefaultPolicy = new FrontendConfigProviderErrorAutoRetryPolicyDto();
                    }
                    input.ReadMessage(DefaultPolicy);
                    break;
                }
                // Each tag-34 record carries one map entry; when a key repeats in the input, the
                // later entry replaces the earlier one.
                case 34:
                {
                    cliOverrides_.AddEntriesFrom(ref input, _map_cliOverrides_codec);
                    break;
                }
                case 42:
                {
                    retiredCliOverrides_.AddEntriesFrom(ref input, _map_retiredCliOverrides_codec);
                    break;
                }
            }
        }
    }
}

/// <summary>
/// Two-field message with no presence tracking: false and the empty string count as unset and are
/// not written.
/// </summary>
public sealed class FrontendConfigSpeechRecognitionDto : IMessage<FrontendConfigSpeechRecognitionDto>, IMessage, IEquatable<FrontendConfigSpeechRecognitionDto>, IDeepCloneable<FrontendConfigSpeechRecognitionDto>, IBufferMessage
{
    private static readonly MessageParser<FrontendConfigSpeechRecognitionDto> _parser = new(() => new FrontendConfigSpeechRecognitionDto());

    public const int EnabledFieldNumber = 1;
    public const int ProviderFieldNumber = 2;

    private UnknownFieldSet _unknownFields;
    private bool enabled_;
    private string provider_ = "";

    public static MessageParser<FrontendConfigSpeechRecognitionDto> Parser => _parser;

    public static MessageDescriptor Descriptor => FrontendConfigReflection.Descriptor.MessageTypes[28];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public FrontendConfigSpeechRecognitionDto()
    {
    }

    /// <summary>
    /// Copy constructor behind Clone; both fields are value copies, and the unknown field set is
    /// cloned.
    /// </summary>
    public FrontendConfigSpeechRecognitionDto(FrontendConfigSpeechRecognitionDto other) : this()
    {
        enabled_ = other.enabled_;
        provider_ = other.provider_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public FrontendConfigSpeechRecognitionDto Clone() => new(this);

    public bool Enabled
    {
        get { return enabled_; }
        set { enabled_ = value; }
    }

    public string Provider
    {
        get { return provider_; }
        set
        {
            // Null is rejected; clear the field with the empty string, which is also what
            // InternalWriteTo skips.
            provider_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    public override bool Equals(object other) => Equals(other as FrontendConfigSpeechRecognitionDto);

    public bool Equals(FrontendConfigSpeechRecognitionDto other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (Enabled != other.Enabled) return false;
        if (Provider != other.Provider) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        var hash = 1;
        if (Enabled != false) hash ^= Enabled.GetHashCode();
        if (Provider.Length != 0) hash ^= Provider.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    /// <summary>
    /// Writes field 1 as tag 8 and field 2 as tag 18 (2&lt;&lt;3|2), each only when not at its
    /// default.
    /// </summary>
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Enabled != false)
        {
            output.WriteRawTag(8);
            output.WriteBool(Enabled);
        }
        if (Provider.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(Provider);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    /// <summary>
    /// Mirrors InternalWriteTo byte for byte so the sizes agree.
    /// </summary>
    public int CalculateSize()
    {
        var size = 0;
        if (Enabled != false)
        {
            // One tag byte and one varint byte for the bool.
            size += 1 + 1;
        }
        if (Provider.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(Provider);
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    /// <summary>
    /// A source with Enabled false or an empty Provider leaves this instance's values as they are.
    /// </summary>
    public void MergeFrom(FrontendConfigSpeechRecognitionDto other)
    {
        if (other == null)
        {
            return;
        }
        if (other.Enabled != false)
        {
            Enabled = other.Enabled;
        }
        if (other.Provider.Length != 0)
        {
            Provider = other.Provider;
        }
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    /// <summary>
    /// Same loop as the other classes; only tags 8 and 18 are known, and everything else except an
    /// end-group tag is kept as unknown.
    /// </summary>
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            switch(tag)
            {
                default:
                    if ((tag & 7) == 4)
                    {
                        return;
                    }
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                {
                    Enabled = input.ReadBool();
                    break;
                }
                case 18:
                {
                    Provider = input.ReadString();
                    break;
                }
            }
        }
    }
}

/// <summary>
/// Field 3 has explicit presence: it is tracked by null, not by comparing with the empty string, so
/// setting it to the empty string still counts as set and is written.
/// </summary>
public sealed class FrontendConfigStartupSplashDto : IMessage<FrontendConfigStartupSplashDto>, IMessage, IEquatable<FrontendConfigStartupSplashDto>, IDeepCloneable<FrontendConfigStartupSplashDto>, IBufferMessage
{
    private static readonly MessageParser<FrontendConfigStartupSplashDto> _parser = new(() => new FrontendConfigStartupSplashDto());

    /// <summary>
    /// Value the getter returns while the field is unset.
    /// </summary>
    private static readonly string FixedImageKeyDefaultValue = "";

    public const int EnabledFieldNumber = 1;
    public const int SelectionModeFieldNumber = 2;
    public const int FixedImageKeyFieldNumber = 3;

    private UnknownFieldSet _unknownFields;
    private bool enabled_;
    private string selectionMode_ = "";
    /// <summary>
    /// Null means unset; any non-null value, including the empty string, means set.
    /// </summary>
    private string fixedImageKey_;

    public static MessageParser<FrontendConfigStartupSplashDto> Parser => _parser;

    public static MessageDescriptor Descriptor => FrontendConfigReflection.Descriptor.MessageTypes[29];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public FrontendConfigStartupSplashDto()
    {
    }

    /// <summary>
    /// Copy constructor behind Clone; fixedImageKey_ is copied as-is, so a null (unset) key stays
    /// unset in the copy.
    /// </summary>
    public FrontendConfigStartupSplashDto(FrontendConfigStartupSplashDto other) : this()
    {
        enabled_ = other.enabled_;
        selectionMode_ = other.selectionMode_;
        fixedImageKey_ = other.fixedImageKey_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public FrontendConfigStartupSplashDto Clone() => new(this);

    public bool Enabled
    {
        get { return enabled_; }
        set { enabled_ = value; }
    }

    public string SelectionMode
    {
        get { return selectionMode_; }
        set
        {
            selectionMode_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    public string FixedImageKey
    {
        // The getter never returns null, so callers must use HasFixedImageKey to tell an unset key
        // from one that holds the default value.
        get { return fixedImageKey_ ?? FixedImageKeyDefaultValue; }
        set
        {
            fixedImageKey_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
        }
    }

    /// <summary>
    /// True after the setter or a parse of tag 26, false again after ClearFixedImageKey.
    /// </summary>
    public bool HasFixedImageKey => fixedImageKey_ != null;

    /// <summary>
    /// The only way to return the field to unset, because the setter rejects null.
    /// </summary>
    public void ClearFixedImageKey()
    {
        fixedImageKey_ = null;
    }

    public override bool Equals(object other) => Equals(other as FrontendConfigStartupSplashDto);

    public bool Equals(FrontendConfigStartupSplashDto other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (Enabled != other.Enabled) return false;
        if (SelectionMode != other.SelectionMode) return false;
        if (FixedImageKey != other.FixedImageKey) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        var hash = 1;
        if (Enabled != false) hash ^= Enabled.GetHashCode();
        if (SelectionMode.Length != 0) hash ^= SelectionMode.GetHashCode();
        // Gated on presence rather than on length, unlike SelectionMode above.
        if (HasFixedImageKey) hash ^= FixedImageKey.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Enabled != false)
        {
            output.WriteRawTag(8);
            output.WriteBool(Enabled);
        }
        if (SelectionMode.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(SelectionMode);
        }
        // Written whenever present, even when the value is empty; that empty value costs two
        // bytes, tag 26 and a zero length.
        if (HasFixedImageKey)
        {
            output.WriteRawTag(26);
            output.WriteString(FixedImageKey);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        var size = 0;
        if (Enabled != false)
        {
            size += 1 + 1;
        }
        if (SelectionMode.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(SelectionMode);
        }
        // Same presence check as InternalWriteTo, so an empty but present key adds its tag byte
        // and a one-byte length.
        if (HasFixedImageKey)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(FixedImageKey);
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    public void MergeFrom(FrontendConfigStartupSplashDto other)
    {
        if (other == null)
        {
            return;
        }
        if (other.Enabled != false)
        {
            Enabled = other.Enabled;
        }
        if (other.SelectionMode.Length != 0)
        {
            SelectionMode = other.SelectionMode;
        }
        // Presence, not content, decides the merge: a source key that was explicitly set to the
        // empty string overwrites this instance's key.
        if (other.HasFixedImageKey)
        {
            FixedImageKey = other.FixedImageKey;
        }
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    /// <summary>
    /// Parses tags 8, 18 and 26; other tags are stored as unknown unless they end a group.
    /// </summary>
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            switch(tag)
            {
                default:
                    if ((tag & 7) == 4)
                    {
                        return;
                    }
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                {
                    Enabled = input.ReadBool();
                    break;
                }
                case 18:
                {
                    SelectionMode = input.ReadString();
                    break;
                }
                // Reading tag 26 sets presence through the setter, so HasFixedImageKey becomes
                // true even for a zero-length string.
                case 26:
                {
                    FixedImageKey = input.ReadString();
                    break;
                }
            }
        }
    }
}
