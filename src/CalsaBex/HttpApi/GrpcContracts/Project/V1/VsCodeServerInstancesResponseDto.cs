/*
 * Defines a protobuf response message that carries a server timestamp, an idle time-to-live in
 * seconds, a managed-enabled flag and a repeated list of instance records. Encoding goes through
 * InternalWriteTo and CalculateSize, and decoding goes through the static parser into
 * InternalMergeFrom. Both walk the fields in field-number order. Fields holding their default
 * value (a null timestamp, 0 or false) are skipped on write, so after parsing they cannot be told
 * apart from fields that were never set. Tags this version does not recognise are kept in the
 * unknown-field set and written back out, so a round trip does not drop them.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace CalsaBex.HttpApi.GrpcContracts.Project.V1 {

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class VsCodeServerInstancesResponseDto : pb::IMessage<VsCodeServerInstancesResponseDto>, pb::IBufferMessage {
    /// <summary>
    /// One parser instance is shared by all callers, and its factory gives each parse a fresh empty
    /// message to fill.
    /// </summary>
    private static readonly pb::MessageParser<VsCodeServerInstancesResponseDto> _parser = new pb::MessageParser<VsCodeServerInstancesResponseDto>(() => new VsCodeServerInstancesResponseDto());
    /// <summary>
    /// Stays null until parsing or merging meets an unhandled tag, which is why every use below
    /// checks it for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Tag 34 is field number 4 shifted left three bits, or-ed with wire type 2 (length-delimited),
    /// so each instance is written as its own length-prefixed record.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Project.V1.VsCodeServerInstanceDto> _repeated_instances_codec
        = pb::FieldCodec.ForMessage(34, global::CalsaBex.HttpApi.GrpcContracts.Project.V1.VsCodeServerInstanceDto.Parser);

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public VsCodeServerInstancesResponseDto() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public VsCodeServerInstancesResponseDto(VsCodeServerInstancesResponseDto other) : this() {
      // The timestamp and the list are cloned rather than shared, so changing the copy's nested
      // values leaves the source unchanged.
      serverTimeUtc_ = other.serverTimeUtc_ != null ? other.serverTimeUtc_.Clone() : null;
      idleTtlSeconds_ = other.idleTtlSeconds_;
      managedEnabled_ = other.managedEnabled_;
      instances_ = other.instances_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public VsCodeServerInstancesResponseDto Clone() {
      return new VsCodeServerInstancesResponseDto(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<VsCodeServerInstancesResponseDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the message up by its position among the message types of the generated reflection
      // descriptor, so it depends on declaration order in the schema.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Project.V1.VscodeServerReflection.Descriptor.MessageTypes[15]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Readonly and never null: callers change the list's contents through Instances and cannot
    /// replace the list, and an empty list encodes to nothing.
    /// </summary>
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Project.V1.VsCodeServerInstanceDto> instances_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Project.V1.VsCodeServerInstanceDto>();
    /// <summary>Field number for the "instances" field.</summary>
    public const int InstancesFieldNumber = 4;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Project.V1.VsCodeServerInstanceDto> Instances {
      get { return instances_; }
    }

    /// <summary>
    /// Null means absent; when null, the field is left out of equality, hashing, size and output.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp serverTimeUtc_;
    /// <summary>Field number for the "server_time_utc" field.</summary>
    public const int ServerTimeUtcFieldNumber = 1;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp ServerTimeUtc {
      get { return serverTimeUtc_; }
      set {
        serverTimeUtc_ = value;
      }
    }

    /// <summary>
    /// Zero is the default and is never written, so a zero value sent by the server reads back the
    /// same as an unset one.
    /// </summary>
    private int idleTtlSeconds_;
    /// <summary>Field number for the "idle_ttl_seconds" field.</summary>
    public const int IdleTtlSecondsFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int IdleTtlSeconds {
      get { return idleTtlSeconds_; }
      set {
        idleTtlSeconds_ = value;
      }
    }

    private bool managedEnabled_;
    /// <summary>Field number for the "managed_enabled" field.</summary>
    public const int ManagedEnabledFieldNumber = 3;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool ManagedEnabled {
      get { return managedEnabled_; }
      set {
        managedEnabled_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as VsCodeServerInstancesResponseDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(VsCodeServerInstancesResponseDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two nulls as equal and a null against a non-null as different.
      if (!object.Equals(ServerTimeUtc, other.ServerTimeUtc)) return false;
      if (IdleTtlSeconds != other.IdleTtlSeconds) return false;
      if (ManagedEnabled != other.ManagedEnabled) return false;
      // RepeatedField equality compares the elements pairwise in order, so the same instances in a
      // different order are unequal.
      if(!instances_.Equals(other.instances_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only the non-default fields, so messages that are equal under
      // Equals always produce the same hash.
      int hash = 1;
      if (serverTimeUtc_ != null) hash ^= ServerTimeUtc.GetHashCode();
      if (IdleTtlSeconds != 0) hash ^= IdleTtlSeconds.GetHashCode();
      if (ManagedEnabled != false) hash ^= ManagedEnabled.GetHashCode();
      hash ^= instances_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes back into InternalWriteTo below through the buffer-message
      // interface.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 10 is field 1 with wire type 2, and tags 16 and 24 are fields 2 and 3 with wire type 0
      // (varint).
      if (serverTimeUtc_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(ServerTimeUtc);
      }
      if (IdleTtlSeconds != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(IdleTtlSeconds);
      }
      if (ManagedEnabled != false) {
        output.WriteRawTag(24);
        output.WriteBool(ManagedEnabled);
      }
      // Writes each element under tag 34; an empty list adds no bytes.
      instances_.WriteTo(ref output, _repeated_instances_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (serverTimeUtc_ != null) {
        // The 1 counts the single-byte tag; ComputeMessageSize adds the length prefix and the
        // nested body.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ServerTimeUtc);
      }
      if (IdleTtlSeconds != 0) {
        // A negative int32 is sign-extended to a 10-byte varint, so for example -1 costs 11 bytes
        // here in total.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(IdleTtlSeconds);
      }
      if (ManagedEnabled != false) {
        // One byte for the tag and one for the encoded true.
        size += 1 + 1;
      }
      size += instances_.CalculateSize(_repeated_instances_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(VsCodeServerInstancesResponseDto other) {
      if (other == null) {
        return;
      }
      // An existing timestamp is merged into rather than replaced, so its sub-fields follow the
      // nested message's own merge rules.
      if (other.serverTimeUtc_ != null) {
        if (serverTimeUtc_ == null) {
          ServerTimeUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        ServerTimeUtc.MergeFrom(other.ServerTimeUtc);
      }
      // A default value in the other message never overwrites a value here, so a merge cannot
      // reset a field to 0 or false.
      if (other.IdleTtlSeconds != 0) {
        IdleTtlSeconds = other.IdleTtlSeconds;
      }
      if (other.ManagedEnabled != false) {
        ManagedEnabled = other.ManagedEnabled;
      }
      // Appends rather than replaces, so merging the same message twice duplicates its instances.
      instances_.Add(other.instances_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group, so returning here hands control back when this
        // message is being read as a group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag not matched below, including a known field number arriving with an
            // unexpected wire type, is kept as an unknown field.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated field-1 record merges into the same timestamp instead of replacing it.
            if (serverTimeUtc_ == null) {
              ServerTimeUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(ServerTimeUtc);
            break;
          }
          case 16: {
            // When field 2 appears more than once, the last value read wins.
            IdleTtlSeconds = input.ReadInt32();
            break;
          }
          case 24: {
            ManagedEnabled = input.ReadBool();
            break;
          }
          case 34: {
            // Reads one length-delimited instance per tag-34 record and appends it to the existing
            // list.
            instances_.AddEntriesFrom(ref input, _repeated_instances_codec);
            break;
          }
        }
      }
    }
  }
}
