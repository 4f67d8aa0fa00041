/*
 * Dialog that adds or edits an employee record held in an EmployeeView. In edit mode the
 * constructor copies the view into the editors and makes them read-only for users outside the
 * Administrator group. A certificate can be taken from a file or from a card:
 * BeCertificateChoiceOfFiles verifies it, may fill name, post and department from its subject, and
 * records its key identifier. fileDocument and keyIdentifier hold the pending certificate bytes
 * and key between those handlers and closing. On closing, an administrator's edits are copied back
 * into the view and passed to the save delegate, whose failure keeps the form open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CYLEZO.BussinesService;
using CYLEZO.Client.Forms.GridForms;
using CYLEZO.Client.Forms.ShowDic;
using CYLEZO.Client.GridUtils;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using UserIUtils.Types;
using UserIUtils.UserControls;
using UserIUtils.Verified;

namespace CYLEZO.Client.Forms.EditForms
{
    /// <summary> Форма для добавления/изменения объекта "Сотрудник" </summary>
    public sealed class EmployeeEdit : BaseDialogForm
    {
        /// <summary> View объекта "Сотрудник" </summary>
        private readonly EmployeeView employeeView;
        /// <summary> Сертификат сотрудника </summary>
        private byte[] fileDocument;
        /// <summary> Ключ идентификации </summary>
        private string keyIdentifier;
        /// <summary> Справочник "Роли пользователей" </summary>
        private readonly ShowDicUserRole showDicRole;

        /// <summary>
        /// Designer-created editors and labels, laid out in InitializeComponent.
        /// </summary>
        private PanelControl panelControl1;
        private LabelControl labelControl3;
        private AuthorTextEdit teDepartament;
        private LabelControl labelControl2;
        private AuthorTextEdit tePost;
        private LabelControl labelControl1;
        private LabelControl labelControl7;
        private MemoEdit memoEdit1;
        private CheckEdit chBlock;
        private LabelControl labelControl5;
        private OpenSaveFileButtonEdit beCertificate;
        private AuthorTextEdit teName;
        private LabelControl labelControl4;
        private SimpleButton btnLoadCertFromCard;
        private ButtonEdit btnRoleName;
        /// <summary>
        /// Container disposed in Dispose; InitializeComponent adds nothing to it.
        /// </summary>
        private IContainer components = null;

        /// <summary> Конструктор по умолчанию </summary>
        public EmployeeEdit()
        {
            // Must run first, because the other constructor reads and wires these controls right
            // after.
            InitializeComponent();
        }

        /// <summary> Конструктор
        /// <param name="mode">Форма открыта для:</param>
        /// <param name="employee">Объект для редактирования</param>
        /// </summary>
        public EmployeeEdit(ModeEditForm mode, EmployeeView employee)
            : this()
        {
            // The same object is filled in EmployeeEditFormClosing and handed to the save
            // delegate, so the caller sees the edits on it.
            employeeView = employee;

            // Empty array rather than null, so the Length checks in CanReloadFile and
            // BeCertificateQueryOfFile work in add mode before any file is chosen.
            fileDocument = new byte[0];
            
            // Appends the mode's description to the designer caption, giving "Співробітник: "
            // followed by that description.
            this.Text += ": " + EnumDescriptionAttribute.GetEnumDescription(mode);

            beCertificate.QueryOfFile += BeCertificateQueryOfFile;
            beCertificate.ChoiceOfFiles += BeCertificateChoiceOfFiles;

            // Consulted by the file editor before a new file replaces the current one.
            beCertificate.CanReloadFile += CanReloadFile;

            // The role picker is bound to btnRoleName and later supplies Id and UserRoleView.
            showDicRole = new ShowDicUserRole(btnRoleName);

            // Placed after employeeView is assigned, because the sizing reads that view.
            SetSizeToInputControl();

            switch (mode)
            {
                case ModeEditForm.Add:
                    // Add mode has no stored certificate, so the editor's button set is None.
                    beCertificate.ButtonsMode = OpenSaveFileButtonEdit.ButtonsSet.None;
                    break;
                case ModeEditForm.Edit:
                    {
                        //Блокировка данных на изменения, если текущий пользователь не Администратор
                        var userIsNotAdmin = HighUsageClientVariable.UserGroup != UserGroup.Administrator;
                        // Chained assignment: every editor gets the same read-only flag, true for
                        // non-administrators.
                        teName.Properties.ReadOnly = tePost.Properties.ReadOnly =
                       teDepartament.Properties.ReadOnly = memoEdit1.Properties.ReadOnly = chBlock.Properties.ReadOnly =
                        showDicRole.ButtonEdit.Properties.ReadOnly = userIsNotAdmin;
                        // The opposite flag disables certificate loading and role choice for
                        // non-administrators.
                        beCertificate.Enabled = btnLoadCertFromCard.Enabled = btnRoleName.Enabled = !userIsNotAdmin;


                        teName.Text = employeeView.Name;
                        tePost.Text = employeeView.Post;
                        teDepartament.Text = employeeView.Departament;
                        memoEdit1.Text = employeeView.Comment;
                        chBlock.Checked = employeeView.IsBlocked;

                        fileDocument = employeeView.Certificate;
                        // A null key is stored as empty, so ValidateInputData skips the duplicate
                        // check for it.
                        keyIdentifier = string.IsNullOrEmpty(employeeView.IdKeyUsege) ? string.Empty : employeeView.IdKeyUsege;

                        // Marks the editor as holding a document only when stored bytes exist.
                        beCertificate.ExistDocument = fileDocument.Length > 0;

                        //Справочник "Роль пользователей"
                        showDicRole.Id = employeeView.IdUserRole;
                    }
                    break;
            }
        }

        /// <summary>
        /// Установка параметров для полей ввода
        /// </summary>
        private void SetSizeToInputControl()
        {
            // Keys are view property names; the base SetInputControlsSize receives them with the
            // view to size each editor.
            var colName = new Dictionary<string, TextEdit>
                              {
                                     { "Name", teName },
                                     { "Post", tePost },
                                     { "Departament", teDepartament },
                                     { "Comment", memoEdit1 }
                              };

            SetInputControlsSize(employeeView, colName);

            // 20 * 1024 = 20480, the file size limit handed to the certificate editor.
            beCertificate.MaxSizeFile = 20 * 1024;
        }

        /// <summary> Событие при закрытии формы </summary>
        private void EmployeeEditFormClosing(object sender, FormClosingEventArgs e)
        {
            // Nothing is saved if closing was already cancelled or the base flag asks to close
            // without saving.
            if (e.Cancel || closeWithoutSave)
                return;

            // Non-administrators close the form without any write-back.
            if (HighUsageClientVariable.UserGroup != UserGroup.Administrator)
                return;

            employeeView.Name = teName.Text;
            employeeView.Post = tePost.Text;
            employeeView.Departament = teDepartament.Text;
            employeeView.Comment = memoEdit1.Text;
            // Reads UserRoleView three times; ValidateInputData rejects a null role.
            employeeView.IdUserRole = showDicRole.UserRoleView.Id;
            employeeView.RoleName = showDicRole.UserRoleView.Name;
            employeeView.IsBlocked = chBlock.Checked;
            // Either the identifier loaded in the constructor or the one from a newly chosen
            // certificate.
            employeeView.IdKeyUsege = keyIdentifier;
            employeeView.Group = showDicRole.UserRoleView.Group;
            employeeView.Certificate = fileDocument;
            // A false result from the save delegate cancels closing, so the user can correct the
            // data.
            e.Cancel = !_saveObjectDelegate(employeeView);
        }

        /// <summary> Проверка заполнения полей </summary>
        override protected void ValidateInputData()
        {
            // Only null or empty names fail; a name of spaces passes.
            if (string.IsNullOrEmpty(teName.Text))
                throw new InputControlDataException("Не вказано П.І.Б. співробітника", teName);

            if (showDicRole.UserRoleView == null)
                throw new InputControlDataException("Не вказано роль співробітника", showDicRole.ButtonEdit);

            // Users may block others but not their own account.
            if (chBlock.Checked && HighUsageClientVariable.UserId == employeeView.Id)
                throw new InputControlDataException("Неможливо заблокувати самого себе", chBlock);

            // Key uniqueness: another employee (different Id) holding the same key identifier is a
            // conflict unless that employee's group is KeyUser. Example: key owned by employee 7
            // in group Administrator while editing employee 3 throws; same key owned by employee 3
            // passes.
            if (!string.IsNullOrEmpty(keyIdentifier))
            {
                var employeeUseKeyIdentifier = UserClient.GetEmployeeBySubjectKeyIdentifier(keyIdentifier);

                if (employeeUseKeyIdentifier != null && employeeUseKeyIdentifier.Id != employeeView.Id)
                {
                    if (employeeUseKeyIdentifier.Group != UserGroup.KeyUser)
                    {
                        var organizationView = UserClient.GetOrganizationView(employeeUseKeyIdentifier.IdOrganization);
                        throw new InputControlDataException(string.Format("Користувач '{0}', який входить до організації '{1}', вже має сертифікат з ідентифікатором ключа\n'{2}'",
                                employeeUseKeyIdentifier.Name, organizationView.Name, employeeUseKeyIdentifier.IdKeyUsege),
                              beCertificate);
                    }
                }
            }
        }

        /// <summary> Перезапись имеющегося файла </summary>
        private bool CanReloadFile()
        {
            // Short-circuit: with no stored certificate it returns true without asking; otherwise
            // only OK allows overwriting.
            return fileDocument.Length == 0 || XtraMessageBox.Show("У даного співробітника вже існує сертифікат.\nЗавантажити новий файл зверху?", "Завантаження сертифіката", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK;
        }

        /// <summary> Выбор файла </summary>
        private void BeCertificateChoiceOfFiles(object sender, string fileName)
        {
            byte[] buffer;

            try
            {
                // The returned content wraps the file; FileUtil separates its body and name later.
                buffer = beCertificate.Read(false);

                #region Верификация с попыткой учета возможных ошибок

                try
                {
                    // Checks against the current UTC time. Warning faults are only shown and
                    // loading continues; any other exception reaches the outer catch.
                    VerificationClient.VerifyCertificate(FileUtil.GetFileBodyFromContent(buffer), true,DateTime.UtcNow);
                }
                    #region Обработка исключения уровня Warning(Недостаточно быстрый способ оповещения пользователя)

                catch (System.ServiceModel.FaultException<WarningException> ex)
                {
                    XtraMessageBox.Show(
                        ex.Message,
                        "Завантаження сертифіката",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                #endregion

                #endregion

                // Parsed from the same body that was verified.
                var certificate = AppliedProtection.X509CertificateUtils.CreateCertificateByArray(FileUtil.GetFileBodyFromContent(buffer));

                if (XtraMessageBox.Show(
                    "Заповнити поля для вводу даними з сертифіката?",
                    "Завантаження сертифіката",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question) == DialogResult.OK)
                {
                    // May throw on too-long subject fields, which aborts the whole load through
                    // the outer catch.
                    FillInormationAboutOrganization(certificate);
                }

                // Set only after parsing and the optional fill succeed, so a failure leaves the
                // previous key in place.
                keyIdentifier = AppliedProtection.X509CertificateUtils.GetSubjectKeyIdentifier(certificate).ToString();
            }
            catch(Exception ex)
            {
                // Any failure in reading, verifying, parsing or filling ends here: the user sees
                // the message and the editor is marked as holding no document.
                XtraMessageBox.Show("Помилка під час завантаження сертифіката:\n" + ex.Message,
                    "Завантаження сертифіката",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                beCertificate.ExistDocument = false;

                return;
            }

            // Reached only on success; stores the whole content, name included, which
            // BeCertificateQueryOfFile splits again.
            fileDocument = buffer;
        }

        /// <summary>Обработка запрос на выгрузку файла(сертификата)</summary>
        private void BeCertificateQueryOfFile(object sender, QueryOfFileEventArgs queryArg)
        {
            // Nothing has been loaded or stored, so the export request is refused with a message.
            if(fileDocument.Length == 0)
            {
                queryArg.ErrorMessage = "Неможливо вивантажити сертифікат. Сертифікат повинен бути попереднє збережений.";
            }
            else
            {
                // Streams only the certificate body and names the file from the stored content.
                queryArg.FileContentStream = new MemoryStream(FileUtil.GetFileBodyFromContent(fileDocument));
                queryArg.FileName = FileUtil.GetFileNameFromContent(fileDocument);
                beCertificate.Filter = "*.crt|*.crt|*.cer|*.cer|*.der|*.der|*.*|*.*";
            }
        }

        /// <summary> Заполнение полей вводной информацией из личного ключа </summary>
        /// <param name="certificate">Сертификат содержащий информацию о пользователь</param>
        private void FillInormationAboutOrganization(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            // Subject fields are read from the certificate's subject distinguished name.
            var subject = new CmsFileFormat.Subject(certificate.SubjectDN);

            // All three lengths are checked before any assignment, so a failure leaves every field
            // unchanged.
            if (subject.SubjectOrganizationUnitName.Length > teDepartament.Properties.MaxLength)
                throw new Exception(string.Format("Довжина поля '{0}' не може перевищувати {1} символів", "Підрозділ", teDepartament.Properties.MaxLength));

            if (subject.SubjectCommonName.Length > teName.Properties.MaxLength)
                throw new Exception(string.Format("Довжина поля '{0}' не може перевищувати {1} символів", "П.І.Б.", teName.Properties.MaxLength));

            if (subject.SubjectTitle.Length > tePost.Properties.MaxLength)
                throw new Exception(string.Format("Довжина поля '{0}' не може перевищувати {1} символів", "Посада", tePost.Properties.MaxLength));

            teDepartament.Text = subject.SubjectOrganizationUnitName;
            teName.Text = subject.SubjectCommonName;
            tePost.Text = subject.SubjectTitle;
        }

        /// <summary> Выбор сертификата с НКИ </summary>
        private void BtnLoadCertFromCardClick(object sender, EventArgs e)
        {
            // The form is disposed by the using block on every return path.
            using (var form = new CertificateListFromActiveCard(new BarManager()))
            {
                form.CaptionMessage = "Вибір сертифіката для користувача";

                // When the list form reports it must not be shown, nothing is loaded.
                if (form.FormNotMustVisible)
                    return;

                form.ShowDialog();

                if (form.DialogResult != DialogResult.OK)
                    return;

                // Passes the chosen certificate bytes and file name to the certificate editor.
                beCertificate.LoadFileFromWithout(
                    new MemoryStream(form.CertificateBody),
                    form.CertificateFileName);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed components are released when disposing; the base class finishes the
            // rest.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; it also wires FormClosing and the card button's Click handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelControl1 = new PanelControl();
            this.btnRoleName = new ButtonEdit();
            this.btnLoadCertFromCard = new SimpleButton();
            this.labelControl4 = new LabelControl();
            this.labelControl3 = new LabelControl();
            this.teDepartament = new AuthorTextEdit();
            this.labelControl2 = new LabelControl();
            this.tePost = new AuthorTextEdit();
            this.labelControl1 = new LabelControl();
            this.labelControl7 = new LabelControl();
            this.memoEdit1 = new MemoEdit();
            this.chBlock = new CheckEdit();
            this.labelControl5 = new LabelControl();
            this.beCertificate = new OpenSaveFileButtonEdit();
            this.teName = new AuthorTextEdit();
            ((ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((ISupportInitialize)(this.btnRoleName.Properties)).BeginInit();
            ((ISupportInitialize)(this.teDepartament.Properties)).BeginInit();
            ((ISupportInitialize)(this.tePost.Properties)).BeginInit();
            ((ISupportInitialize)(this.memoEdit1.Properties)).BeginInit();
            ((ISupportInitialize)(this.chBlock.Properties)).BeginInit();
            ((ISupportInitialize)(this.teName.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.btnRoleName);
            this.panelControl1.Controls.Add(this.btnLoadCertFromCard);
            this.panelControl1.Controls.Add(this.labelControl4);
            this.panelControl1.Controls.Add(this.labelControl3);
            this.panelControl1.Controls.Add(this.teDepartament);
            this.panelControl1.Controls.Add(this.labelControl2);
            this.panelControl1.Controls.Add(this.tePost);
            this.panelControl1.Controls.Add(this.labelControl1);
            this.panelControl1.Controls.Add(this.labelControl7);
            this.panelControl1.Controls.Add(this.memoEdit1);
            this.panelControl1.Controls.Add(this.chBlock);
            this.panelControl1.Controls.Add(this.labelControl5);
            this.panelControl1.Controls.Add(this.beCertificate);
            this.panelControl1.Controls.Add(this.teName);
            this.panelControl1.Dock = DockStyle.Fill;
            this.panelControl1.Location = new Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new Size(616, 158);
            this.panelControl1.TabIndex = 1;
            // 
            // btnRoleName
            // 
            this.btnRoleName.Location = new Point(64, 100);
            this.btnRoleName.Name = "btnRoleName";
            this.btnRoleName.Properties.Appearance.Options.UseTextOptions = true;
            this.btnRoleName.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.btnRoleName.Properties.AppearanceDisabled.Options.UseTextOptions = true;
            this.btnRoleName.Properties.AppearanceDisabled.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.btnRoleName.Properties.Buttons.AddRange(new EditorButton[] {
            new EditorButton()});
            this.btnRoleName.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.btnRoleName.Size = new Size(227, 20);
            this.btnRoleName.TabIndex = 3;
            // 
            // btnLoadCertFromCard
            // 
            this.btnLoadCertFromCard.Location = new Point(588, 11);
            this.btnLoadCertFromCard.Name = "btnLoadCertFromCard";
            this.btnLoadCertFromCard.Size = new Size(20, 21);
            this.btnLoadCertFromCard.TabIndex = 5;
            this.btnLoadCertFromCard.TabStop = false;
            this.btnLoadCertFromCard.Text = "...";
            this.btnLoadCertFromCard.ToolTip = "Завантажити сертифікат з НКІ";
            this.btnLoadCertFromCard.Click += new EventHandler(this.BtnLoadCertFromCardClick);
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new Point(7, 103);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new Size(24, 13);
            this.labelControl4.TabIndex = 530;
            this.labelControl4.Text = "Роль";
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new Point(7, 73);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new Size(48, 13);
            this.labelControl3.TabIndex = 527;
            this.labelControl3.Text = "Підрозділ";
            // 
            // teDepartament
            // 
            this.teDepartament.EditValue = "";
            this.teDepartament.Location = new Point(64, 70);
            this.teDepartament.Name = "teDepartament";
            this.teDepartament.RightToLeft = RightToLeft.No;
            this.teDepartament.Size = new Size(227, 20);
            this.teDepartament.TabIndex = 2;
            this.teDepartament.TypeValue = TypeTextData.Text;
            this.teDepartament.ValidInNull = false;
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new Point(7, 43);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new Size(37, 13);
            this.labelControl2.TabIndex = 525;
            this.labelControl2.Text = "Посада";
            // 
            // tePost
            // 
            this.tePost.EditValue = "";
            this.tePost.Location = new Point(64, 40);
            this.tePost.Name = "tePost";
            this.tePost.RightToLeft = RightToLeft.No;
            this.tePost.Size = new Size(227, 20);
            this.tePost.TabIndex = 1;
            this.tePost.TypeValue = TypeTextData.Text;
            this.tePost.ValidInNull = false;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new Point(7, 15);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new Size(29, 13);
            this.labelControl1.TabIndex = 523;
            this.labelControl1.Text = "П.І.Б.";
            // 
            // labelControl7
            // 
            this.labelControl7.Location = new Point(309, 73);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new Size(114, 13);
            this.labelControl7.TabIndex = 522;
            this.labelControl7.Text = "Додаткова інформація";
            // 
            // memoEdit1
            // 
            this.memoEdit1.Location = new Point(309, 99);
            this.memoEdit1.Name = "memoEdit1";
            this.memoEdit1.Size = new Size(299, 53);
            this.memoEdit1.TabIndex = 7;
            // 
            // chBlock
            // 
            this.chBlock.Location = new Point(309, 40);
            this.chBlock.Name = "chBlock";
            this.chBlock.Properties.Caption = "Заблокований";
            this.chBlock.Properties.GlyphAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.chBlock.Size = new Size(109, 19);
            this.chBlock.TabIndex = 6;
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new Point(310, 15);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new Size(59, 13);
            this.labelControl5.TabIndex = 517;
            this.labelControl5.Text = "Сертифікат";
            // 
            // beCertificate
            // 
            this.beCertificate.BorderStyleEx = BorderStyles.Default;
            this.beCertificate.ExistDocument = false;
            this.beCertificate.Filter = null;
            this.beCertificate.InitialDirectory = "";
            this.beCertificate.Location = new Point(401, 12);
            this.beCertificate.Margin = new Padding(0);
            this.beCertificate.MultiSelect = false;
            this.beCertificate.Name = "beCertificate";
            this.beCertificate.Size = new Size(184, 20);
            this.beCertificate.TabIndex = 4;
            // 
            // teName
            // 
            this.teName.EditValue = "";
            this.teName.Location = new Point(64, 12);
            this.teName.Name = "teName";
            this.teName.RightToLeft = RightToLeft.No;
            this.teName.Size = new Size(227, 20);
            this.teName.TabIndex = 0;
            this.teName.TypeValue = TypeTextData.Text;
            this.teName.ValidInNull = false;
            // 
            // EmployeeEdit
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(616, 204);
            this.Controls.Add(this.panelControl1);
            this.Name = "EmployeeEdit";
            this.Text = "Співробітник";
            this.FormClosing += new FormClosingEventHandler(this.EmployeeEditFormClosing);
            this.Controls.SetChildIndex(this.panelControl1, 0);
            ((ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((ISupportInitialize)(this.btnRoleName.Properties)).EndInit();
            ((ISupportInitialize)(this.teDepartament.Properties)).EndInit();
            ((ISupportInitialize)(this.tePost.Properties)).EndInit();
            ((ISupportInitialize)(this.memoEdit1.Properties)).EndInit();
            ((ISupportInitialize)(this.chBlock.Properties)).EndInit();
            ((ISupportInitialize)(this.teName.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
