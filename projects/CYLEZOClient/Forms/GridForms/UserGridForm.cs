/*
 * Shows organizations in a DevExpress grid and sends the add, edit, delete and owner-registration
 * menu actions through OrganizationEdit dialogs and UserClient calls. InitForm builds the designer
 * controls, limits quick find to the name column, gives the id column to the base as bookmark, and
 * bolds the owner organization's row. In selection mode the form registers with
 * ListFormsForRefresh and subscribes UpdateList, undoes both on closing, and hides the owner
 * organization from its rows. Every dialog save ends in OnSaveBussinesObject, which reads the
 * organization and its employee list from its first two arguments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CYLEZO.Client.GridUtils;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.BussinesService;
using CYLEZO.ClientService;
using DevExpress.XtraEditors;
using CYLEZO.DataAccess.Views;
using CYLEZO.Client.Forms.EditForms;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Base;
using UserIUtils.Forms;
using IPrimaryKey = CYLEZO.DataAccess.Views.IPrimaryKey;

namespace CYLEZO.Client.Forms.GridForms
{
    /// <summary>
    /// Форма для роботи з організаціями-отримувачами пакетів
    /// </summary>
    public sealed class UserGridForm : BaseGridForm, CYLEZO.Client.GridUtils.IMdiComponent
    {
        #region Declaration
        /// <summary>
        /// Serves both as the form caption and as the name returned through IMdiComponent.
        /// </summary>
        private const string NameComponentUA = "Організації";
        /// <summary>
        /// Key of the context item that is added only in first-entry mode; the popup handler
        /// toggles it by the same key.
        /// </summary>
        private const string MenuItemAddOwner = "ADD_OWNER";

        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcName;
        private DevExpress.XtraGrid.Columns.GridColumn gcCountry;
        private DevExpress.XtraGrid.Columns.GridColumn gcRegion;
        private DevExpress.XtraGrid.Columns.GridColumn gcTown;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private DevExpress.XtraGrid.Columns.GridColumn gcComment;
        private DevExpress.XtraGrid.Columns.GridColumn gcId;
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region IMdiComponent Members

        public string GetNameComponentUA()
        {
            return NameComponentUA;
        }

        #endregion

        /// <summary>
        /// Shared by both constructors; InitializeComponent must run first because the following
        /// lines dereference gridView1, gcName and gcId.
        /// </summary>
        private void InitForm()
        {
            InitializeComponent();
            // Quick find searches the Name field only.
            gridView1.OptionsFind.FindFilterColumns = gcName.FieldName;
            BookMarkColumn = gcId;
            Text = NameComponentUA;
            gridContextMenu.DefaultCommand = MenuItemEdit;

            //контекстне меню по правій кнопці на формі
            if (HighUsageClientVariable.IsFirstEntryMode) //program started without user group
                gridContextMenu.AddGridContextItem(MenuItemAddOwner, "Реєстрація організатора",
                    MenuItemIcon.None, AddOwnerMenuItemClick, null);
            // When no owner organization exists yet, the bold styling is skipped.
            OrganizationView owner = UserClient.GetOwnerOrganization();
            if (owner != null)
                AddRowStyle(owner.Name, Color.Black, gcName, gridView1, FontStyle.Bold);
        }

        #region Constuctors/Decontructor
        /// <summary>
        /// ініціалізація форми для роботи з організаціями - звичайний режим
        /// </summary>
        public UserGridForm(BarManager barManager)
            : base(barManager)
        {
            // Unlike the selection-mode constructor, this one neither registers for change
            // notifications nor hooks FormClosing.
            InitForm();
            GridControl = gridControl1;
            PreViewField = "Comment";
        }

        /// <summary>
        /// ініціалізація форми для роботи з організаціями
        /// </summary>
        /// <param name="isModeSelectedRows">визначає, чи включено у форму режим вибору організацій з контекстного меню</param>
        public UserGridForm(BarManager barManager, bool isModeSelectedRows):base(barManager)
        {
            components = null;
            InitForm();
            IsRecordSelectionMode = isModeSelectedRows;
            GridControl = gridControl1;
            PreViewField = "Comment";
            // Registration below happens only in selection mode; OnFormClosing checks the same
            // flag so that the unsubscribe matches the subscribe.
            if (!isModeSelectedRows) return;

            //Реєструємо форму для отримання нотифікацій
            ClientAplicationConstant.ListFormsForRefresh.AddForm(NameService.UserService, hashCode, typeof(UserGridForm));
            //Отримуємо нотифікації про зміни в БД
            ClientAplicationConstant.ListFormsForRefresh.GridUpdateManagerOnUpdate += UpdateList;

            //Перед закриттям форми видаляємо її хеш-код
            FormClosing += OnFormClosing;
        }

        /// <summary>
        /// Обробник події - зачинення форми вибору організації
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (IsRecordSelectionMode)
            {
                // Removes the entry added in the constructor under the same hashCode, then drops
                // the event handler so the closed form stops receiving updates.
                ClientAplicationConstant.ListFormsForRefresh.RemoveForm(hashCode);
                ClientAplicationConstant.ListFormsForRefresh.GridUpdateManagerOnUpdate -= UpdateList;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region gridContextMenu events
        protected override void GridContextMenuPopup(object sender, EventArgs e)
        {
            base.GridContextMenuPopup(sender, e);
            try
            {
                //вимикаєм Редагування , якщо selected більше одного
                if (gridView1.GetSelectedRows().Length > 1)
                    gridContextMenu.EnabledContextMenuItem(MenuItemEdit, false);
                else
                {
                    gridContextMenu.EnabledContextMenuItem(MenuItemAddOwner, HighUsageClientVariable.IsFirstEntryMode);
                    // Add needs both conditions: e.g. first-entry mode true gives Add disabled and
                    // AddOwner enabled, whatever the group.
                    gridContextMenu.EnabledContextMenuItem(MenuItemAdd, !HighUsageClientVariable.IsFirstEntryMode && 
                        HighUsageClientVariable.UserGroup == UserGroup.ADMINISTRATOR);
                    // Delete depends only on the administrator group, not on first-entry mode.
                    gridContextMenu.EnabledContextMenuItem(MenuItemDelete, HighUsageClientVariable.UserGroup == UserGroup.ADMINISTRATOR);
                }
            }
            catch (Exception ex)
            {
                // Any failure while setting item states is shown to the user and the menu is
                // closed instead of opening half-configured.
                XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK, MessageBoxIcon.Error);
                gridContextMenu.HidePopup();
            }
        }

        #endregion

        /// <summary>
        /// A new organization starts with an empty employee list; saving goes through
        /// OnSaveBussinesObject.
        /// </summary>
        protected override void AddMenuItemClick()
        {
            var organization = new OrganizationView();
            using (var objectEdit = new OrganizationEdit(ModeEditForm.Add, organization, new List<EmployeeView>()))
            {
                objectEdit.SaveObjectDelegate = OnSaveBussinesObject;
                objectEdit.ShowDialog();
            }
        }

        protected override void EditMenuItemClick()
        {
            // Null when no row is focused or the row is not an OrganizationView, and then nothing
            // opens.
            var organization = gridView1.GetFocusedRow() as OrganizationView;
            if (organization == null) return;
            //get employees about receiver organization
            var employeeViewList = UserClient.GetEmployeeViewList(organization.Id);
            using (var objectEdit = new OrganizationEdit(ModeEditForm.Edit, organization, employeeViewList))
            {
                objectEdit.SaveObjectDelegate = OnSaveBussinesObject;
                objectEdit.ShowDialog();
            }
        }

        protected override void DeleteMenuItemClick()
        {
            // Guard handed to DeleteRowsFromGrid, taking an organization id; it throws to refuse
            // deleting the owner organization or one that is the target of document cards.
            Action<int> beforeDeleting = delegate(int idOrganization)
            {
                if (UserClient.GetOwnerOrganization().Id == idOrganization) 
                    throw new Exception("Неможливо видалити організацію-ініціатора");
                if (DocumentCardClient.ExistDocumentCardsByTarget(idOrganization))
                    throw new Exception("Неможливо видалити організацію, оскільки існують документи, в яких вона є отримувачем");
            };

            // Formatting leaves a {0} placeholder in the single-row prompt, e.g. the result reads
            // "...видалити організацію '{0}'?", while the multi-row prompt is complete.
            DeleteRowsFromGrid<OrganizationView>(string.Format("Ви дійсно бажаєте видалити {0}?", "організацію '{0}'"),
                string.Format("Ви дійсно бажаєте видалити {0}?", "організації"), "Видалення організацій",
                UserClient.DeleteOrganization, beforeDeleting);
        }

        private void AddOwnerMenuItemClick()
        {
            // Owner registration needs at least one user role; otherwise the user is warned and no
            // dialog opens.
            if (!UserClient.ExistsAnyUserRole())
            {
                XtraMessageBox.Show("Необхідно створити хоча б одну роль користувача перед реєстрацією організації-ініціатора", 
                    "Реєстрація організації-ініціатора", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            var organization = new OrganizationView();
            using (var objectEdit = new OrganizationEdit(ModeEditForm.Add, organization, new List<EmployeeView>()))
            {
                objectEdit.SaveObjectDelegate = OnSaveBussinesObject;
                objectEdit.ShowDialog();
            }
        }

        protected override bool OnSaveBussinesObject(params object[] savedobject)
        {
            // Argument 0 must be the organization and argument 1 its employee list; a failed cast
            // of either returns false without a message.
            var organization = savedobject[0] as OrganizationView;
            var employyes = savedobject[1] as List<EmployeeView>;
            if (organization == null || employyes == null) return false;
            try
            {
                int organizationId = UserClient.InsertOrUpdateOrganization(organization, employyes);
                // A negative id from the server counts as failure and is thrown into the catch,
                // which shows the message and returns false.
                if (organizationId < 0) 
                    throw new Exception("Виникла помилка під час оновлення інформації про організацію в БД");
                // A non-positive Id on the saved object is taken as a newly added organization; in
                // first-entry mode the user is then offered to close the application.
                if (organization.Id <= 0 && HighUsageClientVariable.IsFirstEntryMode)
                {
                    if (XtraMessageBox.Show(this, "Для продовження роботи необхідно перезавантажити програмне забезпечення." + "\n" + "Закрити програмне забезпечення?",
                        "Реєстрація організації", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                        // Posted: this runs in the closing organisation dialog, and Mono ignores closing
                        // a form while a modal one is active.
                        if(ParentForm != null) ParentForm.BeginInvoke((Action)ParentForm.Close);
                }
                // True is returned even when the user declines to close.
                return true;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Помилка під час оновлення інформації в БД", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        public override void UpdateList(EventChangeDataOnServerParams changeDataParams)
        {
            // Delegates to the generic base refresh, typed to OrganizationView.
            UpdateList<OrganizationView>(changeDataParams);
        }

        protected override IPrimaryKey GetObjectForUpdate(int objectId)
        {
            // Reloads a single organization by id from the server.
            return UserClient.GetOrganizationView(objectId);
        }

        protected override IEnumerable<IPrimaryKey> GetDataSource()
        {
            // ToList makes a mutable copy so RemoveAll can filter it.
            var source = UserClient.GetOrganizationList(false).ToList();
            // In selection mode the owner cannot be picked: e.g. an owner plus three others yields
            // three rows.
            if (IsRecordSelectionMode) source.RemoveAll(org => org.IsOwner);
            return source;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer code: five visible columns plus gcId, which is never set visible, so Id is
        /// bound but not shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcCountry = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRegion = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTown = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gcComment = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcId = new DevExpress.XtraGrid.Columns.GridColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 0);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1});
            this.gridControl1.Size = new System.Drawing.Size(701, 273);
            this.gridControl1.TabIndex = 0;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcName,
            this.gcCountry,
            this.gcRegion,
            this.gcTown,
            this.gcComment,
            this.gcId});
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsView.AutoCalcPreviewLineCount = true;
            this.gridView1.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView1.OptionsView.EnableAppearanceOddRow = true;
            this.gridView1.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.gridView1.PreviewFieldName = "Comment";
            // 
            // gcName
            // 
            this.gcName.Caption = "Назва";
            this.gcName.FieldName = "Name";
            this.gcName.Name = "gcName";
            this.gcName.SummaryItem.DisplayFormat = "Всього: {0}";
            this.gcName.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Count;
            this.gcName.Visible = true;
            this.gcName.VisibleIndex = 0;
            this.gcName.Width = 134;
            // 
            // gcCountry
            // 
            this.gcCountry.Caption = "Держава";
            this.gcCountry.FieldName = "Country";
            this.gcCountry.Name = "gcCountry";
            this.gcCountry.Visible = true;
            this.gcCountry.VisibleIndex = 1;
            this.gcCountry.Width = 108;
            // 
            // gcRegion
            // 
            this.gcRegion.Caption = "Область";
            this.gcRegion.FieldName = "Region";
            this.gcRegion.Name = "gcRegion";
            this.gcRegion.Visible = true;
            this.gcRegion.VisibleIndex = 2;
            this.gcRegion.Width = 108;
            // 
            // gcTown
            // 
            this.gcTown.Caption = "Місто";
            this.gcTown.FieldName = "Town";
            this.gcTown.Name = "gcTown";
            this.gcTown.Visible = true;
            this.gcTown.VisibleIndex = 3;
            this.gcTown.Width = 108;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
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
            // gcId
            // 
            this.gcId.Caption = "gridColumn1";
            this.gcId.FieldName = "Id";
            this.gcId.Name = "gcId";
            // 
            // UserGridForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(701, 273);
            this.Controls.Add(this.gridControl1);
            this.Name = "UserGridForm";
            this.Text = "UserGridForm";
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
