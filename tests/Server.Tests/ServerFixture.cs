using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AppliedProtection;
using CYLEZO.BussinesService;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using Org.BouncyCastle.Security;
using UserIUtils.Types;
using Xunit;

// The tests share the server, its journal and the process-wide session id, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYLEZO.Tests
{
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// ServiceCYLEZO.exe under mono-service on ports 8101–8109 and the database cylezo_server, and a
    /// client that has set itself up as a new installation does: the component addresses from the
    /// main service, a first-entry (anonymous) session, an owner organization whose employee holds a
    /// certificate of a CA the server trusts, and then a session of that employee, logged in with
    /// the certificate.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const int PortBase = 8100;

        public readonly ServerProcess Server;
        public readonly string AnonymousSession;
        public readonly string UserSession;
        public readonly int RoleId;
        public readonly int OwnerId;
        public readonly EmployeeView User;

        public ServerFixture()
        {
            Server = ServerProcess.StartServer(PortBase, "cylezo_server");
            try
            {
                AnonymousSession = NewSession();
                Assert.True(VerificationClient.UserAuthentication(null, null, null, true));

                var caKey = TestCertificates.NewKey();
                var userKey = TestCertificates.NewKey();
                const string caName = "C=UA, O=CYLEZO, CN=Test CA";
                Directory.CreateDirectory(Path.Combine(Server.Folder, "Data"));
                File.WriteAllBytes(Path.Combine(Server.Folder, "Data", "ca.cer"), TestCertificates.Certificate(caName, caName, caKey.Public, caKey.Private));
                var certificate = TestCertificates.Certificate(caName, "C=UA, O=Owner, CN=Administrator", userKey.Public, caKey.Private);

                RoleId = NewRole("Administrator", UserGroup.Administrator);
                var keyId = X509CertificateUtils.GetSubjectKeyIdentifier(certificate).ToString();
                OwnerId = UserClient.InsertOrUpdateOrganization(NewOrganization("Owner", true), new List<EmployeeView>
                {
                    new EmployeeView { Name = Unique("Administrator"), IdUserRole = RoleId, IdKeyUsege = keyId,
                                       Certificate = FileUtil.FileNamePlusFileBodyToBinary("administrator.cer", certificate) }
                });
                User = EmployeeDataAccess.GetEmployeeViewList(OwnerId).Single();

                // The login: the server's challenge, signed together with the client's own random bytes.
                // Connect asked again in the session, as on a retry, gives the challenge that counts.
                UserSession = NewSession();
                var version = FileVersionInfo.GetVersionInfo(typeof(VerificationClient).Assembly.Location).ProductVersion;
                VerificationClient.Connect(version);
                var challenge = VerificationClient.Connect(version);
                var random = new byte[16];
                new SecureRandom().NextBytes(random);
                var signer = SignerUtilities.GetSigner("SHA256WITHECDSA");
                signer.Init(true, userKey.Private);
                signer.BlockUpdate(random.Concat(challenge).ToArray(), 0, random.Length + challenge.Length);
                Assert.True(VerificationClient.UserAuthentication(certificate, random, signer.GenerateSignature(), false));
            }
            catch
            {
                Server.Dispose();
                throw;
            }
        }

        /// <summary>Stops the service; throws when it does not stop or leaves a host's port open.</summary>
        public void Dispose()
        {
            Server.Stop();
        }

        /// <summary>A new session id from the main service, which the proxies then carry; it also fills the address table.</summary>
        public static string NewSession()
        {
            using (var main = new MainInstanceClient(new InstanceContext<IContractCallback>(new CallbackClient())))
            {
                HighUsageServerVariable.AdressServices = main.GetComponent();
                return HighUsageClientVariable.CurrentSessionId = main.GenerateInstanceId();
            }
        }

        public static string Unique(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>For one-way operations: true once the condition holds (30 s at most).</summary>
        public static bool Eventually(Func<bool> condition)
        {
            return ServerProcess.Wait(condition, 30);
        }

        /// <summary>An organization as the client enters it: its certificate is stored as file name + body.</summary>
        public static OrganizationView NewOrganization(string name, bool isOwner = false)
        {
            var key = TestCertificates.NewKey();
            var certificate = TestCertificates.Certificate("CN=" + name, "CN=" + name, key.Public, key.Private);
            return new OrganizationView
            {
                Name = Unique(name), UID = Unique("UID"), IsOwner = isOwner, Country = "UA", Town = "Київ",
                Certificate = FileUtil.FileNamePlusFileBodyToBinary(name + ".cer", certificate),
                TransportChannel = "smtp", Email = "cylezo@127.0.0.1", DateAndTimeCreation = DateTime.Now
            };
        }

        /// <summary>InsertOrUpdateUserRole is one-way: the role is looked up by its name once it is there.</summary>
        public static int NewRole(string name, UserGroup group, params int[] documentTypes)
        {
            var role = new UserRoleView { Name = Unique(name), Group = group };
            UserClient.InsertOrUpdateUserRole(role, documentTypes.Select(t => new RoleDocumentTypeView { IdTypeDocument = t }).ToList());
            UserRoleView stored = null;
            Assert.True(Eventually(() => (stored = UserClient.GetUserRoleList().SingleOrDefault(r => r.Name == role.Name)) != null));
            return stored.Id;
        }

        /// <summary>A document type signed by the given roles in turn; one-way too, found by its OID.</summary>
        public static int NewDocumentType(params int[] signerRoles)
        {
            var type = new OwnerDocumentTypeView { Name = Unique("Type"), UserDocumentTypeOid = "1.2.3." + (uint)Guid.NewGuid().GetHashCode() };
            OwnerDocumentTypeClient.InsertOrUpdateOwnerDocumentType(type,
                signerRoles.Select((role, i) => new OwnerSignerView { IdUserRole = role, RoleNumber = i + 1 }).ToList());
            Assert.True(Eventually(() => OwnerDocumentTypeClient.ExistsDocumentTypeByOid(type.UserDocumentTypeOid, 0)));
            return OwnerDocumentTypeDataAccess.GetOwnerDocumentType(type.UserDocumentTypeOid).Id;
        }
    }
}
