/*
 * Encodes a document status ticket as a two-element DER sequence, with the document identifier
 * first and the status info second. GetInstance decodes it again and hands each element to its own
 * type. ToAsn1Object and GetInstance must keep the same element order.
 */
using System;
using Org.BouncyCastle.Asn1;

namespace CmsFileFormat
{
    /// <summary>
    /// Квитанція про стан документа
    /// </summary>
    public class TicketMessage : Asn1Encodable, IDocument
    {
        public DocumentId DocumentId { get; set; }

        public TicketStatusInfo StatusInfo { get; set; }

        public static TicketMessage GetInstance(Object obj)
        {
            // null passes through as null, and an existing instance is returned as it is.
            if (obj == null || obj is TicketMessage)
                return (TicketMessage)obj;

            var seq = obj as Asn1Sequence;
            if (seq != null && seq.Count == 2)
                return new TicketMessage
                {
                    DocumentId = DocumentId.GetInstance(seq[0]),
                    StatusInfo = TicketStatusInfo.GetInstance(seq[1])
                };

            // Any other object ends here, including a sequence whose element count is not 2.
            throw new ArgumentException("Невідомий тип об’єкту у наборі: " + obj.GetType().Name);
        }

        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(DocumentId, StatusInfo);
        }
    }
}
