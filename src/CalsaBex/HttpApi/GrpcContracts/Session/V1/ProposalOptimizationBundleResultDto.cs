/*
 * Holds the result of a proposal optimization bundle as a Protocol Buffers message: four text
 * fields, a nested scenario-settings message, a nested validation result, a raw response string,
 * and any unrecognized fields kept from parsing. Callers fill it through the properties.
 * InternalWriteTo and CalculateSize visit the same fields in the same order and skip the same
 * unset ones, so the computed size matches the bytes written. Bytes come in through Parser or
 * MergeFrom(CodedInputStream), which feed tags into InternalMergeFrom, while MergeFrom(other) and
 * the copy constructor combine or duplicate instances in memory. Fields 1, 2 and 7 track presence
 * through null backing fields; fields 3 and 4 are never null and only tell empty from non-empty.
 */
namespace CalsaBex.HttpApi.GrpcContracts.Session.V1 {
    /// <summary>
    /// The debugger shows the JSON diagnostic text from ToString, and nq drops the surrounding
    /// quotes.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class ProposalOptimizationBundleResultDto : global::Google.Protobuf.IMessage<ProposalOptimizationBundleResultDto>, global::Google.Protobuf.IBufferMessage {
        /// <summary>
        /// One shared parser for all callers; its factory returns a fresh empty instance for each
        /// parse, which is then filled from the input.
        /// </summary>
        private static readonly global::Google.Protobuf.MessageParser<ProposalOptimizationBundleResultDto> _parser = new global::Google.Protobuf.MessageParser<ProposalOptimizationBundleResultDto>(() => new ProposalOptimizationBundleResultDto());
        /// <summary>
        /// Stays null until a tag outside the handled cases is read, or until a merge or clone
        /// brings unknown fields in. Once set, it is written back on serialization and counted in
        /// equality, hashing and size.
        /// </summary>
        private global::Google.Protobuf.UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static global::Google.Protobuf.MessageParser<ProposalOptimizationBundleResultDto> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor {
            // Returns the entry at position 33 of the reflection class's message list, so this
            // index has to match this message's position in that list.
            get { return global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionProposalReflection.Descriptor.MessageTypes[33]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor {
            get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ProposalOptimizationBundleResultDto() {
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ProposalOptimizationBundleResultDto(ProposalOptimizationBundleResultDto other) : this() {
            // Strings are immutable, so sharing the reference is enough. A null backing field is
            // copied as null, so the copy reports the same HasOptimizedTitle,
            // HasOptimizedProposalMarkdown and HasRawResponse as the source.
            optimizedTitle_ = other.optimizedTitle_;
            optimizedProposalMarkdown_ = other.optimizedProposalMarkdown_;
            optimizedProposalName_ = other.optimizedProposalName_;
            optimizedDescription_ = other.optimizedDescription_;
            // The nested messages are cloned rather than shared, so later edits to the copy's
            // ScenarioSettings or Validation do not reach the original.
            scenarioSettings_ = other.scenarioSettings_ != null ? other.scenarioSettings_.Clone() : null;
            validation_ = other.validation_ != null ? other.validation_.Clone() : null;
            rawResponse_ = other.rawResponse_;
            _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ProposalOptimizationBundleResultDto Clone() {
            return new ProposalOptimizationBundleResultDto(this);
        }

        /// <summary>Field number for the "optimized_title" field.</summary>
        public const int OptimizedTitleFieldNumber = 1;
        /// <summary>
        /// The getter returns this when the field is unset. It is never stored in the backing
        /// field, so reading the property leaves HasOptimizedTitle false.
        /// </summary>
        private static readonly string OptimizedTitleDefaultValue = "";

        private string optimizedTitle_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string OptimizedTitle {
            get { return optimizedTitle_ ?? OptimizedTitleDefaultValue; }
            set {
                // CheckNotNull throws ArgumentNullException for null. Use ClearOptimizedTitle to
                // unset the field. Assigning "" still counts as set and is serialized as an empty
                // string under tag 10.
                optimizedTitle_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
            }
        }
        /// <summary>Gets whether the "optimized_title" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasOptimizedTitle {
            get { return optimizedTitle_ != null; }
        }
        /// <summary>Clears the value of the "optimized_title" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearOptimizedTitle() {
            optimizedTitle_ = null;
        }

        /// <summary>Field number for the "optimized_proposal_markdown" field.</summary>
        public const int OptimizedProposalMarkdownFieldNumber = 2;
        private static readonly string OptimizedProposalMarkdownDefaultValue = "";

        private string optimizedProposalMarkdown_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string OptimizedProposalMarkdown {
            // Unset reads as "", the same as an explicit empty value; HasOptimizedProposalMarkdown
            // is the only way to tell the two apart.
            get { return optimizedProposalMarkdown_ ?? OptimizedProposalMarkdownDefaultValue; }
            set {
                optimizedProposalMarkdown_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
            }
        }
        /// <summary>Gets whether the "optimized_proposal_markdown" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasOptimizedProposalMarkdown {
            get { return optimizedProposalMarkdown_ != null; }
        }
        /// <summary>Clears the value of the "optimized_proposal_markdown" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearOptimizedProposalMarkdown() {
            optimizedProposalMarkdown_ = null;
        }

        /// <summary>Field number for the "optimized_proposal_name" field.</summary>
        public const int OptimizedProposalNameFieldNumber = 3;
        /// <summary>
        /// Starts as "" and the setter refuses null, so the field is never null. There is no Has or
        /// Clear member: an empty value is the same as absent and is never written.
        /// </summary>
        private string optimizedProposalName_ = "";
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string OptimizedProposalName {
            get { return optimizedProposalName_; }
            set {
                optimizedProposalName_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        /// <summary>Field number for the "optimized_description" field.</summary>
        public const int OptimizedDescriptionFieldNumber = 4;
        /// <summary>
        /// Same rule as the proposal name: never null, and written only when non-empty.
        /// </summary>
        private string optimizedDescription_ = "";
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string OptimizedDescription {
            get { return optimizedDescription_; }
            set {
                optimizedDescription_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        /// <summary>Field number for the "scenario_settings" field.</summary>
        public const int ScenarioSettingsFieldNumber = 5;
        private global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ProposalOptimizationScenarioSettingsDto scenarioSettings_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ProposalOptimizationScenarioSettingsDto ScenarioSettings {
            get { return scenarioSettings_; }
            set {
                // Unlike the string setters, null is accepted here. It removes the nested message,
                // and then nothing is written for field 5.
                scenarioSettings_ = value;
            }
        }

        /// <summary>Field number for the "validation" field.</summary>
        public const int ValidationFieldNumber = 6;
        private global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ProposalOptimizationBundleValidationResultDto validation_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ProposalOptimizationBundleValidationResultDto Validation {
            get { return validation_; }
            set {
                // Null is accepted and drops field 6 from the output, from equality and from the
                // hash.
                validation_ = value;
            }
        }

        /// <summary>Field number for the "raw_response" field.</summary>
        public const int RawResponseFieldNumber = 7;
        private static readonly string RawResponseDefaultValue = "";

        private string rawResponse_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string RawResponse {
            // Follows the same presence rules as OptimizedTitle: a null backing field means unset,
            // and the getter falls back to "".
            get { return rawResponse_ ?? RawResponseDefaultValue; }
            set {
                rawResponse_ = global::Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
            }
        }
        /// <summary>Gets whether the "raw_response" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasRawResponse {
            get { return rawResponse_ != null; }
        }
        /// <summary>Clears the value of the "raw_response" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearRawResponse() {
            rawResponse_ = null;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
            // A non-null object of another type becomes null through the as cast, and the typed
            // overload then returns false.
            return Equals(other as ProposalOptimizationBundleResultDto);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(ProposalOptimizationBundleResultDto other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            // String fields are compared through their getters. Nested messages go through
            // object.Equals, which treats two nulls as equal and otherwise calls the nested type's
            // own Equals.
            if (OptimizedTitle != other.OptimizedTitle) return false;
            if (OptimizedProposalMarkdown != other.OptimizedProposalMarkdown) return false;
            if (OptimizedProposalName != other.OptimizedProposalName) return false;
            if (OptimizedDescription != other.OptimizedDescription) return false;
            if (!object.Equals(ScenarioSettings, other.ScenarioSettings)) return false;
            if (!object.Equals(Validation, other.Validation)) return false;
            if (RawResponse != other.RawResponse) return false;
            // Unknown fields take part in equality, so two instances with the same known fields
            // can still differ.
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            // Starts at 1 and XORs in each contributing field, so an instance with nothing set and
            // no unknown fields hashes to 1. Presence fields contribute whenever set, even to "",
            // but the name and description only when non-empty.
            int hash = 1;
            if (HasOptimizedTitle) hash ^= OptimizedTitle.GetHashCode();
            if (HasOptimizedProposalMarkdown) hash ^= OptimizedProposalMarkdown.GetHashCode();
            if (OptimizedProposalName.Length != 0) hash ^= OptimizedProposalName.GetHashCode();
            if (OptimizedDescription.Length != 0) hash ^= OptimizedDescription.GetHashCode();
            if (scenarioSettings_ != null) hash ^= ScenarioSettings.GetHashCode();
            if (validation_ != null) hash ^= Validation.GetHashCode();
            if (HasRawResponse) hash ^= RawResponse.GetHashCode();
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
            // Produces JSON text through the library's diagnostic formatter, meant for display and
            // logging rather than as a wire format.
            return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(global::Google.Protobuf.CodedOutputStream output) {
            // WriteRawMessage routes back into InternalWriteTo through the IBufferMessage
            // interface.
            output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void global::Google.Protobuf.IBufferMessage.InternalWriteTo(ref global::Google.Protobuf.WriteContext output) {
            // Each value is preceded by its tag, computed as (field number << 3) | 2, where wire
            // type 2 means length-delimited. For example, field 1 gives 8 | 2 = 10 and field 7
            // gives 56 | 2 = 58. Fields are emitted in ascending field-number order.
            if (HasOptimizedTitle) {
                output.WriteRawTag(10);
                output.WriteString(OptimizedTitle);
            }
            if (HasOptimizedProposalMarkdown) {
                output.WriteRawTag(18);
                output.WriteString(OptimizedProposalMarkdown);
            }
            // An empty name is skipped because the reader's default is already "", so leaving it
            // out loses nothing.
            if (OptimizedProposalName.Length != 0) {
                output.WriteRawTag(26);
                output.WriteString(OptimizedProposalName);
            }
            if (OptimizedDescription.Length != 0) {
                output.WriteRawTag(34);
                output.WriteString(OptimizedDescription);
            }
            // Nested messages are written with a length prefix, so the reader knows where this
            // submessage ends.
            if (scenarioSettings_ != null) {
                output.WriteRawTag(42);
                output.WriteMessage(ScenarioSettings);
            }
            if (validation_ != null) {
                output.WriteRawTag(50);
                output.WriteMessage(Validation);
            }
            if (HasRawResponse) {
                output.WriteRawTag(58);
                output.WriteString(RawResponse);
            }
            // Unknown fields go last, after all the known fields, so data from unrecognized tags
            // survives a parse-and-write round trip.
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
            // Mirrors the conditions in InternalWriteTo. Each "1 +" is the tag byte, since every
            // tag here is below 128 and fits in one varint byte. ComputeStringSize adds the length
            // prefix and the UTF-8 bytes; for example, a title "abc" costs 1 + (1 + 3) = 5 bytes.
            int size = 0;
            if (HasOptimizedTitle) {
                size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(OptimizedTitle);
            }
            if (HasOptimizedProposalMarkdown) {
                size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(OptimizedProposalMarkdown);
            }
            if (OptimizedProposalName.Length != 0) {
                size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(OptimizedProposalName);
            }
            if (OptimizedDescription.Length != 0) {
                size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(OptimizedDescription);
            }
            if (scenarioSettings_ != null) {
                // ComputeMessageSize counts the nested message's own size plus its length prefix,
                // matching what WriteMessage emits.
                size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeMessageSize(ScenarioSettings);
            }
            if (validation_ != null) {
                size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeMessageSize(Validation);
            }
            if (HasRawResponse) {
                size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeStringSize(RawResponse);
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(ProposalOptimizationBundleResultDto other) {
            // Merging from null leaves this instance unchanged.
            if (other == null) {
                return;
            }
            // Presence fields are copied whenever they are set in other, even to "". That lets a
            // merge overwrite a title with an empty string.
            if (other.HasOptimizedTitle) {
                OptimizedTitle = other.OptimizedTitle;
            }
            if (other.HasOptimizedProposalMarkdown) {
                OptimizedProposalMarkdown = other.OptimizedProposalMarkdown;
            }
            // The name and description are copied only when non-empty, so a merge can never reset
            // them to "".
            if (other.OptimizedProposalName.Length != 0) {
                OptimizedProposalName = other.OptimizedProposalName;
            }
            if (other.OptimizedDescription.Length != 0) {
                OptimizedDescription = other.OptimizedDescription;
            }
            // The nested message is merged field by field instead of being replaced. It is created
            // empty first when this side has none, so values already here survive unless other
            // sets them.
            if (other.scenarioSettings_ != null) {
                if (scenarioSettings_ == null) {
                    ScenarioSettings = new global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ProposalOptimizationScenarioSettingsDto();
                }
                ScenarioSettings.MergeFrom(other.ScenarioSettings);
            }
            if (other.validation_ != null) {
                if (validation_ == null) {
                    Validation = new global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ProposalOptimizationBundleValidationResultDto();
                }
                Validation.MergeFrom(other.Validation);
            }
            if (other.HasRawResponse) {
                RawResponse = other.RawResponse;
            }
            // Unknown fields from both sides are combined rather than replaced.
            _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(global::Google.Protobuf.CodedInputStream input) {
            // ReadRawMessage drives InternalMergeFrom. Because parsing merges into the current
            // state, calling this on a populated instance overlays the input rather than resetting
            // first.
            input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void global::Google.Protobuf.IBufferMessage.InternalMergeFrom(ref global::Google.Protobuf.ParseContext input) {
            uint tag;
            // ReadTag returns 0 at the end of the input or the current length limit, which ends
            // the loop.
            while ((tag = input.ReadTag()) != 0) {
                // Wire type 4 marks the end of a group. Returning here hands control back to the
                // reader of the enclosing group.
                if ((tag & 7) == 4) {
                    return;
                }
                switch (tag) {
                    default:
                        // Any tag not listed below goes to the unknown fields. That includes a
                        // known field number arriving with an unexpected wire type, such as field
                        // 1 as a varint (tag 8).
                        _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10: {
                        // If a string field appears more than once, each read overwrites the last,
                        // so the final occurrence wins.
                        OptimizedTitle = input.ReadString();
                        break;
                    }
                    case 18: {
                        OptimizedProposalMarkdown = input.ReadString();
                        break;
                    }
                    case 26: {
                        OptimizedProposalName = input.ReadString();
                        break;
                    }
                    case 34: {
                        OptimizedDescription = input.ReadString();
                        break;
                    }
                    case 42: {
                        // Repeated occurrences of field 5 merge into the same instance rather than
                        // replacing it. The instance is created only on first sight.
                        if (scenarioSettings_ == null) {
                            ScenarioSettings = new global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ProposalOptimizationScenarioSettingsDto();
                        }
                        input.ReadMessage(ScenarioSettings);
                        break;
                    }
                    case 50: {
                        // The same create-then-merge rule applies to the validation result under
                        // tag 50.
                        if (validation_ == null) {
                            Validation = new global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ProposalOptimizationBundleValidationResultDto();
                        }
                        input.ReadMessage(Validation);
                        break;
                    }
                    case 58: {
                        // The setter's null check never fails here, since ReadString returns a
                        // string. Reading an empty value still marks raw_response as set.
                        RawResponse = input.ReadString();
                        break;
                    }
                }
            }
        }
    }
}
