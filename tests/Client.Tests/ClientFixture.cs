using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CYLEZO.Client.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Org.BouncyCastle.Crypto;
using Pkcs11Token;
using Xunit;
using Xunit.Abstractions;

// One client and one server at a time: the tests run one after the other, the new installation's
// (first-entry mode) before those of an installation in use, as a user comes to them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("CYLEZO.Tests.ClientCollection", "Client.Tests")]

namespace CYLEZO.Tests
{
    [CollectionDefinition("client")]
    public class ClientCollection : ICollectionFixture<ClientFixture>, ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName != "client");
        }
    }

    /// <summary>
    /// A new installation: the database cylezo_client emptied, the server on ports 8201–8209 with a
    /// CA certificate in its Data folder and the DSTU CA of the key carrier's cards, certificate files
    /// issued by that CA, a card (stubs/Pkcs11Token) with the administrator's certificate, and the
    /// client's main form running its message loop on the UI thread, opened in first-entry mode.
    /// The tests act on it from their own thread, as a user would, one step at a time on the UI thread.
    /// </summary>
    public class ClientFixture : IDisposable
    {
        private readonly List<Exception> errors = new List<Exception>();
        private ManualResetEventSlim running;

        /// <summary>
        /// The one STA thread the clients run on, one after the other, as each runs on its process's
        /// main thread: Mono's WinForms posts the completion of background work (the grids' loads) to
        /// the first thread that had a message loop.
        /// </summary>
        private static readonly BlockingCollection<Action> Ui = StartUi();

        private static BlockingCollection<Action> StartUi()
        {
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }
        public readonly ServerProcess Server;
        public readonly string Certificates = Path.Combine(Path.GetTempPath(), "cylezo-client-certificates");
        public readonly string Cards = Path.Combine(Path.GetTempPath(), "cylezo-client-cards");
        public const string CardCa = "C=UA, O=CYLEZO, CN=Card CA";
        public readonly AsymmetricCipherKeyPair CardCaKey = MakeCard.NewKey();
        public MainForm Main;

        public ClientFixture() : this(true)
        {
        }

        /// <param name="editConfig">null, or changes to the server's config.</param>
        protected ClientFixture(bool start, Func<string, string> editConfig = null)
        {
            ServerProcess.ResetDatabase("cylezo_client");
            Server = ServerProcess.StartServer(8200, "cylezo_client", null, editConfig);
            try
            {
                var caKey = TestCertificates.NewKey();
                const string ca = "C=UA, O=CYLEZO, CN=Test CA";
                Directory.CreateDirectory(Path.Combine(Server.Folder, "Data"));
                File.WriteAllBytes(Path.Combine(Server.Folder, "Data", "ca.cer"), TestCertificates.Certificate(ca, ca, caKey.Public, caKey.Private));
                Directory.CreateDirectory(Certificates);
                File.WriteAllBytes(Path.Combine(Certificates, "owner.cer"), TestCertificates.Certificate(ca, "C=UA, ST=Kyivska, L=Kyiv, O=Owner, CN=Owner", TestCertificates.NewKey().Public, caKey.Private));
                File.WriteAllBytes(Path.Combine(Certificates, "partner.cer"), TestCertificates.Certificate(ca, "C=UA, O=Partner, CN=Partner", TestCertificates.NewKey().Public, caKey.Private));
                File.WriteAllBytes(Path.Combine(Server.Folder, "Data", "card-ca.cer"), MakeCard.Certificate(CardCa, CardCa, CardCaKey.Public, CardCaKey.Private));
                if (Directory.Exists(Cards))
                    Directory.Delete(Cards, true);
                NewCard("administrator", "C=UA, O=Owner, CN=Administrator");
                Environment.SetEnvironmentVariable("CYLEZO_PKCS11_CARDS", Cards);
                if (start)
                    Start(true);
            }
            catch
            {
                Server.Dispose();
                throw;
            }
        }

        /// <summary>A card of the card CA (PIN 1234) in the cards' folder; gives its certificate.</summary>
        public byte[] NewCard(string name, string subject)
        {
            var key = MakeCard.NewKey();
            var certificate = MakeCard.Certificate(CardCa, subject, key.Public, CardCaKey.Private);
            MakeCard.Card(Path.Combine(Cards, name), key, certificate, "1234");
            return certificate;
        }

        /// <summary>
        /// Starts the client: its main form on the UI thread, running its message loop. Waits until
        /// the form shows, or (untilShown false) until its load waits in the card dialog.
        /// </summary>
        public void Start(bool untilShown)
        {
            Main = null;
            running = new ManualResetEventSlim();
            var ended = running;
            using (var shown = new ManualResetEventSlim())
            {
                Ui.Add(() =>
                {
                    try
                    {
                        Application.ThreadException += (s, e) => { lock (errors) errors.Add(e.Exception); };
                        var main = new MainForm();
                        main.Shown += (s, e) => shown.Set();
                        Main = main;
                        Application.Run(main);
                    }
                    finally
                    {
                        ended.Set();
                    }
                });
                if (!(untilShown ? shown.Wait(120000) : ServerProcess.Wait(() => Application.OpenForms.OfType<ChoiceOfActiveCards>().Any(c => c.Visible), 120)))
                    throw new Exception("The main form did not show: " + string.Join("\n", Application.OpenForms.Cast<Form>().Select(w => w.Text + ": " + Texts(w))));
            }
        }

        /// <summary>True once the client has ended (its main form closed), 60 s at most.</summary>
        public bool Ended()
        {
            return running.Wait(60000);
        }

        /// <summary>Closes the client; its session on the server ends.</summary>
        public void Stop()
        {
            Main.BeginInvoke((Action)Main.Close);
            Assert.True(Ended(), "The client did not end");
        }

        /// <summary>
        /// Closes the client, if it runs, and stops the server. Every card taken out and put back ends
        /// the waits of the card dialogs' watchers in the key carrier (for any card, or for their own),
        /// which would keep the tests' domain from unloading.
        /// </summary>
        public void Dispose()
        {
            if (running != null && !running.IsSet)
                Stop();
            Server.Stop();
            var cards = Directory.GetDirectories(Cards);
            var outside = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cylezo-client-cards-out")).FullName;
            foreach (var card in cards)
                Directory.Move(card, Path.Combine(outside, Path.GetFileName(card)));
            Thread.Sleep(1000);
            foreach (var card in cards)
                Directory.Move(Path.Combine(outside, Path.GetFileName(card)), card);
        }

        /// <summary>
        /// The client as its own process, as the README starts it: a copy of its build output whose
        /// config names this server, with a cards' folder that holds only that card.
        /// </summary>
        public Process StartProcess(string card)
        {
            var cards = Path.Combine(Path.GetTempPath(), "cylezo-client-process-cards");
            if (Directory.Exists(cards))
                Directory.Delete(cards, true);
            ServerProcess.Copy(Path.Combine(Cards, card), Path.Combine(cards, card), new Dictionary<string, Func<string, string>>());
            var folder = Path.Combine(Path.GetTempPath(), "cylezo-client-process");
            ServerProcess.Copy(ServerProcess.BuildOutput("CYLEZOClient"), folder, new Dictionary<string, Func<string, string>>
                { { "CYLEZOClient.exe.config", config => config.Replace("127.0.0.1:8001", "127.0.0.1:8201") } });
            var start = new ProcessStartInfo("mono", "CYLEZOClient.exe") { UseShellExecute = false, WorkingDirectory = folder };
            start.EnvironmentVariables["CYLEZO_PKCS11_CARDS"] = cards;
            return Process.Start(start);
        }

        /// <summary>
        /// Keys pressed on the window of that title (of a client's process) once it shows, as a user
        /// presses them (xdotool; its --name cannot match the UTF-8 titles Mono sets, so each visible
        /// window's name is read).
        /// </summary>
        public static void Press(string window, params string[] keys)
        {
            string id = null;
            Assert.True(ServerProcess.Wait(() => (id = Xdotool("search --onlyvisible --name .").Split('\n')
                .FirstOrDefault(w => w != "" && Xdotool("getwindowname " + w).TrimEnd('\n') == window)) != null, 60), "No window " + window);
            Xdotool(string.Format("windowfocus --sync {0} key --delay 100 {1}", id, string.Join(" ", keys)));
        }

        private static string Xdotool(string arguments)
        {
            var start = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8 };
            using (var xdotool = Process.Start(start))
            {
                var output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output;
            }
        }

        public void Do(Action action)
        {
            Do(() => { action(); return true; });
        }

        /// <summary>Runs on the UI thread; a UI thread that does not answer in 60 s fails the test.</summary>
        public T Do<T>(Func<T> function)
        {
            return (T)Main.Invoke(function);
        }

        /// <summary>Waits (60 s at most) until the condition, checked on the UI thread, holds.</summary>
        public void Until(Func<bool> condition, string what)
        {
            if (ServerProcess.Wait(() => Do(condition), 60))
                return;
            string windows = Do(() => string.Join("\n", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + ": " + Texts(f))));
            lock (errors)
                throw new Exception(string.Format("Waited in vain for {0}.\nWindows:\n{1}\nErrors:\n{2}", what, windows, string.Join("\n", errors)));
        }

        /// <summary>Starts the action on the UI thread and gives the window it opens (a new one of type T).</summary>
        public T Open<T>(Action action, Func<T, bool> which = null) where T : Form
        {
            var before = Do(() => Application.OpenForms.Cast<Form>().ToList());
            Main.BeginInvoke(action);
            T opened = null;
            Until(() => (opened = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && !before.Contains(f) && (which == null || which(f)))) != null,
                "a new window " + typeof(T).Name);
            return opened;
        }

        /// <summary>Answers the message box the action shows; gives its text.</summary>
        public string Answer(Action action, DialogResult answer)
        {
            var box = Open<XtraForm>(action, f => f.GetType() == typeof(XtraForm));
            var text = Do(() => Texts(box));
            Do(() => box.DialogResult = answer);
            // What the form that asked does with the answer is done before the UI thread takes the next step.
            Until(() => !box.Visible, "the message box closed");
            return text;
        }

        /// <summary>An item of the main menu, by its caption, clicked.</summary>
        public Action MainMenu(string caption)
        {
            return () => MenuItem(caption).PerformClick();
        }

        public ToolStripItem MenuItem(string caption)
        {
            return Items(Main.MainMenuStrip.Items).First(i => i.Text == caption);
        }

        /// <summary>An item of a grid's context menu, by its name, chosen as the user does: the menu pops up, the item must be enabled.</summary>
        public static Action Command(BaseGridForm grid, string name)
        {
            return () =>
            {
                grid.GridContextMenu.ShowPopup(grid.PointToScreen(System.Drawing.Point.Empty));
                grid.GridContextMenu.HidePopup();
                Assert.True(grid.GridContextMenu[name].Enabled, name + " is not enabled");
                grid.GridContextMenu[name].ItemAction();
            };
        }

        /// <summary>The MDI child of that type the main menu opened, once its list is loaded.</summary>
        public T Child<T>(string menu) where T : BaseGridForm
        {
            Do(MainMenu(menu));
            T child = null;
            Until(() => (child = Main.MdiChildren.OfType<T>().FirstOrDefault()) != null && Grid(child).DataSource != null, typeof(T).Name);
            return child;
        }

        /// <summary>The rows of the form's (first) grid, or of the named grid field.</summary>
        public List<T> Rows<T>(Control form, string field = null)
        {
            return Do(() => ((IEnumerable)(field == null ? Grid(form) : Field<GridControl>(form, field)).DataSource ?? new T[0]).OfType<T>().ToList());
        }

        /// <summary>Focuses and selects the first row that matches.</summary>
        public void Select<T>(GridControl grid, Func<T, bool> row)
        {
            Do(() =>
            {
                var view = (GridView)grid.MainView;
                int handle = Enumerable.Range(0, view.RowCount).First(i => view.GetRow(i) is T && row((T)view.GetRow(i)));
                view.ClearSelection();
                view.FocusedRowHandle = handle;
                view.SelectRow(handle);
            });
        }

        /// <summary>Chooses a file in the open-file dialog that the field's first button shows; the choice is left to the caller's next step.</summary>
        public Action ChooseFile(UserIUtils.UserControls.OpenSaveFileButtonEdit field, string file)
        {
            var dialog = Open<Form>(() => Controls(field).OfType<Button>().First().PerformClick(), d => d.GetType().Name == "DialogForm");
            return () =>
            {
                Controls(dialog).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                Controls(dialog).OfType<Button>().Single(b => b.Text == "Open").PerformClick();
            };
        }

        /// <summary>Picks a row in a picker grid (a BaseGridForm in selection mode) with Enter.</summary>
        public void Pick<T>(BaseGridForm picker, Func<T, bool> row)
        {
            var grid = Grid(picker);
            Until(() => Rows<T>(picker).Any(row), "the row in " + picker.GetType().Name);
            Select(grid, row);
            Do(() => Key(grid.Controls.OfType<DataGridView>().Single(), Keys.Return));
        }

        /// <summary>The key pressed on the control, as Windows hands it over.</summary>
        public static void Key(Control target, Keys key)
        {
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(target, new object[] { Message.Create(target.Handle, 0x0100, (IntPtr)key, IntPtr.Zero) });
        }

        public static GridControl Grid(Control form)
        {
            return Controls(form).OfType<GridControl>().First();
        }

        public static T Field<T>(object form, string name)
        {
            for (var type = form.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(form);
            }
            throw new MissingFieldException(form.GetType().Name, name);
        }

        public static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        public static string Texts(Control form)
        {
            return string.Join(" ", Controls(form).OfType<Label>().Select(l => l.Text));
        }

        private static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
        {
            return items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripMenuItem ? Items(((ToolStripMenuItem)i).DropDownItems) : new ToolStripItem[0]));
        }

        /// <summary>SQL on cylezo_client as its owner, the role cylezo; gives the first column of the rows.</summary>
        public static List<object> Sql(string sql, params object[] values)
        {
            return ServerProcess.Sql("cylezo_client", sql, values);
        }
    }
}
