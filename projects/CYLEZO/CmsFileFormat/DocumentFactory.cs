using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using SignedData = Org.BouncyCastle.Asn1.Pkcs.SignedData;

namespace CmsFileFormat
{
    /// <summary>
    /// Extracts documents and attribute values from CMS transport messages using BouncyCastle.
    /// </summary>
    public static class DocumentFactory
    {
        /// <summary>
        /// Отримання значення неподписаного атрибуту
        /// </summary>
        /// <param name="signerInfo">Інформація про підписувача</param>
        /// <param name="attributeOid">Ідентифікатор неподписаного атрибуту</param>
        /// <returns>Значення неподписаного атрибуту</returns>
        public static Asn1Encodable GetUnauthAttributeValue(this SignerInfo signerInfo, DerObjectIdentifier attributeOid)
        {
            // Each attribute is a sequence of OID then a set of values, so seq[0] is compared to the
            // OID and the first value of seq[1] is returned; only the first match counts.
            Asn1Sequence attribute = signerInfo.UnauthenticatedAttributes.Cast<Asn1Sequence>()
                .FirstOrDefault(seq => seq[0].Equals(attributeOid));

            if (attribute == null)
                throw new Exception(String.Format("Підпис не містить непідписаний атрибут, який має ідентифікатор '{0}'", attributeOid.Id));

            return Asn1Set.GetInstance(attribute[1])[0];
        }

        /// <summary>
        /// Отримання значення підписаного атрибуту
        /// </summary>
        /// <param name="signerInfo">Інформація про підписувача</param>
        /// <param name="attributeOid">Ідентифікатор підписаного атрибуту</param>
        /// <returns>Значення підписаного атрибуту</returns>
        public static Asn1Encodable GetAuthAttributeValue(this SignerInfo signerInfo, DerObjectIdentifier attributeOid)
        {
            // The same lookup as above, run over the signed attributes instead of the unsigned
            // ones.
            Asn1Sequence attribute = signerInfo.AuthenticatedAttributes.Cast<Asn1Sequence>()
                .FirstOrDefault(seq => seq[0].Equals(attributeOid));

            if (attribute == null)
                throw new Exception(String.Format("Підпис не містить підписаний атрибут, який має ідентифікатор '{0}'", attributeOid.Id));

            return Asn1Set.GetInstance(attribute[1])[0];
        }

        /// <summary>
        /// Отримання електронного документу з транспортного повідомлення
        /// </summary>
        public static IDocument GetDocumentFromMessage(TransportMessage transportMessage, bool isFromGate)
        {
            var type = transportMessage.Type.Id;
            IDocument document = null;

            // Plain tickets carry no CMS wrapper, so they are returned as they are; if Content is
            // not a TicketMessage the result is null.
            if (type == TransportMessage.Ticket.Id)
                return transportMessage.Content as TicketMessage;

            var contentInfo = (ContentInfo)ContentInfo.GetInstance(Asn1Object.FromByteArray(transportMessage.Content.GetEncoded()));

            // Content that is not SignedData, for example still enveloped, gives null rather than
            // an exception.
            if (contentInfo.ContentType.Id != PkcsObjectIdentifiers.SignedData.Id)
                return document;

            // The signed content is read twice below, by the ASN.1 stream and by ContentType, so
            // both work on the same parser.
            var parser = new CmsSignedDataParser(transportMessage.Content.GetEncoded());
            var aIn = new Asn1InputStream(parser.GetSignedContent().ContentStream);

            if (type == TransportMessage.TicketWithSign.Id)
            { //квитанція з підписом
                document = TicketMessage.GetInstance(aIn.ReadObject());
            }
            else if (type == TransportMessage.Report.Id)
            { //результат перевірки АБО документ, який було відчужено
                document = ReportMessage.GetInstance(aIn.ReadObject());
            }
            else if (type == TransportMessage.Transport.Id)
            { //документ 
                var contentType = parser.GetSignedContent().ContentType;

                if (contentType.Equals(TransportMessage.Rework.Id, StringComparison.InvariantCultureIgnoreCase))
                { //доопрацювання
                    document = ReworkDocument.GetInstance(aIn.ReadObject());
                }
                else
                {
                    Asn1Encodable bytes;

                    if (!isFromGate)
                    {//файло-обмінник
                        // Only the first signer is consulted; with no signers First throws. The
                        // signers are read from CmsSignedData: the parser's signer infos need a digest
                        // it knows, and it knows no GOST 34.311.
                        var signerInformation = new CmsSignedData(transportMessage.Content.GetEncoded()).GetSignerInfos().GetSigners().Cast<SignerInformation>().First();
                        var signerInfo = signerInformation.ToSignerInfo();
                        // For the file exchanger the document body sits in an unsigned attribute
                        // of the signer, not in the signed content.
                        bytes = signerInfo.GetUnauthAttributeValue(BaseDocument.BaseDocAttrOid);
                    }
                    else
                    {//шлюз
                        bytes = aIn.ReadObject();
                    }

                    var baseDoc = BaseDocument.GetInstance(bytes, isFromGate);
                    baseDoc.Type = new DerObjectIdentifier(contentType);

                    document = baseDoc;
                }
            }
            else
                throw new Exception(String.Format("Транспортне повідомлення, яке має oid верхнього рівня '{0}', не підтримується системою", type));

            return document;
        }

        /// <summary>
        /// Перевірка типу документу
        /// </summary>
        /// <param name="decodedTransport">Декодоване транспортне повідомлення</param>
        /// <param name="documentTypes">Множина можливих типів документів</param>
        public static void CheckDocumentType(TransportMessage decodedTransport, Dictionary<String, String> documentTypes)
        {
            try
            {
                var parser = new CmsSignedDataParser(decodedTransport.Content.GetEncoded());
                var contentType = parser.GetSignedContent().ContentType;
                // Predefined OIDs pass without being listed in documentTypes; the keys are matched
                // case-sensitively.
                if (!TransportMessage.MessageContentHasPredefiniedOid(contentType) && !documentTypes.ContainsKey(contentType))
                    throw new Exception(String.Format("Помилка при отриманні повідомлення: система не підтримує тип документа, який має oid '{0}'", contentType));
            }
            catch (CmsException)
            {
            }
        }

        /// <summary>
        /// Розшифровка транспортного повідомлення
        /// </summary>
        /// <param name="transportMessage">Транспортне повідомлення</param>
        /// <param name="providerType">Тип провайдера</param>
        /// <param name="containerName">Назва контейнера</param>
        /// <param name="pin">Пін-код</param>
        public static Byte[] DecryptTransportMessage(ref TransportMessage transportMessage, Int32 providerType, String containerName, String pin)
        {
            // Only these three types can be enveloped; plain tickets are never decrypted.
            if (transportMessage.Type.Equals(TransportMessage.TicketWithSign) || transportMessage.Type.Equals(TransportMessage.Report) || transportMessage.Type.Equals(TransportMessage.Transport))
            {
                var contentInfo = (ContentInfo)ContentInfo.GetInstance(Asn1Object.FromByteArray(transportMessage.Content.GetEncoded()));

                if (contentInfo.ContentType.Id == PkcsObjectIdentifiers.EnvelopedData.Id)
                {
                    var envelopedData = CryptFactory.DecryptMessage((uint)providerType, transportMessage.Content.GetDerEncoded(), containerName, pin);
                    contentInfo = (ContentInfo)ContentInfo.GetInstance(Asn1Object.FromByteArray(envelopedData));

                    // The caller's message is replaced with the decrypted SignedData ContentInfo,
                    // which is why it is passed by ref.
                    transportMessage.Content = contentInfo;

                    var signedData = SignedData.GetInstance(Asn1Object.FromByteArray(contentInfo.Content.GetEncoded()));
                    // An empty BER octet string stands for detached content, so null is returned
                    // in that case, as for messages that are not enveloped.
                    return signedData.ContentInfo.Content == null || Equals(signedData.ContentInfo.Content, new BerOctetString(new Byte[0])) ? null : Asn1OctetString.GetInstance(signedData.ContentInfo.Content).GetOctets();
                }
            }

            return null;
        }
    }
}
