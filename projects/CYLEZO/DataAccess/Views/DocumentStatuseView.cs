/*
 * Data object for one document status history record. DocumentStatuse copies every field from it
 * and converts DocumentStatus to an integer.
 */
using System;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.DataAccess.Views
{
    public class DocumentStatuseView
    {
        public int Id { get; set; }
        public DocumentStatuseEnum DocumentStatus { get; set; }
        public DateTime DateCreated { get; set; }
        public string UIDOrganizationInitiator { get; set; }
        public string NameEmployeeInitiator { get; set; }
        public string DescriptionOfStatus { get; set; }
    }
}
