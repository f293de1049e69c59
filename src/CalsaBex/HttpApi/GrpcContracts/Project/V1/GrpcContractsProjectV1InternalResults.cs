/*
 * Defines three protocol buffer message types for git operations. The first is a stage-all result
 * holding a success flag and a count. The second is a commit response holding a hash, the actual
 * message, a co-author flag and error text. The third is a commit request holding message text and
 * a skip-CI flag. Each type serializes through Google.Protobuf: WriteTo and
 * MergeFrom(CodedInputStream) hand off to the library, which calls back into the explicit
 * IBufferMessage methods that emit or read raw tags. CalculateSize must agree byte for byte with
 * InternalWriteTo, and fields the parser does not recognize are kept in an UnknownFieldSet and
 * written back out after the known ones.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace CalsaBex.HttpApi.GrpcContracts.Project.V1
{
    /// <summary>
    /// Reports the outcome of staging. Success and Count have no presence tracking, so false and
    /// zero cannot be told apart from unset, and neither is ever written to the wire.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class GitStageAllResult : IMessage<GitStageAllResult>, IMessage, IEquatable<GitStageAllResult>, IDeepCloneable<GitStageAllResult>, IBufferMessage
    {
        public const int SuccessFieldNumber = 1;

        public const int CountFieldNumber = 2;

        /// <summary>
        /// Shared parser whose factory builds a fresh empty instance for each parse, into which
        /// InternalMergeFrom then reads.
        /// </summary>
        private static readonly MessageParser<GitStageAllResult> _parser = new MessageParser<GitStageAllResult>(() => new GitStageAllResult());

        /// <summary>
        /// Holds fields whose tags the switch in InternalMergeFrom does not handle. It stays null
        /// until one is seen.
        /// </summary>
        private UnknownFieldSet _unknownFields;

        private bool success_;

        private int count_;

        public GitStageAllResult()
        {
        }

        /// <summary>
        /// Copy constructor behind Clone. Scalars copy by value, and the unknown-field set is
        /// cloned so the copy does not share it with the source.
        /// </summary>
        public GitStageAllResult(GitStageAllResult other) : this()
        {
            success_ = other.success_;
            count_ = other.count_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public static MessageParser<GitStageAllResult> Parser => _parser;

        /// <summary>
        /// Looks up the descriptor by its position in the GitReflection message list, so this index
        /// has to match the order of messages there.
        /// </summary>
        public static MessageDescriptor Descriptor => GitReflection.Descriptor.MessageTypes[33];

        MessageDescriptor IMessage.Descriptor => Descriptor;

        public bool Success
        {
            get { return success_; }
            set { success_ = value; }
        }

        public int Count
        {
            get { return count_; }
            set { count_ = value; }
        }

        public GitStageAllResult Clone()
        {
            return new GitStageAllResult(this);
        }

        public override bool Equals(object other)
        {
            return Equals(other as GitStageAllResult);
        }

        /// <summary>
        /// Compares field by field after the cheap null and reference checks. Unknown fields take
        /// part too, so two messages that differ only in unrecognized data are unequal.
        /// </summary>
        public bool Equals(GitStageAllResult other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (Success != other.Success)
            {
                return false;
            }
            if (Count != other.Count)
            {
                return false;
            }
            return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Starts at 1 and XORs in only the non-default fields, mirroring what InternalWriteTo
        /// emits. An all-default message with no unknown fields hashes to 1.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 1;
            if (Success)
            {
                hash ^= Success.GetHashCode();
            }
            if (Count != 0)
            {
                hash ^= Count.GetHashCode();
            }
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            // Renders the message as diagnostic JSON; the DebuggerDisplay attribute on the class
            // shows this text in the debugger.
            return JsonFormatter.ToDiagnosticString(this);
        }

        /// <summary>
        /// Hands off to the library, which sizes the output with CalculateSize and calls back into
        /// InternalWriteTo.
        /// </summary>
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Each tag is the field number shifted left three bits, OR'd with the wire type, so 8 is
        /// field 1 as a varint and 16 is field 2 as a varint. Default values are skipped, so an
        /// all-default message with no unknown fields writes zero bytes.
        /// </summary>
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (Success)
            {
                output.WriteRawTag(8);
                output.WriteBool(Success);
            }
            if (Count != 0)
            {
                output.WriteRawTag(16);
                output.WriteInt32(Count);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// Must match InternalWriteTo exactly. A true bool costs one tag byte plus one value byte,
        /// hence 2. Count = 300 costs 1 tag byte plus a 2-byte varint, giving 3, while a negative
        /// Count is encoded as a 10-byte varint, giving 11.
        /// </summary>
        public int CalculateSize()
        {
            int size = 0;
            if (Success)
            {
                size += 2;
            }
            if (Count != 0)
            {
                size += 1 + CodedOutputStream.ComputeInt32Size(Count);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        /// <summary>
        /// Copies only the fields that are non-default in other. Merging a message with Success =
        /// false therefore cannot clear a true Success here. A null other is ignored, and unknown
        /// fields from both sides are combined.
        /// </summary>
        public void MergeFrom(GitStageAllResult other)
        {
            if (other == null)
            {
                return;
            }
            if (other.Success)
            {
                Success = other.Success;
            }
            if (other.Count != 0)
            {
                Count = other.Count;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Reads tags until ReadTag returns 0 at the end of input. A field that appears more than
        /// once keeps the last value read.
        /// </summary>
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Wire type 4 marks the end of a group, so parsing stops here and control returns
                // to the enclosing parse.
                if ((tag & 7) == 4)
                {
                    return;
                }
                switch (tag)
                {
                    case 8:
                        Success = input.ReadBool();
                        break;
                    case 16:
                        Count = input.ReadInt32();
                        break;
                    // Any other tag is stored rather than dropped. This includes a known field
                    // number arriving with a different wire type, since that produces a tag value
                    // with no case.
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Carries a commit outcome. Success and CoAuthorAdded are plain bools, while the three strings
    /// track presence: a null backing field means unset, so an explicitly assigned empty string is
    /// still sent and reported by its Has property.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class GitCommitResponseDto : IMessage<GitCommitResponseDto>, IMessage, IEquatable<GitCommitResponseDto>, IDeepCloneable<GitCommitResponseDto>, IBufferMessage
    {
        public const int SuccessFieldNumber = 1;

        public const int CommitHashFieldNumber = 2;

        public const int ActualMessageFieldNumber = 3;

        public const int CoAuthorAddedFieldNumber = 4;

        public const int ErrorMessageFieldNumber = 5;

        private static readonly MessageParser<GitCommitResponseDto> _parser = new MessageParser<GitCommitResponseDto>(() => new GitCommitResponseDto());

        /// <summary>
        /// Getter fallback for an unset CommitHash, so a null backing field reads as this value
        /// instead of null.
        /// </summary>
        private static readonly string CommitHashDefaultValue = "";

        private static readonly string ActualMessageDefaultValue = "";

        private static readonly string ErrorMessageDefaultValue = "";

        private UnknownFieldSet _unknownFields;

        private bool success_;

        /// <summary>
        /// Null means the field was never set or was cleared; the public getter never returns null.
        /// </summary>
        private string commitHash_;

        private string actualMessage_;

        private bool coAuthorAdded_;

        private string errorMessage_;

        public GitCommitResponseDto()
        {
        }

        /// <summary>
        /// Strings are immutable, so sharing the references still gives an independent copy; only
        /// the unknown-field set is cloned.
        /// </summary>
        public GitCommitResponseDto(GitCommitResponseDto other) : this()
        {
            success_ = other.success_;
            commitHash_ = other.commitHash_;
            actualMessage_ = other.actualMessage_;
            coAuthorAdded_ = other.coAuthorAdded_;
            errorMessage_ = other.errorMessage_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public static MessageParser<GitCommitResponseDto> Parser => _parser;

        public static MessageDescriptor Descriptor => GitReflection.Descriptor.MessageTypes[34];

        MessageDescriptor IMessage.Descriptor => Descriptor;

        public bool Success
        {
            get { return success_; }
            set { success_ = value; }
        }

        public string CommitHash
        {
            get { return commitHash_ ?? CommitHashDefaultValue; }
            // ProtoPreconditions.CheckNotNull throws on null, so ClearCommitHash is the way to
            // unset the field.
            set { commitHash_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>
        /// Becomes true after any assignment, even of an empty string, and after parsing field 2.
        /// This flag, not the value, decides whether the field is written.
        /// </summary>
        public bool HasCommitHash => commitHash_ != null;

        public string ActualMessage
        {
            get { return actualMessage_ ?? ActualMessageDefaultValue; }
            set { actualMessage_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public bool HasActualMessage => actualMessage_ != null;

        public bool CoAuthorAdded
        {
            get { return coAuthorAdded_; }
            set { coAuthorAdded_ = value; }
        }

        public string ErrorMessage
        {
            get { return errorMessage_ ?? ErrorMessageDefaultValue; }
            set { errorMessage_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public bool HasErrorMessage => errorMessage_ != null;

        /// <summary>
        /// Returns the field to unset, so it is left out of serialization and HasCommitHash becomes
        /// false.
        /// </summary>
        public void ClearCommitHash()
        {
            commitHash_ = null;
        }

        public void ClearActualMessage()
        {
            actualMessage_ = null;
        }

        public void ClearErrorMessage()
        {
            errorMessage_ = null;
        }

        public GitCommitResponseDto Clone()
        {
            return new GitCommitResponseDto(this);
        }

        public override bool Equals(object other)
        {
            return Equals(other as GitCommitResponseDto);
        }

        /// <summary>
        /// String fields are compared through their getters, so an unset field and one set to the
        /// empty string compare equal here.
        /// </summary>
        public bool Equals(GitCommitResponseDto other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (Success != other.Success)
            {
                return false;
            }
            if (CommitHash != other.CommitHash)
            {
                return false;
            }
            if (ActualMessage != other.ActualMessage)
            {
                return false;
            }
            if (CoAuthorAdded != other.CoAuthorAdded)
            {
                return false;
            }
            if (ErrorMessage != other.ErrorMessage)
            {
                return false;
            }
            return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Includes each string only when its Has flag is set and each bool only when it is true.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 1;
            if (Success)
            {
                hash ^= Success.GetHashCode();
            }
            if (HasCommitHash)
            {
                hash ^= CommitHash.GetHashCode();
            }
            if (HasActualMessage)
            {
                hash ^= ActualMessage.GetHashCode();
            }
            if (CoAuthorAdded)
            {
                hash ^= CoAuthorAdded.GetHashCode();
            }
            if (HasErrorMessage)
            {
                hash ^= ErrorMessage.GetHashCode();
            }
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Strings use wire type 2 (length-delimited). Field 2 gives (2 &lt;&lt; 3) | 2 = 18, field
        /// 3 gives 26 and field 5 gives 42, while the bools use the varint tags 8 and 32. Fields go
        /// out in field-number order.
        /// </summary>
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (Success)
            {
                output.WriteRawTag(8);
                output.WriteBool(Success);
            }
            if (HasCommitHash)
            {
                output.WriteRawTag(18);
                output.WriteString(CommitHash);
            }
            if (HasActualMessage)
            {
                output.WriteRawTag(26);
                output.WriteString(ActualMessage);
            }
            if (CoAuthorAdded)
            {
                output.WriteRawTag(32);
                output.WriteBool(CoAuthorAdded);
            }
            if (HasErrorMessage)
            {
                output.WriteRawTag(42);
                output.WriteString(ErrorMessage);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// Each present string costs one tag byte plus its length prefix and UTF-8 bytes, so a
        /// 40-character ASCII hash costs 1 + 1 + 40 = 42. Each true bool costs 2.
        /// </summary>
        public int CalculateSize()
        {
            int size = 0;
            if (Success)
            {
                size += 2;
            }
            if (HasCommitHash)
            {
                size += 1 + CodedOutputStream.ComputeStringSize(CommitHash);
            }
            if (HasActualMessage)
            {
                size += 1 + CodedOutputStream.ComputeStringSize(ActualMessage);
            }
            if (CoAuthorAdded)
            {
                size += 2;
            }
            if (HasErrorMessage)
            {
                size += 1 + CodedOutputStream.ComputeStringSize(ErrorMessage);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        /// <summary>
        /// Copies every string that is present in other, even an empty one, but each bool only when
        /// it is true. A value set here survives when other leaves that field unset.
        /// </summary>
        public void MergeFrom(GitCommitResponseDto other)
        {
            if (other == null)
            {
                return;
            }
            if (other.Success)
            {
                Success = other.Success;
            }
            if (other.HasCommitHash)
            {
                CommitHash = other.CommitHash;
            }
            if (other.HasActualMessage)
            {
                ActualMessage = other.ActualMessage;
            }
            if (other.CoAuthorAdded)
            {
                CoAuthorAdded = other.CoAuthorAdded;
            }
            if (other.HasErrorMessage)
            {
                ErrorMessage = other.ErrorMessage;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Tags match those InternalWriteTo emits. Each assignment goes through the property, so a
        /// parsed string marks its field as present.
        /// </summary>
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
                    case 8:
                        Success = input.ReadBool();
                        break;
                    case 18:
                        CommitHash = input.ReadString();
                        break;
                    case 26:
                        ActualMessage = input.ReadString();
                        break;
                    case 32:
                        CoAuthorAdded = input.ReadBool();
                        break;
                    case 42:
                        ErrorMessage = input.ReadString();
                        break;
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Requests a commit with the given message text and a SkipCi flag. Message has no presence
    /// tracking, so an empty message and an unset one are the same and neither is written.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class GitCommitRequestDto : IMessage<GitCommitRequestDto>, IMessage, IEquatable<GitCommitRequestDto>, IDeepCloneable<GitCommitRequestDto>, IBufferMessage
    {
        public const int MessageFieldNumber = 1;

        public const int SkipCiFieldNumber = 2;

        private static readonly MessageParser<GitCommitRequestDto> _parser = new MessageParser<GitCommitRequestDto>(() => new GitCommitRequestDto());

        private UnknownFieldSet _unknownFields;

        /// <summary>
        /// Starts as the empty string, and neither the setter nor the copy constructor can make it
        /// null, so reading Message.Length never meets null.
        /// </summary>
        private string message_ = "";

        private bool skipCi_;

        public GitCommitRequestDto()
        {
        }

        public GitCommitRequestDto(GitCommitRequestDto other) : this()
        {
            message_ = other.message_;
            skipCi_ = other.skipCi_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public static MessageParser<GitCommitRequestDto> Parser => _parser;

        public static MessageDescriptor Descriptor => GitReflection.Descriptor.MessageTypes[35];

        MessageDescriptor IMessage.Descriptor => Descriptor;

        public string Message
        {
            get { return message_; }
            // Rejects null; assigning the empty string is how the message is cleared.
            set { message_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public bool SkipCi
        {
            get { return skipCi_; }
            set { skipCi_ = value; }
        }

        public GitCommitRequestDto Clone()
        {
            return new GitCommitRequestDto(this);
        }

        public override bool Equals(object other)
        {
            return Equals(other as GitCommitRequestDto);
        }

        public bool Equals(GitCommitRequestDto other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (Message != other.Message)
            {
                return false;
            }
            if (SkipCi != other.SkipCi)
            {
                return false;
            }
            return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Only a non-empty Message and a true SkipCi feed the hash, matching the fields that would
        /// be written.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 1;
            if (Message.Length != 0)
            {
                hash ^= Message.GetHashCode();
            }
            if (SkipCi)
            {
                hash ^= SkipCi.GetHashCode();
            }
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Tag 10 is field 1 length-delimited and tag 16 is field 2 as a varint. An empty Message
        /// or a false SkipCi is skipped.
        /// </summary>
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (Message.Length != 0)
            {
                output.WriteRawTag(10);
                output.WriteString(Message);
            }
            if (SkipCi)
            {
                output.WriteRawTag(16);
                output.WriteBool(SkipCi);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// A Message of "fix" costs 1 tag byte, 1 length byte and 3 content bytes, giving 5. With
        /// SkipCi true the total becomes 7.
        /// </summary>
        public int CalculateSize()
        {
            int size = 0;
            if (Message.Length != 0)
            {
                size += 1 + CodedOutputStream.ComputeStringSize(Message);
            }
            if (SkipCi)
            {
                size += 2;
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        /// <summary>
        /// An empty Message or a false SkipCi in other leaves this instance's values in place, so a
        /// merge cannot reset either field.
        /// </summary>
        public void MergeFrom(GitCommitRequestDto other)
        {
            if (other == null)
            {
                return;
            }
            if (other.Message.Length != 0)
            {
                Message = other.Message;
            }
            if (other.SkipCi)
            {
                SkipCi = other.SkipCi;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Stops at the end of input or at an end-group tag. Unhandled tags go to the unknown-field
        /// set, and a repeated field keeps its last value.
        /// </summary>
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
                        Message = input.ReadString();
                        break;
                    case 16:
                        SkipCi = input.ReadBool();
                        break;
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }
}
