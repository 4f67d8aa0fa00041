namespace CYLEZO.Client.Forms.EditForms
{
    sealed partial class DocumentCardEdit
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.beDocument = new UserIUtils.UserControls.OpenSaveFileButtonEdit();
            this.beOwner = new DevExpress.XtraEditors.ButtonEdit();
            this.memoEdit1 = new DevExpress.XtraEditors.MemoEdit();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.teNumber = new UserIUtils.UserControls.AuthorTextEdit();
            this.beTypeDocument = new DevExpress.XtraEditors.ButtonEdit();
            this.beTarget = new DevExpress.XtraEditors.ButtonEdit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.beOwner.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoEdit1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teNumber.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.beTypeDocument.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.beTarget.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.labelControl6);
            this.panelControl1.Controls.Add(this.beDocument);
            this.panelControl1.Controls.Add(this.beOwner);
            this.panelControl1.Controls.Add(this.memoEdit1);
            this.panelControl1.Controls.Add(this.labelControl5);
            this.panelControl1.Controls.Add(this.labelControl4);
            this.panelControl1.Controls.Add(this.labelControl3);
            this.panelControl1.Controls.Add(this.labelControl2);
            this.panelControl1.Controls.Add(this.labelControl1);
            this.panelControl1.Controls.Add(this.teNumber);
            this.panelControl1.Controls.Add(this.beTypeDocument);
            this.panelControl1.Controls.Add(this.beTarget);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(565, 134);
            this.panelControl1.TabIndex = 0;
            // 
            // labelControl6
            // 
            this.labelControl6.Location = new System.Drawing.Point(14, 115);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(26, 13);
            this.labelControl6.TabIndex = 14;
            this.labelControl6.Text = "Файл";
            // 
            // beDocument
            // 
            this.beDocument.BorderStyleEx = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.beDocument.ExistDocument = false;
            this.beDocument.Filter = null;
            this.beDocument.InitialDirectory = "";
            this.beDocument.Location = new System.Drawing.Point(94, 109);
            this.beDocument.Margin = new System.Windows.Forms.Padding(0);
            this.beDocument.MultiSelect = true;
            this.beDocument.Name = "beDocument";
            this.beDocument.Size = new System.Drawing.Size(227, 20);
            this.beDocument.TabIndex = 10;
            // 
            // beOwner
            // 
            this.beOwner.Location = new System.Drawing.Point(94, 57);
            this.beOwner.Name = "beOwner";
            this.beOwner.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.beOwner.Size = new System.Drawing.Size(227, 20);
            this.beOwner.TabIndex = 6;
            // 
            // memoEdit1
            // 
            this.memoEdit1.Location = new System.Drawing.Point(329, 31);
            this.memoEdit1.Name = "memoEdit1";
            this.memoEdit1.Size = new System.Drawing.Size(233, 98);
            this.memoEdit1.TabIndex = 12;
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(331, 12);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(114, 13);
            this.labelControl5.TabIndex = 10;
            this.labelControl5.Text = "Додаткова інформація";
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(14, 62);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(57, 13);
            this.labelControl4.TabIndex = 5;
            this.labelControl4.Text = "Відправник";
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(14, 88);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(76, 13);
            this.labelControl3.TabIndex = 7;
            this.labelControl3.Text = "Тип документа";
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(14, 36);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(56, 13);
            this.labelControl2.TabIndex = 3;
            this.labelControl2.Text = "Отримувач";
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(14, 12);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(31, 13);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "Номер";
            // 
            // teNumber
            // 
            this.teNumber.EditValue = "";
            this.teNumber.Location = new System.Drawing.Point(94, 7);
            this.teNumber.Name = "teNumber";
            this.teNumber.Properties.MaxLength = 9;
            this.teNumber.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teNumber.Size = new System.Drawing.Size(227, 20);
            this.teNumber.TabIndex = 2;
            this.teNumber.TypeValue = UserIUtils.UserControls.TypeTextData.Digits;
            this.teNumber.ValidInNull = false;
            // 
            // beTypeDocument
            // 
            this.beTypeDocument.Location = new System.Drawing.Point(94, 83);
            this.beTypeDocument.Name = "beTypeDocument";
            this.beTypeDocument.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.beTypeDocument.Size = new System.Drawing.Size(227, 20);
            this.beTypeDocument.TabIndex = 8;
            this.beTypeDocument.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BeTypeDocumentKeyDown);
            // 
            // beTarget
            // 
            this.beTarget.Location = new System.Drawing.Point(94, 31);
            this.beTarget.Name = "beTarget";
            this.beTarget.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.beTarget.Size = new System.Drawing.Size(227, 20);
            this.beTarget.TabIndex = 4;
            this.beTarget.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BeTargetKeyDown);
            // 
            // DocumentCardEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(565, 180);
            this.Controls.Add(this.panelControl1);
            this.Name = "DocumentCardEdit";
            this.Text = "Документ";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DocumentCardEditFormClosing);
            this.Controls.SetChildIndex(this.panelControl1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.beOwner.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoEdit1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teNumber.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.beTypeDocument.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.beTarget.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private DevExpress.XtraEditors.PanelControl panelControl1;
        private UserIUtils.UserControls.AuthorTextEdit teNumber;
        private DevExpress.XtraEditors.ButtonEdit beTypeDocument;
        private DevExpress.XtraEditors.ButtonEdit beTarget;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.MemoEdit memoEdit1;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.ButtonEdit beOwner;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        private UserIUtils.UserControls.OpenSaveFileButtonEdit beDocument;
    }
}
