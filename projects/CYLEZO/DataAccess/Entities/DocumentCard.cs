/*
 * Document card entity that is created from or refreshed by a DocumentCardView. The view
 * constructor copies the key only when it is positive, then reuses UpdateDocumentCard, so both
 * paths copy the same scalar fields. The child collections start empty and are never filled from
 * the view. The view's status, transport status and display names are not copied.
 */
using System;
using System.Collections.Generic;
using CYLEZO.DataAccess.Views;

namespace CYLEZO.DataAccess.Entities
{
    /// <summary>
    /// Картка документа. Файл, підписи, статуси, поточний транспортний статус і його історія
    /// зберігаються і видаляються разом з карткою.
    /// </summary>
    public class DocumentCard
    {
        public DocumentCard()
        {
            // Creating the sets here lets code add children to a new card without null checks. The
            // view constructor chains here for the same reason.
            DocumentSignatures = new HashSet<DocumentSignature>();
            DocumentStatuses = new HashSet<DocumentStatuse>();
            TransportStatusesHistories = new HashSet<TransportStatusesHistory>();
        }

        public DocumentCard(DocumentCardView view) : this()
        {
            // A view Id of zero or less leaves Id at its default of 0.
            if (view.Id > 0)
                Id = view.Id;
            UpdateDocumentCard(view);
        }

        public virtual int Id { get; set; }
        public virtual string NumberDocument { get; set; }
        public virtual DateTime DateCreated { get; set; }
        public virtual int IdOwnerDocument { get; set; }
        public virtual int IdTargetDocument { get; set; }
        public virtual int IdTypeDocument { get; set; }
        public virtual bool Creator { get; set; }
        public virtual string Comment { get; set; }
        public virtual byte[] Report { get; set; }
        public virtual byte[] Ticket { get; set; }
        public virtual DocumentFile DocumentFile { get; set; }
        public virtual ISet<DocumentSignature> DocumentSignatures { get; set; }
        public virtual ISet<DocumentStatuse> DocumentStatuses { get; set; }

        /// <summary>
        /// Поточний транспортний статус (один на картку).
        /// </summary>
        public virtual TransportStatuse TransportStatuses { get; set; }
        public virtual ISet<TransportStatusesHistory> TransportStatusesHistories { get; set; }

        /// <summary>
        /// Every scalar field is overwritten with the view's value, even null. Report and Ticket
        /// share the view's arrays rather than copying them. Id, DocumentFile, TransportStatuses
        /// and the child sets are left unchanged.
        /// </summary>
        public virtual void UpdateDocumentCard(DocumentCardView view)
        {
            NumberDocument = view.NumberDocument;
            DateCreated = view.DateCreated;
            IdOwnerDocument = view.IdOwnerDocument;
            IdTargetDocument = view.IdTargetDocument;
            IdTypeDocument = view.IdTypeDocument;
            Creator = view.Creator;
            Comment = view.Comment;
            Report = view.Report;
            Ticket = view.Ticket;
        }
    }
}
