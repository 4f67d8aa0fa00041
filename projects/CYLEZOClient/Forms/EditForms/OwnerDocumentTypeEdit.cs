/*
 * Edits one owner document type together with the ordered list of roles that must sign documents
 * of that type. The constructor keeps a field-by-field snapshot of the incoming signers, loads the
 * server's list of system document types into the combo box and, in Edit mode, fills every control
 * from the edited object. The signer grid is driven by a context menu, hot keys and double-click,
 * which open OwnerSignerEdit dialogs; those dialogs report back through OnSaveBussinesObject,
 * which appends new signers to the grid's list. On closing, the handler compares the grid against
 * the snapshot, checks role rules against the server, asks before signatures are reset, copies the
 * controls into the object and passes it to the save delegate, whose result decides whether the
 * form closes.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CYLEZO.Client.GridUtils;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using TextEdit = DevExpress.XtraEditors.TextEdit;
using UserControl = System.Windows.Forms.UserControl;
using UserIUtils.Forms;
using UserIUtils.GridContextMenu;
using UserIUtils.UserControls;
using UserIUtils.Verified;

#endregion

namespace CYLEZO.Client.Forms.EditForms
{
    /// <summary>
    /// Форма для редагування типу документа
    /// </summary>
    public sealed partial class OwnerDocumentTypeEdit : BaseDialogForm
    {
        #region Fields

        /// <summary>
        /// Тип документа, що редагується
        /// </summary>
        private readonly OwnerDocumentTypeView ownerDocumentType;

        /// <summary>
        /// Перелік формуємих повідомлень на підпис
        /// </summary>
        private readonly Dictionary<string, string> documentSystemType = new Dictionary<string, string>();

        /// <summary>
        /// Контекстне меню грида
        /// </summary>
        private readonly GridContextPopupMenu gridContextPopupMenu;

        /// <summary>
        /// Колекція ролей, що мають підписувати документ з вибраним типом
        /// </summary>
        private readonly List<OwnerSignerView> ownerSignerViewsOriginal;

        /// <summary>
        /// Ознака зміни типу документа, для видалення поточних підписів документів
        /// </summary>
        private bool ownerDocumentTypeIsChanged;
        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор без параметрів
        /// </summary>
        private OwnerDocumentTypeEdit()
        {
            // The public constructor chains here through this(), so every control exists before it
            // touches any of them.
            InitializeComponent();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mode">Режим роботи форми</param>
        /// <param name="ownerDocumentType">Тип документа, що редагується</param>
        /// <param name="ownerSignerViews">Колекція ролей, що мають підписувати документ з вибраним типом</param>
        public OwnerDocumentTypeEdit(ModeEditForm mode, OwnerDocumentTypeView ownerDocumentType, IEnumerable<OwnerSignerView> ownerSignerViews)
            : this()
        {
            // This must be assigned before SetSizeToInputControl runs below, because that method
            // passes this object on.
            this.ownerDocumentType = ownerDocumentType;
            // Each signer is copied into a new object, while in Edit mode the grid binds to the
            // caller's own objects. Edits made in the grid therefore never reach this snapshot,
            // which the closing handler uses to detect changes.
            ownerSignerViewsOriginal = new List<OwnerSignerView>();
            foreach (var ownerSignerView in ownerSignerViews)
                ownerSignerViewsOriginal.Add(new OwnerSignerView
                                                 {
                                                     Id = ownerSignerView.Id,
                                                     IdOwnerTypeDocument = ownerSignerView.IdOwnerTypeDocument,
                                                     IdUserRole = ownerSignerView.IdUserRole,
                                                     IsHavedStamp = ownerSignerView.IsHavedStamp,
                                                     RoleNumber = ownerSignerView.RoleNumber
                                                 });

            // Appends the mode's description to the designer caption, giving a title like "Тип
            // документа: " followed by that description.
            Text += ": " + EnumDescriptionAttribute.GetEnumDescription(mode);
            // Caps the length of the text editors listed in SetSizeToInputControl, using the
            // edited object.
            SetSizeToInputControl();
            DefaultStyleGridView.SetDefaultStyleGridView(gridView1);

            // Формування контексного меню для грида
            // Створити контекстне меню
            components = new System.ComponentModel.Container();
            // The designer leaves components null; creating it here means the designer's Dispose,
            // which only disposes a non-null container, now has one to dispose. The menu is built
            // with this container.
            gridContextPopupMenu = new GridContextPopupMenu(components);
            // Each time the menu opens, GridContextPopupMenuPopup enables or disables Edit and
            // Delete according to the row count.
            gridContextPopupMenu.Popup += GridContextPopupMenuPopup;
            // Визначити іконки для контекстного меню
            gridContextPopupMenu.ImageContextMenu = base.IconContextMenu;
            //Додавання функцій деактивації контекстного меню грида (ховання меню при втраті фокуса)
            gridControl1.KeyDown += GridControl1KeyDown;
            // Left clicks hide the menu and right clicks show it; Leave hides it when focus moves
            // off the grid.
            gridControl1.MouseClick += GridControl1MouseClick;
            gridControl1.Leave += GridControl1Leave;
            // Визначити функціонал контекстного меню для користування
            gridContextPopupMenu.AddGridContextItem(MenuItemAdd, "Додавання", MenuItemIcon.Add, AddMenuItemClick, new ContextBarShortCut(Keys.Insert, true));
            // Insert, F4 and Delete become hot keys that GridControl1KeyDown looks up in
            // UsedShotCutKeys.
            gridContextPopupMenu.AddGridContextItem(MenuItemEdit, "Редагування", MenuItemIcon.Edit, EditMenuItemClick, new ContextBarShortCut(Keys.F4, true));
            gridContextPopupMenu.AddGridContextItem(MenuItemDelete, "Видалення", MenuItemIcon.Delete, DeleteMenuItemClick, new ContextBarShortCut(Keys.Delete, true));
            // Вказати основну команду контекстного меню
            gridContextPopupMenu.DefaultCommand = MenuItemEdit;

            // Отримання даних із сервера
            try
            {
                // Replaces the empty dictionary from the field initializer with the server's
                // key-to-name map. Only the names go into the combo box, so every later lookup
                // goes from the selected name back to its key.
                documentSystemType = OwnerDocumentTypeClient.GetServerDocumentTypeList();
                cbSystemType.Properties.Items.AddRange(documentSystemType.Values);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Sets the base-class flag and returns before the grid gets a data source or any
                // control is filled. The grid's DataSource then stays unset, and the closing
                // handler skips its signer checks.
                formNotMustVisible = true;
                return;
            }

            // Add starts with an empty signer list and selects the first system type when there is
            // one. Edit copies the object into the controls. Any other mode fills nothing.
            switch (mode)
            {
                case ModeEditForm.Add:
                    gridControl1.DataSource = new List<OwnerSignerView>();
                    if (documentSystemType.Count > 0)
                        cbSystemType.SelectedIndex = 0;
                    break;
                case ModeEditForm.Edit:
                    teName.Text = this.ownerDocumentType.Name;
                    cheParallel.Checked = this.ownerDocumentType.IsParallel;
                    cheAutoSign.Checked = this.ownerDocumentType.AutoProcessing;
                    // The grid now shows the caller's collection itself, not a copy.
                    gridControl1.DataSource = ownerSignerViews;
                    // FirstOrDefault returns a default pair when no key matches
                    // UserDocumentTypeOid; its Value is then null and nothing is selected.
                    cbSystemType.SelectedItem = documentSystemType.FirstOrDefault(pair => pair.Key == this.ownerDocumentType.UserDocumentTypeOid).Value;
                    cheOuterProcessor.Checked = this.ownerDocumentType.UseOuterProcessor;
                    teInputDirectory.Text = this.ownerDocumentType.InDirectoryPath;
                    teOutDirectory.Text = this.ownerDocumentType.OutDirectoryPath;
                    teStartFile.Text = this.ownerDocumentType.StartFileName;
                    teFinishFile.Text = this.ownerDocumentType.FinishFileName;
                    teResultFile.Text = this.ownerDocumentType.ResultFileName;
                    cheAutoSending.Checked = ownerDocumentType.AutoSending;
                    cheDocumentUploading.Checked = ownerDocumentType.DocumentUploading;
                    teDocUploadingPath.Text = ownerDocumentType.DocUploadingPath;
                    cheStrictSignCheck.Checked = ownerDocumentType.StrictSignCheck;
                    break;
            }

            // Mirrors the two CheckedChanged handlers, so the enabled states are right even when
            // no Checked value changed and no event fired, as in Add mode.
            gcProcessorProps.Enabled = cheOuterProcessor.Checked;
            gcUnloading.Enabled = cheDocumentUploading.Checked;
            labelPathOnServer.Enabled = cheOuterProcessor.Checked || cheDocumentUploading.Checked;
            // Gives the tab control the current skin's "Control" colour.
            var skin = CommonSkins.GetSkin(xtraTabDocType.LookAndFeel);
            xtraTabDocType.BackColor = skin.Colors["Control"];
        }

        #endregion

        #region Form's events

        /// <summary>
        /// Pairs names of properties of the edited object with the editors that show them, and
        /// hands both to SetInputControlsSize.
        /// </summary>
        private void SetSizeToInputControl()
        {
            var maxLengthTextEditorControls = new Dictionary<string, TextEdit>
                                                  {
                                                      {"Name", teName},
                                                      {"OutDirectoryPath", teOutDirectory},
                                                      {"InDirectoryPath", teInputDirectory},
                                                      {"StartFileName", teStartFile},
                                                      {"FinishFileName", teFinishFile},
                                                      {"ResultFileName", teResultFile},
                                                      {"DocUploadingPath", teDocUploadingPath}
                                                  };
            SetInputControlsSize(ownerDocumentType, maxLengthTextEditorControls);

        }

        /// <summary>
        /// Обробка можливого натиснення гарячої клавіші в гріді
        /// </summary>
        private void GridControl1KeyDown(object sender, KeyEventArgs e)
        {
            // Shortcut keys only work with no Alt or Control modifier, so Ctrl+Delete or
            // Alt+Insert do nothing here.
            if (gridContextPopupMenu == null) return;
            if (e.Modifiers == Keys.Alt || e.Modifiers == Keys.Control) return;
            // Якщо натиснута можлива кнопка досутпу до функціоналу контекстного меню
            if (!gridContextPopupMenu.UsedShotCutKeys.ContainsKey(e.KeyCode)) return;
            // Отримати ключ компонента з колекції компонентів функціоналу контекстного меню по натиснутій комбінації клавіш,
            // та виконати його делегат
            string key = gridContextPopupMenu.UsedShotCutKeys[e.KeyCode];
            // Runs the action of the item registered for that key; for example F4 maps to
            // MenuItemEdit and calls EditMenuItemClick.
            gridContextPopupMenu[key].ItemAction();
        }

        /// <summary>
        /// Подвійний клік мишею над гридом
        /// </summary>
        private void GridControl1DoubleClick(object sender, EventArgs e)
        {
            // DefaultCommand is MenuItemEdit, so a double-click opens the edit dialog for the
            // focused row; on an empty grid EditMenuItemClick returns without doing anything.
            gridContextPopupMenu[gridContextPopupMenu.DefaultCommand].ItemAction();
        }

        /// <summary>
        /// Вмикання КМ
        /// </summary>
        private void GridContextPopupMenuPopup(object sender, EventArgs e)
        {
            // With zero rows only Add stays enabled.
            gridContextPopupMenu[MenuItemEdit].Enabled = gridView1.RowCount > 0;
            gridContextPopupMenu[MenuItemDelete].Enabled = gridView1.RowCount > 0;
        }

        /// <summary>
        /// Closes an open menu when focus leaves the grid, so the menu does not float over other
        /// controls.
        /// </summary>
        private void GridControl1Leave(object sender, EventArgs e)
        {
            if (gridContextPopupMenu.Opened)
                gridContextPopupMenu.HidePopup();
        }

        private void GridControl1MouseClick(object sender, MouseEventArgs e)
        {
            // The grid takes focus first, so hot keys and the focused row apply to it before the
            // menu appears.
            if (!gridControl1.IsFocused)
                gridControl1.Focus();

            // A right click opens the menu at the mouse pointer; any other button closes it.
            if (e.Button == MouseButtons.Right)
                gridContextPopupMenu.ShowPopup(Cursor.Position);
            else gridContextPopupMenu.HidePopup();
        }

        /// <summary>
        /// Додавання елемента порядку погодження поточного типу документа
        /// </summary>
        private void AddMenuItemClick()
        {
            // Візьмем поточний перелік елементів порядку підписання поточного документа
            var ownerSigners = gridControl1.DataSource as List<OwnerSignerView>;
            // Отримаємо ідентифікатор типу системи формуємого документа
            var documentSystemType = this.documentSystemType.SingleOrDefault(pair => pair.Value == (string)cbSystemType.SelectedItem);
            // Додавання нової ролі до порядку погодження
            using (var dialog = new OwnerSignerEdit(ModeEditForm.Add, ownerSigners, documentSystemType.Key, documentSystemType.Value, ownerDocumentType.Id, 0))
            {
                // New signers come back through OnSaveBussinesObject. Add passes role number 0,
                // while Edit passes the focused row's number. SingleOrDefault throws if two system
                // types share the selected name.
                dialog.SaveObjectDelegate = OnSaveBussinesObject;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Редагування елемента порядку погодження поточного типу документа
        /// </summary>
        private void EditMenuItemClick()
        {
            // GetFocusedRow returns null when nothing is focused, and then no dialog opens.
            var ownerSignerView = gridView1.GetFocusedRow() as OwnerSignerView;
            if (ownerSignerView == null)
                return;

            // Візьмем поточний перелік елементів порядку підписання поточного документа
            var ownerSigners = gridControl1.DataSource as List<OwnerSignerView>;

            // Отримаємо ідентифікатор типу системи формуємого документа
            var documentSystemType = this.documentSystemType.SingleOrDefault(pair => pair.Value == (string)cbSystemType.SelectedItem);
            // Редагування ролі в порядку погодження
            using (var dialog = new OwnerSignerEdit(ModeEditForm.Edit, ownerSigners, documentSystemType.Key, documentSystemType.Value, ownerDocumentType.Id, ownerSignerView.RoleNumber))
            {
                dialog.SaveObjectDelegate = OnSaveBussinesObject;
                dialog.ShowDialog();
            }
            // The grid gets a new list sorted by RoleNumber. It holds the same signer objects, so
            // numbers changed in the dialog show up in order.
            gridControl1.DataSource = ownerSigners.OrderBy(os => os.RoleNumber).ToList();
        }

        /// <summary>
        /// Видалення елемента порядку погодження поточного типу документа
        /// </summary>
        private void DeleteMenuItemClick()
        {
            // The first question keeps a '{0}' slot inside "роль '{0}'", and the second uses
            // "ролі"; how they are filled and used is up to DeleteRowsFromGrid.
            DeleteRowsFromGrid<OwnerSignerView>(gridControl1, string.Format("Ви дійсно бажаєте видалити {0} з порядку підписання документа?",
                                                                            "роль '{0}'"),
                                                string.Format("Ви дійсно бажаєте видалити {0} з порядку підписання документа?",
                                                              "ролі"), "Видалення ролей");
            // Numbering starts at zero and ++roleNumber is applied first, so the first role gets
            // 1.
            int roleNumber = 0;
            // Упорядкувати номери ролей за зростанням, що дає можливість при видаленні перенумерувати їх (для користувача)
            var ownerSigners = (gridControl1.DataSource as List<OwnerSignerView>).OrderBy(os => os.RoleNumber).ToList();
            // Renumbers the remaining roles in their old order with no gaps. For example, deleting
            // role 2 of 1, 2, 3 leaves 1 and 3, which become 1 and 2. The sorted list is a new
            // list holding the grid's own objects, so the grid sees the new numbers.
            ownerSigners.ForEach(role => role.RoleNumber = ++roleNumber);
            gridView1.RefreshData();
        }

        /// <summary>
        /// Закривання форми
        /// </summary>
        private void DocumentTypeEditFormClosing(object sender, FormClosingEventArgs e)
        {
            // Does nothing when another handler has already cancelled the close or when
            // closeWithoutSave is set.
            if (e.Cancel || closeWithoutSave) return;

            // Якщо тип долумента не новий, то перевіримо чи були якісь зміни щодо ролей, необхідних для підписання документа
            // Такі зміни спричиняють повну перевстановлення самого документа
            ownerDocumentTypeIsChanged = false;
            // Only checks signers when the grid holds a List; after the early return in the
            // constructor it holds none.
            if (gridControl1.DataSource is List<OwnerSignerView>)
            {
                var ownerSigners = gridControl1.DataSource as List<OwnerSignerView>;
                // An Id above zero marks an existing type. A new type always counts as changed, so
                // the role rules below always run for it.
                if (ownerDocumentType.Id > 0)
                {
                    if (ownerSigners.Any(s => s.Id <= 0) || ownerDocumentType.IsParallel != cheParallel.Checked || ownerSigners.Count != ownerSignerViewsOriginal.Count
                        || ownerSigners.Any(signerView => ownerSignerViewsOriginal.Any(os => os.Id == signerView.Id && (os.IdUserRole != signerView.IdUserRole || os.IsHavedStamp != signerView.IsHavedStamp
                            || (!cheParallel.Checked && os.RoleNumber != signerView.RoleNumber)))))
                        ownerDocumentTypeIsChanged = true;
                }
                else ownerDocumentTypeIsChanged = true;
                // Перевірка групи userGroup для ролей, що додані до порядку погодження
                if (ownerDocumentTypeIsChanged)
                {
                    try
                    {
                        // Any failure here, whether fetching roles, a broken rule or the document
                        // lookup, goes to the catch below and keeps the form open.
                        var userRoles = UserClient.GetUserRoleList();

                        // Joins the signers to the server's roles by role Id; a single role in the
                        // Signer group stops the save.
                        if (ownerSigners.Join(userRoles, os => os.IdUserRole, ur => ur.Id, (os, ur) => ur.Group).Any(g => g == UserGroup.Signer))
                            throw new Exception("Неможливо додати роль, яка входить до групи 'Підписант', до порядку погодження документа");
                        // Якщо вказане паралельне підписання, то кожна роль може бути присутня лише один раз!
                        if (cheParallel.Checked && ownerSigners.GroupBy(s => s.IdUserRole).Any(g => g.Count() > 1))
                            throw new Exception("При паралельному підписанні документа кожна роль може бути присутня лише один раз!");
                        // Перевірка, чи вносяться зміни в тип документа, для яких уже існують документи, що види на обробку
                        // Необхідно буде видалити усі підписі документів, якщо їх обробка не закінчена
                        ownerDocumentTypeIsChanged = DocumentCardClient.ExistDocumentCardsByType(ownerDocumentType.Id);
                        // The flag was just replaced by the server's answer, so from here on it is
                        // true only when documents of this type exist, and that value is what goes
                        // to the save delegate.
                        if (ownerDocumentTypeIsChanged)
                        {
                            // Cancel keeps the form open with nothing saved; OK goes on to save.
                            if (
                                XtraMessageBox.Show(
                                    "Існують документи даного типу, обробку яких не завершено!" +
                                    "\nВ разі збереження змін будуть видалені всі підписи цих документів, а їх обробку необхідно буде повторити!" +
                                    "\nПродовжити збереження?", "Збереження типу документа", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) ==
                                DialogResult.Cancel)
                            {
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Shows the error and focuses the name field; setting e.Cancel keeps the
                        // dialog open.
                        XtraMessageBox.Show(ex.Message, "Збереження типу документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        teName.Focus();
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // From this line on, control values are written into the edited object.
            ownerDocumentType.Name = teName.Text;
            ownerDocumentType.AutoProcessing = cheAutoSign.Checked;
            ownerDocumentType.IsParallel = cheParallel.Checked;
            // Looks up the key of the system type whose name is selected; with no match the
            // default pair's Key is stored.
            ownerDocumentType.UserDocumentTypeOid = documentSystemType.FirstOrDefault(pair => pair.Value == (string)cbSystemType.SelectedItem).Key;
            var ownerDocTypes = gridControl1.DataSource as List<OwnerSignerView>;
            ownerDocumentType.UseOuterProcessor = cheOuterProcessor.Checked;
            ownerDocumentType.InDirectoryPath = teInputDirectory.Text;
            ownerDocumentType.OutDirectoryPath = teOutDirectory.Text;
            ownerDocumentType.StartFileName = teStartFile.Text;
            ownerDocumentType.FinishFileName = teFinishFile.Text;
            ownerDocumentType.ResultFileName = teResultFile.Text;
            // перевірка введених параметров для форматування шляху вивантаження
            var varNames = new[] { "docnumber", "receiveruid", "senderuid", "namefile" };
            // Finds each %name% placeholder. For example, "D:\Out\%DocNumber%\%namefile%" gives
            // "docnumber" and "namefile" after trimming and lowercasing, and both are allowed;
            // "%date%" or an empty "%%" is rejected. A single stray % gives no match. When this
            // cancels, Name through ResultFileName already hold the form's values.
            var matches = Regex.Matches(teDocUploadingPath.Text, @"%[^%]*%");
            foreach (Match match in matches)
            {
                // The comparison ignores case, because each name is lowercased before the lookup.
                if (!varNames.Contains(match.ToString().Trim('%').ToLower()))
                {
                    XtraMessageBox.Show(string.Format("Неправильний ідентифікатор для форматування шляху: '{0}'", match), "Збереження типу документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    teDocUploadingPath.Focus();
                    e.Cancel = true;
                    return;
                }
            }
            ownerDocumentType.AutoSending = cheAutoSending.Checked;
            ownerDocumentType.DocumentUploading = cheDocumentUploading.Checked;
            ownerDocumentType.DocUploadingPath = teDocUploadingPath.Text;
            ownerDocumentType.StrictSignCheck = cheStrictSignCheck.Checked;
            // The delegate gets the type, the signer list and the changed flag; a false result
            // keeps the form open.
            e.Cancel = !_saveObjectDelegate(ownerDocumentType, ownerDocTypes, ownerDocumentTypeIsChanged);
        }
        #endregion

        /// <summary>
        /// Перевірка введеної інформації
        /// </summary>
        protected override void ValidateInputData()
        {
            // Назва типу документа
            if (string.IsNullOrEmpty(teName.Text))
                throw new InputControlDataException("Не вказано назву типу документа", teName);
            // Same reverse lookup by name as in the closing handler, giving the key of the
            // selected system type.
            var typeDocSystemOid = documentSystemType.FirstOrDefault(pair => pair.Value == (string)cbSystemType.SelectedItem).Key;
            // Asks the server whether a type with this system type key already exists, passing the
            // edited type's Id as well.
            if (OwnerDocumentTypeClient.ExistsDocumentTypeByOid(typeDocSystemOid, ownerDocumentType.Id))
                throw new InputControlDataException(string.Format("Вже існує тип документа, який має порядок погодження документів '{0}'", documentSystemType[typeDocSystemOid]), teName);
            // Обов’язково наявність ролей для формування порядку їх підписання
            if (gridView1.RowCount == 0)
                throw new InputControlDataException("Не вказано перелік ролей для поточного типу документа", gridControl1);

            // Перевірка, коли вказано використання зовнішнього обробника
            if (cheOuterProcessor.Checked)
            {

                // Обов’язково наявність шляху до каталогу, з якого повинні завантажуватись документи для обробки
                if (string.IsNullOrEmpty(teInputDirectory.Text))
                    throw new InputControlDataException("Не вказано шлях до каталогу, з якого повинні завантажуватись документи для обробки", teInputDirectory);

                // Обов’язково наявність шляху до каталогу, в якому повинні зберігатися результати обробки 
                if (string.IsNullOrEmpty(teOutDirectory.Text))
                    throw new InputControlDataException("Не вказано шлях до каталогу, в якому повинні зберігатися результати обробки", teOutDirectory);

                // Обов’язково наявність назви файла, який вказує на можливість почати обробку
                if (string.IsNullOrEmpty(teStartFile.Text))
                    throw new InputControlDataException("Не вказано назву файла, який вказує на можливість почати обробку", teStartFile);

                // Обов’язково наявність назви файла, який вказує на закінчення процесу обробки 
                if (string.IsNullOrEmpty(teFinishFile.Text))
                    throw new InputControlDataException("Не вказано назву файла, який вказує на закінчення процесу обробки", teFinishFile);

                // Обов’язково наявність назви файла, в якому зберігається результат обробки 
                if (string.IsNullOrEmpty(teResultFile.Text))
                    throw new InputControlDataException("Не вказано назву файла, в якому зберігається результат обробки", teResultFile);
            }
            // The upload path is only required while uploading is switched on; its placeholders
            // are checked later, when the form closes.
            if (cheDocumentUploading.Checked && string.IsNullOrEmpty(teDocUploadingPath.Text))
                throw new InputControlDataException("Не вказано шлях до каталогу для вивантаження документа", teDocUploadingPath);
        }

        /// <summary>
        /// Діалог додавання/редагування елемента порядку погодження завершився збереженням даний
        /// </summary>
        protected override bool OnSaveBussinesObject(params object[] savedobject)
        {
            // Acts only when the grid holds a List and the first argument is a signer. Callers
            // must pass at least one argument, because savedobject[0] is read without a length
            // check.
            if (gridControl1.DataSource is List<OwnerSignerView> && savedobject[0] is OwnerSignerView)
            {
                // Візьмем поточний перелік елементів порядку підписання поточного документа
                var ownerSigners = gridControl1.DataSource as List<OwnerSignerView>;
                var signer = savedobject[0] as OwnerSignerView;
                // Якщо це щойно доданий елемент, тоді проведемо його додавання до колекції елементів порядку
                if (!ownerSigners.Contains(signer))
                {
                    // A plain List raises no change events, so the update is wrapped to make the
                    // view reload and show the new row.
                    gridView1.BeginDataUpdate();
                    ownerSigners.Add(signer);
                    gridView1.EndDataUpdate();
                }
            }
            // Always returns true, whether or not a row was added.
            return true;
        }

        #region Component's events

        /// <summary>
        /// Зміна стану чек-контролу
        /// </summary>
        private void CheOuterProcessorCheckedChanged(object sender, EventArgs e)
        {
            // Any path field only matters while its option is on, so the server path note is
            // enabled when either option is on.
            gcProcessorProps.Enabled = cheOuterProcessor.Checked;
            labelPathOnServer.Enabled = cheOuterProcessor.Checked || cheDocumentUploading.Checked;
        }

        /// <summary>
        /// Wired to cheDocumentUploading in the designer; it keeps the upload group and the shared
        /// note in step with that box.
        /// </summary>
        private void CheDocumentUnloadingCheckedChanged(object sender, EventArgs e)
        {
            gcUnloading.Enabled = cheDocumentUploading.Checked;
            labelPathOnServer.Enabled = cheOuterProcessor.Checked || cheDocumentUploading.Checked;
        }
        #endregion
    }
}
