/*
 * Lists user roles with their group, and the same form serves as a role picker when built in
 * record selection mode. The base grid form calls GetDataSource for the rows and uses
 * GetObjectForUpdate and UpdateList when the server reports changes. It also calls the Add, Edit
 * and Delete handlers here, which are disabled in selection mode. Add and edit open UserRoleEdit,
 * whose SaveObjectDelegate hands the role and its document types back to OnSaveBussinesObject to
 * be written through UserClient. In selection mode the form registers with the shared
 * ListFormsForRefresh to hear server changes, and it drops that handler when it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CYLEZO.Client.Forms.EditForms;
using CYLEZO.Client.GridUtils;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.Client.Forms.GridForms
{
    /// <summary>
    /// Реєстр ролей користувачів з дозволеними їм типами документів; також форма вибору ролі.
    /// </summary>
    public sealed class UserRoleGridForm : BaseGridForm, IMdiComponent
    {
        private const string NameComponentUA = "Ролі користувачів";

        private GridControl gridControl1;
        private GridView gridView1;
        private GridColumn gcName;
        private GridColumn gcGroup;
        private GridColumn gcId;

        public string GetNameComponentUA()
        {
            return NameComponentUA;
        }

        public UserRoleGridForm(BarManager barManager)
            : base(barManager)
        {
            InitializeComponent();
            // The find panel searches only the role name column; the Id column has no
            // VisibleIndex, so it stays hidden.
            gridView1.OptionsFind.FindFilterColumns = gcName.FieldName;
            BookMarkColumn = gcId;
            GridControl = gridControl1;
            Text = NameComponentUA;
            gridContextMenu.DefaultCommand = MenuItemEdit;
        }

        /// <summary>
        /// Форма вибору ролі; її HashCode знімається з реєстрації тим, хто її відкрив.
        /// </summary>
        public UserRoleGridForm(bool isModeSelectedRows)
            : this((BarManager)null)
        {
            // The flag is set before the check, so an instance built here with false is a plain
            // list with no bar manager and no refresh registration.
            IsRecordSelectionMode = isModeSelectedRows;
            if (!isModeSelectedRows)
                return;
            // The handler is removed again on FormClosing, so the shared ListFormsForRefresh does
            // not keep calling UpdateList on a closed picker.
            ClientAplicationConstant.ListFormsForRefresh.AddForm(NameService.UserRole, hashCode, typeof(UserRoleGridForm));
            ClientAplicationConstant.ListFormsForRefresh.GridUpdateManagerOnUpdate += UpdateList;
            FormClosing += (sender, e) => ClientAplicationConstant.ListFormsForRefresh.GridUpdateManagerOnUpdate -= UpdateList;
        }

        protected override void GridContextMenuPopup(object sender, EventArgs e)
        {
            base.GridContextMenuPopup(sender, e);
            // Roles are picked here, not changed.
            gridContextMenu.EnabledContextMenuItem(MenuItemAdd, !IsRecordSelectionMode);
            // Edit needs exactly one selected row. Delete needs at least one row in the view.
            gridContextMenu.EnabledContextMenuItem(MenuItemEdit, !IsRecordSelectionMode && gridView1.GetSelectedRows().Length == 1);
            gridContextMenu.EnabledContextMenuItem(MenuItemDelete, !IsRecordSelectionMode && gridView1.RowCount > 0);
        }

        protected override void AddMenuItemClick()
        {
            ShowEditForm(ModeEditForm.Add, new UserRoleView());
        }

        protected override void EditMenuItemClick()
        {
            var userRole = gridView1.GetFocusedRow() as UserRoleView;
            // If no row is focused, or the focused row is not a UserRoleView, nothing opens.
            if (userRole != null)
                ShowEditForm(ModeEditForm.Edit, userRole);
        }

        private void ShowEditForm(ModeEditForm mode, UserRoleView userRole)
        {
            using (var form = new UserRoleEdit(mode, userRole))
            {
                // When the edit form flags itself as not to be shown, no dialog opens and nothing
                // is saved.
                if (form.FormNotMustVisible)
                    return;
                form.SaveObjectDelegate = OnSaveBussinesObject;
                form.ShowDialog();
            }
        }

        protected override void DeleteMenuItemClick()
        {
            // The single-role text still holds an open {0} after formatting ("…видалити роль
            // '{0}'?"). DeleteRowsFromGrid gets both texts, the caption, and
            // UserClient.DeleteUserRole as the delete call.
            DeleteRowsFromGrid<UserRoleView>(string.Format("Ви дійсно бажаєте видалити {0}?", "роль '{0}'"),
                                             string.Format("Ви дійсно бажаєте видалити {0}?", "ролі"),
                                             "Видалення ролей користувачів", UserClient.DeleteUserRole);
        }

        /// <summary>
        /// UserRoleEdit passes the role and its allowed document types.
        /// </summary>
        protected override bool OnSaveBussinesObject(params object[] savedobject)
        {
            // The role is expected at index 0 and its document-type list at index 1. If either is
            // missing or of another type, the method returns false without calling the server.
            var userRole = savedobject[0] as UserRoleView;
            var roleDocumentTypes = savedobject[1] as List<RoleDocumentTypeView>;
            if (userRole == null || roleDocumentTypes == null)
                return false;
            try
            {
                UserClient.InsertOrUpdateUserRole(userRole, roleDocumentTypes);
                return true;
            }
            catch (Exception ex)
            {
                // A server error is shown to the user and reported as false instead of being
                // rethrown.
                XtraMessageBox.Show(ex.Message, "Помилка під час оновлення інформації в БД", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        public override void UpdateList(EventChangeDataOnServerParams changeDataParams)
        {
            // Server change notifications go to the generic base UpdateList, typed for
            // UserRoleView rows.
            UpdateList<UserRoleView>(changeDataParams);
        }

        protected override IPrimaryKey GetObjectForUpdate(int objectId)
        {
            return UserClient.GetUserRoleView(objectId);
        }

        protected override IEnumerable<IPrimaryKey> GetDataSource()
        {
            // ToList runs the query at once, so the rows are fetched a single time when the base
            // form asks for them.
            return UserClient.GetUserRoleList().ToList();
        }

        private void InitializeComponent()
        {
            gridControl1 = new GridControl();
            gridView1 = new GridView();
            gcName = new GridColumn();
            gcGroup = new GridColumn();
            gcId = new GridColumn();
            ((System.ComponentModel.ISupportInitialize)gridControl1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).BeginInit();
            SuspendLayout();
            gridControl1.Dock = DockStyle.Fill;
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            gridControl1.ViewCollection.AddRange(new BaseView[] { gridView1 });
            gridView1.Columns.AddRange(new[] { gcName, gcGroup, gcId });
            gridView1.GridControl = gridControl1;
            gridView1.Name = "gridView1";
            gcName.Caption = "Назва";
            gcName.FieldName = "Name";
            gcName.Name = "gcName";
            gcName.Visible = true;
            gcName.VisibleIndex = 0;
            gcName.Width = 250;
            gcGroup.Caption = "Група";
            gcGroup.DisplayFormat.Format = new EnumDataFormatter();
            gcGroup.FieldName = "Group";
            gcGroup.Name = "gcGroup";
            gcGroup.Visible = true;
            gcGroup.VisibleIndex = 1;
            gcGroup.Width = 200;
            gcId.FieldName = "Id";
            gcId.Name = "gcId";
            ClientSize = new Size(600, 300);
            Controls.Add(gridControl1);
            Name = "UserRoleGridForm";
            ((System.ComponentModel.ISupportInitialize)gridControl1).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).EndInit();
            ResumeLayout(false);
        }
    }
}
