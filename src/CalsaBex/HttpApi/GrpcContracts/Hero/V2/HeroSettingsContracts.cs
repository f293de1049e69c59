/*
 * Two protocol buffer message classes are defined here: HeroModelSyncImpactDto holds two strings,
 * two counts, a list of names and an optional token, and UpdateHeroModelResultDto nests a
 * HeroSystemSettingsDto and a HeroModelSyncImpactDto. Each class writes itself through
 * InternalWriteTo, reports its encoded length through CalculateSize, and reads itself back through
 * the tag loop in InternalMergeFrom. The public WriteTo and stream MergeFrom methods only hand off
 * to these buffer-based methods. Tags that a class does not recognise are kept in its unknown
 * field set, so a read followed by a write carries them through. The static parser and list codec
 * are shared by all instances and never change.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Hero.V2 {
#region Messages
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class HeroModelSyncImpactDto : pb::IMessage<HeroModelSyncImpactDto>, pb::IMessage, global::System.IEquatable<HeroModelSyncImpactDto>, pb::IDeepCloneable<HeroModelSyncImpactDto>, pb::IBufferMessage
{
    /// <summary>
    /// Stays null until a tag without a matching case is read, so messages without unknown data
    /// carry no extra set.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    public const int ModelIdFieldNumber = 1;
    /// <summary>
    /// The setters reject null, so string fields are never null; an empty string is the default and
    /// is left out of the output.
    /// </summary>
    private string modelId_ = "";
    public const int AgentCliIdFieldNumber = 2;
    private string agentCliId_ = "";
    public const int AffectedHeroCountFieldNumber = 3;
    private int affectedHeroCount_;
    public const int SkippedHeroCountFieldNumber = 4;
    private int skippedHeroCount_;
    public const int SampleHeroNamesFieldNumber = 5;
    /// <summary>
    /// Readonly and owned by this message: callers change it through SampleHeroNames, which has no
    /// setter.
    /// </summary>
    private readonly pbc::RepeatedField<string> sampleHeroNames_ = new pbc::RepeatedField<string>();
    public const int SyncTokenFieldNumber = 6;
    /// <summary>
    /// Null means unset, which is what HasSyncToken checks; an explicit empty string still counts
    /// as set.
    /// </summary>
    private string syncToken_;
    public static pb::MessageParser<HeroModelSyncImpactDto> Parser { get { return _parser; } }
    public static pbr::MessageDescriptor Descriptor { get { return HeroSettingsReflection.Descriptor.MessageTypes[4]; } }
    pbr::MessageDescriptor pb::IMessage.Descriptor { get { return Descriptor; } }
    public HeroModelSyncImpactDto() { }
    /// <summary>
    /// Strings and ints can be shared as they are, but the list and the unknown fields are cloned
    /// so that changing the copy leaves the source untouched.
    /// </summary>
    public HeroModelSyncImpactDto(HeroModelSyncImpactDto other) : this() {
      modelId_ = other.modelId_;
      agentCliId_ = other.agentCliId_;
      affectedHeroCount_ = other.affectedHeroCount_;
      skippedHeroCount_ = other.skippedHeroCount_;
      sampleHeroNames_ = other.sampleHeroNames_.Clone();
      syncToken_ = other.syncToken_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }
    public HeroModelSyncImpactDto Clone() { return new HeroModelSyncImpactDto(this); }
    public string ModelId {
      get { return modelId_; }
      set {
        // CheckNotNull throws ArgumentNullException on null; clear a field by assigning an empty
        // string.
        modelId_ = pb::ProtoPreconditions.CheckNotNull(value, nameof(value));
      }
    }
    public string AgentCliId {
      get { return agentCliId_; }
      set {
        agentCliId_ = pb::ProtoPreconditions.CheckNotNull(value, nameof(value));
      }
    }
    public int AffectedHeroCount {
      get { return affectedHeroCount_; }
      set {
        affectedHeroCount_ = value;
      }
    }
    public int SkippedHeroCount {
      get { return skippedHeroCount_; }
      set {
        skippedHeroCount_ = value;
      }
    }
    public pbc::RepeatedField<string> SampleHeroNames {
      get { return sampleHeroNames_; }
    }
    /// <summary>
    /// Returns the empty default while unset, so readers never see null; use HasSyncToken to tell
    /// unset from empty.
    /// </summary>
    public string SyncToken {
      get { return syncToken_ ?? SyncTokenDefaultValue; }
      set {
        syncToken_ = pb::ProtoPreconditions.CheckNotNull(value, nameof(value));
      }
    }
    public bool HasSyncToken {
      get { return syncToken_ != null; }
    }
    /// <summary>
    /// Returns the token to unset, so InternalWriteTo and CalculateSize skip it again.
    /// </summary>
    public void ClearSyncToken() {
      syncToken_ = null;
    }
    public override bool Equals(object other) {
      return Equals(other as HeroModelSyncImpactDto);
    }
    /// <summary>
    /// Compares by value, field by field; the name list is compared element by element and in
    /// order.
    /// </summary>
    public bool Equals(HeroModelSyncImpactDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ModelId != other.ModelId) return false;
      if (AgentCliId != other.AgentCliId) return false;
      if (AffectedHeroCount != other.AffectedHeroCount) return false;
      if (SkippedHeroCount != other.SkippedHeroCount) return false;
      if(!sampleHeroNames_.Equals(other.sampleHeroNames_)) return false;
      if (SyncToken != other.SyncToken) return false;
      return Equals(_unknownFields, other._unknownFields);
    }
    /// <summary>
    /// Starts at 1 and XORs in the hash of each field; scalars that still hold their default are
    /// skipped.
    /// </summary>
    public override int GetHashCode() {
      int hash = 1;
      if (ModelId.Length != 0) hash ^= ModelId.GetHashCode();
      if (AgentCliId.Length != 0) hash ^= AgentCliId.GetHashCode();
      if (AffectedHeroCount != 0) hash ^= AffectedHeroCount.GetHashCode();
      if (SkippedHeroCount != 0) hash ^= SkippedHeroCount.GetHashCode();
      hash ^= sampleHeroNames_.GetHashCode();
      if (HasSyncToken) hash ^= SyncToken.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    /// <summary>
    /// Fields are written in field-number order, each after a tag equal to field number shifted
    /// left by three and ORed with the wire type: 10 is field 1 length-delimited and 24 is field 3
    /// varint. Empty strings and zero counts are skipped.
    /// </summary>
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (ModelId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ModelId);
      }
      if (AgentCliId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(AgentCliId);
      }
      if (AffectedHeroCount != 0) {
        output.WriteRawTag(24);
        output.WriteInt32(AffectedHeroCount);
      }
      if (SkippedHeroCount != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(SkippedHeroCount);
      }
      // Writes each name as its own entry with tag 42; an empty list writes nothing.
      sampleHeroNames_.WriteTo(ref output, _repeated_sampleHeroNames_codec);
      // Unlike ModelId, the token is written whenever it is set, even when set to an empty string.
      if (HasSyncToken) {
        output.WriteRawTag(50);
        output.WriteString(SyncToken);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }
    /// <summary>
    /// Must match InternalWriteTo field for field, because the result sizes the output before
    /// writing. Each field costs one tag byte plus its encoded value; for example, ModelId "abc"
    /// adds 1 + (1 length byte + 3) = 5.
    /// </summary>
    public int CalculateSize() {
      int size = 0;
      if (ModelId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ModelId);
      }
      if (AgentCliId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AgentCliId);
      }
      if (AffectedHeroCount != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(AffectedHeroCount);
      }
      if (SkippedHeroCount != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SkippedHeroCount);
      }
      size += sampleHeroNames_.CalculateSize(_repeated_sampleHeroNames_codec);
      if (HasSyncToken) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SyncToken);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }
    /// <summary>
    /// Non-default scalars in other overwrite this one's values, empty or zero ones leave them
    /// alone, and names are appended rather than replaced: [a] merged with [b] gives [a, b].
    /// </summary>
    public void MergeFrom(HeroModelSyncImpactDto other) {
      if (other == null) {
        return;
      }
      if (other.ModelId.Length != 0) {
        ModelId = other.ModelId;
      }
      if (other.AgentCliId.Length != 0) {
        AgentCliId = other.AgentCliId;
      }
      if (other.AffectedHeroCount != 0) {
        AffectedHeroCount = other.AffectedHeroCount;
      }
      if (other.SkippedHeroCount != 0) {
        SkippedHeroCount = other.SkippedHeroCount;
      }
      sampleHeroNames_.Add((scg::IEnumerable<string>)other.sampleHeroNames_);
      if (other.HasSyncToken) {
        SyncToken = other.SyncToken;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    /// <summary>
    /// Reads tags until ReadTag returns 0 at the end of input; if a scalar tag appears twice, the
    /// later value wins.
    /// </summary>
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // A low three bits of 4 is the end-group wire type, which ends this message's part of the
        // input.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Copies the unrecognised field into the unknown set so it is written back out later.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            ModelId = input.ReadString();
            break;
          }
          case 18: {
            AgentCliId = input.ReadString();
            break;
          }
          case 24: {
            AffectedHeroCount = input.ReadInt32();
            break;
          }
          case 32: {
            SkippedHeroCount = input.ReadInt32();
            break;
          }
          case 42: {
            // Appends, so names from every tag-42 entry add up instead of replacing earlier ones.
            sampleHeroNames_.AddEntriesFrom(ref input, _repeated_sampleHeroNames_codec);
            break;
          }
          case 50: {
            SyncToken = input.ReadString();
            break;
          }
        }
      }
    }
    /// <summary>
    /// The parser creates an empty instance and merges the input into it.
    /// </summary>
    private static readonly pb::MessageParser<HeroModelSyncImpactDto> _parser = new pb::MessageParser<HeroModelSyncImpactDto>(() => new HeroModelSyncImpactDto());
    private static readonly pb::FieldCodec<string> _repeated_sampleHeroNames_codec
        = pb::FieldCodec.ForString(42);
    private static readonly string SyncTokenDefaultValue = "";
}
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class UpdateHeroModelResultDto : pb::IMessage<UpdateHeroModelResultDto>, pb::IMessage, global::System.IEquatable<UpdateHeroModelResultDto>, pb::IDeepCloneable<UpdateHeroModelResultDto>, pb::IBufferMessage
{
    private pb::UnknownFieldSet _unknownFields;
    public const int SettingsFieldNumber = 1;
    /// <summary>
    /// Null means the nested message is absent, and then nothing is written for it.
    /// </summary>
    private HeroSystemSettingsDto settings_;
    public const int SyncImpactFieldNumber = 2;
    private HeroModelSyncImpactDto syncImpact_;
    public static pb::MessageParser<UpdateHeroModelResultDto> Parser { get { return _parser; } }
    public static pbr::MessageDescriptor Descriptor { get { return HeroSettingsReflection.Descriptor.MessageTypes[5]; } }
    pbr::MessageDescriptor pb::IMessage.Descriptor { get { return Descriptor; } }
    public UpdateHeroModelResultDto() { }
    /// <summary>
    /// Nested messages are deep-copied through Clone, so the copy does not share them with the
    /// source.
    /// </summary>
    public UpdateHeroModelResultDto(UpdateHeroModelResultDto other) : this() {
      settings_ = other.settings_ != null ? other.settings_.Clone() : null;
      syncImpact_ = other.syncImpact_ != null ? other.syncImpact_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }
    public UpdateHeroModelResultDto Clone() { return new UpdateHeroModelResultDto(this); }
    /// <summary>
    /// Accepts null, which clears the field; unlike the string setters, no check is made.
    /// </summary>
    public HeroSystemSettingsDto Settings {
      get { return settings_; }
      set {
        settings_ = value;
      }
    }
    public HeroModelSyncImpactDto SyncImpact {
      get { return syncImpact_; }
      set {
        syncImpact_ = value;
      }
    }
    public override bool Equals(object other) {
      return Equals(other as UpdateHeroModelResultDto);
    }
    public bool Equals(UpdateHeroModelResultDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two nulls as equal and a null on one side as unequal, then falls back
      // to the nested message's value Equals.
      if (!object.Equals(Settings, other.Settings)) return false;
      if (!object.Equals(SyncImpact, other.SyncImpact)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }
    public override int GetHashCode() {
      int hash = 1;
      // Tests the field for null, because an absent message adds nothing to the hash.
      if (settings_ != null) hash ^= Settings.GetHashCode();
      if (syncImpact_ != null) hash ^= SyncImpact.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    /// <summary>
    /// WriteMessage writes a length prefix followed by the nested message's bytes after the tag.
    /// </summary>
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (settings_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Settings);
      }
      if (syncImpact_ != null) {
        output.WriteRawTag(18);
        output.WriteMessage(SyncImpact);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }
    /// <summary>
    /// ComputeMessageSize includes the nested message's length prefix as well as its body.
    /// </summary>
    public int CalculateSize() {
      int size = 0;
      if (settings_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Settings);
      }
      if (syncImpact_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SyncImpact);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }
    /// <summary>
    /// Nested messages are merged recursively rather than replaced; an empty one is created first
    /// when this side has none.
    /// </summary>
    public void MergeFrom(UpdateHeroModelResultDto other) {
      if (other == null) {
        return;
      }
      if (other.settings_ != null) {
        if (settings_ == null) {
          Settings = new HeroSystemSettingsDto();
        }
        Settings.MergeFrom(other.Settings);
      }
      if (other.syncImpact_ != null) {
        if (syncImpact_ == null) {
          SyncImpact = new HeroModelSyncImpactDto();
        }
        SyncImpact.MergeFrom(other.SyncImpact);
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated tag 10 merges into the existing Settings instead of replacing it, which
            // matches MergeFrom(other).
            if (settings_ == null) {
              Settings = new HeroSystemSettingsDto();
            }
            input.ReadMessage(Settings);
            break;
          }
          case 18: {
            // Created on first use so ReadMessage has an instance to fill.
            if (syncImpact_ == null) {
              SyncImpact = new HeroModelSyncImpactDto();
            }
            input.ReadMessage(SyncImpact);
            break;
          }
        }
      }
    }
    private static readonly pb::MessageParser<UpdateHeroModelResultDto> _parser = new pb::MessageParser<UpdateHeroModelResultDto>(() => new UpdateHeroModelResultDto());
}
#endregion
}
#endregion
