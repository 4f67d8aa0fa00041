/*
 * Shows the documents returned by DocumentCardClient.GetDeliveredDocumentCardViewList in a
 * DevExpress grid hosted by BaseGridForm. The grid has columns for number, creation date,
 * recipient, type, transport status and a check-box Creator column, sorted by Id with the newest
 * first. The constructor removes the inherited add, edit and delete menu items and adds two
 * commands, document viewing and status history, which both act on the focused DocumentCardView.
 * GetDataSource supplies the full list and GetObjectForUpdate a single refreshed row, both from
 * the same server call, for the generic UpdateList<DocumentCardView> of the base form.
 */
namespace CYLEZO.Client.Forms.GridForms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using DevExpress.Utils;
    using DevExpress.XtraBars;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Grid;
    using GridUtils;
    using CYLEZO.ClientService;
    using CYLEZO.DataAccess.Views;
    using CYLEZO.GeneralUseLibrary;
    using UserIUtils.Forms;

	/// <summary> Грід форма доставлених/отриманих документів.</summary>
    public sealed class DeliveredDocumentsGridForm : BaseGridForm, IMdiComponent
    {
        /// <summary>
        /// Used both as the window caption set in the constructor and as the value returned by
        /// GetNameComponentUA.
        /// </summary>
        private const string NameComponentUA = "Документи, передані для підпису";

        /// <summary> Тег Меню для виклику диолога перегляду документа.</summary>
        private const string MenuItemShowDocument = "SHOW_DOCUMENT";

        /// <summary> Тег Меню для диолога перегляду історії статусів документу </summary>
        private const string MenuItemHistoryDocumentStatus = "HISTORY_DOCUMENT_STATUS";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> Базовий грід.</summary>
        private GridControl gridControl1;

        /// <summary> Базовиий вид гріда.</summary>
        private GridView gridView1;

        /// <summary> Колонка гріда для номеру.</summary>
        private GridColumn gcNumberDocument;

        /// <summary> Колонка гріда для дати створення.</summary>
        private GridColumn gcDateCreated;

        /// <summary> Колонка гріда для отримувачів.</summary>
        private GridColumn gcTargetName;

        /// <summary> Колонка гріда для типу.</summary>
        private GridColumn gcTypeDocumentName;

        /// <summary> Колонка гріда для транспортного статусу.</summary>
        private GridColumn gcTransportStatus;

        /// <summary>
        /// The designer never makes this column visible; it serves as the bookmark column and as
        /// the key of the default descending sort.
        /// </summary>
        private GridColumn gcId;
        /// <summary>
        /// Creator values are edited through repositoryItemCheckEdit1, so the column renders as a
        /// check box.
        /// </summary>
        private GridColumn gcCreator;
        private RepositoryItemCheckEdit repositoryItemCheckEdit1;
        public string GetNameComponentUA()
        {
            return NameComponentUA;
        }

        public DeliveredDocumentsGridForm(BarManager barManager)
            : base(barManager)
        {
            this.InitializeComponent();
            // Assigned after InitializeComponent, which sets Text to the class name.
            this.Text = NameComponentUA;

            // FormatType must be Custom for the grid to use the EnumDataFormatter object set as
            // Format for TransportStatus cells.
            gcTransportStatus.DisplayFormat.FormatType = FormatType.Custom;
            gcTransportStatus.DisplayFormat.Format = new EnumDataFormatter();

            // The find panel searches only the document number column.
            gridView1.OptionsFind.FindFilterColumns = gcNumberDocument.FieldName;
            // The base form gets the Id column and the grid only after InitializeComponent,
            // because both fields are still null before it runs.
            this.BookMarkColumn = gcId;
            this.GridControl = gridControl1;
            // The add, edit and delete items are removed before the document-specific items are
            // added, so only viewing, history and the remaining inherited items are offered.
            this.gridContextMenu.RemoveItem(MenuItemAdd);
            this.gridContextMenu.RemoveItem(MenuItemEdit);
            this.gridContextMenu.RemoveItem(MenuItemDelete);
            this.gridContextMenu.AddGridContextItem(
                MenuItemShowDocument,
                "Перегляд документа",
                MenuItemIcon.Show_Property,
                this.ShowDocumentMenuItemClick);
            this.gridContextMenu.AddGridContextItem(
                MenuItemHistoryDocumentStatus,
                "Стан документа",
                MenuItemIcon.HistoryStateDocument,
                this.DocumentStatusMenuItemClick);
            // Status history, not document viewing, is the menu's default command.
            this.gridContextMenu.DefaultCommand = MenuItemHistoryDocumentStatus;
            // Comment is the row field the base form is told to use for previews.
            this.PreViewField = "Comment";
        }

        protected override void GridContextMenuPopup(object sender, EventArgs e)
        {
            base.GridContextMenuPopup(sender, e);
            // Viewing and status history work on one focused row, so with a multi-row selection
            // every item is disabled and only search, refresh and preview are turned back on. For
            // example, three selected rows leave exactly those three items enabled. With one or no
            // selected row, the state left by the base popup handler stays as it is.
            if (gridView1.GetSelectedRows().Length > 1)
            {
                this.gridContextMenu.EnableContextMenuItems(false);
                foreach (string tag in new[] { MenuItemSearch, MenuItemRefresh, MenuItemPreview })
                    this.gridContextMenu.EnabledContextMenuItem(tag, true);
            }
        }

        /// <summary>Метод виклику диологу перегляду документа.</summary>
        private void ShowDocumentMenuItemClick()
        {
            // GetFocusedRow returns null when no row is focused, and the as-cast gives null for
            // any other row object; in both cases the handler does nothing.
            var selectedDocCard = gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;
            // The document is shown from inside the ProgressForm work delegate, which reports
            // success without condition. The using block disposes the form once the modal dialog
            // closes.
            using (var shower = new ProgressForm((param0, param1) =>
                {
                    BussinesUtilit.ShowDocument(selectedDocCard);
                    return true;
                }, 1))
                shower.ShowDialog();
        }

        /// <summary>
        /// Метод виклику диолога перегляду історії змін статусів документа
        /// </summary>
        private void DocumentStatusMenuItemClick()
        {
            var doc = gridView1.GetFocusedRow() as DocumentCardView;
            if (doc == null)
                return;
            using (var viewHistoryDocumentStatus = new ViewHistoryDocumentStatus(doc.Id))
            {
                // When FormNotMustVisible is set, the history form is disposed without being
                // shown.
                if (!viewHistoryDocumentStatus.FormNotMustVisible)
                viewHistoryDocumentStatus.ShowDialog();
            }
        }

        /// <summary>
        /// Update data in dataSource.
        /// </summary>
        public override void UpdateList(EventChangeDataOnServerParams changeDataParams)
        {
            // Uses the base generic overload with DocumentCardView, the row type that both data
            // methods return.
            this.UpdateList<DocumentCardView>(changeDataParams);
        }

        /// <summary>
        /// Get updated data from server by id.
        /// </summary>
        protected override IPrimaryKey GetObjectForUpdate(int objectId)
        {
            // Reuses the list call with the changed object's id and keeps the first result, or
            // null when the server returns none.
            return DocumentCardClient.GetDeliveredDocumentCardViewList(objectId).FirstOrDefault();
        }

        /// <summary>
        /// Get data from server for data array in data source.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<IPrimaryKey> GetDataSource()
        {
            // Passing 0 instead of an object id gives the full list used as the grid's data
            // source.
            return DocumentCardClient.GetDeliveredDocumentCardViewList(0);
        }

		/// <summary> Освобождение ресурсов.</summary>
        /// <param name="disposing"> Истина, если управляемый ресурс должен быть удален; иначе ложь.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
        /// Метод поддержки для работы конструктора - не изменяйте 
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcNumberDocument = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcDateCreated = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTargetName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTypeDocumentName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTransportStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcId = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcCreator = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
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
            this.gridControl1.Size = new System.Drawing.Size(719, 283);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcNumberDocument,
            this.gcDateCreated,
            this.gcTargetName,
            this.gcTypeDocumentName,
            this.gcTransportStatus,
            this.gcId,
            this.gcCreator});
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView1.OptionsView.EnableAppearanceOddRow = true;
            this.gridView1.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gcId, DevExpress.Data.ColumnSortOrder.Descending)});
            // 
            // gcNumberDocument
            // 
            this.gcNumberDocument.Caption = "№ документа";
            this.gcNumberDocument.FieldName = "NumberDocument";
            this.gcNumberDocument.Name = "gcNumberDocument";
            this.gcNumberDocument.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Count, "NumberDocument", "Всього: {0}")});
            this.gcNumberDocument.Visible = true;
            this.gcNumberDocument.VisibleIndex = 0;
            this.gcNumberDocument.Width = 119;
            // 
            // gcDateCreated
            // 
            this.gcDateCreated.Caption = "Дата створення";
            this.gcDateCreated.FieldName = "DateCreated";
            this.gcDateCreated.Name = "gcDateCreated";
            this.gcDateCreated.Visible = true;
            this.gcDateCreated.VisibleIndex = 1;
            this.gcDateCreated.Width = 127;
            // 
            // gcTargetName
            // 
            this.gcTargetName.Caption = "Отримувач";
            this.gcTargetName.FieldName = "TargetName";
            this.gcTargetName.Name = "gcTargetName";
            this.gcTargetName.Visible = true;
            this.gcTargetName.VisibleIndex = 2;
            this.gcTargetName.Width = 176;
            // 
            // gcTypeDocumentName
            // 
            this.gcTypeDocumentName.Caption = "Тип";
            this.gcTypeDocumentName.FieldName = "TypeDocumentName";
            this.gcTypeDocumentName.Name = "gcTypeDocumentName";
            this.gcTypeDocumentName.Visible = true;
            this.gcTypeDocumentName.VisibleIndex = 3;
            this.gcTypeDocumentName.Width = 88;
            // 
            // gcTransportStatus
            // 
            this.gcTransportStatus.AppearanceCell.Options.UseTextOptions = true;
            this.gcTransportStatus.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.gcTransportStatus.Caption = "Транспортний статус";
            this.gcTransportStatus.FieldName = "TransportStatus";
            this.gcTransportStatus.Name = "gcTransportStatus";
            this.gcTransportStatus.Visible = true;
            this.gcTransportStatus.VisibleIndex = 4;
            this.gcTransportStatus.Width = 122;
            // 
            // gcId
            // 
            this.gcId.Caption = "gcId";
            this.gcId.FieldName = "Id";
            this.gcId.Name = "gcId";
            // 
            // gcCreator
            // 
            this.gcCreator.AppearanceHeader.Options.UseTextOptions = true;
            this.gcCreator.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.gcCreator.Caption = "Ініціатор";
            this.gcCreator.ColumnEdit = this.repositoryItemCheckEdit1;
            this.gcCreator.FieldName = "Creator";
            this.gcCreator.Name = "gcCreator";
            this.gcCreator.Visible = true;
            this.gcCreator.VisibleIndex = 5;
            this.gcCreator.Width = 70;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // DeliveredDocumentsGridForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(719, 283);
            this.Controls.Add(this.gridControl1);
            this.Name = "DeliveredDocumentsGridForm";
            this.Text = "DeliveredDocumentsGridForm";
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
