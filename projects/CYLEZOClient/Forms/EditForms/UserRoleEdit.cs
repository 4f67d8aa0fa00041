/*
 * Edits a user role's name, group and the list of document types the role may use. The constructor
 * loads role groups, the role's document types and the server type names, fills the combo box and
 * grid, and on a load error shows the message and sets formNotMustVisible. Add and Edit both open
 * a document type picker; updatingRowId tells DocTypeRowIsSelected whether the picked type becomes
 * a new row or overwrites an existing one. Delete warns about and keeps any type whose signing
 * order uses this role. When the form closes, name and group are copied back into the role, which
 * is passed with the grid list to the save delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using UserIUtils.Forms;
using UserIUtils.GridContextMenu;
using CYLEZO.Client.Forms.GridForms;
using UserIUtils.Verified;

namespace CYLEZO.Client.Forms.EditForms
{
    public sealed partial class UserRoleEdit : BaseDialogForm
    {
        /// <summary>
        /// The edited role: its Id selects which document types are loaded and checked, and the
        /// closing handler writes the name and group into it.
        /// </summary>
        private readonly CYLEZO.DataAccess.Views.UserRoleView userRole;
        /// <summary>
        /// Combo items are the descriptions of these groups; the closing handler maps the selected
        /// text back to a group by comparing descriptions.
        /// </summary>
        readonly List<GeneralUseLibrary.UserGroup> userGroups;
        /// <summary>
        /// Maps a document type oid to the name shown in the "SystemDocTypeName" column.
        /// </summary>
        readonly Dictionary<string, string> serverDocTypes;
        /// <summary>
        /// The grid's data source; picked types are added to it or change its rows in place.
        /// </summary>
        private readonly List<RoleDocumentTypeView> roleTypes;

        private GridContextPopupMenu gridContextPopup;

        /// <summary>
        /// updatingRowId is the Id the next picked type will carry; newRowId counts down from 0 to
        /// give unsaved rows negative ids.
        /// </summary>
        private int updatingRowId, newRowId;

        public UserRoleEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only this constructor sets the data fields; the parameterless one builds controls alone.
        /// </summary>
        public UserRoleEdit(GridUtils.ModeEditForm mode, CYLEZO.DataAccess.Views.UserRoleView userRole)
            : this()
        {
            this.userRole = userRole;
            Text += ": " + EnumDescriptionAttribute.GetEnumDescription(mode);
            SetInputControlsSize(userRole, new Dictionary<string, TextEdit> {
                { "Name", teName } });

            GridUtils.DefaultStyleGridView.SetDefaultStyleGridView(gridView1);

            // The designer leaves components null; it is created here so the popup menu is
            // registered in it and released by Dispose.
            components = new System.ComponentModel.Container();
            gridContextPopup = new GridContextPopupMenu(components) { ImageContextMenu = IconContextMenu };
            gridContextPopup.AddGridContextItem(MenuItemAdd, "Додавання", MenuItemIcon.Append, AddMenuItemClick, new ContextBarShortCut(Keys.Insert,true));
            gridContextPopup.AddGridContextItem(MenuItemEdit, "Редагування", MenuItemIcon.Update, EditMenuItemClick, new ContextBarShortCut(Keys.F4,true));
            gridContextPopup.AddGridContextItem(MenuItemDelete, "Видалення", MenuItemIcon.Remove, DeleteMenuItemClick, new ContextBarShortCut(Keys.Delete,true));
            // Double-clicking the grid runs this default command, so it opens Edit.
            gridContextPopup.DefaultCommand = MenuItemEdit;

            gridContextPopup.Popup += GridContextPopupPopup;
            docTypesGrid.KeyDown += DocTypesGridKeyDown;
            docTypesGrid.DoubleClick += DocTypesGridDoubleClick;
            docTypesGrid.MouseClick += DocTypesGridMouseClick;
            docTypesGrid.Leave += DocTypesGridLeave;

            try
            {
                userGroups = UserClient.GetUserRoleGroups();
                cmbGroup.Properties.Items.AddRange(
                    userGroups.Select(elem => EnumDescriptionAttribute.GetEnumDescription(elem)).ToArray());
                roleTypes = UserClient.GetRoleDocumentTypesView(userRole.Id);
                serverDocTypes = OwnerDocumentTypeClient.GetServerDocumentTypeList();
                // Each row gets the name of the first server entry whose key equals its oid; with
                // no match the default pair's Value is null and the column stays blank.
                roleTypes.ForEach(rt => 
                    rt.SystemDocTypeName = serverDocTypes.FirstOrDefault(sdt => sdt.Key == rt.DocTypeOid).Value);
                docTypesGrid.DataSource = roleTypes;
            }
            catch (Exception error)
            {
                XtraMessageBox.Show(error.Message,
                                    "Помилка отримання даних",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                // Returning here skips filling the Edit-mode fields, and the fields not yet
                // assigned stay null.
                formNotMustVisible = true;
                return;
            }

            // In Add mode name and group stay empty, and ValidateInputData rejects both until they
            // are filled.
            if (mode == GridUtils.ModeEditForm.Edit)
            {
                teName.Text = this.userRole.Name;
                cmbGroup.SelectedItem = EnumDescriptionAttribute.GetEnumDescription(this.userRole.Group);
            }
        }

        private void GridContextPopupPopup(object sender, EventArgs e)
        {
            // Edit and Delete need a row to act on, so they are disabled on an empty grid.
            gridContextPopup[MenuItemEdit].Enabled = gridView1.RowCount > 0;
            gridContextPopup[MenuItemDelete].Enabled = gridView1.RowCount > 0;
        }

        private void DocTypesGridLeave(object sender, EventArgs e)
        {
            if (gridContextPopup.Opened)
                gridContextPopup.HidePopup();
        }

        private void DocTypesGridMouseClick(object sender, MouseEventArgs e)
        {
            if (!docTypesGrid.IsFocused)
                docTypesGrid.Focus();

            if (e.Button == MouseButtons.Right)
                gridContextPopup.ShowPopup(Cursor.Position);
            else
                gridContextPopup.HidePopup();
        }

        /// <summary>
        /// A key pressed with exactly Alt or exactly Control is ignored; otherwise the key is
        /// looked up among the shortcuts registered above (Insert, F4, Delete) and that item's
        /// action runs.
        /// </summary>
        private void DocTypesGridKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Alt || e.Modifiers == Keys.Control)
                return;

            if (!gridContextPopup.UsedShotCutKeys.ContainsKey(e.KeyCode))
                return;

            string context = gridContextPopup.UsedShotCutKeys[e.KeyCode];
            gridContextPopup[context].ItemAction();
        }

        private void DocTypesGridDoubleClick(object sender, EventArgs e)
        {
            gridContextPopup[gridContextPopup.DefaultCommand].ItemAction();
        }

        private void ShowOwnerDocumetnTypeGrid()
        {
            // The picker is shown modally; if it reports it must not be shown it is closed at
            // once, and a picked row is handled by DocTypeRowIsSelected.
            using (
                var form = new OwnerDocumentTypeGridForm(new BarManager(GridUtils.DefaultStyleGridView.MainBarManadger.Container), true, 0))
            {
                if (form.FormNotMustVisible)
                {
                    form.Close();
                    return;
                }
                form.RowsIsSelectedEvent += DocTypeRowIsSelected;
                form.FillDataAsync();
                form.ShowDialog();
            }
        }

        private void AddMenuItemClick()
        {
            // Each new row gets an id one lower than the last new row, so rows not yet saved never
            // share an id with each other or with saved rows (-1, then -2), whatever row was
            // edited in between.
            updatingRowId = --newRowId;
            ShowOwnerDocumetnTypeGrid();
        }

        private void EditMenuItemClick()
        {
            // Reusing the focused row's Id makes the picked type replace that row instead of being
            // added.
            var rowInEdit = gridView1.GetFocusedRow() as RoleDocumentTypeView;
            if (rowInEdit == null)
                return;
            updatingRowId = rowInEdit.Id;
            ShowOwnerDocumetnTypeGrid();
        }

        private void DeleteMenuItemClick()
        {
            // Returns false, after a warning, when this role appears in the signer list of the
            // row's document type, so that row is kept.
            Func<RoleDocumentTypeView,bool> callCheckDepend = roleDocType =>
            {
                bool allowDelete = true;
                List<OwnerSignerView> ownerSigners = OwnerDocumentTypeClient.GetOwnerSignerViewList(roleDocType.IdTypeDocument);
                if(ownerSigners.SingleOrDefault(so => so.IdUserRole == userRole.Id) != null)
                {
                    XtraMessageBox.Show(
                        string.Format(
                            "Тип документа '{0}' не може бути видалений зі списку доступних для ролі '{1}' оскільки дана роль задіяна в порядку підписання типу",
                                      roleDocType.DocTypeName, userRole.Name), "Видалення типу документа",
                                      MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    allowDelete = false;
                }
                return allowDelete;
            };
            // After this Format call the single-row text still contains a {0} placeholder.
            DeleteRowsFromGrid(docTypesGrid,
                               string.Format("Ви дійсно бажаєте видалити {0} зі списку доступних типів?","тип документа '{0}'"),
                               string.Format("Ви дійсно бажаєте видалити {0} зі списку доступних типів?", "типи документа"), 
                               "Видалення типів документа",
                               callCheckDepend);
        }

        /// <summary>
        /// Returns false without changes when the argument is not a document type, the data source
        /// is not the list, or the type is already listed. Editing a row and picking the type it
        /// already holds therefore also gives the duplicate warning.
        /// </summary>
        private bool DocTypeRowIsSelected(object selectedRow)
        {
            OwnerDocumentTypeView selectedType = selectedRow as OwnerDocumentTypeView;
            List<RoleDocumentTypeView> roleDocs = docTypesGrid.DataSource as List<RoleDocumentTypeView>;

            if (selectedType == null || roleDocs == null)
                return false;

            if (roleDocs.SingleOrDefault(dt => dt.IdTypeDocument == selectedType.Id) != null)
            {
                XtraMessageBox.Show(string.Format("Тип документа '{0}' вже додано до переліку",selectedType.Name), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            var newValue = new RoleDocumentTypeView
                {
                    IdTypeDocument = selectedType.Id,
                    DocTypeName = selectedType.Name,
                    DocTypeOid = selectedType.UserDocumentTypeOid,
                    IdRole = userRole.Id,
                    Id = updatingRowId,
                    SystemDocTypeName = serverDocTypes.SingleOrDefault(sdt => sdt.Key == selectedType.UserDocumentTypeOid).Value
                };
            // A negative updatingRowId from Add matches no row, so the row is appended; an Id from
            // Edit matches the focused row, whose four fields are overwritten while its Id and
            // IdRole stay.
            var possibleOldValue = roleDocs.SingleOrDefault(dt => dt.Id == newValue.Id);
            // The list is a plain List, which raises no change events, so the view is told to
            // reload around the change.
            gridView1.BeginDataUpdate();
            if (possibleOldValue == null)
                roleDocs.Add(newValue);
            else
            {
                possibleOldValue.DocTypeOid = newValue.DocTypeOid;
                possibleOldValue.DocTypeName = newValue.DocTypeName;
                possibleOldValue.SystemDocTypeName = newValue.SystemDocTypeName;
                possibleOldValue.IdTypeDocument = newValue.IdTypeDocument;
            }
            gridView1.EndDataUpdate();
            return true;
        }

        /// <summary>
        /// Requires a name and a group; for a saved role (Id above 0) every document type whose
        /// signing order uses this role must still be in the grid. Example: if the role signs type
        /// 7 and type 7 was removed, the exception names type 7.
        /// </summary>
        protected override void ValidateInputData()
        {
            if (string.IsNullOrEmpty(teName.Text))
                throw new InputControlDataException("Не вказано назву ролі", teName);
            if (cmbGroup.SelectedItem == null)
                throw new InputControlDataException("Не вказано групу користувача", cmbGroup);
            if (userRole.Id > 0)
            {
                List<OwnerSignerView> ownerSignersByRoleView = OwnerDocumentTypeClient.GetOwnerSignerViewByRoleList(userRole.Id);
                var ownerDocTypes = OwnerDocumentTypeClient.GetOwnerDocumentTypeList(0).ToList();
                var roleDocTypes =
                    (docTypesGrid.DataSource as List<RoleDocumentTypeView>).Select(rdt => rdt.IdTypeDocument).ToList();
                // Signer entries whose type is missing from the grid are joined to the type list
                // to get quoted names.
                var deletedDocTypes = from os in ownerSignersByRoleView
                                      where !roleDocTypes.Contains(os.IdOwnerTypeDocument)
                                      join dt in ownerDocTypes on os.IdOwnerTypeDocument equals dt.Id
                                      select String.Format("'{0}'", dt.Name);
                string[] result = deletedDocTypes.ToArray();
                if (result.Length > 0)
                    throw new InputControlDataException(string.Format("В списку доступних типів для ролі '{0}' мають бути наступні типи:\n{1}",userRole.Name,string.Join(", ",result)), docTypesGrid);
            }
        }

        private void UserRoleEditFormClosing(object sender, FormClosingEventArgs e)
        {
            // Nothing is saved when another handler has already cancelled closing or the form
            // closes without saving.
            if (e.Cancel || closeWithoutSave) return;
            var currentRe = docTypesGrid.DataSource as List<RoleDocumentTypeView>;
            userRole.Name = teName.Text;
            // If no group's description matches the selected text, FirstOrDefault gives the group
            // type's default value.
            userRole.Group = userGroups.FirstOrDefault(elem => EnumDescriptionAttribute.GetEnumDescription(elem).Equals(cmbGroup.SelectedItem));
            // A false result from the save delegate cancels closing, so the dialog stays open with
            // its edits.
            e.Cancel = !_saveObjectDelegate(userRole, currentRe);  
        }
    }
}
