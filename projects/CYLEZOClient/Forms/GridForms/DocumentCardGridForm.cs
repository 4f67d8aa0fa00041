/*
 * Shows the current user's document cards in a DevExpress grid and offers a right-click menu of
 * actions on them. The constructor builds the grid, swaps the base Edit and Add items for
 * document-specific items with string keys, and sets the default command. GridContextMenuPopup
 * uses those same keys to enable items from the selection count and the focused card's status,
 * creator flag, report and ticket fields, plus a server lookup of the document type. Each action
 * reads the focused row as a DocumentCardView, stops silently on null, and then hands off to
 * client or business helpers or to a modal dialog. The base class loads rows through GetDataSource
 * and refreshes single rows through GetObjectForUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

using CYLEZO.BussinesService;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;

using UserIUtils.Forms;
using UserIUtils.Types;
using UserIUtils.GridContextMenu;

using CYLEZO.Options;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Client.Forms.EditForms;
using CYLEZO.Client.GridUtils;


namespace CYLEZO.Client.Forms.GridForms
{
	/// <summary>
	/// Форма списка "Документы"
	/// </summary>
	public class DocumentCardGridForm : BaseGridForm, IMdiComponent
	{
        /// <summary>
        /// Used both as the form caption, which the constructor sets through Text, and as the value
        /// returned by GetNameComponentUA.
        /// </summary>
        private const string NameComponentUA = "Всі документи";
        /// <summary>
        /// идентификатор пункта "Перегляд документа"
        /// </summary>
		private const string MenuItemShowDocument = "SHOW_DOCUMENT";
        /// <summary>
        /// идентификатор пункта "Перевірка підписів"
        /// </summary>
        private const string MenuItemCheckSignatures = "CHECK_SIGNATURES";
        /// <summary>
        /// идентификатор пункта "Детальна перевірка підписів"
        /// </summary>
        private const string MenuItemCheckSignaturesDetaile = "CHECK_SIGNATURES_DETAILE";
        /// <summary>
        /// идентификатор пункта "Стан документа"
        /// </summary>
        private const string MenuItemHistoryDocumentStatus = "HISTORY_DOCUMENT_STATUS";
        /// <summary>
        /// идентификатор пункта "Історія транспортних статусів"
        /// </summary>
        private const string MenuItemShowHistoryTransportStatuse = "SHOW_HISTORY_TRANSPORT_STATUSE";
        /// <summary>
        /// идентификатор пункта "Додати підписи"
        /// </summary>
        private const string MenuItemIntegratedSigningDocuments = "INTEGRATED_SIGNING_DOCUMENTS";
        /// <summary>
        /// идентификатор пункта "Повторна обробка документа"
        /// </summary>
        private const string MenuItemReprocessAutoDocument = "REPROCESS_AUTODOCUMENT";
        /// <summary>
        /// идентификатор пункта "Зберегти документ"
        /// </summary>
        private const string MenuItemSaveDocumentFile = "SAVE_DOCUMENT";
        /// <summary>
        /// идентификатор пункта "Відправити квитанцію"
        /// </summary>
        private const string MenuItemResendAutoTicket = "RESEND_AUTOTICKET";
        /// <summary>
        /// идентификатор пункта "Перегляд звіту"
        /// </summary>
        private const string MenuItemViewReport = "VIEW_REPORT";
        /// <summary>
        /// идентификатор пункта "Зберегти підписи документа"
        /// </summary>
        private const string MenuItemSaveSignedDocument = "SAVE_SIGNED_DOCUMENT";
        /// <summary>
        /// идентификатор пункта "Зберегти звіт"
        /// </summary>
        private const string MenuItemSaveReport = "SAVE_REPORT";

        /// <summary>
        /// Grid, view and columns are created in InitializeComponent, so the constructor may touch
        /// them only after that call.
        /// </summary>
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcNumberDocument;
        private DevExpress.XtraGrid.Columns.GridColumn gcDateCreated;
        private DevExpress.XtraGrid.Columns.GridColumn gcTransportStatus;
        private DevExpress.XtraGrid.Columns.GridColumn gcTargetName;
        private DevExpress.XtraGrid.Columns.GridColumn gcTypeDocumentName;
        private DevExpress.XtraGrid.Columns.GridColumn gcStatusDocument;
        private DevExpress.XtraGrid.Columns.GridColumn gcId;
        private DevExpress.XtraGrid.Columns.GridColumn gcCreator;
        /// <summary>
        /// Check editor assigned to the Creator column, so that boolean is drawn as a checkbox
        /// instead of text.
        /// </summary>
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;

        /// <summary>
        /// The override only forwards to the base, but sealing it means the Text assignment in the
        /// constructor cannot reach an override in a derived class.
        /// </summary>
        public override sealed string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}
        public string GetNameComponentUA()
        {
            return NameComponentUA;
        }

        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="barManager">Менеджер контекстных меню формы</param>
        public DocumentCardGridForm(BarManager barManager)
            : base(barManager)
        {
            // Must run first, because every following line dereferences columns, the view or the
            // grid control that it creates.
            InitializeComponent();

            // Both status columns get an EnumDataFormatter as their display format. The next line
            // limits the find panel to the document number field.
            this.gcStatusDocument.DisplayFormat.Format = new EnumDataFormatter();
            this.gcTransportStatus.DisplayFormat.Format = new EnumDataFormatter();
            ((ColumnViewOptionsFind)this.gridView1.OptionsFind).FindFilterColumns = this.gcNumberDocument.FieldName;
            
			// Hands the hidden Id column and this grid control to base-class properties that the
			// inherited list code works against.
			BookMarkColumn = gcId;		
			this.GridControl = this.gridControl1;
			//Удаляем пункты меню Редактировать и Добавить
			gridContextMenu.RemoveItem(MenuItemEdit);
			gridContextMenu.RemoveItem(MenuItemAdd);

            // Each item is registered under a key constant. GridContextMenuPopup and
            // DefaultCommand look items up by the same key, so each key must stay unique and match
            // its constant.
            gridContextMenu.AddGridContextItem(MenuItemShowDocument, "Перегляд документа", MenuItemIcon.DocumentAttach, new Action(this.ShowDocumentMenuItemClick));
            gridContextMenu.AddGridContextItem(MenuItemCheckSignatures, "Перевірка підписів", MenuItemIcon.PaperProperties, new Action(this.CheckSignaturesMenuItemClick));
            gridContextMenu.AddGridContextItem(MenuItemCheckSignaturesDetaile, "Детальна перевірка підписів", MenuItemIcon.Certification, new Action(this.CheckSignDetailedMenuItemClick));
            gridContextMenu.AddGridContextItem(MenuItemHistoryDocumentStatus, "Стан документа", MenuItemIcon.MessageStatus, new Action(this.DocumentStatusMenuItemClick));
            gridContextMenu.AddGridContextItem(MenuItemShowHistoryTransportStatuse, "Історія транспортних статусів документа", MenuItemIcon.EnvelopeShow, new Action(this.TransportStatusMenuItemClick));
            gridContextMenu.AddGridContextItem(MenuItemIntegratedSigningDocuments, "Додати підписи", MenuItemIcon.Signed, new Action(this.IntegratedSignMenuItemClick));
            gridContextMenu.AddGridContextItem(MenuItemReprocessAutoDocument, "Повторна обробка документа", MenuItemIcon.Autoreport, new Action(this.ReprocessDocumentMenuItemClick));
            gridContextMenu.AddGridContextItem(MenuItemSaveDocumentFile, "Зберегти документ", MenuItemIcon.DocumentSave, new Action(this.SaveDocumentMenuItemClick));        
            gridContextMenu.AddGridContextItem(MenuItemSaveSignedDocument, "Зберегти підписи документа", MenuItemIcon.DocumentSave, new Action(this.SaveSignedDocumentMenuItemClick));
            gridContextMenu.AddGridContextItem(MenuItemResendAutoTicket, "Відправити квитанцію", MenuItemIcon.EnvelopeSend, new Action(this.ResendTicketMenuItemClick));
            gridContextMenu.AddGridContextItem(MenuItemViewReport, "Перегляд звіту", MenuItemIcon.DocumentAttach, new Action(this.ShowReportMenuItemClick));
            gridContextMenu.AddGridContextItem(MenuItemSaveReport, "Зберегти звіт", MenuItemIcon.DocumentSave, new Action(this.SaveReportMenuItemClick));


            // Refers to an item by key, so it must name one that was added above.
            gridContextMenu.DefaultCommand = MenuItemHistoryDocumentStatus;

            // Names the Comment field for the base's preview setting, which the MenuItemPreview
            // item relates to.
            this.PreViewField = "Comment";
            this.Text = NameComponentUA;
			// Row styling comes from the loaded client configuration and is applied through the
			// transport status column of this view.
			AddRowStyles(ClientOptions.LoadConfig(), gcTransportStatus, gridView1);
		}
		/// <summary>
		/// Действия по нажатию на кнопку удалить
		/// </summary>
		protected override void DeleteMenuItemClick()
		{
			// The single-row prompt keeps a literal {0}. For example, formatting with "документ №
			// '{0}'" and "документом" yields "...видалити документ № '{0}'?..." because inserted
			// arguments are not parsed again, which leaves that slot for DeleteRowsFromGrid to
			// fill. The second prompt is the plural form, and DeleteDocumentCard is passed as the
			// delete action.
			DeleteRowsFromGrid<DocumentCardView>(string.Format("Ви дійсно бажаєте видалити {0}?\n" + 
                                                                "В разі видалення буде втрачено всі дані, пов’язані з {1}!",
                                                                "документ № '{0}'", 
                                                                "документом"),
                                                 string.Format("Ви дійсно бажаєте видалити {0}?\n" +
                                                                "В разі видалення буде втрачено всі дані, пов’язані з {1}!",
                                                                 "документи",
                                                                 "документами"),
				                                "Видалення документів", 
				                                DocumentCardClient.DeleteDocumentCard);
		}

        private void ShowDocumentMenuItemClick()
        {
            // Every handler acts on the focused row only, even when several rows are selected. If
            // no data row is focused the cast yields null and nothing happens.
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;
            
            // The display call runs inside a modal ProgressForm. The delegate captures the
            // selected card and returns true once ShowDocument has returned.
            using (ProgressForm showDocument = new ProgressForm(
    delegate
    {
        BussinesUtilit.ShowDocument(selectedDocCard);
        return true;
    },
    1, null))
            {
                showDocument.ShowDialog();
            }
        }

        private void CheckSignaturesMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;
            // Signatures are checked by document Id alone, with no dialog created here.
            ClientSignatureUtils.CheckDocumentSignatures(selectedDocCard.Id);
        }

        private void CheckSignDetailedMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;

            // The form is built first and then checked. If FormNotMustVisible is set, the dialog
            // is skipped, but the using block still disposes the form.
            using (ViewDetaileDocumentSignature frm = new ViewDetaileDocumentSignature(selectedDocCard.Id))
            {
                if (!frm.FormNotMustVisible)
                    frm.ShowDialog();
                
            };
        }

        private void DocumentStatusMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;


            // Follows the same construct, check and show pattern as the detailed signature check,
            // here for the status history by Id.
            using (ViewHistoryDocumentStatus frm = new ViewHistoryDocumentStatus(selectedDocCard.Id))
            {
                if (!frm.FormNotMustVisible)
                    frm.ShowDialog();
            }
        }

        private void TransportStatusMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;

            // Follows the same pattern for the transport status history.
            using (ViewHistoryTransportStatus frm = new ViewHistoryTransportStatus(selectedDocCard.Id))
            {
                if (!frm.FormNotMustVisible)
                    frm.ShowDialog();
            }
        }

        private void IntegratedSignMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;

            // Unlike the other dialogs, this one gets the whole card plus
            // ClientSignatureUtils.SignedDocument and is shown with this form as its owner.
            using (IntegratedSigningDocumentsEdit frmEdit = new IntegratedSigningDocumentsEdit(selectedDocCard, ClientSignatureUtils.SignedDocument))
            {
                if (frmEdit.FormNotMustVisible)
                    return;
                frmEdit.ShowDialog(this);
                
            }
        }

        private void ReprocessDocumentMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;

            // Reprocessing is delegated in full. The menu item is enabled only under the
            // conditions set in GridContextMenuPopup.
            BussinesUtilit.DocumentAutomaticReprocessing(selectedDocCard, false);
        }

        private void SaveDocumentMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;
            // Saving, including any file dialog, is left entirely to BussinesUtilit.
            BussinesUtilit.SaveDocumentFile(selectedDocCard);
        }

        private void ResendTicketMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;

            try
            {
                // The success message appears only if the send call returns without throwing. Any
                // exception is replaced by a generic error message and its details are not shown.
                DocumentCardClient.SendDocumentTicket(selectedDocCard.Id);
                XtraMessageBox.Show("Квитанцію успішно відправлено",
                                    "Відправка квитанції",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
            }
            catch (Exception)
            {
                XtraMessageBox.Show("Виникла помилка під час відправки квитанції для документа",
                                    "Відправка квитанції",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }
           
        }


        private void ShowReportMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;

            try
            {
                // A null or empty buffer is turned into an exception, so the outer catch shows
                // "report missing" to the user.
                byte[] buffer = DocumentCardClient.GetReportMessage(selectedDocCard.Id);
                if (buffer == null || buffer.Length == 0)
                    throw new Exception("Звіт для документа відсутній");
                string fileName = String.Empty;
                byte[] fileBody;
                // Tries to split the buffer into an embedded file name and body. If either call
                // throws, the whole raw buffer is used as the body under a timestamped .txt name.
                try
                {
                    // GetFileName drops any directory part of the embedded name, so the file lands
                    // directly in the temp folder.
                    fileName = Path.GetFileName(FileUtil.GetFileNameFromContent(buffer));
                    fileBody = FileUtil.GetFileBodyFromContent(buffer);
                }
                catch (Exception  )
                {
                    fileName = string.Format("Report_{0}.txt", DateTime.Now.Ticks);
                    fileBody = buffer;
                }
                // Catches names that are empty, blank or made only of dots. For example, " . "
                // trims to ".", then to "", giving length 0, so the Report_<ticks>.txt fallback is
                // used.
                if (String.IsNullOrEmpty(fileName) || fileName.Trim().Trim('.').Length == 0)
                    fileName = string.Format("Report_{0}.txt", DateTime.Now.Ticks);

                // FileMode.Create overwrites an earlier temp file with the same name, for example
                // the same report opened twice.
                string tmpFile = Path.Combine(Path.GetTempPath(), fileName);
                using (FileStream fs = new FileStream(tmpFile, FileMode.Create))
                    fs.Write(fileBody, 0, fileBody.Length);
                
                // The temp file is opened from disk and is not deleted here.
                BussinesUtilit.ShowDocument(tmpFile);

            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message,
                                    "Перегляд звіту до документа",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }
        }

        private void SaveSignedDocumentMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;

            try
            {
                // A zero-length result gives the error message below. A null result throws a
                // NullReferenceException on .Length, which the outer catch shows as its message.
                byte[] docBuffer = DocumentCardClient.GetDocumentFileWithSigns(selectedDocCard.Id);
                if (docBuffer.Length == 0)
                {
                    XtraMessageBox.Show("Виникла помилка під час збереження підписів документа",
                                        "Збереження підписів документа",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                }
                else
                {
                    // The default file name is the document number with a .der extension.
                    string fileName = String.Format("{0}.der", selectedDocCard.NumberDocument);
                    // The success message appears only when the save helper returns a non-empty
                    // string.
                    string saved = UserIUtils.Types.ShowDialog.ShowDialogSaveFile(new MemoryStream(docBuffer), fileName);
                    if (!String.IsNullOrEmpty(saved))
                        XtraMessageBox.Show("Підписи документа були успішно збережені", 
                                            "Збереження підписів документа", 
                                            MessageBoxButtons.OK, 
                                            MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message,
                                    "Збереження підписів документа",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }
        }

        private void SaveReportMenuItemClick()
        {
            DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
            if (selectedDocCard == null)
                return;
            // Delegated in full. The item is enabled only when the card has a Report.
            BussinesUtilit.SaveDocumentReport(selectedDocCard);

        }

		#region Работа с контекстным меню
		/// <summary>
		/// Событие открытия формы контекстного меню
		/// </summary>
		protected override void GridContextMenuPopup(object sender, EventArgs e)
		{
            // The base runs first, so every Enabled value set below overrides what the base set.
            base.GridContextMenuPopup(sender, e);

            // With more than one row selected, every item is disabled and then only Delete,
            // Refresh, Search and Preview are turned back on, since the remaining actions read
            // just the focused row.
            if (this.gridView1.GetSelectedRows().Length > 1)
            {
                gridContextMenu.EnableContextMenuItems(false);

                foreach (string key in new string[] { MenuItemDelete, 
                                                      MenuItemRefresh, 
                                                      MenuItemSearch, 
                                                      MenuItemPreview
                                                    })
                    gridContextMenu.EnabledContextMenuItem(key, true);
            }
            else
            {
                // With no focused data row, the popup keeps whatever state the base left.
                DocumentCardView selectedDocCard = this.gridView1.GetFocusedRow() as DocumentCardView;
                if (selectedDocCard == null)
                    return;
                
                // Statuses for which "Додати підписи" is enabled.
                List<DocumentStatuseEnum> availableForIntegratedStatus = new List<DocumentStatuseEnum>()
                    {
                        DocumentStatuseEnum.OK, DocumentStatuseEnum.AutoOK, 
                            DocumentStatuseEnum.AutoVerificationError
                    };
                // Statuses for which both signature-check items are enabled. OK is added only for
                // cards where Creator is false.
                List<DocumentStatuseEnum> availableForCheckSignaturesStatus = new List<DocumentStatuseEnum>()
                    {
                        DocumentStatuseEnum.AutoOK, 
                        DocumentStatuseEnum.AutoVerificationError, DocumentStatuseEnum.Quarantine,
                          DocumentStatuseEnum.AutoSendOK 
                    };
                // For example, a card in status OK with Creator true gets both check items
                // disabled. The same card with Creator false gets them enabled.
                if (!selectedDocCard.Creator)
                    availableForCheckSignaturesStatus.Add(DocumentStatuseEnum.OK);
                
                
                DocumentStatuseEnum currentStatus = selectedDocCard.StatusDocument;
                gridContextMenu[MenuItemCheckSignatures].Enabled = availableForCheckSignaturesStatus.Contains(currentStatus);
                gridContextMenu[MenuItemCheckSignaturesDetaile].Enabled = availableForCheckSignaturesStatus.Contains(currentStatus);
                // Chained assignment: the view and save report items share one value, true only
                // when Report is not null.
                gridContextMenu[MenuItemViewReport].Enabled = gridContextMenu[MenuItemSaveReport].Enabled = (selectedDocCard.Report != null);

                gridContextMenu[MenuItemIntegratedSigningDocuments].Enabled = availableForIntegratedStatus.Contains(selectedDocCard.StatusDocument);
               
                try
                {
                    // Each single-row popup queries the server for the document type. A null
                    // result is turned into an exception so it follows the same error path as a
                    // failed call.
                    OwnerDocumentTypeView typeInfo = OwnerDocumentTypeClient.GetOwnerDocumentTypeView(selectedDocCard.IdTypeDocument);
                    if (typeInfo == null)
                        throw new Exception("не знайдено інформацію про тип документа з ідентифікатором " + selectedDocCard.IdTypeDocument);
                    // Reprocessing needs a type with UseOuterProcessor, a status other than
                    // AutoSendOK, and a card not marked Creator.
                    gridContextMenu[MenuItemReprocessAutoDocument].Enabled = typeInfo.UseOuterProcessor &&
                            selectedDocCard.StatusDocument != DocumentStatuseEnum.AutoSendOK && !selectedDocCard.Creator;
                    // Set inside the try block, so it is skipped together with the reprocess item
                    // when the type lookup fails.
                    gridContextMenu[MenuItemResendAutoTicket].Enabled = selectedDocCard.Ticket != null;
                }
                catch (Exception ex)
                {
                    // On failure the menu is hidden and the method returns, so the save-signatures
                    // item below keeps its earlier state.
                    XtraMessageBox.Show(ex.Message, "Помилка отримання інформації про тип документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    gridContextMenu.HidePopup();
                    return;
                }

                // Saving signatures is disabled only for OK and NotVerification. All other
                // statuses, including any added later, enable it.
                gridContextMenu[MenuItemSaveSignedDocument].Enabled = selectedDocCard.StatusDocument != DocumentStatuseEnum.OK &&
                                                                      selectedDocCard.StatusDocument != DocumentStatuseEnum.NotVerification;
                                                                       

            }
		}
		#endregion
		
		/// <summary>
		/// Обработчик события хотябы одного изменения из другого приложения
		/// </summary>
		/// <param name="changeDataParams">Параметры обновления</param>
		public override void UpdateList(EventChangeDataOnServerParams changeDataParams)
		{
            // Delegates to the generic base refresh, typed to DocumentCardView.
            UpdateList<DocumentCardView>(changeDataParams);
		}
		

		/// <summary>
		/// Fetches one fresh view by Id, which the base uses to refresh a single changed row.
		/// </summary>
		protected override IPrimaryKey GetObjectForUpdate(int objectId)
		{
            return DocumentCardClient.GetDocumentCardView(objectId);
		}

        /// <summary>
        /// Loads only the cards for the current user's Id. The override is sealed so derived forms
        /// cannot change the data source.
        /// </summary>
        protected override sealed IEnumerable<IPrimaryKey> GetDataSource()
        {
            IEnumerable<DocumentCardView> retSource = DocumentCardClient.GetDocumentCardViewList(HighUsageClientVariable.UserId);
            return retSource;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer container, if one exists, before the base disposes the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The Id column is added but left invisible, yet the view sorts by it in
        /// descending order. The number column carries a Count summary, and transport status has
        /// VisibleIndex 5, after the status column. The Text set at the end is replaced by the
        /// constructor, which assigns Text after this method returns.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcNumberDocument = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcDateCreated = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTransportStatus = new DevExpress.XtraGrid.Columns.GridColumn();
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
            this.gcTransportStatus,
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
            this.gcNumberDocument.Width = 172;
            // 
            // gcDateCreated
            // 
            this.gcDateCreated.Caption = "Дата створення";
            this.gcDateCreated.FieldName = "DateCreated";
            this.gcDateCreated.Name = "gcDateCreated";
            this.gcDateCreated.Visible = true;
            this.gcDateCreated.VisibleIndex = 1;
            this.gcDateCreated.Width = 88;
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
            this.gcTransportStatus.Width = 70;
            // 
            // gcTargetName
            // 
            this.gcTargetName.Caption = "Отримувач";
            this.gcTargetName.FieldName = "TargetName";
            this.gcTargetName.Name = "gcTargetName";
            this.gcTargetName.Visible = true;
            this.gcTargetName.VisibleIndex = 2;
            this.gcTargetName.Width = 120;
            // 
            // gcTypeDocumentName
            // 
            this.gcTypeDocumentName.Caption = "Тип";
            this.gcTypeDocumentName.FieldName = "TypeDocumentName";
            this.gcTypeDocumentName.Name = "gcTypeDocumentName";
            this.gcTypeDocumentName.Visible = true;
            this.gcTypeDocumentName.VisibleIndex = 3;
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
            this.gcStatusDocument.Width = 71;
            // 
            // gcId
            // 
            this.gcId.Caption = "Id";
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
            this.gcCreator.Width = 84;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // DocumentCardGridForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(701, 273);
            this.Controls.Add(this.gridControl1);
            this.Name = "DocumentCardGridForm";
            this.Text = "UserRoleGridForm";
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            this.ResumeLayout(false);
        }

	}
}
