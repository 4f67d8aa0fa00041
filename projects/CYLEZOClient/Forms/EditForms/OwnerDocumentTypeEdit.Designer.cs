namespace CYLEZO.Client.Forms.EditForms
{
    partial class OwnerDocumentTypeEdit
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
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcRoleNumber = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcUserRoleName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcIsHavedStamp = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.cheAutoSending = new DevExpress.XtraEditors.CheckEdit();
            this.cbSystemType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.cheParallel = new DevExpress.XtraEditors.CheckEdit();
            this.teName = new UserIUtils.UserControls.AuthorTextEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.xtraTabDocType = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTpDocType = new DevExpress.XtraTab.XtraTabPage();
            this.xtraTpProcessor = new DevExpress.XtraTab.XtraTabPage();
            this.panelProcessor = new DevExpress.XtraEditors.PanelControl();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.cheAutoSign = new DevExpress.XtraEditors.CheckEdit();
            this.labelPathOnServer = new DevExpress.XtraEditors.LabelControl();
            this.gcUnloading = new DevExpress.XtraEditors.GroupControl();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.teDocUploadingPath = new UserIUtils.UserControls.AuthorTextEdit();
            this.cheDocumentUploading = new DevExpress.XtraEditors.CheckEdit();
            this.gcProcessorProps = new DevExpress.XtraEditors.GroupControl();
            this.teOutDirectory = new DevExpress.XtraEditors.TextEdit();
            this.teInputDirectory = new DevExpress.XtraEditors.TextEdit();
            this.teResultFile = new UserIUtils.UserControls.AuthorTextEdit();
            this.teFinishFile = new UserIUtils.UserControls.AuthorTextEdit();
            this.teStartFile = new UserIUtils.UserControls.AuthorTextEdit();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelStartFile = new DevExpress.XtraEditors.LabelControl();
            this.labelReportFile = new DevExpress.XtraEditors.LabelControl();
            this.labelInDirectory = new DevExpress.XtraEditors.LabelControl();
            this.labelOutDirectory = new DevExpress.XtraEditors.LabelControl();
            this.cheOuterProcessor = new DevExpress.XtraEditors.CheckEdit();
            this.cheStrictSignCheck = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cheAutoSending.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSystemType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cheParallel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabDocType)).BeginInit();
            this.xtraTabDocType.SuspendLayout();
            this.xtraTpDocType.SuspendLayout();
            this.xtraTpProcessor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelProcessor)).BeginInit();
            this.panelProcessor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cheAutoSign.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcUnloading)).BeginInit();
            this.gcUnloading.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.teDocUploadingPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cheDocumentUploading.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcProcessorProps)).BeginInit();
            this.gcProcessorProps.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.teOutDirectory.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teInputDirectory.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teResultFile.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teFinishFile.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teStartFile.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cheOuterProcessor.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cheStrictSignCheck.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.gridControl1);
            this.panelControl1.Controls.Add(this.panelControl2);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(554, 385);
            this.panelControl1.TabIndex = 1;
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 68);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1});
            this.gridControl1.Size = new System.Drawing.Size(554, 317);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.TabStop = false;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            this.gridControl1.DoubleClick += new System.EventHandler(this.GridControl1DoubleClick);
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcRoleNumber,
            this.gcUserRoleName,
            this.gcIsHavedStamp});
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView1.OptionsView.EnableAppearanceOddRow = true;
            this.gridView1.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gcRoleNumber, DevExpress.Data.ColumnSortOrder.Ascending)});
            // 
            // gcRoleNumber
            // 
            this.gcRoleNumber.AppearanceCell.Options.UseTextOptions = true;
            this.gcRoleNumber.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.gcRoleNumber.AppearanceHeader.Options.UseTextOptions = true;
            this.gcRoleNumber.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.gcRoleNumber.Caption = "Порядковий номер";
            this.gcRoleNumber.FieldName = "RoleNumber";
            this.gcRoleNumber.Name = "gcRoleNumber";
            this.gcRoleNumber.Summary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridColumnSummaryItem(DevExpress.Data.SummaryItemType.Count, "RoleNumber", "Всього: {0}")});
            this.gcRoleNumber.Visible = true;
            this.gcRoleNumber.VisibleIndex = 0;
            this.gcRoleNumber.Width = 112;
            // 
            // gcUserRoleName
            // 
            this.gcUserRoleName.Caption = "Роль";
            this.gcUserRoleName.FieldName = "UserRoleName";
            this.gcUserRoleName.Name = "gcUserRoleName";
            this.gcUserRoleName.Visible = true;
            this.gcUserRoleName.VisibleIndex = 1;
            this.gcUserRoleName.Width = 241;
            // 
            // gcIsHavedStamp
            // 
            this.gcIsHavedStamp.Caption = "Має печатку";
            this.gcIsHavedStamp.ColumnEdit = this.repositoryItemCheckEdit1;
            this.gcIsHavedStamp.FieldName = "IsHavedStamp";
            this.gcIsHavedStamp.Name = "gcIsHavedStamp";
            this.gcIsHavedStamp.Visible = true;
            this.gcIsHavedStamp.VisibleIndex = 2;
            this.gcIsHavedStamp.Width = 122;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // panelControl2
            // 
            this.panelControl2.Controls.Add(this.cheAutoSending);
            this.panelControl2.Controls.Add(this.cbSystemType);
            this.panelControl2.Controls.Add(this.labelControl1);
            this.panelControl2.Controls.Add(this.cheParallel);
            this.panelControl2.Controls.Add(this.teName);
            this.panelControl2.Controls.Add(this.labelControl2);
            this.panelControl2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl2.Location = new System.Drawing.Point(0, 0);
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Size = new System.Drawing.Size(554, 68);
            this.panelControl2.TabIndex = 0;
            // 
            // cheAutoSending
            // 
            this.cheAutoSending.Location = new System.Drawing.Point(332, 12);
            this.cheAutoSending.Name = "cheAutoSending";
            this.cheAutoSending.Properties.Caption = "Відправляти документ автоматично";
            this.cheAutoSending.Size = new System.Drawing.Size(213, 19);
            this.cheAutoSending.TabIndex = 2;
            // 
            // cbSystemType
            // 
            this.cbSystemType.Location = new System.Drawing.Point(124, 37);
            this.cbSystemType.Name = "cbSystemType";
            this.cbSystemType.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            this.cbSystemType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbSystemType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbSystemType.Size = new System.Drawing.Size(202, 20);
            this.cbSystemType.TabIndex = 1;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(9, 41);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(109, 13);
            this.labelControl1.TabIndex = 12;
            this.labelControl1.Text = "Порядок погодження";
            // 
            // cheParallel
            // 
            this.cheParallel.Location = new System.Drawing.Point(332, 38);
            this.cheParallel.Name = "cheParallel";
            this.cheParallel.Properties.Caption = "Паралельне підписання документа";
            this.cheParallel.Properties.GlyphAlignment = DevExpress.Utils.HorzAlignment.Default;
            this.cheParallel.Size = new System.Drawing.Size(203, 19);
            this.cheParallel.TabIndex = 3;
            // 
            // teName
            // 
            this.teName.EditValue = "";
            this.teName.Location = new System.Drawing.Point(124, 11);
            this.teName.Name = "teName";
            this.teName.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teName.Size = new System.Drawing.Size(202, 20);
            this.teName.TabIndex = 0;
            this.teName.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teName.ValidInNull = false;
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(9, 15);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(30, 13);
            this.labelControl2.TabIndex = 11;
            this.labelControl2.Text = "Назва";
            // 
            // xtraTabDocType
            // 
            this.xtraTabDocType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xtraTabDocType.Location = new System.Drawing.Point(0, 0);
            this.xtraTabDocType.Name = "xtraTabDocType";
            this.xtraTabDocType.SelectedTabPage = this.xtraTpDocType;
            this.xtraTabDocType.Size = new System.Drawing.Size(560, 413);
            this.xtraTabDocType.TabIndex = 501;
            this.xtraTabDocType.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTpDocType,
            this.xtraTpProcessor});
            // 
            // xtraTpDocType
            // 
            this.xtraTpDocType.Controls.Add(this.panelControl1);
            this.xtraTpDocType.Name = "xtraTpDocType";
            this.xtraTpDocType.Size = new System.Drawing.Size(554, 385);
            this.xtraTpDocType.Text = "Тип документа";
            // 
            // xtraTpProcessor
            // 
            this.xtraTpProcessor.Controls.Add(this.panelProcessor);
            this.xtraTpProcessor.Name = "xtraTpProcessor";
            this.xtraTpProcessor.Size = new System.Drawing.Size(554, 385);
            this.xtraTpProcessor.Text = "Обробка документа";
            // 
            // panelProcessor
            // 
            this.panelProcessor.Controls.Add(this.cheStrictSignCheck);
            this.panelProcessor.Controls.Add(this.labelControl4);
            this.panelProcessor.Controls.Add(this.cheAutoSign);
            this.panelProcessor.Controls.Add(this.labelPathOnServer);
            this.panelProcessor.Controls.Add(this.gcUnloading);
            this.panelProcessor.Controls.Add(this.cheDocumentUploading);
            this.panelProcessor.Controls.Add(this.gcProcessorProps);
            this.panelProcessor.Controls.Add(this.cheOuterProcessor);
            this.panelProcessor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelProcessor.Location = new System.Drawing.Point(0, 0);
            this.panelProcessor.Name = "panelProcessor";
            this.panelProcessor.Size = new System.Drawing.Size(554, 385);
            this.panelProcessor.TabIndex = 0;
            // 
            // labelControl4
            // 
            this.labelControl4.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl4.Location = new System.Drawing.Point(7, 15);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(462, 13);
            this.labelControl4.TabIndex = 28;
            this.labelControl4.Text = "Властивості на даній вкладці використовуються лише при прийомі документа!";
            // 
            // cheAutoSign
            // 
            this.cheAutoSign.Location = new System.Drawing.Point(5, 39);
            this.cheAutoSign.Name = "cheAutoSign";
            this.cheAutoSign.Properties.Caption = "Автоматичне формування ЕЦП";
            this.cheAutoSign.Size = new System.Drawing.Size(182, 19);
            this.cheAutoSign.TabIndex = 27;
            // 
            // labelPathOnServer
            // 
            this.labelPathOnServer.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelPathOnServer.Location = new System.Drawing.Point(7, 362);
            this.labelPathOnServer.Name = "labelPathOnServer";
            this.labelPathOnServer.Size = new System.Drawing.Size(299, 13);
            this.labelPathOnServer.TabIndex = 26;
            this.labelPathOnServer.Text = "* Шлях відповідає структурі каталогів на сервері!";
            // 
            // gcUnloading
            // 
            this.gcUnloading.Controls.Add(this.labelControl7);
            this.gcUnloading.Controls.Add(this.teDocUploadingPath);
            this.gcUnloading.Location = new System.Drawing.Point(7, 296);
            this.gcUnloading.Name = "gcUnloading";
            this.gcUnloading.Size = new System.Drawing.Size(536, 60);
            this.gcUnloading.TabIndex = 17;
            this.gcUnloading.Text = "Вивантаження документа";
            // 
            // labelControl7
            // 
            this.labelControl7.Location = new System.Drawing.Point(5, 32);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(136, 13);
            this.labelControl7.TabIndex = 17;
            this.labelControl7.Text = "Шлях для вивантаження *";
            // 
            // teDocUploadingPath
            // 
            this.teDocUploadingPath.EditValue = "";
            this.teDocUploadingPath.Location = new System.Drawing.Point(171, 29);
            this.teDocUploadingPath.Name = "teDocUploadingPath";
            this.teDocUploadingPath.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teDocUploadingPath.Size = new System.Drawing.Size(358, 20);
            this.teDocUploadingPath.TabIndex = 16;
            this.teDocUploadingPath.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teDocUploadingPath.ValidInNull = false;
            // 
            // cheDocumentUploading
            // 
            this.cheDocumentUploading.Location = new System.Drawing.Point(5, 271);
            this.cheDocumentUploading.Name = "cheDocumentUploading";
            this.cheDocumentUploading.Properties.Caption = "Вивантажувати документ";
            this.cheDocumentUploading.Size = new System.Drawing.Size(159, 19);
            this.cheDocumentUploading.TabIndex = 16;
            this.cheDocumentUploading.CheckedChanged += new System.EventHandler(this.CheDocumentUnloadingCheckedChanged);
            // 
            // gcProcessorProps
            // 
            this.gcProcessorProps.Controls.Add(this.teOutDirectory);
            this.gcProcessorProps.Controls.Add(this.teInputDirectory);
            this.gcProcessorProps.Controls.Add(this.teResultFile);
            this.gcProcessorProps.Controls.Add(this.teFinishFile);
            this.gcProcessorProps.Controls.Add(this.teStartFile);
            this.gcProcessorProps.Controls.Add(this.labelControl3);
            this.gcProcessorProps.Controls.Add(this.labelStartFile);
            this.gcProcessorProps.Controls.Add(this.labelReportFile);
            this.gcProcessorProps.Controls.Add(this.labelInDirectory);
            this.gcProcessorProps.Controls.Add(this.labelOutDirectory);
            this.gcProcessorProps.Location = new System.Drawing.Point(7, 89);
            this.gcProcessorProps.Name = "gcProcessorProps";
            this.gcProcessorProps.Size = new System.Drawing.Size(536, 165);
            this.gcProcessorProps.TabIndex = 4;
            this.gcProcessorProps.Text = "Зовнішній обробник";
            // 
            // teOutDirectory
            // 
            this.teOutDirectory.Location = new System.Drawing.Point(268, 56);
            this.teOutDirectory.Name = "teOutDirectory";
            this.teOutDirectory.Size = new System.Drawing.Size(263, 20);
            this.teOutDirectory.TabIndex = 24;
            // 
            // teInputDirectory
            // 
            this.teInputDirectory.Location = new System.Drawing.Point(268, 30);
            this.teInputDirectory.Name = "teInputDirectory";
            this.teInputDirectory.Size = new System.Drawing.Size(263, 20);
            this.teInputDirectory.TabIndex = 23;
            // 
            // teResultFile
            // 
            this.teResultFile.EditValue = "";
            this.teResultFile.Location = new System.Drawing.Point(268, 134);
            this.teResultFile.Name = "teResultFile";
            this.teResultFile.Properties.MaxLength = 9;
            this.teResultFile.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teResultFile.Size = new System.Drawing.Size(263, 20);
            this.teResultFile.TabIndex = 22;
            this.teResultFile.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teResultFile.ValidInNull = false;
            // 
            // teFinishFile
            // 
            this.teFinishFile.EditValue = "";
            this.teFinishFile.Location = new System.Drawing.Point(268, 108);
            this.teFinishFile.Name = "teFinishFile";
            this.teFinishFile.Properties.MaxLength = 9;
            this.teFinishFile.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teFinishFile.Size = new System.Drawing.Size(263, 20);
            this.teFinishFile.TabIndex = 21;
            this.teFinishFile.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teFinishFile.ValidInNull = false;
            // 
            // teStartFile
            // 
            this.teStartFile.EditValue = "";
            this.teStartFile.Location = new System.Drawing.Point(268, 82);
            this.teStartFile.Name = "teStartFile";
            this.teStartFile.Properties.MaxLength = 9;
            this.teStartFile.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.teStartFile.Size = new System.Drawing.Size(263, 20);
            this.teStartFile.TabIndex = 20;
            this.teStartFile.TypeValue = UserIUtils.UserControls.TypeTextData.Text;
            this.teStartFile.ValidInNull = false;
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(6, 111);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(256, 13);
            this.labelControl3.TabIndex = 17;
            this.labelControl3.Text = "Файл, який вказує на закінчення процесу обробки";
            // 
            // labelStartFile
            // 
            this.labelStartFile.Location = new System.Drawing.Point(6, 85);
            this.labelStartFile.Name = "labelStartFile";
            this.labelStartFile.Size = new System.Drawing.Size(253, 13);
            this.labelStartFile.TabIndex = 16;
            this.labelStartFile.Text = "Файл, який вказує на можливість почати обробку";
            // 
            // labelReportFile
            // 
            this.labelReportFile.Location = new System.Drawing.Point(6, 137);
            this.labelReportFile.Name = "labelReportFile";
            this.labelReportFile.Size = new System.Drawing.Size(240, 13);
            this.labelReportFile.TabIndex = 15;
            this.labelReportFile.Text = "Файл, в якому зберігаєтсья результат обробки";
            // 
            // labelInDirectory
            // 
            this.labelInDirectory.Location = new System.Drawing.Point(6, 59);
            this.labelInDirectory.Name = "labelInDirectory";
            this.labelInDirectory.Size = new System.Drawing.Size(225, 13);
            this.labelInDirectory.TabIndex = 14;
            this.labelInDirectory.Text = "Шлях для зберігання результатів обробки *";
            // 
            // labelOutDirectory
            // 
            this.labelOutDirectory.Location = new System.Drawing.Point(6, 33);
            this.labelOutDirectory.Name = "labelOutDirectory";
            this.labelOutDirectory.Size = new System.Drawing.Size(195, 13);
            this.labelOutDirectory.TabIndex = 13;
            this.labelOutDirectory.Text = "Шлях для завантаження документів *";
            // 
            // cheOuterProcessor
            // 
            this.cheOuterProcessor.Location = new System.Drawing.Point(5, 64);
            this.cheOuterProcessor.Name = "cheOuterProcessor";
            this.cheOuterProcessor.Properties.Caption = "Використовувати зовнішній обробник";
            this.cheOuterProcessor.Size = new System.Drawing.Size(224, 19);
            this.cheOuterProcessor.TabIndex = 3;
            this.cheOuterProcessor.CheckedChanged += new System.EventHandler(this.CheOuterProcessorCheckedChanged);
            // 
            // cheStrictSignCheck
            // 
            this.cheStrictSignCheck.Location = new System.Drawing.Point(273, 39);
            this.cheStrictSignCheck.Name = "cheStrictSignCheck";
            this.cheStrictSignCheck.Properties.Caption = "Сувора перевірка ЕЦП";
            this.cheStrictSignCheck.Size = new System.Drawing.Size(141, 19);
            this.cheStrictSignCheck.TabIndex = 29;
            // 
            // OwnerDocumentTypeEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 459);
            this.Controls.Add(this.xtraTabDocType);
            this.Name = "OwnerDocumentTypeEdit";
            this.Text = "Тип документа";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DocumentTypeEditFormClosing);
            this.Controls.SetChildIndex(this.xtraTabDocType, 0);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            this.panelControl2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cheAutoSending.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSystemType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cheParallel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabDocType)).EndInit();
            this.xtraTabDocType.ResumeLayout(false);
            this.xtraTpDocType.ResumeLayout(false);
            this.xtraTpProcessor.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelProcessor)).EndInit();
            this.panelProcessor.ResumeLayout(false);
            this.panelProcessor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cheAutoSign.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcUnloading)).EndInit();
            this.gcUnloading.ResumeLayout(false);
            this.gcUnloading.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.teDocUploadingPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cheDocumentUploading.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcProcessorProps)).EndInit();
            this.gcProcessorProps.ResumeLayout(false);
            this.gcProcessorProps.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.teOutDirectory.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teInputDirectory.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teResultFile.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teFinishFile.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teStartFile.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cheOuterProcessor.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cheStrictSignCheck.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private UserIUtils.UserControls.AuthorTextEdit teName;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcRoleNumber;
        private DevExpress.XtraGrid.Columns.GridColumn gcUserRoleName;
        private DevExpress.XtraEditors.CheckEdit cheParallel;
        private DevExpress.XtraGrid.Columns.GridColumn gcIsHavedStamp;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private DevExpress.XtraEditors.ComboBoxEdit cbSystemType;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.CheckEdit cheAutoSending;
        private DevExpress.XtraTab.XtraTabControl xtraTabDocType;
        private DevExpress.XtraTab.XtraTabPage xtraTpDocType;
        private DevExpress.XtraTab.XtraTabPage xtraTpProcessor;
        private DevExpress.XtraEditors.PanelControl panelProcessor;
        private DevExpress.XtraEditors.CheckEdit cheOuterProcessor;
        private DevExpress.XtraEditors.GroupControl gcProcessorProps;
        private DevExpress.XtraEditors.LabelControl labelOutDirectory;
        private DevExpress.XtraEditors.LabelControl labelInDirectory;
        private DevExpress.XtraEditors.LabelControl labelReportFile;
        private DevExpress.XtraEditors.LabelControl labelStartFile;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private UserIUtils.UserControls.AuthorTextEdit teStartFile;
        private UserIUtils.UserControls.AuthorTextEdit teFinishFile;
        private UserIUtils.UserControls.AuthorTextEdit teResultFile;
        private DevExpress.XtraEditors.TextEdit teOutDirectory;
        private DevExpress.XtraEditors.TextEdit teInputDirectory;
        private DevExpress.XtraEditors.LabelControl labelPathOnServer;
        private DevExpress.XtraEditors.GroupControl gcUnloading;
        private DevExpress.XtraEditors.LabelControl labelControl7;
        private UserIUtils.UserControls.AuthorTextEdit teDocUploadingPath;
        private DevExpress.XtraEditors.CheckEdit cheAutoSign;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.CheckEdit cheDocumentUploading;
        private DevExpress.XtraEditors.CheckEdit cheStrictSignCheck;
    }
}
