/*
 * Holds one installation-state record, a Host-prefixed second set of the same flags and strings,
 * and override details, and reads and writes it in the protobuf binary wire format through the
 * Google.Protobuf message interfaces. Fields use three kinds of presence: plain fields that count
 * as absent while at their default, optional bools whose presence lives in bits of _hasBits0, and
 * optional strings plus the Timestamp, which count as present when non-null. Equals, GetHashCode,
 * InternalWriteTo, CalculateSize and both MergeFrom paths all apply these same presence tests, so
 * a new field needs the matching test in each. Parsing goes through Parser or
 * MergeFrom(CodedInputStream), which reach InternalMergeFrom, and writing goes through WriteTo,
 * which reaches InternalWriteTo.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;

namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1;

/// <summary>
/// The debugger shows the JSON string from ToString, without surrounding quotes because of nq.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class DlcInstallationStateDto : IMessage<DlcInstallationStateDto>, IEquatable<DlcInstallationStateDto>, IDeepCloneable<DlcInstallationStateDto>, IBufferMessage
{
    /// <summary>
    /// Each wire tag used below is the field number shifted left three bits plus a wire type, e.g.
    /// field 1 as a string gives (1 &lt;&lt; 3) | 2 = 10, and field 3 as a bool gives (3 &lt;&lt;
    /// 3) | 0 = 24.
    /// </summary>
    public const int DlcIdFieldNumber = 1;
    public const int DisplayNameFieldNumber = 2;
    public const int IsInstalledFieldNumber = 3;
    public const int IsEnabledFieldNumber = 4;
    public const int IsVerifiedFieldNumber = 5;
    public const int IsActiveFieldNumber = 6;
    public const int StatusFieldNumber = 7;
    public const int LifecycleStateFieldNumber = 8;
    public const int FailureReasonFieldNumber = 9;
    public const int HostIsInstalledFieldNumber = 10;
    public const int HostIsEnabledFieldNumber = 11;
    public const int HostIsVerifiedFieldNumber = 12;
    public const int HostIsActiveFieldNumber = 13;
    public const int HostStatusFieldNumber = 14;
    public const int HostLifecycleStateFieldNumber = 15;
    public const int HostFailureReasonFieldNumber = 16;
    public const int DisableOverrideAppliedFieldNumber = 17;
    public const int OverrideSourceFieldNumber = 18;
    public const int OverrideUpdatedAtUtcFieldNumber = 19;

    /// <summary>
    /// The factory gives each parse a fresh, empty instance to fill.
    /// </summary>
    private static readonly MessageParser<DlcInstallationStateDto> _parser = new(() => new DlcInstallationStateDto());

    /// <summary>
    /// Only the explicitly optional fields (6 and 9 to 18) have these defaults, which their getters
    /// return while the field is unset.
    /// </summary>
    private static readonly bool IsActiveDefaultValue = false;
    private static readonly string FailureReasonDefaultValue = "";
    private static readonly bool HostIsInstalledDefaultValue = false;
    private static readonly bool HostIsEnabledDefaultValue = false;
    private static readonly bool HostIsVerifiedDefaultValue = false;
    private static readonly bool HostIsActiveDefaultValue = false;
    private static readonly string HostStatusDefaultValue = "";
    private static readonly string HostLifecycleStateDefaultValue = "";
    private static readonly string HostFailureReasonDefaultValue = "";
    private static readonly bool DisableOverrideAppliedDefaultValue = false;
    private static readonly string OverrideSourceDefaultValue = "";

    /// <summary>
    /// Holds fields read from the wire whose tags this class does not recognize, so they are
    /// written back out; it stays null until one is seen.
    /// </summary>
    private UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits for the six optional bools: 1 IsActive, 2 HostIsInstalled, 4 HostIsEnabled, 8
    /// HostIsVerified, 16 HostIsActive, 32 DisableOverrideApplied.
    /// </summary>
    private int _hasBits0;

    /// <summary>
    /// Plain fields start at their default and cannot become null, since their setters reject null;
    /// at the default they are left off the wire.
    /// </summary>
    private string dlcId_ = "";
    private string displayName_ = "";
    private bool isInstalled_;
    private bool isEnabled_;
    private bool isVerified_;
    private bool isActive_;
    private string status_ = "";
    private string lifecycleState_ = "";
    /// <summary>
    /// Optional strings start as null, which marks them unset; their getters substitute the default
    /// value.
    /// </summary>
    private string failureReason_;
    private bool hostIsInstalled_;
    private bool hostIsEnabled_;
    private bool hostIsVerified_;
    private bool hostIsActive_;
    private string hostStatus_;
    private string hostLifecycleState_;
    private string hostFailureReason_;
    private bool disableOverrideApplied_;
    private string overrideSource_;
    /// <summary>
    /// Null means no timestamp was set or read; writing, sizing and hashing all test this field
    /// directly.
    /// </summary>
    private Timestamp overrideUpdatedAtUtc_;

    public DlcInstallationStateDto()
    {
    }

    /// <summary>
    /// Strings are immutable, so sharing them is harmless, but the Timestamp and unknown field set
    /// are cloned so later merges into the copy leave the source untouched.
    /// </summary>
    public DlcInstallationStateDto(DlcInstallationStateDto other) : this()
    {
        // Copying the whole bit set carries over which optional bools are present, along with any
        // values hidden behind cleared bits.
        _hasBits0 = other._hasBits0;
        dlcId_ = other.dlcId_;
        displayName_ = other.displayName_;
        isInstalled_ = other.isInstalled_;
        isEnabled_ = other.isEnabled_;
        isVerified_ = other.isVerified_;
        isActive_ = other.isActive_;
        status_ = other.status_;
        lifecycleState_ = other.lifecycleState_;
        failureReason_ = other.failureReason_;
        hostIsInstalled_ = other.hostIsInstalled_;
        hostIsEnabled_ = other.hostIsEnabled_;
        hostIsVerified_ = other.hostIsVerified_;
        hostIsActive_ = other.hostIsActive_;
        hostStatus_ = other.hostStatus_;
        hostLifecycleState_ = other.hostLifecycleState_;
        hostFailureReason_ = other.hostFailureReason_;
        disableOverrideApplied_ = other.disableOverrideApplied_;
        overrideSource_ = other.overrideSource_;
        overrideUpdatedAtUtc_ = other.overrideUpdatedAtUtc_ != null ? other.overrideUpdatedAtUtc_.Clone() : null;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public static MessageParser<DlcInstallationStateDto> Parser => _parser;

    /// <summary>
    /// Looks up the schema description by its index in the message list of
    /// DiagnosticsReflection.Descriptor; JsonFormatter in ToString works from this descriptor.
    /// </summary>
    public static MessageDescriptor Descriptor => DiagnosticsReflection.Descriptor.MessageTypes[24];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public string DlcId
    {
        get => dlcId_;
        // CheckNotNull throws ArgumentNullException for null, which is why the Length checks
        // elsewhere never meet a null plain string.
        set => dlcId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public string DisplayName
    {
        get => displayName_;
        set => displayName_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public bool IsInstalled
    {
        get => isInstalled_;
        set => isInstalled_ = value;
    }

    public bool IsEnabled
    {
        get => isEnabled_;
        set => isEnabled_ = value;
    }

    public bool IsVerified
    {
        get => isVerified_;
        set => isVerified_ = value;
    }

    public bool IsActive
    {
        // The stored value is returned only while bit 1 is set; after ClearIsActive the old value
        // stays in isActive_ but the getter returns IsActiveDefaultValue.
        get => (_hasBits0 & 1) != 0 ? isActive_ : IsActiveDefaultValue;
        set
        {
            // Setting, even to false, marks presence, so an explicit false is written to the wire
            // while an unset value is not.
            _hasBits0 |= 1;
            isActive_ = value;
        }
    }

    public bool HasIsActive => (_hasBits0 & 1) != 0;

    public void ClearIsActive()
    {
        // Clears only this bit, e.g. _hasBits0 0b100001 becomes 0b100000, leaving the other
        // optional bools present.
        _hasBits0 &= ~1;
    }

    public string Status
    {
        get => status_;
        set => status_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public string LifecycleState
    {
        get => lifecycleState_;
        set => lifecycleState_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public string FailureReason
    {
        // Null means unset, and the getter hides it behind FailureReasonDefaultValue, so
        // HasFailureReason is the only way to tell unset from set to the default.
        get => failureReason_ ?? FailureReasonDefaultValue;
        set => failureReason_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public bool HasFailureReason => failureReason_ != null;

    public void ClearFailureReason()
    {
        // Resetting to null is the whole clear; optional strings have no presence bit.
        failureReason_ = null;
    }

    public bool HostIsInstalled
    {
        // Same scheme as IsActive, using bit 2.
        get => (_hasBits0 & 2) != 0 ? hostIsInstalled_ : HostIsInstalledDefaultValue;
        set
        {
            _hasBits0 |= 2;
            hostIsInstalled_ = value;
        }
    }

    public bool HasHostIsInstalled => (_hasBits0 & 2) != 0;

    public void ClearHostIsInstalled()
    {
        _hasBits0 &= ~2;
    }

    public bool HostIsEnabled
    {
        // Same scheme as IsActive, using bit 4.
        get => (_hasBits0 & 4) != 0 ? hostIsEnabled_ : HostIsEnabledDefaultValue;
        set
        {
            _hasBits0 |= 4;
            hostIsEnabled_ = value;
        }
    }

    public bool HasHostIsEnabled => (_hasBits0 & 4) != 0;

    public void ClearHostIsEnabled()
    {
        _hasBits0 &= ~4;
    }

    public bool HostIsVerified
    {
        // Same scheme as IsActive, using bit 8.
        get => (_hasBits0 & 8) != 0 ? hostIsVerified_ : HostIsVerifiedDefaultValue;
        set
        {
            _hasBits0 |= 8;
            hostIsVerified_ = value;
        }
    }

    public bool HasHostIsVerified => (_hasBits0 & 8) != 0;

    public void ClearHostIsVerified()
    {
        _hasBits0 &= ~8;
    }

    public bool HostIsActive
    {
        // Same scheme as IsActive, using bit 16.
        get => (_hasBits0 & 16) != 0 ? hostIsActive_ : HostIsActiveDefaultValue;
        set
        {
            _hasBits0 |= 16;
            hostIsActive_ = value;
        }
    }

    public bool HasHostIsActive => (_hasBits0 & 16) != 0;

    public void ClearHostIsActive()
    {
        _hasBits0 &= ~16;
    }

    public string HostStatus
    {
        // Same null-means-unset scheme as FailureReason.
        get => hostStatus_ ?? HostStatusDefaultValue;
        set => hostStatus_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public bool HasHostStatus => hostStatus_ != null;

    public void ClearHostStatus()
    {
        hostStatus_ = null;
    }

    public string HostLifecycleState
    {
        get => hostLifecycleState_ ?? HostLifecycleStateDefaultValue;
        set => hostLifecycleState_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public bool HasHostLifecycleState => hostLifecycleState_ != null;

    public void ClearHostLifecycleState()
    {
        hostLifecycleState_ = null;
    }

    public string HostFailureReason
    {
        get => hostFailureReason_ ?? HostFailureReasonDefaultValue;
        set => hostFailureReason_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public bool HasHostFailureReason => hostFailureReason_ != null;

    public void ClearHostFailureReason()
    {
        hostFailureReason_ = null;
    }

    public bool DisableOverrideApplied
    {
        // Same scheme as IsActive, using bit 32.
        get => (_hasBits0 & 32) != 0 ? disableOverrideApplied_ : DisableOverrideAppliedDefaultValue;
        set
        {
            _hasBits0 |= 32;
            disableOverrideApplied_ = value;
        }
    }

    public bool HasDisableOverrideApplied => (_hasBits0 & 32) != 0;

    public void ClearDisableOverrideApplied()
    {
        _hasBits0 &= ~32;
    }

    public string OverrideSource
    {
        get => overrideSource_ ?? OverrideSourceDefaultValue;
        set => overrideSource_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public bool HasOverrideSource => overrideSource_ != null;

    public void ClearOverrideSource()
    {
        overrideSource_ = null;
    }

    public Timestamp OverrideUpdatedAtUtc
    {
        get => overrideUpdatedAtUtc_;
        // Unlike the string setters there is no null check: assigning null removes the timestamp,
        // which is then skipped by writing, sizing and hashing.
        set => overrideUpdatedAtUtc_ = value;
    }

    public DlcInstallationStateDto Clone()
    {
        // Produces a deep copy through the copy constructor.
        return new DlcInstallationStateDto(this);
    }

    public override bool Equals(object other)
    {
        // Anything that is not this type, including null, fails the as cast and reaches the typed
        // overload as null, which returns false.
        return Equals(other as DlcInstallationStateDto);
    }

    public bool Equals(DlcInstallationStateDto other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        // Compares through the getters, so an unset optional field equals one set to its default,
        // e.g. HasIsActive false on one side and IsActive = false on the other compare equal; the
        // Timestamp and unknown fields compare through their own Equals.
        return DlcId == other.DlcId
            && DisplayName == other.DisplayName
            && IsInstalled == other.IsInstalled
            && IsEnabled == other.IsEnabled
            && IsVerified == other.IsVerified
            && IsActive == other.IsActive
            && Status == other.Status
            && LifecycleState == other.LifecycleState
            && FailureReason == other.FailureReason
            && HostIsInstalled == other.HostIsInstalled
            && HostIsEnabled == other.HostIsEnabled
            && HostIsVerified == other.HostIsVerified
            && HostIsActive == other.HostIsActive
            && HostStatus == other.HostStatus
            && HostLifecycleState == other.HostLifecycleState
            && HostFailureReason == other.HostFailureReason
            && DisableOverrideApplied == other.DisableOverrideApplied
            && OverrideSource == other.OverrideSource
            && object.Equals(OverrideUpdatedAtUtc, other.OverrideUpdatedAtUtc)
            && object.Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        // Starts at 1 and XORs in the hash of each field under the same tests InternalWriteTo
        // uses; a true bool XORs in 1 and false XORs in 0, so with only IsInstalled true the
        // result is 1 ^ 1 = 0.
        int hash = 1;
        if (DlcId.Length != 0) hash ^= DlcId.GetHashCode();
        if (DisplayName.Length != 0) hash ^= DisplayName.GetHashCode();
        if (IsInstalled) hash ^= IsInstalled.GetHashCode();
        if (IsEnabled) hash ^= IsEnabled.GetHashCode();
        if (IsVerified) hash ^= IsVerified.GetHashCode();
        if (HasIsActive) hash ^= IsActive.GetHashCode();
        if (Status.Length != 0) hash ^= Status.GetHashCode();
        if (LifecycleState.Length != 0) hash ^= LifecycleState.GetHashCode();
        if (HasFailureReason) hash ^= FailureReason.GetHashCode();
        if (HasHostIsInstalled) hash ^= HostIsInstalled.GetHashCode();
        if (HasHostIsEnabled) hash ^= HostIsEnabled.GetHashCode();
        if (HasHostIsVerified) hash ^= HostIsVerified.GetHashCode();
        if (HasHostIsActive) hash ^= HostIsActive.GetHashCode();
        if (HasHostStatus) hash ^= HostStatus.GetHashCode();
        if (HasHostLifecycleState) hash ^= HostLifecycleState.GetHashCode();
        if (HasHostFailureReason) hash ^= HostFailureReason.GetHashCode();
        if (HasDisableOverrideApplied) hash ^= DisableOverrideApplied.GetHashCode();
        if (HasOverrideSource) hash ^= OverrideSource.GetHashCode();
        if (overrideUpdatedAtUtc_ != null) hash ^= OverrideUpdatedAtUtc.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString()
    {
        // Renders the message as JSON for diagnostics; DebuggerDisplay shows this text.
        return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
        // WriteRawMessage passes a WriteContext back into InternalWriteTo, which does the
        // encoding.
        output.WriteRawMessage(this);
    }

    /// <summary>
    /// Writes fields in field-number order as tag bytes then value, skipping absent ones; these
    /// tests must match CalculateSize, since an enclosing message writes the computed size as this
    /// message's length prefix.
    /// </summary>
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (DlcId.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(DlcId);
        }

        if (DisplayName.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(DisplayName);
        }

        if (IsInstalled)
        {
            // Plain bools are written only when true, so false never appears on the wire.
            output.WriteRawTag(24);
            output.WriteBool(IsInstalled);
        }

        if (IsEnabled)
        {
            output.WriteRawTag(32);
            output.WriteBool(IsEnabled);
        }

        if (IsVerified)
        {
            output.WriteRawTag(40);
            output.WriteBool(IsVerified);
        }

        // Optional bools are written whenever present, so an explicit false goes out as tag 48
        // followed by value 0.
        if (HasIsActive)
        {
            output.WriteRawTag(48);
            output.WriteBool(IsActive);
        }

        if (Status.Length != 0)
        {
            output.WriteRawTag(58);
            output.WriteString(Status);
        }

        if (LifecycleState.Length != 0)
        {
            output.WriteRawTag(66);
            output.WriteString(LifecycleState);
        }

        if (HasFailureReason)
        {
            output.WriteRawTag(74);
            output.WriteString(FailureReason);
        }

        if (HasHostIsInstalled)
        {
            output.WriteRawTag(80);
            output.WriteBool(HostIsInstalled);
        }

        if (HasHostIsEnabled)
        {
            output.WriteRawTag(88);
            output.WriteBool(HostIsEnabled);
        }

        if (HasHostIsVerified)
        {
            output.WriteRawTag(96);
            output.WriteBool(HostIsVerified);
        }

        if (HasHostIsActive)
        {
            output.WriteRawTag(104);
            output.WriteBool(HostIsActive);
        }

        if (HasHostStatus)
        {
            output.WriteRawTag(114);
            output.WriteString(HostStatus);
        }

        if (HasHostLifecycleState)
        {
            output.WriteRawTag(122);
            output.WriteString(HostLifecycleState);
        }

        if (HasHostFailureReason)
        {
            // Field 16 gives (16 << 3) | 2 = 130, which needs two varint bytes: the low seven bits
            // with the continuation bit give 130, and the remaining 130 >> 7 = 1 follows.
            output.WriteRawTag(130, 1);
            output.WriteString(HostFailureReason);
        }

        if (HasDisableOverrideApplied)
        {
            // 136 = (17 << 3) | 0, also encoded in two bytes.
            output.WriteRawTag(136, 1);
            output.WriteBool(DisableOverrideApplied);
        }

        if (HasOverrideSource)
        {
            output.WriteRawTag(146, 1);
            output.WriteString(OverrideSource);
        }

        if (overrideUpdatedAtUtc_ != null)
        {
            // 154 = (19 << 3) | 2; WriteMessage writes the Timestamp's length before its bytes.
            output.WriteRawTag(154, 1);
            output.WriteMessage(OverrideUpdatedAtUtc);
        }

        // Unknown fields go last so bytes this class did not recognize survive a read-write round
        // trip.
        _unknownFields?.WriteTo(ref output);
    }

    public int CalculateSize()
    {
        // Counts the bytes InternalWriteTo emits: a bool is 1 tag byte plus 1 value byte, fields
        // 16 to 19 need 2 tag bytes so DisableOverrideApplied costs 3, and the string and message
        // sizes include their length prefix, e.g. DlcId "abc" costs 1 + 1 + 3 = 5.
        int size = 0;
        if (DlcId.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(DlcId);
        if (DisplayName.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(DisplayName);
        if (IsInstalled) size += 2;
        if (IsEnabled) size += 2;
        if (IsVerified) size += 2;
        if (HasIsActive) size += 2;
        if (Status.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Status);
        if (LifecycleState.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(LifecycleState);
        if (HasFailureReason) size += 1 + CodedOutputStream.ComputeStringSize(FailureReason);
        if (HasHostIsInstalled) size += 2;
        if (HasHostIsEnabled) size += 2;
        if (HasHostIsVerified) size += 2;
        if (HasHostIsActive) size += 2;
        if (HasHostStatus) size += 1 + CodedOutputStream.ComputeStringSize(HostStatus);
        if (HasHostLifecycleState) size += 1 + CodedOutputStream.ComputeStringSize(HostLifecycleState);
        if (HasHostFailureReason) size += 2 + CodedOutputStream.ComputeStringSize(HostFailureReason);
        if (HasDisableOverrideApplied) size += 3;
        if (HasOverrideSource) size += 2 + CodedOutputStream.ComputeStringSize(OverrideSource);
        if (overrideUpdatedAtUtc_ != null) size += 2 + CodedOutputStream.ComputeMessageSize(OverrideUpdatedAtUtc);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    public void MergeFrom(DlcInstallationStateDto other)
    {
        // A null source is ignored rather than rejected.
        if (other == null)
        {
            return;
        }

        // Copies only what the source would write, so merging never resets a value here to its
        // default; e.g. if other.IsInstalled is false, this IsInstalled keeps its current value.
        if (other.DlcId.Length != 0) DlcId = other.DlcId;
        if (other.DisplayName.Length != 0) DisplayName = other.DisplayName;
        if (other.IsInstalled) IsInstalled = other.IsInstalled;
        if (other.IsEnabled) IsEnabled = other.IsEnabled;
        if (other.IsVerified) IsVerified = other.IsVerified;
        // Going through the setter also sets this object's presence bit.
        if (other.HasIsActive) IsActive = other.IsActive;
        if (other.Status.Length != 0) Status = other.Status;
        if (other.LifecycleState.Length != 0) LifecycleState = other.LifecycleState;
        if (other.HasFailureReason) FailureReason = other.FailureReason;
        if (other.HasHostIsInstalled) HostIsInstalled = other.HostIsInstalled;
        if (other.HasHostIsEnabled) HostIsEnabled = other.HostIsEnabled;
        if (other.HasHostIsVerified) HostIsVerified = other.HostIsVerified;
        if (other.HasHostIsActive) HostIsActive = other.HostIsActive;
        if (other.HasHostStatus) HostStatus = other.HostStatus;
        if (other.HasHostLifecycleState) HostLifecycleState = other.HostLifecycleState;
        if (other.HasHostFailureReason) HostFailureReason = other.HostFailureReason;
        if (other.HasDisableOverrideApplied) DisableOverrideApplied = other.DisableOverrideApplied;
        if (other.HasOverrideSource) OverrideSource = other.OverrideSource;

        // The source Timestamp is merged into this one, creating an empty one first if needed, so
        // the two messages never share an instance.
        if (other.overrideUpdatedAtUtc_ != null)
        {
            if (overrideUpdatedAtUtc_ == null)
            {
                OverrideUpdatedAtUtc = new Timestamp();
            }

            OverrideUpdatedAtUtc.MergeFrom(other.OverrideUpdatedAtUtc);
        }

        // Combines both unknown field sets rather than keeping only one side.
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        // ReadRawMessage calls into InternalMergeFrom; fields read are merged over current values,
        // so fields missing from the input keep what this instance already held.
        input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 at the end of the input or of the enclosing length-limited message,
        // which ends the loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 marks the end of a group, so returning here lets this message be read
            // when it is nested in a group.
            if ((tag & 7) == 4)
            {
                return;
            }

            // Cases match the whole tag, field number and wire type together, so a known field
            // arriving with an unexpected wire type falls to default.
            switch (tag)
            {
                case 10:
                    DlcId = input.ReadString();
                    break;
                case 18:
                    DisplayName = input.ReadString();
                    break;
                case 24:
                    IsInstalled = input.ReadBool();
                    break;
                case 32:
                    IsEnabled = input.ReadBool();
                    break;
                case 40:
                    IsVerified = input.ReadBool();
                    break;
                case 48:
                    // Assigning through the property sets the presence bit, so a false read from
                    // the wire still counts as present.
                    IsActive = input.ReadBool();
                    break;
                case 58:
                    Status = input.ReadString();
                    break;
                case 66:
                    LifecycleState = input.ReadString();
                    break;
                case 74:
                    FailureReason = input.ReadString();
                    break;
                case 80:
                    HostIsInstalled = input.ReadBool();
                    break;
                case 88:
                    HostIsEnabled = input.ReadBool();
                    break;
                case 96:
                    HostIsVerified = input.ReadBool();
                    break;
                case 104:
                    HostIsActive = input.ReadBool();
                    break;
                case 114:
                    HostStatus = input.ReadString();
                    break;
                case 122:
                    HostLifecycleState = input.ReadString();
                    break;
                // ReadTag decodes the two-byte varint back into the single value 130.
                case 130:
                    HostFailureReason = input.ReadString();
                    break;
                case 136:
                    DisableOverrideApplied = input.ReadBool();
                    break;
                case 146:
                    OverrideSource = input.ReadString();
                    break;
                case 154:
                    // A repeated field 19 merges into the Timestamp already read rather than
                    // replacing it.
                    if (overrideUpdatedAtUtc_ == null)
                    {
                        OverrideUpdatedAtUtc = new Timestamp();
                    }

                    input.ReadMessage(OverrideUpdatedAtUtc);
                    break;
                default:
                    // Unrecognized tags, including known numbers with another wire type, are kept
                    // with their payload so WriteTo reproduces them.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
