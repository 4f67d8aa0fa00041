/*
 * Shows the event log from LogClient.GetLogMessageList in a DevExpress grid with date, user, event
 * type and multi-line text columns. Rows are sorted by Id with the newest first, and an
 * auto-filter row lets the user narrow them. The constructor registers a colour for each TypeLog
 * value through AddRowStyle, and GridViewCustomDrawRowPreview applies the same mapping to the
 * preview area, which shows DetailMessage: warnings and info are blue; errors, ModuleNti and
 * ClientWebServiceError are red. The add, edit and delete menu items are removed, and preview
 * becomes the default command. A copy item puts the focused entry's detail or text on the
 * clipboard. GetObjectForUpdate fetches single entries for the current user.
 */
namespace CYLEZO.Client.Forms.GridForms
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using DevExpress.Utils;
    using DevExpress.XtraBars;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using GridUtils;
    using CYLEZO.ClientService;
    using CYLEZO.DataAccess.Views;
    using CYLEZO.GeneralUseLibrary;
    using UserIUtils.Forms;

    using Color = System.Drawing.Color;

	/// <summary> Грід форма журналу подій.</summary>
    public sealed class LogGridForm : BaseGridForm, IMdiComponent
    {
        private const string NameComponentUA = "Журнал подій";

        /// <summary> Тег Меню для копіювання тексту помилки.</summary>
        private const string MenuItemCopyErrorText = "COPY_ERROR_TEXT";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> Журнал подій грід.</summary>
        private GridControl logGridControl;

        /// <summary> Грід вид.</summary>
        private GridView gridView1;

        /// <summary> Грід-колонка дати події.</summary>
        private GridColumn gcDate;

        /// <summary> Грід-колонка тексту.</summary>
        private GridColumn gcText;

        /// <summary> Грід-колонка користувач, що автор.</summary>
        private GridColumn gcUser;

        /// <summary> Грід-колонка типу події.</summary>
        private GridColumn gcTypeLog;

        /// <summary> Грід-колонка id.</summary>
        private GridColumn gcId;

        /// <summary> Деталізоване повідомлення(вивод помилки).</summary>
        private DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit repositoryItemMemoEdit1;

        public string GetNameComponentUA()
        {
            return NameComponentUA;
        }

        public LogGridForm(BarManager barManager)
            : base(barManager)
        {
            this.InitializeComponent();
            // FormatType must be Custom for the grid to use the EnumDataFormatter set as Format
            // for TypeLog cells.
            gcTypeLog.DisplayFormat.FormatType = FormatType.Custom;
            gcTypeLog.DisplayFormat.Format = new EnumDataFormatter();

            // The find panel searches only the event text column.
            gridView1.OptionsFind.FindFilterColumns = gcText.FieldName;
            this.BookMarkColumn = gcId;
            this.GridControl = logGridControl;
            // Each listed TypeLog value gets a colour keyed on gcTypeLog, and types not listed
            // keep the default look. These pairs must stay in step with the arrays in
            // GridViewCustomDrawRowPreview, or rows and previews will show different colours.
            this.AddRowStyle(TypeLogMessage.WarningMessage, Color.Blue, gcTypeLog, gridView1);
            this.AddRowStyle(TypeLogMessage.InfoMessage, Color.Blue, gcTypeLog, gridView1);
            this.AddRowStyle(TypeLogMessage.ErrorMessage, Color.Red, gcTypeLog, gridView1);
            this.AddRowStyle(TypeLogMessage.ModuleNti, Color.Red, gcTypeLog, gridView1);
            this.AddRowStyle(TypeLogMessage.ClientWebServiceError, Color.Red, gcTypeLog, gridView1);

            // The preview shows DetailMessage, the same field the copy command prefers.
            this.PreViewField = "DetailMessage";
            this.Text = NameComponentUA;
            this.gridContextMenu.RemoveItem(MenuItemAdd);
            this.gridContextMenu.RemoveItem(MenuItemDelete);
            this.gridContextMenu.RemoveItem(MenuItemEdit);
            // Preview, rather than copy, is the default command.
            this.gridContextMenu.DefaultCommand = MenuItemPreview;
            this.gridContextMenu.AddGridContextItem(
                MenuItemCopyErrorText,
                "Копіювати",
                MenuItemIcon.CopyText,
                this.CopyErrorMenuItemClick);
        }

        /// <summary>Метод що виконується після натиснення елементу меню для копіювання тексту помилки.</summary>
        private void CopyErrorMenuItemClick()
        {
            // No focused row, or a row that is not a LogMagazineView, leaves the clipboard
            // untouched.
            var selectedLogItem = gridView1.GetFocusedRow() as LogMagazineView;
            if (selectedLogItem == null)
                return;
            // DetailMessage is preferred. When it is null or "", the Text value is copied instead.
            System.Windows.Forms.Clipboard.SetText(!string.IsNullOrEmpty(selectedLogItem.DetailMessage)
                                                       ? selectedLogItem.DetailMessage
                                                       : selectedLogItem.Text);
        }

        /// <summary>Event custom draw row.</summary>
        protected override void GridViewCustomDrawRowPreview(object sender, RowObjectCustomDrawEventArgs e)
        {
            // Get the log message from the object being drawn to find out the log-level.
            LogMagazineView logMessage = (LogMagazineView)gridView1.GetRow(e.RowHandle);

            // Array.IndexOf returns -1 when TypeLog is not in the array. The red and blue sets do
            // not overlap, so at most one colour is applied, and any other type keeps the
            // appearance already in e.
            TypeLogMessage[] errorTypes = { TypeLogMessage.ErrorMessage, TypeLogMessage.ModuleNti, TypeLogMessage.ClientWebServiceError };
            if (Array.IndexOf(errorTypes, logMessage.TypeLog) != -1)
            {
                // Color the custom-row red the log message contains an error message.
                e.Appearance.ForeColor = Color.Red;
            }

            TypeLogMessage[] infoTypes = { TypeLogMessage.InfoMessage, TypeLogMessage.WarningMessage };
            if (Array.IndexOf(infoTypes, logMessage.TypeLog) != -1)
                e.Appearance.ForeColor = Color.Blue;
        }

        /// <summary>
        /// Update data in dataSource.
        /// </summary>
        public override void UpdateList(EventChangeDataOnServerParams changeDataParams)
        {
            // Uses the base generic overload with LogMagazineView, the row type of this grid.
            this.UpdateList<LogMagazineView>(changeDataParams);
        }

        /// <summary>
        /// Get updated data from server by id.
        /// </summary>
        protected override IPrimaryKey GetObjectForUpdate(int objectId)
        {
            // A single entry is fetched with the current user's id from HighUsageClientVariable
            // next to the object id, whereas the full list call takes no arguments.
            return LogClient.GetLogMessageView(objectId, CYLEZO.BussinesService.HighUsageClientVariable.UserId);
        }

        /// <summary>
        /// Get data from server for data array in data source.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<IPrimaryKey> GetDataSource()
        {
            return LogClient.GetLogMessageList();
        }

		/// <summary> Освобождение ресурсов.</summary>
        /// <param name="disposing"> Истина, если управляемый ресурс должен быть удален; иначе ложь.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
        /// Метод поддержки для работы конструктора - не изменяйте 
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.logGridControl = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcDate = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcUser = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTypeLog = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcText = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemMemoEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
            this.gcId = new DevExpress.XtraGrid.Columns.GridColumn();
            ((System.ComponentModel.ISupportInitialize)(this.logGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMemoEdit1)).BeginInit();
            this.SuspendLayout();
            // 
            // logGridControl
            // 
            this.logGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logGridControl.Location = new System.Drawing.Point(0, 0);
            this.logGridControl.MainView = this.gridView1;
            this.logGridControl.Name = "logGridControl";
            this.logGridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemMemoEdit1});
            this.logGridControl.Size = new System.Drawing.Size(742, 266);
            this.logGridControl.TabIndex = 0;
            this.logGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcDate,
            this.gcUser,
            this.gcTypeLog,
            this.gcText,
            this.gcId});
            this.gridView1.GridControl = this.logGridControl;
            this.gridView1.GroupSummary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Custom, "MessagesNumber", this.gcDate, "Всього"),
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Count, "CountMessages", this.gcText, "")});
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView1.OptionsView.EnableAppearanceOddRow = true;
            this.gridView1.OptionsView.RowAutoHeight = true;
            this.gridView1.OptionsView.ShowAutoFilterRow = true;
            this.gridView1.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gcId, DevExpress.Data.ColumnSortOrder.Descending)});
            // 
            // gcDate
            // 
            this.gcDate.AppearanceCell.Options.UseTextOptions = true;
            this.gcDate.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.gcDate.Caption = "Дата події";
            this.gcDate.DisplayFormat.FormatString = "dd.MM.yyyy H:mm:ss";
            this.gcDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.gcDate.FieldName = "DateAndTime";
            this.gcDate.Name = "gcDate";
            this.gcDate.SummaryItem.DisplayFormat = "Всього: {0}";
            this.gcDate.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Count;
            this.gcDate.Visible = true;
            this.gcDate.VisibleIndex = 0;
            this.gcDate.Width = 100;
            // 
            // gcUser
            // 
            this.gcUser.Caption = "Користувач";
            this.gcUser.FieldName = "UserName";
            this.gcUser.Name = "gcUser";
            this.gcUser.Visible = true;
            this.gcUser.VisibleIndex = 1;
            this.gcUser.Width = 135;
            // 
            // gcTypeLog
            // 
            this.gcTypeLog.AppearanceCell.Options.UseTextOptions = true;
            this.gcTypeLog.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.gcTypeLog.Caption = "Тип події";
            this.gcTypeLog.FieldName = "TypeLog";
            this.gcTypeLog.Name = "gcTypeLog";
            this.gcTypeLog.Visible = true;
            this.gcTypeLog.VisibleIndex = 2;
            this.gcTypeLog.Width = 106;
            // 
            // gcText
            // 
            this.gcText.Caption = "Подія";
            this.gcText.ColumnEdit = this.repositoryItemMemoEdit1;
            this.gcText.FieldName = "Text";
            this.gcText.Name = "gcText";
            this.gcText.Visible = true;
            this.gcText.VisibleIndex = 3;
            this.gcText.Width = 380;
            // 
            // repositoryItemMemoEdit1
            // 
            this.repositoryItemMemoEdit1.Name = "repositoryItemMemoEdit1";
            // 
            // gcId
            // 
            this.gcId.Caption = "Id";
            this.gcId.FieldName = "Id";
            this.gcId.Name = "gcId";
            // 
            // LogGridForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(742, 266);
            this.Controls.Add(this.logGridControl);
            this.Name = "LogGridForm";
            this.Text = "XtraForm1";
            ((System.ComponentModel.ISupportInitialize)(this.logGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMemoEdit1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
