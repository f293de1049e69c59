/*
 * Holds a single scheduled-plan occurrence as a protobuf message and converts it to and from the
 * protobuf binary wire format. Each field lives in a private backing member behind a property.
 * String setters reject null, while the nested message fields use null to mean absent. Writing
 * goes from WriteTo into InternalWriteTo, and CalculateSize must match it byte for byte; parsing
 * goes from Parser or MergeFrom(CodedInputStream) into InternalMergeFrom. Icon, Color and
 * ScheduleTimeZone track presence through a null backing field, so an explicitly empty value is
 * still sent, while other strings treat empty as unset. Unrecognised tags are kept and written
 * back out.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Community.V1 {

  #region Messages
  /// <summary>
  /// 计划发生时间点（单日内展开后的单次执行）
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public sealed partial class ScheduledPlanOccurrenceResponse : pb::IMessage<ScheduledPlanOccurrenceResponse>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory lambda supplies a fresh empty instance for every parse, which is
    /// then filled by merging the input into it.
    /// </summary>
    private static readonly pb::MessageParser<ScheduledPlanOccurrenceResponse> _parser = new pb::MessageParser<ScheduledPlanOccurrenceResponse>(() => new ScheduledPlanOccurrenceResponse());
    /// <summary>
    /// Collects fields whose tags this class does not recognise. It stays null until the first such
    /// field is read, and it is carried through copying, Equals, hashing, sizing and writing so
    /// that a round trip preserves those fields.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ScheduledPlanOccurrenceResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up the descriptor by position 39 in the file-level descriptor's message list, so
      // this index is tied to the order of messages in that descriptor.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ScheduledPlansReflection.Descriptor.MessageTypes[39]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Explicit interface member returning the same static descriptor, so reflection through an
      // IMessage reference sees this type's schema.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ScheduledPlanOccurrenceResponse() {
      // Partial hook; if no other part of the class implements OnConstruction, the call has no
      // effect.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ScheduledPlanOccurrenceResponse(ScheduledPlanOccurrenceResponse other) : this() {
      // Strings are immutable and are shared as they are, and scalars are copied by value. The
      // three Timestamp fields and Recurrence are cloned so that changing a nested message on the
      // copy leaves the source untouched. A null nested field stays null.
      planId_ = other.planId_;
      projectId_ = other.projectId_;
      occurrenceAt_ = other.occurrenceAt_ != null ? other.occurrenceAt_.Clone() : null;
      name_ = other.name_;
      type_ = other.type_;
      enabled_ = other.enabled_;
      icon_ = other.icon_;
      color_ = other.color_;
      state_ = other.state_;
      scheduleTimeZone_ = other.scheduleTimeZone_;
      recurrence_ = other.recurrence_ != null ? other.recurrence_.Clone() : null;
      nextRunAt_ = other.nextRunAt_ != null ? other.nextRunAt_.Clone() : null;
      originalAt_ = other.originalAt_ != null ? other.originalAt_.Clone() : null;
      isModified_ = other.isModified_;
      dayOccurrenceCount_ = other.dayOccurrenceCount_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ScheduledPlanOccurrenceResponse Clone() {
      // Delegates to the copy constructor, so any field added to the class must also be copied
      // there or clones will lose it.
      return new ScheduledPlanOccurrenceResponse(this);
    }

    /// <summary>Field number for the "plan_id" field.</summary>
    public const int PlanIdFieldNumber = 1;
    /// <summary>
    /// Plain proto3 string. Its default is "", and "" also counts as unset, so an empty PlanId is
    /// never written to the wire.
    /// </summary>
    private string planId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string PlanId {
      get { return planId_; }
      set {
        // Throws ArgumentNullException for null; to clear the field, assign "".
        planId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "project_id" field.</summary>
    public const int ProjectIdFieldNumber = 2;
    private string projectId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ProjectId {
      get { return projectId_; }
      set {
        projectId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "occurrence_at" field.</summary>
    public const int OccurrenceAtFieldNumber = 3;
    /// <summary>
    /// Nested message field. Null means absent and is accepted by the setter, which is how the
    /// field is cleared.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp occurrenceAt_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp OccurrenceAt {
      get { return occurrenceAt_; }
      set {
        occurrenceAt_ = value;
      }
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 4;
    private string name_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Name {
      get { return name_; }
      set {
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "type" field.</summary>
    public const int TypeFieldNumber = 5;
    private string type_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Type {
      get { return type_; }
      set {
        type_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "enabled" field.</summary>
    public const int EnabledFieldNumber = 6;
    /// <summary>
    /// Its default of false is not written, so a reader cannot tell false from absent.
    /// </summary>
    private bool enabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Enabled {
      get { return enabled_; }
      set {
        enabled_ = value;
      }
    }

    /// <summary>Field number for the "icon" field.</summary>
    public const int IconFieldNumber = 7;
    /// <summary>
    /// Value the Icon getter reports while icon_ is null.
    /// </summary>
    private readonly static string IconDefaultValue = "";

    /// <summary>
    /// Null means unset, which is kept distinct from an explicitly assigned "".
    /// </summary>
    private string icon_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Icon {
      // After ClearIcon the getter returns "" with HasIcon false. After Icon = "" the getter also
      // returns "", but HasIcon is true and the field is written with zero length.
      get { return icon_ ?? IconDefaultValue; }
      set {
        icon_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "icon" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasIcon {
      get { return icon_ != null; }
    }
    /// <summary>Clears the value of the "icon" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearIcon() {
      // Returns the field to unset, so it is neither written nor counted by CalculateSize.
      icon_ = null;
    }

    /// <summary>Field number for the "color" field.</summary>
    public const int ColorFieldNumber = 8;
    private readonly static string ColorDefaultValue = "";

    /// <summary>
    /// Null means unset, with the same presence rules as icon_.
    /// </summary>
    private string color_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Color {
      // Reports "" while unset; use HasColor to tell unset apart from an explicit empty string.
      get { return color_ ?? ColorDefaultValue; }
      set {
        color_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "color" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasColor {
      get { return color_ != null; }
    }
    /// <summary>Clears the value of the "color" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearColor() {
      color_ = null;
    }

    /// <summary>Field number for the "state" field.</summary>
    public const int StateFieldNumber = 9;
    private string state_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string State {
      get { return state_; }
      set {
        state_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "schedule_time_zone" field.</summary>
    public const int ScheduleTimeZoneFieldNumber = 10;
    private readonly static string ScheduleTimeZoneDefaultValue = "";

    /// <summary>
    /// Null means unset, so an empty time zone that was explicitly assigned is still sent.
    /// </summary>
    private string scheduleTimeZone_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ScheduleTimeZone {
      get { return scheduleTimeZone_ ?? ScheduleTimeZoneDefaultValue; }
      set {
        scheduleTimeZone_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "schedule_time_zone" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasScheduleTimeZone {
      get { return scheduleTimeZone_ != null; }
    }
    /// <summary>Clears the value of the "schedule_time_zone" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearScheduleTimeZone() {
      scheduleTimeZone_ = null;
    }

    /// <summary>Field number for the "recurrence" field.</summary>
    public const int RecurrenceFieldNumber = 11;
    /// <summary>
    /// Nested message; null means no recurrence was sent or set.
    /// </summary>
    private global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ScheduledPlanRecurrenceResponse recurrence_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ScheduledPlanRecurrenceResponse Recurrence {
      get { return recurrence_; }
      set {
        recurrence_ = value;
      }
    }

    /// <summary>Field number for the "next_run_at" field.</summary>
    public const int NextRunAtFieldNumber = 12;
    /// <summary>
    /// Nested Timestamp; null means absent.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp nextRunAt_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp NextRunAt {
      get { return nextRunAt_; }
      set {
        nextRunAt_ = value;
      }
    }

    /// <summary>Field number for the "original_at" field.</summary>
    public const int OriginalAtFieldNumber = 13;
    /// <summary>
    /// Nested Timestamp; null means absent.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp originalAt_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp OriginalAt {
      get { return originalAt_; }
      set {
        originalAt_ = value;
      }
    }

    /// <summary>Field number for the "is_modified" field.</summary>
    public const int IsModifiedFieldNumber = 14;
    private bool isModified_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsModified {
      get { return isModified_; }
      set {
        isModified_ = value;
      }
    }

    /// <summary>Field number for the "day_occurrence_count" field.</summary>
    public const int DayOccurrenceCountFieldNumber = 15;
    /// <summary>
    /// Signed 32-bit count with a default of 0, which is not written. A negative value is encoded
    /// as a ten-byte varint under standard int32 encoding.
    /// </summary>
    private int dayOccurrenceCount_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int DayOccurrenceCount {
      get { return dayOccurrenceCount_; }
      set {
        dayOccurrenceCount_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // A non-matching type or null becomes null through the cast, and the typed overload then
      // returns false.
      return Equals(other as ScheduledPlanOccurrenceResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ScheduledPlanOccurrenceResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Strings are compared with ordinal ==, and nested messages through object.Equals, which
      // treats two nulls as equal and otherwise calls the message's own Equals.
      if (PlanId != other.PlanId) return false;
      if (ProjectId != other.ProjectId) return false;
      if (!object.Equals(OccurrenceAt, other.OccurrenceAt)) return false;
      if (Name != other.Name) return false;
      if (Type != other.Type) return false;
      if (Enabled != other.Enabled) return false;
      if (Icon != other.Icon) return false;
      if (Color != other.Color) return false;
      if (State != other.State) return false;
      if (ScheduleTimeZone != other.ScheduleTimeZone) return false;
      if (!object.Equals(Recurrence, other.Recurrence)) return false;
      if (!object.Equals(NextRunAt, other.NextRunAt)) return false;
      if (!object.Equals(OriginalAt, other.OriginalAt)) return false;
      if (IsModified != other.IsModified) return false;
      if (DayOccurrenceCount != other.DayOccurrenceCount) return false;
      // Unknown fields count toward equality, so two messages with identical known fields can
      // still differ.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each field that holds a non-default value. A field
      // left at its default therefore leaves the hash unchanged.
      int hash = 1;
      if (PlanId.Length != 0) hash ^= PlanId.GetHashCode();
      if (ProjectId.Length != 0) hash ^= ProjectId.GetHashCode();
      if (occurrenceAt_ != null) hash ^= OccurrenceAt.GetHashCode();
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (Type.Length != 0) hash ^= Type.GetHashCode();
      if (Enabled != false) hash ^= Enabled.GetHashCode();
      if (HasIcon) hash ^= Icon.GetHashCode();
      if (HasColor) hash ^= Color.GetHashCode();
      if (State.Length != 0) hash ^= State.GetHashCode();
      if (HasScheduleTimeZone) hash ^= ScheduleTimeZone.GetHashCode();
      if (recurrence_ != null) hash ^= Recurrence.GetHashCode();
      if (nextRunAt_ != null) hash ^= NextRunAt.GetHashCode();
      if (originalAt_ != null) hash ^= OriginalAt.GetHashCode();
      if (IsModified != false) hash ^= IsModified.GetHashCode();
      if (DayOccurrenceCount != 0) hash ^= DayOccurrenceCount.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Returns a JSON rendering of the message; the DebuggerDisplay attribute on the class uses
      // this text.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to the buffer-based writer, which calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields go out in ascending field-number order. Each tag is (field number << 3) | wire
      // type; for example, field 1 with length-delimited type 2 gives 1*8+2 = 10.
      if (PlanId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(PlanId);
      }
      if (ProjectId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(ProjectId);
      }
      if (occurrenceAt_ != null) {
        // Field 3, length-delimited: 3*8+2 = 26. The Timestamp is written as a length prefix
        // followed by its own encoding.
        output.WriteRawTag(26);
        output.WriteMessage(OccurrenceAt);
      }
      if (Name.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(Name);
      }
      if (Type.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(Type);
      }
      if (Enabled != false) {
        // Field 6 with varint wire type 0 gives 6*8+0 = 48.
        output.WriteRawTag(48);
        output.WriteBool(Enabled);
      }
      if (HasIcon) {
        // Written whenever Icon is present, even if it is empty.
        output.WriteRawTag(58);
        output.WriteString(Icon);
      }
      if (HasColor) {
        output.WriteRawTag(66);
        output.WriteString(Color);
      }
      if (State.Length != 0) {
        output.WriteRawTag(74);
        output.WriteString(State);
      }
      if (HasScheduleTimeZone) {
        // Field 10, length-delimited: 10*8+2 = 82.
        output.WriteRawTag(82);
        output.WriteString(ScheduleTimeZone);
      }
      if (recurrence_ != null) {
        // Field 11, length-delimited: 11*8+2 = 90.
        output.WriteRawTag(90);
        output.WriteMessage(Recurrence);
      }
      if (nextRunAt_ != null) {
        output.WriteRawTag(98);
        output.WriteMessage(NextRunAt);
      }
      if (originalAt_ != null) {
        output.WriteRawTag(106);
        output.WriteMessage(OriginalAt);
      }
      if (IsModified != false) {
        // Field 14, varint: 14*8 = 112.
        output.WriteRawTag(112);
        output.WriteBool(IsModified);
      }
      if (DayOccurrenceCount != 0) {
        // Field 15, varint: 15*8 = 120.
        output.WriteRawTag(120);
        output.WriteInt32(DayOccurrenceCount);
      }
      if (_unknownFields != null) {
        // Unknown fields are appended after all known fields.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // This must count exactly what InternalWriteTo emits, because output buffers and length
      // prefixes for this message are sized from it.
      int size = 0;
      if (PlanId.Length != 0) {
        // Each leading 1 is the tag byte. Every field number here is at most 15, so the largest
        // tag is 15*8+2 = 122, which is below 128 and fits in one varint byte.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PlanId);
      }
      if (ProjectId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProjectId);
      }
      if (occurrenceAt_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(OccurrenceAt);
      }
      if (Name.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (Type.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Type);
      }
      if (Enabled != false) {
        // One tag byte plus one byte for the bool varint, which is always 1 when this branch runs.
        size += 1 + 1;
      }
      if (HasIcon) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Icon);
      }
      if (HasColor) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Color);
      }
      if (State.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(State);
      }
      if (HasScheduleTimeZone) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ScheduleTimeZone);
      }
      if (recurrence_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Recurrence);
      }
      if (nextRunAt_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(NextRunAt);
      }
      if (originalAt_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(OriginalAt);
      }
      if (IsModified != false) {
        size += 1 + 1;
      }
      if (DayOccurrenceCount != 0) {
        // The tag byte plus the varint length of the value. For example, 300 needs 2 bytes, so the
        // field adds 3, while any negative value takes 10.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DayOccurrenceCount);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ScheduledPlanOccurrenceResponse other) {
      // Merging null is a no-op.
      if (other == null) {
        return;
      }
      // Strings and scalars overwrite the target only when the source holds a non-default value,
      // so a merge can never reset a field to "", false or 0.
      if (other.PlanId.Length != 0) {
        PlanId = other.PlanId;
      }
      if (other.ProjectId.Length != 0) {
        ProjectId = other.ProjectId;
      }
      if (other.occurrenceAt_ != null) {
        // Creates an empty target when it is missing, then merges into it field by field, so
        // timestamp parts already set on this side survive where the source leaves them at 0.
        if (occurrenceAt_ == null) {
          OccurrenceAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        OccurrenceAt.MergeFrom(other.OccurrenceAt);
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.Type.Length != 0) {
        Type = other.Type;
      }
      if (other.Enabled != false) {
        Enabled = other.Enabled;
      }
      // Presence-tracked strings are copied whenever the source has them set, including an
      // explicit "".
      if (other.HasIcon) {
        Icon = other.Icon;
      }
      if (other.HasColor) {
        Color = other.Color;
      }
      if (other.State.Length != 0) {
        State = other.State;
      }
      if (other.HasScheduleTimeZone) {
        ScheduleTimeZone = other.ScheduleTimeZone;
      }
      if (other.recurrence_ != null) {
        // The nested recurrence is merged recursively instead of replaced, using the same rules
        // one level down.
        if (recurrence_ == null) {
          Recurrence = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ScheduledPlanRecurrenceResponse();
        }
        Recurrence.MergeFrom(other.Recurrence);
      }
      if (other.nextRunAt_ != null) {
        if (nextRunAt_ == null) {
          NextRunAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        NextRunAt.MergeFrom(other.NextRunAt);
      }
      if (other.originalAt_ != null) {
        if (originalAt_ == null) {
          OriginalAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        OriginalAt.MergeFrom(other.OriginalAt);
      }
      if (other.IsModified != false) {
        IsModified = other.IsModified;
      }
      if (other.DayOccurrenceCount != 0) {
        DayOccurrenceCount = other.DayOccurrenceCount;
      }
      // Unknown fields from the source are added to this message's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Hands off to the buffer-based reader, which calls InternalMergeFrom below.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group; returning here leaves that marker for the
        // enclosing group's reader.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Tags with no matching case are preserved, including known field numbers sent with
            // the wrong wire type. For example, PlanId sent as a varint arrives with tag 8 instead
            // of 10 and ends up here.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If a string or scalar field appears more than once, the last value read wins.
            PlanId = input.ReadString();
            break;
          }
          case 18: {
            ProjectId = input.ReadString();
            break;
          }
          case 26: {
            // If a message field appears more than once, later copies are merged into the existing
            // instance rather than replacing it.
            if (occurrenceAt_ == null) {
              OccurrenceAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(OccurrenceAt);
            break;
          }
          case 34: {
            Name = input.ReadString();
            break;
          }
          case 42: {
            Type = input.ReadString();
            break;
          }
          case 48: {
            Enabled = input.ReadBool();
            break;
          }
          case 58: {
            // Reading Icon marks it present even when the wire value is empty.
            Icon = input.ReadString();
            break;
          }
          case 66: {
            Color = input.ReadString();
            break;
          }
          case 74: {
            State = input.ReadString();
            break;
          }
          case 82: {
            ScheduleTimeZone = input.ReadString();
            break;
          }
          case 90: {
            if (recurrence_ == null) {
              Recurrence = new global::CalsaBex.HttpApi.GrpcContracts.Community.V1.ScheduledPlanRecurrenceResponse();
            }
            input.ReadMessage(Recurrence);
            break;
          }
          case 98: {
            if (nextRunAt_ == null) {
              NextRunAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(NextRunAt);
            break;
          }
          case 106: {
            if (originalAt_ == null) {
              OriginalAt = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(OriginalAt);
            break;
          }
          case 112: {
            IsModified = input.ReadBool();
            break;
          }
          case 120: {
            // Reads a varint and keeps its low 32 bits as a signed value.
            DayOccurrenceCount = input.ReadInt32();
            break;
          }
        }
      }
    }
  }

  #endregion
}

#endregion Designer generated code
