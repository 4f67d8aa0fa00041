/*
 * Drives the client's administration forms against a running server, as an administrator of a new
 * installation would. Each test opens a form by a grid command or a menu item and fills its
 * controls, reached by their field names. It answers the message boxes the form raises and then
 * waits for the server's callbacks to refresh the grids. Saved state is then checked three ways:
 * the grid rows, the service's lists and direct SQL on the database. Saving is one-way on the
 * server side, so every check after a click waits for its condition instead of reading at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CYLEZO.Client.Forms;
using CYLEZO.Client.Forms.EditForms;
using CYLEZO.Client.Forms.GridForms;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using UserIUtils.Types;
using UserIUtils.UserControls;
using Xunit;

namespace CYLEZO.Tests
{
    /// <summary>The administration screens of a new installation, driven through the client's own forms.</summary>
    [Collection("client")]
    public class ClientTests
    {
        /// <summary>
        /// Shared by every test of the "client" collection, so roles, organisations and journal
        /// entries made by one test stay for the next; each test therefore uses role names of its
        /// own.
        /// </summary>
        private readonly ClientFixture f;

        public ClientTests(ClientFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// Shorthand for reaching a form's control by its field name, such as "teName".
        /// </summary>
        private static T Field<T>(object form, string name) => ClientFixture.Field<T>(form, name);

        /// <summary>A role made on the server, as another administrator's client would; InsertOrUpdateUserRole is one-way.</summary>
        private int NewRole(string name, UserGroup group, params int[] documentTypes)
        {
            UserClient.InsertOrUpdateUserRole(new UserRoleView { Name = name, Group = group },
                documentTypes.Select(t => new RoleDocumentTypeView { IdTypeDocument = t }).ToList());
            UserRoleView role = null;
            // The lambda stores the match as a side effect, so the found view is at hand once the
            // wait ends; SingleOrDefault throws if two roles share the name, which is why names
            // are not reused across tests.
            f.Until(() => (role = UserClient.GetUserRoleList().SingleOrDefault(r => r.Name == name)) != null, "role " + name);
            return role.Id;
        }

        private List<string> LogPanel()
        {
            // The journal panel on the main form; a server refusal shows up only here, not as a
            // message box, so tests read its texts to see it.
            return f.Rows<LogMagazineView>(f.Main, "gridControlLog").Select(m => m.Text).ToList();
        }

        [Fact]
        public void OwnerOrganisationIsRegisteredWithItsEmployeeAndCertificatesFromFiles()
        {
            // Made before the owner so that the employee's role picker can find it by its id.
            var role = NewRole("Адміністратори", UserGroup.Administrator);
            // First-entry mode: no documents menu; the owner is registered from the organisations' grid.
            Assert.False(f.Do(() => f.MenuItem("Документи").Available));
            var grid = f.Child<UserGridForm>("Організації");
            var edit = f.Open<OrganizationEdit>(ClientFixture.Command(grid, "ADD_OWNER"));

            // The certificate's fields fill the form when asked to.
            var ownerFile = Path.Combine(f.Certificates, "owner.cer");
            // Choosing the file asks whether to fill the fields; OK lets the certificate supply
            // the name and town that the next two asserts check.
            Assert.Contains("Заповнити поля", f.Answer(f.ChooseFile(Field<OpenSaveFileButtonEdit>(edit, "beCertificate"), ownerFile), DialogResult.OK));
            Assert.Equal("Owner", f.Do(() => Field<TextEdit>(edit, "teName").Text));
            Assert.Equal("Kyiv", f.Do(() => Field<TextEdit>(edit, "teTown").Text));
            // The UID is not filled from the certificate, so it is typed in.
            f.Do(() => Field<TextEdit>(edit, "teUID").Text = "12345678");

            // A new employee gets a name, a role from the roles' picker and the certificate from the key carrier's card.
            var employee = f.Open<EmployeeEdit>(() => Field<UserIUtils.GridContextMenu.GridContextPopupMenu>(edit, "gridContextPopupMenu")["ADD"].ItemAction());
            f.Do(() => Field<TextEdit>(employee, "teName").Text = "Іван Адміністратор");
            f.Pick<UserRoleView>(f.Open<UserRoleGridForm>(() => ClientFixture.Controls(Field<ButtonEdit>(employee, "btnRoleName")).OfType<Button>().First().PerformClick()),
                r => r.Id == role);
            // The list of certificates on the active key carrier; exactly one row is expected
            // before it is selected.
            var cards = ClientFixture.Grid(f.Open<CertificateListFromActiveCard>(() => Field<SimpleButton>(employee, "btnLoadCertFromCard").PerformClick()));
            f.Until(() => ((GridView)cards.MainView).RowCount == 1, "the card's certificate in the list");
            f.Select<DataRowView>(cards, r => true);
            // Return in the embedded DataGridView takes the selected certificate; Cancel declines
            // the fill-fields prompt, so the typed name "Іван Адміністратор" stays, as checked
            // below.
            Assert.Contains("Заповнити поля", f.Answer(() => ClientFixture.Key(cards.Controls.OfType<DataGridView>().Single(), Keys.Return), DialogResult.Cancel));
            f.Do(() => employee.ButtonOK.PerformClick());
            // The employee form hides on OK, and the employee stays in the organisation editor
            // until that editor is saved.
            f.Until(() => !employee.Visible, "the employee saved into the organisation");

            // Saved: the server asks for a restart, which is declined; the grid gets the row by the server's callback.
            Assert.Contains("перезавантажити", f.Answer(() => edit.ButtonOK.PerformClick(), DialogResult.Cancel));
            f.Until(() => f.Rows<OrganizationView>(grid).Any(o => o.Name == "Owner"), "the organisation in the grid");
            // Single throws unless this list holds exactly one organisation.
            var owner = UserClient.GetOrganizationList(true).Single();
            Assert.Equal(new[] { "Owner", "12345678", "Kyiv" }, new[] { owner.Name, owner.UID, owner.Town });
            // The column holds the file name together with the body, so only the body is compared
            // with the file's bytes.
            var certificate = (byte[])ClientFixture.Sql("select certificate from organization where id = @p0", owner.Id).Single();
            Assert.Equal(File.ReadAllBytes(ownerFile), FileUtil.GetFileBodyFromContent(certificate));
            var storedEmployee = UserClient.GetEmployeeViewList(owner.Id).Single();
            Assert.Equal("Іван Адміністратор", storedEmployee.Name);
            Assert.Equal(role, storedEmployee.IdUserRole);
            certificate = (byte[])ClientFixture.Sql("select certificate from employee where id = @p0", storedEmployee.Id).Single();
            // The stored name is "userCertificate.crt" although the card's file is
            // "certificate.der"; only the body matches the file.
            Assert.Equal("userCertificate.crt", FileUtil.GetFileNameFromContent(certificate));
            Assert.Equal(File.ReadAllBytes(Path.Combine(f.Cards, "administrator", "certificate.der")), FileUtil.GetFileBodyFromContent(certificate));
            // The key identifier saved with the employee leads back to the same employee, as a
            // certificate login needs.
            Assert.Equal(storedEmployee.Id, UserClient.GetEmployeeBySubjectKeyIdentifier(storedEmployee.IdKeyUsege).Id);

            // A second organisation of the same name is refused with its message, and nothing is saved.
            edit = f.Open<OrganizationEdit>(ClientFixture.Command(grid, "ADD_OWNER"));
            // Lower case against the saved "Owner": the refusal shows that the name check ignores
            // case, and the count below uses lower(name) to match.
            f.Do(() => Field<TextEdit>(edit, "teName").Text = "owner");
            Assert.Contains("Вже існує організація з назвою 'owner'", f.Answer(() => edit.ButtonOK.PerformClick(), DialogResult.OK));
            // After the refusal the dialog is still open, so it is cancelled and the wait confirms
            // it closed.
            f.Do(() => edit.ButtonCancel.PerformClick());
            f.Until(() => !edit.Visible, "the organisation dialog closed");
            // count(*) comes back as a long, so the expected value is 1L; a boxed int 1 would not
            // equal it.
            Assert.Equal(new object[] { 1L }, ClientFixture.Sql("select count(*) from organization where lower(name) = 'owner'"));
        }

        [Fact]
        public void RolesAreAddedWithTheirDocumentTypesAndOneStillInUseIsNotDeleted()
        {
            // A map from OID to the server's type name (indexed this way later); the last OID is
            // taken for the type added here.
            var types = OwnerDocumentTypeClient.GetServerDocumentTypeList();
            OwnerDocumentTypeClient.InsertOrUpdateOwnerDocumentType(new OwnerDocumentTypeView { Name = "Накладні", UserDocumentTypeOid = types.Keys.Last() }, new List<OwnerSignerView>());
            // The insert is one-way, so the test waits until the OID exists before the role editor
            // needs the type in its picker.
            f.Until(() => OwnerDocumentTypeClient.ExistsDocumentTypeByOid(types.Keys.Last(), 0), "the document type");
            var grid = f.Child<UserRoleGridForm>("Ролі користувачів");
            var edit = f.Open<UserRoleEdit>(ClientFixture.Command(grid, "ADD"));

            // A role without a name is refused with its message.
            Assert.Contains("Не вказано назву ролі", f.Answer(() => edit.ButtonOK.PerformClick(), DialogResult.OK));
            f.Do(() =>
            {
                Field<TextEdit>(edit, "teName").Text = "Бухгалтери";
                // The combo holds the enum's description text, not the enum value.
                Field<ComboBoxEdit>(edit, "cmbGroup").SelectedItem = UserGroup.User.GetEnumDescription();
            });
            f.Pick<OwnerDocumentTypeView>(f.Open<OwnerDocumentTypeGridForm>(() => Field<UserIUtils.GridContextMenu.GridContextPopupMenu>(edit, "gridContextPopup")["ADD"].ItemAction()),
                t => t.Name == "Накладні");
            // The editor's own grid already lists the picked type before anything is saved.
            Assert.Equal(new[] { "Накладні" }, f.Rows<RoleDocumentTypeView>(edit).Select(t => t.DocTypeName));
            f.Do(() => edit.ButtonOK.PerformClick());

            // The grid shows the role once the server calls back; the database holds it with its type.
            f.Until(() => f.Rows<UserRoleView>(grid).Any(r => r.Name == "Бухгалтери"), "the role in the grid");
            var role = f.Rows<UserRoleView>(grid).Single(r => r.Name == "Бухгалтери");
            Assert.Equal(UserGroup.User, role.Group);
            // The join checks that the role's link points at the type named "Накладні", not just
            // that a link exists.
            Assert.Equal(new object[] { "Накладні" }, ClientFixture.Sql(
                "select t.name from role_document_type rt join owner_document_type t on t.id = rt.id_owner_document_type where rt.id_user_role = @p0", role.Id));

            // A role an employee holds stays (the server refuses and says so in the journal); a free one goes.
            var held = NewRole("Касири", UserGroup.User);
            // An employee holding this role makes it in use; the organisation is inserted through
            // the service, as another client would.
            UserClient.InsertOrUpdateOrganization(new OrganizationView { Name = "Партнер", UID = "87654321", TransportChannel = "smtp", Email = "partner@127.0.0.1", DateAndTimeCreation = DateTime.Now,
                    Certificate = FileUtil.FileNamePlusFileBodyToBinary("partner.cer", File.ReadAllBytes(Path.Combine(f.Certificates, "partner.cer"))) },
                new List<EmployeeView> { new EmployeeView { Name = "Касир", IdUserRole = held } });
            f.Until(() => f.Rows<UserRoleView>(grid).Any(r => r.Id == held), "the role in the grid");
            f.Select<UserRoleView>(ClientFixture.Grid(grid), r => r.Id == held);
            Assert.Contains("Ви дійсно бажаєте видалити роль 'Касири'?", f.Answer(ClientFixture.Command(grid, "DELETE"), DialogResult.Yes));
            // The refused delete raises no message box on the client; only the journal entry shows
            // it.
            f.Until(() => LogPanel().Any(t => t.StartsWith("Неможливо видалити роль")), "the refusal in the journal");
            f.Select<UserRoleView>(ClientFixture.Grid(grid), r => r.Id == role.Id);
            Assert.Contains("Ви дійсно бажаєте видалити роль 'Бухгалтери'?", f.Answer(ClientFixture.Command(grid, "DELETE"), DialogResult.Yes));
            f.Until(() => f.Rows<UserRoleView>(grid).All(r => r.Id != role.Id), "the free role gone from the grid");
            // Together with the count below (one row for both ids), this proves that the held role
            // remains and the free one is gone.
            Assert.Contains(f.Rows<UserRoleView>(grid), r => r.Id == held);
            Assert.Equal(new object[] { 1L }, ClientFixture.Sql("select count(*) from user_role where id in (@p0, @p1)", held, role.Id));
        }

        [Fact]
        public void DocumentTypesAreAddedWithTheirSigningOrder()
        {
            var role = NewRole("Директори", UserGroup.Administrator);
            var grid = f.Child<OwnerDocumentTypeGridForm>("Типи документів");
            var edit = f.Open<OwnerDocumentTypeEdit>(ClientFixture.Command(grid, "ADD"));
            // Returned from the UI-thread call so that the default system type's text can be
            // compared with the server's name for the stored OID.
            var systemType = f.Do(() =>
            {
                Field<TextEdit>(edit, "teName").Text = "Листи";
                Field<CheckEdit>(edit, "cheParallel").Checked = true;
                return Field<ComboBoxEdit>(edit, "cbSystemType").Text;
            });

            // The first step of the signing order: its role from the roles' picker.
            var signer = f.Open<OwnerSignerEdit>(() => Field<UserIUtils.GridContextMenu.GridContextPopupMenu>(edit, "gridContextPopupMenu")["ADD"].ItemAction());
            // A new step's number starts one past the steps already there: "1" for an empty order,
            // "2" at the second add.
            Assert.Equal("1", f.Do(() => Field<TextEdit>(signer, "teRoleNumber").Text));
            f.Pick<UserRoleView>(f.Open<UserRoleGridForm>(() => ClientFixture.Controls(Field<ButtonEdit>(signer, "btnRole")).OfType<Button>().First().PerformClick()),
                r => r.Id == role);
            f.Do(() => signer.ButtonOK.PerformClick());
            f.Until(() => f.Rows<OwnerSignerView>(edit).Any(s => s.IdUserRole == role), "the signer in the signing order");

            // Another step put in at number 1: the first one moves to 2.
            var second = NewRole("Заступники", UserGroup.Administrator);
            signer = f.Open<OwnerSignerEdit>(() => Field<UserIUtils.GridContextMenu.GridContextPopupMenu>(edit, "gridContextPopupMenu")["ADD"].ItemAction());
            Assert.Equal("2", f.Do(() => Field<TextEdit>(signer, "teRoleNumber").Text));
            // Entering 1 inserts the new step ahead, so the existing step moves from 1 to 2.
            f.Do(() => Field<TextEdit>(signer, "teRoleNumber").Text = "1");
            f.Pick<UserRoleView>(f.Open<UserRoleGridForm>(() => ClientFixture.Controls(Field<ButtonEdit>(signer, "btnRole")).OfType<Button>().First().PerformClick()),
                r => r.Id == second);
            f.Do(() => signer.ButtonOK.PerformClick());
            f.Until(() => f.Rows<OwnerSignerView>(edit).Any(s => s.IdUserRole == second), "the second signer in the signing order");
            Assert.Equal(new[] { second, role }, f.Rows<OwnerSignerView>(edit).OrderBy(s => s.RoleNumber).Select(s => s.IdUserRole).ToArray());
            // The numbers stay contiguous, 1 and 2 with no duplicate, after the insertion.
            Assert.Equal(new[] { 1, 2 }, f.Rows<OwnerSignerView>(edit).Select(s => s.RoleNumber).OrderBy(n => n).ToArray());
            f.Do(() => edit.ButtonOK.PerformClick());

            f.Until(() => f.Rows<OwnerDocumentTypeView>(grid).Any(t => t.Name == "Листи"), "the document type in the grid");
            var type = f.Rows<OwnerDocumentTypeView>(grid).Single(t => t.Name == "Листи");
            Assert.True(type.IsParallel);
            Assert.Equal(systemType, OwnerDocumentTypeClient.GetServerDocumentTypeList()[type.UserDocumentTypeOid]);
            // Ordered by role_number, the database gives the second role first, matching the order
            // in the editor.
            Assert.Equal(new object[] { second, role }, ClientFixture.Sql("select id_user_role from owner_signer where id_owner_document_type = @p0 order by role_number", type.Id));
            // The signer's role is allowed the type.
            Assert.Contains(UserClient.GetRoleDocumentTypesView(role), t => t.IdTypeDocument == type.Id);
        }

        [Fact]
        public void LogGridAndLivePanelShowChangesMadeElsewhere()
        {
            var log = f.Child<LogGridForm>("Журнал");
            // The first-entry session logs in as the anonymous user, and the journal grid shows
            // that entry.
            Assert.Contains(f.Rows<LogMagazineView>(log), m => m.Text == "Користувач 'Анонім' зайшов в систему");
            var roles = f.Child<UserRoleGridForm>("Ролі користувачів");

            // A change that comes from the server (as another client's would) reaches every open list by its callbacks.
            var role = NewRole("Аудитори", UserGroup.Auditor);
            f.Until(() => f.Rows<UserRoleView>(roles).Any(r => r.Id == role), "the role in the roles' grid");
            f.Until(() => f.Rows<LogMagazineView>(log).Any(m => m.Text == "Роль користувача 'Аудитори' додана"), "the journal entry in the log grid");
            f.Until(() => LogPanel().Contains("Роль користувача 'Аудитори' додана"), "the journal entry in the live panel");
        }

        [Fact]
        public void LogOptionsAreSavedOnTheServer()
        {
            var edit = f.Open<LogOptionsEdit>(f.MainMenu("Налаштування журналу"));
            // The label was filled when the dialog opened, before this query, so entries added in
            // between can make the database count larger; hence the check uses <= rather than
            // equality.
            var count = (long)ClientFixture.Sql("select count(*) from log_magazine").Single();
            Assert.Contains("Кількість записів в журналі: ", f.Do(() => Field<LabelControl>(edit, "labelLogSize").Text));
            // The text after the colon is the number; int.Parse accepts its leading space.
            Assert.True(int.Parse(f.Do(() => Field<LabelControl>(edit, "labelLogSize").Text).Split(':')[1]) <= count);
            f.Do(() =>
            {
                Field<SpinEdit>(edit, "spinLogMaxSize").Value = 5000;
                // Index 1 of the radio group is saved as LogCleanupMode 1, as checked below.
                Field<RadioGroup>(edit, "radioGroupLogClear").SelectedIndex = 1;
                edit.ButtonOK.PerformClick();
            });
            f.Until(() => !edit.Visible, "the dialog closed");
            var options = ServerOptionsClient.GetServerOptions();
            Assert.Equal(5000, options.MaxLogRecords);
            Assert.Equal(1, options.LogCleanupMode);
            // The option is also written to Options.xml in the server's folder, not only kept in
            // memory.
            Assert.Contains("<ServerOptions.MaxLogRecords value=\"5000\" />", File.ReadAllText(Path.Combine(f.Server.Folder, "Options.xml")));
        }

        [Fact]
        public void ClientOptionsAreSavedBesideTheProgram()
        {
            var edit = f.Open<OptionsEdit>(f.MainMenu("Клієнтські налаштування"));
            f.Do(() =>
            {
                Field<TextEdit>(edit, "teStyleName").Text = "Blue";
                // The colour button is found among the form's controls by name; its BackColor is
                // what is saved as the Sent colour.
                ClientFixture.Controls(edit).OfType<SimpleButton>().Single(b => b.Name == "btnSent").BackColor = System.Drawing.Color.Purple;
                edit.ButtonOK.PerformClick();
            });
            f.Until(() => !edit.Visible, "the dialog closed");
            // Loading the configuration again shows that the values were written out, not only
            // held by the open client.
            var options = ClientOptions.LoadConfig();
            Assert.Equal("Blue", options.StyleName);
            // Compared by ARGB, since a colour read back from the configuration may not equal the
            // named Color.Purple even when its components match.
            Assert.Equal(System.Drawing.Color.Purple.ToArgb(), options.Sent.ToArgb());
        }

        [Fact]
        public void AboutShowsTheClientsVersion()
        {
            var about = f.Open<AboutForm>(f.MainMenu("Про програму"));
            // The expected version is the ProductVersion of the main client assembly's file.
            var version = FileVersionInfo.GetVersionInfo(typeof(MainForm).Assembly.Location).ProductVersion;
            Assert.Contains("Версія: " + version, f.Do(() => string.Join(" ", ClientFixture.Controls(about).Select(c => c.Text))));
            // The dialog is closed through its accept button, and the wait below confirms it hid.
            f.Do(() => ((Button)about.AcceptButton).PerformClick());
            f.Until(() => !about.Visible, "About closed");
        }
    }
}
