/*
 * Tests the shared helpers: enum descriptions and values that share a number, zip packing and
 * unpacking, the document-type list read from the base directory, and the choice of
 * crypto-provider parameters from the server settings. This class writes into the application's
 * base directory, so it shares a collection with OptionsTests, and the two never run together.
 * ProviderParams is process-wide static state, so the provider test saves it and restores it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CYLEZO.BussinesService;
using CYLEZO.GeneralUseLibrary;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace CYLEZO.Tests
{
    [Collection("Files in the base directory")]
    public class GeneralUseLibraryTests
    {
        [Fact]
        public void EnumDescriptionsAreTheSameUnderEveryName()
        {
            // GetEnumDescription works both as an extension and as a static call; Send and Sent
            // share a value, so they also share a description.
            Assert.Equal("Відправлено", TransportStatus.Sended.GetEnumDescription());
            Assert.Equal(TransportStatus.Send.GetEnumDescription(), TransportStatus.Sent.GetEnumDescription());
            Assert.Equal("Доопрацювання", EnumDescriptionAttribute.GetEnumDescription(DocumentStatuseEnum.AtRework));
            Assert.Equal("Адміністратор", UserGroup.UserIUtils.GetEnumDescription());
            // A member without the attribute has an empty description.
            Assert.Equal(string.Empty, NameService.Log.GetEnumDescription());
        }

        [Fact]
        public void NamesTheServerSendsAreTheNamesTheClientListensFor()
        {
            // Journal notices: the server sends LogMagazines, the client subscribes as Log and
            // recognises EventProc.
            Assert.Equal(NameService.Log, NameService.LogMagazines);
            Assert.Equal(NameService.EventProc, NameService.LogMagazines);
            Assert.Equal(NameService.UserIUtils, NameService.Users);
            Assert.Equal(NameService.DocumentType, NameService.OwnerDocumentType);
            // RoleDocTypes and RefreshCollBack must stay separate values.
            Assert.NotEqual(NameService.RoleDocTypes, NameService.RefreshCollBack);
            // The client grid handles Add, Edit and Delete; the server writes the other names.
            Assert.Equal(ModeModification.Add, ModeModification.Insert);
            Assert.Equal(ModeModification.Edit, ModeModification.Modification);
            Assert.Equal(ModeModification.Delete, ModeModification.Deleted);
            // A ticket is taken only for a document whose transport status is Sended.
            Assert.Equal(TransportStatus.Sended, TransportStatus.Send);
            Assert.Equal(TransportStatus.NotSended, TransportStatus.NotSend);
        }

        [Fact]
        public void ZipKeepsCyrillicEntryNamesAndContents()
        {
            // A fresh folder name for each run keeps runs apart; the archive sits next to that
            // folder.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var zipPath = dir + ".zip";
            try
            {
                // Each stream is paired with its entry name; the check after extraction expects
                // the files in the order the entries were added.
                var streams = new Dictionary<Stream, string>
                {
                    { new MemoryStream(Encoding.UTF8.GetBytes("транспорт")), "transportMessage" },
                    { new MemoryStream(new byte[] { 1, 2, 3 }), "Акт №1.xml" }
                };
                List<string> files;
                // The returned stream is handed straight to extraction and disposed only after it.
                using (var zip = ZipUtilities.CreateZippedFileStream(streams, zipPath))
                    files = ZipUtilities.ExtractFilesFromZip(zip, dir);

                // Entry names with Cyrillic letters and № come back unchanged.
                Assert.Equal(new[] { "transportMessage", "Акт №1.xml" }, files.Select(Path.GetFileName));
                Assert.Equal("транспорт", File.ReadAllText(files[0], Encoding.UTF8));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(files[1]));

                // An archive of another program may hold folder entries: the files in them land in dir.
                var withFolder = new MemoryStream();
                // IsStreamOwner false leaves withFolder open after the ZipOutputStream is disposed
                // and finishes the archive; the position is then reset so it can be read.
                using (var zip = new ZipOutputStream(withFolder) { IsStreamOwner = false })
                {
                    // A folder entry with no data, followed by a file inside it: only the file is
                    // returned, placed directly in dir with its folder dropped.
                    zip.PutNextEntry(new ZipEntry("docs/"));
                    zip.PutNextEntry(new ZipEntry("docs/report.xml"));
                    zip.Write(new byte[] { 4, 5 }, 0, 2);
                }
                withFolder.Position = 0;
                files = ZipUtilities.ExtractFilesFromZip(withFolder, dir);
                Assert.Equal(new[] { Path.Combine(dir, "report.xml") }, files);
                Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(files[0]));
            }
            finally
            {
                File.Delete(zipPath);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DocumentTypeListIsReadAndDuplicateNamesAreRefused()
        {
            // GetUserDocumentTypeList reads this file from the base directory, so the test writes
            // it there and deletes it afterwards.
            var path = AppDomain.CurrentDomain.BaseDirectory + @"\DocumentTypes.xml";
            try
            {
                File.WriteAllText(path, "<DocumentTypes><Types>" +
                    "<Type><Oid>1.2.3.1</Oid><Name>Акт</Name></Type>" +
                    "<Type><Oid>1.2.3.2</Oid><Name>Рахунок</Name></Type></Types></DocumentTypes>", Encoding.Default);
                var types = HighUsageServerVariable.GetUserDocumentTypeList();
                // The list maps each Oid to its Name.
                Assert.Equal("Рахунок", types["1.2.3.2"]);
                Assert.Equal(2, types.Count);

                File.WriteAllText(path, "<DocumentTypes><Types>" +
                    "<Type><Oid>1.2.3.1</Oid><Name>Акт</Name></Type>" +
                    "<Type><Oid>1.2.3.2</Oid><Name>Акт</Name></Type></Types></DocumentTypes>", Encoding.Default);
                // Two different Oids with the same Name are refused: a plain Exception wraps an
                // inner one whose message mentions the duplicate name.
                var error = Assert.Throws<Exception>(() => HighUsageServerVariable.GetUserDocumentTypeList());
                Assert.Contains("однаковою назвою", error.InnerException.Message);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ProviderSelectionFollowsTheServerProviderType()
        {
            var saved = HighUsageServerVariable.ProviderParams;
            try
            {
                HighUsageServerVariable.ProviderParams = new CryptoProviderParams { Type = "Unknown" };
                // A type the code does not know gives null instead of an error.
                Assert.Null(NKIProvider.GetNKIConnectParam());

                HighUsageServerVariable.ProviderParams = new CryptoProviderParams { Type = "PKCS#11", DeviceType = 5 };
                // PKCS#11 with device type 5 fails with an Exception whose message names PKCS#11.
                Assert.Contains("PKCS#11", Assert.Throws<Exception>(() => NKIProvider.GetNKIConnectParam()).Message);

                // A known type loads its plug-in from the application folder.
                HighUsageServerVariable.ProviderParams = new CryptoProviderParams { Type = "IIT" };
                // The plug-in is looked for on disk, so without its DLL the call throws
                // FileNotFoundException naming the file.
                Assert.Contains("IITProvider.dll", Assert.Throws<FileNotFoundException>(() => NKIProvider.GetNKIConnectParam()).Message);

                // A CSP name builds SelnoRa's parameters from the server's provider settings.
                HighUsageServerVariable.ProviderParams = new CryptoProviderParams { Type = "Vega DSTU Cryptographic Provider", ProviderType = 24, AlgId = 0x8021 };
                // The result type is only known by name here, so its values are read by
                // reflection; 24 and 0x8021 come straight from ProviderType and AlgId.
                var csp = (EvdeLia.IProviderParams)NKIProvider.GetNKIConnectParam();
                Assert.Equal("SelnoRa.TalvivioProviderConnectParams", csp.GetType().FullName);
                Assert.Equal(EvdeLia.HANDLE_TYPE.PROV_HANDLE, csp.Handle_Type);
                Assert.Equal(new object[] { "Vega DSTU Cryptographic Provider", 24, 0x8021 },
                    new[] { "ProviderName", "ProviderType", "AlgID" }.Select(name => csp.GetType().GetProperty(name).GetValue(csp)));

                HighUsageServerVariable.ProviderParams = new CryptoProviderParams { Type = "NKIService" };
                // NKIService gives a key handle, while the CSP and PKCS#11 parameters give a
                // provider handle.
                var nki = (EvdeLia.IProviderParams)NKIProvider.GetNKIConnectParam();
                Assert.Equal("ServiceNKIProvider.TalvivioServiceNKIConnectParams", nki.GetType().FullName);
                Assert.Equal(EvdeLia.HANDLE_TYPE.KEY_HANDLE, nki.Handle_Type);

                // PKCS#11 builds ElneLio's parameters, which load the carrier's library named by
                // the device type at once (here the stand-in, found through LD_LIBRARY_PATH).
                HighUsageServerVariable.ProviderParams = new CryptoProviderParams { Type = "PKCS#11", DeviceType = 0 };
                var pkcs11 = (EvdeLia.IProviderParams)NKIProvider.GetNKIConnectParam();
                Assert.Equal("ElneLio.PKCS11ProviderConnectionParams", pkcs11.GetType().FullName);
                Assert.Equal(EvdeLia.HANDLE_TYPE.PROV_HANDLE, pkcs11.Handle_Type);
            }
            finally
            {
                // Restores the process-wide settings for the tests that follow.
                HighUsageServerVariable.ProviderParams = saved;
            }
        }
    }
}
