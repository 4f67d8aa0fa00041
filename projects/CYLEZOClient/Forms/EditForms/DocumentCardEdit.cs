/*
 * Shows a dialog for adding or editing a document card together with its attached file, in Add or
 * Edit mode. The constructor fills the controls from the DocumentCardView, server data and three
 * dictionary pickers. Choosing a file in Edit mode, over a file that already exists, queues a new
 * status record. Before the dialog closes, ValidateInputData checks the input and
 * DocumentCardEditFormClosing copies the controls back into the view and saves it through
 * _saveObjectDelegate. documentCardView and documentStatuse are the state that these handlers
 * share.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using CYLEZO.BussinesService;
using CYLEZO.Client.Forms.ShowDic;
using CYLEZO.Client.GridUtils;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using UserIUtils.UserControls;
using UserIUtils.Verified;
using System.Collections.Generic;

namespace CYLEZO.Client.Forms.EditForms
{
    /// <summary>
    /// Форма для добавления новой информации о документе
    /// </summary>
    public sealed partial class DocumentCardEdit : BaseDialogForm
    {
        #region Fields

        /// <summary>
        /// Shared with the caller: closing the dialog writes the user's input straight into this
        /// object before it is saved.
        /// </summary>
        private readonly DocumentCardView documentCardView;
        /// <summary>
        /// Status record sent along with the card. It is set only in Add mode or when a file is
        /// replaced in Edit mode, and stays null otherwise.
        /// </summary>
        private DocumentStatuseView documentStatuse;
        private readonly ShowDicDocumentType showDicDocumentType;
        private readonly ShowDicOrganization showDicTarget;
        private readonly ShowDicOrganization showDicOwner;
        private string fileName;

        #endregion Fields

        #region Constructors

        public DocumentCardEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The constructor chain runs InitializeComponent, then the full setup, and only then loads
        /// the given stream into the file control.
        /// </summary>
        public DocumentCardEdit(ModeEditForm mode, DocumentCardView documentCard, Stream stream, string fileName)
            : this(mode, documentCard)
        {
            beDocument.LoadFileFromWithout(stream, fileName);
        }

        public DocumentCardEdit(ModeEditForm mode, DocumentCardView documentCard)
            : this()
        {
            documentCardView = documentCard;
            ModeEditForm = mode;
            // The title becomes the designer text "Документ" followed by the description of the
            // mode.
            Text = Text + ": " + EnumDescriptionAttribute.GetEnumDescription(ModeEditForm);
            SetSizeToInputControl();

            // If formNotMustVisible is already set, setup stops here and the pickers are never
            // created.
            if (formNotMustVisible)
                return;

            showDicDocumentType = new ShowDicDocumentType(beTypeDocument) { NextControl = memoEdit1 };
            showDicTarget = new ShowDicOrganization(beTarget) { NextControl = beTypeDocument };
            showDicOwner = new ShowDicOrganization(beOwner) { NextControl = beTypeDocument, IsReadOnlyInfo = true };

            // Only Add mode switches the file control to its OpenSave button set; Edit mode keeps
            // the designer's buttons.
            if (ModeEditForm == ModeEditForm.Add)
                beDocument.ButtonsMode = OpenSaveFileButtonEdit.ButtonsSet.OpenSave;

            beDocument.QueryOfFile += BeDocumentQueryOfFile;
            beDocument.ChoiceOfFiles += BeDocumentChoiceOfFiles;
            beDocument.CanReloadFile += CanReloadFile;
            // Size limit passed as given to the file control.
            beDocument.MaxSizeFile = 2671771647L;

            teNumber.Text = documentCardView.NumberDocument;

            int idOwnerOrg;
            try
            {
                // An existing card (Id > 0) keeps its number editable only while its status is
                // NotSigned; a new card's number always stays editable.
                if (documentCardView.Id > 0)
                    teNumber.Properties.ReadOnly = (documentCardView.StatusDocument != DocumentStatuseEnum.NotSigned);

                // Any failure here, including an owner organization id of 0 or less, shows the
                // message, marks the form as not to be shown and ends the constructor.
                idOwnerOrg = UserClient.GetOwnerOrganization().Id;
                if (idOwnerOrg <= 0)
                    throw new Exception("Не знайдено організацію-ініціатора в БД");
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK, MessageBoxIcon.Error);
                formNotMustVisible = true;
                return;
            }

            try
            {
                if (mode == ModeEditForm.Add)
                {
                    // A new card is always sent by the user's own organization, and it starts with
                    // a NotSigned status entry.
                    showDicOwner.Id = idOwnerOrg;
                    documentStatuse = new DocumentStatuseView
                    {
                        DateCreated = DateTime.Now,
                        DocumentStatus = DocumentStatuseEnum.NotSigned,
                        UIDOrganizationInitiator = UserClient.GetOwnerOrganization().UID,
                        DescriptionOfStatus = "Документ додано",
                        NameEmployeeInitiator = HighUsageClientVariable.UserName
                    };
                }
                else
                {
                    showDicOwner.Id = documentCardView.IdOwnerDocument;
                    // The owner or target picker is made info-read-only when that side of the card
                    // is the user's own organization.
                    showDicOwner.IsReadOnlyInfo = documentCardView.IdOwnerDocument == idOwnerOrg;
                    showDicTarget.Id = documentCardView.IdTargetDocument;
                    showDicTarget.IsReadOnlyInfo = documentCardView.IdTargetDocument == idOwnerOrg;
                    memoEdit1.Text = documentCardView.Comment;
                    showDicDocumentType.Id = documentCardView.IdTypeDocument;
                }

                // Tells the file control whether the server already holds a file for this card id.
                beDocument.ExistDocument = DocumentCardClient.ExistDocumentsFile(documentCardView.Id);

                showDicTarget.ExcludeIdOwner = idOwnerOrg;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK, MessageBoxIcon.Error);
                formNotMustVisible = true;
            }
        }

        #endregion Constructors

        #region Methods

        // Метод уменьшает размер полей тех свойств обекта который соответствуют полям в таблице БД
        // при этом уменьшиться и размер строку введенную пользователем
        private void SetSizeToInputControl()
        {
            var minimizeInputControl = new Dictionary<string, TextEdit>
            {
                { "NumberDocument", teNumber },
                { "Comment", memoEdit1 }
            };

            SetInputControlsSize<DocumentCardView>(documentCardView, minimizeInputControl);
        }

        private void DocumentCardEditFormClosing(object sender, FormClosingEventArgs e)
        {
            // Nothing is saved if the close was already cancelled or if closeWithoutSave is set.
            if (e.Cancel || closeWithoutSave)
                return;

            documentCardView.NumberDocument = teNumber.Text;
            documentCardView.Comment = memoEdit1.Text;
            documentCardView.IdOwnerDocument = showDicOwner.Organization.Id;
            documentCardView.IdTargetDocument = showDicTarget.Organization.Id;
            documentCardView.IdTypeDocument = showDicDocumentType.DocumentType.Id;
            // An existing card keeps its creation date; a new one (Id 0 or less) is stamped with
            // the current time.
            documentCardView.DateCreated = documentCardView.Id > 0 ? documentCardView.DateCreated : DateTime.Now;
            documentCardView.Creator = true;

            // The save runs inside a ProgressForm. Its delegate returns false on failure, and it
            // also sets e.Cancel so the dialog stays open with the input kept.
            using (var progress = new ProgressForm((param0, param1) =>
            {
                // Если был добавлен файл то сохраняем его
                if (beDocument.ExistDocument)
                {
                    try
                    {
                        fileName = beDocument.FileName;

                        // If no file was chosen in this session, the name of the file stored on
                        // the server is reused for the save.
                        if (string.IsNullOrEmpty(fileName))
                        {
                            DocumentFileView document = DocumentCardClient.GetDocumentFile(documentCardView.Id);
                            fileName = document.NameFile;
                        }

                        // Card, status (which can be null), stream and file name are passed as one
                        // object array. A false result cancels the close.
                        e.Cancel = !_saveObjectDelegate(new object[] { documentCardView, documentStatuse,
                            beDocument.Stream, fileName });
                    }
                    catch (TimeoutException timeoutException)
                    {
                        // A timeout is logged and shown, and the close is cancelled so the input
                        // is kept.
                        LogClient.AddLogMessage(HighUsageClientVariable.UserId,
                            "Тайм-аут для операції збереження файлу було перевищено. Зверніться, будь ласка, до адміністратора.",
                            timeoutException.ToString(), TypeLogMessage.Error, null);
                        // TimeoutException has to be caught before Exception: the general clause
                        // would otherwise swallow it, and C# rejects that order anyway.
                        XtraMessageBox.Show("Тайм-аут для операції збереження файлу було перевищено. Зверніться, будь ласка, до адміністратора.",
                            "Збереження документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        return false;
                    }
                    catch (Exception ex)
                    {
                        LogClient.AddLogMessage(HighUsageClientVariable.UserId,
                            "Помилка під час збереження інформації про документ", ex.ToString(),
                            TypeLogMessage.Error, null);
                        XtraMessageBox.Show("Помилка під час збереження інформації про документ",
                            "Збереження документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                        return false;
                    }
                }

                // When no document file is flagged, the delegate does nothing and reports success.
                return true;
            }, 1, null))
                progress.ShowDialog();
        }

        /// <summary>
        /// Метод проверки на корректность введенных данных
        /// </summary>
        protected override void ValidateInputData()
        {
            // The checks run in this order: number, document type, target organization, uniqueness
            // of the number, and file presence. The first one that fails throws with the control
            // to highlight.
            string curDigits = teNumber.Text;

            if (string.IsNullOrEmpty(curDigits))
                throw new InputControlDataException("Номер типу документа повинен бути заповнений", teNumber);

            if (!showDicDocumentType.ValidationInputData())
                throw new InputControlDataException("Невірно вказано тип документа", showDicDocumentType.ButtonEdit);

            if (!showDicTarget.ValidationInputData())
                throw new InputControlDataException("Невірно вказано організацію отримувача документа",
                    showDicTarget.ButtonEdit);

            // The catch also wraps the duplicate-number exception thrown just above, so its
            // message is kept and still points at teNumber. Server errors are reported the same
            // way.
            try
            {
                // Проверяем есть ли в БД такие же обозначения документов
                if (DocumentCardClient.ExistDocumentCardWithNumber(curDigits, documentCardView.Id))
                    throw new InputControlDataException(string.Format("Вже існує документ з номером '{0}'", curDigits), teNumber);
            }
            catch (Exception ex)
            {
                throw new InputControlDataException(ex.Message, teNumber, ex);
            }

            if (!beDocument.ExistDocument)
                throw new InputControlDataException("Не завантажено файл документа", beDocument);
        }

        private bool CanReloadFile()
        {
            // Replacing a file that already exists in Edit mode needs the user's OK. Add mode
            // always allows a reload.
            if (ModeEditForm == ModeEditForm.Edit && beDocument.ExistDocument)
            {
                return XtraMessageBox.Show("Документ вже містить прикріплений файл.\nЗавантажити новий файл документа?",
                    "Завантаження файла документа", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) ==
                    DialogResult.OK;
            }

            return true;
        }

        private void BeDocumentChoiceOfFiles(object sender, string selectedFileName)
        {
            try
            {
                // A null or zero-length stream counts as an error. The catch then clears
                // ExistDocument, so ValidateInputData will reject the form.
                if (beDocument.Stream == null || (beDocument.Stream.Length == 0))
                    throw new Exception("Вказаний файл не містить даних та не може бути збережений");

                // Replacing the file of an existing document resets its status to NotSigned
                // through a new status record.
                if (ModeEditForm == ModeEditForm.Edit && beDocument.ExistDocument)
                {
                    // Добавим запись о том что был перезаписан файл
                    documentStatuse = new DocumentStatuseView
                    {
                        DateCreated = DateTime.Now,
                        DocumentStatus = DocumentStatuseEnum.NotSigned,
                        NameEmployeeInitiator = HighUsageClientVariable.UserName,
                        UIDOrganizationInitiator = UserClient.GetOwnerOrganization().UID,
                        DescriptionOfStatus = "Завантажено новий файл до документа"
                    };
                }
            }
            catch (Exception ex)
            {
                beDocument.ExistDocument = false;
                XtraMessageBox.Show(ex.Message, "Помилка при завантаженні файла документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BeDocumentQueryOfFile(object sender, QueryOfFileEventArgs queryArg)
        {
            try
            {
                Stream fileContent = beDocument.Stream;
                string curFileName = beDocument.FileName;

                // When the control holds no content, the name and content are fetched from the
                // server by card id. On an error the message is shown and the event arguments are
                // left unset.
                if ((fileContent == null) || (fileContent.Length == 0))
                {
                    DocumentFileView document = DocumentCardClient.GetDocumentFile(documentCardView.Id);
                    curFileName = document.NameFile;
                    fileContent = FileUploadClient.GetDocumentFileContent(documentCardView.Id);
                }

                queryArg.FileContentStream = fileContent;
                queryArg.FileName = curFileName;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Помилка при вивантаженні файла документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BeTargetKeyDown(object sender, KeyEventArgs e)
        {
            // Enter opens the target picker, just as its button does.
            if (e.KeyCode == Keys.Return)
                showDicTarget.BtnEditButtonClick(sender, null);
        }

        private void BeTypeDocumentKeyDown(object sender, KeyEventArgs e)
        {
            // Enter opens the document-type picker; the null event argument is fine because
            // BtnEditButtonClick ignores it.
            if (e.KeyCode == Keys.Return)
                showDicDocumentType.BtnEditButtonClick(sender, null);
        }
        #endregion Methods
    }
}
