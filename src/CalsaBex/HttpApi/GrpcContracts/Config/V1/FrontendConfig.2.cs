/*
 * Defines two protocol-buffer message types: notification settings that hold four on/off flags,
 * five nested settings messages and a map of rules keyed by string, and a project icon entry
 * holding two strings. Each type builds, copies, compares, hashes, writes and parses its own wire
 * form. Writing runs through WriteTo into InternalWriteTo, which must emit exactly the bytes that
 * CalculateSize counts. Parsing runs through the static Parser or MergeFrom(CodedInputStream) into
 * InternalMergeFrom, which reads tags until the input ends. Proto3 defaults (false, empty string,
 * null message) are never written and are skipped when merging, so a default value cannot
 * overwrite a set one.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Config.V1 {

  #region Messages
  /// <summary>
  /// Notification settings.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed partial class FrontendConfigNotificationsDto : pb::IMessage<FrontendConfigNotificationsDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory makes a fresh empty message for every parse, so parsed instances
    /// never share state with each other.
    /// </summary>
    private static readonly pb::MessageParser<FrontendConfigNotificationsDto> _parser = new pb::MessageParser<FrontendConfigNotificationsDto>(() => new FrontendConfigNotificationsDto());
    /// <summary>
    /// Holds fields read from the wire whose tags this type does not know; it stays null until one
    /// appears, and it is written back out so such data survives a parse and re-serialize round
    /// trip.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<FrontendConfigNotificationsDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 48 is this message's position in the file descriptor's message list; it must match
      // that order, or reflection and JSON formatting will describe the wrong message.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigReflection.Descriptor.MessageTypes[48]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FrontendConfigNotificationsDto() {
      // Partial hook that both constructors reach, because the copy constructor chains to this one
      // before it copies fields.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FrontendConfigNotificationsDto(FrontendConfigNotificationsDto other) : this() {
      // The four flags are plain bools, so assigning them copies their values.
      enabled_ = other.enabled_;
      toastEnabled_ = other.toastEnabled_;
      browserEnabled_ = other.browserEnabled_;
      speechEnabled_ = other.speechEnabled_;
      // Nested messages are cloned rather than shared, so later edits to the copy never reach the
      // source; a null stays null and still means the field is unset.
      configMatrix_ = other.configMatrix_ != null ? other.configMatrix_.Clone() : null;
      speechSettings_ = other.speechSettings_ != null ? other.speechSettings_.Clone() : null;
      achievements_ = other.achievements_ != null ? other.achievements_.Clone() : null;
      soundSettings_ = other.soundSettings_ != null ? other.soundSettings_.Clone() : null;
      // No null check is needed here, because the map field is readonly and always initialised to
      // an empty map.
      statusRules_ = other.statusRules_.Clone();
      globalRules_ = other.globalRules_ != null ? other.globalRules_.Clone() : null;
      // Unknown fields are cloned as well, so a copy re-serializes the same unrecognised data as
      // its source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FrontendConfigNotificationsDto Clone() {
      return new FrontendConfigNotificationsDto(this);
    }

    /// <summary>Field number for the "enabled" field.</summary>
    public const int EnabledFieldNumber = 1;
    private bool enabled_;
    /// <summary>
    /// Whether notifications are enabled overall.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Enabled {
      get { return enabled_; }
      set {
        enabled_ = value;
      }
    }

    /// <summary>Field number for the "toast_enabled" field.</summary>
    public const int ToastEnabledFieldNumber = 2;
    private bool toastEnabled_;
    /// <summary>
    /// Whether toast notifications are enabled.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool ToastEnabled {
      get { return toastEnabled_; }
      set {
        toastEnabled_ = value;
      }
    }

    /// <summary>Field number for the "browser_enabled" field.</summary>
    public const int BrowserEnabledFieldNumber = 3;
    private bool browserEnabled_;
    /// <summary>
    /// Whether browser notifications are enabled.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool BrowserEnabled {
      get { return browserEnabled_; }
      set {
        browserEnabled_ = value;
      }
    }

    /// <summary>Field number for the "speech_enabled" field.</summary>
    public const int SpeechEnabledFieldNumber = 4;
    private bool speechEnabled_;
    /// <summary>
    /// Whether speech notifications are enabled.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool SpeechEnabled {
      get { return speechEnabled_; }
      set {
        speechEnabled_ = value;
      }
    }

    /// <summary>Field number for the "config_matrix" field.</summary>
    public const int ConfigMatrixFieldNumber = 5;
    private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationMatrixDto configMatrix_;
    /// <summary>
    /// Notification matrix.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationMatrixDto ConfigMatrix {
      get { return configMatrix_; }
      set {
        configMatrix_ = value;
      }
    }

    /// <summary>Field number for the "speech_settings" field.</summary>
    public const int SpeechSettingsFieldNumber = 6;
    private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationSpeechSettingsDto speechSettings_;
    /// <summary>
    /// Voice notification settings.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationSpeechSettingsDto SpeechSettings {
      get { return speechSettings_; }
      set {
        speechSettings_ = value;
      }
    }

    /// <summary>Field number for the "achievements" field.</summary>
    public const int AchievementsFieldNumber = 7;
    private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAchievementNotificationSettingsDto achievements_;
    /// <summary>
    /// Achievement notification settings.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAchievementNotificationSettingsDto Achievements {
      get { return achievements_; }
      set {
        achievements_ = value;
      }
    }

    /// <summary>Field number for the "sound_settings" field.</summary>
    public const int SoundSettingsFieldNumber = 8;
    private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationSoundSettingsDto soundSettings_;
    /// <summary>
    /// Notification sound settings.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationSoundSettingsDto SoundSettings {
      get { return soundSettings_; }
      set {
        soundSettings_ = value;
      }
    }

    /// <summary>Field number for the "status_rules" field.</summary>
    public const int StatusRulesFieldNumber = 9;
    /// <summary>
    /// Codec for one map entry: the key is written with tag 10 (field 1, length-delimited) and
    /// defaults to the empty string, the value with tag 18 (field 2, length-delimited), and each
    /// whole entry with tag 74, which is field 9, length-delimited.
    /// </summary>
    private static readonly pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigStatusNotificationRuleDto>.Codec _map_statusRules_codec
        = new pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigStatusNotificationRuleDto>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForMessage(18, global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigStatusNotificationRuleDto.Parser), 74);
    /// <summary>
    /// The map is created once and never replaced, so callers change its contents through the
    /// getter; the property has no setter.
    /// </summary>
    private readonly pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigStatusNotificationRuleDto> statusRules_ = new pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigStatusNotificationRuleDto>();
    /// <summary>
    /// Status-based notification rules keyed by status name.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::MapField<string, global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigStatusNotificationRuleDto> StatusRules {
      get { return statusRules_; }
    }

    /// <summary>Field number for the "global_rules" field.</summary>
    public const int GlobalRulesFieldNumber = 10;
    private global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigGlobalRulesDto globalRules_;
    /// <summary>
    /// Global notification rules.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigGlobalRulesDto GlobalRules {
      get { return globalRules_; }
      set {
        globalRules_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // A null argument or one of another type becomes null after the as-cast, so this overload
      // returns false for it.
      return Equals(other as FrontendConfigNotificationsDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(FrontendConfigNotificationsDto other) {
      // Null never equals a message. The reference check that follows is a shortcut only, since
      // the field checks would also succeed for the same instance.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Enabled != other.Enabled) return false;
      if (ToastEnabled != other.ToastEnabled) return false;
      if (BrowserEnabled != other.BrowserEnabled) return false;
      if (SpeechEnabled != other.SpeechEnabled) return false;
      // object.Equals treats two nulls as equal and a null against a set message as unequal, and
      // otherwise compares the nested messages field by field.
      if (!object.Equals(ConfigMatrix, other.ConfigMatrix)) return false;
      if (!object.Equals(SpeechSettings, other.SpeechSettings)) return false;
      if (!object.Equals(Achievements, other.Achievements)) return false;
      if (!object.Equals(SoundSettings, other.SoundSettings)) return false;
      // Map equality compares entries by key and value, not by insertion order.
      if (!StatusRules.Equals(other.StatusRules)) return false;
      if (!object.Equals(GlobalRules, other.GlobalRules)) return false;
      // Unknown fields count too, so two messages whose known fields match but whose unrecognised
      // wire data differs are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only fields that differ from their default, so an empty message
      // hashes to 1. Equal messages get equal hashes, as Equals requires.
      int hash = 1;
      if (Enabled != false) hash ^= Enabled.GetHashCode();
      if (ToastEnabled != false) hash ^= ToastEnabled.GetHashCode();
      if (BrowserEnabled != false) hash ^= BrowserEnabled.GetHashCode();
      if (SpeechEnabled != false) hash ^= SpeechEnabled.GetHashCode();
      // Tests the backing field rather than the property, so an unset nested message adds nothing
      // to the hash.
      if (configMatrix_ != null) hash ^= ConfigMatrix.GetHashCode();
      if (speechSettings_ != null) hash ^= SpeechSettings.GetHashCode();
      if (achievements_ != null) hash ^= Achievements.GetHashCode();
      if (soundSettings_ != null) hash ^= SoundSettings.GetHashCode();
      // The map always adds to the hash, even when empty, which is fine because an empty map
      // hashes the same way every time.
      hash ^= StatusRules.GetHashCode();
      if (globalRules_ != null) hash ^= GlobalRules.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON for diagnostics; the DebuggerDisplay attribute on the class
      // also shows this text.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to InternalWriteTo through the buffer-based writer; call CalculateSize first if
      // the caller must size a buffer in advance.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Proto3 omits default values, so false flags are not written at all. Fields are written in
      // field-number order.
      if (Enabled != false) {
        // Tag 8 is field 1 with wire type 0 (varint): (1 << 3) | 0. With only Enabled set to true,
        // the whole message is the two bytes 0x08 0x01.
        output.WriteRawTag(8);
        output.WriteBool(Enabled);
      }
      if (ToastEnabled != false) {
        output.WriteRawTag(16);
        output.WriteBool(ToastEnabled);
      }
      if (BrowserEnabled != false) {
        output.WriteRawTag(24);
        output.WriteBool(BrowserEnabled);
      }
      if (SpeechEnabled != false) {
        output.WriteRawTag(32);
        output.WriteBool(SpeechEnabled);
      }
      if (configMatrix_ != null) {
        // Tag 42 is field 5 with wire type 2, (5 << 3) | 2; WriteMessage writes a length prefix
        // and then the nested message's bytes.
        output.WriteRawTag(42);
        output.WriteMessage(ConfigMatrix);
      }
      if (speechSettings_ != null) {
        output.WriteRawTag(50);
        output.WriteMessage(SpeechSettings);
      }
      if (achievements_ != null) {
        output.WriteRawTag(58);
        output.WriteMessage(Achievements);
      }
      if (soundSettings_ != null) {
        output.WriteRawTag(66);
        output.WriteMessage(SoundSettings);
      }
      // Writes one tagged entry per map pair and writes nothing for an empty map, so no null check
      // is needed here.
      statusRules_.WriteTo(ref output, _map_statusRules_codec);
      if (globalRules_ != null) {
        output.WriteRawTag(82);
        output.WriteMessage(GlobalRules);
      }
      // Unknown fields go last, after every known field, in the order they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // This sum must match the bytes that InternalWriteTo writes field by field; if one is
      // changed without the other, a pre-sized buffer will overflow or be left short.
      int size = 0;
      if (Enabled != false) {
        // One byte for the tag plus one byte for a bool varint. All four flags set gives 8 bytes.
        size += 1 + 1;
      }
      if (ToastEnabled != false) {
        size += 1 + 1;
      }
      if (BrowserEnabled != false) {
        size += 1 + 1;
      }
      if (SpeechEnabled != false) {
        size += 1 + 1;
      }
      if (configMatrix_ != null) {
        // One tag byte plus what ComputeMessageSize returns, which covers the length prefix and
        // the nested message's body.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ConfigMatrix);
      }
      if (speechSettings_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SpeechSettings);
      }
      if (achievements_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Achievements);
      }
      if (soundSettings_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SoundSettings);
      }
      // Adds the tag, length prefix and encoded key and value for each map entry; an empty map
      // adds 0.
      size += statusRules_.CalculateSize(_map_statusRules_codec);
      if (globalRules_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(GlobalRules);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(FrontendConfigNotificationsDto other) {
      // A null source changes nothing.
      if (other == null) {
        return;
      }
      // Only true is copied over, so merging can turn a flag on but never turn it off. Merging a
      // message whose Enabled is false leaves this Enabled as it was.
      if (other.Enabled != false) {
        Enabled = other.Enabled;
      }
      if (other.ToastEnabled != false) {
        ToastEnabled = other.ToastEnabled;
      }
      if (other.BrowserEnabled != false) {
        BrowserEnabled = other.BrowserEnabled;
      }
      if (other.SpeechEnabled != false) {
        SpeechEnabled = other.SpeechEnabled;
      }
      if (other.configMatrix_ != null) {
        // A missing nested message is created empty and then merged, so the result holds the
        // source's set fields rather than a shared reference to the source's object.
        if (configMatrix_ == null) {
          ConfigMatrix = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationMatrixDto();
        }
        ConfigMatrix.MergeFrom(other.ConfigMatrix);
      }
      if (other.speechSettings_ != null) {
        if (speechSettings_ == null) {
          SpeechSettings = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationSpeechSettingsDto();
        }
        SpeechSettings.MergeFrom(other.SpeechSettings);
      }
      if (other.achievements_ != null) {
        if (achievements_ == null) {
          Achievements = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAchievementNotificationSettingsDto();
        }
        Achievements.MergeFrom(other.Achievements);
      }
      if (other.soundSettings_ != null) {
        if (soundSettings_ == null) {
          SoundSettings = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationSoundSettingsDto();
        }
        SoundSettings.MergeFrom(other.SoundSettings);
      }
      // Entries from the source are added, and an entry with the same key replaces the existing
      // one. Keys that appear only here are kept.
      statusRules_.MergeFrom(other.statusRules_);
      if (other.globalRules_ != null) {
        if (globalRules_ == null) {
          GlobalRules = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigGlobalRulesDto();
        }
        GlobalRules.MergeFrom(other.GlobalRules);
      }
      // Unknown fields from both messages are combined into this one.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Hands off to InternalMergeFrom. Fields are merged into the current values, so parsing into
      // a message that already holds data is a merge, not a replace.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop normally.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group. Returning here hands control back to the caller
        // that opened the group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          // Any tag this type does not know, including a known field number with an unexpected
          // wire type, is kept in the unknown field set instead of failing.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // If a scalar field appears more than once, each read overwrites the previous one, so
          // the last value wins.
          case 8: {
            Enabled = input.ReadBool();
            break;
          }
          case 16: {
            ToastEnabled = input.ReadBool();
            break;
          }
          case 24: {
            BrowserEnabled = input.ReadBool();
            break;
          }
          case 32: {
            SpeechEnabled = input.ReadBool();
            break;
          }
          // A repeated nested-message field is merged into the existing instance rather than
          // replacing it, in line with MergeFrom(FrontendConfigNotificationsDto).
          case 42: {
            if (configMatrix_ == null) {
              ConfigMatrix = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationMatrixDto();
            }
            input.ReadMessage(ConfigMatrix);
            break;
          }
          case 50: {
            if (speechSettings_ == null) {
              SpeechSettings = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationSpeechSettingsDto();
            }
            input.ReadMessage(SpeechSettings);
            break;
          }
          case 58: {
            if (achievements_ == null) {
              Achievements = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigAchievementNotificationSettingsDto();
            }
            input.ReadMessage(Achievements);
            break;
          }
          case 66: {
            if (soundSettings_ == null) {
              SoundSettings = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigNotificationSoundSettingsDto();
            }
            input.ReadMessage(SoundSettings);
            break;
          }
          // Each occurrence of tag 74 carries one map entry, so a map with three keys passes
          // through this case three times; a later duplicate key overwrites an earlier one.
          case 74: {
            statusRules_.AddEntriesFrom(ref input, _map_statusRules_codec);
            break;
          }
          case 82: {
            if (globalRules_ == null) {
              GlobalRules = new global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigGlobalRulesDto();
            }
            input.ReadMessage(GlobalRules);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Project icon entry mode and value pair.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed partial class FrontendConfigProjectIconEntryDto : pb::IMessage<FrontendConfigProjectIconEntryDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Parser for icon entries; like the one above, it builds an empty instance for each parse.
    /// </summary>
    private static readonly pb::MessageParser<FrontendConfigProjectIconEntryDto> _parser = new pb::MessageParser<FrontendConfigProjectIconEntryDto>(() => new FrontendConfigProjectIconEntryDto());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<FrontendConfigProjectIconEntryDto> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 49 is this message's position in the file descriptor's message list, right after the
      // notification settings message at 48.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Config.V1.FrontendConfigReflection.Descriptor.MessageTypes[49]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FrontendConfigProjectIconEntryDto() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FrontendConfigProjectIconEntryDto(FrontendConfigProjectIconEntryDto other) : this() {
      // Strings are immutable, so assigning them is enough for an independent copy.
      iconMode_ = other.iconMode_;
      iconValue_ = other.iconValue_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FrontendConfigProjectIconEntryDto Clone() {
      return new FrontendConfigProjectIconEntryDto(this);
    }

    /// <summary>Field number for the "icon_mode" field.</summary>
    public const int IconModeFieldNumber = 1;
    /// <summary>
    /// Starts as the empty string, never null, and the setter keeps it that way, so Length can be
    /// read without a null check.
    /// </summary>
    private string iconMode_ = "";
    /// <summary>
    /// Icon mode for this entry.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string IconMode {
      get { return iconMode_; }
      set {
        // CheckNotNull throws on null, so the empty string is the only way to clear this field.
        iconMode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "icon_value" field.</summary>
    public const int IconValueFieldNumber = 2;
    private string iconValue_ = "";
    /// <summary>
    /// Icon value for this entry.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string IconValue {
      get { return iconValue_; }
      set {
        iconValue_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as FrontendConfigProjectIconEntryDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(FrontendConfigProjectIconEntryDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Ordinal string comparison, so values that differ only in case are not equal.
      if (IconMode != other.IconMode) return false;
      if (IconValue != other.IconValue) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // An empty string adds nothing to the hash, which keeps an unset entry at hash 1.
      if (IconMode.Length != 0) hash ^= IconMode.GetHashCode();
      if (IconValue.Length != 0) hash ^= IconValue.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Empty strings are not written; a reader treats a missing field as empty, so this
      // round-trips.
      if (IconMode.Length != 0) {
        // Tag 10 is field 1, length-delimited: (1 << 3) | 2.
        output.WriteRawTag(10);
        output.WriteString(IconMode);
      }
      if (IconValue.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(IconValue);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (IconMode.Length != 0) {
        // One tag byte plus what ComputeStringSize returns, which covers the length prefix and the
        // UTF-8 bytes. For IconMode "abc" that is 1 + (1 + 3) = 5 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(IconMode);
      }
      if (IconValue.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(IconValue);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(FrontendConfigProjectIconEntryDto other) {
      if (other == null) {
        return;
      }
      // An empty source string does not clear the current value; only a non-empty one replaces it.
      if (other.IconMode.Length != 0) {
        IconMode = other.IconMode;
      }
      if (other.IconValue.Length != 0) {
        IconValue = other.IconValue;
      }
      // Unknown fields are merged even when both known fields are empty.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads until the end of the input or an end-group tag. A field that appears twice keeps the
      // last value read.
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Unrecognised tags are stored and written back later, not dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Tag 10 is icon mode (field 1) and tag 18 is icon value (field 2), both
          // length-delimited strings.
          case 10: {
            IconMode = input.ReadString();
            break;
          }
          case 18: {
            // Assigned through the property, so the null check in its setter also applies to
            // values read from the wire.
            IconValue = input.ReadString();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
