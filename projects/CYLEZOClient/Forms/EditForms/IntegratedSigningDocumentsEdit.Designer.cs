namespace CYLEZO.Client.Forms.EditForms
{
    partial class IntegratedSigningDocumentsEdit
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
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcRoleNumber = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRole = new DevExpress.XtraGrid.Columns.GridColumn();
            this.sbSigned = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.gridControl1);
            this.panelControl1.Controls.Add(this.sbSigned);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(366, 419);
            this.panelControl1.TabIndex = 504;
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.gridControl1.Location = new System.Drawing.Point(2, 2);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(362, 379);
            this.gridControl1.TabIndex = 504;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcRoleNumber,
            this.gcRole});
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView1.OptionsView.EnableAppearanceOddRow = true;
            // 
            // gcRoleNumber
            // 
            this.gcRoleNumber.Caption = "№";
            this.gcRoleNumber.FieldName = "RoleNumber";
            this.gcRoleNumber.Name = "gcRoleNumber";
            this.gcRoleNumber.SummaryItem.DisplayFormat = "Всього";
            this.gcRoleNumber.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Custom;
            this.gcRoleNumber.Visible = true;
            this.gcRoleNumber.VisibleIndex = 0;
            this.gcRoleNumber.Width = 97;
            // 
            // gcRole
            // 
            this.gcRole.Caption = "Роль";
            this.gcRole.FieldName = "UserRoleName";
            this.gcRole.Name = "gcRole";
            this.gcRole.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Count;
            this.gcRole.Visible = true;
            this.gcRole.VisibleIndex = 1;
            this.gcRole.Width = 248;
            // 
            // sbSigned
            // 
            this.sbSigned.Location = new System.Drawing.Point(279, 387);
            this.sbSigned.Name = "sbSigned";
            this.sbSigned.Size = new System.Drawing.Size(75, 24);
            this.sbSigned.TabIndex = 503;
            this.sbSigned.Text = "Підписати";
            this.sbSigned.Click += new System.EventHandler(this.SbSignedClick);
            // 
            // IntegratedSigningDocumentsEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(366, 419);
            this.Controls.Add(this.panelControl1);
            this.Name = "IntegratedSigningDocumentsEdit";
            this.Text = "Додавання підписів";
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.SimpleButton sbSigned;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcRoleNumber;
        private DevExpress.XtraGrid.Columns.GridColumn gcRole;
    }
}
