// Stands in for DevExpress.XtraGrid: the grid control over a DataGridView in virtual mode. The view
// reads its rows and fields from the data source (a list or a DataTable), filters them by the find
// panel, sorts them, and shows captions, widths, formats, preview rows and row colours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Localization
{
    /// <summary>
    /// Imitates the XtraGrid grid on a read-only, virtual-mode DataGridView. GridControl owns that
    /// DataGridView and a find panel, and hands both to its MainView when the view is a GridView.
    /// Setting DataSource or MainView makes the view re-read the list and its property descriptors
    /// through ListBindingHelper, and it creates one visible column per field when no columns exist
    /// yet. Column, option and sort changes flow through ColumnsChanged, then LayoutChanged, then
    /// RefreshRows; each of these returns at once while updateLock is above zero, so a batch of
    /// changes rebuilds the grid only once. RefreshRows keeps its own filtered, ordered copy of the
    /// rows and sets the grid's row count, and CellValueNeeded then reads each cell from that copy.
    /// </summary>
    public enum GridStringId
    {
        PopupFilterCustom, PopupFilterAll, PopupFilterBlanks, PopupFilterNonBlanks, CustomFilterDialogCaption,
        CustomFilterDialogFormCaption, CustomFilterDialogOkButton, CustomFilterDialogCancelButton,
        CustomFilterDialogRadioAnd, CustomFilterDialogRadioOr, CustomFilterDialogClearFilter, FilterBuilderOkButton,
        FilterBuilderCancelButton, FilterBuilderApplyButton, FilterBuilderCaption, FilterPanelCustomizeButton,
        FindControlFindButton, FindControlClearButton
    }

    /// <summary>Texts of the grid (its find panel buttons); a subclass set as Active translates them.</summary>
    public class GridLocalizer
    {
        public static GridLocalizer Active { get; set; } = new GridLocalizer();

        public virtual string GetLocalizedString(GridStringId id)
        {
            // In this stub, every other id gives the name of the enum member. DevExpress gives a
            // readable English text for each of these ids instead.
            return id == GridStringId.FindControlFindButton ? "Find" : id == GridStringId.FindControlClearButton ? "Clear" : id.ToString();
        }
    }
}

namespace DevExpress.XtraGrid
{
    public enum FormatConditionEnum { None, Equal, NotEqual }

    /// <summary>Colours a cell, or its whole row, whose value in Column meets the condition.</summary>
    public class StyleFormatCondition
    {
        public GridColumn Column { get; set; }
        public FormatConditionEnum Condition { get; set; }
        public object Value1 { get; set; }
        public bool ApplyToRow { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        internal bool Matches(object value)
        {
            // Only Equal and NotEqual are evaluated here, and None never matches. DevExpress also
            // offers further conditions, such as Between, Greater, Less and Expression, which this
            // stub does not have.
            return Condition == FormatConditionEnum.Equal ? Equals(value, Value1)
                : Condition == FormatConditionEnum.NotEqual && !Equals(value, Value1);
        }
    }

    /// <summary>Summaries are kept only: the stand-in shows no footers or group rows.</summary>
    public class GridSummaryItem
    {
        public GridSummaryItem() { }
        public GridSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat)
        {
            SummaryType = summaryType;
            FieldName = fieldName;
            DisplayFormat = displayFormat;
        }
        public SummaryItemType SummaryType { get; set; }
        public string FieldName { get; set; }
        public string DisplayFormat { get; set; }
    }

    public class GridColumnSummaryItem : GridSummaryItem
    {
        public GridColumnSummaryItem() { }
        public GridColumnSummaryItem(SummaryItemType summaryType) { SummaryType = summaryType; }
        public GridColumnSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat) : base(summaryType, fieldName, displayFormat) { }
    }

    public class GridGroupSummaryItem : GridSummaryItem
    {
        /// <summary>
        /// The showInColumn argument is dropped in this stub. DevExpress keeps it on the item as
        /// the column whose group footer shows the summary.
        /// </summary>
        public GridGroupSummaryItem(SummaryItemType summaryType, string fieldName, GridColumn showInColumn, string displayFormat)
            : base(summaryType, fieldName, displayFormat) { }
    }

    /// <summary>Detail levels are kept only: the stand-in shows the master rows.</summary>
    public class GridLevelNode
    {
        public BaseView LevelTemplate { get; set; }
        public string RelationName { get; set; }
        public List<GridLevelNode> Nodes { get; } = new List<GridLevelNode>();
    }

    public class GridControl : Control, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;
        private object dataSource;
        private BaseView mainView;
        internal readonly DataGridView Grid = new GridBox();
        private readonly Panel findPanel = new Panel { Dock = DockStyle.Top, Height = 26, Visible = false };
        private readonly TextBox findBox = new TextBox { Dock = DockStyle.Fill };
        private readonly Button findButton = new Button { Dock = DockStyle.Right, Width = 80 };
        private readonly Button clearButton = new Button { Dock = DockStyle.Right, Width = 80 };

        public GridControl()
        {
            findPanel.Controls.Add(findBox);
            findPanel.Controls.Add(findButton);
            findPanel.Controls.Add(clearButton);
            Controls.Add(Grid);
            Controls.Add(findPanel);
            findBox.TextChanged += (s, e) => (mainView as GridView)?.SetFindText(findBox.Text);
            findButton.Click += (s, e) => (mainView as GridView)?.SetFindText(findBox.Text);
            clearButton.Click += (s, e) => findBox.Text = string.Empty;
            Grid.KeyDown += (s, e) => OnKeyDown(e);
            Grid.MouseClick += (s, e) => OnMouseClick(new MouseEventArgs(e.Button, e.Clicks, e.X + Grid.Left, e.Y + Grid.Top, e.Delta));
            Grid.MouseDoubleClick += (s, e) => OnDoubleClick(new DXMouseEventArgs(e.Button, e.Clicks, e.X + Grid.Left, e.Y + Grid.Top, e.Delta));
            Grid.LostFocus += (s, e) => OnLostFocus(e);
        }

        protected override Size DefaultSize => new Size(400, 200);

        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; (mainView as GridView)?.Reload(); }
        }

        public BaseView MainView
        {
            get { return mainView; }
            set
            {
                if (mainView == value) return;
                (mainView as GridView)?.Detach();
                mainView = value;
                if (value == null) return;
                value.SetGridControl(this);
                (value as GridView)?.Attach(Grid);
            }
        }

        public BaseView DefaultView => mainView;
        public List<BaseView> ViewCollection { get; } = new List<BaseView>();
        public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();
        public GridLevelNode LevelTree { get; } = new GridLevelNode();
        public IDXMenuManager MenuManager { get; set; }
        public bool IsFocused => ContainsFocus;

        internal void ShowFindPanel()
        {
            findButton.Text = GridLocalizer.Active.GetLocalizedString(GridStringId.FindControlFindButton);
            clearButton.Text = GridLocalizer.Active.GetLocalizedString(GridStringId.FindControlClearButton);
            findPanel.Visible = true;
            findBox.Focus();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Grid.Focus();
        }

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Enter is passed to KeyDown handlers instead of moving to the next row.</summary>
        private class GridBox : DataGridView
        {
            public GridBox()
            {
                VirtualMode = true;
                ReadOnly = true;
                AllowUserToAddRows = false;
                AllowUserToDeleteRows = false;
                AllowUserToResizeRows = false;
                SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                Dock = DockStyle.Fill;
                BackgroundColor = SystemColors.Window;
            }

            protected override bool ProcessDialogKey(Keys keyData)
            {
                if ((keyData & Keys.KeyCode) != Keys.Enter) return base.ProcessDialogKey(keyData);
                OnKeyDown(new KeyEventArgs(keyData));
                return true;
            }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumnSortInfo
    {
        public GridColumnSortInfo(GridColumn column, ColumnSortOrder sortOrder) { Column = column; SortOrder = sortOrder; }
        public GridColumn Column { get; }
        public ColumnSortOrder SortOrder { get; }
    }

    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowFocus { get; set; } = true;
        public bool ReadOnly { get; set; }
    }

    public class OptionsColumnFilter
    {
        public bool AllowAutoFilter { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
    }

    public class GridColumn
    {
        private string caption, fieldName = string.Empty;
        private int visibleIndex = -1, width = 75, groupIndex = -1;
        private RepositoryItem columnEdit;
        internal GridView View;

        public GridColumn()
        {
            AppearanceCell.Changed += Changed;
            AppearanceHeader.Changed += Changed;
        }

        public string Name { get; set; }
        public string Caption { get { return caption ?? fieldName; } set { caption = value; Changed(); } }
        public string FieldName { get { return fieldName; } set { fieldName = value ?? string.Empty; View?.FieldsChanged(); } }
        public bool Visible
        {
            get { return visibleIndex >= 0; }
            set { if (value != Visible) VisibleIndex = value ? (View?.Columns.Max(c => c.visibleIndex) ?? -1) + 1 : -1; }
        }
        public int VisibleIndex { get { return visibleIndex; } set { visibleIndex = value < 0 ? -1 : value; Changed(); } }
        public int Width { get { return width; } set { width = value; Changed(); } }
        public int GroupIndex { get { return groupIndex; } set { groupIndex = value; View?.RefreshRows(); } }
        public RepositoryItem ColumnEdit { get { return columnEdit; } set { columnEdit = value; Changed(); } }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
        public List<GridSummaryItem> Summary { get; } = new List<GridSummaryItem>();
        public GridColumnSummaryItem SummaryItem { get; } = new GridColumnSummaryItem();

        internal void SetWidthFromGrid(int value) { width = value; }
        private void Changed() { View?.ColumnsChanged(); }
    }

    public class GridColumnCollection : NotifyingCollection<GridColumn>
    {
        private readonly GridView view;
        internal GridColumnCollection(GridView view) { this.view = view; }
        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
        internal override void Adopt(GridColumn item) { item.View = view; }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode { Default, ShowAlways, Never }

    public class BaseView : Component, ISupportInitialize
    {
        private GridControl gridControl;
        public string Name { get; set; }

        public GridControl GridControl
        {
            get { return gridControl; }
            set
            {
                gridControl = value;
                if (value != null && value.MainView == null) value.MainView = this;
            }
        }

        internal void SetGridControl(GridControl control) { gridControl = control; }
        public virtual void BeginInit() { }
        public virtual void EndInit() { }
    }

    public class ColumnView : BaseView { }

    public class ColumnViewOptionsFind
    {
        public bool AllowFindPanel { get; set; } = true;
        /// <summary>"*" searches every visible column, otherwise field names separated by ';'.</summary>
        public string FindFilterColumns { get; set; } = "*";
    }

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int focusedRowHandle) { FocusedRowHandle = focusedRowHandle; }
        public int FocusedRowHandle { get; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class RowObjectCustomDrawEventArgs : EventArgs
    {
        public RowObjectCustomDrawEventArgs(int rowHandle, AppearanceObject appearance) { RowHandle = rowHandle; Appearance = appearance; }
        public int RowHandle { get; }
        public AppearanceObject Appearance { get; }
    }

    public delegate void RowObjectCustomDrawEventHandler(object sender, RowObjectCustomDrawEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        public bool InRow { get; internal set; }
        public bool InColumn { get; internal set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { CellFocus, RowFocus, None }
    public enum GroupFooterShowMode { Hidden, VisibleIfExpanded, VisibleAlways }

    public class CalcPreviewTextEventArgs : EventArgs
    {
        public CalcPreviewTextEventArgs(int rowHandle, string previewText) { RowHandle = rowHandle; PreviewText = previewText; }
        public int RowHandle { get; }
        public string PreviewText { get; set; }
    }

    public delegate void CalcPreviewTextEventHandler(object sender, CalcPreviewTextEventArgs e);

    /// <summary>Option groups; a change re-lays the grid out.</summary>
    public abstract class ViewOptions
    {
        internal GridView View;
        protected void Set<T>(ref T field, T value) { field = value; View?.LayoutChanged(); }
    }

    public class GridOptionsView : ViewOptions
    {
        private bool showPreview, showIndicator = true;
        public bool ShowPreview { get { return showPreview; } set { Set(ref showPreview, value); } }
        public bool ShowIndicator { get { return showIndicator; } set { Set(ref showIndicator, value); } }
        /// <summary>With it the preview area holds three lines instead of one.</summary>
        public bool AutoCalcPreviewLineCount { get; set; }
        public bool RowAutoHeight { get; set; }
        public bool ShowAutoFilterRow { get; set; }
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        public bool ShowDetailButtons { get; set; } = true;
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public bool ShowGroupPanel { get; set; } = true;
    }

    public class GridOptionsSelection : ViewOptions
    {
        private bool multiSelect;
        public bool MultiSelect { get { return multiSelect; } set { Set(ref multiSelect, value); } }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool UseIndicatorForSelection { get; set; } = true;
    }

    public class GridOptionsFind : ColumnViewOptionsFind { }

    public class GridOptionsBehavior
    {
        /// <summary>The stand-in's grid is read-only; editing happens in the forms' own dialogs.</summary>
        public bool Editable { get; set; } = true;
        public bool AllowIncrementalSearch { get; set; }
    }

    public class GridOptionsCustomization { public bool AllowGroup { get; set; } = true; }

    public class GridOptionsMenu
    {
        public bool EnableColumnMenu { get; set; } = true;
        public bool EnableFooterMenu { get; set; } = true;
        public bool EnableGroupPanelMenu { get; set; } = true;
    }

    public class GridViewAppearances
    {
        public AppearanceObject GroupRow { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
    }

    public class GridView : ColumnView
    {
        private readonly List<object> rows = new List<object>();
        private IList source;
        private PropertyDescriptorCollection fields;
        private DataGridView grid;
        private string findText = string.Empty;
        private int focused = GridControl.InvalidRowHandle, updateLock, baseRowHeight;
        private bool refreshing, moving;

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            Columns.Changed += ColumnsChanged;
            SortInfo.Changed += RefreshRows;
            FormatConditions.Changed += () => grid?.Invalidate();
            OptionsView = new GridOptionsView { View = this };
            OptionsSelection = new GridOptionsSelection { View = this };
            Appearance.HeaderPanel.Changed += LayoutChanged;
        }

        public GridColumnCollection Columns { get; }
        public NotifyingCollection<GridColumnSortInfo> SortInfo { get; } = new NotifyingCollection<GridColumnSortInfo>();
        public List<GridSummaryItem> GroupSummary { get; } = new List<GridSummaryItem>();
        public NotifyingCollection<StyleFormatCondition> FormatConditions { get; } = new NotifyingCollection<StyleFormatCondition>();
        public GridOptionsView OptionsView { get; }
        public GridOptionsSelection OptionsSelection { get; }
        public GridOptionsFind OptionsFind { get; } = new GridOptionsFind();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public GroupFooterShowMode GroupFooterShowMode { get; set; }

        private string previewFieldName = string.Empty;
        public string PreviewFieldName { get { return previewFieldName; } set { previewFieldName = value ?? string.Empty; LayoutChanged(); } }

        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event CalcPreviewTextEventHandler CalcPreviewText;
        public event RowObjectCustomDrawEventHandler CustomDrawRowPreview;

        public int RowCount => rows.Count;
        public bool IsValidRowHandle(int rowHandle) => rowHandle >= 0 && rowHandle < rows.Count;
        /// <summary>Grouping is shown as sorting by the group columns, so no row is a group row.</summary>
        public bool IsGroupRow(int rowHandle) => false;
        public object GetRow(int rowHandle) => IsValidRowHandle(rowHandle) ? rows[rowHandle] : null;
        public object GetFocusedRow() => GetRow(focused);
        public DataRow GetDataRow(int rowHandle) => (GetRow(rowHandle) as DataRowView)?.Row;
        public int SelectedRowsCount => GetSelectedRows().Length;

        public int FocusedRowHandle
        {
            get { return focused; }
            set { SetFocused(IsValidRowHandle(value) ? value : GridControl.InvalidRowHandle, true); }
        }

        public int[] GetSelectedRows()
        {
            int[] selected = grid == null ? new int[0] : grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray();
            return selected.Length > 0 || !IsValidRowHandle(focused) ? selected : new[] { focused };
        }

        public void SelectRow(int rowHandle) { if (grid != null && IsValidRowHandle(rowHandle)) grid.Rows[rowHandle].Selected = true; }
        public void ClearSelection() { grid?.ClearSelection(); }

        public void MoveLast()
        {
            if (rows.Count == 0) return;
            FocusedRowHandle = rows.Count - 1;
            if (grid != null) grid.FirstDisplayedScrollingRowIndex = rows.Count - 1;
        }

        public int LocateByValue(int startRowHandle, GridColumn column, object value)
        {
            for (int i = Math.Max(startRowHandle, 0); i < rows.Count; i++)
                if (Equals(GetValue(rows[i], column), value)) return i;
            return GridControl.InvalidRowHandle;
        }

        public string GetFocusedRowCellDisplayText(GridColumn column) => IsValidRowHandle(focused) && column != null ? DisplayText(rows[focused], column) : string.Empty;

        public GridHitInfo CalcHitInfo(Point point)
        {
            var info = new GridHitInfo();
            if (grid == null) return info;
            var hit = grid.HitTest(point.X - grid.Left, point.Y - grid.Top);
            info.InRow = hit.Type == DataGridViewHitTestType.Cell || hit.Type == DataGridViewHitTestType.RowHeader;
            info.InColumn = hit.Type == DataGridViewHitTestType.ColumnHeader;
            return info;
        }

        public void ShowFindPanel() { if (OptionsFind.AllowFindPanel) GridControl?.ShowFindPanel(); }

        /// <summary>Reads the data source again, after its list was changed in place.</summary>
        public void RefreshData() { Reload(); }
        public void BeginDataUpdate() { updateLock++; }
        /// <summary>While the designer sets the view up, the grid is not rebuilt on each change.</summary>
        public override void BeginInit() { updateLock++; }
        public override void EndInit() { if (--updateLock <= 0) { updateLock = 0; ColumnsChanged(); } }
        public void EndDataUpdate() { if (--updateLock <= 0) { updateLock = 0; Reload(); } }

        public void SaveLayoutToXml(string path)
        {
            // The file written here holds only each column's name, visible index and width, plus
            // the sort list, under a plain Layout root. DevExpress writes its full layout in its
            // own serializer format, so the two kinds of file do not read each other. If
            // RestoreLayoutFromXml is given a DevExpress file, it finds no Column elements and
            // clears the sort.
            new XElement("Layout",
                Columns.Select(c => new XElement("Column", new XAttribute("Name", c.Name ?? c.FieldName),
                    new XAttribute("VisibleIndex", c.VisibleIndex), new XAttribute("Width", c.Width))),
                SortInfo.Select(s => new XElement("Sort", new XAttribute("Name", s.Column.Name ?? s.Column.FieldName), new XAttribute("Order", s.SortOrder))))
                .Save(path);
        }

        public void RestoreLayoutFromXml(string path)
        {
            // Columns and sorts whose Name attribute matches no column are skipped. A missing
            // VisibleIndex, Width or Order attribute throws here, because the casts and Enum.Parse
            // get null.
            XElement layout = XElement.Load(path);
            Func<XElement, GridColumn> find = e => Columns.FirstOrDefault(c => (c.Name ?? c.FieldName) == (string)e.Attribute("Name"));
            updateLock++;
            foreach (XElement e in layout.Elements("Column"))
            {
                GridColumn column = find(e);
                if (column == null) continue;
                column.VisibleIndex = (int)e.Attribute("VisibleIndex");
                column.Width = (int)e.Attribute("Width");
            }
            var sorts = layout.Elements("Sort").Where(e => find(e) != null)
                .Select(e => new GridColumnSortInfo(find(e), (ColumnSortOrder)Enum.Parse(typeof(ColumnSortOrder), (string)e.Attribute("Order")))).ToList();
            SortInfo.Clear();
            SortInfo.AddRange(sorts);
            updateLock--;
            ColumnsChanged();
        }

        internal void Attach(DataGridView dataGrid)
        {
            grid = dataGrid;
            baseRowHeight = grid.RowTemplate.Height;
            grid.CellValueNeeded += CellValueNeeded;
            grid.CellFormatting += CellFormatting;
            grid.RowPostPaint += RowPostPaint;
            grid.CurrentCellChanged += CurrentCellChanged;
            grid.ColumnHeaderMouseClick += ColumnHeaderMouseClick;
            grid.ColumnWidthChanged += ColumnWidthChanged;
            Reload();
        }

        internal void Detach()
        {
            if (grid == null) return;
            grid.CellValueNeeded -= CellValueNeeded;
            grid.CellFormatting -= CellFormatting;
            grid.RowPostPaint -= RowPostPaint;
            grid.CurrentCellChanged -= CurrentCellChanged;
            grid.ColumnHeaderMouseClick -= ColumnHeaderMouseClick;
            grid.ColumnWidthChanged -= ColumnWidthChanged;
            grid = null;
        }

        internal void Reload()
        {
            object data = GridControl?.DataSource;
            var dataSet = data as DataSet;
            if (dataSet != null) data = dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
            source = data == null ? null : ListBindingHelper.GetList(data) as IList;
            fields = source == null ? null : ListBindingHelper.GetListItemProperties(source);
            if (Columns.Count == 0 && fields != null)
            {
                updateLock++;
                foreach (PropertyDescriptor field in fields)
                    Columns.Add(new GridColumn { Name = field.Name, FieldName = field.Name, Visible = true });
                updateLock--;
            }
            ColumnsChanged();
        }

        internal void SetFindText(string text)
        {
            findText = text ?? string.Empty;
            RefreshRows();
        }

        internal void FieldsChanged() { ColumnsChanged(); }

        internal void ColumnsChanged()
        {
            if (grid == null || updateLock > 0) return;
            grid.Columns.Clear();
            foreach (GridColumn column in Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
            {
                var field = Field(column);
                // Only the check and memo editors change how a cell looks in this stub. Every
                // other repository item is ignored, and its column shows the text from
                // DisplayFormat. DevExpress draws the cell with the column's assigned editor.
                DataGridViewColumn gridColumn = column.ColumnEdit is RepositoryItemCheckEdit || field?.PropertyType == typeof(bool)
                    ? new DataGridViewCheckBoxColumn() : (DataGridViewColumn)new DataGridViewTextBoxColumn();
                gridColumn.HeaderText = column.Caption;
                gridColumn.Width = Math.Max(column.Width, 5);
                gridColumn.Tag = column;
                gridColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
                gridColumn.DefaultCellStyle.Alignment = Align(column.AppearanceCell.Alignment);
                gridColumn.HeaderCell.Style.Alignment = Align(column.AppearanceHeader.Alignment ?? Appearance.HeaderPanel.Alignment);
                if (column.ColumnEdit is RepositoryItemMemoEdit) gridColumn.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                grid.Columns.Add(gridColumn);
            }
            LayoutChanged();
        }

        internal void LayoutChanged()
        {
            if (grid == null || updateLock > 0) return;
            grid.MultiSelect = OptionsSelection.MultiSelect;
            grid.RowHeadersVisible = OptionsView.ShowIndicator;
            int preview = PreviewShown ? grid.Font.Height * (OptionsView.AutoCalcPreviewLineCount ? 3 : 1) + 4 : 0;
            grid.DefaultCellStyle.Padding = new Padding(0, 0, 0, preview);
            grid.RowTemplate.Height = baseRowHeight + preview;
            RefreshRows();
        }

        internal void RefreshRows()
        {
            if (grid == null || updateLock > 0 || refreshing) return;
            refreshing = true;
            try
            {
                object focusedRow = GetFocusedRow();
                IEnumerable<object> shown = source == null ? Enumerable.Empty<object>() : source.Cast<object>();
                if (findText.Length > 0) shown = shown.Where(Found).ToList();
                var keys = Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).Select(c => new GridColumnSortInfo(c, ColumnSortOrder.Ascending))
                    .Concat(SortInfo.Where(s => s.Column.GroupIndex < 0 && s.SortOrder != ColumnSortOrder.None)).ToList();
                IOrderedEnumerable<object> ordered = null;
                foreach (GridColumnSortInfo key in keys)
                {
                    GridColumn column = key.Column;
                    Func<object, object> value = r => GetValue(r, column);
                    bool down = key.SortOrder == ColumnSortOrder.Descending;
                    ordered = ordered == null
                        ? (down ? shown.OrderByDescending(value, ValueComparer.Instance) : shown.OrderBy(value, ValueComparer.Instance))
                        : (down ? ordered.ThenByDescending(value, ValueComparer.Instance) : ordered.ThenBy(value, ValueComparer.Instance));
                }
                rows.Clear();
                rows.AddRange(ordered ?? shown);
                foreach (DataGridViewColumn gridColumn in grid.Columns)
                {
                    var sort = keys.FirstOrDefault(k => k.Column == gridColumn.Tag);
                    gridColumn.HeaderCell.SortGlyphDirection = sort == null ? SortOrder.None : sort.SortOrder == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.Ascending;
                }
                grid.RowCount = 0;
                if (grid.Columns.Count > 0) grid.RowCount = rows.Count;
                int index = focusedRow == null ? -1 : rows.IndexOf(focusedRow);
                SetFocused(index >= 0 ? index : rows.Count == 0 ? GridControl.InvalidRowHandle : Math.Min(Math.Max(focused, 0), rows.Count - 1), true);
                grid.Invalidate();
            }
            finally
            {
                refreshing = false;
            }
        }

        private void SetFocused(int rowHandle, bool moveGrid)
        {
            if (moveGrid && grid != null && grid.Columns.Count > 0 && IsValidRowHandle(rowHandle) && grid.CurrentCell?.RowIndex != rowHandle)
            {
                moving = true;
                try { grid.CurrentCell = grid[0, rowHandle]; } finally { moving = false; }
            }
            if (rowHandle == focused) return;
            focused = rowHandle;
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(rowHandle));
        }

        private void CurrentCellChanged(object sender, EventArgs e)
        {
            if (refreshing || moving || grid.CurrentCell == null) return;
            SetFocused(grid.CurrentCell.RowIndex, false);
        }

        private PropertyDescriptor Field(GridColumn column) => fields?.Find(column.FieldName, true);
        private object GetValue(object row, GridColumn column) => Field(column)?.GetValue(row);
        private string DisplayText(object row, GridColumn column) => column.DisplayFormat.GetDisplayText(GetValue(row, column));

        private bool Found(object row)
        {
            string names = OptionsFind.FindFilterColumns;
            IEnumerable<GridColumn> columns = string.IsNullOrEmpty(names) || names == "*"
                ? Columns.Where(c => c.Visible)
                : names.Split(';').Select(n => Columns[n.Trim()]).Where(c => c != null);
            return columns.Any(c => DisplayText(row, c).IndexOf(findText, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }

        private bool PreviewShown => OptionsView.ShowPreview && PreviewFieldName.Length > 0;

        private void CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex >= rows.Count) return;
            var column = (GridColumn)grid.Columns[e.ColumnIndex].Tag;
            object value = GetValue(rows[e.RowIndex], column);
            e.Value = grid.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn ? value is bool && (bool)value : (object)column.DisplayFormat.GetDisplayText(value);
        }

        private void CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= rows.Count) return;
            var column = (GridColumn)grid.Columns[e.ColumnIndex].Tag;
            foreach (StyleFormatCondition condition in FormatConditions)
            {
                if (condition.Column == null || !(condition.ApplyToRow || condition.Column == column)) continue;
                if (!condition.Matches(GetValue(rows[e.RowIndex], condition.Column))) continue;
                var options = condition.Appearance.Options;
                if (options.UseForeColor) e.CellStyle.ForeColor = e.CellStyle.SelectionForeColor = condition.Appearance.ForeColor;
                if (options.UseBackColor) e.CellStyle.BackColor = condition.Appearance.BackColor;
                if (options.UseFont) e.CellStyle.Font = condition.Appearance.Font;
            }
        }

        private void RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            if (!PreviewShown || e.RowIndex >= rows.Count) return;
            object row = rows[e.RowIndex];
            var field = fields?.Find(PreviewFieldName, true);
            var text = new CalcPreviewTextEventArgs(e.RowIndex, Convert.ToString(field?.GetValue(row), CultureInfo.CurrentCulture));
            CalcPreviewText?.Invoke(this, text);
            var draw = new RowObjectCustomDrawEventArgs(e.RowIndex, new AppearanceObject { ForeColor = Color.Blue });
            CustomDrawRowPreview?.Invoke(this, draw);
            int height = grid.DefaultCellStyle.Padding.Bottom;
            int left = e.RowBounds.Left + (grid.RowHeadersVisible ? grid.RowHeadersWidth : 0) + 4;
            var bounds = new Rectangle(left, e.RowBounds.Bottom - height, e.RowBounds.Right - left, height - 1);
            TextRenderer.DrawText(e.Graphics, text.PreviewText, grid.Font, bounds, draw.Appearance.ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
        }

        private void ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Every left click in this stub replaces the whole sort with the clicked column alone,
            // and it ignores Shift and Ctrl. In DevExpress, Shift adds the column to the existing
            // sort and Ctrl removes the column's sort.
            if (e.Button != MouseButtons.Left) return;
            var column = (GridColumn)grid.Columns[e.ColumnIndex].Tag;
            var current = SortInfo.FirstOrDefault(s => s.Column == column);
            var order = current != null && current.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            updateLock++;
            SortInfo.Clear();
            SortInfo.Add(new GridColumnSortInfo(column, order));
            updateLock--;
            RefreshRows();
        }

        private void ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            (e.Column.Tag as GridColumn)?.SetWidthFromGrid(e.Column.Width);
        }

        private static DataGridViewContentAlignment Align(ContentAlignment? alignment)
        {
            return alignment == ContentAlignment.MiddleCenter ? DataGridViewContentAlignment.MiddleCenter
                : alignment == ContentAlignment.MiddleRight ? DataGridViewContentAlignment.MiddleRight
                : alignment == ContentAlignment.MiddleLeft ? DataGridViewContentAlignment.MiddleLeft : DataGridViewContentAlignment.NotSet;
        }

        /// <summary>Orders values of one field: empty first, then by their own comparison.</summary>
        private class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || x == DBNull.Value) return y == null || y == DBNull.Value ? 0 : -1;
                if (y == null || y == DBNull.Value) return 1;
                if (x is string || y is string) return string.Compare(Convert.ToString(x), Convert.ToString(y), StringComparison.CurrentCulture);
                return x.GetType() == y.GetType() && x is IComparable ? ((IComparable)x).CompareTo(y) : Comparer.Default.Compare(x.ToString(), y.ToString());
            }
        }
    }
}
