/*
 * Dialog that adds or edits one entry in the ordered list of user roles that sign a given document
 * type: its position number, its role and whether it carries the stamp. The constructor takes the
 * caller's list and, when editing, picks the entry by its number. ValidateInputData rejects bad
 * input and, for a real document type, asks the server whether the role may handle that type. On
 * closing, the handler renumbers list items around the chosen position, copies the fields into the
 * entry and passes it to the save delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using CYLEZO.Client.Forms.ShowDic;
using CYLEZO.DataAccess.Views;
using UserIUtils.Verified;
using CYLEZO.Client.GridUtils;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.ClientService;
using UserIUtils.UserControls;

namespace CYLEZO.Client.Forms.EditForms
{
    /// <summary>
    /// Редактирование элемента последовательности ролей для регистрации документа
    /// </summary>
    public sealed class OwnerSignerEdit : BaseDialogForm
    {
        #region Elements

        /// <summary>
        /// The entry being added or edited. In Add mode it is a new object with RoleNumber 0, which
        /// the closing handler reads as not yet placed. In Edit mode it is the list item whose
        /// number matched, or null when none did.
        /// </summary>
        readonly OwnerSignerView ownerSignerView;
        /// <summary>
        /// The caller's list; the closing handler changes the numbers of its items in place.
        /// </summary>
        readonly List<OwnerSignerView> ownerSignerViews;
        readonly ShowDicUserRole showDicRole;
        readonly string documentTypeOid;
        readonly string documentTypeName;
        /// <summary>
        /// A value of 0 or below skips the server-side role check in ValidateInputData.
        /// </summary>
        readonly int documentTypeId;

        #endregion

        #region Constructors

        public OwnerSignerEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Добавление или изменение существующего элемента
        /// </summary>
        /// <param name="mode">Форма открывается для редактирования или добавления</param>
        /// <param name="normalSignerForDocumentTypeViews">Последовательность ролей для определенного типа документа</param>
        /// <param name="docTypeOid">Oid типа документа для которого работает последовательность</param>
        /// <param name="docTypeName">Имя типа документа для которого работает последовательность</param>
        public OwnerSignerEdit(ModeEditForm mode, List<OwnerSignerView> normalSignerForDocumentTypeViews, string docTypeOid, string docTypeName, int docTypeId, int roleNumber = 0) : this()
        {
            ownerSignerViews = normalSignerForDocumentTypeViews;
            // Appends the mode's description to the designer caption.
            Text = Text + @": " + EnumDescriptionAttribute.GetEnumDescription(mode);
            // The role picker is bound to btnRole; its Id is preset for edits, and its
            // UserRoleView is read on validation and on closing.
            showDicRole = new ShowDicUserRole(btnRole);
            documentTypeOid = docTypeOid;
            documentTypeName = docTypeName;
            documentTypeId = docTypeId;
            switch (mode)
            {
                case ModeEditForm.Add:
                    ownerSignerView = new OwnerSignerView();
                    // Proposes the position after the highest one: with numbers 1, 2 and 5 the
                    // default is 6, and with an empty list it is 1.
                    teRoleNumber.Text = ownerSignerViews.Count > 0
                        ? (ownerSignerViews.Max(o => o.RoleNumber) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)
                        : "1";
                    break;
                case ModeEditForm.Edit:
                    // If no entry has this number, the editors keep their designer defaults.
                    ownerSignerView = ownerSignerViews.FirstOrDefault(s => s.RoleNumber == roleNumber);
                    if (ownerSignerView != null)
                    {
                        teRoleNumber.Text = ownerSignerView.RoleNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        cheIsHavedStamp.Checked = ownerSignerView.IsHavedStamp;
                        showDicRole.Id = ownerSignerView.IdUserRole;
                    }
                    break;
            }
        }

        #endregion

        #region Events

        private void EmployeeEditFormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.Cancel || closeWithoutSave)
                return;

            var newRoleNumber = int.Parse(teRoleNumber.Text);
            // A new entry takes the entered number, and the entries from that number on move one later.
            if (ownerSignerView.RoleNumber == 0)
            {
                ownerSignerViews.Where(o => o.RoleNumber >= newRoleNumber).ToList().ForEach(os => os.RoleNumber++);
                ownerSignerView.RoleNumber = newRoleNumber;
            }
            else if (ownerSignerView.RoleNumber < newRoleNumber)
            {
                // Moving later: the entry is first parked at newRoleNumber+1, then the entries at
                // or below the target are renumbered from 1 upward, and finally the entry takes
                // the target. With 1,2,3,4 and 2 moved to 3, the entry is parked at 4, the old 1,3
                // become 1,2, the entry becomes 3 and the old 4 keeps 4.
                ownerSignerViews.Single(os => os.RoleNumber == ownerSignerView.RoleNumber).RoleNumber = newRoleNumber + 1;
                var roleNumberCounter = 0;
                ownerSignerViews.Where(o => o.RoleNumber <= newRoleNumber).OrderBy(os => os.RoleNumber).ToList().ForEach(os => os.RoleNumber = ++roleNumberCounter);
                ownerSignerView.RoleNumber = newRoleNumber;
            }
            else if (ownerSignerView.RoleNumber > newRoleNumber)
            {
                // Moving earlier: the entries from the target up to the old place shift up by one,
                // then the entry takes the target. With 1,2,3,4 and 4 moved to 2, the old 2,3
                // become 3,4, then the entry becomes 2.
                ownerSignerViews.Where(o => o.RoleNumber >= newRoleNumber && o.RoleNumber < ownerSignerView.RoleNumber).ToList().ForEach(os => os.RoleNumber++);
                ownerSignerView.RoleNumber = newRoleNumber;
            }

            // The role and stamp are copied after the numbering. A false result from the save
            // delegate cancels the close, so the dialog stays open with its input.
            ownerSignerView.IdUserRole = showDicRole.UserRoleView.Id;
            ownerSignerView.UserRoleName = showDicRole.UserRoleView.Name;
            ownerSignerView.IsHavedStamp = cheIsHavedStamp.Checked;
            e.Cancel = !_saveObjectDelegate(ownerSignerView);
        }

        protected override void ValidateInputData()
        {
            // Only a whole number above zero passes; empty text, "0" or "-1" are rejected.
            if (int.TryParse(teRoleNumber.Text, out int _).Equals(false) || int.Parse(teRoleNumber.Text) <= 0)
                throw new InputControlDataException(@"Не вказано порядковий номер", teRoleNumber);
            if (showDicRole.UserRoleView == null)
                throw new InputControlDataException(@"Не вказано роль користувача", showDicRole.ButtonEdit);
            // At most one entry may carry the stamp: the entry clashes with any stamped entry other
            // than itself (also an unsaved one, whose Id is still 0).
            if (cheIsHavedStamp.Checked && ownerSignerViews.Any(o => o.IsHavedStamp && !ReferenceEquals(o, ownerSignerView)))
                throw new InputControlDataException(@"Вже існує роль, для якої вказано параметр 'Має печатку'", cheIsHavedStamp);
            if (documentTypeId <= 0)
                return; // у разі 0-го типу документа пропускаємо перевірку
            try
            {
                // The role is accepted only when exactly one of its allowed document types has
                // this type's Oid.
                var roleDocumentTypeViews = UserClient.GetRoleDocumentTypesView(showDicRole.UserRoleView.Id);
                if (roleDocumentTypeViews.SingleOrDefault(t => t.DocTypeOid == documentTypeOid) == null)
                    throw new InputControlDataException(string.Format(
                        @"Користувач з роллю '{0}' не може бути доданий до порядку підписання оскільки його роль не дозволяє працювати з документами типу '{1}'",
                        showDicRole.UserRoleView.Name, documentTypeName), showDicRole.ButtonEdit);
            }
            catch (Exception ex)
            {
                // Any failure in this block, including the rejection above or a failed server
                // call, reaches the user as an input error on the role field with the original
                // message.
                throw new InputControlDataException(ex.Message, showDicRole.ButtonEdit, ex);
            }
        }

        #endregion

        private IContainer components = null;

        /// <summary>
        /// Disposes the designer's component container together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the panel with the number, stamp and role editors and wires FormClosing to
        /// EmployeeEditFormClosing. The number box takes decimal numbers of at most 9 characters,
        /// so a digit-only value always fits in an int.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.cheIsHavedStamp = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.btnRole = new DevExpress.XtraEditors.ButtonEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.teRoleNumber = new UserIUtils.UserControls.AuthorTextEdit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cheIsHavedStamp.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnRole.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teRoleNumber.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.cheIsHavedStamp);
            this.panelControl1.Controls.Add(this.labelControl4);
            this.panelControl1.Controls.Add(this.btnRole);
            this.panelControl1.Controls.Add(this.labelControl1);
            this.panelControl1.Controls.Add(this.teRoleNumber);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(386, 71);
            this.panelControl1.TabIndex = 1;
            // 
            // cheIsHavedStamp
            // 
            this.cheIsHavedStamp.Location = new System.Drawing.Point(197, 12);
            this.cheIsHavedStamp.Name = "cheIsHavedStamp";
            this.cheIsHavedStamp.Properties.Caption = "Має печатку";
            this.cheIsHavedStamp.Size = new System.Drawing.Size(85, 19);
            this.cheIsHavedStamp.TabIndex = 2;
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(91, 43);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(24, 13);
            this.labelControl4.TabIndex = 530;
            this.labelControl4.Text = "Роль";
            // 
            // btnRole
            // 
            this.btnRole.Location = new System.Drawing.Point(121, 41);
            this.btnRole.Name = "btnRole";
            this.btnRole.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.btnRole.Size = new System.Drawing.Size(161, 20);
            this.btnRole.TabIndex = 3;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(21, 15);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(95, 13);
            this.labelControl1.TabIndex = 523;
            this.labelControl1.Text = "Порядковий номер";
            // 
            // teRoleNumber
            // 
            this.teRoleNumber.EditValue = 0;
            this.teRoleNumber.Location = new System.Drawing.Point(122, 12);
            this.teRoleNumber.Name = "teRoleNumber";
            this.teRoleNumber.Properties.MaxLength = 9;
            this.teRoleNumber.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teRoleNumber.Size = new System.Drawing.Size(67, 20);
            this.teRoleNumber.TabIndex = 1;
            this.teRoleNumber.TypeValue = UserIUtils.UserControls.TypeTextData.DecNumber;
            this.teRoleNumber.ValidInNull = false;
            // 
            // OwnerSignerEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(386, 117);
            this.Controls.Add(this.panelControl1);
            this.Name = "OwnerSignerEdit";
            this.Text = "Елемент послідовності ролей";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EmployeeEditFormClosing);
            this.Controls.SetChildIndex(this.panelControl1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cheIsHavedStamp.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnRole.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teRoleNumber.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private UserIUtils.UserControls.AuthorTextEdit teRoleNumber;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.ButtonEdit btnRole;
        private DevExpress.XtraEditors.CheckEdit cheIsHavedStamp;

        #endregion

    }
}
