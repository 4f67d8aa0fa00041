using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AppliedProtection;
using CmsFileFormat;
using CYLEZO.BussinesService;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using CYLEZO.Tests;
using EvdeLia;
using UserIUtils.Types;
using Org.BouncyCastle.Asn1.Cms;
using Xunit;

namespace Transport.Tests
{
    /// <summary>
    /// The counterpart's own installation beside the owner's, as the README sets it up: ServiceCYLEZO.exe
    /// on ports 8401–8409 with the database cylezo_counterpart, and its ServiceTransportFtp.exe (8412) on
    /// the same FTP server; its mail service, when started, reads the account counterpart. It knows itself and the owner (both on ftp), trusts the card CA, signs its
    /// tickets with a technical card of its own through the NKI service's carrier and exports documents of the type it shares with the
    /// owner into Export.
    /// </summary>
    public sealed class Counterpart : IDisposable
    {
        private const string Database = "cylezo_counterpart";
        public readonly OrganizationView Organization = ServerFixture.NewOrganization(false);
        public readonly ServerProcess Server, Ftp;
        public readonly string Export = Path.Combine(Path.GetTempPath(), "cylezo-counterpart-export");
        public readonly string In = Path.Combine(Path.GetTempPath(), "cylezo-counterpart-in"), Out = Path.Combine(Path.GetTempPath(), "cylezo-counterpart-out");

        /// <param name="processedOid">The type whose documents go to the external processor, through In and Out.</param>
        public Counterpart(ServerFixture owner, string typeOid, string processedOid)
        {
            ServerProcess.ResetDatabase(Database);
            Sql("insert into organization (name, uid, is_owner, certificate, transport_channel, date_and_time_creation) values (@p0, @p1, true, @p2, 'ftp', now()), (@p3, @p4, false, @p5, 'ftp', now())",
                Organization.Name, Organization.UID, Organization.Certificate, owner.Owner.Name, owner.Owner.UID, owner.Owner.Certificate);
            foreach (var folder in new[] { Export, In, Out })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
            Sql("insert into owner_document_type (name, user_document_type_oid, document_uploading, doc_uploading_path) values ('Акт виконаних робіт', @p0, true, @p1)",
                typeOid, Path.Combine(Export, "%DocNumber%"));
            Sql("insert into owner_document_type (name, user_document_type_oid, use_outer_processor, in_directory_path, out_directory_path, start_file_name, finish_file_name, result_file_name) " +
                "values ('Договір', @p0, true, @p1, @p2, 'start.flg', 'finish.flg', 'result.xml')", processedOid, In, Out);
            owner.NewCard("counterpart technical", "C=UA, O=Counterpart, CN=Technical");
            // Its key carrier is the NKI service, which signs its tickets.
            Server = ServerProcess.StartServer(8400, Database, null, owner.AutoSignCard("counterpart technical", "NKIService"));
            owner.TrustCardCa(Server);
            Ftp = Start("ServiceTransportFtp", ("TimerFtp", "1"));
        }

        /// <summary>The counterpart's transport service, beside its server (84NN).</summary>
        public ServerProcess Start(string service, params (string Name, string Value)[] options)
        {
            return ServerFixture.Start(service, 84, Directory.CreateDirectory(Path.Combine(Server.Folder, "BigFiles")).FullName,
                Directory.CreateDirectory(Path.Combine(Server.Folder, "Bad")).FullName, options);
        }

        public static List<object> Sql(string sql, params object[] values)
        {
            return ServerProcess.Sql(Database, sql, values);
        }

        /// <summary>Calls the counterpart's server, as its client would.</summary>
        public void Call(Action call)
        {
            var owners = HighUsageServerVariable.AdressServices;
            HighUsageServerVariable.AdressServices = FileUploadClient.GetComponents("net.tcp://127.0.0.1:8402/FileUploadBusinessService");
            try
            {
                call();
            }
            finally
            {
                HighUsageServerVariable.AdressServices = owners;
            }
        }

        public void Dispose()
        {
            Ftp.Dispose();
            Server.Dispose();
        }
    }

    /// <summary>Documents between the owner's installation and the counterpart's, through their FTP and mail services.</summary>
    [Collection("server")]
    public class CounterpartTests
    {
        private readonly ServerFixture fixture;

        public CounterpartTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Logs in with the card (PIN 1234) as the client does at its start, in a session of its own (the
        /// server keeps the first challenge of a session); gives the card's open session, for signing.
        /// </summary>
        private object LogIn(string card, byte[] certificate)
        {
            HighUsageClientVariable.CurrentSessionId = SessionId.GenerateSessionId();
            var nki = NKIProvider.GetNKIConnectParam();
            string device = null;
            ModNki.DO.GetDeviceNameFromCardUID(nki, HexEncoding.ToString(File.ReadAllBytes(Path.Combine(fixture.Cards, card, "id"))), ref device);
            ModNki.DO.OpenSession(ref nki, device);
            Assert.Equal("", ModNki.DO.CheckPin(ref nki, device, "1234", "test"));
            byte[] response = VerificationClient.Connect(FileVersionInfo.GetVersionInfo(typeof(VerificationClient).Assembly.Location).ProductVersion),
                responseClient = new byte[16], requestData = new byte[0];
            Assert.Equal("", ModNki.DO.DoAuthentification(nki, response, ref responseClient, ref requestData));
            Assert.True(VerificationClient.UserAuthentication(certificate, responseClient, requestData, false));
            return nki;
        }

        /// <summary>The card's signature, by the logged-in employee's card, saved as the client saves it (one-way), and then there.</summary>
        private static void Sign(object nki, byte[] certificate, DocumentCardView card)
        {
            var signature = SignatureCreation.CreateSignature(HexEncoding.GetBytes(DocumentCardClient.GetDocumentFile(card.Id).Hash), nki, certificate, null, null, null);
            var key = X509CertificateUtils.GetSubjectKeyIdentifier(certificate).ToString();
            DocumentCardClient.SaveSignature(card, new List<DocumentSignatureView>
            {
                new DocumentSignatureView { Signature = signature, CertificateOwnersSignature = certificate, KeyIdentifier = key, IsOwner = true, DateCreated = DateTime.UtcNow }
            }, null, null, null);
            Assert.True(ServerProcess.Wait(() => DocumentCardClient.GetDocumentAllSignersByDocument(card.Id, true).Any(s => s.KeyIdentifier == key), 30), "Not signed");
        }

        /// <summary>
        /// The owner's signed cards for the counterpart, one for each file, made as the client makes them: the
        /// employee logs in with the card, makes each card with its file and signs it with the card.
        /// </summary>
        private List<DocumentCardView> SignedCards(int target, params (string Oid, string Name, byte[] File)[] files)
        {
            var certificate = fixture.NewCard("clerk", "C=UA, O=Owner, CN=Clerk");
            ModeModification mode;
            OrganizationDataAccess.InsertOrUpdateOrganization(fixture.Owner, new List<EmployeeView>
            {
                new EmployeeView { Name = "Clerk", IdKeyUsege = X509CertificateUtils.GetSubjectKeyIdentifier(certificate).ToString(),
                                   IdUserRole = UserRoleDataAccess.InsertOrUpdateUserRole(new UserRoleView { Name = "Clerks", Group = UserGroup.Signer }, new List<RoleDocumentTypeView>(), out mode),
                                   Certificate = FileUtil.FileNamePlusFileBodyToBinary("clerk.cer", certificate) }
            }, out mode);
            var nki = LogIn("clerk", certificate);
            var cards = files.Select(f =>
            {
                var card = new DocumentCardView
                {
                    NumberDocument = Servers.NewName(), DateCreated = DateTime.Now, IdOwnerDocument = fixture.Owner.Id, IdTargetDocument = target, Creator = true,
                    IdTypeDocument = OwnerDocumentTypeDataAccess.GetOwnerDocumentType(f.Oid)?.Id ?? OwnerDocumentTypeDataAccess.InsertOrUpdateOwnerDocumentType(
                        new OwnerDocumentTypeView { Name = f.Oid, UserDocumentTypeOid = f.Oid }, new List<OwnerSignerView>(), out mode)
                };
                card.Id = DocumentCardClient.InsertOrUpdate(card, null, null, new DocumentStatuseView { DocumentStatus = DocumentStatuseEnum.NotSigned, DateCreated = DateTime.Now });
                FileUploadClient.InsertOrUpdateFile(new FileMessage { FileName = f.Name, DocumentNumber = card.NumberDocument, Length = f.File.Length, IdDocumentCard = card.Id, DataStream = new MemoryStream(f.File) });
                Sign(nki, certificate, card);
                Assert.Equal(DocumentStatuseEnum.Signed, DocumentCardClient.GetDocumentStatus(card.Id).DocumentStatus);
                return card;
            }).ToList();
            ModNki.DO.CloseSession(ref nki);
            return cards;
        }

        [Fact]
        public void ASignedCardReachesTheCounterpartWhichExportsItAndAnswersWithASignedTicketThatMakesItDelivered()
        {
            const string oid = "1.2.3.3", processed = "1.2.3.4";
            var saved = HighUsageServerVariable.ProviderParams;
            HighUsageServerVariable.ProviderParams = new CryptoProviderParams { Type = "PKCS#11", DeviceType = 0 };
            try
            {
                using (var counterpart = new Counterpart(fixture, oid, processed))
                using (fixture.Start("ServiceTransportFtp", ("TimerFtp", "1")))
                {
                    var file = Encoding.UTF8.GetBytes("act for the counterpart");
                    var cards = SignedCards(counterpart.Organization.Id, (oid, "act.txt", file), (oid, "act.txt", file), (processed, "contract.xml", Encoding.UTF8.GetBytes("<contract/>")), (oid, "act.txt", file));
                    var card = cards[0];
                    // A longer file where the export goes is overwritten whole.
                    var export = Path.Combine(counterpart.Export, card.NumberDocument + ".txt");
                    File.WriteAllBytes(export, new byte[100]);

                    // "Документи для відправки" → "Відправити документи".
                    DocumentCardClient.SendDocument(card.Id);

                    // The counterpart's server makes a new card of its type, with the file and the owner's signature, and exports the file.
                    Assert.True(ServerProcess.Wait(() => Counterpart.Sql("select id from document_card where number_document = @p0", card.NumberDocument).Any(), 60), "No card at the counterpart");
                    var received = (int)Counterpart.Sql("select id from document_card where number_document = @p0 and not creator", card.NumberDocument).Single();
                    Assert.Equal(file, Counterpart.Sql("select file_body from document_file where id_document_card = @p0", received).Single());
                    Assert.Equal((int)DocumentStatuseEnum.Sent, Counterpart.Sql("select document_status from document_status where id_document_card = @p0", received).Single());
                    Assert.Equal(DocumentCardDataAccess.GetDocumentAllSignersByDocument(card.Id, true).Single().KeyIdentifier,
                        Counterpart.Sql("select key_identifier from document_signature where id_document_card = @p0", received).Single());
                    Assert.True(ServerProcess.Wait(() => File.ReadAllBytes(export).SequenceEqual(file), 30), "Not exported");

                    // Its acceptance ticket, signed by its technical card, comes back: the owner's card is delivered.
                    Assert.True(ServerProcess.Wait(() => DocumentCardDataAccess.GetDocumentTransportStatus(card.Id).TransportStatus == TransportStatus.Deliver, 60), "Not delivered");
                    Assert.Equal(new[] { TransportStatus.NewCard, TransportStatus.Sent, TransportStatus.Deliver },
                        DocumentCardDataAccess.GetTransportStatusesHistory(card.Id).Select(s => s.TransportStatus).ToArray());
                    var ticket = TransportMessage.GetInstacne(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(DocumentCardDataAccess.GetDocumentCardView(card.Id).Ticket));
                    Assert.Equal(TransportMessage.TicketWithSign, ticket.Type);

                    // "Відправити квитанцію" at the counterpart sends it again, and the owner takes it again.
                    var last = ServerFixture.LastJournalEntry();
                    counterpart.Call(() => DocumentCardClient.SendDocumentTicket(received));
                    var accepted = string.Format("Документ № '{0}' прийнято до розгляду організацією-отримувачем", card.NumberDocument);
                    Assert.True(ServerProcess.Wait(() => LogClient.GetLogMessageList().Any(m => m.Id > last && m.Text == accepted), 60), "The ticket sent again did not come");

                    // An export that fails (its folder is gone) is journaled, and the acceptance ticket goes all the same.
                    Directory.Delete(counterpart.Export, true);
                    DocumentCardClient.SendDocument(cards[1].Id);
                    Assert.True(ServerProcess.Wait(() => DocumentCardDataAccess.GetDocumentTransportStatus(cards[1].Id).TransportStatus == TransportStatus.Deliver, 60), "Not delivered");
                    Assert.True(ServerProcess.Wait(() => Counterpart.Sql("select detail_message from log_magazine where text like @p0", "%" + cards[1].NumberDocument + "%").OfType<string>()
                        .Any(d => d.Contains("Помилка під час вивантаження документа")), 30), "No export error");

                    // The card sent again, which the counterpart has taken already: its error ticket leaves the owner's card with a delivery error that says so.
                    DocumentCardClient.SendDocument(cards[1].Id);
                    Assert.True(ServerProcess.Wait(() => DocumentCardDataAccess.GetDocumentTransportStatus(cards[1].Id).TransportStatus == TransportStatus.Error, 60), "No delivery error");
                    Assert.Contains("вже прийнято до розгляду", DocumentCardDataAccess.GetDocumentTransportStatus(cards[1].Id).Comment);

                    // The counterpart's employee signs the first card and it goes back: the owner's card is returned signed.
                    // The second goes back for rework: the owner's card is to be reworked.
                    var signer = fixture.NewCard("counterpart signer", "C=UA, O=Counterpart, CN=Signer");
                    Counterpart.Sql("insert into user_role (name, id_group) values ('Signers', 2); insert into employee (id_organization, id_user_role, name, certificate, id_key_usege) " +
                        "select o.id, currval('user_role_id_seq'), 'Signer', @p0, @p1 from organization o where o.is_owner",
                        FileUtil.FileNamePlusFileBodyToBinary("signer.cer", signer), X509CertificateUtils.GetSubjectKeyIdentifier(signer).ToString());
                    var reworked = (int)Counterpart.Sql("select id from document_card where number_document = @p0", cards[1].NumberDocument).Single();
                    counterpart.Call(() =>
                    {
                        var nki = LogIn("counterpart signer", signer);
                        Sign(nki, signer, DocumentCardClient.GetDocumentCardView(received));
                        ModNki.DO.CloseSession(ref nki);
                        DocumentCardClient.SendDocument(received);
                        DocumentCardClient.InsertOrUpdate(DocumentCardClient.GetDocumentCardView(reworked), null, null, new DocumentStatuseView
                        {
                            DocumentStatus = DocumentStatuseEnum.Reworked, DescriptionOfStatus = "Сума не та", DateCreated = DateTime.Now
                        });
                        DocumentCardClient.SendDocument(reworked);
                    });
                    Assert.True(ServerProcess.Wait(() => DocumentCardDataAccess.GetDocumentStatus(card.Id).DocumentStatus == DocumentStatuseEnum.OrgDocumentReceived, 60), "Not returned");
                    Assert.Equal(2, DocumentCardDataAccess.GetDocumentAllSignersByDocument(card.Id, true).Count);
                    Assert.True(ServerProcess.Wait(() => DocumentCardDataAccess.GetDocumentStatus(cards[1].Id).DocumentStatus == DocumentStatuseEnum.Rework, 60), "Not for rework");
                    Assert.Contains("Сума не та", DocumentCardDataAccess.GetDocumentStatus(cards[1].Id).DescriptionOfStatus);

                    // A document of the type the counterpart hands to its external processor: the processor's report goes back to the owner.
                    DocumentCardClient.SendDocument(cards[2].Id);
                    Assert.True(ServerProcess.Wait(() => File.Exists(Path.Combine(counterpart.In, "start.flg")), 60), "Not handed to the processor");
                    Assert.Equal("<contract/>", File.ReadAllText(Path.Combine(counterpart.In, "contract.xml")));
                    File.WriteAllText(Path.Combine(counterpart.Out, "result.xml"), "<report/>");
                    File.Create(Path.Combine(counterpart.Out, "finish.flg")).Close();
                    Assert.True(ServerProcess.Wait(() => !(Counterpart.Sql("select report from document_card where number_document = @p0", cards[2].NumberDocument).Single() is DBNull), 60), "No report");
                    counterpart.Call(() => DocumentCardClient.SendDocument((int)Counterpart.Sql("select id from document_card where number_document = @p0", cards[2].NumberDocument).Single()));
                    Assert.True(ServerProcess.Wait(() => DocumentCardDataAccess.GetDocumentStatus(cards[2].Id).DocumentStatus == DocumentStatuseEnum.OrgDocumentReceived, 60), "No report at the owner");
                    Assert.NotNull(DocumentCardDataAccess.GetDocumentCardView(cards[2].Id).Report);

                    // With smtp for each other, a card goes by mail, and the acceptance ticket comes back by mail.
                    ServerProcess.Sql("cylezo_transport", "update organization set transport_channel = 'smtp', email = 'counterpart@127.0.0.1' where id = @p0", counterpart.Organization.Id);
                    Counterpart.Sql("update organization set transport_channel = 'smtp', email = @p0 where not is_owner", Servers.Address);
                    using (fixture.Start("ServiceMail", ("ScanInterval", "1")))
                    using (counterpart.Start("ServiceMail", ("ScanInterval", "1"), ("EMail", "counterpart@127.0.0.1"), ("InputLogin", "counterpart"), ("InputPassword", "counterpart"),
                        ("SmtpLogin", "counterpart"), ("SmtpPassword", "counterpart")))
                    {
                        DocumentCardClient.SendDocument(cards[3].Id);
                        Assert.True(ServerProcess.Wait(() => DocumentCardDataAccess.GetDocumentTransportStatus(cards[3].Id).TransportStatus == TransportStatus.Deliver, 60), "Not delivered by mail");
                        Assert.Equal(file, Counterpart.Sql("select f.file_body from document_file f join document_card c on c.id = f.id_document_card where c.number_document = @p0",
                            cards[3].NumberDocument).Single());
                    }
                }
            }
            finally
            {
                HighUsageServerVariable.ProviderParams = saved;
            }
        }

        /// <summary>
        /// Both installations encrypt what they send to the other's certificate for encryption, and each
        /// decrypts with the container of its own card (the CryptoAPI stand-in) and its PIN.
        /// </summary>
        [Fact]
        public void AnEncryptedCardReachesTheCounterpartWhichRefusesOneWithAWrongPinForItsContainer()
        {
            const string oid = "1.2.3.3";
            var saved = HighUsageServerVariable.ProviderParams;
            HighUsageServerVariable.ProviderParams = new CryptoProviderParams { Type = "PKCS#11", DeviceType = 0 };
            var ownerKey = fixture.NewCard("owner encryption", "C=UA, O=Owner, CN=Encryption");
            var counterpartKey = fixture.NewCard("counterpart encryption", "C=UA, O=Counterpart, CN=Encryption");
            try
            {
                using (var counterpart = new Counterpart(fixture, oid, "1.2.3.4"))
                using (fixture.Start("ServiceTransportFtp", ("TimerFtp", "1")))
                {
                    // Its FTP service waits, so that the package can be looked at on the FTP server.
                    counterpart.Ftp.Stop();
                    ServerProcess.Sql("cylezo_transport", "update organization set cert_for_encryption = @p0 where id = @p1",
                        FileUtil.FileNamePlusFileBodyToBinary("counterpart.cer", counterpartKey), counterpart.Organization.Id);
                    Counterpart.Sql("update organization set cert_for_encryption = @p0 where not is_owner", FileUtil.FileNamePlusFileBodyToBinary("owner.cer", ownerKey));
                    ServerFixture.SetOptions(fixture.Server, ("UseEncryption", "true"), ("ContainerName", "owner encryption"), ("PINEncrypt", "1234"));
                    ServerFixture.SetOptions(counterpart.Server, ("UseEncryption", "true"), ("ContainerName", "counterpart encryption"), ("PINEncrypt", "1234"));
                    var file = Encoding.UTF8.GetBytes("an act that the counterpart alone reads");
                    var cards = SignedCards(counterpart.Organization.Id, (oid, "act.txt", file), (oid, "act.txt", file));

                    // The package on the FTP server: its transport message alone, enveloped, and the file's bytes nowhere in it.
                    DocumentCardClient.SendDocument(cards[0].Id);
                    Dictionary<string, byte[]> package;
                    using (var client = FtpTests.Connect())
                    {
                        client.ChangeDirectoryMultiPath(counterpart.Organization.UID + "/" + fixture.Owner.UID);
                        Assert.True(ServerProcess.Wait(() => client.GetFilesList().Any(f => !f.Name.EndsWith(".transp")), 60), "No package");
                        var zip = new MemoryStream();
                        client.DownloadFile(client.GetFilesList().First(f => !f.Name.EndsWith(".transp")).FullName, zip);
                        package = ServerFixture.Unzip(zip.ToArray());
                    }
                    Assert.Equal(new[] { "transportMessage" }, package.Keys);
                    var message = TransportMessage.GetInstacne(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(package["transportMessage"]));
                    Assert.Equal(CmsObjectIdentifiers.EnvelopedData, ContentInfo.GetInstance(message.Content).ContentType);
                    Assert.DoesNotContain(Enumerable.Range(0, package["transportMessage"].Length - file.Length + 1),
                        i => package["transportMessage"].Skip(i).Take(file.Length).SequenceEqual(file));

                    using (counterpart.Start("ServiceTransportFtp", ("TimerFtp", "1")))
                    {
                        // The counterpart decrypts it: a card with the file and the owner's signature, the file exported, and its ticket makes the owner's card delivered.
                        Assert.True(ServerProcess.Wait(() => DocumentCardDataAccess.GetDocumentTransportStatus(cards[0].Id).TransportStatus == TransportStatus.Deliver, 60), "Not delivered");
                        var received = (int)Counterpart.Sql("select id from document_card where number_document = @p0 and not creator", cards[0].NumberDocument).Single();
                        Assert.Equal(file, Counterpart.Sql("select file_body from document_file where id_document_card = @p0", received).Single());
                        Assert.Equal(DocumentCardDataAccess.GetDocumentAllSignersByDocument(cards[0].Id, true).Single().KeyIdentifier,
                            Counterpart.Sql("select key_identifier from document_signature where id_document_card = @p0", received).Single());
                        Assert.Equal(file, File.ReadAllBytes(Path.Combine(counterpart.Export, cards[0].NumberDocument + ".txt")));

                        // With a wrong PIN for its container the counterpart cannot read the next: the journal says why, and the package is kept in Bad.
                        ServerFixture.SetOptions(counterpart.Server, ("PINEncrypt", "4321"));
                        var last = 0;
                        counterpart.Call(() => last = ServerFixture.LastJournalEntry());
                        DocumentCardClient.SendDocument(cards[1].Id);
                        counterpart.Call(() => Assert.True(ServerFixture.Journaled(last, ServerFixture.ReadError, "Невірний ПІН"), "No journal entry"));
                        Assert.True(ServerProcess.Wait(() => Directory.GetFiles(Path.Combine(counterpart.Server.Folder, "Bad"), "*.dmd").Length == 1, 30), "Not kept in Bad");
                        Assert.Empty(Counterpart.Sql("select id from document_card where number_document = @p0", cards[1].NumberDocument));
                    }
                }
            }
            finally
            {
                ServerFixture.SetOptions(fixture.Server, ("UseEncryption", "false"), ("ContainerName", ""), ("PINEncrypt", ""));
                HighUsageServerVariable.ProviderParams = saved;
                Directory.Delete(Path.Combine(fixture.Cards, "owner encryption"), true);
                Directory.Delete(Path.Combine(fixture.Cards, "counterpart encryption"), true);
            }
        }
    }
}
