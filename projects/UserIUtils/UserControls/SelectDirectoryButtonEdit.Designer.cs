namespace UserIUtils.UserControls
{
    partial class SelectDirectoryButtonEdit
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.buttonEdit1 = new DevExpress.XtraEditors.ButtonEdit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonEdit1.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonEdit1
            // 
            this.buttonEdit1.EditValue = "";
            this.buttonEdit1.Location = new System.Drawing.Point(0, 0);
            this.buttonEdit1.Name = "buttonEdit1";
            this.buttonEdit1.Properties.AppearanceDisabled.Options.UseTextOptions = true;
            this.buttonEdit1.Properties.AppearanceDisabled.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.buttonEdit1.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.buttonEdit1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Close, "Вказати шлях")});
            this.buttonEdit1.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.buttonEdit1.Size = new System.Drawing.Size(257, 22);
            this.buttonEdit1.TabIndex = 20;
            this.buttonEdit1.EditValueChanged += new System.EventHandler(this.ButtonEdit1EditValueChanged);
            // 
            // SelectDirectoryButtonEdit
            // 
            this.Controls.Add(this.buttonEdit1);
            this.Name = "SelectDirectoryButtonEdit";
            this.Size = new System.Drawing.Size(257, 22);
            this.SizeChanged += new System.EventHandler(this.SelectDiractoryButtonEditSizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.buttonEdit1.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private DevExpress.XtraEditors.ButtonEdit buttonEdit1;
    }
}
