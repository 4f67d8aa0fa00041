/*
 * Drives the mail options form end to end. Each test first writes a known MailOptions file, then
 * opens FMailOptions, reads and changes its controls by name, and answers its message boxes
 * through Dialogs.Answering, whose result the tests read as the texts shown. The first test covers
 * loading, the fields that follow one another (protocol label, SSL port, SMTP login), validation
 * and saving. The second clicks the connection checks against the test servers. The third compiles
 * a minimal service program and starts, restarts and stops it from the form, judged by the process
 * id in the lock file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CYLEZO.Options;
using DevExpress.XtraEditors;
using ServiceMailOptions;
using UserIUtils.UserControls;
using UserIUtils.Tests;
using Xunit;

namespace Transport.Tests
{
    /// <summary>
    /// The mail options form (ServiceMailOptions) against the test servers, its OptionsMail.xml in this folder.
    /// </summary>
    public class MailOptionsFormTests
    {
        /// <summary>
        /// Writes the options each test starts from: the test servers' address and login on both
        /// sides, SMTP authentication on, a scan interval of 30, and an input port matching the
        /// chosen protocol, so the form loads a consistent set.
        /// </summary>
        private static void SaveOptions(bool imap)
        {
            new MailOptions
            {
                EMail = Servers.Address, IsIMAP4 = imap, InputHost = Servers.Host, InputPort = imap ? Servers.Imap : Servers.Pop3,
                InputLogin = Servers.User, InputPassword = Servers.Password, SmtpHost = Servers.Host, SmtpPort = Servers.Smtp,
                UseSmtpAuth = true, SmtpLogin = Servers.User, SmtpPassword = Servers.Password, ScanInterval = 30
            }.SaveConfig();
        }

        /// <summary>
        /// Finds a control on the form by its name through Dialogs.Get; a renamed control makes the
        /// lookup fail here.
        /// </summary>
        private static T Get<T>(Form form, string name)
        {
            return Dialogs.Get<T>(form, name);
        }

        /// <summary>
        /// The callers check what follows the click: validation messages, saving and the service
        /// prompts.
        /// </summary>
        private static void Ok(FMailOptions form)
        {
            Get<AuthorButtonDialogControl>(form, "btnDialogControl").ButtonOK.PerformClick();
        }

        [Fact]
        public void FormLoadsEditsSavesAndReloadsOptions()
        {
            // IMAP is saved first, so the first checks see the IMAP label and port, and the later
            // switch to POP3 has something to change.
            SaveOptions(true);
            Ui.Run(() =>
            {
                var form = new FMailOptions();
                form.Show();
                Assert.Equal(Servers.Address, Get<TextEdit>(form, "teEmail").Text);
                Assert.True(Get<CheckEdit>(form, "ceUseImap4").Checked);
                Assert.Equal("Адреса IMAP сервера", Get<LabelControl>(form, "labelInputHost").Text);
                // The literal must agree with the IMAP port that SaveOptions(true) wrote from
                // Servers.Imap.
                Assert.Equal("1143", Get<TextEdit>(form, "teInputPort").Text);
                Assert.True(Get<TextEdit>(form, "teSmtpLogin").Enabled);
                Assert.Equal("30", Get<SpinEdit>(form, "seScanInterval").Text);
                // This test never starts the service, so the label must show the stopped state.
                Assert.Equal("Не працює", Get<LabelControl>(form, "labelServiceState").Text);

                // Edits: SSL with IMAP gives port 993, then POP3; the SMTP login is switched off.
                Get<CheckEdit>(form, "ceInputSsl").Checked = true;
                // Ticking SSL while IMAP is chosen must replace the port. Unticking IMAP
                // afterwards leaves that port alone, as the saved InputPort of 993 with IsIMAP4
                // false confirms.
                Assert.Equal("993", Get<TextEdit>(form, "teInputPort").Text);
                Get<CheckEdit>(form, "ceUseImap4").Checked = false;
                Assert.Equal("Адреса POP сервера", Get<LabelControl>(form, "labelInputHost").Text);
                Get<CheckEdit>(form, "ceSmtpAuth").Checked = false;
                Assert.False(Get<TextEdit>(form, "teSmtpLogin").Enabled);
                // The spin edit is set through its Text, and the saved ScanInterval of 45 shows
                // the form reads the value from there.
                Get<SpinEdit>(form, "seScanInterval").Text = "45";

                // An empty address is refused and the form stays open.
                Get<TextEdit>(form, "teEmail").Text = string.Empty;
                // Exactly one message must appear, and the form must still be visible after it.
                var shown = Dialogs.Answering(() => Ok(form), DialogResult.OK);
                Assert.Contains("Адреса електронної пошти не може бути порожньою", Assert.Single(shown));
                Assert.True(form.Visible);

                // OK saves; the service is not running, so it offers to start it (declined).
                Get<TextEdit>(form, "teEmail").Text = "operator@127.0.0.1";
                // No declines the offer to start the service, so the form closes after saving. The
                // service test answers the restart offer with Yes instead.
                shown = Dialogs.Answering(() => Ok(form), DialogResult.No);
                Assert.Contains("необхідно запустити службу", Assert.Single(shown));
                Assert.False(form.Visible);

                // The file is read back fresh, so each value checks what the form wrote rather
                // than what the open form holds.
                var saved = MailOptions.LoadConfig();
                Assert.Equal("operator@127.0.0.1", saved.EMail);
                Assert.False(saved.IsIMAP4);
                Assert.True(saved.IsInputSSL);
                Assert.Equal(993, saved.InputPort);
                Assert.False(saved.UseSmtpAuth);
                Assert.Equal(45, saved.ScanInterval);

                // Reopened, it shows what was saved; closing without OK asks first.
                form = new FMailOptions();
                // A second form instance must take its values from the saved file, not from the
                // first form.
                form.Show();
                Assert.Equal("operator@127.0.0.1", Get<TextEdit>(form, "teEmail").Text);
                Assert.Equal("993", Get<TextEdit>(form, "teInputPort").Text);
                Assert.False(Get<CheckEdit>(form, "ceUseImap4").Checked);
                // Close must pass through the form's closing question; Yes confirms leaving, and
                // the form hides.
                shown = Dialogs.Answering(form.Close, DialogResult.Yes);
                Assert.Contains("вийти без змін", Assert.Single(shown));
                Assert.False(form.Visible);
            });
        }

        [Fact]
        public void ConnectionChecksSucceedAndFailWithWrongPassword()
        {
            // POP3 is saved, so the first input check runs over POP3; the IMAP check later comes
            // only from the form's fields, not from the file.
            SaveOptions(false);
            Ui.Run(() =>
            {
                var form = new FMailOptions();
                form.Show();
                // check clicks a button by name, answers the one resulting message with OK and
                // returns its text; Assert.Single fails a check that shows no message or more than
                // one.
                Func<string, string> check = button => Assert.Single(Dialogs.Answering(() => Get<SimpleButton>(form, button).PerformClick(), DialogResult.OK));
                const string ok = "Зв'язок з поштовим сервером встановлено", failed = "Не вдалося встановити зв'язок";

                Assert.Contains(ok, check("btnCheckSmtp"));
                Assert.Contains(ok, check("btnCheckInput"));
                // IMAP on its port: the check takes the protocol the form shows.
                Get<CheckEdit>(form, "ceUseImap4").Checked = true;
                Get<TextEdit>(form, "teInputPort").Text = Servers.Imap.ToString();
                Assert.Contains(ok, check("btnCheckInput"));

                // Only the form's fields change, never the saved file, so these failures show that
                // the checks use the values on screen.
                Get<TextEdit>(form, "teSmtpPassword").Text = "wrong";
                Get<TextEdit>(form, "teInputPassword").Text = "wrong";
                Assert.Contains(failed, check("btnCheckSmtp"));
                Assert.Contains(failed, check("btnCheckInput"));
                // A port that is no number fails the check too, rather than the form.
                Get<TextEdit>(form, "teSmtpPort").Text = string.Empty;
                Get<TextEdit>(form, "teInputPort").Text = "port";
                Assert.Contains(failed, check("btnCheckSmtp"));
                Assert.Contains(failed, check("btnCheckInput"));
                // Answering Yes to the closing question leaves no dialog open when the test ends.
                Dialogs.Answering(form.Close, DialogResult.Yes);
            });
        }

        /// <summary>
        /// The service CYLEZOTransportMail is, for this test, a ServiceBase program compiled here and
        /// named in this assembly's App.config, run by the ServiceController stand-in.
        /// </summary>
        [Fact]
        public void StartsAndRestartsMailServiceThroughStandIn()
        {
            // Source and executable go in the test's base directory, and mcs runs with that
            // directory as its working directory, so the relative names resolve there.
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var source = Path.Combine(folder, "CYLEZOTransportMail.cs");
            File.WriteAllText(source, "class TestService : System.ServiceProcess.ServiceBase { static void Main() { Run(new TestService { ServiceName = \"CYLEZOTransportMail\" }); } }");
            // WaitForExit keeps the service from being started before the executable exists; the
            // compiler's exit code is not checked.
            using (var mcs = Process.Start(new ProcessStartInfo("mcs", "-r:System.ServiceProcess.dll -out:CYLEZOTransportMail.exe CYLEZOTransportMail.cs") { WorkingDirectory = folder, UseShellExecute = false }))
                mcs.WaitForExit();
            var lockFile = Path.Combine(Path.GetTempPath(), "CYLEZOTransportMail.lock");
            // pid returns the number in the lock file only while /proc holds a directory for it.
            // So 0 means no live service process: no file, content that is not a number, or a
            // process that has ended.
            Func<int> pid = () => File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out var id) && Directory.Exists("/proc/" + id) ? id : 0;
            // mono-service will not start while a lock file is left from a process that is gone.
            if (pid() == 0) File.Delete(lockFile);
            SaveOptions(false);
            // The finally ends any service process still running, so a failed assertion does not
            // leave the service up for the next run.
            try
            {
                Ui.Run(() =>
                {
                    var form = new FMailOptions();
                    form.Show();
                    // The button text names the action it will take; before anything starts it
                    // must offer to start.
                    Assert.Equal("Запустити", Get<SimpleButton>(form, "sbServiceState").Text);

                    // Start: what the form shows is saved first.
                    Get<TextEdit>(form, "teEmail").Text = "started@127.0.0.1";
                    // Starting must show no message at all: Assert.Empty fails on any prompt, and
                    // OK only answers one that should not appear.
                    Assert.Empty(Dialogs.Answering(Get<SimpleButton>(form, "sbServiceState").PerformClick, DialogResult.OK));
                    Assert.Equal("started@127.0.0.1", MailOptions.LoadConfig().EMail);
                    Assert.Equal("Працює", Get<LabelControl>(form, "labelServiceState").Text);
                    Assert.Equal("Зупинити", Get<SimpleButton>(form, "sbServiceState").Text);
                    // The live process id is kept so the restarted process can be told apart from
                    // it.
                    var first = pid();
                    Assert.NotEqual(0, first);

                    // OK with the service running offers a restart: a new process takes over.
                    var shown = Dialogs.Answering(() => Ok(form), DialogResult.Yes);
                    Assert.Contains("необхідно перезапустити службу", Assert.Single(shown));
                    var second = pid();
                    Assert.NotEqual(0, second);
                    // Different ids prove the restart replaced the process rather than leaving the
                    // old one running.
                    Assert.NotEqual(first, second);

                    // Stop from a new form.
                    form = new FMailOptions();
                    form.Show();
                    Assert.Equal("Працює", Get<LabelControl>(form, "labelServiceState").Text);
                    Assert.Empty(Dialogs.Answering(Get<SimpleButton>(form, "sbServiceState").PerformClick, DialogResult.OK));
                    Assert.Equal("Не працює", Get<LabelControl>(form, "labelServiceState").Text);
                    // Stopping must also end the process, so pid drops back to 0.
                    Assert.Equal(0, pid());
                    Dialogs.Answering(form.Close, DialogResult.Yes);
                });
            }
            finally
            {
                // Sends TERM to the process named in the lock file and waits for kill to return.
                if (pid() != 0) Process.Start("kill", "-TERM " + pid()).WaitForExit();
            }
        }
    }
}
