namespace CYLEZO.Client.Forms.EditForms
{
    partial class UserRoleEdit
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.labelTypes = new DevExpress.XtraEditors.LabelControl();
            this.cmbGroup = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelGroup = new DevExpress.XtraEditors.LabelControl();
            this.teName = new UserIUtils.UserControls.AuthorTextEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.docTypesGrid = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcType = new DevExpress.XtraGrid.Columns.GridColumn();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbGroup.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.docTypesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.labelTypes);
            this.panelControl1.Controls.Add(this.cmbGroup);
            this.panelControl1.Controls.Add(this.labelGroup);
            this.panelControl1.Controls.Add(this.teName);
            this.panelControl1.Controls.Add(this.labelControl2);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(376, 86);
            this.panelControl1.TabIndex = 1;
            // 
            // labelTypes
            // 
            this.labelTypes.Location = new System.Drawing.Point(8, 69);
            this.labelTypes.Name = "labelTypes";
            this.labelTypes.Size = new System.Drawing.Size(136, 13);
            this.labelTypes.TabIndex = 11;
            this.labelTypes.Text = "Доступні типи документів:";
            // 
            // cmbGroup
            // 
            this.cmbGroup.Location = new System.Drawing.Point(47, 38);
            this.cmbGroup.Name = "cmbGroup";
            this.cmbGroup.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            this.cmbGroup.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbGroup.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.cmbGroup.Size = new System.Drawing.Size(317, 20);
            this.cmbGroup.TabIndex = 10;
            // 
            // labelGroup
            // 
            this.labelGroup.Location = new System.Drawing.Point(8, 41);
            this.labelGroup.Name = "labelGroup";
            this.labelGroup.Size = new System.Drawing.Size(30, 13);
            this.labelGroup.TabIndex = 9;
            this.labelGroup.Text = "Група";
            // 
            // teName
            // 
            this.teName.EditValue = "";
            this.teName.Location = new System.Drawing.Point(47, 12);
            this.teName.Name = "teName";
            this.teName.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teName.Size = new System.Drawing.Size(317, 20);
            this.teName.TabIndex = 8;
            this.teName.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teName.ValidInNull = false;
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(8, 15);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(30, 13);
            this.labelControl2.TabIndex = 7;
            this.labelControl2.Text = "Назва";
            // 
            // panelControl2
            // 
            this.panelControl2.Controls.Add(this.docTypesGrid);
            this.panelControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl2.Location = new System.Drawing.Point(0, 86);
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Size = new System.Drawing.Size(376, 265);
            this.panelControl2.TabIndex = 9;
            // 
            // docTypesGrid
            // 
            this.docTypesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.docTypesGrid.Location = new System.Drawing.Point(2, 2);
            this.docTypesGrid.MainView = this.gridView1;
            this.docTypesGrid.Name = "docTypesGrid";
            this.docTypesGrid.Size = new System.Drawing.Size(372, 261);
            this.docTypesGrid.TabIndex = 0;
            this.docTypesGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcName,
            this.gcType});
            this.gridView1.GridControl = this.docTypesGrid;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView1.OptionsView.EnableAppearanceOddRow = true;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // gcName
            // 
            this.gcName.Caption = "Назва";
            this.gcName.FieldName = "DocTypeName";
            this.gcName.Name = "gcName";
            this.gcName.Visible = true;
            this.gcName.VisibleIndex = 0;
            // 
            // gcType
            // 
            this.gcType.Caption = "Порядок погодження";
            this.gcType.FieldName = "SystemDocTypeName";
            this.gcType.Name = "gcType";
            this.gcType.Visible = true;
            this.gcType.VisibleIndex = 1;
            // 
            // UserRoleEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(376, 397);
            this.Controls.Add(this.panelControl2);
            this.Controls.Add(this.panelControl1);
            this.Name = "UserRoleEdit";
            this.Text = "Роль користувача";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UserRoleEditFormClosing);
            this.Controls.SetChildIndex(this.panelControl1, 0);
            this.Controls.SetChildIndex(this.panelControl2, 0);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbGroup.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.docTypesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraEditors.PanelControl panelControl1;
        private UserIUtils.UserControls.AuthorTextEdit teName;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private DevExpress.XtraEditors.LabelControl labelGroup;
        private DevExpress.XtraGrid.GridControl docTypesGrid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraEditors.ComboBoxEdit cmbGroup;
        private DevExpress.XtraGrid.Columns.GridColumn gcName;
        private DevExpress.XtraGrid.Columns.GridColumn gcType;
        private DevExpress.XtraEditors.LabelControl labelTypes;
    }
}
