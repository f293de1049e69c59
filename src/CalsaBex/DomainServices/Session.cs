using CalsaBex.Models;
using Volo.Abp.Domain.Entities.Auditing;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 会话聚合根：项目内的一次对话或提案会话。
    /// </summary>
    public class Session : AuditedAggregateRoot<SessionId>
    {
        private const string WaitingOriginKey = "WaitingOrigin";

        public ProjectId ProjectId { get; private set; }

        public SessionCode Code { get; private set; }

        public string Title { get; set; } = string.Empty;

        public string? Description { get; set; }

        public SessionType Type { get; private set; }

        public SessionStatus Status { get; private set; }

        public bool IsActive { get; private set; } = true;

        public DateTime? LastActiveAt { get; set; }

        public DateTime? LastMessageAt { get; set; }

        public CessionId? CessionId { get; set; }

        public string? ChatSettings { get; set; }

        public string? ProposalName { get; set; }

        public string? ChiefComplaint { get; set; }

        public bool EnableIndependentWorkspace { get; set; }

        public string? BaseBranch { get; set; }

        public string? WorkingDirectory { get; set; }

        public string? Metadata { get; set; }

        protected Session()
        {
        }

        public Session(
            SessionId id,
            ProjectId projectId,
            SessionCode code,
            string title,
            SessionType type,
            string? description = null,
            string? chiefComplaint = null)
            : base(id)
        {
            ProjectId = projectId;
            Code = code;
            Title = title;
            Type = type;
            Description = description;
            ChiefComplaint = chiefComplaint;
        }

        /// <summary>
        /// The status the session had when it entered WaitingForReply, as stored; null when none
        /// is stored.
        /// </summary>
        public string? WaitingOriginRaw =>
            ExtraProperties.TryGetValue(WaitingOriginKey, out var value) ? value?.ToString() : null;

        public void SetStatus(SessionStatus status)
        {
            Status = status;
        }

        public void SetIsActive(bool isActive)
        {
            IsActive = isActive;
        }

        /// <summary>
        /// Reads the stored waiting origin; false when none is stored or it names no usable status.
        /// </summary>
        public bool TryGetWaitingOrigin(out SessionStatus origin)
        {
            origin = default;
            var raw = WaitingOriginRaw;
            return !string.IsNullOrWhiteSpace(raw)
                && Enum.TryParse(raw, ignoreCase: true, out origin)
                && Enum.IsDefined(origin)
                && origin != SessionStatus.WaitingForReply;
        }

        /// <summary>
        /// Parks the session until the user answers, remembering the status to return to.
        /// </summary>
        public void EnterWaitingForReply()
        {
            if (Status == SessionStatus.WaitingForReply)
            {
                return;
            }

            ExtraProperties[WaitingOriginKey] = Status.ToString();
            Status = SessionStatus.WaitingForReply;
        }

        /// <summary>
        /// Returns to the status the session was waiting from; Executing when no usable origin is
        /// stored.
        /// </summary>
        public void ResumeFromWaitingForReply()
        {
            if (Status != SessionStatus.WaitingForReply)
            {
                return;
            }

            Status = TakeWaitingOrigin();
        }

        /// <summary>
        /// Ends the current run without recording it as a finished execution: a running execution
        /// settles to Completed, a waiting session first falls back to its origin.
        /// </summary>
        public void Cancel()
        {
            var current = Status == SessionStatus.WaitingForReply ? TakeWaitingOrigin() : Status;
            Status = current == SessionStatus.Executing ? SessionStatus.Completed : current;
        }

        /// <summary>
        /// Starts another execution on a finished or archived session, which becomes active again.
        /// </summary>
        public void StartNewExecution()
        {
            Status = SessionStatus.Executing;
            IsActive = true;
            LastActiveAt = DateTime.UtcNow;
        }

        public void SetExecuting()
        {
            Status = SessionStatus.Executing;
        }

        /// <summary>
        /// A chat run ends Completed, ready for the next message; a proposal run ends
        /// ExecutionCompleted.
        /// </summary>
        public void SetExecutionCompleted()
        {
            Status = Type == SessionType.Proposal ? SessionStatus.ExecutionCompleted : SessionStatus.Completed;
        }

        public void MarkAsCompleted()
        {
            Status = SessionStatus.Completed;
        }

        public void SubmitForOpenspec()
        {
            Status = SessionStatus.Openspecing;
        }

        public void CompleteOpenspec()
        {
            Status = SessionStatus.Reviewing;
        }

        public void ApproveForExecution()
        {
            Status = SessionStatus.Executing;
        }

        public void Archiving()
        {
            Status = SessionStatus.Archiving;
        }

        public void Archived()
        {
            Status = SessionStatus.Archived;
        }

        /// <summary>
        /// Moves the session into description optimization and returns the status to restore
        /// afterwards.
        /// </summary>
        public SessionStatus StartManualDescriptionOptimization()
        {
            var previousStatus = Status;
            Status = SessionStatus.Optimizing;
            return previousStatus;
        }

        public void CompleteManualDescriptionOptimization(SessionStatus previousStatus)
        {
            Status = previousStatus;
        }

        public void RecoverManualDescriptionOptimization(SessionStatus previousStatus)
        {
            Status = previousStatus;
        }

        private SessionStatus TakeWaitingOrigin()
        {
            var origin = TryGetWaitingOrigin(out var stored) ? stored : SessionStatus.Executing;
            ExtraProperties.Remove(WaitingOriginKey);
            return origin;
        }
    }
}
