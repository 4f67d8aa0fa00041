namespace CYLEZO.Client.Forms.GridForms
{
    using CYLEZO.Client.GridUtils;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraBars;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using CYLEZO.ClientService;
    using CYLEZO.DataAccess.Views;
    using UserIUtils.Forms;
    using UserIUtils.GridContextMenu;
    using UserIUtils.Types;
    
    public sealed class SignedDocumentsGridForm : BaseGridForm, IMdiComponent
    {
        private const string NameComponentUA = "Підписані документи";
        private const string MenuItemShowDocument = "SHOW_DOCUMENT";
        private const string MenuItemHistoryDocumentStatus = "HISTORY_DOCUMENT_STATUS";
        private const string MenuItemSaveSignedDocument = "SAVE_SIGNED_DOCUMENT";

        private GridControl gridControl1;
        private GridView gridView1;
        private GridColumn gcNumberDocument;
        private GridColumn gcDateCreated;
        private GridColumn gcTargetName;
        private GridColumn gcTypeDocumentName;
        private GridColumn gcStatusDocument;
        private GridColumn gcId;
        private GridColumn gcCreator;
        private RepositoryItemCheckEdit repositoryItemCheckEdit1;

        public string GetNameComponentUA()
        {
            return NameComponentUA;
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SignedDocumentsGridForm(BarManager barManager) : base(barManager)
        {
            InitializeComponent();
            Text = NameComponentUA;
            gcStatusDocument.DisplayFormat.Format = new EnumDataFormatter();
            gridView1.OptionsFind.FindFilterColumns = gcNumberDocument.FieldName;
            BookMarkColumn = gcId;
            GridControl = gridControl1;

            gridContextMenu.RemoveItem(MenuItemEdit);
            gridContextMenu.RemoveItem(MenuItemDelete);
            gridContextMenu.RemoveItem(MenuItemAdd);

            gridContextMenu.AddGridContextItem(MenuItemShowDocument, "Перегляд документа", MenuItemIcon.Document, ShowDocumentMenuItemClick);
            gridContextMenu.AddGridContextItem(MenuItemHistoryDocumentStatus, "Стан документа", MenuItemIcon.Control_4, DocumentStatusMenuItemClick);
            gridContextMenu.AddGridContextItem(MenuItemSaveSignedDocument, "Зберегти підписи документа", MenuItemIcon.CertificatBlankGreen, SaveSignedDocumentMenuItemClick);
            gridContextMenu.DefaultCommand = MenuItemHistoryDocumentStatus;
            PreViewField = "Comment";
        }

        protected override void GridContextMenuPopup(object sender, EventArgs e)
        {
            base.GridContextMenuPopup(sender, e);

            //Кнопки редактирования находятся ниже, здесь перечислены команды,
            //которые влияют на множество записей и их можно использовать
            //когда несколько записей выделено
            if (gridView1.GetSelectedRows().Length <= 1) return;
            gridContextMenu.EnableContextMenuItems(false);
            foreach (var item in new[] { MenuItemSearch, MenuItemRefresh, MenuItemPreview })
                gridContextMenu.EnabledContextMenuItem(item, true);
        }


        private void ShowDocumentMenuItemClick()
        {
            var selectedDocCard = gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null) return;

            using (var actionProgress = new ProgressForm((state, step) =>
                                                            {
                                                                BussinesUtilit.ShowDocument(selectedDocCard);
                                                                return true;
                                                            }, 
                                                            1))
            {
                actionProgress.ShowDialog();
            }
        }

        private void DocumentStatusMenuItemClick()
        {
            var selectedDocCard = gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null) return;
            var status = new ViewHistoryDocumentStatus(selectedDocCard.Id);
            using (status)
                if (!status.FormNotMustVisible)
                    status.ShowDialog();
        }

        private void SaveSignedDocumentMenuItemClick()
        {
            var selectedDocCard = gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null) return;

            try
            {
                var signatures = DocumentCardClient.GetDocumentFileWithSigns(selectedDocCard.Id);

                if (signatures.Length == 0)
                {
                    XtraMessageBox.Show(@"Виникла помилка під час збереження підписів документа", @"Збереження підписів документа",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                var fileName = string.Format("{0}.der", selectedDocCard.NumberDocument);

                var result = UserIUtils.Types.ShowDialog.ShowDialogSaveFile(new System.IO.MemoryStream(signatures), fileName);

                if (!string.IsNullOrEmpty(result))
                    XtraMessageBox.Show(@"Підписи документа були успішно збережені",
                                        @"Збереження підписів документа", MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
            }
            catch(Exception ex)
            {
                XtraMessageBox.Show(ex.Message, @"Збереження підписів документа",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public override void UpdateList(EventChangeDataOnServerParams changeDataParams)
        {
            UpdateList<DocumentCardView>(changeDataParams);
        }

        protected override IPrimaryKey GetObjectForUpdate(int objectId)
        {
            return DocumentCardClient.GetSignedDocumentCardViewList(objectId).FirstOrDefault();
        }

        protected override IEnumerable<IPrimaryKey> GetDataSource()
        {
            return DocumentCardClient.GetSignedDocumentCardViewList(0);
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcNumberDocument = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcDateCreated = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTargetName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTypeDocumentName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcStatusDocument = new DevExpress.XtraGrid.Columns.GridColumn();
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
            this.gridControl1.Size = new System.Drawing.Size(701, 273);
            this.gridControl1.TabIndex = 0;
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
            this.gcStatusDocument,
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
            this.gcNumberDocument.Width = 99;
            // 
            // gcDateCreated
            // 
            this.gcDateCreated.Caption = "Дата створення";
            this.gcDateCreated.FieldName = "DateCreated";
            this.gcDateCreated.Name = "gcDateCreated";
            this.gcDateCreated.Visible = true;
            this.gcDateCreated.VisibleIndex = 1;
            this.gcDateCreated.Width = 106;
            // 
            // gcTargetName
            // 
            this.gcTargetName.Caption = "Отримувач";
            this.gcTargetName.FieldName = "TargetName";
            this.gcTargetName.Name = "gcTargetName";
            this.gcTargetName.Visible = true;
            this.gcTargetName.VisibleIndex = 2;
            this.gcTargetName.Width = 147;
            // 
            // gcTypeDocumentName
            // 
            this.gcTypeDocumentName.Caption = "Тип";
            this.gcTypeDocumentName.FieldName = "TypeDocumentName";
            this.gcTypeDocumentName.Name = "gcTypeDocumentName";
            this.gcTypeDocumentName.Visible = true;
            this.gcTypeDocumentName.VisibleIndex = 3;
            this.gcTypeDocumentName.Width = 103;
            // 
            // gcStatusDocument
            // 
            this.gcStatusDocument.AppearanceCell.Options.UseTextOptions = true;
            this.gcStatusDocument.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.gcStatusDocument.Caption = "Статус";
            this.gcStatusDocument.FieldName = "StatusDocument";
            this.gcStatusDocument.Name = "gcStatusDocument";
            this.gcStatusDocument.Visible = true;
            this.gcStatusDocument.VisibleIndex = 4;
            this.gcStatusDocument.Width = 60;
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
            this.gcCreator.Width = 65;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // SignedDocumentsGridForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(701, 273);
            this.Controls.Add(this.gridControl1);
            this.Name = "SignedDocumentsGridForm";
            this.Text = "UserRoleGridForm";
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
