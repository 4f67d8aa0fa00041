using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Client.Forms.EditForms;
using UserIUtils.Forms;

namespace CYLEZO.Client.Forms.GridForms
{
    public sealed class SendOffDocumentsGridForm : BaseGridForm, Client.GridUtils.IMdiComponent
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private const string NameComponentUA = "Документи, що підлягають відправці";

		public string GetNameComponentUA()
		{
			return NameComponentUA;
		}
		
        private const string MenuItemSend = "SEND_DOCUMENT";
        private const string MenuItemErrorDetaile = "ERROR_DETAILE";
        private const string MenuItemShowDocument = "SHOW_DOCUMENT";
        private const string MenuItemShowHistoryTransportStatuse = "SHOW_HISTORY_TRANSPORT_STATUSE";
        private const string MenuItemHistoryDocumentStatus = "HISTORY_DOCUMENT_STATUS";

        /// <summary>
        /// Конструктор формы. Реализующий функции конструктора по умолчанию
        /// с помощью методов <see cref="BaseGridForm"/> формирует основную
        /// структуру грида с данными
        /// </summary>
        /// <param name="barManager">Менеджер панелей Bar</param>
        public SendOffDocumentsGridForm(DevExpress.XtraBars.BarManager barManager)
            : base(barManager)
        {
            InitializeComponent();
            gcStatusDocument.DisplayFormat.Format = new Client.GridUtils.EnumDataFormatter();
            gcTransportStatus.DisplayFormat.Format = new Client.GridUtils.EnumDataFormatter();

            gridView1.OptionsFind.FindFilterColumns = gcNumberDocument.FieldName;
            //Устанавливаем колонку для закладки
            BookMarkColumn = gcId;
            // customize base grid form
            GridControl = gridControl1;
            Text = NameComponentUA;

            #region CustomContextMenu
            //у нас свой набор элементов контекстного меню
            gridContextMenu.RemoveItem(MenuItemEdit);
            gridContextMenu.RemoveItem(MenuItemDelete);
            gridContextMenu.RemoveItem(MenuItemAdd);

            gridContextMenu.AddGridContextItem(MenuItemShowDocument, "Перегляд документа", MenuItemIcon.View, ShowDocumentMenuItemClick);
            gridContextMenu.AddGridContextItem(MenuItemHistoryDocumentStatus, "Стан документа", MenuItemIcon.Status, DocumentStatusMenuItemClick);
            gridContextMenu.AddGridContextItem(MenuItemSend, "Відправити документи", MenuItemIcon.Send, SendDocumentMenuItemClick, new UserIUtils.GridContextMenu.ContextBarShortCut(Keys.F6, true));
            gridContextMenu.AddGridContextItem(MenuItemErrorDetaile, "Детальна інформація про помилку", MenuItemIcon.Information, ErrorDetailMenuItemClick);
            gridContextMenu.AddGridContextItem(MenuItemShowHistoryTransportStatuse, "Історія транспортних статусів документа", MenuItemIcon.History3, TransportStatusMenuItemClick);
            gridContextMenu.DefaultCommand = MenuItemHistoryDocumentStatus; 
            PreViewField = "Comment";

            //Устанавливаем стили визуализации для грида
            AddRowStyles(Options.ClientOptions.LoadConfig(), gcTransportStatus, gridView1);

            #endregion
        }

       //контроль доступа к кнопкам панели формы
        protected override void GridContextMenuPopup(object sender, EventArgs e)
        {
            base.GridContextMenuPopup(sender, e);
            
            if (gridView1.GetSelectedRows().Length > 1)
            {
                gridContextMenu.EnableContextMenuItems(false);
                foreach (var itemName in (new string[]{ MenuItemSearch, MenuItemRefresh, MenuItemSend, MenuItemPreview}))
                {
                    gridContextMenu.EnabledContextMenuItem(itemName, true);
                }
            }
            // для всех остальных случаев контролируем доступ в зависимости от типа объекта в гриде
            else if (gridView1.GetFocusedRow() is DocumentCardView)
            {
                var documentCardView = gridView1.GetFocusedRow() as DocumentCardView;
                if(documentCardView != null)
                    gridContextMenu[MenuItemErrorDetaile].Enabled = (
                                        (documentCardView.TransportStatus == TransportStatus.Error)
                                        || (documentCardView.TransportStatus == TransportStatus.GatewayError)
                                        || (documentCardView.TransportStatus == TransportStatus.Запечатан)
                                                                );
                
            }

        }

        /// <summary>
        /// Обработчик нажатия кнопки меню "Отправка документа
        /// </summary>
        private void SendDocumentMenuItemClick()
        {
            if (gridView1.SelectedRowsCount > 0)
            {
                int[] selectindexes = gridView1.GetSelectedRows();
                List<DocumentCardView> listDocuments = selectindexes.Select(i => gridView1.GetRow(i)).OfType<DocumentCardView>().ToList();
                List<int> idDocuments = listDocuments.Select(docCardView => docCardView.Id).ToList();
                if (ClientService.ServerOptionsClient.GetServerOptions().UseEncryption)
                {
                    List<string> invalidOrgs = listDocuments.Select(doc => doc.IdTargetDocument).Distinct().Select(CYLEZO.ClientService.UserClient.GetOrganizationView).Where(org => org.CertForEncryption == null || org.CertForEncryption.Length == 0 ).Select(orgView => orgView.Name).ToList();
                    if (invalidOrgs.Any() && MessageBox.Show(String.Format("Організації '{0}' не мають сертифікатів для шифрування. Документи для цих організацій будуть відправлені в незашифрованому вигляді.\nПродовжити відправку документів?", String.Join(", ", invalidOrgs)), "Відправлення документів", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                    {
                        return;
                    }
                }
                ProgressForm sendDocuments = new ProgressForm(delegate(object arg, int index)
                {
                    DocumentCardClient.SendDocument(idDocuments[index]);
                    return true;
                }, idDocuments.Count, null);
                sendDocuments.ShowDialog();
            }
            else
            {
                XtraMessageBox.Show("Не вибрано жодного документа", "Відправлення документів", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Обработчик нажатия кнопки меню "Детальная информация об ошибке"
        /// </summary>
        private void ErrorDetailMenuItemClick()
        {
            var docCard = gridView1.GetFocusedRow() as DocumentCardView;
            if (docCard != null)
            {
                try {
                    var doctranportstatus = DocumentCardClient.GetDocumentTransportStatus(docCard.Id);
                    using (CommentEdit ce = new CommentEdit("Опис помилки"))
                    {
                        ce.ButtonCaptionInVoewMode = "OK";
                        ce.Comment = doctranportstatus.Comment;
                        ce.ViewLoadCommentFromFileBtn = false;
                        ce.ShowDialog();
                    }
                }
                catch(Exception ex)
                {
                    XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// Обработчик нажатия кнопки меню "Открыть для просмотра"
        /// </summary>
        private void ShowDocumentMenuItemClick()
        {
            DocumentCardView selectedDocCard = gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
            {
                return;
            }
            ProgressForm progressForm = new ProgressForm(delegate (object param0, int param1) {
                BussinesUtilit.ShowDocument(selectedDocCard);
                return true;
            }, 1, null);
            try
            {
                progressForm.ShowDialog();
            }
            finally
            {
                if (progressForm != null)
                {
                    progressForm.Dispose();
                }
            }
        }

        /// <summary>
        /// Обработчик нажатия кнопки меню "Статус"
        /// </summary>
        private void DocumentStatusMenuItemClick()
        {
            var selectedRow = gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedRow == null)
                return;
            using (ViewHistoryDocumentStatus  viewHistoryDocument = new ViewHistoryDocumentStatus(selectedRow.Id))
            {
                if (viewHistoryDocument.FormNotMustVisible)
                    return;
                else
                    viewHistoryDocument.ShowDialog();
            }
        }

       /// <summary>
        /// Обработчик нажатия кнопки меню "История транспортных статусов"
        /// </summary>
        private void TransportStatusMenuItemClick()
        {
            var selectedRow = gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedRow == null)
                return;
            using (var viewHistoryTransportStatus = new ViewHistoryTransportStatus(selectedRow.Id))
            {
                if (viewHistoryTransportStatus.FormNotMustVisible)
                    return;
                else
                    viewHistoryTransportStatus.ShowDialog();
            }
        }

        public override void UpdateList(EventChangeDataOnServerParams changeDataParams)
        {
            UpdateList<DocumentCardView>(changeDataParams);
        }
        /// <summary>
        /// Переопределяем метод выборки объекта для обновления по заданному первичному ключу
        /// </summary>
        /// <param name="objectId">Ключ записи</param>
        /// <returns></returns>
        protected override IPrimaryKey GetObjectForUpdate(int objectId)
        {
            return DocumentCardClient.GetDocumentCardViewToSendList(objectId).FirstOrDefault();
        }


        protected override IEnumerable<IPrimaryKey> GetDataSource()
        {
            return DocumentCardClient.GetDocumentCardViewToSendList(0);
        }

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора - не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcNumberDocument = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcDateCreated = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTargetName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTypeDocumentName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcStatusDocument = new DevExpress.XtraGrid.Columns.GridColumn();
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
            this.gcNumberDocument.Width = 88;
            // 
            // gcDateCreated
            // 
            this.gcDateCreated.Caption = "Дата створення";
            this.gcDateCreated.FieldName = "DateCreated";
            this.gcDateCreated.Name = "gcDateCreated";
            this.gcDateCreated.Visible = true;
            this.gcDateCreated.VisibleIndex = 1;
            this.gcDateCreated.Width = 94;
            // 
            // gcTargetName
            // 
            this.gcTargetName.Caption = "Отримувач";
            this.gcTargetName.FieldName = "TargetName";
            this.gcTargetName.Name = "gcTargetName";
            this.gcTargetName.Visible = true;
            this.gcTargetName.VisibleIndex = 2;
            this.gcTargetName.Width = 131;
            // 
            // gcTypeDocumentName
            // 
            this.gcTypeDocumentName.Caption = "Тип";
            this.gcTypeDocumentName.FieldName = "TypeDocumentName";
            this.gcTypeDocumentName.Name = "gcTypeDocumentName";
            this.gcTypeDocumentName.Visible = true;
            this.gcTypeDocumentName.VisibleIndex = 3;
            this.gcTypeDocumentName.Width = 92;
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
            this.gcStatusDocument.Width = 76;
            // 
            // gcTransportStatus
            // 
            this.gcTransportStatus.AppearanceCell.Options.UseTextOptions = true;
            this.gcTransportStatus.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.gcTransportStatus.Caption = "Транспортний статус";
            this.gcTransportStatus.FieldName = "TransportStatus";
            this.gcTransportStatus.Name = "gcTransportStatus";
            this.gcTransportStatus.Visible = true;
            this.gcTransportStatus.VisibleIndex = 5;
            this.gcTransportStatus.Width = 79;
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
            this.gcCreator.VisibleIndex = 6;
            this.gcCreator.Width = 68;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // SendOffDocumentsGridForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(701, 273);
            this.Controls.Add(this.gridControl1);
            this.Name = "SendOffDocumentsGridForm";
            this.Text = "UserRoleGridForm";
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcNumberDocument;
        private DevExpress.XtraGrid.Columns.GridColumn gcDateCreated;
        private DevExpress.XtraGrid.Columns.GridColumn gcTargetName;
        private DevExpress.XtraGrid.Columns.GridColumn gcTypeDocumentName;
        private DevExpress.XtraGrid.Columns.GridColumn gcStatusDocument;
        private DevExpress.XtraGrid.Columns.GridColumn gcTransportStatus;
        private DevExpress.XtraGrid.Columns.GridColumn gcId;
        private DevExpress.XtraGrid.Columns.GridColumn gcCreator;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
    }
}
