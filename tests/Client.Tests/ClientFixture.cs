using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CYLEZO.Client.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Npgsql;
using Xunit;

// One client and one server for all tests: they run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYLEZO.Tests
{
    [CollectionDefinition("client")]
    public class ClientCollection : ICollectionFixture<ClientFixture>
    {
    }

    /// <summary>
    /// A new installation: the database cylezo_client emptied, the server on ports 8201–8209 with a
    /// CA certificate in its Data folder, certificate files issued by that CA, and the client's main
    /// form running its message loop on its own STA thread, opened in first-entry mode. The tests
    /// act on it from their own thread, as a user would, one step at a time on the UI thread.
    /// </summary>
    public sealed class ClientFixture : IDisposable
    {
        private readonly List<Exception> errors = new List<Exception>();
        private readonly Thread thread;
        public readonly ServerProcess Server;
        public readonly string Certificates = Path.Combine(Path.GetTempPath(), "cylezo-client-certificates");
        public MainForm Main;

        public ClientFixture()
        {
            Sql("drop schema public cascade; create schema public;" + Read("schema.sql") + Read("seed.sql"));
            Server = ServerProcess.StartServer(8200, "cylezo_client");
            try
            {
                var caKey = TestCertificates.NewKey();
                const string ca = "C=UA, O=CYLEZO, CN=Test CA";
                Directory.CreateDirectory(Path.Combine(Server.Folder, "Data"));
                File.WriteAllBytes(Path.Combine(Server.Folder, "Data", "ca.cer"), TestCertificates.Certificate(ca, ca, caKey.Public, caKey.Private));
                Directory.CreateDirectory(Certificates);
                File.WriteAllBytes(Path.Combine(Certificates, "owner.cer"), TestCertificates.Certificate(ca, "C=UA, ST=Kyivska, L=Kyiv, O=Owner, CN=Owner", TestCertificates.NewKey().Public, caKey.Private));
                File.WriteAllBytes(Path.Combine(Certificates, "employee.cer"), TestCertificates.Certificate(ca, "C=UA, O=Owner, CN=Administrator", TestCertificates.NewKey().Public, caKey.Private));
                File.WriteAllBytes(Path.Combine(Certificates, "partner.cer"), TestCertificates.Certificate(ca, "C=UA, O=Partner, CN=Partner", TestCertificates.NewKey().Public, caKey.Private));

                using (var shown = new ManualResetEventSlim())
                {
                    thread = new Thread(() =>
                    {
                        Application.ThreadException += (s, e) => { lock (errors) errors.Add(e.Exception); };
                        Main = new MainForm();
                        Main.Shown += (s, e) => shown.Set();
                        Application.Run(Main);
                    }) { IsBackground = true };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    if (!shown.Wait(120000))
                        throw new Exception("The main form did not show: " + string.Join("\n", Application.OpenForms.Cast<Form>().Select(w => w.Text + ": " + Texts(w))));
                }
            }
            catch
            {
                Server.Dispose();
                throw;
            }
        }

        /// <summary>Closes the client (its session on the server ends) and stops the server.</summary>
        public void Dispose()
        {
            Main.BeginInvoke((Action)Main.Close);
            thread.Join(30000);
            Server.Stop();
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
            var connection = ConfigurationManager.ConnectionStrings["CYLEZO.EssentialDataLayer.Properties.Settings.CYLEZOConnectionString"].ConnectionString;
            using (var db = new NpgsqlConnection(connection))
            using (var command = new NpgsqlCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i]);
                db.Open();
                var rows = new List<object>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(reader.GetValue(0));
                return rows;
            }
        }

        private static string Read(string sqlFile)
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "CYLEZO.sln")))
                root = root.Parent;
            return File.ReadAllText(Path.Combine(root.FullName, "007_CYLEZODataAccess", "sql", sqlFile));
        }
    }
}
