using System;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;

namespace CmsFileFormat
{
    /// <summary>
    /// Транспортне повідомлення:
    /// SEQUENCE { type OBJECT IDENTIFIER, sender Party, receiver Party, content }, де
    /// Party ::= CHOICE { uid UTF8String, name [0] Name, certificate [1] Certificate },
    /// а content - квитанція без підпису (TicketMessage) або CMS ContentInfo
    /// </summary>
    public class TransportMessage : Asn1Encodable
    {
        private static readonly DerObjectIdentifier MessageTypes = new DerObjectIdentifier("1.3.6.1.4.1.27990.2.6.1");

        /// <summary>Документ або повідомлення про доопрацювання</summary>
        public static readonly DerObjectIdentifier Transport = MessageTypes.Branch("1");
        /// <summary>Квитанція без підпису</summary>
        public static readonly DerObjectIdentifier Ticket = MessageTypes.Branch("2");
        /// <summary>Квитанція з підписом</summary>
        public static readonly DerObjectIdentifier TicketWithSign = MessageTypes.Branch("3");
        /// <summary>Звіт</summary>
        public static readonly DerObjectIdentifier Report = MessageTypes.Branch("4");
        /// <summary>Доопрацювання (тип вмісту повідомлення Transport)</summary>
        public static readonly DerObjectIdentifier Rework = MessageTypes.Branch("5");

        public DerObjectIdentifier Type { get; set; }

        /// <summary>
        /// UID організації або ідентифікатор ключа співробітника (String), ім'я (X509Name) чи сертифікат (X509Certificate)
        /// </summary>
        public Object Sender { get; set; }

        public Object Receiver { get; set; }

        public Asn1Encodable Content { get; set; }

        /// <summary>
        /// Чи є oid одним з типів повідомлень системи
        /// </summary>
        public static bool MessageContentHasPredefiniedOid(String oid)
        {
            return new[] { Transport, Ticket, TicketWithSign, Report, Rework }.Any(type => type.Id == oid);
        }

        public static TransportMessage GetInstacne(Object obj)
        {
            if (obj == null || obj is TransportMessage)
                return (TransportMessage)obj;

            var seq = obj as Asn1Sequence;
            if (seq != null && seq.Count == 4)
            {
                var type = DerObjectIdentifier.GetInstance(seq[0]);
                return new TransportMessage
                {
                    Type = type,
                    Sender = GetParty(seq[1]),
                    Receiver = GetParty(seq[2]),
                    Content = type.Equals(Ticket) ? (Asn1Encodable)TicketMessage.GetInstance(seq[3]) : ContentInfo.GetInstance(seq[3])
                };
            }

            throw new ArgumentException("Невідомий тип об’єкту у наборі: " + obj.GetType().Name);
        }

        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(Type, PartyToAsn1(Sender), PartyToAsn1(Receiver), Content);
        }

        private static Object GetParty(Asn1Encodable party)
        {
            var tagged = party as Asn1TaggedObject;
            if (tagged == null)
                return DerUtf8String.GetInstance(party).GetString();
            if (tagged.TagNo == 0)
                return X509Name.GetInstance(tagged, true);
            return new X509Certificate(X509CertificateStructure.GetInstance(tagged, true));
        }

        private static Asn1Encodable PartyToAsn1(Object party)
        {
            if (party is X509Name)
                return new DerTaggedObject(true, 0, (X509Name)party);
            if (party is X509Certificate)
                return new DerTaggedObject(true, 1, ((X509Certificate)party).CertificateStructure);
            return new DerUtf8String((String)party);
        }
    }
}
