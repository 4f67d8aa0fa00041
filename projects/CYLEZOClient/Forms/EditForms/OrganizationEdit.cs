/*
 * Adds or edits one organization along with its employee list, its identity certificate and a
 * separate encryption certificate. The constructor fills the editors from the organization view,
 * or starts them empty in add mode, and wires a grid context menu whose add and edit items open an
 * employee dialog that passes saved employees back through OnSaveBussinesObject. The fields
 * fileDocument, certForEncryption and keyIdentifier are the state shared by the certificate
 * loading, export, validation and closing handlers. When the form closes, an administrator's edits
 * are written into the organization, the employee list is checked, blocked users' sessions are
 * closed, and the save delegate decides whether the form may close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AppliedProtection;
using CmsFileFormat;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using Org.BouncyCastle.X509;
using CYLEZO.BussinesService;
using CYLEZO.Client.GridUtils;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using UserIUtils.Forms;
using UserIUtils.GridContextMenu;
using UserIUtils.Types;
using UserIUtils.UserControls;
using UserIUtils.Verified;

namespace CYLEZO.Client.Forms.EditForms
{
    /// <summary>
    /// Форма редагування-додавання організації
    /// </summary>
    public sealed class OrganizationEdit : BaseDialogForm
    {
        /// <summary>
        /// The view passed in by the caller. It is never replaced, and UserEditFormClosing writes
        /// the edited values straight into it, so the caller's object carries the changes.
        /// </summary>
        private readonly OrganizationView organization;
        /// <summary>
        /// Context menu for the employee grid, keyed by MenuItemAdd, MenuItemEdit and
        /// MenuItemDelete. It is created inside the components container, so Dispose releases it
        /// with the form.
        /// </summary>
        private readonly GridContextPopupMenu gridContextPopupMenu;
        // сертифікат організації
        private byte[] fileDocument;
        // ідентифікатор ключа організації
        private string keyIdentifier;
        // сертифікат для шифрування документів
        private byte[] certForEncryption;

        /// <summary>
        /// Designer-created controls. InitializeComponent builds and places all of them before the
        /// public constructor does its own setup.
        /// </summary>
        private OpenSaveFileButtonEdit beCertForEncryption;
        private LabelControl labelControl8;
        private ComboBoxEdit cmbTransportChannel;
        private LabelControl labelTransport;
        private AuthorTextEdit teEmail;
        private LabelControl labelEmail;
        private LabelControl labelControl6;
        private AuthorTextEdit teUID;
        private SimpleButton btnLoadCertFromCard;
        private PanelControl panelControl1;
        private LabelControl labelControl5;
        private OpenSaveFileButtonEdit beCertificate;
        private GroupControl groupControl1;
        private LabelControl labelControl4;
        private AuthorTextEdit teTown;
        private LabelControl labelControl3;
        private AuthorTextEdit teRegion;
        private LabelControl labelControl2;
        private AuthorTextEdit teCountry;
        private LabelControl labelControl1;
        private AuthorTextEdit teName;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private GridColumn gcName;
        private GridColumn gcPost;
        private GridColumn gcDepartament;
        private MemoEdit memoEdit1;
        private GridColumn gcIsBlocked;
        private GridColumn gcComment;
        private GridColumn gcUserRole;
        private LabelControl labelControl7;

        /// <summary>
        /// Null after the private constructor. The public constructor replaces it with a new
        /// Container before the context menu is created inside it.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Only builds the designer layout. The public constructor chains to it, so every control
        /// exists before any handler is attached.
        /// </summary>
        private OrganizationEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// mode decides how the editors are filled. employee is shown in edit mode and dropped in
        /// add mode. Any mode other than Add or Edit sets formNotMustVisible and returns before the
        /// certificate controls are told whether a document exists.
        /// </summary>
        public OrganizationEdit(ModeEditForm mode, OrganizationView organization, List<EmployeeView> employee) : this()
        {
            this.organization = organization;
            components = new Container();
            // Appends the mode's description to the designer title, separated by a colon and a
            // space.
            Text += ": " + mode.GetEnumDescription();

            // обмеження допустимих вхідних даних
            var dicInputData = new Dictionary<string, TextEdit>
            {
                { "Name", teName },
                { "Country", teCountry },
                { "Town", teTown },
                { "Region", teRegion },
                { "UID", teUID },
                { "Email", teEmail },
                { "Comment", memoEdit1 }
            };
            // The keys are property names of the organization view, each paired with the editor
            // that shows that property. The base helper uses this map to limit what each editor
            // accepts.
            SetInputControlsSize(this.organization, dicInputData);

            // The menu must exist before the key, mouse and leave handlers below are attached,
            // since each of them reads it.
            gridContextPopupMenu = new GridContextPopupMenu(components);
            gridContextPopupMenu.Popup += GridContextPopupMenuPopup;
            gridContextPopupMenu.ImageContextMenu = IconContextMenu;

            // дії при натисканні кнопок на формі
            gridControl1.KeyDown += GridControl1KeyDown;
            // дія при відпусканні клавіші мишки
            gridControl1.MouseClick += GridControl1MouseClick;
            //дія при втраті фокусу
            gridControl1.Leave += GridControl1Leave;

            // Each item is registered with a shortcut key. GridControl1KeyDown looks up the
            // pressed key in UsedShotCutKeys and runs the same action as the menu item.
            gridContextPopupMenu.AddGridContextItem(MenuItemAdd, "Додавання", MenuItemIcon.None, AddMenuItemClick,
                                                    new ContextBarShortCut(Keys.Insert, true));
            gridContextPopupMenu.AddGridContextItem(MenuItemEdit, "Редагування", MenuItemIcon.Edit, EditMenuItemClick,
                                                    new ContextBarShortCut(Keys.F4, true));
            gridContextPopupMenu.AddGridContextItem(MenuItemDelete, "Видалення", MenuItemIcon.Delete,
                                                    DeleteMenuItemClick, new ContextBarShortCut(Keys.Delete, true));
            // Edit is the command that a double click on the grid runs.
            gridContextPopupMenu.DefaultCommand = MenuItemEdit;
            // стиль гріда
            gridView1.SetDefaultStyleGridView();

            // події контрола для завантаження сертифікату
            beCertificate.QueryOfFile += BeCertificateQueryOfFile;
            beCertificate.ChoiceOfFiles += BeCertificateChoiceOfFiles;
            beCertificate.CanReloadFile += CanReloadFile;
            beCertificate.MaxSizeFile = 20480; // розмір сертифіката не може перевищувати 20 Кб

            //події контрола для вказання сертифікату для шифрування
            beCertForEncryption.QueryOfFile += BeCertForEncryptionQueryOfFile;
            beCertForEncryption.ChoiceOfFiles += BeCertForEncryptionChoiceOfFiles;
            beCertForEncryption.CanReloadFile += CanReloadCertForEncryption;
            beCertForEncryption.MaxSizeFile = 20480; // розмір сертифіката не може перевищувати 20 Кб

            // The combo lists the keys of the server's transport channel map in that map's order,
            // so the index chosen in add mode depends on that order.
            cmbTransportChannel.Properties.Items.AddRange(new List<string>(HighUsageServerVariable.TransportChannels.Keys));
            // Shows the passed list at once. Add mode replaces it below with a new empty list, so
            // new employees never join the caller's list.
            gridControl1.DataSource = employee;
            switch (mode)
            {
                case ModeEditForm.Add:
                    beCertificate.ButtonsMode = OpenSaveFileButtonEdit.ButtonsSet.OnlyFirst;
                    beCertForEncryption.ButtonsMode = OpenSaveFileButtonEdit.ButtonsSet.OnlyFirst;
                    // Empty arrays rather than null keep the Length checks in the export handlers
                    // and at the end of the constructor valid, and mark that nothing is stored
                    // yet.
                    fileDocument = new byte[0];
                    certForEncryption = new byte[0];
                    gridControl1.DataSource = new List<EmployeeView>();
                    // за замовчуванням обираємо транспортний канал MailQueue
                    cmbTransportChannel.SelectedIndex = 1;
                    break;
                // A chained assignment gives every editor the same flag, and the three certificate
                // controls the opposite one. An OrganizationAdministrator can edit everything. Any
                // other group gets read-only fields and disabled certificate loading.
                case ModeEditForm.Edit:
                    // заборона редагувати реквізити якщо організація не є цією
                    teName.Properties.ReadOnly =
                        teTown.Properties.ReadOnly =
                        teRegion.Properties.ReadOnly =
                        teCountry.Properties.ReadOnly =
                        teEmail.Properties.ReadOnly =
                        cmbTransportChannel.Properties.ReadOnly =
                        memoEdit1.Properties.ReadOnly =
                        teUID.Properties.ReadOnly = 
                        !HighUsageClientVariable.UserGroup.Equals(UserGroup.OrganizationAdministrator);
                    // заборона встановлювати сертифікат якщо це не організація
                    btnLoadCertFromCard.Enabled =
                        beCertificate.Enabled =
                        beCertForEncryption.Enabled = 
                        HighUsageClientVariable.UserGroup.Equals(UserGroup.OrganizationAdministrator);

                    // Values are copied from the view. The certificate arrays are shared rather
                    // than copied, so fileDocument and certForEncryption point at the view's own
                    // arrays until a new file replaces them.
                    teName.Text = organization.Name;
                    teTown.Text = organization.Town;
                    teRegion.Text = organization.Region;
                    teCountry.Text = organization.Country;
                    teEmail.Text = organization.Email;
                    cmbTransportChannel.Text = organization.TransportChannel;
                    memoEdit1.Text = organization.Comment;
                    fileDocument = organization.Certificate;
                    certForEncryption = organization.CertForEncryption;
                    // A null key identifier becomes an empty string. ValidateInputData skips the
                    // duplicate-key lookup for both null and empty.
                    keyIdentifier = string.IsNullOrEmpty(organization.IdKeyUsege)
                                        ? string.Empty
                                        : organization.IdKeyUsege;
                    teUID.Text = organization.UID;
                    break;
                default:
                    // formNotMustVisible tells the caller not to show the form. Returning here
                    // also leaves the byte arrays and the ExistDocument flags unset.
                    formNotMustVisible = true;
                    return;
            }
            // ExistDocument is true only for a non-empty array. For example, a null Certificate
            // from the view and the empty array of add mode both give false.
            beCertificate.ExistDocument = fileDocument != null && fileDocument.Length > 0;
            beCertForEncryption.ExistDocument = certForEncryption != null && certForEncryption.Length > 0;
        }

        /// <summary>
        /// події при виборі дій з переліку
        /// </summary>
        private void GridControl1KeyDown(object sender, KeyEventArgs e)
        {
            if (gridContextPopupMenu == null)
                return;

            // Only Alt alone or Control alone is ignored, because just those two exact modifier
            // values are compared. Shift with Insert, for example, still reaches the lookup.
            if (e.Modifiers == Keys.Alt || e.Modifiers == Keys.Control)
                return;
            if (!gridContextPopupMenu.UsedShotCutKeys.ContainsKey(e.KeyCode))
                return;

            // відмічаємо обраний пункт меню
            var key = gridContextPopupMenu.UsedShotCutKeys[e.KeyCode];
            // The key maps to the menu item's name, and that item's action runs directly, as if it
            // had been clicked in the menu.
            gridContextPopupMenu[key].ItemAction();
        }

        /// <summary>
        /// події при формуванні контекстного меню
        /// </summary>
        private void GridContextPopupMenuPopup(object sender, EventArgs e)
        {
            // Adding and deleting need an OrganizationAdministrator. Edit and delete also need at
            // least one row, so with an empty grid only Add can be enabled.
            gridContextPopupMenu[MenuItemAdd].Enabled = HighUsageClientVariable.UserGroup.Equals(UserGroup.OrganizationAdministrator);
            gridContextPopupMenu[MenuItemEdit].Enabled = gridView1.RowCount > 0;
            gridContextPopupMenu[MenuItemDelete].Enabled = gridView1.RowCount > 0 && HighUsageClientVariable.UserGroup.Equals(UserGroup.OrganizationAdministrator);
        }

        /// <summary>
        /// Дія при втраті фокусу
        /// </summary>
        private void GridControl1Leave(object sender, EventArgs e)
        {
            // Hides an open menu when focus leaves the grid, so the menu does not stay open over
            // other controls.
            if (gridContextPopupMenu.Opened)
                gridContextPopupMenu.HidePopup();
        }

        /// <summary>
        /// Дія при деактивації елемента
        /// </summary>
        private void OrganizationEditDeactivate(object sender, EventArgs e)
        {
            // Same as GridControl1Leave, but for the whole form losing activation, for example
            // when the user switches to another window.
            if (gridContextPopupMenu.Opened)
                gridContextPopupMenu.HidePopup();
        }

        /// <summary>
        /// Дія при клацанні над обраним елементом
        /// </summary>
        private void GridControl1MouseClick(object sender, MouseEventArgs e)
        {
            // Focus is taken first, so the grid's KeyDown shortcuts work after a click.
            if (!gridControl1.IsFocused)
                gridControl1.Focus();

            // A right click opens the menu at the cursor's screen position. Any other button
            // closes it.
            if (e.Button == MouseButtons.Right)
                gridContextPopupMenu.ShowPopup(Cursor.Position);
            else
                gridContextPopupMenu.HidePopup();
        }

        /// <summary>
        /// дія для визначення доступності завантаження файлу
        /// </summary>
        private bool CanReloadFile()
        {
            // якщо існує файл, то дати вибір про виконання завантаження
            if (fileDocument != null && fileDocument.Length > 0)
                return !(DevExpress.XtraEditors.XtraMessageBox.Show(
                    "У даної організації вже існує сертифікат.\n" + "Завантажити новий файл зверху?",
                    "Завантаження сертифіката",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Warning) == DialogResult.Cancel);
            // Without a stored certificate there is nothing to overwrite, so loading goes ahead
            // without asking. The method returns false only when a certificate is stored and the
            // user presses Cancel.
            return true;
        }

        /// <summary>
        /// дія для визначення доступності завантаження файлу
        /// </summary>
        private bool CanReloadCertForEncryption()
        {
            // якщо існує файл, то дати вибір про виконання завантаження
            if (certForEncryption != null && certForEncryption.Length > 0)
                return !(DevExpress.XtraEditors.XtraMessageBox.Show(
                    "Для даної організації вже зазначено сертифікат для шифрування.\n" + "Завантажити новий файл зверху?",
                    "Завантаження сертифіката",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Warning) == DialogResult.Cancel);
            // Same rule for the encryption certificate: false only when one is stored and the user
            // cancels.
            return true;
        }

        /// <summary>
        /// подія по завантаженню вихдно
        /// </summary>
        private void BeCertificateChoiceOfFiles(object sender, string fileName)
        {
            // certificate is assigned to fileDocument only after every step succeeds. A failed
            // load leaves the previous certificate and keyIdentifier in place.
            byte[] certificate;
            try
            {
                // отримуємо сертифікат
                certificate = beCertificate.Read(false);

                // check certificate
                try
                {
                    // The bytes read by the control carry a file name as well as the body, and
                    // only the body is verified. A FaultException<WarningException> from the
                    // server is shown as a warning and loading continues. Any other failure
                    // reaches the outer catch and rejects the file.
                    VerificationClient.VerifyCertificate(certificate.GetFileBodyFromContent(), true, DateTime.UtcNow);
                }
                catch (System.ServiceModel.FaultException<WarningException> warning)
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(
                        warning.Message, "Завантаження сертифіката", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // якщо це сертифікат, заповнити поля для вводу реквізитів
                var bcCertificate = X509CertificateUtils.CreateCertificateByArray(certificate.GetFileBodyFromContent());
                // A null from the parser skips both the offer to fill fields and the key
                // identifier update, yet the file is still kept as fileDocument.
                if (bcCertificate != null)
                {
                    // FillInormationAboutOrganization throws when a subject value is too long.
                    // That lands in the outer catch before keyIdentifier is read, so neither
                    // keyIdentifier nor fileDocument changes.
                    if (DevExpress.XtraEditors.XtraMessageBox.Show(
                        "Заповнити поля для вводу даними з сертифіката?", 
                        "Завантаження сертифіката",
                        MessageBoxButtons.OKCancel, 
                        MessageBoxIcon.Question) == DialogResult.OK)
                        FillInormationAboutOrganization(bcCertificate);

                    // This subject key identifier is the value ValidateInputData checks for
                    // uniqueness across organizations.
                    keyIdentifier = X509CertificateUtils.GetSubjectKeyIdentifier(bcCertificate).ToString();
                }
            }
            catch (Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(
                    "Помилка під час завантаження сертифіката:\n" + ex.Message,
                    "Завантаження сертифіката",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                // Marks the control as holding no document. fileDocument itself is left as it was.
                beCertificate.ExistDocument = false;
                return;
            }

            fileDocument = certificate;
        }

        /// <summary>
        /// подія по завантаженню сертифікату для шифрування
        /// </summary>
        private void BeCertForEncryptionChoiceOfFiles(object sender, string fileName)
        {
            byte[] certificate;
            try
            {
                // отримуємо сертифікат
                certificate = beCertForEncryption.Read(false);

                // check certificate
                try
                {
                    // Same server check and warning handling as for the identity certificate. The
                    // parse that follows keeps no result, but it runs inside the try, so a parsing
                    // exception rejects the file through the catch.
                    VerificationClient.VerifyCertificate(certificate.GetFileBodyFromContent(), true, DateTime.UtcNow);
                }
                catch (System.ServiceModel.FaultException<WarningException> warning)
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(
                        warning.Message, "Завантаження сертифіката", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // розбір сертифіката
                X509CertificateUtils.CreateCertificateByArray(certificate.GetFileBodyFromContent());
            }
            catch (Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(
                    "Помилка під час завантаження сертифіката:\n" + ex.Message,
                    "Завантаження сертифіката",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                beCertForEncryption.ExistDocument = false;
                return;
            }

            // Reached only if reading, checking and parsing all succeeded. Unlike the identity
            // certificate, no key identifier or field values are taken from this one.
            certForEncryption = certificate;
        }

        /// <summary>
        /// подія по вигрузці
        /// </summary>
        private void BeCertificateQueryOfFile(object sender, QueryOfFileEventArgs queryArg)
        {
            // An empty array means nothing has been loaded or stored, so export is refused with an
            // error message instead of a stream.
            if (fileDocument.Length == 0)
                queryArg.ErrorMessage = "Неможливо вивантажити сертифікат. Сертифікат повинен бути попередньо збережений.";

            else
            {
                // The stored array holds both the file name and the certificate body. Export
                // streams only the body and takes the file name from the same array.
                queryArg.FileContentStream = new MemoryStream(fileDocument.GetFileBodyFromContent());
                queryArg.FileName = fileDocument.GetFileNameFromContent();
                // The save dialog filter lists .crt, .cer and .der, then all files, as pairs of
                // description and pattern.
                beCertificate.Filter = "*.crt|*.crt|*.cer|*.cer|*.der|*.der|*.*|*.*";
            }
        }

        /// <summary>
        /// подія по вигрузці
        /// </summary>
        private void BeCertForEncryptionQueryOfFile(object sender, QueryOfFileEventArgs queryArg)
        {
            // Same refusal as for the identity certificate when no encryption certificate is held.
            if (certForEncryption.Length == 0)
                queryArg.ErrorMessage =
                    "Неможливо вивантажити сертифікат. Сертифікат повинен бути попередньо збережений.";

            else
            {
                queryArg.FileContentStream = new MemoryStream(certForEncryption.GetFileBodyFromContent());
                queryArg.FileName = certForEncryption.GetFileNameFromContent();
                beCertForEncryption.Filter = "*.crt|*.crt|*.cer|*.cer|*.der|*.der|*.*|*.*";
            }
        }
        
        #region Робота з меню Grid-а

        /// <summary>
        /// викликає додавання співробітника
        /// </summary>
        private void AddMenuItemClick()
        {
            // A new employee goes to EmployeeEdit with OnSaveBussinesObject as its save callback,
            // so a saved employee is appended to this grid's list.
            var employee = new EmployeeView();
            using (var form = new EmployeeEdit(ModeEditForm.Add, employee))
            {
                form.SaveObjectDelegate = OnSaveBussinesObject;
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Виконує редагування співробітника
        /// </summary>
        private void EditMenuItemClick()
        {
            // Works on the focused row. With no row focused the cast yields null and nothing
            // opens.
            var employee = gridView1.GetFocusedRow() as EmployeeView;
            if (employee == null)
                return;

            // The same instance is edited in place and is already in the list, so
            // OnSaveBussinesObject does not add it a second time.
            using (var form = new EmployeeEdit(ModeEditForm.Edit, employee))
            {
                form.SaveObjectDelegate = OnSaveBussinesObject;
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Виконує видалення співробітників
        /// </summary>
        private void DeleteMenuItemClick()
        {
            // Runs once per row chosen for deletion, and returning false keeps that row. Rows with
            // incoming log entries need a second confirmation. Rows whose user has an open
            // session, or whose session check fails, are never removed.
            Func<EmployeeView, bool> actionOnDeleteRow = employee =>
            {
                if (LogClient.ExistLogMessages(employee.Id, TypeLogMessage.Incoming))
                {
                    if (DevExpress.XtraEditors.XtraMessageBox.Show("В журналі повідомлень існують посилання на вказаного співробітника.\n" +
                                        "При видаленні співробітника буде втрачено можливість ідентифікувати автора записів журналу.\n" +
                                        "Ви дійсно бажаєте видалити співробітника?",
                                        "Видалення співробітника",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question) == DialogResult.No)
                        return false;
                }
                // перевіряємо чи є даний користувач в тимчасових таблицях серверу
                try
                {
                    // The server is asked only after the log check passes. An exception from this
                    // call is shown and blocks deleting that row.
                    if (VerificationClient.UserHasActiveSession(employee.Id))
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show(string.Format("Неможливо видалити користувача '{0}': він має відкриту сесію в системі", employee.Name),
                                                                    "Видалення співробітника",
                                                                    MessageBoxButtons.OK,
                                                                    MessageBoxIcon.Error);
                        return false;
                    }
                }
                catch(Exception exc)
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(exc.Message, "Видалення співробітника", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                return true;
            };

            // string.Format fills only the outer placeholder. The inner '{0}' stays in the
            // single-row question as a placeholder for DeleteRowsFromGrid, and the plural text
            // serves several rows.
            DeleteRowsFromGrid(gridControl1,
                               string.Format("Ви дійсно бажаєте видалити {0}?", "співробітника '{0}'"),
                               string.Format("Ви дійсно бажаєте видалити {0}?", "співробітників"),
                               "Видалення співробітників",
                               actionOnDeleteRow);
        }
        #endregion

        /// <summary>
        /// Перевірка вхідних даних
        /// </summary>
        protected override void ValidateInputData()
        {
            // Checks run in a fixed order and stop at the first failure, each naming the editor to
            // highlight: name present, name unique, key identifier unique, UID present, UID
            // unique, e-mail for smtp, then e-mail format.
            if (string.IsNullOrEmpty(teName.Text))
                throw new InputControlDataException("Необхідно вказати назву Організації", teName);

            // A non-null result from this lookup, or from the key and UID lookups below, means the
            // value is already held by another organization.
            if (UserClient.ExistOrganizationByName(teName.Text, organization.Id))
                throw new InputControlDataException(string.Format("Вже існує організація з назвою '{0}'", teName.Text),
                    teName);

            // An empty key identifier, as in add mode before any certificate is loaded, skips the
            // lookup entirely.
            if (!string.IsNullOrEmpty(keyIdentifier))
            {
                // The catch also receives the duplicate-key exception thrown just above. It
                // rethrows it as a new InputControlDataException with the same message, bound to
                // beCertificate. A server error ends the same way, carrying its own message.
                try
                {
                    var orgWithCertByKeyId = UserClient.GetOrganizationBySubjectKeyIdentifier(keyIdentifier, organization.Id);
                    if (orgWithCertByKeyId != null)
                        throw new InputControlDataException(string.Format("Організація '{0}' вже має сертифікат з ідентифікатором ключа '{1}'", orgWithCertByKeyId.Name, orgWithCertByKeyId.IdKeyUsege),
                                                                            beCertificate);
                }
                catch(Exception exc)
                {
                    throw new InputControlDataException(exc.Message, beCertificate, exc);
                }
            }

            // The UID must be filled in whether or not a certificate was loaded.
            if (string.IsNullOrEmpty(teUID.Text))
                throw new InputControlDataException("Необхідно вказати ідентифікатор організації", teUID);

            // As with the key lookup, both the duplicate-UID exception and any server error leave
            // through the catch, bound to teUID.
            try
            {
                var presentOrgUID = UserClient.GetOrganizationByUID(teUID.Text, organization.Id);
                if (presentOrgUID != null)
                    throw new InputControlDataException(string.Format("Вже існує організація з ідентифікатором '{0}'", teUID.Text), teUID);
            }
            catch (Exception exc)
            {
                throw new InputControlDataException(exc.Message, teUID, exc);
            }

            // The smtp test ignores case, so 'SMTP' also requires an e-mail address. Other
            // channels allow the address to stay empty.
            if (cmbTransportChannel.Text.Equals("smtp", StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(teEmail.Text))
                throw new InputControlDataException("При використанні транспортного каналу 'smtp' необхідно вказати адресу електронної пошти організації", teEmail);

            if (DataTypesVerification.ValidateUserEmail(teEmail.Text))
                throw new InputControlDataException("Адреса електронної пошти організації має невірний формат", teEmail);
        }

        /// <summary>
        /// реалізує перевірку коректності вводу даних
        /// </summary>
        private bool OrganizationValidation(List<EmployeeView> employeeViews)
        {
            // якщо немає жодної організації і всі співробітники з групи "Підписант"
            if (!UserClient.GetOrganizationList(true).Any() && employeeViews.All(empl => empl.Group.Equals(UserGroup.Signatory)))
                throw new Exception("Необхідно додати хоча б одного співробітника, який не входить до групи 'Підписант', оскільки не існує жодної організації, яка має співробітників");

            // правило контроля існування підписантів
            if (employeeViews.Count == 0)
                return false;

            // співробітник з групи "Підписант" зв'язаний зі співробітником інших груп
            if (employeeViews.Any(empl => !empl.Group.Equals(UserGroup.Signatory)) &&
                employeeViews.Any(empl => empl.Group.Equals(UserGroup.Signatory)))
                throw new Exception("Неможливо додати співробітників групи 'Підписант' разом із співробітниками інших груп");

            // організація зі співробітниками не може бути отримувачем в документах
            if ((organization.Id > 0 && employeeViews.All(empl => !empl.Group.Equals(UserGroup.Signatory)) &&
                 DocumentCardClient.ExistDocumentCardsByTarget(organization.Id)))
                throw new Exception("Неможливо додати співробітника до організації, оскільки вона є отримувачем в деяких документах");

            // при додаванні співробітників повинен бути адмін
            if (employeeViews.All(empl => !empl.Group.Equals(UserGroup.OrganizationAdministrator) && !empl.Group.Equals(UserGroup.Signatory)))
                throw new Exception("Серед співробітників організації має бути хоча б один користувач групи 'Адміністратор'");

            // у співробітників а центральній базі повинні бути унікальними ідентифікатори ключа
            if (employeeViews.Where(emp => !string.IsNullOrEmpty(emp.IdKeyUsege)).GroupBy(emp => emp.IdKeyUsege).Any(elem => elem.Count() > 1))
                throw new Exception("Неможливо додати співробітників, сертифікати яких мають однакові ідентифікатори ключа");

            // The rules before this line run in order. With no organisation that has employees
            // yet, an all-Signatory list is refused, and so is an empty list, since All is true on
            // an empty list. Only after that does an empty list return false. A list may not mix
            // Signatories with other groups. A non-Signatory staff may not be added to an existing
            // organisation (Id > 0) that is a target of document cards. A non-Signatory staff
            // needs at least one OrganizationAdministrator. IdKeyUsege values must be distinct
            // among employees that have a certificate.
            return employeeViews.Any(empl => !empl.Group.Equals(UserGroup.Signatory));
        }

        /// <summary>
        /// заповнення реквізітів організації
        /// </summary>
        private void FillInormationAboutOrganization(X509Certificate certificate)
        {
            // Takes the subject's country, common name, region, locality, e-mail and UID. All six
            // lengths are checked against the editors' MaxLength before any editor is written, so
            // a value that is too long throws with no field changed.
            var subjetInfo = new Subject(certificate.SubjectDN);

            #region check fields length

            if (subjetInfo.SubjectCountryName.Length > teCountry.Properties.MaxLength)
                throw new Exception(
                    string.Format("Довжина поля '{0}' не може перевищувати {1} символів", "Держава", teCountry.Properties.MaxLength));
            if (subjetInfo.SubjectCommonName.Length > teName.Properties.MaxLength)
                throw new Exception(
                    string.Format("Довжина поля '{0}' не може перевищувати {1} символів", "Назва", teName.Properties.MaxLength));
            if (subjetInfo.SubjectStateOrProvinceName.Length > teRegion.Properties.MaxLength)
                throw new Exception(
                    string.Format("Довжина поля '{0}' не може перевищувати {1} символів", "Область", teRegion.Properties.MaxLength));
            if (subjetInfo.SubjectLocalityName.Length > teTown.Properties.MaxLength)
                throw new Exception(
                    string.Format("Довжина поля '{0}' не може перевищувати {1} символів", "Місто", teTown.Properties.MaxLength));
            if (subjetInfo.SubjectEMail.Length > teEmail.Properties.MaxLength)
                throw new Exception(
                    string.Format("Довжина поля '{0}' не може перевищувати {1} символів", "Електронна пошта", teEmail.Properties.MaxLength));
            if (Subject.GetSubjectUID(certificate.SubjectDN).Length > teUID.Properties.MaxLength)
                throw new Exception(
                    string.Format("Довжина поля '{0}' не може перевищувати {1} символів", "Ідентифікатор", teUID.Properties.MaxLength));

            #endregion
            teCountry.Text = subjetInfo.SubjectCountryName;
            teName.Text = subjetInfo.SubjectCommonName;
            teRegion.Text = subjetInfo.SubjectStateOrProvinceName;
            teTown.Text = subjetInfo.SubjectLocalityName;
            teEmail.Text = subjetInfo.SubjectEMail;
            teUID.Text = Subject.GetSubjectUID(certificate.SubjectDN);
        }

        /// <summary>
        /// Збереження даних в бізнес-об'єкт після успішної валідації даних 
        /// </summary>
        protected override bool OnSaveBussinesObject(params object[] savedobject)
        {
            // для додавання співробітниі під час роботи з гріда організації
            // додаємо співробітника до кола тих котрі вже додавались
            if ((gridControl1.DataSource is List<EmployeeView>) && (savedobject[0] is EmployeeView))
            {
                // Only a List<EmployeeView> grid source and an EmployeeView argument are handled.
                // Anything else is ignored and success is still reported.
                var employees = gridControl1.DataSource as List<EmployeeView>;
                var employee = savedobject[0] as EmployeeView;
                // Contains stops an edited employee, already in the list, from being added twice.
                // BeginDataUpdate and EndDataUpdate make the grid refresh once after the list
                // changes.
                if (!employees.Contains(employee))
                {
                    gridView1.BeginDataUpdate();
                    employees.Add(employee);
                    gridView1.EndDataUpdate();
                }
            }
            // Always true, so the employee dialog never sees a failed save from here.
            return true;
        }

        /// <summary>
        /// події перед закриттям форми
        /// </summary>
        private void UserEditFormClosing(object sender, FormClosingEventArgs e)
        {
            // Nothing is done if another handler has already cancelled the close or the form is
            // closing without saving.
            if (e.Cancel || closeWithoutSave)
                return;

            // заповнюємо дані стосовно компоненті
            if (!HighUsageClientVariable.UserGroup.Equals(UserGroup.OrganizationAdministrator))
                return;

            // A group other than OrganizationAdministrator returns above without copying or
            // saving, matching the read-only editors in edit mode. A grid source that is not a
            // List<EmployeeView> also skips saving.
            var employees = gridControl1.DataSource as List<EmployeeView>;
            if (employees == null)
                return;

            // The view is filled before validation, so if the close is cancelled later, these new
            // values stay in the caller's object while the form remains open.
            organization.Name = teName.Text;
            organization.Comment = memoEdit1.Text;
            organization.Country = teCountry.Text;
            organization.Region = teRegion.Text;
            organization.Town = teTown.Text;
            organization.Email = teEmail.Text;
            organization.TransportChannel = cmbTransportChannel.Text;
            organization.Certificate = fileDocument;
            organization.CertForEncryption = certForEncryption;
            organization.IdKeyUsege = keyIdentifier;
            organization.UID = teUID.Text;
            // Set to local time on every save, edits included.
            organization.DateAndTimeCreation = DateTime.Now;

            #region перевірка коректності вводу даних по співробітниках із організації 

            // The result becomes IsOwner: true when any employee is outside the Signatory group.
            // With organizations already present, two Signatories give false. A lone administrator
            // gives true unless documents target this saved organization. A mix of an
            // administrator and a Signatory throws. Each exception is shown as a warning and keeps
            // the form open.
            try
            {
                // визачення чи є дана організація отримувачем
                organization.IsOwner = OrganizationValidation(employees);
            }
            catch (Exception exc)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(
                    exc.Message, "Збереження організації", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
                return;
            }

            #region контроль блокування сертифікатів

            try
            {
                // Each blocked employee with an open session gets a warning, and their session is
                // closed. A server error stops the loop, is shown and keeps the form open, while
                // sessions closed before it stay closed.
                foreach (EmployeeView employee in employees)
                {
                    if (employee.IsBlocked && VerificationClient.UserHasActiveSession(employee.Id))
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show("Сертифікат користувача було заблоковано",
                                                            "Блокування сертифіката",
                                                            MessageBoxButtons.OK,
                                                            MessageBoxIcon.Warning);

                        VerificationClient.CloseSessionWithClientApplication(employee.Id);
                    }
                }
            }
            catch (Exception exc)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(exc.Message, "Блокування користувачів", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
                return;
            }


            #endregion

            #endregion
            // The form closes only if the caller's save delegate returns true for the organization
            // and its employee list.
            e.Cancel = !_saveObjectDelegate(organization, employees);
        }

        /// <summary>
        /// задання параметрів для завантаження сертифікату
        /// </summary>
        private void BtnLoadCertFromCardClick(object sender, EventArgs e)
        {
            // The card dialog gets a fresh BarManager. If the dialog reports that it must not be
            // shown, nothing is loaded.
            using (var form = new GridForms.CertificateListFromActiveCard(new BarManager()))
            {
                if (form.FormNotMustVisible)
                    return;
                form.ShowDialog();
                // On OK, the chosen certificate's body and file name are handed to beCertificate.
                if (form.DialogResult == DialogResult.OK)
                    beCertificate.LoadFileFromWithout(new MemoryStream(form.CertificateBody), form.CertificateFileName);
            }
        }

        private void GridControl1DoubleClick(object sender, EventArgs e)
        {
            // Runs the default command, Edit, for the focused row.
            gridContextPopupMenu[gridContextPopupMenu.DefaultCommand].ItemAction();
        }

        private void CmbTransportChannelSelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the smtp channel, in any letter case, enables the e-mail editor, matching the
            // e-mail rule in ValidateInputData.
            teEmail.Enabled = cmbTransportChannel.Text.Equals("smtp", StringComparison.OrdinalIgnoreCase);
        }

        protected override void Dispose(bool disposing)
        {
            // components also owns the context menu created in the constructor.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout: a top panel with the name, certificate, address, UID,
        /// e-mail, transport channel, encryption certificate and comment editors, and the employee
        /// grid filling the rest. Handlers for the channel combo, card button, grid double click,
        /// form deactivation and closing are attached here. The others are attached in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.beCertForEncryption = new UserIUtils.UserControls.OpenSaveFileButtonEdit();
            this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
            this.labelTransport = new DevExpress.XtraEditors.LabelControl();
            this.cmbTransportChannel = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelEmail = new DevExpress.XtraEditors.LabelControl();
            this.teEmail = new UserIUtils.UserControls.AuthorTextEdit();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.teUID = new UserIUtils.UserControls.AuthorTextEdit();
            this.btnLoadCertFromCard = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.memoEdit1 = new DevExpress.XtraEditors.MemoEdit();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.beCertificate = new UserIUtils.UserControls.OpenSaveFileButtonEdit();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.teTown = new UserIUtils.UserControls.AuthorTextEdit();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.teRegion = new UserIUtils.UserControls.AuthorTextEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.teCountry = new UserIUtils.UserControls.AuthorTextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.teName = new UserIUtils.UserControls.AuthorTextEdit();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcPost = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcDepartament = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcIsBlocked = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcComment = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcUserRole = new DevExpress.XtraGrid.Columns.GridColumn();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTransportChannel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teEmail.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teUID.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoEdit1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.teTown.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teRegion.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teCountry.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.panelControl1.Appearance.Options.UseBackColor = true;
            this.panelControl1.Controls.Add(this.beCertForEncryption);
            this.panelControl1.Controls.Add(this.labelControl8);
            this.panelControl1.Controls.Add(this.labelTransport);
            this.panelControl1.Controls.Add(this.cmbTransportChannel);
            this.panelControl1.Controls.Add(this.labelEmail);
            this.panelControl1.Controls.Add(this.teEmail);
            this.panelControl1.Controls.Add(this.labelControl6);
            this.panelControl1.Controls.Add(this.teUID);
            this.panelControl1.Controls.Add(this.btnLoadCertFromCard);
            this.panelControl1.Controls.Add(this.labelControl7);
            this.panelControl1.Controls.Add(this.memoEdit1);
            this.panelControl1.Controls.Add(this.labelControl5);
            this.panelControl1.Controls.Add(this.beCertificate);
            this.panelControl1.Controls.Add(this.groupControl1);
            this.panelControl1.Controls.Add(this.labelControl1);
            this.panelControl1.Controls.Add(this.teName);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(776, 179);
            this.panelControl1.TabIndex = 2;
            // 
            // beCertForEncryption
            // 
            this.beCertForEncryption.BorderStyleEx = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.beCertForEncryption.ExistDocument = false;
            this.beCertForEncryption.Filter = null;
            this.beCertForEncryption.InitialDirectory = "";
            this.beCertForEncryption.Location = new System.Drawing.Point(546, 84);
            this.beCertForEncryption.Margin = new System.Windows.Forms.Padding(0);
            this.beCertForEncryption.MultiSelect = false;
            this.beCertForEncryption.Name = "beCertForEncryption";
            this.beCertForEncryption.Size = new System.Drawing.Size(218, 20);
            this.beCertForEncryption.TabIndex = 25;
            // 
            // labelControl8
            // 
            this.labelControl8.Location = new System.Drawing.Point(395, 87);
            this.labelControl8.Name = "labelControl8";
            this.labelControl8.Size = new System.Drawing.Size(148, 13);
            this.labelControl8.TabIndex = 24;
            this.labelControl8.Text = "Сертифікат для шифрування";
            // 
            // labelTransport
            // 
            this.labelTransport.Location = new System.Drawing.Point(395, 63);
            this.labelTransport.Name = "labelTransport";
            this.labelTransport.Size = new System.Drawing.Size(123, 13);
            this.labelTransport.TabIndex = 23;
            this.labelTransport.Text = "Канал транспортування";
            // 
            // cmbTransportChannel
            // 
            this.cmbTransportChannel.Location = new System.Drawing.Point(546, 60);
            this.cmbTransportChannel.Name = "cmbTransportChannel";
            this.cmbTransportChannel.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbTransportChannel.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbTransportChannel.Size = new System.Drawing.Size(218, 20);
            this.cmbTransportChannel.TabIndex = 8;
            this.cmbTransportChannel.SelectedIndexChanged += new System.EventHandler(this.CmbTransportChannelSelectedIndexChanged);
            // 
            // labelEmail
            // 
            this.labelEmail.Location = new System.Drawing.Point(395, 40);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Size = new System.Drawing.Size(95, 13);
            this.labelEmail.TabIndex = 21;
            this.labelEmail.Text = "Електронна пошта";
            // 
            // teEmail
            // 
            this.teEmail.EditValue = "";
            this.teEmail.Location = new System.Drawing.Point(546, 36);
            this.teEmail.Name = "teEmail";
            this.teEmail.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teEmail.Size = new System.Drawing.Size(218, 20);
            this.teEmail.TabIndex = 7;
            this.teEmail.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teEmail.ValidInNull = false;
            // 
            // labelControl6
            // 
            this.labelControl6.Location = new System.Drawing.Point(395, 15);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(75, 13);
            this.labelControl6.TabIndex = 20;
            this.labelControl6.Text = "Ідентифікатор";
            // 
            // teUID
            // 
            this.teUID.EditValue = "";
            this.teUID.Location = new System.Drawing.Point(546, 12);
            this.teUID.Name = "teUID";
            this.teUID.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teUID.Size = new System.Drawing.Size(218, 20);
            this.teUID.TabIndex = 6;
            this.teUID.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teUID.ValidInNull = false;
            // 
            // btnLoadCertFromCard
            // 
            this.btnLoadCertFromCard.Location = new System.Drawing.Point(352, 36);
            this.btnLoadCertFromCard.Name = "btnLoadCertFromCard";
            this.btnLoadCertFromCard.Size = new System.Drawing.Size(20, 21);
            this.btnLoadCertFromCard.TabIndex = 18;
            this.btnLoadCertFromCard.TabStop = false;
            this.btnLoadCertFromCard.Text = "...";
            this.btnLoadCertFromCard.ToolTip = "Завантажити сертифікат з НКІ";
            this.btnLoadCertFromCard.Click += new System.EventHandler(this.BtnLoadCertFromCardClick);
            // 
            // labelControl7
            // 
            this.labelControl7.Location = new System.Drawing.Point(395, 113);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(114, 13);
            this.labelControl7.TabIndex = 17;
            this.labelControl7.Text = "Додаткова інформація";
            // 
            // memoEdit1
            // 
            this.memoEdit1.Location = new System.Drawing.Point(395, 132);
            this.memoEdit1.Name = "memoEdit1";
            this.memoEdit1.Size = new System.Drawing.Size(369, 41);
            this.memoEdit1.TabIndex = 9;
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(12, 40);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(59, 13);
            this.labelControl5.TabIndex = 12;
            this.labelControl5.Text = "Сертифікат";
            // 
            // beCertificate
            // 
            this.beCertificate.BorderStyleEx = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.beCertificate.ExistDocument = false;
            this.beCertificate.Filter = null;
            this.beCertificate.InitialDirectory = "";
            this.beCertificate.Location = new System.Drawing.Point(74, 36);
            this.beCertificate.Margin = new System.Windows.Forms.Padding(0);
            this.beCertificate.MultiSelect = false;
            this.beCertificate.Name = "beCertificate";
            this.beCertificate.Size = new System.Drawing.Size(275, 20);
            this.beCertificate.TabIndex = 1;
            // 
            // groupControl1
            // 
            this.groupControl1.Controls.Add(this.labelControl4);
            this.groupControl1.Controls.Add(this.teTown);
            this.groupControl1.Controls.Add(this.labelControl3);
            this.groupControl1.Controls.Add(this.teRegion);
            this.groupControl1.Controls.Add(this.labelControl2);
            this.groupControl1.Controls.Add(this.teCountry);
            this.groupControl1.Location = new System.Drawing.Point(12, 72);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(360, 101);
            this.groupControl1.TabIndex = 2;
            this.groupControl1.Text = "Адресні дані";
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(5, 82);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(27, 13);
            this.labelControl4.TabIndex = 7;
            this.labelControl4.Text = "Місто";
            // 
            // teTown
            // 
            this.teTown.EditValue = "";
            this.teTown.Location = new System.Drawing.Point(62, 75);
            this.teTown.Name = "teTown";
            this.teTown.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teTown.Size = new System.Drawing.Size(293, 20);
            this.teTown.TabIndex = 5;
            this.teTown.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teTown.ValidInNull = false;
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(5, 56);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(43, 13);
            this.labelControl3.TabIndex = 5;
            this.labelControl3.Text = "Область";
            // 
            // teRegion
            // 
            this.teRegion.EditValue = "";
            this.teRegion.Location = new System.Drawing.Point(62, 49);
            this.teRegion.Name = "teRegion";
            this.teRegion.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teRegion.Size = new System.Drawing.Size(293, 20);
            this.teRegion.TabIndex = 4;
            this.teRegion.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teRegion.ValidInNull = false;
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(5, 30);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(46, 13);
            this.labelControl2.TabIndex = 3;
            this.labelControl2.Text = "Держава";
            // 
            // teCountry
            // 
            this.teCountry.EditValue = "";
            this.teCountry.Location = new System.Drawing.Point(62, 23);
            this.teCountry.Name = "teCountry";
            this.teCountry.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teCountry.Size = new System.Drawing.Size(293, 20);
            this.teCountry.TabIndex = 3;
            this.teCountry.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teCountry.ValidInNull = false;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(12, 15);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(30, 13);
            this.labelControl1.TabIndex = 9;
            this.labelControl1.Text = "Назва";
            // 
            // teName
            // 
            this.teName.EditValue = "";
            this.teName.Location = new System.Drawing.Point(74, 12);
            this.teName.Name = "teName";
            this.teName.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teName.Size = new System.Drawing.Size(298, 20);
            this.teName.TabIndex = 0;
            this.teName.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teName.ValidInNull = false;
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 179);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(776, 238);
            this.gridControl1.TabIndex = 8;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            this.gridControl1.DoubleClick += new System.EventHandler(this.GridControl1DoubleClick);
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcName,
            this.gcPost,
            this.gcDepartament,
            this.gcIsBlocked,
            this.gcComment,
            this.gcUserRole});
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView1.OptionsView.EnableAppearanceOddRow = true;
            // 
            // gcName
            // 
            this.gcName.Caption = "П.І.Б.";
            this.gcName.FieldName = "Name";
            this.gcName.Name = "gcName";
            this.gcName.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Custom, "Name", "Всього")});
            this.gcName.Visible = true;
            this.gcName.VisibleIndex = 0;
            this.gcName.Width = 117;
            // 
            // gcPost
            // 
            this.gcPost.Caption = "Посада";
            this.gcPost.FieldName = "Post";
            this.gcPost.Name = "gcPost";
            this.gcPost.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Count)});
            this.gcPost.Visible = true;
            this.gcPost.VisibleIndex = 1;
            this.gcPost.Width = 117;
            // 
            // gcDepartament
            // 
            this.gcDepartament.Caption = "Підрозділ";
            this.gcDepartament.FieldName = "Departament";
            this.gcDepartament.Name = "gcDepartament";
            this.gcDepartament.Visible = true;
            this.gcDepartament.VisibleIndex = 2;
            this.gcDepartament.Width = 117;
            // 
            // gcIsBlocked
            // 
            this.gcIsBlocked.Caption = "Заблокований";
            this.gcIsBlocked.FieldName = "IsBlocked";
            this.gcIsBlocked.Name = "gcIsBlocked";
            this.gcIsBlocked.Visible = true;
            this.gcIsBlocked.VisibleIndex = 3;
            this.gcIsBlocked.Width = 117;
            // 
            // gcComment
            // 
            this.gcComment.Caption = "Додаткова інформація";
            this.gcComment.FieldName = "Comment";
            this.gcComment.Name = "gcComment";
            this.gcComment.Visible = true;
            this.gcComment.VisibleIndex = 4;
            this.gcComment.Width = 141;
            // 
            // gcUserRole
            // 
            this.gcUserRole.Caption = "Роль";
            this.gcUserRole.FieldName = "RoleName";
            this.gcUserRole.Name = "gcUserRole";
            this.gcUserRole.Visible = true;
            this.gcUserRole.VisibleIndex = 5;
            this.gcUserRole.Width = 95;
            // 
            // OrganizationEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(776, 463);
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.panelControl1);
            this.Name = "OrganizationEdit";
            this.Text = "Організація";
            this.Deactivate += new System.EventHandler(this.OrganizationEditDeactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UserEditFormClosing);
            this.Controls.SetChildIndex(this.panelControl1, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTransportChannel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teEmail.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teUID.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoEdit1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.teTown.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teRegion.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teCountry.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
