/*
 * The ASN.1 form of a notice that returns a document for rework: a SEQUENCE of the document id and
 * the reason as a UTF8String. GetInstance decodes the two elements and ToAsn1Object encodes them
 * in that same order.
 */
using System;
using Org.BouncyCastle.Asn1;

namespace CmsFileFormat
{
    /// <summary>
    /// Повідомлення про повернення документа на доопрацювання
    /// </summary>
    public class ReworkDocument : Asn1Encodable, IDocument
    {
        public DocumentId DocumentId { get; set; }

        /// <summary>
        /// Причина доопрацювання
        /// </summary>
        public String Message { get; set; }

        public static ReworkDocument GetInstance(Object obj)
        {
            // Null and existing instances pass through unchanged. Only a two-element sequence is
            // decoded; anything else throws an ArgumentException naming the object's type.
            if (obj == null || obj is ReworkDocument)
                return (ReworkDocument)obj;

            var seq = obj as Asn1Sequence;
            if (seq != null && seq.Count == 2)
                return new ReworkDocument
                {
                    DocumentId = DocumentId.GetInstance(seq[0]),
                    Message = DerUtf8String.GetInstance(seq[1]).GetString()
                };

            throw new ArgumentException("Невідомий тип об’єкту у наборі: " + obj.GetType().Name);
        }

        public override Asn1Object ToAsn1Object()
        {
            // The element order here must match GetInstance, with the id first and the reason
            // second, or a decoded message would fail to read back.
            return new DerSequence(DocumentId, new DerUtf8String(Message));
        }
    }
}
