/*
 * Saves and reloads the server, client, mail and FTP options, each stored as an XML file in the
 * base directory. Dispose deletes all four files after every test, so each test loads defaults
 * first. The class shares a collection with GeneralUseLibraryTests because both write into that
 * directory.
 */
using System;
using System.Drawing;
using System.IO;
using CYLEZO.Options;
using Xunit;

namespace CYLEZO.Tests
{
    [Collection("Files in the base directory")]
    public class OptionsTests : IDisposable
    {
        private static string InBaseDirectory(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards; File.Delete does
        /// not throw when a file is missing.
        /// </summary>
        public void Dispose()
        {
            File.Delete(InBaseDirectory("Options.xml"));
            File.Delete(InBaseDirectory("ClientOptions.xml"));
            File.Delete(InBaseDirectory("OptionsFtp.xml"));
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "\\OptionsMail.xml");
        }

        [Fact]
        public void ServerOptionsSaveAndLoadBackWithDefaultsForUnsetValues()
        {
            // With no file present, LoadConfig gives the defaults.
            var options = ServerOptions.LoadConfig();
            Assert.Equal(400000, options.MaxLogRecords);
            Assert.Equal("dmt", options.ExtentionTicket);
            Assert.Equal(InBaseDirectory("Bad"), options.DirectoryDamagedInputDocument);

            options.MaxLogRecords = 25;
            options.LogCleanupMode = 1;
            options.UseTimeStamp = true;
            options.TimeStampServerAddress = "127.0.0.1";
            // Saved as zero so the reload can show that zero is replaced.
            options.SocketPort = 0;
            options.SaveConfig();

            var loaded = ServerOptions.LoadConfig();
            Assert.Equal(25, loaded.MaxLogRecords);
            Assert.Equal(1, loaded.LogCleanupMode);
            Assert.True(loaded.UseTimeStamp);
            Assert.Equal("127.0.0.1", loaded.TimeStampServerAddress);
            // Zero means "not set" and loads as the default.
            Assert.Equal(3000, loaded.SocketPort);
        }

        [Fact]
        public void ClientOptionsKeepColoursAsArgb()
        {
            var options = ClientOptions.LoadConfig();
            // Compared through ToArgb because a named colour such as Blue is not Equal to the same
            // ARGB value built with FromArgb.
            Assert.Equal(Color.Blue.ToArgb(), options.Sent.ToArgb());
            options.Sent = Color.FromArgb(10, 20, 30, 40);
            options.StyleName = "Blue";
            options.SaveConfig();

            var loaded = ClientOptions.LoadConfig();
            Assert.Equal(Color.FromArgb(10, 20, 30, 40), loaded.Sent);
            Assert.Equal("Blue", loaded.StyleName);
            // A colour that was never set keeps its default through save and load.
            Assert.Equal(Color.Red.ToArgb(), loaded.SentWithError.ToArgb());
        }

        [Fact]
        public void MailAndFtpOptionsRoundTrip()
        {
            var mail = MailOptions.LoadConfig();
            Assert.Equal(5, mail.ScanInterval);
            mail.EMail = "org@127.0.0.1";
            mail.IsIMAP4 = true;
            mail.SmtpPort = 2525;
            mail.SaveConfig();
            var mailLoaded = MailOptions.LoadConfig();
            Assert.Equal("org@127.0.0.1", mailLoaded.EMail);
            Assert.True(mailLoaded.IsIMAP4);
            Assert.Equal(2525, mailLoaded.SmtpPort);

            // Built directly without LoadConfig; SaveConfig writes whatever the instance holds.
            var ftp = new FtpOptions { FtpHost = "127.0.0.1", FtpPort = 2121, UseProxy = false };
            ftp.SaveConfig();
            var ftpLoaded = FtpOptions.LoadConfig();
            Assert.Equal("127.0.0.1", ftpLoaded.FtpHost);
            Assert.Equal(2121, ftpLoaded.FtpPort);
        }
    }
}
