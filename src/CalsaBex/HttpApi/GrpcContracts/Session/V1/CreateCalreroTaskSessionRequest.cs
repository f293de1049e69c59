/*
 * Holds a request to create a task session as a protocol buffers message with 27 fields: four
 * plain values, fifteen optional strings whose presence is a null check, one optional flag tracked
 * by a bit in _hasBits0, six repeated lists and a nested Value. Callers fill it through the
 * properties. WriteTo then emits only the present fields in field-number order, and CalculateSize
 * must predict exactly that byte count. Parser, MergeFrom(CodedInputStream) and InternalMergeFrom
 * read bytes back, keeping unrecognized fields in _unknownFields so they survive a round trip. The
 * copy constructor, Equals, GetHashCode, both writers, both readers and MergeFrom(other) each walk
 * the whole field list, so every field must appear in all of them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Session.V1 {

  #region Messages
  /// <summary>
  /// Sealed message type that implements both the classic IMessage contract and IBufferMessage,
  /// whose span-based InternalWriteTo and InternalMergeFrom do the real encoding work. The debugger
  /// display calls ToString, so inspecting an instance shows its JSON form.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class CreateCalreroTaskSessionRequest : pb::IMessage<CreateCalreroTaskSessionRequest>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory lambda builds a fresh empty instance for each parse, so parsed
    /// messages never share state with each other or with a cached instance.
    /// </summary>
    private static readonly pb::MessageParser<CreateCalreroTaskSessionRequest> _parser = new pb::MessageParser<CreateCalreroTaskSessionRequest>(() => new CreateCalreroTaskSessionRequest());
    /// <summary>
    /// Stays null until the reader meets a tag this type does not recognize, or a merge brings one
    /// in; every user of it checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits for fields that cannot use null to mean unset; only bit value 1 is used here,
    /// for pull_rebase_before_push, and the copy constructor copies the whole word.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<CreateCalreroTaskSessionRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Taken by position from the MessageTypes list of the shared file descriptor, so index 44
      // has to match this message's place in that list.
      get { return global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionsReflection.Descriptor.MessageTypes[44]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Explicit interface version that returns the same static descriptor, so reflection through
      // IMessage and direct use of the static property agree.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CreateCalreroTaskSessionRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CreateCalreroTaskSessionRequest(CreateCalreroTaskSessionRequest other) : this() {
      // Copying the presence word first keeps HasPullRebaseBeforePush equal on the copy, because
      // the raw bool alone does not tell whether the field was set.
      _hasBits0 = other._hasBits0;
      // Strings are immutable, so assigning the reference is enough; a null optional string stays
      // null and so stays unset on the copy.
      title_ = other.title_;
      isDefaultTitle_ = other.isDefaultTitle_;
      projectId_ = other.projectId_;
      promptId_ = other.promptId_;
      message_ = other.message_;
      // Each repeated field gets its own Clone because the target list is readonly and built in
      // the field initializer; sharing the reference would let adds on the copy change the
      // original.
      draftImageRefs_ = other.draftImageRefs_.Clone();
      repositoryPath_ = other.repositoryPath_;
      targetType_ = other.targetType_;
      vaultId_ = other.vaultId_;
      outputVaultId_ = other.outputVaultId_;
      referenceVaultIds_ = other.referenceVaultIds_.Clone();
      editableVaultIds_ = other.editableVaultIds_.Clone();
      targetProjects_ = other.targetProjects_.Clone();
      researchDirection_ = other.researchDirection_;
      presetTaskId_ = other.presetTaskId_;
      presetTaskLocale_ = other.presetTaskLocale_;
      // The nested Value is cloned only when present, so an absent input stays absent (null) on
      // the copy instead of becoming an empty Value.
      presetTaskInput_ = other.presetTaskInput_ != null ? other.presetTaskInput_.Clone() : null;
      repositoryUrls_ = other.repositoryUrls_.Clone();
      projectIds_ = other.projectIds_.Clone();
      needPush_ = other.needPush_;
      pullRebaseBeforePush_ = other.pullRebaseBeforePush_;
      targetBranchMode_ = other.targetBranchMode_;
      targetBranchName_ = other.targetBranchName_;
      scriptKey_ = other.scriptKey_;
      heroId_ = other.heroId_;
      heroSelectionMode_ = other.heroSelectionMode_;
      heroName_ = other.heroName_;
      // UnknownFieldSet.Clone takes the possibly null set directly, so a message with no unknown
      // fields yields a copy whose set is also null.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CreateCalreroTaskSessionRequest Clone() {
      // Clone simply runs the copy constructor, so any field added there is cloned here as well.
      return new CreateCalreroTaskSessionRequest(this);
    }

    /// <summary>Field number for the "title" field.</summary>
    public const int TitleFieldNumber = 1;
    /// <summary>
    /// Plain field with implicit presence: it starts as "" and can never be null, and an empty
    /// string is treated as absent when writing, hashing and merging.
    /// </summary>
    private string title_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Title {
      get { return title_; }
      set {
        // CheckNotNull throws on null, which keeps the getter and Length checks elsewhere from
        // ever seeing null.
        title_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "is_default_title" field.</summary>
    public const int IsDefaultTitleFieldNumber = 2;
    /// <summary>
    /// Plain bool with implicit presence: false is the default and is never written, so false and
    /// unset cannot be told apart.
    /// </summary>
    private bool isDefaultTitle_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsDefaultTitle {
      get { return isDefaultTitle_; }
      set {
        isDefaultTitle_ = value;
      }
    }

    /// <summary>Field number for the "project_id" field.</summary>
    public const int ProjectIdFieldNumber = 3;
    /// <summary>
    /// Like title_, an empty project id is not sent, so the receiver sees "" whether the caller
    /// left it alone or set it to empty.
    /// </summary>
    private string projectId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ProjectId {
      get { return projectId_; }
      set {
        projectId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "prompt_id" field.</summary>
    public const int PromptIdFieldNumber = 4;
    /// <summary>
    /// Value the getter reports while prompt_id is unset; the field itself stays null so presence
    /// can still be detected.
    /// </summary>
    private readonly static string PromptIdDefaultValue = "";

    /// <summary>
    /// Null here means unset; only the setter, ClearPromptId, the copy constructor and the reader
    /// change it.
    /// </summary>
    private string promptId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string PromptId {
      // Falls back to "" when unset, so callers always get a non-null string; use HasPromptId to
      // tell unset from an explicit empty string.
      get { return promptId_ ?? PromptIdDefaultValue; }
      set {
        // A null value throws rather than clearing the field; ClearPromptId is the way to make it
        // unset.
        promptId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "prompt_id" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPromptId {
      // True even when the value is "", because presence is the reference being non-null, not the
      // text being non-empty.
      get { return promptId_ != null; }
    }
    /// <summary>Clears the value of the "prompt_id" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPromptId() {
      // Setting the backing field to null makes the getter return "" again and drops the field
      // from the output.
      promptId_ = null;
    }

    /// <summary>Field number for the "message" field.</summary>
    public const int MessageFieldNumber = 5;
    private readonly static string MessageDefaultValue = "";

    /// <summary>
    /// Same null-as-unset scheme as prompt_id; an explicitly empty message is still written to the
    /// wire because HasMessage checks the reference.
    /// </summary>
    private string message_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Message {
      get { return message_ ?? MessageDefaultValue; }
      set {
        message_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "message" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMessage {
      get { return message_ != null; }
    }
    /// <summary>Clears the value of the "message" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMessage() {
      message_ = null;
    }

    /// <summary>Field number for the "draft_image_refs" field.</summary>
    public const int DraftImageRefsFieldNumber = 6;
    /// <summary>
    /// Codec for the repeated image references; 50 is the wire tag for field 6 with
    /// length-delimited type, (6 &lt;&lt; 3) | 2, written before each element.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionMessageImageRefDto> _repeated_draftImageRefs_codec
        = pb::FieldCodec.ForMessage(50, global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionMessageImageRefDto.Parser);
    /// <summary>
    /// Readonly list with no setter: callers add, remove or clear items in place, and the reader
    /// and MergeFrom append to this same instance.
    /// </summary>
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionMessageImageRefDto> draftImageRefs_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionMessageImageRefDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionMessageImageRefDto> DraftImageRefs {
      get { return draftImageRefs_; }
    }

    /// <summary>Field number for the "repository_path" field.</summary>
    public const int RepositoryPathFieldNumber = 7;
    private readonly static string RepositoryPathDefaultValue = "";

    /// <summary>
    /// Optional string with null-as-unset presence and a "" default, written under tag 58, (7
    /// &lt;&lt; 3) | 2.
    /// </summary>
    private string repositoryPath_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RepositoryPath {
      get { return repositoryPath_ ?? RepositoryPathDefaultValue; }
      set {
        repositoryPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "repository_path" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasRepositoryPath {
      get { return repositoryPath_ != null; }
    }
    /// <summary>Clears the value of the "repository_path" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearRepositoryPath() {
      repositoryPath_ = null;
    }

    /// <summary>Field number for the "target_type" field.</summary>
    public const int TargetTypeFieldNumber = 8;
    private readonly static string TargetTypeDefaultValue = "";

    /// <summary>
    /// Optional string using the same null-as-unset rule, written under tag 66, (8 &lt;&lt; 3) | 2.
    /// </summary>
    private string targetType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string TargetType {
      get { return targetType_ ?? TargetTypeDefaultValue; }
      set {
        targetType_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "target_type" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTargetType {
      get { return targetType_ != null; }
    }
    /// <summary>Clears the value of the "target_type" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTargetType() {
      targetType_ = null;
    }

    /// <summary>Field number for the "vault_id" field.</summary>
    public const int VaultIdFieldNumber = 9;
    private readonly static string VaultIdDefaultValue = "";

    /// <summary>
    /// Optional string whose presence is the reference being non-null; tag 74 is (9 &lt;&lt; 3) |
    /// 2.
    /// </summary>
    private string vaultId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string VaultId {
      get { return vaultId_ ?? VaultIdDefaultValue; }
      set {
        vaultId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "vault_id" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasVaultId {
      get { return vaultId_ != null; }
    }
    /// <summary>Clears the value of the "vault_id" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearVaultId() {
      vaultId_ = null;
    }

    /// <summary>Field number for the "output_vault_id" field.</summary>
    public const int OutputVaultIdFieldNumber = 10;
    private readonly static string OutputVaultIdDefaultValue = "";

    /// <summary>
    /// Optional string kept apart from vault_id; tag 82 is (10 &lt;&lt; 3) | 2.
    /// </summary>
    private string outputVaultId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string OutputVaultId {
      get { return outputVaultId_ ?? OutputVaultIdDefaultValue; }
      set {
        outputVaultId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "output_vault_id" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasOutputVaultId {
      get { return outputVaultId_ != null; }
    }
    /// <summary>Clears the value of the "output_vault_id" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearOutputVaultId() {
      outputVaultId_ = null;
    }

    /// <summary>Field number for the "reference_vault_ids" field.</summary>
    public const int ReferenceVaultIdsFieldNumber = 11;
    /// <summary>
    /// Codec for repeated strings; 90 is (11 &lt;&lt; 3) | 2, and each string is written as its own
    /// tagged entry because strings cannot be packed.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_referenceVaultIds_codec
        = pb::FieldCodec.ForString(90);
    private readonly pbc::RepeatedField<string> referenceVaultIds_ = new pbc::RepeatedField<string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> ReferenceVaultIds {
      get { return referenceVaultIds_; }
    }

    /// <summary>Field number for the "editable_vault_ids" field.</summary>
    public const int EditableVaultIdsFieldNumber = 12;
    /// <summary>
    /// Tag 98 is (12 &lt;&lt; 3) | 2; each editable vault id is encoded as a separate tagged
    /// string.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_editableVaultIds_codec
        = pb::FieldCodec.ForString(98);
    private readonly pbc::RepeatedField<string> editableVaultIds_ = new pbc::RepeatedField<string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> EditableVaultIds {
      get { return editableVaultIds_; }
    }

    /// <summary>Field number for the "target_projects" field.</summary>
    public const int TargetProjectsFieldNumber = 13;
    /// <summary>
    /// Message codec for field 13; 106 is (13 &lt;&lt; 3) | 2, and each element is parsed with the
    /// TargetProjectReferenceDto parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.TargetProjectReferenceDto> _repeated_targetProjects_codec
        = pb::FieldCodec.ForMessage(106, global::CalsaBex.HttpApi.GrpcContracts.Session.V1.TargetProjectReferenceDto.Parser);
    private readonly pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.TargetProjectReferenceDto> targetProjects_ = new pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.TargetProjectReferenceDto>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.TargetProjectReferenceDto> TargetProjects {
      get { return targetProjects_; }
    }

    /// <summary>Field number for the "research_direction" field.</summary>
    public const int ResearchDirectionFieldNumber = 14;
    private readonly static string ResearchDirectionDefaultValue = "";

    /// <summary>
    /// Optional string with null-as-unset presence; tag 114 is (14 &lt;&lt; 3) | 2, still small
    /// enough to fit in one tag byte.
    /// </summary>
    private string researchDirection_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ResearchDirection {
      get { return researchDirection_ ?? ResearchDirectionDefaultValue; }
      set {
        researchDirection_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "research_direction" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasResearchDirection {
      get { return researchDirection_ != null; }
    }
    /// <summary>Clears the value of the "research_direction" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearResearchDirection() {
      researchDirection_ = null;
    }

    /// <summary>Field number for the "preset_task_id" field.</summary>
    public const int PresetTaskIdFieldNumber = 15;
    private readonly static string PresetTaskIdDefaultValue = "";

    /// <summary>
    /// Optional string; tag 122, (15 &lt;&lt; 3) | 2, is the last tag in this message that fits in
    /// a single byte.
    /// </summary>
    private string presetTaskId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string PresetTaskId {
      get { return presetTaskId_ ?? PresetTaskIdDefaultValue; }
      set {
        presetTaskId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "preset_task_id" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPresetTaskId {
      get { return presetTaskId_ != null; }
    }
    /// <summary>Clears the value of the "preset_task_id" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPresetTaskId() {
      presetTaskId_ = null;
    }

    /// <summary>Field number for the "preset_task_locale" field.</summary>
    public const int PresetTaskLocaleFieldNumber = 16;
    private readonly static string PresetTaskLocaleDefaultValue = "";

    /// <summary>
    /// Optional string for field 16; its tag 130 is at least 128, so it takes two bytes on the
    /// wire, which is why its size adds 2.
    /// </summary>
    private string presetTaskLocale_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string PresetTaskLocale {
      get { return presetTaskLocale_ ?? PresetTaskLocaleDefaultValue; }
      set {
        presetTaskLocale_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "preset_task_locale" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPresetTaskLocale {
      get { return presetTaskLocale_ != null; }
    }
    /// <summary>Clears the value of the "preset_task_locale" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPresetTaskLocale() {
      presetTaskLocale_ = null;
    }

    /// <summary>Field number for the "preset_task_input" field.</summary>
    public const int PresetTaskInputFieldNumber = 17;
    /// <summary>
    /// Nested protobuf Value whose presence is a null reference; it can carry any JSON-like value
    /// (null, number, string, bool, struct or list).
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Value presetTaskInput_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Value PresetTaskInput {
      get { return presetTaskInput_; }
      set {
        // No null check here, unlike the string setters: assigning null is how the nested value is
        // cleared, and the writer then skips it.
        presetTaskInput_ = value;
      }
    }

    /// <summary>Field number for the "repository_urls" field.</summary>
    public const int RepositoryUrlsFieldNumber = 18;
    /// <summary>
    /// Tag 146 is (18 &lt;&lt; 3) | 2; the codec writes it as the two-byte varint before each URL.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_repositoryUrls_codec
        = pb::FieldCodec.ForString(146);
    private readonly pbc::RepeatedField<string> repositoryUrls_ = new pbc::RepeatedField<string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> RepositoryUrls {
      get { return repositoryUrls_; }
    }

    /// <summary>Field number for the "project_ids" field.</summary>
    public const int ProjectIdsFieldNumber = 19;
    /// <summary>
    /// Tag 154 is (19 &lt;&lt; 3) | 2, again a two-byte tag for each project id entry.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_projectIds_codec
        = pb::FieldCodec.ForString(154);
    private readonly pbc::RepeatedField<string> projectIds_ = new pbc::RepeatedField<string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> ProjectIds {
      get { return projectIds_; }
    }

    /// <summary>Field number for the "need_push" field.</summary>
    public const int NeedPushFieldNumber = 20;
    /// <summary>
    /// Plain bool with implicit presence, like is_default_title: only true is written, under the
    /// two-byte tag 160, (20 &lt;&lt; 3) | 0.
    /// </summary>
    private bool needPush_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool NeedPush {
      get { return needPush_; }
      set {
        needPush_ = value;
      }
    }

    /// <summary>Field number for the "pull_rebase_before_push" field.</summary>
    public const int PullRebaseBeforePushFieldNumber = 21;
    /// <summary>
    /// Value the getter reports while presence bit 1 is clear, whatever pullRebaseBeforePush_
    /// holds.
    /// </summary>
    private readonly static bool PullRebaseBeforePushDefaultValue = false;

    private bool pullRebaseBeforePush_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool PullRebaseBeforePush {
      // Reads the stored value only when bit 1 is set. For example, after setting true and then
      // calling the clear method, the bits go 1 then 0 and the getter returns false, though the
      // backing bool still holds true.
      get { if ((_hasBits0 & 1) != 0) { return pullRebaseBeforePush_; } else { return PullRebaseBeforePushDefaultValue; } }
      set {
        // Setting the bit marks the field present even when the value is false, so an explicit
        // false is still written and still counted by HasPullRebaseBeforePush.
        _hasBits0 |= 1;
        pullRebaseBeforePush_ = value;
      }
    }
    /// <summary>Gets whether the "pull_rebase_before_push" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPullRebaseBeforePush {
      // Presence comes only from the bit, never from the value, which lets an explicit false be
      // told apart from unset.
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "pull_rebase_before_push" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPullRebaseBeforePush() {
      // Clears only the presence bit and leaves the stored bool alone; the getter and writer both
      // look at the bit first, so the old value is hidden.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "target_branch_mode" field.</summary>
    public const int TargetBranchModeFieldNumber = 22;
    private readonly static string TargetBranchModeDefaultValue = "";

    /// <summary>
    /// Optional string; tag 178 is (22 &lt;&lt; 3) | 2, a two-byte tag.
    /// </summary>
    private string targetBranchMode_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string TargetBranchMode {
      get { return targetBranchMode_ ?? TargetBranchModeDefaultValue; }
      set {
        targetBranchMode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "target_branch_mode" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTargetBranchMode {
      get { return targetBranchMode_ != null; }
    }
    /// <summary>Clears the value of the "target_branch_mode" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTargetBranchMode() {
      targetBranchMode_ = null;
    }

    /// <summary>Field number for the "target_branch_name" field.</summary>
    public const int TargetBranchNameFieldNumber = 23;
    private readonly static string TargetBranchNameDefaultValue = "";

    /// <summary>
    /// Optional string; tag 186 is (23 &lt;&lt; 3) | 2.
    /// </summary>
    private string targetBranchName_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string TargetBranchName {
      get { return targetBranchName_ ?? TargetBranchNameDefaultValue; }
      set {
        targetBranchName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "target_branch_name" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTargetBranchName {
      get { return targetBranchName_ != null; }
    }
    /// <summary>Clears the value of the "target_branch_name" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTargetBranchName() {
      targetBranchName_ = null;
    }

    /// <summary>Field number for the "script_key" field.</summary>
    public const int ScriptKeyFieldNumber = 24;
    private readonly static string ScriptKeyDefaultValue = "";

    /// <summary>
    /// Optional string with null-as-unset presence; tag 194 is (24 &lt;&lt; 3) | 2.
    /// </summary>
    private string scriptKey_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ScriptKey {
      get { return scriptKey_ ?? ScriptKeyDefaultValue; }
      set {
        scriptKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "script_key" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasScriptKey {
      get { return scriptKey_ != null; }
    }
    /// <summary>Clears the value of the "script_key" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearScriptKey() {
      scriptKey_ = null;
    }

    /// <summary>Field number for the "hero_id" field.</summary>
    public const int HeroIdFieldNumber = 25;
    private readonly static string HeroIdDefaultValue = "";

    /// <summary>
    /// Optional string; tag 202 is (25 &lt;&lt; 3) | 2, and an explicit "" is still sent because
    /// presence is the reference.
    /// </summary>
    private string heroId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string HeroId {
      get { return heroId_ ?? HeroIdDefaultValue; }
      set {
        heroId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "hero_id" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasHeroId {
      get { return heroId_ != null; }
    }
    /// <summary>Clears the value of the "hero_id" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearHeroId() {
      heroId_ = null;
    }

    /// <summary>Field number for the "hero_selection_mode" field.</summary>
    public const int HeroSelectionModeFieldNumber = 26;
    private readonly static string HeroSelectionModeDefaultValue = "";

    /// <summary>
    /// Optional string; tag 210 is (26 &lt;&lt; 3) | 2.
    /// </summary>
    private string heroSelectionMode_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string HeroSelectionMode {
      get { return heroSelectionMode_ ?? HeroSelectionModeDefaultValue; }
      set {
        heroSelectionMode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "hero_selection_mode" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasHeroSelectionMode {
      get { return heroSelectionMode_ != null; }
    }
    /// <summary>Clears the value of the "hero_selection_mode" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearHeroSelectionMode() {
      heroSelectionMode_ = null;
    }

    /// <summary>Field number for the "hero_name" field.</summary>
    public const int HeroNameFieldNumber = 27;
    private readonly static string HeroNameDefaultValue = "";

    /// <summary>
    /// Highest-numbered field, stored as an optional string under tag 218, (27 &lt;&lt; 3) | 2.
    /// </summary>
    private string heroName_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string HeroName {
      get { return heroName_ ?? HeroNameDefaultValue; }
      set {
        heroName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "hero_name" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasHeroName {
      get { return heroName_ != null; }
    }
    /// <summary>Clears the value of the "hero_name" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearHeroName() {
      heroName_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast turns any other type, and null, into null, which the typed overload then
      // reports as not equal.
      return Equals(other as CreateCalreroTaskSessionRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(CreateCalreroTaskSessionRequest other) {
      // A null argument is never equal, so the checks below can read other freely.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      // Same reference short-cuts to equal without comparing the 27 fields.
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares through the getters, so an unset optional string and one set to "" both read as
      // "" and compare equal here; the same holds for unset and false on pull_rebase_before_push.
      if (Title != other.Title) return false;
      if (IsDefaultTitle != other.IsDefaultTitle) return false;
      if (ProjectId != other.ProjectId) return false;
      if (PromptId != other.PromptId) return false;
      if (Message != other.Message) return false;
      // RepeatedField equality compares count and then each element in order, so the same items in
      // a different order are not equal.
      if(!draftImageRefs_.Equals(other.draftImageRefs_)) return false;
      if (RepositoryPath != other.RepositoryPath) return false;
      if (TargetType != other.TargetType) return false;
      if (VaultId != other.VaultId) return false;
      if (OutputVaultId != other.OutputVaultId) return false;
      if(!referenceVaultIds_.Equals(other.referenceVaultIds_)) return false;
      if(!editableVaultIds_.Equals(other.editableVaultIds_)) return false;
      if(!targetProjects_.Equals(other.targetProjects_)) return false;
      if (ResearchDirection != other.ResearchDirection) return false;
      if (PresetTaskId != other.PresetTaskId) return false;
      if (PresetTaskLocale != other.PresetTaskLocale) return false;
      // object.Equals treats two null values as equal and one null against one present value as
      // not equal, before calling Value's own Equals.
      if (!object.Equals(PresetTaskInput, other.PresetTaskInput)) return false;
      if(!repositoryUrls_.Equals(other.repositoryUrls_)) return false;
      if(!projectIds_.Equals(other.projectIds_)) return false;
      if (NeedPush != other.NeedPush) return false;
      if (PullRebaseBeforePush != other.PullRebaseBeforePush) return false;
      if (TargetBranchMode != other.TargetBranchMode) return false;
      if (TargetBranchName != other.TargetBranchName) return false;
      if (ScriptKey != other.ScriptKey) return false;
      if (HeroId != other.HeroId) return false;
      if (HeroSelectionMode != other.HeroSelectionMode) return false;
      if (HeroName != other.HeroName) return false;
      // Unknown fields take part too, so two messages that differ only in fields this type does
      // not know are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts from 1 and XORs in the hash of each present field; absent optional fields and empty
      // plain fields leave the hash unchanged.
      int hash = 1;
      if (Title.Length != 0) hash ^= Title.GetHashCode();
      if (IsDefaultTitle != false) hash ^= IsDefaultTitle.GetHashCode();
      if (ProjectId.Length != 0) hash ^= ProjectId.GetHashCode();
      // The Has check means an unset prompt id adds nothing, while a set one, even "", mixes in
      // its string hash.
      if (HasPromptId) hash ^= PromptId.GetHashCode();
      if (HasMessage) hash ^= Message.GetHashCode();
      // Repeated fields are always mixed in; their hash depends on their contents and order.
      hash ^= draftImageRefs_.GetHashCode();
      if (HasRepositoryPath) hash ^= RepositoryPath.GetHashCode();
      if (HasTargetType) hash ^= TargetType.GetHashCode();
      if (HasVaultId) hash ^= VaultId.GetHashCode();
      if (HasOutputVaultId) hash ^= OutputVaultId.GetHashCode();
      hash ^= referenceVaultIds_.GetHashCode();
      hash ^= editableVaultIds_.GetHashCode();
      hash ^= targetProjects_.GetHashCode();
      if (HasResearchDirection) hash ^= ResearchDirection.GetHashCode();
      if (HasPresetTaskId) hash ^= PresetTaskId.GetHashCode();
      if (HasPresetTaskLocale) hash ^= PresetTaskLocale.GetHashCode();
      // Tests the backing field directly so an absent nested value is skipped rather than hashed.
      if (presetTaskInput_ != null) hash ^= PresetTaskInput.GetHashCode();
      hash ^= repositoryUrls_.GetHashCode();
      hash ^= projectIds_.GetHashCode();
      if (NeedPush != false) hash ^= NeedPush.GetHashCode();
      if (HasPullRebaseBeforePush) hash ^= PullRebaseBeforePush.GetHashCode();
      if (HasTargetBranchMode) hash ^= TargetBranchMode.GetHashCode();
      if (HasTargetBranchName) hash ^= TargetBranchName.GetHashCode();
      if (HasScriptKey) hash ^= ScriptKey.GetHashCode();
      if (HasHeroId) hash ^= HeroId.GetHashCode();
      if (HasHeroSelectionMode) hash ^= HeroSelectionMode.GetHashCode();
      if (HasHeroName) hash ^= HeroName.GetHashCode();
      // Unknown fields join the hash only once some have been recorded.
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Uses the protobuf diagnostic JSON formatter, which the debugger display above also relies
      // on.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands the stream to the library, which calls InternalWriteTo through IBufferMessage;
      // callers usually size the buffer first with CalculateSize.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order. Tag 10 is (1 << 3) | 2, and an empty title is
      // skipped because it equals the default.
      if (Title.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Title);
      }
      if (IsDefaultTitle != false) {
        // Tag 16 is (2 << 3) | 0, varint type, used for a bool that is written only when true.
        output.WriteRawTag(16);
        output.WriteBool(IsDefaultTitle);
      }
      if (ProjectId.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(ProjectId);
      }
      // Optional strings are written whenever the reference is set, even when the text is empty,
      // unlike title and project_id above.
      if (HasPromptId) {
        output.WriteRawTag(34);
        output.WriteString(PromptId);
      }
      if (HasMessage) {
        output.WriteRawTag(42);
        output.WriteString(Message);
      }
      // The codec writes each element with tag 50 and a length prefix; an empty list writes
      // nothing at all.
      draftImageRefs_.WriteTo(ref output, _repeated_draftImageRefs_codec);
      if (HasRepositoryPath) {
        output.WriteRawTag(58);
        output.WriteString(RepositoryPath);
      }
      if (HasTargetType) {
        output.WriteRawTag(66);
        output.WriteString(TargetType);
      }
      if (HasVaultId) {
        output.WriteRawTag(74);
        output.WriteString(VaultId);
      }
      if (HasOutputVaultId) {
        output.WriteRawTag(82);
        output.WriteString(OutputVaultId);
      }
      // Repeated strings are written inline at their field-number position, each element carrying
      // its own tag.
      referenceVaultIds_.WriteTo(ref output, _repeated_referenceVaultIds_codec);
      editableVaultIds_.WriteTo(ref output, _repeated_editableVaultIds_codec);
      targetProjects_.WriteTo(ref output, _repeated_targetProjects_codec);
      if (HasResearchDirection) {
        output.WriteRawTag(114);
        output.WriteString(ResearchDirection);
      }
      if (HasPresetTaskId) {
        output.WriteRawTag(122);
        output.WriteString(PresetTaskId);
      }
      if (HasPresetTaskLocale) {
        // 130 encoded as a varint needs two bytes, 0x82 then 0x01, which WriteRawTag takes as the
        // pair 130, 1.
        output.WriteRawTag(130, 1);
        output.WriteString(PresetTaskLocale);
      }
      if (presetTaskInput_ != null) {
        // Tag 138 for field 17, (17 << 3) | 2, encoded as 138, 1; WriteMessage adds the nested
        // value's length prefix before its bytes.
        output.WriteRawTag(138, 1);
        output.WriteMessage(PresetTaskInput);
      }
      repositoryUrls_.WriteTo(ref output, _repeated_repositoryUrls_codec);
      projectIds_.WriteTo(ref output, _repeated_projectIds_codec);
      if (NeedPush != false) {
        // Tag 160, 1 is field 20 with varint type; only a true need_push reaches the wire.
        output.WriteRawTag(160, 1);
        output.WriteBool(NeedPush);
      }
      if (HasPullRebaseBeforePush) {
        // Written whenever the presence bit is set, so an explicit false produces the bytes 168,
        // 1, 0.
        output.WriteRawTag(168, 1);
        output.WriteBool(PullRebaseBeforePush);
      }
      if (HasTargetBranchMode) {
        output.WriteRawTag(178, 1);
        output.WriteString(TargetBranchMode);
      }
      if (HasTargetBranchName) {
        output.WriteRawTag(186, 1);
        output.WriteString(TargetBranchName);
      }
      if (HasScriptKey) {
        output.WriteRawTag(194, 1);
        output.WriteString(ScriptKey);
      }
      if (HasHeroId) {
        output.WriteRawTag(202, 1);
        output.WriteString(HeroId);
      }
      if (HasHeroSelectionMode) {
        output.WriteRawTag(210, 1);
        output.WriteString(HeroSelectionMode);
      }
      if (HasHeroName) {
        output.WriteRawTag(218, 1);
        output.WriteString(HeroName);
      }
      // Unrecognized fields are written last, so they follow all known fields in the output
      // whatever order they arrived in.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must add up to exactly the bytes InternalWriteTo emits, using the same presence checks, or
      // a buffer sized from it will not match the write.
      int size = 0;
      if (Title.Length != 0) {
        // One tag byte plus the length-prefixed UTF-8 text: for a title "abc" that is 1 + (1 + 3)
        // = 5 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Title);
      }
      if (IsDefaultTitle != false) {
        // One tag byte plus one byte for the encoded true.
        size += 1 + 1;
      }
      if (ProjectId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProjectId);
      }
      if (HasPromptId) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PromptId);
      }
      if (HasMessage) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Message);
      }
      // The codec includes each element's tag and length prefix, and yields 0 for an empty list.
      size += draftImageRefs_.CalculateSize(_repeated_draftImageRefs_codec);
      if (HasRepositoryPath) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RepositoryPath);
      }
      if (HasTargetType) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(TargetType);
      }
      if (HasVaultId) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(VaultId);
      }
      if (HasOutputVaultId) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(OutputVaultId);
      }
      size += referenceVaultIds_.CalculateSize(_repeated_referenceVaultIds_codec);
      size += editableVaultIds_.CalculateSize(_repeated_editableVaultIds_codec);
      size += targetProjects_.CalculateSize(_repeated_targetProjects_codec);
      if (HasResearchDirection) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ResearchDirection);
      }
      if (HasPresetTaskId) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PresetTaskId);
      }
      if (HasPresetTaskLocale) {
        // Tags from field 16 upward take two bytes, so these entries add 2 rather than 1 before
        // the length-prefixed text.
        size += 2 + pb::CodedOutputStream.ComputeStringSize(PresetTaskLocale);
      }
      if (presetTaskInput_ != null) {
        // Two tag bytes plus the nested message size with its length prefix.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(PresetTaskInput);
      }
      size += repositoryUrls_.CalculateSize(_repeated_repositoryUrls_codec);
      size += projectIds_.CalculateSize(_repeated_projectIds_codec);
      if (NeedPush != false) {
        // Two tag bytes for tag 160 plus one byte for the bool.
        size += 2 + 1;
      }
      if (HasPullRebaseBeforePush) {
        // Counted whenever the presence bit is set, matching the writer, so an explicit false
        // still adds 3 bytes.
        size += 2 + 1;
      }
      if (HasTargetBranchMode) {
        size += 2 + pb::CodedOutputStream.ComputeStringSize(TargetBranchMode);
      }
      if (HasTargetBranchName) {
        size += 2 + pb::CodedOutputStream.ComputeStringSize(TargetBranchName);
      }
      if (HasScriptKey) {
        size += 2 + pb::CodedOutputStream.ComputeStringSize(ScriptKey);
      }
      if (HasHeroId) {
        size += 2 + pb::CodedOutputStream.ComputeStringSize(HeroId);
      }
      if (HasHeroSelectionMode) {
        size += 2 + pb::CodedOutputStream.ComputeStringSize(HeroSelectionMode);
      }
      if (HasHeroName) {
        size += 2 + pb::CodedOutputStream.ComputeStringSize(HeroName);
      }
      if (_unknownFields != null) {
        // Adds the bytes of the preserved unknown fields, which the writer appends at the end.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(CreateCalreroTaskSessionRequest other) {
      // Merging null changes nothing.
      if (other == null) {
        return;
      }
      // Plain fields copy only non-empty or true values, so a merge can never reset them back to
      // their defaults.
      if (other.Title.Length != 0) {
        Title = other.Title;
      }
      if (other.IsDefaultTitle != false) {
        IsDefaultTitle = other.IsDefaultTitle;
      }
      if (other.ProjectId.Length != 0) {
        ProjectId = other.ProjectId;
      }
      // Optional fields copy whenever the other message has them set, including an explicit "",
      // which overwrites the current value.
      if (other.HasPromptId) {
        PromptId = other.PromptId;
      }
      if (other.HasMessage) {
        Message = other.Message;
      }
      // Repeated fields are appended, not replaced: merging the same source twice doubles its
      // entries.
      draftImageRefs_.Add(other.draftImageRefs_);
      if (other.HasRepositoryPath) {
        RepositoryPath = other.RepositoryPath;
      }
      if (other.HasTargetType) {
        TargetType = other.TargetType;
      }
      if (other.HasVaultId) {
        VaultId = other.VaultId;
      }
      if (other.HasOutputVaultId) {
        OutputVaultId = other.OutputVaultId;
      }
      referenceVaultIds_.Add(other.referenceVaultIds_);
      editableVaultIds_.Add(other.editableVaultIds_);
      targetProjects_.Add(other.targetProjects_);
      if (other.HasResearchDirection) {
        ResearchDirection = other.ResearchDirection;
      }
      if (other.HasPresetTaskId) {
        PresetTaskId = other.PresetTaskId;
      }
      if (other.HasPresetTaskLocale) {
        PresetTaskLocale = other.PresetTaskLocale;
      }
      // A present nested value is merged into this one, and an empty Value is created first when
      // this message has none, so fields of both end up combined.
      if (other.presetTaskInput_ != null) {
        if (presetTaskInput_ == null) {
          PresetTaskInput = new global::Google.Protobuf.WellKnownTypes.Value();
        }
        PresetTaskInput.MergeFrom(other.PresetTaskInput);
      }
      repositoryUrls_.Add(other.repositoryUrls_);
      projectIds_.Add(other.projectIds_);
      if (other.NeedPush != false) {
        NeedPush = other.NeedPush;
      }
      // Copies through the setter, which also sets presence bit 1 here, so an explicit false in
      // the source becomes an explicit false in this message.
      if (other.HasPullRebaseBeforePush) {
        PullRebaseBeforePush = other.PullRebaseBeforePush;
      }
      if (other.HasTargetBranchMode) {
        TargetBranchMode = other.TargetBranchMode;
      }
      if (other.HasTargetBranchName) {
        TargetBranchName = other.TargetBranchName;
      }
      if (other.HasScriptKey) {
        ScriptKey = other.ScriptKey;
      }
      if (other.HasHeroId) {
        HeroId = other.HeroId;
      }
      if (other.HasHeroSelectionMode) {
        HeroSelectionMode = other.HeroSelectionMode;
      }
      if (other.HasHeroName) {
        HeroName = other.HeroName;
      }
      // Combines both unknown-field sets; the helper handles either side being null and returns
      // the set to store.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // The library reads through IBufferMessage.InternalMergeFrom; reading into a message that
      // already holds data merges rather than replaces.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop; each tag is the full
      // varint value, such as 130 for field 16.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 is an end-group marker; returning here lets an enclosing group reader take
        // over, and the rest of this input is not read by this loop.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag not listed below, including a known field number sent with a different wire
            // type, is stored in the unknown set and written back out later.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // For a scalar field seen more than once, each read overwrites the last, so the final
          // occurrence wins.
          case 10: {
            Title = input.ReadString();
            break;
          }
          case 16: {
            IsDefaultTitle = input.ReadBool();
            break;
          }
          case 26: {
            ProjectId = input.ReadString();
            break;
          }
          case 34: {
            PromptId = input.ReadString();
            break;
          }
          case 42: {
            Message = input.ReadString();
            break;
          }
          case 50: {
            // Each tag-50 occurrence adds one parsed image reference to the end of the existing
            // list.
            draftImageRefs_.AddEntriesFrom(ref input, _repeated_draftImageRefs_codec);
            break;
          }
          case 58: {
            RepositoryPath = input.ReadString();
            break;
          }
          case 66: {
            TargetType = input.ReadString();
            break;
          }
          case 74: {
            VaultId = input.ReadString();
            break;
          }
          case 82: {
            OutputVaultId = input.ReadString();
            break;
          }
          case 90: {
            // Each tag-90 occurrence appends one string, so the list keeps the order the strings
            // arrived in.
            referenceVaultIds_.AddEntriesFrom(ref input, _repeated_referenceVaultIds_codec);
            break;
          }
          case 98: {
            editableVaultIds_.AddEntriesFrom(ref input, _repeated_editableVaultIds_codec);
            break;
          }
          case 106: {
            targetProjects_.AddEntriesFrom(ref input, _repeated_targetProjects_codec);
            break;
          }
          case 114: {
            ResearchDirection = input.ReadString();
            break;
          }
          case 122: {
            PresetTaskId = input.ReadString();
            break;
          }
          // Two-byte tags are matched by their full decoded value, 130 here, not by their first
          // byte.
          case 130: {
            PresetTaskLocale = input.ReadString();
            break;
          }
          case 138: {
            // Reuses an existing nested value so repeated occurrences of tag 138 merge into one
            // Value instead of replacing it.
            if (presetTaskInput_ == null) {
              PresetTaskInput = new global::Google.Protobuf.WellKnownTypes.Value();
            }
            input.ReadMessage(PresetTaskInput);
            break;
          }
          case 146: {
            repositoryUrls_.AddEntriesFrom(ref input, _repeated_repositoryUrls_codec);
            break;
          }
          case 154: {
            projectIds_.AddEntriesFrom(ref input, _repeated_projectIds_codec);
            break;
          }
          case 160: {
            // Setting through the property marks nothing extra here, since need_push has no
            // presence bit.
            NeedPush = input.ReadBool();
            break;
          }
          case 168: {
            // The setter turns on presence bit 1, so a false read from the wire still reports as
            // present.
            PullRebaseBeforePush = input.ReadBool();
            break;
          }
          case 178: {
            TargetBranchMode = input.ReadString();
            break;
          }
          case 186: {
            TargetBranchName = input.ReadString();
            break;
          }
          case 194: {
            ScriptKey = input.ReadString();
            break;
          }
          case 202: {
            HeroId = input.ReadString();
            break;
          }
          case 210: {
            HeroSelectionMode = input.ReadString();
            break;
          }
          case 218: {
            // Last known field; reading it through the setter makes HasHeroName true even when the
            // decoded text is empty.
            HeroName = input.ReadString();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
