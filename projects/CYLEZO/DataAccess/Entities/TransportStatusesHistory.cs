/*
 * Transport status history entry. Its constructor takes a snapshot of a current TransportStatuse,
 * so later changes to the current status do not alter the entry.
 */
using System;

namespace CYLEZO.DataAccess.Entities
{
    /// <summary>
    /// Запис історії транспортних статусів документа.
    /// </summary>
    public class TransportStatusesHistory
    {
        public TransportStatusesHistory()
        {
        }

        /// <summary>
        /// Id is not copied, so the entry gets its own key. transportStatuse must not be null. The
        /// entry points to the same card object as the source.
        /// </summary>
        public TransportStatusesHistory(TransportStatuse transportStatuse)
        {
            DocumentCard = transportStatuse.DocumentCard;
            TransportStatus = transportStatuse.TransportStatus;
            Comment = transportStatuse.Comment;
            DateCreated = transportStatuse.DateCreated;
        }

        public virtual int Id { get; set; }
        public virtual DocumentCard DocumentCard { get; set; }
        public virtual int TransportStatus { get; set; }
        public virtual string Comment { get; set; }
        public virtual DateTime DateCreated { get; set; }
    }
}
