/*
 * Exercises the server's contracts end to end through the ClientService proxies, against the one
 * server that ServerFixture shares with every test of the "server" collection. The constructor
 * puts the fixture's user session into the static HighUsageClientVariable.CurrentSessionId, and
 * each proxy call in a test uses it. Tests check results through the proxies or read the same
 * database directly through the DataAccess classes. Effects of deletions and refused calls are
 * asserted through ServerFixture.Eventually rather than at once. Duplex tests collect callbacks in
 * a BlockingCollection and take them with a timeout. Tests that change shared state (session id,
 * server options, service addresses) restore it in finally blocks, because the rest of the
 * collection runs against the same server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using CYLEZO.BussinesService;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Entities;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using Xunit;

namespace CYLEZO.Tests
{
    /// <summary>The server's contracts through the ClientService proxies, as the client and the transport services call them.</summary>
    [Collection("server")]
    public class ServerTests
    {
        private readonly ServerFixture fixture;

        public ServerTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance for each test, so every test starts on the fixture's
            // user session, whatever session an earlier test left in this static.
            HighUsageClientVariable.CurrentSessionId = fixture.UserSession;
        }

        [Fact]
        public void MainServicePublishesItsHostsAndCallsSubscribersBack()
        {
            // The callback handler adds to this collection, and the test thread blocks on TryTake
            // for up to 30000 ms for the next change, so a slow callback waits instead of being
            // missed.
            var changes = new BlockingCollection<Tuple<NameService, ModeModification, int>>();
            var callback = new CallbackClient();
            callback.CallbackClientOnModification += (service, mode, id, owner) => changes.Add(Tuple.Create(service, mode, id));
            using (var main = new MainInstanceClient(new InstanceContext<IContractCallback>(callback)))
            {
                // One port per hosted component; the main service on the buffered base, file upload on the streamed one.
                var components = main.GetComponent();
                Assert.Equal(9, components.Count);
                // A count of 9 distinct ports for 9 components proves that no two components share
                // a port.
                Assert.Equal(9, components.Values.Select(address => new Uri(address).Port).Distinct().Count());
                Assert.Equal("net.tcp://127.0.0.1:8101/MainBussinesService", components["MainBussinesService"]);
                Assert.Equal("net.tcp://127.0.0.1:8102/FileUploadBusinessService", components["FileUploadBusinessService"]);
                // The map read through the file upload address must equal the one the main service
                // returned.
                Assert.Equal(components, FileUploadClient.GetComponents(components["FileUploadBusinessService"]));

                var session = main.GenerateInstanceId();
                // Guid.Parse throws on anything that is not a GUID, which fails the test; a second
                // call must then give a different id.
                Guid.Parse(session);
                Assert.NotEqual(session, main.GenerateInstanceId());
                Assert.Equal("net.tcp://127.0.0.1:8111/MailBusinessService", main.GetTransportChannels()["smtp"]);
                Assert.Equal("PKCS#11", main.GetCryptoProviderParams().Type);

                main.SubsribeClientToServiceEvent(NameService.UserRole, fixture.UserSession);
                // The role is created only after the subscription shows in GetSubscribedServices,
                // so its Add notification can reach this callback.
                Assert.True(ServerFixture.Eventually(() => main.GetSubscribedServices(fixture.UserSession).Contains(NameService.UserRoles)));
                var role = ServerFixture.NewRole("Notified", UserGroup.User);
                Tuple<NameService, ModeModification, int> change;
                // Expected: (UserRoles, Add, id of the new role) within 30 s.
                Assert.True(changes.TryTake(out change, 30000));
                Assert.Equal(Tuple.Create(NameService.UserRoles, ModeModification.Add, role), change);

                main.UnSubsribeClientToServiceEvent(NameService.UserRole);
                Assert.True(ServerFixture.Eventually(() => !main.GetSubscribedServices(fixture.UserSession).Contains(NameService.UserRoles)));
            }
        }

        [Fact]
        public void OrganizationsAndEmployeesAreWrittenReadAndDeleted()
        {
            var organization = ServerFixture.NewOrganization("Partner");
            var employee = new EmployeeView { Name = ServerFixture.Unique("Employee"), IdUserRole = fixture.RoleId, Post = "accountant" };

            // The organization and its one employee go in one call, which returns the
            // organization's id.
            var id = UserClient.InsertOrUpdateOrganization(organization, new List<EmployeeView> { employee });

            // Read straight from the database, not through the server, to show the row was really
            // written.
            Assert.Equal(organization.UID, OrganizationDataAccess.GetOrganizationView(id).UID);
            Assert.Contains(UserClient.GetOrganizationList(), o => o.Id == id);
            // GetOrganizationList(true) lists the fixture's owner organization but not the new
            // one, which the list without an argument does include.
            Assert.Contains(UserClient.GetOrganizationList(true), o => o.Id == fixture.OwnerId);
            Assert.DoesNotContain(UserClient.GetOrganizationList(true), o => o.Id == id);
            Assert.Equal(id, UserClient.GetOrganizationByUID(organization.UID).Id);
            var stored = UserClient.GetEmployeeViewList(id).Single();
            Assert.Equal("accountant", UserClient.GetEmployeeView(stored.Id).Post);
            // The fixture's user is found again by its IdKeyUsege value.
            Assert.Equal(fixture.User.Id, UserClient.GetEmployeeBySubjectKeyIdentifier(fixture.User.IdKeyUsege).Id);
            Assert.Contains(UserClient.GetEmployeesByUserRoleId(fixture.RoleId), e => e.Id == stored.Id);
            // The PostgreSQL database is the working one, not an archive.
            Assert.True(UserClient.IsDefaultDatabase());

            // A name is taken by another organization in any case, but not by the one being edited.
            Assert.True(UserClient.ExistOrganizationByName(organization.Name.ToUpper(), 0));
            Assert.False(UserClient.ExistOrganizationByName(organization.Name, id));

            UserClient.DeleteOrganization(id);
            Assert.True(ServerFixture.Eventually(() => OrganizationDataAccess.GetOrganizationView(id) == null));
            // The employee written with the organization is gone once the organization is.
            Assert.Null(EmployeeDataAccess.GetEmployeeView(stored.Id));
        }

        [Fact]
        public void RolesAreWrittenAndOneStillInUseIsNotDeleted()
        {
            // The new document type names the fixture's role, and the new Auditor role is given
            // this type.
            var type = ServerFixture.NewDocumentType(fixture.RoleId);
            var role = ServerFixture.NewRole("Auditor", UserGroup.Auditor, type);

            Assert.Equal(UserGroup.Auditor, UserClient.GetUserRoleView(role).Group);
            Assert.Equal(new[] { type }, UserClient.GetRoleDocumentTypesView(role).Select(t => t.IdTypeDocument));
            Assert.Contains(UserGroup.Signer, UserClient.GetUserRoleGroups());
            Assert.True(UserClient.ExistsAnyUserRole());

            // The logged-in employee has this role: the refusal reaches the journal through the error handler.
            var last = LogClient.GetLogMessageList().Select(m => m.Id).DefaultIfEmpty().Max();
            UserClient.DeleteUserRole(fixture.RoleId);
            // Only entries with an id above last count; DefaultIfEmpty makes last 0 on an empty
            // journal, where Max would throw.
            Assert.True(ServerFixture.Eventually(() => LogClient.GetLogMessageList().Any(m => m.Id > last && m.Text.StartsWith("Неможливо видалити роль"))));
            // After the refusal the fixture's role must still exist.
            Assert.NotNull(UserClient.GetUserRoleView(fixture.RoleId));

            UserClient.DeleteUserRole(role);
            Assert.True(ServerFixture.Eventually(() => UserClient.GetUserRoleView(role) == null));
        }

        [Fact]
        public void OwnerDocumentTypesAreWrittenWithTheirSigningOrder()
        {
            var types = OwnerDocumentTypeClient.GetServerDocumentTypeList();
            // The server's own types are keyed by OID; four are expected.
            Assert.Equal(4, types.Count);
            Assert.Equal("Рахунок", types["1.2.3.2"]);

            var signer = ServerFixture.NewRole("Signer", UserGroup.Signer);
            // The signer roles are passed in order: the new Signer role first, then the fixture's
            // role.
            var id = ServerFixture.NewDocumentType(signer, fixture.RoleId);

            var type = OwnerDocumentTypeClient.GetOwnerDocumentTypeView(id);
            // The id of the type itself is passed, so its own OID does not count as taken.
            Assert.False(OwnerDocumentTypeClient.ExistsDocumentTypeByOid(type.UserDocumentTypeOid, id));
            // Ordered by RoleNumber, the signers must come back in the order they were given.
            Assert.Equal(new[] { signer, fixture.RoleId },
                OwnerDocumentTypeClient.GetOwnerSignerViewList(id).OrderBy(s => s.RoleNumber).Select(s => s.IdUserRole));
            // The type is allowed to its signer roles.
            Assert.Contains(OwnerDocumentTypeClient.GetOwnerDocumentTypeList(signer), t => t.Id == id);
            Assert.Contains(OwnerDocumentTypeClient.GetOwnerSignerViewByRoleList(signer), s => s.IdOwnerTypeDocument == id);

            OwnerDocumentTypeClient.DeleteOwnerDocumentType(id);
            Assert.True(ServerFixture.Eventually(() => OwnerDocumentTypeClient.GetOwnerDocumentTypeView(id) == null));
        }

        [Fact]
        public void DocumentCardIsCreatedWithAStreamedFileListedAndDeleted()
        {
            // A target organization with no employees.
            var target = UserClient.InsertOrUpdateOrganization(ServerFixture.NewOrganization("Target"), new List<EmployeeView>());
            var card = new DocumentCardView
            {
                NumberDocument = ServerFixture.Unique("N"), DateCreated = DateTime.Now, IdOwnerDocument = fixture.OwnerId,
                IdTargetDocument = target, IdTypeDocument = ServerFixture.NewDocumentType(fixture.RoleId), Creator = true
            };
            var status = new DocumentStatuseView
            {
                DocumentStatus = DocumentStatuseEnum.Save, DateCreated = DateTime.Now, NameEmployeeInitiator = fixture.User.Name
            };
            var body = new byte[300000];
            // Random with a fixed seed gives the same 300000 bytes every run; this is below the 1
            // MB limit mentioned further down.
            new Random(1).NextBytes(body);

            // The card is written first, without a file; its id ties the streamed upload to it.
            var id = DocumentCardClient.InsertOrUpdate(card, null, null, status);
            FileUploadClient.InsertOrUpdateFile(new FileMessage
            {
                FileName = "invoice.pdf", DocumentNumber = card.NumberDocument, Length = body.Length, IdDocumentCard = id,
                DataStream = new MemoryStream(body)
            });

            var listed = DocumentCardClient.GetDocumentCardViewList(0).Single(c => c.Id == id);
            Assert.Equal(card.NumberDocument, listed.NumberDocument);
            Assert.Equal(DocumentStatuseEnum.Save, DocumentCardClient.GetDocumentStatus(id).DocumentStatus);
            Assert.True(DocumentCardClient.ExistDocumentCardWithNumber(card.NumberDocument, 0));
            var file = DocumentCardClient.GetDocumentFile(id);
            Assert.Equal("invoice.pdf", file.NameFile);
            Assert.Equal(DocumentFile.GetHash(new MemoryStream(body)), file.Hash);
            // The small file's content is cast to a MemoryStream here; the big file's content is
            // read with CopyTo instead.
            using (var content = FileUploadClient.GetDocumentFileContent(id))
                Assert.Equal(body, ((MemoryStream)content).ToArray());

            // Replaced by a file above MaxFileSizeForDbSaving (1 MB), kept in BigFiles: the new one is served.
            Directory.CreateDirectory(Path.Combine(fixture.Server.Folder, "BigFiles"));
            // 1200000 bytes is above 1 MB (1048576), so this replacement goes past
            // MaxFileSizeForDbSaving.
            var big = new byte[1200000];
            new Random(2).NextBytes(big);
            FileUploadClient.InsertOrUpdateFile(new FileMessage
            {
                FileName = "invoice.pdf", DocumentNumber = card.NumberDocument, Length = big.Length, IdDocumentCard = id,
                DataStream = new MemoryStream(big)
            });
            // The stored hash now matches the new bytes, not the 300000-byte file.
            Assert.Equal(DocumentFile.GetHash(new MemoryStream(big)), DocumentCardClient.GetDocumentFile(id).Hash);
            using (var content = FileUploadClient.GetDocumentFileContent(id))
            using (var read = new MemoryStream())
            {
                content.CopyTo(read);
                Assert.Equal(big, read.ToArray());
            }

            DocumentCardClient.DeleteDocumentCard(id);
            Assert.True(ServerFixture.Eventually(() => DocumentCardDataAccess.GetDocumentCardView(id) == null));
            // No file row may remain for the deleted card.
            Assert.False(DocumentCardDataAccess.ExistDocumentsFile(id));
        }

        [Fact]
        public void JournalKeepsTheNewestEntriesUpToItsLimitOrRefusesMore()
        {
            var changes = new BlockingCollection<ModeModification>();
            var callback = new CallbackClient();
            callback.CallbackClientOnModification += (service, mode, id, owner) => changes.Add(mode);
            // Options are read before the subscription so the finally block can save them back.
            var options = ServerOptionsClient.GetServerOptions();
            using (var main = new MainInstanceClient(new InstanceContext<IContractCallback>(callback)))
                try
                {
                    main.SubsribeClientToServiceEvent(NameService.Log, fixture.UserSession);
                    // A limit of 3 lets five entries show which ones the server keeps.
                    options.MaxLogRecords = 3;
                    Assert.True(ServerOptionsClient.SaveServerOptions(options));
                    LogClient.DeleteAllLogMessages();
                    // The journal is emptied so the count and order checks below see only this
                    // test's entries.
                    Assert.True(ServerFixture.Eventually(() => LogClient.LogMessagesCount() == 0));
                    ModeModification mode;

                    // Cleanup mode 0: the oldest entry makes room for the new one.
                    var texts = Enumerable.Range(1, 5).Select(i => ServerFixture.Unique("entry" + i)).ToList();
                    // Each entry must raise an Add callback before the next one is written.
                    foreach (var text in texts)
                    {
                        LogClient.AddLogMessage(fixture.User.Id, text, "details", TypeLogMessage.OperationMessage);
                        Assert.True(changes.TryTake(out mode, 30000));
                        Assert.Equal(ModeModification.Add, mode);
                    }
                    var entries = LogClient.GetLogMessageList().OrderBy(m => m.Id).ToList();
                    // With a limit of 3, entries 1 and 2 are dropped and entries 3, 4 and 5
                    // remain, in id order.
                    Assert.Equal(texts.Skip(2), entries.Select(m => m.Text));
                    // entries[0] is entry 3, which was written with "details".
                    Assert.Equal("details", LogClient.GetLogMessageView(entries[0].Id, fixture.User.Id).DetailMessage);
                    Assert.True(LogClient.ExistLogMessages(fixture.User.Id, TypeLogMessage.OperationMessage));

                    // Cleanup mode 1: a full journal refuses the entry.
                    options.LogCleanupMode = 1;
                    Assert.True(ServerOptionsClient.SaveServerOptions(options));
                    LogClient.AddLogMessage(fixture.User.Id, "refused", null, TypeLogMessage.OperationMessage);
                    // Callbacks of entries written before (other tests' one-way calls) may still be queued.
                    do Assert.True(changes.TryTake(out mode, 30000));
                    while (mode == ModeModification.Add);
                    // The first callback after the queued Adds must be Error for the refused
                    // entry.
                    Assert.Equal(ModeModification.Error, mode);
                    // The refused entry leaves the journal at its 3 entries.
                    Assert.Equal(3, LogClient.LogMessagesCount());
                }
                finally
                {
                    main.UnSubsribeClientToServiceEvent(NameService.Log);
                    // Fixed values are saved back, not the ones first read, so later tests run
                    // with limit 400000 and mode 0.
                    options.MaxLogRecords = 400000;
                    options.LogCleanupMode = 0;
                    ServerOptionsClient.SaveServerOptions(options);
                }
        }

        [Fact]
        public void ServerOptionsAreSavedToOptionsXmlAndReadBack()
        {
            var options = ServerOptionsClient.GetServerOptions();
            Assert.False(options.UseCrl);
            // The CA certificate path lies in the Data folder of the server's copy.
            Assert.Equal(Path.Combine(fixture.Server.Folder, "Data"), options.PathCACertificate);

            options.TimeStampServerAddress = ServerFixture.Unique("tsp") + ".example";
            Assert.True(ServerOptionsClient.SaveServerOptions(options));

            Assert.Equal(options.TimeStampServerAddress, ServerOptionsClient.GetServerOptions().TimeStampServerAddress);
            // The saved address must also appear in the copy's Options.xml.
            Assert.Contains(options.TimeStampServerAddress, File.ReadAllText(Path.Combine(fixture.Server.Folder, "Options.xml")));
        }

        [Fact]
        public void UnknownSessionsAreRefusedAndDeclaredFaultsArriveTyped()
        {
            try
            {
                // A new random GUID is a session the server has never issued.
                HighUsageClientVariable.CurrentSessionId = Guid.NewGuid().ToString();
                Assert.ThrowsAny<FaultException>(() => UserClient.GetUserRoleList());
                // A first-entry session may set up the organizations and roles, not work with documents.
                HighUsageClientVariable.CurrentSessionId = fixture.AnonymousSession;
                Assert.NotEmpty(UserClient.GetUserRoleList());
                // The first-entry session is refused on documents with a fault.
                Assert.ThrowsAny<FaultException>(() => DocumentCardClient.GetDocumentStatuses(0));
                // Another first-entry login leaves this one's session open.
                ServerFixture.NewSession();
                Assert.True(VerificationClient.UserAuthentication(null, null, null, true));
                HighUsageClientVariable.CurrentSessionId = fixture.AnonymousSession;
                // The anonymous session still works after the second first-entry login.
                Assert.NotEmpty(UserClient.GetUserRoleList());
            }
            finally
            {
                // Restored even when an assertion above fails, so later tests run as the fixture's
                // user.
                HighUsageClientVariable.CurrentSessionId = fixture.UserSession;
            }

            // Assert.Throws wants this exact type: a typed fault whose detail message names the
            // version that was sent.
            var version = Assert.Throws<FaultException<WarningException>>(() => VerificationClient.Connect("0.0.0.1"));
            Assert.Contains("0.0.0.1", version.Detail.Message);
            // Three bytes are not a document, and the fault arrives typed as ArgumentException.
            Assert.Throws<FaultException<ArgumentException>>(() => SorterTransportMessagerClient.ParseDocument(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void ACallWhoseChannelDoesNotOpenTriesOneNewConnectionAndEnds()
        {
            // A host that takes connections and never answers the preamble, as Mono's listener does with one it has lost.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the operating system pick a free port, read back from LocalEndpoint
            // below.
            listener.Start();
            var accepted = new List<TcpClient>();
            listener.BeginAcceptTcpClient(Accept, null);
            // Each accepted client is kept and a new accept is started, so every connection
            // attempt is counted; the lock is needed because the callbacks run on other threads
            // than the test.
            void Accept(IAsyncResult result)
            {
                lock (accepted)
                    accepted.Add(listener.EndAcceptTcpClient(result));
                listener.BeginAcceptTcpClient(Accept, null);
            }
            // The original map is kept for the finally block; the copy changes only
            // VerificationBussinesService to point at the silent listener.
            var addresses = HighUsageServerVariable.AdressServices;
            HighUsageServerVariable.AdressServices = new Dictionary<string, string>(addresses)
            {
                ["VerificationBussinesService"] = "net.tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/VerificationBussinesService"
            };
            try
            {
                // The call runs on a task so the test can bound its wait to 60000 ms.
                var call = Task.Run(() => VerificationClient.VerificationSessionId(fixture.UserSession));
                Assert.True(((IAsyncResult)call).AsyncWaitHandle.WaitOne(60000), "The call did not end");
                // call.Exception is an AggregateException; its InnerException must be the
                // TimeoutException.
                Assert.IsType<TimeoutException>(call.Exception.InnerException);
                // Two connections: the first attempt and one new connection, no more.
                lock (accepted)
                    Assert.Equal(2, accepted.Count);
            }
            finally
            {
                // The real addresses are put back before the listener is stopped and its clients
                // are closed.
                HighUsageServerVariable.AdressServices = addresses;
                listener.Stop();
                lock (accepted)
                    accepted.ForEach(client => client.Close());
            }
        }
    }
}
