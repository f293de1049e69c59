/*
 * A plain entity recording that a session had a status on a record date. The ids and status are
 * fixed at construction; CreatedAt is stamped from the UTC clock there but stays settable.
 */
using CalsaBex.Models;
using Volo.Abp.Domain.Entities;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 会话状态记录：某会话在某天进入某状态的一次快照（每会话每状态每天一条）。
    /// </summary>
    public class SessionStateRecord : Entity<Guid>
    {
        public Guid SessionId { get; private set; }

        public SessionStatus Status { get; private set; }

        /// <summary>
        /// The day the state was recorded for.
        /// </summary>
        public DateTime RecordDate { get; private set; }

        public DateTime CreatedAt { get; set; }

        protected SessionStateRecord()
        {
        }

        public SessionStateRecord(Guid id, Guid sessionId, SessionStatus status, DateTime recordDate)
            : base(id)
        {
            SessionId = sessionId;
            Status = status;
            // The date is stored exactly as passed, with its time part and kind unchanged.
            RecordDate = recordDate;
            CreatedAt = DateTime.UtcNow;
        }
    }
}
