/*
 * Builds CMS transport messages with MessageGenerator, parses them back through TransportMessage
 * and DocumentFactory, and checks how Subject reads the fields of an X.509 name. Each message test
 * fills a generator through Generate, turns its DER output into a TransportMessage, and compares
 * what DocumentFactory reads back against what went in. The key pair and the self-signed
 * certificate are static and shared by every test in the class. As a result, every signer info and
 * every certificate copy in these messages comes from the same TestPki key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CmsFileFormat;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Xunit;

namespace CYLEZO.Tests
{
    public class CmsFileFormatTests
    {
        /// <summary>
        /// Created once for the whole class; the certificate below is self-signed with this pair,
        /// so every signature made with it verifies against that certificate.
        /// </summary>
        private static readonly Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair Key = TestPki.NewKey();
        private static readonly Org.BouncyCastle.X509.X509Certificate Certificate = TestPki.Issue("CN=Signer", Key);

        /// <summary>
        /// Each signer info is added together with its own copy of the same certificate, so N
        /// signer infos give N certificate entries, and an empty list adds neither. The generated
        /// bytes are parsed from DER again, so each test reads the message as a receiver would.
        /// </summary>
        private static TransportMessage Generate(MessageGenerator generator, bool withSignedData, params byte[][] signerInfos)
        {
            generator.Sender = "11111111";
            generator.Receiver = "22222222";
            foreach (var signerInfo in signerInfos)
            {
                generator.AddSignerInfo(signerInfo);
                generator.AddSignerCertificate(Certificate.GetEncoded());
            }
            return TransportMessage.GetInstacne(Asn1Object.FromByteArray(generator.GenerateTransportMessage(withSignedData, false)));
        }

        /// <summary>
        /// Only the number changes between calls; the type OID, application and comment are fixed,
        /// so two documents made here share the same Type.
        /// </summary>
        private static BaseDocument Document(string number)
        {
            return new BaseDocument
            {
                Type = new DerObjectIdentifier("1.2.3.4.5"),
                DocumentId = new DocumentId { Number = number },
                Application = "act.pdf",
                Comments = "Перший варіант"
            };
        }

        [Fact]
        public void DocumentTransportMessageIsReadBackByDocumentFactory()
        {
            var file = Encoding.UTF8.GetBytes("document body");
            // The signer info is passed on in encoded form, because AddSignerInfo takes bytes.
            var signature = TestPki.Sign(file, Key, Certificate, DateTime.UtcNow).ToSignerInfo().GetEncoded();

            // The first message's signature, as the receiver stores it, travels again with another
            // document: its old base-document attribute must give way to the new one.
            var first = Generate(new MessageGenerator { Type = Document("1").Type, Document = Document("1") }, true, signature);
            // CmsSignedDataParser streams its input, and BouncyCastle gives the signer infos only
            // after the signed content has been read to the end; that is why Drain comes first.
            var stored = new CmsSignedDataParser(first.Content.GetEncoded());
            stored.GetSignedContent().Drain();
            // First picks the only signer that Generate added, now carrying the attributes the
            // generator put on the first message.
            var storedSignature = stored.GetSignerInfos().GetSigners().First().ToSignerInfo().GetEncoded();

            var message = Generate(new MessageGenerator { Type = Document("42").Type, Document = Document("42") }, true, storedSignature);

            Assert.Equal(TransportMessage.Transport, message.Type);
            Assert.Equal("11111111", message.Sender);
            Assert.Equal("22222222", message.Receiver);
            // Passed by ref, so the call may replace the message; for this message it must return
            // null.
            Assert.Null(DocumentFactory.DecryptTransportMessage(ref message, 0, "", ""));

            var document = (BaseDocument)DocumentFactory.GetDocumentFromMessage(message, false);
            Assert.Equal("42", document.DocumentId.Number);
            Assert.Equal("act.pdf", document.Application);
            Assert.Equal("Перший варіант", document.Comments);
            Assert.Equal("1.2.3.4.5", document.Type.Id);

            // The signature still holds, as the receiver checks it.
            var parser = new CmsSignedDataParser(message.Content.GetEncoded());
            parser.GetSignedContent().Drain();
            var signer = parser.GetSignerInfos().GetSigners().Single().ToSignerInfo();
            // The check runs over the DER of the authenticated attributes as they stand in the
            // second message, against the shared certificate.
            Assert.True(AppliedProtection.SignatureCreation.CheckSignature(signer.AuthenticatedAttributes.GetEncoded(), signer, Certificate));

            // Passes because the message's type OID is a key in the list; with an empty list the
            // call throws a plain Exception, which Assert.Throws needs as the exact type.
            DocumentFactory.CheckDocumentType(message, new Dictionary<string, string> { { "1.2.3.4.5", "Акт" } });
            Assert.Throws<Exception>(() => DocumentFactory.CheckDocumentType(message, new Dictionary<string, string>()));
        }

        [Fact]
        public void TicketReportAndReworkMessagesEncodeAndDecode()
        {
            // The time has whole seconds and UTC kind, so it can be compared exactly once it is
            // decoded.
            var occurred = new DateTime(2024, 3, 1, 12, 30, 15, DateTimeKind.Utc);
            var signature = TestPki.Sign(new byte[] { 1 }, Key, Certificate, occurred).ToSignerInfo().GetEncoded();
            var ticket = new TicketMessage
            {
                DocumentId = new DocumentId { Number = "7" },
                StatusInfo = new TicketStatusInfo { Code = TicketStatus.DocumentAdopted, Message = "Документ отримано", Occurred = occurred }
            };

            // No signer infos and no signed data: the ticket travels unsigned under the Ticket
            // type.
            var plain = Generate(new MessageGenerator { Type = TransportMessage.Ticket, Document = ticket }, false);
            Assert.Equal(TransportMessage.Ticket, plain.Type);
            var plainTicket = (TicketMessage)DocumentFactory.GetDocumentFromMessage(plain, false);
            Assert.Equal("7", plainTicket.DocumentId.Number);
            Assert.Equal("Документ отримано", plainTicket.StatusInfo.Message);
            // ToUniversalTime is applied because the decoded time may come back in local time.
            Assert.Equal(occurred, plainTicket.StatusInfo.Occurred.ToUniversalTime());

            // Decoded codes are new instances and compare by value.
            Assert.NotSame(TicketStatus.DocumentAdopted, plainTicket.StatusInfo.Code);
            // The == and != operators compare codes by value, and the null comparisons show they
            // accept null on either side without throwing.
            Assert.True(plainTicket.StatusInfo.Code == TicketStatus.DocumentAdopted);
            Assert.True(plainTicket.StatusInfo.Code != TicketStatus.Ok);
            Assert.False(plainTicket.StatusInfo.Code == null);
            Assert.True((TicketStatus)null == null);

            // TicketWithSign is built with signed data and one signer, and it keeps its own type
            // on reading.
            var signed = Generate(new MessageGenerator { Type = TransportMessage.TicketWithSign, Document = ticket }, true, signature);
            Assert.Equal(TransportMessage.TicketWithSign, signed.Type);
            Assert.Equal(TicketStatus.DocumentAdopted, ((TicketMessage)DocumentFactory.GetDocumentFromMessage(signed, false)).StatusInfo.Code);

            // The report body is raw bytes and must come back byte for byte.
            var report = new ReportMessage { DocumentId = new DocumentId { Number = "8" }, Message = new byte[] { 1, 2, 3 }, Occurred = occurred };
            var reportMessage = Generate(new MessageGenerator { Type = TransportMessage.Report, Document = report }, true, signature);
            Assert.Equal(TransportMessage.Report, reportMessage.Type);
            var readReport = (ReportMessage)DocumentFactory.GetDocumentFromMessage(reportMessage, false);
            Assert.Equal("8", readReport.DocumentId.Number);
            Assert.Equal(new byte[] { 1, 2, 3 }, readReport.Message);
            Assert.Equal(occurred, readReport.Occurred.ToUniversalTime());

            var rework = new ReworkDocument { DocumentId = new DocumentId { Number = "9" }, Message = "Виправити суму" };
            var reworkMessage = Generate(new MessageGenerator { Type = TransportMessage.Rework, Document = rework }, true, signature);
            // A rework message is written under the Transport type; DocumentFactory still reads it
            // back as a ReworkDocument.
            Assert.Equal(TransportMessage.Transport, reworkMessage.Type);
            var readRework = (ReworkDocument)DocumentFactory.GetDocumentFromMessage(reworkMessage, false);
            Assert.Equal("9", readRework.DocumentId.Number);
            Assert.Equal("Виправити суму", readRework.Message);
            // Rework is one of the system's own types, so no document-type list is needed for it.
            DocumentFactory.CheckDocumentType(reworkMessage, new Dictionary<string, string>());
        }

        [Fact]
        public void SubjectReadsTheNameAndTheOrganisationUid()
        {
            var name = new X509Name("CN=ТОВ Ромашка,O=Ромашка,OU=Бухгалтерія,OU=Каса,T=Директор,C=UA,ST=Київська,L=Київ,E=info@127.0.0.1,UID=12345678");
            // OU appears twice in the name, and SubjectOrganizationUnitName gives the first value.
            var subject = new Subject(name);
            Assert.Equal("ТОВ Ромашка", subject.SubjectCommonName);
            Assert.Equal("Ромашка", subject.SubjectOrganizationName);
            Assert.Equal("Бухгалтерія", subject.SubjectOrganizationUnitName);
            Assert.Equal("Директор", subject.SubjectTitle);
            Assert.Equal("UA", subject.SubjectCountryName);
            Assert.Equal("Київська", subject.SubjectStateOrProvinceName);
            Assert.Equal("Київ", subject.SubjectLocalityName);
            Assert.Equal("info@127.0.0.1", subject.SubjectEMail);
            // UID is read by a static helper, not by a Subject property.
            Assert.Equal("12345678", Subject.GetSubjectUID(name));

            // Missing attributes read as empty strings: the callers take their Length.
            var bare = new X509Name("CN=Іван");
            Assert.Equal("", new Subject(bare).SubjectTitle);
            Assert.Equal("", Subject.GetSubjectUID(bare));
        }
    }
}
