/*
 * The ASN.1 form of an external handler's report on a document: a SEQUENCE of the document id, the
 * report bytes as an OCTET STRING, and the time as a GeneralizedTime. GetInstance reads the three
 * elements in that order, and ToAsn1Object writes them in the same order, so encoding and decoding
 * match.
 */
using System;
using Org.BouncyCastle.Asn1;

namespace CmsFileFormat
{
    /// <summary>
    /// Звіт зовнішнього обробника до документа
    /// </summary>
    public class ReportMessage : Asn1Encodable, IDocument
    {
        public DocumentId DocumentId { get; set; }

        /// <summary>
        /// Вміст звіту
        /// </summary>
        public byte[] Message { get; set; }

        public DateTime Occurred { get; set; }

        public static ReportMessage GetInstance(Object obj)
        {
            // Null and already-built instances pass through unchanged. A sequence of any length
            // other than 3, or any other type, ends in an ArgumentException naming the type.
            if (obj == null || obj is ReportMessage)
                return (ReportMessage)obj;

            var seq = obj as Asn1Sequence;
            if (seq != null && seq.Count == 3)
                return new ReportMessage
                {
                    DocumentId = DocumentId.GetInstance(seq[0]),
                    Message = Asn1OctetString.GetInstance(seq[1]).GetOctets(),
                    Occurred = Asn1GeneralizedTime.GetInstance(seq[2]).ToDateTime()
                };

            throw new ArgumentException("Невідомий тип об’єкту у наборі: " + obj.GetType().Name);
        }

        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(DocumentId, new DerOctetString(Message), new DerGeneralizedTime(Occurred));
        }
    }
}
