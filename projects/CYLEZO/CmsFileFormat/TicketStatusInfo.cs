/*
 * Encodes a ticket's status as a three-element DER sequence: an INTEGER code, a UTF8String message
 * and a GeneralizedTime, in that order. GetInstance reads the elements back by position.
 */
using System;
using Org.BouncyCastle.Asn1;

namespace CmsFileFormat
{
    /// <summary>
    /// Стан квитанції: код, повідомлення і час
    /// </summary>
    public class TicketStatusInfo : Asn1Encodable
    {
        public TicketStatus Code { get; set; }

        public String Message { get; set; }

        public DateTime Occurred { get; set; }

        public static TicketStatusInfo GetInstance(Object obj)
        {
            if (obj == null || obj is TicketStatusInfo)
                return (TicketStatusInfo)obj;

            var seq = obj as Asn1Sequence;
            // Each element is read as one exact type. IntValueExact throws when the integer does
            // not fit in an Int32, and an element of the wrong type throws in the matching
            // GetInstance.
            if (seq != null && seq.Count == 3)
                return new TicketStatusInfo
                {
                    Code = new TicketStatus(DerInteger.GetInstance(seq[0]).IntValueExact),
                    Message = DerUtf8String.GetInstance(seq[1]).GetString(),
                    Occurred = Asn1GeneralizedTime.GetInstance(seq[2]).ToDateTime()
                };

            throw new ArgumentException("Невідомий тип об’єкту у наборі: " + obj.GetType().Name);
        }

        public override Asn1Object ToAsn1Object()
        {
            // Code must be set before encoding, because a null Code throws here.
            return new DerSequence(new DerInteger(Code.Code), new DerUtf8String(Message), new DerGeneralizedTime(Occurred));
        }
    }
}
