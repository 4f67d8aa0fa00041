/*
 * Runs the client end to end against an installation that already has an owner organisation, two
 * roles and three employees, each employee holding a card certificate. The collection fixture
 * builds that state once in its constructor through the client service calls. Each test then
 * starts the client, picks a card in the card dialog by its device name, types a PIN and drives
 * the forms through their named controls. Assertions check both the forms and the server's stored
 * state, polling wherever the server answers later or by callback. Tests that start the client
 * stop it at their end so the next test can start it again, and cards a test adds are deleted in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CYLEZO.BussinesService;
using CYLEZO.Client.Forms;
using CYLEZO.Client.Forms.EditForms;
using CYLEZO.Client.Forms.GridForms;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using UserIUtils.Types;
using Xunit;

namespace CYLEZO.Tests
{
    /// <summary>
    /// Every class marked [Collection("card login")] shares one CardLoginFixture instance, so the
    /// constructor's setup runs once for all of them, and xUnit runs their tests one after another
    /// rather than in parallel. Because of this, each test uses its own document type OID and card
    /// number.
    /// </summary>
    [CollectionDefinition("card login")]
    public class CardLoginCollection : ICollectionFixture<CardLoginFixture>
    {
    }

    /// <summary>
    /// The installation once first-entry mode has set it up: the owner organisation, its
    /// administrator and a signer of the same role, each with the certificate on their card. Each
    /// test starts the client, which asks for a card.
    /// </summary>
    public class CardLoginFixture : ClientFixture
    {
        /// <summary>
        /// xUnit builds the fixture through this parameterless constructor; null leaves the
        /// server's config unchanged.
        /// </summary>
        public CardLoginFixture() : this(null)
        {
        }

        /// <param name="editConfig">null, or changes to the server's config (its key carrier).</param>
        protected CardLoginFixture(Func<string, string> editConfig) : base(false, editConfig)
        {
            // The service addresses and a session id go into the static HighUsage variables before
            // any service call below is made; the using disposes the connection once they are
            // read.
            using (var main = new MainInstanceClient(new InstanceContext<IContractCallback>(new CallbackClient())))
            {
                HighUsageServerVariable.AdressServices = main.GetComponent();
                HighUsageClientVariable.CurrentSessionId = main.GenerateInstanceId();
            }
            // Authentication must succeed before any role or organisation is inserted; if it
            // fails, the assert stops the fixture at this point.
            Assert.True(VerificationClient.UserAuthentication(null, null, null, true));
            // The roles are inserted one at a time, and each insert is awaited by polling the role
            // list for up to 30 seconds. The second wait counts exactly 2 roles, so it assumes the
            // list starts empty. Role() later looks these roles up by name, so the names must stay
            // unique.
            UserClient.InsertOrUpdateUserRole(new UserRoleView { Name = "Адміністратори", Group = UserGroup.Administrator }, new List<RoleDocumentTypeView>());
            Assert.True(ServerProcess.Wait(() => UserClient.GetUserRoleList().Any(), 30));
            UserClient.InsertOrUpdateUserRole(new UserRoleView { Name = "Бухгалтери", Group = UserGroup.Signer }, new List<RoleDocumentTypeView>());
            Assert.True(ServerProcess.Wait(() => UserClient.GetUserRoleList().Count() == 2, 30));
            // The administrator's certificate comes from its existing card folder, while the other
            // three cards are made here from subject names. The stamp's subject has no CN, which
            // is why the stamp's signature shows an empty common name in the signing test.
            var certificate = File.ReadAllBytes(Path.Combine(Cards, "administrator", "certificate.der"));
            var signer = NewCard("signer", "C=UA, O=Owner, CN=Signer");
            var accountant = NewCard("accountant", "C=UA, O=Owner, CN=Accountant");
            var stamp = NewCard("stamp", "C=UA, O=Owner");
            // Each certificate is stored as a file name plus body, together with its subject key
            // identifier as text, the same text that GetEmployeeBySubjectKeyIdentifier looks
            // employees up by. The signer shares the administrators' role, and the accountant
            // holds the signers' role.
            UserClient.InsertOrUpdateOrganization(new OrganizationView
                {
                    Name = "Owner", UID = "12345678", IsOwner = true, TransportChannel = "smtp", Email = "owner@127.0.0.1", DateAndTimeCreation = DateTime.Now,
                    Certificate = FileUtil.FileNamePlusFileBodyToBinary("owner.cer", stamp),
                    IdKeyUsege = AppliedProtection.X509CertificateUtils.GetSubjectKeyIdentifier(stamp).ToString()
                },
                new List<EmployeeView>
                {
                    new EmployeeView { Name = "Іван Адміністратор", IdUserRole = Role("Адміністратори"),
                                       IdKeyUsege = AppliedProtection.X509CertificateUtils.GetSubjectKeyIdentifier(certificate).ToString(),
                                       Certificate = FileUtil.FileNamePlusFileBodyToBinary("userCertificate.crt", certificate) },
                    new EmployeeView { Name = "Петро Підписувач", IdUserRole = Role("Адміністратори"),
                                       IdKeyUsege = AppliedProtection.X509CertificateUtils.GetSubjectKeyIdentifier(signer).ToString(),
                                       Certificate = FileUtil.FileNamePlusFileBodyToBinary("signer.crt", signer) },
                    new EmployeeView { Name = "Олена Бухгалтер", IdUserRole = Role("Бухгалтери"),
                                       IdKeyUsege = AppliedProtection.X509CertificateUtils.GetSubjectKeyIdentifier(accountant).ToString(),
                                       Certificate = FileUtil.FileNamePlusFileBodyToBinary("accountant.crt", accountant) }
                });
        }

        /// <summary>The card dialog the client's start shows, once its list is loaded.</summary>
        public ChoiceOfActiveCards CardDialog()
        {
            // choice is assigned inside the condition, so the form found on the last passing check
            // is the one returned. SingleOrDefault throws if two card dialogs are visible at once,
            // and the grid's data source must be set before its rows can be read.
            ChoiceOfActiveCards choice = null;
            Until(() => (choice = Application.OpenForms.OfType<ChoiceOfActiveCards>().SingleOrDefault(c => c.Visible)) != null
                && Grid(choice).DataSource != null, "the card dialog");
            return choice;
        }

        /// <summary>
        /// Returns every row's DeviceName in the grid's row order; callers sort the list before
        /// comparing because the order is not asserted.
        /// </summary>
        public List<string> Devices(ChoiceOfActiveCards choice)
        {
            var view = (GridView)Grid(choice).MainView;
            return Do(() => Enumerable.Range(0, view.RowCount).Select(i => (string)view.GetDataRow(i)["DeviceName"]).ToList());
        }

        /// <summary>The device the card dialog lists the card as (the PKCS#11 carrier's: "#" and the card's ID).</summary>
        public virtual string Device(string card)
        {
            // The bytes of the card folder's id file, hex-encoded; the result must equal a row's
            // DeviceName exactly, or Choose selects nothing.
            return "#" + EvdeLia.HexEncoding.ToString(File.ReadAllBytes(Path.Combine(Cards, card, "id")));
        }

        /// <summary>Chooses the card and types the PIN; gives the confirmation, to be run.</summary>
        public Action Choose(ChoiceOfActiveCards choice, string card, string pin)
        {
            // The OK click is returned rather than performed, so the caller can run it through Do,
            // Answer or Open depending on whether a message box or a new form is expected.
            Select<DataRowView>(Grid(choice), r => (string)r["DeviceName"] == Device(card));
            Do(() => Field<TextEdit>(choice, "tePin").Text = pin);
            return () => Field<SimpleButton>(choice, "sbOK").PerformClick();
        }

        /// <summary>
        /// Every card here is made to accept the PIN "1234". The wait ends only when the main
        /// window is visible and its role caption contains "група", which marks a finished login.
        /// </summary>
        public void LogIn(string card)
        {
            Start(false);
            Do(Choose(CardDialog(), card, "1234"));
            Until(() => Main.Visible && Field<BarStaticItem>(Main, "bbiRoleName").Caption.Contains("група"), "the main window");
        }

        /// <summary>"Мої документи" → "Підписати" on the card, whose signatures then number count.</summary>
        public void SignInMyDocuments(int id, int count)
        {
            // The card was made through the services, so the grid is polled until it shows the
            // card. count is the total number of signatures after this one: for example, 2 when
            // the second role signs after the first has.
            var grid = Child<CurrentUserDocumentCardGridForm>("Мої документи");
            Until(() => Rows<DocumentCardView>(grid).Any(c => c.Id == id), "the card in the grid");
            Select<DocumentCardView>(Grid(grid), c => c.Id == id);
            Do(Command(grid, "TO_SIGN"));
            Assert.True(ServerProcess.Wait(() => DocumentCardClient.GetDocumentAllSignersByDocument(id, true).Count == count, 60), "No signature");
        }

        /// <summary>
        /// A card, with a file of 3 bytes, of a new document type that the signers sign (the first is the
        /// administrators' role), made as the forms save them; gives its id.
        /// </summary>
        public int NewDocumentCard(string number, OwnerDocumentTypeView type, params OwnerSignerView[] signers)
        {
            // The type's id is taken from the administrators' role's list of document types, so
            // the lookup finds the type only if the first signer given is that role. The owner
            // organisation is both the card's owner and its target.
            OwnerDocumentTypeClient.InsertOrUpdateOwnerDocumentType(type, signers.ToList());
            Assert.True(ServerProcess.Wait(() => OwnerDocumentTypeClient.ExistsDocumentTypeByOid(type.UserDocumentTypeOid, 0), 30));
            var owner = UserClient.GetOwnerOrganization();
            var card = new DocumentCardView
            {
                NumberDocument = number, DateCreated = DateTime.Now, IdOwnerDocument = owner.Id, IdTargetDocument = owner.Id, Creator = true,
                IdTypeDocument = OwnerDocumentTypeClient.GetOwnerDocumentTypeList(Role("Адміністратори")).Single(t => t.UserDocumentTypeOid == type.UserDocumentTypeOid).Id
            };
            // The card starts with the NotSigned status; its 3-byte file is named after the card
            // number with ".txt" added.
            var id = DocumentCardClient.InsertOrUpdate(card, null, null, new DocumentStatuseView { DocumentStatus = DocumentStatuseEnum.NotSigned, DateCreated = DateTime.Now });
            FileUploadClient.InsertOrUpdateFile(new FileMessage { FileName = number + ".txt", DocumentNumber = number, Length = 3, IdDocumentCard = id, DataStream = new MemoryStream(new byte[] { 1, 2, 3 }) });
            return id;
        }

        /// <summary>
        /// Single throws if no role has the name or if more than one does.
        /// </summary>
        public static int Role(string name)
        {
            return UserClient.GetUserRoleList().Single(r => r.Name == name).Id;
        }
    }

    /// <summary>The client's start on an installation in use: the login through the key carrier's card.</summary>
    [Collection("card login")]
    public class CardLoginTests
    {
        private readonly CardLoginFixture f;

        /// <summary>
        /// xUnit passes in the collection's single fixture, which holds the client and server
        /// shared by every test here.
        /// </summary>
        public CardLoginTests(CardLoginFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void TheCardsEmployeeLogsInWithItsPinAndAWrongPinIsRefused()
        {
            // The extra stranger card exists only for this test and is removed below, while the
            // dialog is still open.
            f.NewCard("stranger", "C=UA, O=Owner, CN=Stranger");
            f.Start(false);
            var choice = f.CardDialog();
            var cards = new[] { "administrator", "signer", "accountant", "stamp" }.Select(f.Device).ToList();
            // The dialog must list the four fixture cards plus the stranger's, five devices in
            // all, compared as sorted lists.
            Assert.Equal(cards.Concat(new[] { f.Device("stranger") }).OrderBy(d => d), f.Devices(choice).OrderBy(d => d));

            // A card taken out while the dialog is open leaves its list.
            Directory.Delete(Path.Combine(f.Cards, "stranger"), true);
            // Once its folder is deleted, the list is polled until only the four fixture cards
            // remain.
            f.Until(() => f.Devices(choice).OrderBy(d => d).SequenceEqual(cards.OrderBy(d => d)), "the list without the card taken out");

            // Answer runs the click with the wrong PIN, closes the message box with OK and returns
            // its text. The dialog stays open afterwards, so the right PIN is tried on the same
            // dialog.
            Assert.Contains("Виникла помилка під час перевірки ПІН-кода", f.Answer(f.Choose(choice, "administrator", "4321"), DialogResult.OK));
            Assert.True(f.Do(() => choice.Visible));
            f.Do(f.Choose(choice, "administrator", "1234"));

            // The main window of the employee: name and role in its status bar, the documents menu, the login in the journal.
            f.Until(() => f.Main.Visible && ClientFixture.Field<BarStaticItem>(f.Main, "bbiRoleName").Caption.Contains("група"), "the main window");
            // The status bar's captions show the administrator's name and role, because the
            // administrator card's certificate belongs to that employee.
            Assert.True(f.Do(() => f.MenuItem("Документи").Available));
            Assert.EndsWith("Іван Адміністратор", f.Do(() => ClientFixture.Field<BarStaticItem>(f.Main, "bbiCurrentUser").Caption));
            Assert.StartsWith("Роль: Адміністратори", f.Do(() => ClientFixture.Field<BarStaticItem>(f.Main, "bbiRoleName").Caption));
            // The journal is read straight from the database and polled, because the login entry
            // may be written after the main window shows.
            f.Until(() => ClientFixture.Sql("select text from log_magazine").Contains("Користувач 'Іван Адміністратор' зайшов в систему"), "the login in the journal");
            // Stopping the client lets the next test in the collection start it again.
            f.Stop();
        }

        [Fact]
        public void ACardIsMadeWithItsFileInMyDocumentsThenItsMakerEditsItReplacesTheFileAndDeletesIt()
        {
            // The signer holds the administrators' role, the role this type is signed by.
            f.LogIn("signer");
            // A type the administrators sign, and the partner the card is for.
            var type = new OwnerDocumentTypeView { Name = "Накладна", UserDocumentTypeOid = "1.2.3.4.8" };
            OwnerDocumentTypeClient.InsertOrUpdateOwnerDocumentType(type, new List<OwnerSignerView> { new OwnerSignerView { IdUserRole = CardLoginFixture.Role("Адміністратори"), RoleNumber = 1 } });
            // The partner organisation needs a certificate, read from the certificates folder,
            // before it can be picked as the card's target.
            UserClient.InsertOrUpdateOrganization(new OrganizationView { Name = "Partner", UID = "11112222", TransportChannel = "ftp", DateAndTimeCreation = DateTime.Now,
                Certificate = FileUtil.FileNamePlusFileBodyToBinary("partner.cer", File.ReadAllBytes(Path.Combine(f.Certificates, "partner.cer"))) }, new List<EmployeeView>());
            // A temporary file of 3 bytes that the file dialog picks; the server must later return
            // exactly these bytes.
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });

            // "Мої документи" → "Додавання": number, partner, type and file, as the user picks them.
            var grid = f.Child<CurrentUserDocumentCardGridForm>("Мої документи");
            var edit = f.Open<DocumentCardEdit>(ClientFixture.Command(grid, "ADD"));
            f.Do(() => ClientFixture.Field<TextEdit>(edit, "teNumber").Text = "7001");
            // Each picker opens when the first Button inside the ButtonEdit is clicked; Pick then
            // chooses the row that matches the condition.
            f.Pick<OrganizationView>(f.Open<UserGridForm>(() => ClientFixture.Controls(ClientFixture.Field<ButtonEdit>(edit, "beTarget")).OfType<Button>().First().PerformClick()),
                o => o.Name == "Partner");
            f.Pick<OwnerDocumentTypeView>(f.Open<OwnerDocumentTypeGridForm>(() => ClientFixture.Controls(ClientFixture.Field<ButtonEdit>(edit, "beTypeDocument")).OfType<Button>().First().PerformClick()),
                t => t.Name == "Накладна");
            var beDocument = ClientFixture.Field<UserIUtils.UserControls.OpenSaveFileButtonEdit>(edit, "beDocument");
            f.Do(f.ChooseFile(beDocument, file));
            // Mono ends the file dialog's modal loop at its next window message, not at the click.
            f.Until(() => beDocument.ExistDocument, "the chosen file in the card");
            f.Do(() => edit.ButtonOK.PerformClick());
            DocumentCardView card = null;
            // The new card is found in the grid by its number, since its id is assigned by the
            // server.
            f.Until(() => (card = f.Rows<DocumentCardView>(grid).SingleOrDefault(c => c.NumberDocument == "7001")) != null, "the new card in the grid");
            Assert.Equal(new byte[] { 1, 2, 3 }, ReadAll(FileUploadClient.GetDocumentFileContent(card.Id)));

            // Its maker edits it and loads another file in its place.
            f.Select<DocumentCardView>(ClientFixture.Grid(grid), c => c.Id == card.Id);
            // The card must be selected in the grid before EDIT runs, because the command acts on
            // the selected row.
            edit = f.Open<DocumentCardEdit>(ClientFixture.Command(grid, "EDIT"));
            beDocument = ClientFixture.Field<UserIUtils.UserControls.OpenSaveFileButtonEdit>(edit, "beDocument");
            // LoadFileFromWithout loads the stream and name without a file dialog; any message box
            // it raises is closed with OK.
            f.Answer(() => beDocument.LoadFileFromWithout(new MemoryStream(new byte[] { 4, 5, 6, 7 }), "act2.txt"), DialogResult.OK);
            f.Do(() => edit.ButtonOK.PerformClick());
            // The replacement reaches the server after the form closes, so the content is polled
            // for up to 30 seconds; the stored file name must change too.
            Assert.True(ServerProcess.Wait(() => ReadAll(FileUploadClient.GetDocumentFileContent(card.Id)).SequenceEqual(new byte[] { 4, 5, 6, 7 }), 30), "The file was not replaced");
            Assert.Equal("act2.txt", DocumentCardClient.GetDocumentFile(card.Id).NameFile);

            // "Видалення", confirmed: the card is gone.
            f.Select<DocumentCardView>(ClientFixture.Grid(grid), c => c.Id == card.Id);
            // The delete asks for confirmation, and Yes lets it go ahead; afterwards the server
            // must return null for the card.
            f.Answer(ClientFixture.Command(grid, "DELETE"), DialogResult.Yes);
            f.Until(() => f.Rows<DocumentCardView>(grid).All(c => c.Id != card.Id), "the card gone from the grid");
            Assert.Null(DocumentCardClient.GetDocumentCardView(card.Id));
            f.Stop();
        }

        /// <summary>The whole of a file's content as the server streams it; the stream is closed.</summary>
        private static byte[] ReadAll(Stream stream)
        {
            // The stream given in is disposed even if the copy throws; ToArray returns the bytes
            // copied into the buffer.
            using (stream)
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        [Fact]
        public void ACardIsSignedByTheTypesRolesInOrderThenStampedAndItsSignaturesFailOnceTheFileChanges()
        {
            // The administrators' step comes first, so the first signature must be made with the
            // signer card.
            f.LogIn("signer");
            // A card with a file, of a type signed by the administrators, then by the accountants, who put the stamp (as the forms save them).
            var id = f.NewDocumentCard("A-1", new OwnerDocumentTypeView { Name = "Акт", UserDocumentTypeOid = "1.2.3.4.9" },
                new OwnerSignerView { IdUserRole = CardLoginFixture.Role("Адміністратори"), RoleNumber = 1 },
                new OwnerSignerView { IdUserRole = CardLoginFixture.Role("Бухгалтери"), RoleNumber = 2, IsHavedStamp = true });

            // One of the two role signatures gives LackSignature. The client is then restarted
            // with the accountant card, since the second step belongs to the signers' role.
            f.SignInMyDocuments(id, 1);
            Assert.Equal(DocumentStatuseEnum.LackSignature, DocumentCardClient.GetDocumentStatus(id).DocumentStatus);
            f.Stop();
            f.LogIn("accountant");
            f.SignInMyDocuments(id, 2);
            // After both roles have signed, the status is only Signing, because the accountants'
            // step also needs the stamp.
            Assert.Equal(DocumentStatuseEnum.Signing, DocumentCardClient.GetDocumentStatus(id).DocumentStatus);

            // "Всі документи" → "Додати підписи": the stamp, from the organisation's card.
            var all = f.Child<DocumentCardGridForm>("Всі документи");
            f.Select<DocumentCardView>(ClientFixture.Grid(all), c => c.Id == id);
            // sbSigned opens a separate card dialog, and its list must be loaded before the stamp
            // card can be chosen there.
            var adding = f.Open<IntegratedSigningDocumentsEdit>(ClientFixture.Command(all, "INTEGRATED_SIGNING_DOCUMENTS"));
            var choice = f.Open<ChoiceOfActiveCards>(() => ClientFixture.Field<SimpleButton>(adding, "sbSigned").PerformClick());
            f.Until(() => ClientFixture.Grid(choice).DataSource != null, "the card dialog's list");
            f.Do(f.Choose(choice, "stamp", "1234"));
            // The form closes once no signer is left, which only happens after the stamp's
            // signature is stored; the status is then Signed.
            f.Until(() => !adding.Visible, "the signing form closed once no signer is left");
            Assert.Equal(DocumentStatuseEnum.Signed, DocumentCardClient.GetDocumentStatus(id).DocumentStatus);
            var signatures = DocumentCardClient.GetDocumentAllSignersByDocument(id, true);
            // Ordered by id, the signatures follow the signing order: the signer, the accountant
            // and then the stamp, whose certificate subject has no CN.
            Assert.Equal(new[] { "Signer", "Accountant", "" }, signatures.OrderBy(s => s.Id).Select(s =>
                new CmsFileFormat.Subject(AppliedProtection.X509CertificateUtils.CreateCertificateByArray(s.CertificateOwnersSignature).SubjectDN).SubjectCommonName));
            Assert.True(signatures.OrderBy(s => s.Id).Last().IsStamp);

            // "Перевірка підписів" of the signed card: valid, and not once the file changes.
            f.Do(ClientFixture.Command(all, "REFRESH"));
            f.Until(() => f.Rows<DocumentCardView>(all).Any(c => c.Id == id && c.StatusDocument == DocumentStatuseEnum.Signed), "the signed card");
            f.Select<DocumentCardView>(ClientFixture.Grid(all), c => c.Id == id);
            Assert.Contains("пройшла успішно", f.Answer(ClientFixture.Command(all, "CHECK_SIGNATURES"), DialogResult.OK));
            // Every result the server's own check returns for this card must be 5 while the file
            // is unchanged.
            Assert.All(DocumentCardClient.CheckSignatureListByDocumentId(id, true).Values, r => Assert.Equal(5, r));

            // "Документи для відправки" → "Відправити документи": no mail service runs beside this server, and the card's transport status says so.
            var toSend = f.Child<SendOffDocumentsGridForm>("Документи для відправки");
            f.Select<DocumentCardView>(ClientFixture.Grid(toSend), c => c.Id == id);
            f.Do(ClientFixture.Command(toSend, "SEND_DOCUMENT"));
            // Sending fails on the server's side after the command returns, so the transport
            // status is polled for up to 60 seconds.
            Assert.True(ServerProcess.Wait(() => DocumentCardClient.GetDocumentTransportStatus(id).TransportStatus == TransportStatus.ErrorSend, 60), "No sending error");
            Assert.Contains("транспортна служба не запущена", DocumentCardClient.GetDocumentTransportStatus(id).Comment);
            // The stored file body is changed straight in the database, bypassing the services, so
            // the existing signatures no longer match the file.
            ClientFixture.Sql("update document_file set file_body = @p0 where id_document_card = @p1", new byte[] { 1, 2, 4 }, id);
            Assert.Contains("не пройшов перевірку", f.Answer(ClientFixture.Command(all, "CHECK_SIGNATURES"), DialogResult.OK));
            f.Stop();
        }

        [Fact]
        public void AReceivedCardOfAnAutoProcessedTypeIsSignedThroughTheClientOfTheSignerLoggedIn()
        {
            // The sender's card folder is deleted in finally so later tests do not list it.
            var sender = Path.Combine(f.Cards, "sender");
            var senderCertificate = f.NewCard("sender", "C=UA, O=Sender, CN=Sender");
            try
            {
                f.LogIn("signer");
                // The sender's organisation, and a type the administrators sign whose received documents are processed at once.
                UserClient.InsertOrUpdateOrganization(new OrganizationView
                {
                    Name = "Sender", UID = "87654321", TransportChannel = "ftp", DateAndTimeCreation = DateTime.Now,
                    Certificate = FileUtil.FileNamePlusFileBodyToBinary("sender.cer", senderCertificate)
                }, new List<EmployeeView>());
                // AutoProcessing is what makes the server act on a received card of this type
                // without anyone opening it.
                var type = new OwnerDocumentTypeView { Name = "Рахунок", UserDocumentTypeOid = "1.2.3.2", AutoProcessing = true };
                OwnerDocumentTypeClient.InsertOrUpdateOwnerDocumentType(type, new List<OwnerSignerView> { new OwnerSignerView { IdUserRole = CardLoginFixture.Role("Адміністратори"), RoleNumber = 1 } });
                Assert.True(ServerProcess.Wait(() => OwnerDocumentTypeClient.ExistsDocumentTypeByOid(type.UserDocumentTypeOid, 0), 30));

                // The sender's package as its server makes it, signed with its card; its file where the transport service leaves it.
                var number = Guid.NewGuid().ToString("N");
                var file = new byte[] { 7, 8, 9 };
                File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(f.Server.Folder, "BigFiles")).FullName, number + ".txt"), file);
                // The device is found from the sender card's id; a session must be open and the
                // PIN checked before CreateSignature uses nki, and the session is closed once
                // signing is done.
                var nki = NKIProvider.GetNKIConnectParam();
                string device = null;
                EvdeLia.ModNki.DO.GetDeviceNameFromCardUID(nki, EvdeLia.HexEncoding.ToString(File.ReadAllBytes(Path.Combine(sender, "id"))), ref device);
                EvdeLia.ModNki.DO.OpenSession(ref nki, device);
                Assert.Equal("", EvdeLia.ModNki.DO.CheckPin(ref nki, device, "1234", "test"));
                // The sender UID matches the Sender organisation inserted above, and the receiver
                // is the owner's UID; the OID is set on both the message and its document.
                var message = new CmsFileFormat.MessageGenerator
                {
                    Type = new Org.BouncyCastle.Asn1.DerObjectIdentifier(type.UserDocumentTypeOid), Sender = "87654321", Receiver = UserClient.GetOwnerOrganization().UID,
                    Document = new CmsFileFormat.BaseDocument
                    {
                        Type = new Org.BouncyCastle.Asn1.DerObjectIdentifier(type.UserDocumentTypeOid), DocumentId = new CmsFileFormat.DocumentId { Number = number }, Application = "invoice.txt"
                    }
                };
                // The hash is taken of the same bytes written to BigFiles, using
                // DocumentFile.GetHash, and is hex-decoded before signing.
                message.AddSignerInfo(AppliedProtection.SignatureCreation.CreateSignature(EvdeLia.HexEncoding.GetBytes(CYLEZO.DataAccess.Entities.DocumentFile.GetHash(new MemoryStream(file))),
                    nki, senderCertificate, null, null, null));
                EvdeLia.ModNki.DO.CloseSession(ref nki);
                message.AddSignerCertificate(senderCertificate);
                // The package is handed to the server's parser as if the transport had delivered
                // it.
                SorterTransportMessagerClient.ParseDocument(message.GenerateTransportMessage(true, false));

                // The server asks the client of the signer logged in, which signs with the card.
                var signerKey = AppliedProtection.X509CertificateUtils.GetSubjectKeyIdentifier(File.ReadAllBytes(Path.Combine(f.Cards, "signer", "certificate.der"))).ToString();
                Assert.True(ServerProcess.Wait(() => DocumentCardClient.GetDocumentCardViewList(0).Any(c => c.NumberDocument == number
                    && DocumentCardClient.GetDocumentAllSignersByDocument(c.Id, true).Any(s => s.IsOwner && s.KeyIdentifier == signerKey)), 60), "Not signed");
            }
            finally
            {
                Directory.Delete(sender, true);
                // The client is stopped only if its main window exists and is not disposed, since
                // the failure may have happened before LogIn or after the client closed.
                if (f.Main != null && !f.Main.IsDisposed)
                    f.Stop();
            }
        }

        /// <summary>The client's process, as a user starts it: it ends once refused, cancelled or closed, though its card watchers wait in the key carrier.</summary>
        [Fact]
        public void TheClientsProcessEndsAfterARefusedCardACancelledChoiceAndAClose()
        {
            // A card whose certificate no employee holds, so the client refuses it.
            f.NewCard("unknown", "C=UA, O=Partner, CN=Unknown");
            try
            {
                // Press sends keys to the window with the given title: the PIN and Return to the
                // card choice, then Return to dismiss the refusal in the loading window.
                Ends(f.StartProcess("unknown"), "after the refusal", () =>
                {
                    ClientFixture.Press("Вибір НКІ", "1", "2", "3", "4", "Return");
                    ClientFixture.Press("Завантаження клієнтського додатку", "Return");
                });
            }
            finally
            {
                Directory.Delete(Path.Combine(f.Cards, "unknown"), true);
            }
            // Escape in the card choice cancels it, and the process must still end.
            Ends(f.StartProcess("administrator"), "after the card choice was cancelled", () => ClientFixture.Press("Вибір НКІ", "Escape"));
            // Counts the journal entries that exactly match the administrator's logout text; the
            // count is taken before the run so only the new entry is measured.
            Func<int> logouts = () => ClientFixture.Sql("select text from log_magazine").Count(t => (string)t == "Користувач 'Іван Адміністратор' вийшов із системи");
            var before = logouts();
            // Its main window shows once the login is done.
            Ends(f.StartProcess("administrator"), "once closed", () =>
            {
                // Escape in the main window closes it, which must log the employee out once, so
                // the count rises by exactly 1.
                ClientFixture.Press("Вибір НКІ", "1", "2", "3", "4", "Return");
                ClientFixture.Press("СПЕД", "Escape");
            });
            Assert.Equal(before + 1, logouts());
        }

        /// <summary>The client's process ends (10 s at most, exit code 0) after the user's steps; one that does not is killed.</summary>
        private static void Ends(System.Diagnostics.Process client, string when, Action steps)
        {
            // The Process object is disposed on leaving; the finally kills a client still running,
            // so a hung process does not outlive a failed assert.
            using (client)
            {
                try
                {
                    steps();
                    // WaitForExit takes milliseconds, so 10000 is the 10-second limit.
                    Assert.True(client.WaitForExit(10000), "The client's process did not end " + when);
                    Assert.Equal(0, client.ExitCode);
                }
                finally
                {
                    if (!client.HasExited)
                        client.Kill();
                }
            }
        }

        [Fact]
        public void ACardWhoseCertificateNoEmployeeHoldsIsRefusedWithTheServersMessage()
        {
            var unknown = Path.Combine(f.Cards, "unknown");
            f.NewCard("unknown", "C=UA, O=Partner, CN=Unknown");
            try
            {
                // Started without a PIN typed, so the card dialog is open and waiting when the
                // unknown card is chosen.
                f.Start(false);
                // The server's refusal is shown and the client ends.
                var refusal = f.Open<XtraForm>(f.Choose(f.CardDialog(), "unknown", "1234"), w => w.GetType() == typeof(XtraForm));
                Assert.Contains("Не знайдено користувача за сертифікатом", f.Do(() => ClientFixture.Texts(refusal)));
                // Setting DialogResult closes the refusal, after which the whole client must end,
                // so no Stop is needed here.
                f.Do(() => refusal.DialogResult = DialogResult.OK);
                Assert.True(f.Ended(), "The client did not end");
            }
            finally
            {
                Directory.Delete(unknown, true);
            }
        }
    }
}
