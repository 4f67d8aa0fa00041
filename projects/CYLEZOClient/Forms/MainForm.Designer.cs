namespace CYLEZO.Client.Forms
{
    partial class MainForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.bar2 = new DevExpress.XtraBars.Bar();
            this.bbiOrganization = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem3 = new DevExpress.XtraBars.BarSubItem();
            this.bbiUserRoles = new DevExpress.XtraBars.BarButtonItem();
            this.bbiDocumentTypes = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem2 = new DevExpress.XtraBars.BarSubItem();
            this.bbiMyDocumentCard = new DevExpress.XtraBars.BarButtonItem();
            this.bbiDocumentToSend = new DevExpress.XtraBars.BarButtonItem();
            this.bbiDeliveredDocuments = new DevExpress.XtraBars.BarButtonItem();
            this.bbiSignedDocumentCard = new DevExpress.XtraBars.BarButtonItem();
            this.bbiDocumentCard = new DevExpress.XtraBars.BarButtonItem();
            this.bbiLog = new DevExpress.XtraBars.BarSubItem();
            this.barSubItem1 = new DevExpress.XtraBars.BarSubItem();
            this.bbiAboutProgram = new DevExpress.XtraBars.BarButtonItem();
            this.bbiOptions = new DevExpress.XtraBars.BarButtonItem();
            this.bbiLogOptions = new DevExpress.XtraBars.BarButtonItem();
            this.StatusBar = new DevExpress.XtraBars.Bar();
            this.bbiCurrentUser = new DevExpress.XtraBars.BarStaticItem();
            this.bbiRoleName = new DevExpress.XtraBars.BarStaticItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.dockManager1 = new DevExpress.XtraBars.Docking.DockManager(this.components);
            this.LogPanel = new DevExpress.XtraBars.Docking.DockPanel();
            this.dockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.gridControlLog = new DevExpress.XtraGrid.GridControl();
            this.gridViewLog = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.cDateAndTime = new DevExpress.XtraGrid.Columns.GridColumn();
            this.cTypeLog = new DevExpress.XtraGrid.Columns.GridColumn();
            this.cText = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemMemoEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
            this.barButtonItem5 = new DevExpress.XtraBars.BarButtonItem();
            this.bsiSkin = new DevExpress.XtraBars.BarSubItem();
            this.xtraTabbedMdiManager = new DevExpress.XtraTabbedMdi.XtraTabbedMdiManager(this.components);
            this.defaultLookAndFeel1 = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).BeginInit();
            this.LogPanel.SuspendLayout();
            this.dockPanel1_Container.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlLog)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLog)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMemoEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabbedMdiManager)).BeginInit();
            this.SuspendLayout();
            // 
            // barManager1
            // 
            this.barManager1.AllowCustomization = false;
            this.barManager1.AllowShowToolbarsPopup = false;
            this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar2,
            this.StatusBar});
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.DockManager = this.dockManager1;
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.bbiOrganization,
            this.barSubItem1,
            this.barButtonItem5,
            this.bbiAboutProgram,
            this.bbiDocumentCard,
            this.barSubItem2,
            this.bbiMyDocumentCard,
            this.bbiDocumentToSend,
            this.bbiSignedDocumentCard,
            this.bbiCurrentUser,
            this.bsiSkin,
            this.bbiOptions,
            this.bbiRoleName,
            this.bbiLog,
            this.barSubItem3,
            this.bbiUserRoles,
            this.bbiDocumentTypes,
            this.bbiLogOptions,
            this.bbiDeliveredDocuments});
            this.barManager1.MainMenu = this.bar2;
            this.barManager1.MaxItemId = 36;
            this.barManager1.StatusBar = this.StatusBar;
            // 
            // bar2
            // 
            this.bar2.BarName = "Main menu";
            this.bar2.DockCol = 0;
            this.bar2.DockRow = 0;
            this.bar2.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiOrganization),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem3),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem2),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiLog),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem1)});
            this.bar2.OptionsBar.AllowQuickCustomization = false;
            this.bar2.OptionsBar.DrawDragBorder = false;
            this.bar2.OptionsBar.UseWholeRow = true;
            this.bar2.Text = "Main menu";
            // 
            // bbiOrganization
            // 
            this.bbiOrganization.Caption = "Організації";
            this.bbiOrganization.Id = 8;
            this.bbiOrganization.Name = "bbiOrganization";
            this.bbiOrganization.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiOrganization_ItemClick);
            // 
            // barSubItem3
            // 
            this.barSubItem3.Caption = "Доступ";
            this.barSubItem3.Id = 29;
            this.barSubItem3.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiUserRoles),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiDocumentTypes, true)});
            this.barSubItem3.Name = "barSubItem3";
            // 
            // bbiUserRoles
            // 
            this.bbiUserRoles.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.bbiUserRoles.Caption = "Ролі користувачів";
            this.bbiUserRoles.Id = 30;
            this.bbiUserRoles.Name = "bbiUserRoles";
            this.bbiUserRoles.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiUserRoles_ItemClick);
            // 
            // bbiDocumentTypes
            // 
            this.bbiDocumentTypes.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.bbiDocumentTypes.Caption = "Типи документів";
            this.bbiDocumentTypes.Id = 33;
            this.bbiDocumentTypes.Name = "bbiDocumentTypes";
            this.bbiDocumentTypes.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiDocumentTypes_ItemClick);
            // 
            // barSubItem2
            // 
            this.barSubItem2.Caption = "Документи";
            this.barSubItem2.Id = 17;
            this.barSubItem2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiMyDocumentCard),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiDocumentToSend),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiDeliveredDocuments),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiSignedDocumentCard),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiDocumentCard)});
            this.barSubItem2.Name = "barSubItem2";
            // 
            // bbiMyDocumentCard
            // 
            this.bbiMyDocumentCard.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.bbiMyDocumentCard.Caption = "Мої документи";
            this.bbiMyDocumentCard.Id = 18;
            this.bbiMyDocumentCard.Name = "bbiMyDocumentCard";
            this.bbiMyDocumentCard.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiMyDocumentCard_ItemClick);
            // 
            // bbiDocumentToSend
            // 
            this.bbiDocumentToSend.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.bbiDocumentToSend.Caption = "Документи для відправки";
            this.bbiDocumentToSend.Id = 19;
            this.bbiDocumentToSend.Name = "bbiDocumentToSend";
            this.bbiDocumentToSend.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiDocumentToSend_ItemClick);
            // 
            // bbiDeliveredDocuments
            // 
            this.bbiDeliveredDocuments.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.bbiDeliveredDocuments.Caption = "Документи, передані для підпису";
            this.bbiDeliveredDocuments.Id = 35;
            this.bbiDeliveredDocuments.Name = "bbiDeliveredDocuments";
            this.bbiDeliveredDocuments.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiDeliveredDocuments_ItemClick);
            // 
            // bbiSignedDocumentCard
            // 
            this.bbiSignedDocumentCard.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.bbiSignedDocumentCard.Caption = "Підписані документи";
            this.bbiSignedDocumentCard.Id = 21;
            this.bbiSignedDocumentCard.Name = "bbiSignedDocumentCard";
            this.bbiSignedDocumentCard.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiSignedDocumentCard_ItemClick);
            // 
            // bbiDocumentCard
            // 
            this.bbiDocumentCard.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.bbiDocumentCard.Caption = "Всі документи";
            this.bbiDocumentCard.Id = 14;
            this.bbiDocumentCard.Name = "bbiDocumentCard";
            this.bbiDocumentCard.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiDocumentCard_ItemClick);
            // 
            // bbiLog
            // 
            this.bbiLog.Caption = "Журнал";
            this.bbiLog.Id = 28;
            this.bbiLog.Name = "bbiLog";
            this.bbiLog.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiLog_ItemClick);
            // 
            // barSubItem1
            // 
            this.barSubItem1.Caption = "Довідка";
            this.barSubItem1.Id = 11;
            this.barSubItem1.LargeGlyph = global::CYLEZO.Client.Properties.Resources.file_del;
            this.barSubItem1.LargeGlyphDisabled = global::CYLEZO.Client.Properties.Resources.file_del;
            this.barSubItem1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiAboutProgram),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiOptions),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiLogOptions)});
            this.barSubItem1.MenuDrawMode = DevExpress.XtraBars.MenuDrawMode.LargeImagesText;
            this.barSubItem1.Name = "barSubItem1";
            // 
            // bbiAboutProgram
            // 
            this.bbiAboutProgram.Caption = "Про програму";
            this.bbiAboutProgram.Id = 13;
            this.bbiAboutProgram.Name = "bbiAboutProgram";
            this.bbiAboutProgram.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiAboutProgram_ItemClick);
            // 
            // bbiOptions
            // 
            this.bbiOptions.Caption = "Клієнтські налаштування";
            this.bbiOptions.Id = 24;
            this.bbiOptions.Name = "bbiOptions";
            this.bbiOptions.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiOptions_ItemClick);
            // 
            // bbiLogOptions
            // 
            this.bbiLogOptions.Caption = "Налаштування журналу";
            this.bbiLogOptions.Id = 34;
            this.bbiLogOptions.Name = "bbiLogOptions";
            this.bbiLogOptions.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiLogOptions_ItemClick);
            // 
            // StatusBar
            // 
            this.StatusBar.BarName = "Status bar";
            this.StatusBar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
            this.StatusBar.DockCol = 0;
            this.StatusBar.DockRow = 0;
            this.StatusBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
            this.StatusBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiCurrentUser),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiRoleName)});
            this.StatusBar.OptionsBar.AllowQuickCustomization = false;
            this.StatusBar.OptionsBar.DrawDragBorder = false;
            this.StatusBar.OptionsBar.DrawSizeGrip = true;
            this.StatusBar.OptionsBar.UseWholeRow = true;
            this.StatusBar.Text = "Status bar";
            // 
            // bbiCurrentUser
            // 
            this.bbiCurrentUser.AutoSize = DevExpress.XtraBars.BarStaticItemSize.Spring;
            this.bbiCurrentUser.Caption = "Користувач системи: ";
            this.bbiCurrentUser.Id = 22;
            this.bbiCurrentUser.Name = "bbiCurrentUser";
            this.bbiCurrentUser.TextAlignment = System.Drawing.StringAlignment.Far;
            this.bbiCurrentUser.Width = 32;
            // 
            // bbiRoleName
            // 
            this.bbiRoleName.Caption = "Роль: ";
            this.bbiRoleName.Id = 26;
            this.bbiRoleName.Name = "bbiRoleName";
            this.bbiRoleName.TextAlignment = System.Drawing.StringAlignment.Near;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(897, 25);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 576);
            this.barDockControlBottom.Size = new System.Drawing.Size(897, 29);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 25);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 551);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(897, 25);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 551);
            // 
            // dockManager1
            // 
            this.dockManager1.Form = this;
            this.dockManager1.MenuManager = this.barManager1;
            this.dockManager1.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.LogPanel});
            this.dockManager1.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // LogPanel
            // 
            this.LogPanel.Controls.Add(this.dockPanel1_Container);
            this.LogPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Bottom;
            this.LogPanel.ID = new System.Guid("a3abc44f-811e-4099-a381-7da028c22853");
            this.LogPanel.Location = new System.Drawing.Point(0, 376);
            this.LogPanel.Name = "LogPanel";
            this.LogPanel.Options.AllowDockFill = false;
            this.LogPanel.Options.AllowDockLeft = false;
            this.LogPanel.Options.AllowDockRight = false;
            this.LogPanel.Options.ShowCloseButton = false;
            this.LogPanel.OriginalSize = new System.Drawing.Size(200, 200);
            this.LogPanel.Size = new System.Drawing.Size(897, 200);
            this.LogPanel.Text = "Журнал подій";
            // 
            // dockPanel1_Container
            // 
            this.dockPanel1_Container.Controls.Add(this.gridControlLog);
            this.dockPanel1_Container.Location = new System.Drawing.Point(2, 24);
            this.dockPanel1_Container.Name = "dockPanel1_Container";
            this.dockPanel1_Container.Size = new System.Drawing.Size(893, 174);
            this.dockPanel1_Container.TabIndex = 0;
            // 
            // gridControlLog
            // 
            this.gridControlLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlLog.Location = new System.Drawing.Point(0, 0);
            this.gridControlLog.MainView = this.gridViewLog;
            this.gridControlLog.Name = "gridControlLog";
            this.gridControlLog.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemMemoEdit1});
            this.gridControlLog.Size = new System.Drawing.Size(893, 174);
            this.gridControlLog.TabIndex = 0;
            this.gridControlLog.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewLog});
            // 
            // gridViewLog
            // 
            this.gridViewLog.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.cDateAndTime,
            this.cTypeLog,
            this.cText});
            this.gridViewLog.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridViewLog.GridControl = this.gridControlLog;
            this.gridViewLog.Name = "gridViewLog";
            this.gridViewLog.OptionsView.RowAutoHeight = true;
            this.gridViewLog.PreviewFieldName = "DetailMessage";
            // 
            // cDateAndTime
            // 
            this.cDateAndTime.AppearanceCell.Options.UseTextOptions = true;
            this.cDateAndTime.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.cDateAndTime.Caption = "Дата події";
            this.cDateAndTime.DisplayFormat.FormatString = "dd.MM.yyyy H:mm:ss";
            this.cDateAndTime.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.cDateAndTime.FieldName = "DateAndTime";
            this.cDateAndTime.Name = "cDateAndTime";
            this.cDateAndTime.OptionsColumn.AllowEdit = false;
            this.cDateAndTime.OptionsColumn.AllowFocus = false;
            this.cDateAndTime.OptionsColumn.ReadOnly = true;
            this.cDateAndTime.OptionsFilter.AllowAutoFilter = false;
            this.cDateAndTime.OptionsFilter.AllowFilter = false;
            this.cDateAndTime.Visible = true;
            this.cDateAndTime.VisibleIndex = 0;
            this.cDateAndTime.Width = 120;
            // 
            // cTypeLog
            // 
            this.cTypeLog.AppearanceCell.Options.UseTextOptions = true;
            this.cTypeLog.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.cTypeLog.Caption = "Тип повідомлення";
            this.cTypeLog.FieldName = "TypeLog";
            this.cTypeLog.Name = "cTypeLog";
            this.cTypeLog.OptionsColumn.AllowEdit = false;
            this.cTypeLog.OptionsColumn.AllowFocus = false;
            this.cTypeLog.OptionsColumn.ReadOnly = true;
            this.cTypeLog.OptionsFilter.AllowAutoFilter = false;
            this.cTypeLog.OptionsFilter.AllowFilter = false;
            this.cTypeLog.Visible = true;
            this.cTypeLog.VisibleIndex = 2;
            this.cTypeLog.Width = 202;
            // 
            // cText
            // 
            this.cText.AppearanceCell.Options.UseTextOptions = true;
            this.cText.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.cText.Caption = "Подія";
            this.cText.ColumnEdit = this.repositoryItemMemoEdit1;
            this.cText.FieldName = "Text";
            this.cText.Name = "cText";
            this.cText.OptionsColumn.AllowEdit = false;
            this.cText.OptionsColumn.AllowFocus = false;
            this.cText.OptionsColumn.ReadOnly = true;
            this.cText.OptionsFilter.AllowAutoFilter = false;
            this.cText.OptionsFilter.AllowFilter = false;
            this.cText.Visible = true;
            this.cText.VisibleIndex = 1;
            this.cText.Width = 500;
            // 
            // repositoryItemMemoEdit1
            // 
            this.repositoryItemMemoEdit1.Name = "repositoryItemMemoEdit1";
            // 
            // barButtonItem5
            // 
            this.barButtonItem5.Id = 12;
            this.barButtonItem5.Name = "barButtonItem5";
            // 
            // bsiSkin
            // 
            this.bsiSkin.Id = 23;
            this.bsiSkin.Name = "bsiSkin";
            // 
            // xtraTabbedMdiManager
            // 
            this.xtraTabbedMdiManager.AllowDragDrop = DevExpress.Utils.DefaultBoolean.True;
            this.xtraTabbedMdiManager.HeaderButtons = ((DevExpress.XtraTab.TabButtons)((DevExpress.XtraTab.TabButtons.Prev | DevExpress.XtraTab.TabButtons.Next) | DevExpress.XtraTab.TabButtons.Close));
            this.xtraTabbedMdiManager.HeaderButtonsShowMode = DevExpress.XtraTab.TabButtonShowMode.Always;
            this.xtraTabbedMdiManager.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
            this.xtraTabbedMdiManager.MdiParent = this;
            // 
            // defaultLookAndFeel1
            // 
            this.defaultLookAndFeel1.LookAndFeel.SkinName = "Money Twins";
            // 
            // MainForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(897, 605);
            this.Controls.Add(this.LogPanel);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MinimumSize = new System.Drawing.Size(600, 400);
            this.Name = "MainForm";
            this.Text = "\"Компанія-Зразок\" СПЕД";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormFormClosing);
            this.Load += new System.EventHandler(this.MainFormLoad);
            this.MdiChildActivate += new System.EventHandler(this.MainForm_MdiChildActivate);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).EndInit();
            this.LogPanel.ResumeLayout(false);
            this.dockPanel1_Container.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlLog)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLog)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMemoEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabbedMdiManager)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraTabbedMdi.XtraTabbedMdiManager xtraTabbedMdiManager;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar bar2;
        private DevExpress.XtraBars.Bar StatusBar;
        private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel1;
        private DevExpress.XtraBars.Docking.DockManager dockManager1;
        private DevExpress.XtraBars.Docking.DockPanel LogPanel;
        private DevExpress.XtraBars.Docking.ControlContainer dockPanel1_Container;
        private DevExpress.XtraGrid.GridControl gridControlLog;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewLog;
        private DevExpress.XtraGrid.Columns.GridColumn cDateAndTime;
        private DevExpress.XtraGrid.Columns.GridColumn cTypeLog;
        private DevExpress.XtraGrid.Columns.GridColumn cText;
        private DevExpress.XtraBars.BarButtonItem bbiOrganization;
        private DevExpress.XtraBars.BarSubItem barSubItem1;
        private DevExpress.XtraBars.BarButtonItem barButtonItem5;
        private DevExpress.XtraBars.BarButtonItem bbiAboutProgram;
        private DevExpress.XtraBars.BarButtonItem bbiDocumentCard;
        private DevExpress.XtraBars.BarSubItem barSubItem2;
        private DevExpress.XtraBars.BarButtonItem bbiMyDocumentCard;
        private DevExpress.XtraBars.BarButtonItem bbiDocumentToSend;
        private DevExpress.XtraBars.BarButtonItem bbiSignedDocumentCard;
        private DevExpress.XtraBars.BarStaticItem bbiCurrentUser;
        private DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit repositoryItemMemoEdit1;
        private DevExpress.XtraBars.BarButtonItem bbiOptions;
        private DevExpress.XtraBars.BarSubItem bsiSkin;
        private DevExpress.XtraBars.BarStaticItem bbiRoleName;
        private DevExpress.XtraBars.BarSubItem bbiLog;
        private DevExpress.XtraBars.BarSubItem barSubItem3;
        private DevExpress.XtraBars.BarButtonItem bbiUserRoles;
        private DevExpress.XtraBars.BarButtonItem bbiDocumentTypes;
        private DevExpress.XtraBars.BarButtonItem bbiLogOptions;
        private DevExpress.XtraBars.BarButtonItem bbiDeliveredDocuments;
    }
}
