/*
 * Document status history record built from a DocumentStatuseView. The constructor leaves the card
 * link unset.
 */
using System;
using CYLEZO.DataAccess.Views;

namespace CYLEZO.DataAccess.Entities
{
    /// <summary>
    /// Запис історії статусів документа; DocumentStatus - значення DocumentStatuseEnum.
    /// </summary>
    public class DocumentStatuse
    {
        public DocumentStatuse()
        {
        }

        public DocumentStatuse(DocumentStatuseView view)
        {
            // A view Id of zero or less is not copied, so Id stays 0 for a new record.
            if (view.Id > 0)
                Id = view.Id;
            // The enum is stored as its integer value, so renumbering the members of
            // DocumentStatuseEnum would change the meaning of stored records.
            DocumentStatus = (int)view.DocumentStatus;
            DateCreated = view.DateCreated;
            UIDOrganizationInitiator = view.UIDOrganizationInitiator;
            NameEmployeeInitiator = view.NameEmployeeInitiator;
            DescriptionOfStatus = view.DescriptionOfStatus;
        }

        public virtual int Id { get; set; }
        public virtual DocumentCard DocumentCard { get; set; }
        public virtual int DocumentStatus { get; set; }
        public virtual DateTime DateCreated { get; set; }
        public virtual string UIDOrganizationInitiator { get; set; }
        public virtual string NameEmployeeInitiator { get; set; }
        public virtual string DescriptionOfStatus { get; set; }
    }
}
