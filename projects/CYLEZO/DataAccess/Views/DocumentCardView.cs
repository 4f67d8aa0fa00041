/*
 * Flat data object for showing and editing a document card. It holds the card's own fields plus
 * the current document status, the current transport status and display names. DocumentCard copies
 * only the card's own fields from it.
 */
using System;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.DataAccess.Views
{
    /// <summary>
    /// Картка документа з поточним статусом документа, поточним транспортним статусом і назвами
    /// організації-отримувача та типу документа.
    /// </summary>
    public class DocumentCardView : IPrimaryKey
    {
        public int Id { get; set; }
        public string NumberDocument { get; set; }
        public DateTime DateCreated { get; set; }
        public int IdOwnerDocument { get; set; }
        public int IdTargetDocument { get; set; }
        public int IdTypeDocument { get; set; }
        public bool Creator { get; set; }
        public string Comment { get; set; }
        public byte[] Report { get; set; }
        public byte[] Ticket { get; set; }
        /// <summary>
        /// These two are held as enums here, while the entities store them as integers.
        /// </summary>
        public DocumentStatuseEnum StatusDocument { get; set; }
        public TransportStatus TransportStatus { get; set; }
        public string TargetName { get; set; }
        public string TypeDocumentName { get; set; }
    }
}
