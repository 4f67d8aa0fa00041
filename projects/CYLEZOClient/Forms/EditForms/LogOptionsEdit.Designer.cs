namespace CYLEZO.Client.Forms.EditForms
{
	partial class LogOptionsEdit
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
			this.panelMain = new DevExpress.XtraEditors.PanelControl();
			this.labelLogSize = new DevExpress.XtraEditors.LabelControl();
			this.btnClearLog = new DevExpress.XtraEditors.SimpleButton();
			this.groupControlLog = new DevExpress.XtraEditors.GroupControl();
			this.radioGroupLogClear = new DevExpress.XtraEditors.RadioGroup();
			this.labelMaxEntries = new DevExpress.XtraEditors.LabelControl();
			this.spinLogMaxSize = new DevExpress.XtraEditors.SpinEdit();
			this.labelMaxSizeAchieved = new DevExpress.XtraEditors.LabelControl();
			this.labelLogMaxSize = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this.panelMain)).BeginInit();
			this.panelMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.groupControlLog)).BeginInit();
			this.groupControlLog.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radioGroupLogClear.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spinLogMaxSize.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// panelMain
			// 
			this.panelMain.Controls.Add(this.labelLogSize);
			this.panelMain.Controls.Add(this.btnClearLog);
			this.panelMain.Controls.Add(this.groupControlLog);
			this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMain.Location = new System.Drawing.Point(0, 0);
			this.panelMain.Name = "panelMain";
			this.panelMain.Size = new System.Drawing.Size(312, 203);
			this.panelMain.TabIndex = 501;
			// 
			// labelLogSize
			// 
			this.labelLogSize.Location = new System.Drawing.Point(5, 12);
			this.labelLogSize.Name = "labelLogSize";
			this.labelLogSize.Size = new System.Drawing.Size(144, 13);
			this.labelLogSize.TabIndex = 6;
			this.labelLogSize.Text = "Кількість записів в журналі: ";
			// 
			// btnClearLog
			// 
			this.btnClearLog.Location = new System.Drawing.Point(197, 172);
			this.btnClearLog.Name = "btnClearLog";
			this.btnClearLog.Size = new System.Drawing.Size(110, 23);
			this.btnClearLog.TabIndex = 5;
			this.btnClearLog.Text = "Очистити журнал";
			this.btnClearLog.Click += new System.EventHandler(this.BtnClearLogClick);
			// 
			// groupControlLog
			// 
			this.groupControlLog.Controls.Add(this.radioGroupLogClear);
			this.groupControlLog.Controls.Add(this.labelMaxEntries);
			this.groupControlLog.Controls.Add(this.spinLogMaxSize);
			this.groupControlLog.Controls.Add(this.labelMaxSizeAchieved);
			this.groupControlLog.Controls.Add(this.labelLogMaxSize);
			this.groupControlLog.Location = new System.Drawing.Point(5, 37);
			this.groupControlLog.Name = "groupControlLog";
			this.groupControlLog.Size = new System.Drawing.Size(302, 129);
			this.groupControlLog.TabIndex = 0;
			this.groupControlLog.Text = "Розмір журналу";
			// 
			// radioGroupLogClear
			// 
			this.radioGroupLogClear.EditValue = 1D;
			this.radioGroupLogClear.Location = new System.Drawing.Point(7, 75);
			this.radioGroupLogClear.Name = "radioGroupLogClear";
			this.radioGroupLogClear.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.radioGroupLogClear.Properties.Appearance.Options.UseBackColor = true;
			this.radioGroupLogClear.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.radioGroupLogClear.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
			new DevExpress.XtraEditors.Controls.RadioGroupItem(0D, "Видаляти старі записи при необхідності"),
			new DevExpress.XtraEditors.Controls.RadioGroupItem(1D, "Не видаляти записи (очищення журналу вручну)")});
			this.radioGroupLogClear.Size = new System.Drawing.Size(290, 52);
			this.radioGroupLogClear.TabIndex = 4;
			// 
			// labelMaxEntries
			// 
			this.labelMaxEntries.Location = new System.Drawing.Point(252, 33);
			this.labelMaxEntries.Name = "labelMaxEntries";
			this.labelMaxEntries.Size = new System.Drawing.Size(36, 13);
			this.labelMaxEntries.TabIndex = 3;
			this.labelMaxEntries.Text = "записів";
			// 
			// spinLogMaxSize
			// 
			this.spinLogMaxSize.EditValue = new decimal(new int[] {
			400000,
			0,
			0,
			0});
			this.spinLogMaxSize.Location = new System.Drawing.Point(169, 30);
			this.spinLogMaxSize.Name = "spinLogMaxSize";
			this.spinLogMaxSize.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
			new DevExpress.XtraEditors.Controls.EditorButton()});
			this.spinLogMaxSize.Properties.Mask.EditMask = "d";
			this.spinLogMaxSize.Size = new System.Drawing.Size(77, 20);
			this.spinLogMaxSize.TabIndex = 2;
			// 
			// labelMaxSizeAchieved
			// 
			this.labelMaxSizeAchieved.Location = new System.Drawing.Point(5, 56);
			this.labelMaxSizeAchieved.Name = "labelMaxSizeAchieved";
			this.labelMaxSizeAchieved.Size = new System.Drawing.Size(241, 13);
			this.labelMaxSizeAchieved.TabIndex = 1;
			this.labelMaxSizeAchieved.Text = "При досягенні максимального розміру журналу:";
			// 
			// labelLogMaxSize
			// 
			this.labelLogMaxSize.Location = new System.Drawing.Point(5, 33);
			this.labelLogMaxSize.Name = "labelLogMaxSize";
			this.labelLogMaxSize.Size = new System.Drawing.Size(158, 13);
			this.labelLogMaxSize.TabIndex = 0;
			this.labelLogMaxSize.Text = "Максимальний розмір журналу:";
			// 
			// LogOptionsEdit
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(312, 249);
			this.Controls.Add(this.panelMain);
			this.Name = "LogOptionsEdit";
			this.Text = "Властивості журналу логів";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LogOptionsEditFormClosing);
			this.Controls.SetChildIndex(this.panelMain, 0);
			((System.ComponentModel.ISupportInitialize)(this.panelMain)).EndInit();
			this.panelMain.ResumeLayout(false);
			this.panelMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.groupControlLog)).EndInit();
			this.groupControlLog.ResumeLayout(false);
			this.groupControlLog.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.radioGroupLogClear.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.spinLogMaxSize.Properties)).EndInit();
			this.ResumeLayout(false);
		}

		private DevExpress.XtraEditors.PanelControl panelMain;
		private DevExpress.XtraEditors.GroupControl groupControlLog;
		private DevExpress.XtraEditors.LabelControl labelLogMaxSize;
		private DevExpress.XtraEditors.LabelControl labelMaxSizeAchieved;
		private DevExpress.XtraEditors.LabelControl labelMaxEntries;
		private DevExpress.XtraEditors.SpinEdit spinLogMaxSize;
		private DevExpress.XtraEditors.RadioGroup radioGroupLogClear;
		private DevExpress.XtraEditors.SimpleButton btnClearLog;
		private DevExpress.XtraEditors.LabelControl labelLogSize;
	}
}
