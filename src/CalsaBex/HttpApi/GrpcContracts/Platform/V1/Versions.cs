/*
 * Defines two protocol-buffer message classes for version and environment data, each able to parse
 * itself from, and write itself to, the protobuf binary wire format. VersionIndexDto carries an
 * update-time string, a repeated list of VersionIndexEntryDto entries and an optional nested
 * ChannelsDto. EnvironmentCapabilitiesDto carries a platform string, an optional mount path and
 * five optional flags, and tracks which flags are present in a bit mask. Both classes follow the
 * same flow: Parser creates an empty instance, InternalMergeFrom fills it tag by tag,
 * CalculateSize and InternalWriteTo walk the fields in the same order, and any unrecognised fields
 * are carried in _unknownFields so they are written back unchanged.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using global::Google.Protobuf.Reflection;

namespace CalsaBex.HttpApi.GrpcContracts.Platform.V1
{
    /// <summary>
    /// Message holding an update-time string, a list of version entries and an optional channels
    /// message. The list is never null, while channels is null when absent, and every read, write,
    /// merge and equality step branches on that difference.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class VersionIndexDto : global::Google.Protobuf.IMessage<VersionIndexDto>, global::Google.Protobuf.IMessage, global::System.IEquatable<VersionIndexDto>, global::Google.Protobuf.IDeepCloneable<VersionIndexDto>, global::Google.Protobuf.IBufferMessage
    {
        /// <summary>
        /// A single shared parser whose factory returns a fresh empty instance, so each parse
        /// starts from defaults and then merges the incoming bytes into that instance.
        /// </summary>
        private static readonly global::Google.Protobuf.MessageParser<VersionIndexDto> _parser = new global::Google.Protobuf.MessageParser<VersionIndexDto>(() => new VersionIndexDto());
        /// <summary>
        /// Stays null until the parser meets a tag it has no case for. After that it keeps those
        /// fields so that WriteTo, CalculateSize, Equals and GetHashCode all include them.
        /// </summary>
        private global::Google.Protobuf.UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static global::Google.Protobuf.MessageParser<VersionIndexDto> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor {
            // Ties this class to the entry at index 16 of VersionReflection's message type list,
            // so reflection-based tools such as the JSON formatter used by ToString resolve fields
            // through that entry.
            get { return global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.VersionReflection.Descriptor.MessageTypes[16]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor {
            get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public VersionIndexDto()
        {
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public VersionIndexDto(VersionIndexDto other) : this()
        {
            // Strings are immutable, so sharing the reference is enough, but the list and the
            // nested message are cloned so the copy and the original can be changed independently.
            // Channels stays null in the copy when it is null in the original.
            updatedAt_ = other.updatedAt_;
            versions_ = other.versions_.Clone();
            channels_ = other.channels_ != null ? other.channels_.Clone() : null;
            _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public VersionIndexDto Clone()
        {
            return new VersionIndexDto(this);
        }

        /// <summary>Field number for the "updated_at" field.</summary>
        public const int UpdatedAtFieldNumber = 1;

        /// <summary>
        /// Starts as an empty string rather than null, so Length checks elsewhere never need a null
        /// guard. An empty value counts as unset and is never written.
        /// </summary>
        private string updatedAt_ = "";

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string UpdatedAt {
            get { return updatedAt_; }
            set {
                // A null value throws here, which keeps the non-null rule that the Length checks
                // in writing, sizing and hashing depend on.
                updatedAt_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        /// <summary>Field number for the "versions" field.</summary>
        public const int VersionsFieldNumber = 2;

        /// <summary>
        /// The number 18 is the full tag for field 2 with the length-delimited wire type, (2
        /// &lt;&lt; 3) | 2, and the codec writes it once before every entry in the list.
        /// </summary>
        private static readonly global::Google.Protobuf.FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.VersionIndexEntryDto> _repeated_versions_codec
            = global::Google.Protobuf.FieldCodec.ForMessage(18, global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.VersionIndexEntryDto.Parser);
        /// <summary>
        /// Read-only and created together with the instance, so callers add to or clear the list
        /// returned by Versions instead of replacing it.
        /// </summary>
        private readonly global::Google.Protobuf.Collections.RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.VersionIndexEntryDto> versions_ = new global::Google.Protobuf.Collections.RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.VersionIndexEntryDto>();

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::Google.Protobuf.Collections.RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.VersionIndexEntryDto> Versions {
            get { return versions_; }
        }

        /// <summary>Field number for the "channels" field.</summary>
        public const int ChannelsFieldNumber = 3;

        /// <summary>
        /// Null means the field is absent. Any non-null value, even an empty ChannelsDto, is
        /// written to the wire.
        /// </summary>
        private global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ChannelsDto channels_;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ChannelsDto Channels {
            get { return channels_; }
            set {
                // Unlike the string setter there is no null check, because assigning null is how
                // the nested message gets cleared.
                channels_ = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as VersionIndexDto);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(VersionIndexDto other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // Compares the values field by field. The list compares element by element, and
            // object.Equals treats two null channels as equal. Unknown fields are compared last,
            // so two messages with the same known values but different unknown fields are not
            // equal.
            if (UpdatedAt != other.UpdatedAt) return false;
            if (!versions_.Equals(other.versions_)) return false;
            if (!object.Equals(Channels, other.Channels)) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            // XORs the hashes of the set fields into a seed of 1. Fields left at their default are
            // skipped, so an empty message hashes to 1 plus the list's own hash.
            int hash = 1;
            if (UpdatedAt.Length != 0) hash ^= UpdatedAt.GetHashCode();
            hash ^= versions_.GetHashCode();
            if (channels_ != null) hash ^= Channels.GetHashCode();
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
            // Renders the message as JSON for debugging, and the DebuggerDisplay attribute on the
            // class shows this same text.
            return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            // Hands off to the stream, which calls back into InternalWriteTo through the
            // IBufferMessage interface.
            output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            // Fields are written in ascending field-number order, and each is guarded by the same
            // condition CalculateSize uses, so the computed size matches the bytes written. Tag 10
            // is field 1 with the length-delimited wire type, (1 << 3) | 2.
            if (UpdatedAt.Length != 0)
            {
                output.WriteRawTag(10);
                output.WriteString(UpdatedAt);
            }
            // Writes nothing for an empty list; otherwise it writes tag 18, a length and the entry
            // bytes for each element.
            versions_.WriteTo(ref output, _repeated_versions_codec);
            if (channels_ != null)
            {
                // Tag 26 is (3 << 3) | 2 for field 3, followed by the nested message's length and
                // its bytes.
                output.WriteRawTag(26);
                output.WriteMessage(Channels);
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
            // Adds up the encoded length without writing anything. The callers use it to size
            // buffers and length prefixes, so it has to follow the same skip rules as
            // InternalWriteTo.
            int size = 0;
            if (UpdatedAt.Length != 0)
            {
                // The 1 is the single tag byte. For example, an UpdatedAt of "abc" costs 1 + (1
                // length byte + 3 UTF-8 bytes) = 5 bytes.
                size += 1 + pb::CodedOutputStream.ComputeStringSize(UpdatedAt);
            }
            // The codec includes the tag and length prefix of each entry, so an empty list adds 0.
            size += versions_.CalculateSize(_repeated_versions_codec);
            if (channels_ != null)
            {
                // One tag byte plus the nested message's length prefix and its size.
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(Channels);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(VersionIndexDto other)
        {
            // Merging null does nothing. Otherwise each field of other is folded into this
            // instance using the rules of the following steps.
            if (other == null)
            {
                return;
            }
            // An empty incoming string counts as unset, so it never overwrites a value already
            // held here.
            if (other.UpdatedAt.Length != 0)
            {
                UpdatedAt = other.UpdatedAt;
            }
            // Entries are appended, not replaced. Merging a message with 2 entries into one with 3
            // leaves 5, and duplicates are kept.
            versions_.Add(other.versions_);
            if (other.channels_ != null)
            {
                // Creates an empty target before merging when this side has no channels, so
                // incoming nested fields are merged in rather than the other instance being shared
                // by reference.
                if (channels_ == null)
                {
                    Channels = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ChannelsDto();
                }
                Channels.MergeFrom(other.Channels);
            }
            // Combines both unknown sets, and the result can stay null when neither side has any.
            _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input)
        {
            // Reads the stream through the buffer-based path, which ends up in InternalMergeFrom.
            // Because it merges, existing values stay unless the input overrides them.
            input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            // ReadTag returns 0 once the input is used up, and that ends the loop.
            while ((tag = input.ReadTag()) != 0)
            {
            // Wire type 4 marks the end of a group. Returning here hands control back to whichever
            // reader started the group instead of reading past it.
            if ((tag & 7) == 4)
            {
              // Abort on any end group tag.
              return;
            }
            switch(tag)
            {
                    default:
                    // Tags with no case below, such as fields added to the schema later or a known
                    // field number with an unexpected wire type, are kept whole so they can be
                    // written back out.
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                    case 10:
                    {
                        // Each occurrence overwrites the one before, so when the field appears
                        // more than once the last value wins.
                        UpdatedAt = input.ReadString();
                        break;
                    }
                    case 18: {
                        // Each tag-18 record parses one entry and adds it to the list.
                        versions_.AddEntriesFrom(ref input, _repeated_versions_codec);
                        break;
                    }
                    case 26: {
                        // A second tag-26 record merges into the channels already read instead of
                        // replacing them, so its fields add to or override the first record's
                        // fields.
                        if (channels_ == null)
                        {
                            Channels = new global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.ChannelsDto();
                        }
                        input.ReadMessage(Channels);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Message describing a platform string and six optional settings. The mount path records
    /// presence through a null backing field, and the five flags record it through bits in
    /// _hasBits0. This lets a flag explicitly set to false be told apart from one never set.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class EnvironmentCapabilitiesDto : global::Google.Protobuf.IMessage<EnvironmentCapabilitiesDto>, global::Google.Protobuf.IMessage, global::System.IEquatable<EnvironmentCapabilitiesDto>, global::Google.Protobuf.IDeepCloneable<EnvironmentCapabilitiesDto>, global::Google.Protobuf.IBufferMessage
    {
        private static readonly global::Google.Protobuf.MessageParser<EnvironmentCapabilitiesDto> _parser = new global::Google.Protobuf.MessageParser<EnvironmentCapabilitiesDto>(() => new EnvironmentCapabilitiesDto());
        private global::Google.Protobuf.UnknownFieldSet _unknownFields;
        /// <summary>
        /// Bit mask that records presence for the five flags: 1 for ContainerFirstRunEnabled, 2 for
        /// HasWriteAccessToProjectRoot, 4 for HasGitInstalled, 8 for HasVsCodeInstalled and 16 for
        /// CanLaunchHostPaths.
        /// </summary>
        private int _hasBits0;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static global::Google.Protobuf.MessageParser<EnvironmentCapabilitiesDto> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor {
            // Binds this class to the entry at index 17 of the same reflection type list that
            // VersionIndexDto reads from.
            get { return global::CalsaBex.HttpApi.GrpcContracts.Platform.V1.VersionReflection.Descriptor.MessageTypes[17]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor {
            get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public EnvironmentCapabilitiesDto()
        {
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public EnvironmentCapabilitiesDto(EnvironmentCapabilitiesDto other) : this()
        {
            // Copying the mask together with the backing fields keeps presence exact. A flag that
            // was cleared keeps its stale backing value, but the copied mask still hides it.
            _hasBits0 = other._hasBits0;
            platform_ = other.platform_;
            containerMountPath_ = other.containerMountPath_;
            containerFirstRunEnabled_ = other.containerFirstRunEnabled_;
            hasWriteAccessToProjectRoot_ = other.hasWriteAccessToProjectRoot_;
            hasGitInstalled_ = other.hasGitInstalled_;
            hasVsCodeInstalled_ = other.hasVsCodeInstalled_;
            canLaunchHostPaths_ = other.canLaunchHostPaths_;
            _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public EnvironmentCapabilitiesDto Clone()
        {
            return new EnvironmentCapabilitiesDto(this);
        }

        /// <summary>Field number for the "platform" field.</summary>
        public const int PlatformFieldNumber = 1;

        /// <summary>
        /// Has no presence tracking, so an empty platform string counts as unset and is skipped
        /// when writing, sizing, hashing and merging.
        /// </summary>
        private string platform_ = "";

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Platform {
            get { return platform_; }
            set {
                platform_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        /// <summary>Field number for the "container_mount_path" field.</summary>
        public const int ContainerMountPathFieldNumber = 2;

        private static readonly string ContainerMountPathDefaultValue = "";

        /// <summary>
        /// Null means absent. The getter then returns the empty default, so callers read an empty
        /// string for both an unset field and a field explicitly set to empty, and must check
        /// HasContainerMountPath to tell these apart.
        /// </summary>
        private string containerMountPath_;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string ContainerMountPath {
            get { return containerMountPath_ ?? ContainerMountPathDefaultValue; }
            set {
                // Refuses null, so clearing the field can only be done through
                // ClearContainerMountPath.
                containerMountPath_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasContainerMountPath {
            // True once any value, even an empty string, has been set or parsed. This is the test
            // that decides whether the path is written.
            get { return containerMountPath_ != null; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearContainerMountPath() {
            // Resets presence by nulling the backing field, after which the getter returns the
            // empty default again.
            containerMountPath_ = null;
        }

        /// <summary>Field number for the "container_first_run_enabled" field.</summary>
        public const int ContainerFirstRunEnabledFieldNumber = 3;

        private static readonly bool ContainerFirstRunEnabledDefaultValue = false;

        private bool containerFirstRunEnabled_;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool ContainerFirstRunEnabled {
            // Returns the stored value only while bit 1 is set; otherwise it returns the default,
            // which is false.
            get { if ((_hasBits0 & 1) != 0) { return containerFirstRunEnabled_; } else { return ContainerFirstRunEnabledDefaultValue; } }
            set {
                // Setting any value, false included, turns on bit 1, so an explicit false is then
                // written to the wire.
                _hasBits0 |= 1;
                containerFirstRunEnabled_ = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasContainerFirstRunEnabled {
            get { return (_hasBits0 & 1) != 0; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearContainerFirstRunEnabled() {
            // Clears only bit 1 and leaves the backing field alone, because the getter hides the
            // old value once the bit is off.
            _hasBits0 &= ~1;
        }

        /// <summary>Field number for the "has_write_access_to_project_root" field.</summary>
        public const int HasWriteAccessToProjectRootFieldNumber = 4;

        private static readonly bool HasWriteAccessToProjectRootDefaultValue = false;

        private bool hasWriteAccessToProjectRoot_;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasWriteAccessToProjectRoot {
            // Same pattern as the flag above, using bit 2.
            get { if ((_hasBits0 & 2) != 0) { return hasWriteAccessToProjectRoot_; } else { return HasWriteAccessToProjectRootDefaultValue; } }
            set {
                _hasBits0 |= 2;
                hasWriteAccessToProjectRoot_ = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasHasWriteAccessToProjectRoot {
            get { return (_hasBits0 & 2) != 0; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearHasWriteAccessToProjectRoot() {
            // Clears bit 2; the stale backing value is hidden by the getter.
            _hasBits0 &= ~2;
        }

        /// <summary>Field number for the "has_git_installed" field.</summary>
        public const int HasGitInstalledFieldNumber = 5;

        private static readonly bool HasGitInstalledDefaultValue = false;

        private bool hasGitInstalled_;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasGitInstalled {
            // Same pattern, using bit 4.
            get { if ((_hasBits0 & 4) != 0) { return hasGitInstalled_; } else { return HasGitInstalledDefaultValue; } }
            set {
                _hasBits0 |= 4;
                hasGitInstalled_ = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasHasGitInstalled {
            get { return (_hasBits0 & 4) != 0; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearHasGitInstalled() {
            _hasBits0 &= ~4;
        }

        /// <summary>Field number for the "has_vs_code_installed" field.</summary>
        public const int HasVsCodeInstalledFieldNumber = 6;

        private static readonly bool HasVsCodeInstalledDefaultValue = false;

        private bool hasVsCodeInstalled_;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasVsCodeInstalled {
            // Same pattern, using bit 8.
            get { if ((_hasBits0 & 8) != 0) { return hasVsCodeInstalled_; } else { return HasVsCodeInstalledDefaultValue; } }
            set {
                _hasBits0 |= 8;
                hasVsCodeInstalled_ = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasHasVsCodeInstalled {
            get { return (_hasBits0 & 8) != 0; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearHasVsCodeInstalled() {
            _hasBits0 &= ~8;
        }

        /// <summary>Field number for the "can_launch_host_paths" field.</summary>
        public const int CanLaunchHostPathsFieldNumber = 7;

        private static readonly bool CanLaunchHostPathsDefaultValue = false;

        private bool canLaunchHostPaths_;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool CanLaunchHostPaths {
            // Same pattern, using bit 16, which is the last bit in use.
            get { if ((_hasBits0 & 16) != 0) { return canLaunchHostPaths_; } else { return CanLaunchHostPathsDefaultValue; } }
            set {
                _hasBits0 |= 16;
                canLaunchHostPaths_ = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasCanLaunchHostPaths {
            get { return (_hasBits0 & 16) != 0; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearCanLaunchHostPaths() {
            _hasBits0 &= ~16;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as EnvironmentCapabilitiesDto);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(EnvironmentCapabilitiesDto other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // Compares values through the getters, not presence, so a flag explicitly set to false
            // equals a flag that was never set, and an empty mount path equals an absent one.
            if (Platform != other.Platform) return false;
            if (ContainerMountPath != other.ContainerMountPath) return false;
            if (ContainerFirstRunEnabled != other.ContainerFirstRunEnabled) return false;
            if (HasWriteAccessToProjectRoot != other.HasWriteAccessToProjectRoot) return false;
            if (HasGitInstalled != other.HasGitInstalled) return false;
            if (HasVsCodeInstalled != other.HasVsCodeInstalled) return false;
            if (CanLaunchHostPaths != other.CanLaunchHostPaths) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (Platform.Length != 0) hash ^= Platform.GetHashCode();
            // Only present fields add to the hash. A present false flag XORs in
            // false.GetHashCode(), which is 0, so it leaves the hash unchanged.
            if (HasContainerMountPath) hash ^= ContainerMountPath.GetHashCode();
            if (HasContainerFirstRunEnabled) hash ^= ContainerFirstRunEnabled.GetHashCode();
            if (HasHasWriteAccessToProjectRoot) hash ^= HasWriteAccessToProjectRoot.GetHashCode();
            if (HasHasGitInstalled) hash ^= HasGitInstalled.GetHashCode();
            if (HasHasVsCodeInstalled) hash ^= HasVsCodeInstalled.GetHashCode();
            if (HasCanLaunchHostPaths) hash ^= CanLaunchHostPaths.GetHashCode();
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
            return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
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
            // An empty platform is skipped; otherwise tag 10 is written, which is field 1 with the
            // length-delimited wire type.
            if (Platform.Length != 0)
            {
                output.WriteRawTag(10);
                output.WriteString(Platform);
            }
            // Writes the path whenever it is present, even when empty, under tag 18, (2 << 3) | 2.
            if (HasContainerMountPath)
            {
                output.WriteRawTag(18);
                output.WriteString(ContainerMountPath);
            }
            // Flags use the varint wire type 0, so the tags are field number times 8: 24, 32, 40,
            // 48 and 56 for fields 3 to 7. Each is written only when its presence bit is set, and
            // then even when false.
            if (HasContainerFirstRunEnabled)
            {
                output.WriteRawTag(24);
                output.WriteBool(ContainerFirstRunEnabled);
            }
            if (HasHasWriteAccessToProjectRoot)
            {
                output.WriteRawTag(32);
                output.WriteBool(HasWriteAccessToProjectRoot);
            }
            if (HasHasGitInstalled)
            {
                output.WriteRawTag(40);
                output.WriteBool(HasGitInstalled);
            }
            if (HasHasVsCodeInstalled)
            {
                output.WriteRawTag(48);
                output.WriteBool(HasVsCodeInstalled);
            }
            if (HasCanLaunchHostPaths)
            {
                output.WriteRawTag(56);
                output.WriteBool(CanLaunchHostPaths);
            }
            if (_unknownFields != null)
            {
                // Unknown fields go last, after all the known fields.
                _unknownFields.WriteTo(ref output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            // Mirrors the conditions in InternalWriteTo so the size always matches the bytes
            // written.
            int size = 0;
            if (Platform.Length != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(Platform);
            }
            if (HasContainerMountPath)
            {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(ContainerMountPath);
            }
            if (HasContainerFirstRunEnabled)
            {
                // One tag byte plus one varint byte, since true and false encode as 1 and 0. With
                // all five flags present this adds 10 bytes.
                size += 1 + 1;
            }
            if (HasHasWriteAccessToProjectRoot)
            {
                size += 1 + 1;
            }
            if (HasHasGitInstalled)
            {
                size += 1 + 1;
            }
            if (HasHasVsCodeInstalled)
            {
                size += 1 + 1;
            }
            if (HasCanLaunchHostPaths)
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
        public void MergeFrom(EnvironmentCapabilitiesDto other)
        {
            // Merging null does nothing. Otherwise the platform is copied only when non-empty, and
            // every other field is copied only when present on other.
            if (other == null)
            {
                return;
            }
            if (other.Platform.Length != 0)
            {
                Platform = other.Platform;
            }
            // Copies the path by presence, so an explicit empty path on other replaces a non-empty
            // path here.
            if (other.HasContainerMountPath)
            {
                ContainerMountPath = other.ContainerMountPath;
            }
            // Goes through the property setter, so the matching presence bit is also set here. An
            // explicit false on other overrides a true here.
            if (other.HasContainerFirstRunEnabled)
            {
                ContainerFirstRunEnabled = other.ContainerFirstRunEnabled;
            }
            if (other.HasHasWriteAccessToProjectRoot)
            {
                HasWriteAccessToProjectRoot = other.HasWriteAccessToProjectRoot;
            }
            if (other.HasHasGitInstalled)
            {
                HasGitInstalled = other.HasGitInstalled;
            }
            if (other.HasHasVsCodeInstalled)
            {
                HasVsCodeInstalled = other.HasVsCodeInstalled;
            }
            if (other.HasCanLaunchHostPaths)
            {
                CanLaunchHostPaths = other.CanLaunchHostPaths;
            }
            // Unknown fields from both sides are combined.
            _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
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
            while ((tag = input.ReadTag()) != 0)
            {
            // Stops at an end-group tag, for the same reason as in VersionIndexDto.
            if ((tag & 7) == 4)
            {
              // Abort on any end group tag.
              return;
            }
            switch(tag)
            {
                    default:
                    // Tags with no case below are kept for re-serialising. This includes a known
                    // field number arriving with another wire type, for example field 3 as a
                    // string under tag 26.
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                    case 10:
                    {
                        // A repeated platform record overwrites the earlier one.
                        Platform = input.ReadString();
                        break;
                    }
                    case 18:
                    {
                        // Reading through the setter marks the path as present, even when the
                        // string read is empty.
                        ContainerMountPath = input.ReadString();
                        break;
                    }
                    case 24:
                    {
                        // Assigning through the setter sets presence bit 1, so a false read from
                        // the wire is treated as explicitly set and is written out again.
                        ContainerFirstRunEnabled = input.ReadBool();
                        break;
                    }
                    case 32:
                    {
                        HasWriteAccessToProjectRoot = input.ReadBool();
                        break;
                    }
                    case 40:
                    {
                        HasGitInstalled = input.ReadBool();
                        break;
                    }
                    case 48:
                    {
                        HasVsCodeInstalled = input.ReadBool();
                        break;
                    }
                    case 56:
                    {
                        // Field 7 under tag 56, which sets presence bit 16 whatever value is read.
                        CanLaunchHostPaths = input.ReadBool();
                        break;
                    }
                }
            }
        }
    }
}
#endregion
