/*
 * Shows the current user's document cards in a DevExpress grid grouped by status, and handles the
 * context-menu actions on them: view, rework, sign, check signatures, status history, add, edit
 * and delete. The base grid form loads rows through GetDataSource and refreshes single rows
 * through GetObjectForUpdate. It calls GridContextMenuPopup before the menu opens, and this
 * override enables each item from the focused card's StatusDocument and Creator flag. Adding
 * through the menu or by dropping files opens DocumentCardEdit, whose save delegate is
 * OnSaveBussinesObject. That method first stores the card and its status, then uploads the
 * attached file under the returned card id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using UserIUtils.Forms;

using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Repositories;
using CYLEZO.BussinesService;
using CYLEZO.Client.GridUtils;
using CYLEZO.Client.Forms.EditForms;

using AppliedProtection;
using static EvdeLia.ModNki;

namespace CYLEZO.Client.Forms.GridForms
{
    /// <summary>
    /// Форма перелику документів поточного користувача
    /// </summary>
    public sealed class CurrentUserDocumentCardGridForm : BaseGridForm, IMdiComponent
    {
		#region IMdiComponent implementation

        /// <summary>
        /// Used both as the component name and as the window caption set at the end of the
        /// constructor.
        /// </summary>
        public const string NameComponentUA = "Мої документи";

        public string GetNameComponentUA()
        {
            return NameComponentUA;
        }

        #endregion

        #region Пункты контекстного меню
        /// <summary>
        /// Доопрацювання документа
        /// </summary>
        private const string MenuItemRework = "SET_REWORK";
        /// <summary>
        /// Подписать документ
        /// </summary>
        private const string MenuItemToSign = "TO_SIGN";
        /// <summary>
        /// Перегляд причини доопрацювання
        /// </summary>
        private const string MenuItemShowReworkDescription = "SHOW_REWOK_DESCR";
        /// <summary>
        /// Перегляд документа
        /// </summary>
        private const string MenuItemShowDocument = "SHOW_DOCUMENT";
        /// <summary>
        /// Проверить подписи
        /// </summary>
        private const string MenuItemCheckSignatures = "CHECK_SIGNATURES";
        /// <summary>
        /// Показать историю статусов
        /// </summary>
        private const string MenuItemHistoryDocumentStatus = "HISTORY_DOCUMENT_STATUS";

        #endregion

        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcNumberDocument;
        private DevExpress.XtraGrid.Columns.GridColumn gcDateCreated;
        private DevExpress.XtraGrid.Columns.GridColumn gcTargetName;
        private DevExpress.XtraGrid.Columns.GridColumn gcTypeDocumentName;
        private DevExpress.XtraGrid.Columns.GridColumn gcStatusDocument;
        /// <summary>
        /// Id column is never made visible; it serves as the bookmark column for the base form and
        /// as the descending sort key set in InitializeComponent.
        /// </summary>
        private DevExpress.XtraGrid.Columns.GridColumn gcId;
        /// <summary>
        /// Despite its name, this column is bound to the Creator field and draws it with the
        /// check-box repository item.
        /// </summary>
        private DevExpress.XtraGrid.Columns.GridColumn gcIsOwner;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the CurrentUserDocumentCardGridForm class.
        /// </summary>
        /// <param name="barManager">The bar manager used to display the context menu.</param>
        public CurrentUserDocumentCardGridForm(BarManager barManager)
            : base(barManager)
        {
            // Must run first: every later line in the constructor touches columns and the grid
            // that are only created here.
            InitializeComponent();

            // DragOver accepts any drag, and DragDrop turns the dropped files into a new document
            // card.
            DragDrop += CurrentUserDocumentCardGridFormDragDrop;
            DragOver += CurrentUserDocumentCardGridFormDragOver;

            // The status enum is rendered through EnumDataFormatter, and GroupIndex 0 groups the
            // rows by status, so each group gets its own "Всього" count summary.
            gcStatusDocument.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            gcStatusDocument.DisplayFormat.Format = new EnumDataFormatter();
            gcStatusDocument.GroupIndex = 0;

            BookMarkColumn = gcId;
            // The find panel searches only the document number column.
            gridView1.OptionsFind.FindFilterColumns = gcNumberDocument.FieldName;

			GridControl = gridControl1;

            // Each item is registered under a string key, and GridContextMenuPopup later uses that
            // key to enable or disable it.
            gridContextMenu.AddGridContextItem(MenuItemShowDocument, "Перегляд документа",
                 MenuItemIcon.Document_Preview, ShowDocumentMenuItemClick);
            gridContextMenu.AddGridContextItem(MenuItemRework, "Доопрацювання", MenuItemIcon.Preview, ReworkMenuItemClick);
            gridContextMenu.AddGridContextItem(MenuItemShowReworkDescription, "Перегляд причини доопрацювання", MenuItemIcon.Preview_Description, ShowReworkDescrMenuItemClick);
            gridContextMenu.AddGridContextItem(MenuItemToSign, "Підписати", MenuItemIcon.Signature, SignMenuItemClick);
            gridContextMenu.AddGridContextItem(MenuItemCheckSignatures, "Перевірка підписів",
                 MenuItemIcon.CheckSignature, CheckSignaturesMenuItemClick);
            gridContextMenu.AddGridContextItem(MenuItemHistoryDocumentStatus, "Стан документа", MenuItemIcon.DocumentStatus,
                DocumentStatusMenuItemClick);

            gridContextMenu.DefaultCommand = MenuItemHistoryDocumentStatus;
	        PreViewField = "Comment";
            
            Text = NameComponentUA;
        }

        /// <summary>
        /// Runs after the base popup handler has set the common items, then narrows them for this
        /// grid. With several rows selected, only add, delete, refresh, search, sign and preview
        /// stay enabled. Sign is included because SignMenuItemClick works on every selected row,
        /// while the other actions here read only the focused row.
        /// </summary>
        protected override void GridContextMenuPopup(object sender, EventArgs e)
        {
            base.GridContextMenuPopup(sender, e);

            if (gridView1.GetSelectedRows().Length > 1)
            {
                gridContextMenu.EnableContextMenuItems(false);
                foreach (var item in new[] {MenuItemAdd, MenuItemDelete, MenuItemRefresh, MenuItemSearch, MenuItemToSign,
                    MenuItemPreview})
                    gridContextMenu.EnabledContextMenuItem(item, true);
            }
            else
            {
                // The cast yields null when the focused row is not a DocumentCardView, for example
                // when nothing is focused.
                var selectedDocCard = gridView1.GetFocusedRow() as DocumentCardView;

                if (selectedDocCard != null)
                {
                    //Фильтр документов, для которых доступно подписание и доработка
                    var acceptedForSigningStatus = new List<DocumentStatuseEnum>
                            {
                                DocumentStatuseEnum.Generated,
                                DocumentStatuseEnum.Signed,
                                DocumentStatuseEnum.Received
                            };

                    //кнопка "Подписать" доступна, если документ принят на подписание
                    gridContextMenu.EnabledContextMenuItem(MenuItemToSign,
                        acceptedForSigningStatus.Contains(selectedDocCard.StatusDocument));

                    // Rework needs three things: the status must be Generated, Signed or Received;
                    // the card must not be the user's own Generated card; and the document type
                    // must not use an outer processor.
                    if (acceptedForSigningStatus.Contains(selectedDocCard.StatusDocument))
                    {
                        //в доработку нельзя отправить сгенерированный документ,
                        //созданный текущим пользователем
                        if (selectedDocCard.Creator && 
                            (selectedDocCard.StatusDocument == DocumentStatuseEnum.Generated))
                        {
                            gridContextMenu.EnabledContextMenuItem(MenuItemRework, false);
                        }
                        else
                        {
                            try
                            {
                                //Если тип документа указывает что его обработку должно производить внешнее приложение,
                                //то доработка не доступна 
                                var docType = OwnerDocumentTypeClient.GetOwnerDocumentTypeView(selectedDocCard.IdTypeDocument);
                                // A missing type is treated as an error. The catch below closes
                                // the menu and returns before the edit, rework-description and
                                // check-signature items are set.
                                if (docType == null)
                                    throw new Exception("Не знайдено інформацію про тип документа з ідентифікатором " +
                                        selectedDocCard.IdTypeDocument);
                                gridContextMenu.EnabledContextMenuItem(MenuItemRework, !docType.UseOuterProcessor);
                            }
                            catch (Exception ex)
                            {
                                XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK,
                                                    MessageBoxIcon.Error);
                                gridContextMenu.HidePopup();
                                return;
                            }
                        }

                    }
                    else
                    {
                        gridContextMenu.EnabledContextMenuItem(MenuItemRework, false);
                    }

                    // Editing needs both an editable status and the Creator flag. For example, a
                    // Reworked card created by the user can be edited, while the same card created
                    // by someone else cannot.
                    var docEditd = new List<DocumentStatuseEnum> { DocumentStatuseEnum.Generated, DocumentStatuseEnum.Reworked };
                    gridContextMenu.EnabledContextMenuItem(MenuItemEdit, docEditd.Contains(selectedDocCard.StatusDocument)
                                                                         && selectedDocCard.Creator);

                    // Only Reworked cards have a rework reason to show.
                    gridContextMenu.EnabledContextMenuItem(MenuItemShowReworkDescription, selectedDocCard.StatusDocument == DocumentStatuseEnum.Reworked);

                    // Signature checking is allowed for Signed, Received, SentToReceiver and
                    // Expired. Generated is added only for cards the user did not create, so a
                    // Generated card from another user can be checked but the user's own Generated
                    // card cannot.
                    var showSinatures = new List<DocumentStatuseEnum>
                            {
                                DocumentStatuseEnum.Signed,
                                DocumentStatuseEnum.Received,
                                DocumentStatuseEnum.SentToReceiver,
                                DocumentStatuseEnum.Expired
                            };
                    if (!selectedDocCard.Creator)
                        showSinatures.Add(DocumentStatuseEnum.Generated);
                    var docStatus = selectedDocCard.StatusDocument;

                    gridContextMenu.EnabledContextMenuItem(MenuItemCheckSignatures, showSinatures.Contains(docStatus));
                }
                else
                {
                    // With no card focused, only Add and Refresh remain usable.
                    gridContextMenu.EnableContextMenuItems(false);
                    gridContextMenu.EnabledContextMenuItem(MenuItemAdd, true);
                    gridContextMenu.EnabledContextMenuItem(MenuItemRefresh, true);
                }
            }
        }

        /// <summary>
        /// Обработка добавления элемента
        /// </summary>
        protected override void AddMenuItemClick()
        {
            // A new card starts with a freshly generated GUID string as its number, so it has a
            // unique value before the dialog opens.
            DocumentCardView documentCard = new DocumentCardView { NumberDocument = Guid.NewGuid().ToString() };

            using (DocumentCardEdit editFormDialog = new DocumentCardEdit(ModeEditForm.Add, documentCard))
            {
                // When the dialog reports it must not be shown, it is disposed without showing and
                // nothing is saved.
                if (editFormDialog.FormNotMustVisible) return;
                // Saving from the dialog goes through OnSaveBussinesObject, which writes the card
                // and uploads its file.
                editFormDialog.SaveObjectDelegate = OnSaveBussinesObject;
                editFormDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Обработка модификации элемента
        /// </summary>
        protected override void EditMenuItemClick()
        {
            // The Edit item is enabled only when a card is focused, so doc is expected to be
            // non-null here.
            var doc = gridView1.GetFocusedRow() as DocumentCardView;

            using (DocumentCardEdit editFormDialog = new DocumentCardEdit(ModeEditForm.Edit, doc))
            {
                if (editFormDialog.FormNotMustVisible) return;
                editFormDialog.SaveObjectDelegate = OnSaveBussinesObject;
                editFormDialog.ShowDialog();
            }
        }

        protected override void DeleteMenuItemClick()
        {
            const string deleteQuestion = "Ви дійсно бажаєте видалити {0}?\nВ разі видалення буде втрачено всі дані, пов’язані з {1}!";
            // The single-row text keeps a literal '{0}' after this Format call, because format
            // arguments are not reformatted. For example, it yields "Ви дійсно бажаєте видалити
            // документ № '{0}'?…", leaving the number slot for DeleteRowsFromGrid.
            // DocumentCardClient.DeleteDocumentCard does the actual removal.
            DeleteRowsFromGrid<DocumentCardView>(string.Format(deleteQuestion, "документ № '{0}'", "документом"),
                string.Format(deleteQuestion, "документи", "документами"), "Видалення документів",
                DocumentCardClient.DeleteDocumentCard, null);
        }

        /// <summary>
        /// Обработка вызова пункта контекстного меню "Доопрацювання"
        /// </summary>
        private void ReworkMenuItemClick()
        {
            var selectedDocCard = gridView1.GetFocusedRow() as DocumentCardView;

            if (selectedDocCard == null)
                return;

            string comment;
            // The comment length is capped by the database size of
            // DocumentStatuseView.DescriptionOfStatus, so the text fits the column it is saved
            // into.
            using (var commentForm = new CommentEdit(NHibernateHelper.GetFieldSizeInDb(typeof(DocumentStatuseView), "DescriptionOfStatus"),
                "Додаткова інформація"))
            {
                commentForm.MessageExit = "Ви дійсно бажаєте припинити доопрацювання?";
                // Cancelling the comment dialog leaves the card unchanged.
                if (commentForm.ShowDialog() != DialogResult.OK) return;
                comment = commentForm.Comment;
            }

            TransportStatuseView transportStatuseView = null;
            List<DocumentSignatureView> signs = null;

            OrganizationView ownerOrganization;
            EmployeeView currentEmployee;
            try
            {
                // The organization and employee are both needed for the status record below; if
                // either lookup fails, the rework is abandoned.
                ownerOrganization = UserClient.GetOwnerOrganization();
                currentEmployee = UserClient.GetEmployeeView(HighUsageClientVariable.UserId);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                return;
            }

            // Only for a card whose transport status is Sent, the current user signs the document
            // again and the transport status is reset to Pended. Both are saved together with the
            // rework status. Otherwise signs and transportStatuseView stay null and only the
            // status is written.
            if (selectedDocCard.TransportStatus == TransportStatus.Sent)
            {
                try
                {
                    var employeeRoleId = currentEmployee.IdUserRole;
                    var userRoleName = UserClient.GetUserRoleView(employeeRoleId).Name;
                    var signingArgs = ClientSignatureUtils.PrepareSigningArgs(
                        new List<DocumentCardView> {selectedDocCard}, employeeRoleId, userRoleName, true, true);
                    
                    // A null result ends the rework with nothing saved.
                    if (signingArgs == null)
                        return;

                    // GetNkiParams(false) picks the non-stamp parameters, which matches IsStamp =
                    // false on the signature record.
                    var signature = ClientSignatureUtils.CreateSignatureForDocument(
                        selectedDocCard, ClientAplicationConstant.GetNkiParams(false), signingArgs.SignerCertificate, false);

                    // DateCreated comes from the signing time stored inside the signature bytes,
                    // not from the local clock.
                    var sign = new DocumentSignatureView
                    {
                        CertificateOwnersSignature = signingArgs.SignerCertificate,
                        IdUserRole = currentEmployee.IdUserRole,
                        KeyIdentifier = signingArgs.KeyIdentifier.ToString(),
                        Signature = signature,
                        IsStamp = false,
                        IsOwner = true,
                        DateCreated = SignerInfoFactory.GetSignTime(SignerInfoFactory.SignerInfoFromByteArray(signature)),
                    };

                    signs = new List<DocumentSignatureView> {sign};

                    transportStatuseView = new TransportStatuseView
                    {
                        DateCreated = DateTime.Now,
                        TransportStatus = TransportStatus.Pended
                    };
                }
                catch (Exception ex)
                {
                    // ArgumentException is logged without details; any other exception is logged
                    // with its full ToString text.
                    LogClient.AddLogMessage(HighUsageClientVariable.UserId, ex.Message,
                                            ex is ArgumentException ? null : ex.ToString(), TypeLogMessage.Error);
                    XtraMessageBox.Show(string.Format("Підпис для документа № '{0}' сформовано не було",
                       selectedDocCard.NumberDocument), "Формування підпису",
                      MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            try
            {
                // The status records the user's comment and the initiator's name and organization
                // UID; ShowReworkDescrMenuItemClick later displays the comment.
                var statuse = new DocumentStatuseView
                {
                    DateCreated = DateTime.Now,
                    DescriptionOfStatus = comment,
                    DocumentStatus = DocumentStatuseEnum.Reworked,
                    NameEmployeeInitiator = currentEmployee.Name,
                    UIDOrganizationInitiator = ownerOrganization.UID
                };
                // One InsertOrUpdate call stores the new status, plus the new signature and
                // transport status when they were built above.
                DocumentCardClient.InsertOrUpdate(selectedDocCard, null, null, statuse, signs,
                                                  transportStatuseView);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Помилка під час оновлення інформації в БД", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Обработка вызова пункта контекстного меню "Підписати"
        /// </summary>
        private void SignMenuItemClick()
        {
            // Negative handles, which are group rows, are skipped, and any row that is not a
            // DocumentCardView is dropped.
            var selectedDocCardList =
                gridView1.GetSelectedRows()
                .Where(h => h > -1)
                .Select(h => gridView1.GetRow(h) as DocumentCardView)
                .Where(dc => dc != null).ToList();

            if (!selectedDocCardList.Any())
                return;

            // All cards must share one status, because the stamp decision below reads only the
            // first card. For example, one Signed card and one Generated card form two groups, and
            // the signing is refused.
            if (selectedDocCardList.GroupBy(dc => dc.StatusDocument).Count() > 1)
            {
                XtraMessageBox.Show("Неможливо виконати підписання документів з різними статусами",
                    "Підпису документів", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Cards of an outer-processor type that the user did not create must pass
            // DocumentAutomaticReprocessing. The first card that fails stops the whole signing,
            // and any lookup exception does the same after a message.
            foreach (var documentCard in selectedDocCardList)
            {
                try
                {
                    var docType = OwnerDocumentTypeClient.GetOwnerDocumentTypeView(documentCard.IdTypeDocument);
                    if (docType.UseOuterProcessor &&
                        !documentCard.Creator &&
                        !BussinesUtilit.DocumentAutomaticReprocessing(documentCard, true))
                        return;
                }
                catch (Exception ex1)
                {
                    XtraMessageBox.Show(ex1.Message, "Помилка отримання даних", MessageBoxButtons.OK,
                                       MessageBoxIcon.Error);
                    return;
                }
            }

            // useStamp selects which stored NKI parameters and device name are used below, either
            // the stamp set or the non-stamp set.
            var useStamp = ClientSignatureUtils.IsStampNeeded(selectedDocCardList.First().StatusDocument);
            // Assigned inside the loop; this initial instance keeps the variable definitely
            // assigned after the loop.
            DocumentSigningArgs signingArgs = new DocumentSigningArgs();

            // Repeats until DO.IsCheckPin returns true for the stored parameters and device name
            // of the chosen set. When preparation throws, the error is logged and shown, and that
            // set is reset to fresh connection parameters from NKIProvider with an empty device
            // name before the check.
            do
            {
                try
                {
                    var currentEmployee = UserClient.GetEmployeeView(HighUsageClientVariable.UserId);
                    var employeeRoleId = currentEmployee.IdUserRole;
                    var userRoleName = UserClient.GetUserRoleView(employeeRoleId).Name;
                    signingArgs = ClientSignatureUtils.PrepareSigningArgs(selectedDocCardList, employeeRoleId,
                                                                          userRoleName, true, true);
                    // A null result from preparation ends the signing with nothing signed.
                    if (signingArgs == null)
                        return;
                }
                catch (Exception ex)
                {
                    LogClient.AddLogMessage(HighUsageClientVariable.UserId, ex.Message, ex.ToString(),
                                            TypeLogMessage.Error);
                    XtraMessageBox.Show(ex.Message, "Формування підпису", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);

                    ClientAplicationConstant.SetNkiParams(useStamp,
                        NKIProvider.GetNKIConnectParam());
                    ClientAplicationConstant.SetDeviceName(useStamp, string.Empty);
                }
            } while (!DO.IsCheckPin(ClientAplicationConstant.GetNkiParams(useStamp), 
                ClientAplicationConstant.GetDeviceName(useStamp)));

            // ProgressForm runs the lambda for each of DocumentCards.Count indexes and passes
            // signingArgs as arg. A failure on one document is logged and returned as false
            // instead of thrown.
            using (var progressForm = new ProgressForm(
                (arg, index) =>
                {
                    try
                    {
                        ClientSignatureUtils.SignDocument(arg, index);
                        return true;
                    }
                    catch (Exception exSign)
                    {
                        LogClient.AddLogMessage(HighUsageClientVariable.UserId, exSign.Message, exSign.ToString(),
                                                TypeLogMessage.Error);
                        return false;
                    }
                }, signingArgs.DocumentCards.Count, signingArgs))
            {

                DialogResult dr;
                dr = progressForm.ShowDialog(this);
                // A Cancel result from the progress dialog is reported as no signatures being
                // made.
                if (dr == DialogResult.Cancel)
                    XtraMessageBox.Show("Підпис для документів сформовано не було", "Формування підпису",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowReworkDescrMenuItemClick()
        {
            var doc = gridView1.GetFocusedRow() as DocumentCardView;

            if (doc == null)
                return;

            try
            {
                // The status record is fetched by card id, and its DescriptionOfStatus holds the
                // text shown below; a null result goes to the same error message as a failed call.
                var documentStatus = DocumentCardClient.GetDocumentStatus(doc.Id);
                if (documentStatus == null)
                    throw new Exception(string.Format("Не знайдено статус документа № '{0}'",
                        doc.NumberDocument));

                using (CommentEdit commentForm = new CommentEdit(
                    "Перегляд причини переведення статусу документа в 'Доопрацювання'"))
                {
                    // The comment dialog is used here for viewing only: the button reads OK and
                    // loading a comment from a file is hidden.
                    commentForm.Comment = documentStatus.DescriptionOfStatus;
                    commentForm.ButtonCaptionInVoewMode = "OK";
                    commentForm.ViewLoadCommentFromFileBtn = false;
                    commentForm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
            }
        }

        private void ShowDocumentMenuItemClick()
        {
            var selectedDocCard = gridView1.GetFocusedRow() as DocumentCardView;

            if (selectedDocCard == null)
                return;

            // Showing the document runs inside a one-step ProgressForm with null arguments; the
            // lambda ignores the parameters it receives.
            using (var progressForm = new ProgressForm((param, index) =>
            {
                BussinesUtilit.ShowDocument(selectedDocCard);
                return true;
            }, 1, null))
            {
                progressForm.ShowDialog();
            }
        }

        private void CheckSignaturesMenuItemClick()
        {
            var selectedDocCard = gridView1.GetFocusedRow() as DocumentCardView;

            if (selectedDocCard == null)
                return;

            // The check is done by card id; the selected row supplies only that id.
            ClientSignatureUtils.CheckDocumentSignatures(selectedDocCard.Id);
        }

        private void DocumentStatusMenuItemClick()
        {
            var selectedDocCard = gridView1.GetFocusedRow() as DocumentCardView;

            if (selectedDocCard == null)
                return;

            // The history is loaded by card id, and the form is shown only when it does not report
            // that it must stay hidden.
            using (ViewHistoryDocumentStatus historyForm = new ViewHistoryDocumentStatus(selectedDocCard.Id))
            {
                if (!historyForm.FormNotMustVisible)
                    historyForm.ShowDialog();
            }
        }

        /// <summary>
        /// Сохранить объект
        /// </summary>
        protected override bool OnSaveBussinesObject(params object[] savedobject)
        {
            // The argument array holds four items in a fixed order: card, status, stream and file
            // name. The status and stream may be null, but a missing card or file name returns
            // false without saving.
            var documentCard = savedobject[0] as DocumentCardView;
            var status = savedobject[1] as DocumentStatuseView;
            var stream = savedobject[2] as Stream;
            var filename = savedobject[3] as string;

            if (documentCard == null || filename == null) return false;

            try
            {
                // The card and its status are stored first, because the returned id links the
                // uploaded file to that card.
                var idDocCard = DocumentCardClient.InsertOrUpdate(documentCard, null, null, status, null, null);

                // The using block disposes the incoming stream after the upload, so the caller
                // must not reuse it.
                using (Stream dataStream = stream)
                {
                    // A null stream is sent as an empty MemoryStream of length 0. Otherwise Length
                    // is the stream length narrowed to Int32.
                    var message = new FileMessage
                    {
                        DocumentNumber = documentCard.NumberDocument,
                        FileName = filename,
                        Length = stream == null ? 0 : (Int32)stream.Length,
                        DataStream = stream ?? new MemoryStream(0),
                        IdDocumentCard = idDocCard
                    };

                    FileUploadClient.InsertOrUpdateFile(message);
                }

                return true;
            }
            catch (Exception e)
            {
                XtraMessageBox.Show(e.Message, "Помилка під час оновлення інформації в БД", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        public override void UpdateList(EventChangeDataOnServerParams changeDataParams)
        {
            // Row refreshes driven by server change events are handled by the generic base method
            // for DocumentCardView.
            UpdateList<DocumentCardView>(changeDataParams);
        }

        protected override IPrimaryKey GetObjectForUpdate(int objectId)
        {
            // The same list query is called with 0 in GetDataSource to load every card, and with
            // an id here to fetch one card. FirstOrDefault gives null when nothing comes back.
            return DocumentCardClient.GetCurrentUserDocumentCardViewList(objectId).FirstOrDefault();
        }

        protected override IEnumerable<IPrimaryKey> GetDataSource()
        {
            IEnumerable<DocumentCardView> ieResult;
            ieResult = DocumentCardClient.GetCurrentUserDocumentCardViewList(0);
            return ieResult;
        }

        private void CurrentUserDocumentCardGridFormDragOver(object sender, DragEventArgs e)
        {
            // Any drag is accepted as a move; whether it holds files is decided only on drop.
            e.Effect = DragDropEffects.Move;
        }

        public void CurrentUserDocumentCardGridFormDragDrop(object sender, DragEventArgs e)
        {
            // Several dropped files are zipped into one stream named FilePacket.zip. A single file
            // is opened directly and its full path is used as the file name. Data that is not a
            // file list leaves both stream and file name null, and OnSaveBussinesObject will not
            // save a card without a file name.
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            Stream stream = null;
            string filename = null;
            if (paths != null)
            {
                if (paths.Length > 1)
                {
                    stream = ZipUtilities.CreateZippedFileStream(paths);
                    filename = "FilePacket.zip";
                }
                else
                {
                    filename = paths[0];
                    // FileMode.Open throws when the file cannot be opened, and the exception is
                    // not caught here.
                    stream = new FileStream(filename, FileMode.Open);
                }
            }
          
            DocumentCardView documentCard = new DocumentCardView { NumberDocument = Guid.NewGuid().ToString() };

            using (DocumentCardEdit editFormDialog = new DocumentCardEdit(ModeEditForm.Add, documentCard, stream, filename))
            {
                if (editFormDialog.FormNotMustVisible) return;
                editFormDialog.SaveObjectDelegate = OnSaveBussinesObject;
                // The dialog is shown modally with this form as its owner, and it saves through
                // the same delegate as the Add menu item.
                editFormDialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Disposes the designer container when it exists, then lets the base form release the grid
        /// and its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the grid layout. Rows are sorted by Id descending, and the number column carries
        /// the "Всього: {0}" count both as a column total and as a summary on each status group.
        /// The caption set here is replaced by NameComponentUA in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            gridControl1 = new DevExpress.XtraGrid.GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            gcNumberDocument = new DevExpress.XtraGrid.Columns.GridColumn();
            gcDateCreated = new DevExpress.XtraGrid.Columns.GridColumn();
            gcTargetName = new DevExpress.XtraGrid.Columns.GridColumn();
            gcTypeDocumentName = new DevExpress.XtraGrid.Columns.GridColumn();
            gcStatusDocument = new DevExpress.XtraGrid.Columns.GridColumn();
            gcId = new DevExpress.XtraGrid.Columns.GridColumn();
            gcIsOwner = new DevExpress.XtraGrid.Columns.GridColumn();
            repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            ((System.ComponentModel.ISupportInitialize)(gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(repositoryItemCheckEdit1)).BeginInit();
            SuspendLayout();
            // 
            // gridControl1
            // 
            gridControl1.Dock = DockStyle.Fill;
            gridControl1.Location = new Point(0, 0);
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            gridControl1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
                repositoryItemCheckEdit1});
            gridControl1.Size = new Size(701, 273);
            gridControl1.TabIndex = 0;
            gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
                gridView1});
            // 
            // gridView1
            // 
            gridView1.Appearance.GroupRow.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            gridView1.Appearance.GroupRow.Options.UseFont = true;
            gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
                gcNumberDocument,
                gcDateCreated,
                gcTargetName,
                gcTypeDocumentName,
                gcStatusDocument,
                gcId,
                gcIsOwner});
            gridView1.GridControl = gridControl1;
            gridView1.GroupSummary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
                new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Count, "NumberDocument", gcNumberDocument, "Всього: {0}")});
            gridView1.Name = "gridView1";
            gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            gridView1.OptionsView.EnableAppearanceEvenRow = true;
            gridView1.OptionsView.EnableAppearanceOddRow = true;
            gridView1.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
                new DevExpress.XtraGrid.Columns.GridColumnSortInfo(gcId, DevExpress.Data.ColumnSortOrder.Descending)});
            // 
            // gcNumberDocument
            // 
            gcNumberDocument.Caption = "№ документа";
            gcNumberDocument.FieldName = "NumberDocument";
            gcNumberDocument.Name = "gcNumberDocument";
            gcNumberDocument.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
                new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Count, "NumberDocument", "Всього: {0}")});
            gcNumberDocument.Visible = true;
            gcNumberDocument.VisibleIndex = 0;
            gcNumberDocument.Width = 99;
            // 
            // gcDateCreated
            // 
            gcDateCreated.Caption = "Дата створення";
            gcDateCreated.FieldName = "DateCreated";
            gcDateCreated.Name = "gcDateCreated";
            gcDateCreated.Visible = true;
            gcDateCreated.VisibleIndex = 1;
            gcDateCreated.Width = 106;
            // 
            // gcTargetName
            // 
            gcTargetName.Caption = "Отримувач";
            gcTargetName.FieldName = "TargetName";
            gcTargetName.Name = "gcTargetName";
            gcTargetName.Visible = true;
            gcTargetName.VisibleIndex = 2;
            gcTargetName.Width = 144;
            // 
            // gcTypeDocumentName
            // 
            gcTypeDocumentName.Caption = "Тип";
            gcTypeDocumentName.FieldName = "TypeDocumentName";
            gcTypeDocumentName.Name = "gcTypeDocumentName";
            gcTypeDocumentName.Visible = true;
            gcTypeDocumentName.VisibleIndex = 3;
            gcTypeDocumentName.Width = 98;
            // 
            // gcStatusDocument
            // 
            gcStatusDocument.AppearanceCell.Options.UseTextOptions = true;
            gcStatusDocument.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            gcStatusDocument.Caption = "Статус";
            gcStatusDocument.FieldName = "StatusDocument";
            gcStatusDocument.Name = "gcStatusDocument";
            gcStatusDocument.Visible = true;
            gcStatusDocument.VisibleIndex = 4;
            gcStatusDocument.Width = 91;
            // 
            // gcId
            // 
            gcId.Caption = "Id";
            gcId.FieldName = "Id";
            gcId.Name = "gcId";
            // 
            // gcIsOwner
            // 
            gcIsOwner.Caption = "Ініціатор";
            gcIsOwner.ColumnEdit = repositoryItemCheckEdit1;
            gcIsOwner.FieldName = "Creator";
            gcIsOwner.Name = "gcIsOwner";
            gcIsOwner.Visible = true;
            gcIsOwner.VisibleIndex = 5;
            gcIsOwner.Width = 54;
            // 
            // repositoryItemCheckEdit1
            // 
            repositoryItemCheckEdit1.AutoHeight = false;
            repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // CurrentUserDocumentCardGridForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(701, 273);
            Controls.Add(gridControl1);
            Name = "CurrentUserDocumentCardGridForm";
            Text = "UserRoleGridForm";
            ((System.ComponentModel.ISupportInitialize)(gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(repositoryItemCheckEdit1)).EndInit();
            ResumeLayout(false);
        }
    }
}
