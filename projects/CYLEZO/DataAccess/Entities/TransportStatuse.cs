/*
 * Current transport status of a document card, built from a TransportStatuseView. The status enum
 * is stored as its integer value, and the card link is not set by the constructor.
 */
using System;
using CYLEZO.DataAccess.Views;

namespace CYLEZO.DataAccess.Entities
{
    /// <summary>
    /// Поточний транспортний статус документа; TransportStatus - значення TransportStatus.
    /// </summary>
    public class TransportStatuse
    {
        public TransportStatuse()
        {
        }

        public TransportStatuse(TransportStatuseView view)
        {
            // A view Id of zero or less is not copied, so Id stays 0 for a new record.
            if (view.Id > 0)
                Id = view.Id;
            TransportStatus = (int)view.TransportStatus;
            Comment = view.Comment;
            DateCreated = view.DateCreated;
        }

        public virtual int Id { get; set; }
        public virtual DocumentCard DocumentCard { get; set; }
        public virtual int TransportStatus { get; set; }
        public virtual string Comment { get; set; }
        public virtual DateTime DateCreated { get; set; }
    }
}
