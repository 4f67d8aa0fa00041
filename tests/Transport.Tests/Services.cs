using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CmsFileFormat;
using CYLEZO.BussinesService;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Tests;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Pkcs11Token;
using UserIUtils.Types;
using Xunit;

namespace Transport.Tests
{
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// ServiceCYLEZO.exe on ports 8301–8309 and the database cylezo_transport, under the lock file the
    /// transport services look for it by; this process calls it as the transport services do, and
    /// reaches the services at the addresses of the server's transportChannels (8311 mail, 8312 FTP).
    /// The owner and sender organizations are registered for the FTP scan; the server signs its tickets
    /// with a card through the CSP key carrier (stubs/CryptoApi).
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string ReadError = "Помилка при спробі прочитати вхідне повідомлення";
        public readonly ServerProcess Server;
        public readonly string BigFiles, Bad;
        public readonly OrganizationView Owner, Sender;
        public readonly string Cards = Path.Combine(Path.GetTempPath(), "cylezo-transport-cards");
        private const string CardCa = "C=UA, O=CYLEZO, CN=Card CA";
        private readonly AsymmetricCipherKeyPair caKey = MakeCard.NewKey();

        public const string Csp = "Talvivio Cryptographic Provider";

        public ServerFixture()
        {
            // The technical card that signs the server's tickets (autoSignCard), of the card CA the server trusts.
            if (Directory.Exists(Cards))
                Directory.Delete(Cards, true);
            Environment.SetEnvironmentVariable("CYLEZO_PKCS11_CARDS", Cards);
            NewCard("technical", "C=UA, O=Owner, CN=Technical");
            // Its key carrier is the CSP (the CryptoAPI stand-in), which signs its tickets.
            Server = ServerProcess.StartServer(8300, "cylezo_transport", Path.Combine(Path.GetTempPath(), "CYLEZOServeronline.lock"), AutoSignCard("technical", Csp));
            TrustCardCa(Server);
            BigFiles = Directory.CreateDirectory(Path.Combine(Server.Folder, "BigFiles")).FullName;
            Bad = Directory.CreateDirectory(Path.Combine(Server.Folder, "Bad")).FullName;
            HighUsageServerVariable.AdressServices = FileUploadClient.GetComponents("net.tcp://127.0.0.1:8302/FileUploadBusinessService");
            HighUsageClientVariable.CurrentSessionId = SessionId.GenerateSessionId();
            HighUsageServerVariable.TransportChannels = new Dictionary<string, string>
            {
                { "smtp", "net.tcp://127.0.0.1:8311/MailBusinessService" }, { "ftp", "net.tcp://127.0.0.1:8312/FtpBusinessService" }
            };
            Owner = NewOrganization(true);
            Sender = NewOrganization(false);
        }

        public void Dispose()
        {
            Server.Stop();
        }

        /// <summary>A card of the card CA (PIN 1234) in the cards' folder; gives its certificate.</summary>
        public byte[] NewCard(string name, string subject)
        {
            var key = MakeCard.NewKey();
            var certificate = MakeCard.Certificate(CardCa, subject, key.Public, caKey.Private);
            MakeCard.Card(Path.Combine(Cards, name), key, certificate, "1234");
            return certificate;
        }

        /// <summary>
        /// The server's config with that key carrier (a cryptoProviders type) current and naming that
        /// card, PIN 1234, in autoSignCard, by the carrier's UID of the card: for the PKCS#11 token its
        /// ID, for the NKI service the first 8 bytes of its ID, for the CSP (stubs/CryptoApi) its name.
        /// </summary>
        public Func<string, string> AutoSignCard(string card, string carrier)
        {
            var id = File.ReadAllBytes(Path.Combine(Cards, card, "id"));
            var cardUid = carrier == "PKCS#11" ? EvdeLia.HexEncoding.ToString(id) : carrier == "NKIService" ? EvdeLia.HexEncoding.ToString(id.Take(8).ToArray()) : card;
            return config => ServerProcess.KeyCarrier(config, carrier)
                .Replace("\"cardUID\" value=\"\"", "\"cardUID\" value=\"" + cardUid + "\"").Replace("\"cardPIN\" value=\"\"", "\"cardPIN\" value=\"1234\"");
        }

        /// <summary>The card CA into the server's Data folder, among the CAs it checks certificates by.</summary>
        public void TrustCardCa(ServerProcess server)
        {
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(server.Folder, "Data")).FullName, "card-ca.cer"),
                MakeCard.Certificate(CardCa, CardCa, caKey.Public, caKey.Private));
        }

        /// <summary>
        /// ServiceMail.exe or ServiceTransportFtp.exe from a copy of its build output: its server address
        /// 8002 and its own 8011/8012 become 83NN, its options get the values given, and the server's
        /// options beside it name the server's folders for extracted and rejected packages.
        /// </summary>
        public ServerProcess Start(string service, params (string Name, string Value)[] options)
        {
            return Start(service, 83, BigFiles, Bad, options);
        }

        /// <summary>The same beside the server whose ports are 'hundreds'NN, with those folders.</summary>
        public static ServerProcess Start(string service, int hundreds, string bigFiles, string bad, params (string Name, string Value)[] options)
        {
            var mail = service == "ServiceMail";
            return new ServerProcess(ServerProcess.BuildOutput(service), service + ".exe", null, new Dictionary<string, Func<string, string>>
            {
                { service + ".exe.config", config => Regex.Replace(config, @"127\.0\.0\.1:80(\d\d)", "127.0.0.1:" + hundreds + "$1") },
                { mail ? "OptionsMail.xml" : "OptionsFtp.xml", text => Set(text, options) },
                { "Options.xml", text => Set(text, ("DirectoryBigDocuments", bigFiles), ("DirectoryDamagedInputDocument", bad)) }
            }, hundreds * 100 + (mail ? 11 : 12));
        }

        /// <summary>The server's options (Options.xml in its folder) with the values given.</summary>
        public static void SetOptions(ServerProcess server, params (string Name, string Value)[] values)
        {
            var options = Path.Combine(server.Folder, "Options.xml");
            File.WriteAllText(options, Set(File.ReadAllText(options), values));
        }

        private static string Set(string options, params (string Name, string Value)[] values)
        {
            return values.Aggregate(options, (text, v) => Regex.Replace(text, "(\\." + v.Name + " value=\")[^\"]*", m => m.Groups[1].Value + v.Value));
        }

        /// <summary>
        /// A transport message the server reads and then refuses: a ticket from the organization with
        /// this UID, which it does not know; the server's reason names the UID.
        /// </summary>
        public static byte[] Ticket(string senderUid)
        {
            var ticket = new TicketMessage
            {
                DocumentId = new DocumentId { Number = "1" },
                StatusInfo = new TicketStatusInfo { Code = TicketStatus.Ok, Message = string.Empty, Occurred = DateTime.UtcNow }
            };
            return new TransportMessage { Type = TransportMessage.Ticket, Sender = senderUid, Receiver = senderUid, Content = ticket }.GetEncoded();
        }

        /// <summary>
        /// Receives a package whose transport message the server reads and refuses: the journal has the
        /// server's reason, the package is kept in Bad, the files taken out of it are gone. Gives the
        /// last journal entry before it.
        /// </summary>
        public int ServerRefuses(Action<string, byte[]> receive)
        {
            var last = LastJournalEntry();
            var uid = Servers.NewName();
            var name = Servers.NewName() + ".dmd";
            var package = Zip(("transportMessage", Ticket(uid)), ("document.txt", new byte[] { 1, 2, 3 }));
            receive(name, package);
            Assert.True(Journaled(last, ReadError, uid));
            Assert.True(ServerProcess.Wait(() => File.Exists(Path.Combine(Bad, name)), 10));
            Assert.Equal(package, File.ReadAllBytes(Path.Combine(Bad, name)));
            Assert.DoesNotContain(new[] { "transportMessage", "document.txt", name }, f => File.Exists(Path.Combine(BigFiles, f)));
            return last;
        }

        /// <summary>
        /// Receives a package without a transport message: the service refuses it itself (journal and event
        /// log), the server gets nothing and nothing is kept in Bad. Gives its name.
        /// </summary>
        public string ServiceRefuses(ServerProcess service, Action<string, byte[]> receive, string fetchError, string channel)
        {
            var last = LastJournalEntry();
            var name = Servers.NewName() + ".dmd";
            receive(name, Zip(("document.txt", new byte[] { 4, 5, 6 })));
            var reason = "В пакеті, який було отримано через " + channel + ", відсутнє транспортне повідомлення!";
            Assert.True(Journaled(last, fetchError, reason));
            Assert.Contains(reason, service.EventLog());
            Assert.False(File.Exists(Path.Combine(Bad, name)));
            return name;
        }

        public static byte[] Zip(params (string Name, byte[] Content)[] files)
        {
            var path = Path.GetTempFileName();
            using (var zip = ZipUtilities.CreateZippedFileStream(files.ToDictionary(f => (Stream)new MemoryStream(f.Content), f => f.Name), path))
            using (var result = new MemoryStream())
            {
                zip.CopyTo(result);
                File.Delete(path);
                return result.ToArray();
            }
        }

        public static Dictionary<string, byte[]> Unzip(byte[] zip)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            return ZipUtilities.ExtractFilesFromZip(new MemoryStream(zip), folder).ToDictionary(Path.GetFileName, File.ReadAllBytes);
        }

        public static int LastJournalEntry()
        {
            return LogClient.GetLogMessageList().Select(m => m.Id).DefaultIfEmpty().Max();
        }

        /// <summary>Waits (30 s at most) for a journal entry after the given one, its text starting so, with these details.</summary>
        public static bool Journaled(int after, string text, string details)
        {
            return ServerProcess.Wait(() => LogClient.GetLogMessageList().Any(m => m.Id > after && m.Text.StartsWith(text) && (m.DetailMessage ?? string.Empty).Contains(details)), 30);
        }

        /// <summary>An organization with an FTP channel and a certificate of its own, registered in the owner's installation.</summary>
        public static OrganizationView NewOrganization(bool owner)
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 256));
            var key = generator.GenerateKeyPair();
            var name = "CN=" + Servers.NewName();
            var certificate = new X509V3CertificateGenerator();
            certificate.SetSerialNumber(BigInteger.One);
            certificate.SetSubjectDN(new X509Name(name));
            certificate.SetIssuerDN(new X509Name(name));
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddDays(30));
            certificate.SetPublicKey(key.Public);
            var organization = new OrganizationView
            {
                Name = name, UID = Servers.NewName(), IsOwner = owner, TransportChannel = "ftp", DateAndTimeCreation = DateTime.Now,
                Certificate = FileUtil.FileNamePlusFileBodyToBinary("organization.cer",
                    certificate.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", key.Private)).GetEncoded())
            };
            ModeModification mode;
            organization.Id = OrganizationDataAccess.InsertOrUpdateOrganization(organization, new List<EmployeeView>(), out mode);
            return organization;
        }
    }
}
