using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;

namespace CmsFileFormat
{
    /// <summary>
    /// Формує транспортне повідомлення (CMS SignedData з підписами, за потреби зашифроване)
    /// </summary>
    public class MessageGenerator
    {
        private readonly Int32 providerType;
        private readonly byte[] recipientCertificate;
        private readonly String encAlgOid;
        private readonly List<SignerInfo> signerInfos = new List<SignerInfo>();
        private readonly List<X509CertificateStructure> certificates = new List<X509CertificateStructure>();

        public MessageGenerator()
        {
        }

        /// <param name="providerType">Тип криптопровайдера для шифрування</param>
        /// <param name="recipientCertForEncryption">Сертифікат шифрування отримувача</param>
        /// <param name="encAlgOid">Алгоритм шифрування</param>
        public MessageGenerator(Int32 providerType, byte[] recipientCertForEncryption, String encAlgOid)
        {
            this.providerType = providerType;
            recipientCertificate = recipientCertForEncryption;
            this.encAlgOid = encAlgOid;
        }

        /// <summary>
        /// Тип вмісту: oid типу документа, Rework, Report, Ticket або TicketWithSign
        /// </summary>
        public DerObjectIdentifier Type { get; set; }

        public String Sender { get; set; }

        public String Receiver { get; set; }

        public Asn1Encodable Document { get; set; }

        public void AddSignerInfo(byte[] signerInfo)
        {
            signerInfos.Add(SignerInfo.GetInstance(Asn1Object.FromByteArray(signerInfo)));
        }

        public void AddSignerCertificate(byte[] certificate)
        {
            certificates.Add(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(certificate)));
        }

        /// <summary>
        /// Документ з підписами
        /// </summary>
        public ContentInfo GenerateSignedData()
        {
            Asn1OctetString content;
            var signers = signerInfos;
            var baseDocument = Document as BaseDocument;
            if (baseDocument != null)
            {
                // The signatures are over the document file, so the file (when it travels in the
                // message) is the signed content, and an empty one stands for a detached file. The
                // base document without the file goes to each signer's unsigned attributes, where
                // DocumentFactory and the server's signature check read it.
                content = new DerOctetString(baseDocument.Document ?? new byte[0]);
                var attribute = new Attribute(BaseDocument.BaseDocAttrOid, new DerSet(new BaseDocument
                {
                    DocumentId = baseDocument.DocumentId,
                    Application = baseDocument.Application,
                    Comments = baseDocument.Comments
                }));
                signers = signerInfos.Select(signer => WithUnsignedAttribute(signer, attribute)).ToList();
            }
            else
                content = new DerOctetString(Document.GetDerEncoded());

            var digestAlgorithms = signers.Select(signer => signer.DigestAlgorithm).Distinct().ToArray();
            var signedData = new SignedData(
                new DerSet(digestAlgorithms),
                new ContentInfo(Type, content),
                certificates.Count > 0 ? new DerSet(certificates.ToArray()) : null,
                null,
                new DerSet(signers.ToArray()));
            return new ContentInfo(CmsObjectIdentifiers.SignedData, signedData);
        }

        /// <summary>
        /// Транспортне повідомлення
        /// </summary>
        /// <param name="withSignedData">false - документ (квитанція без підпису) передається як є</param>
        /// <param name="encrypt">Зашифрувати документ з підписами на сертифікат отримувача</param>
        public byte[] GenerateTransportMessage(bool withSignedData, bool encrypt)
        {
            Asn1Encodable content = withSignedData ? GenerateSignedData() : Document;
            if (encrypt)
                content = ContentInfo.GetInstance(Asn1Object.FromByteArray(
                    CryptFactory.EncryptMessage((uint)providerType, content.GetDerEncoded(), recipientCertificate, encAlgOid)));

            // Tickets and reports travel under their own type; documents and rework under Transport.
            var ownType = Type.Equals(TransportMessage.Ticket) || Type.Equals(TransportMessage.TicketWithSign) || Type.Equals(TransportMessage.Report);
            var message = new TransportMessage
            {
                Type = ownType ? Type : TransportMessage.Transport,
                Sender = Sender,
                Receiver = Receiver,
                Content = content
            };
            return message.GetDerEncoded();
        }

        // An attribute of the same type left by an earlier message is replaced.
        private static SignerInfo WithUnsignedAttribute(SignerInfo signer, Attribute attribute)
        {
            var attributes = new Asn1EncodableVector();
            if (signer.UnauthenticatedAttributes != null)
                foreach (Asn1Encodable old in signer.UnauthenticatedAttributes)
                    if (!Attribute.GetInstance(old).AttrType.Equals(attribute.AttrType))
                        attributes.Add(old);
            attributes.Add(attribute.ToAsn1Object());
            return new SignerInfo(signer.SignerID, signer.DigestAlgorithm, signer.AuthenticatedAttributes,
                signer.DigestEncryptionAlgorithm, signer.EncryptedDigest, new DerSet(attributes));
        }
    }
}
