namespace CYLEZO.Client.GridUtils
{
    using System.ComponentModel;
    using System.Linq;
    using DevExpress.XtraBars;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;

    /// <summary>
    /// The common look of the client's grids: read-only rows selected whole, no group panel, and the
    /// menus of the main form's bar manager.
    /// </summary>
    public static class DefaultStyleGridView
    {
        /// <summary>
        /// The main form's bar manager, set once the main form is built.
        /// </summary>
        public static BarManager MainBarManadger { get; set; }

        public static void SetDefaultStyleGridView(this BaseView view)
        {
            var gridView = view as GridView;
            if (gridView == null)
                return;
            gridView.OptionsBehavior.Editable = false;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            gridView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            if (gridView.GridControl != null && MainBarManadger != null)
                gridView.GridControl.MenuManager = MainBarManadger;
        }

        /// <summary>
        /// The text a question names a row by: the first visible column holding text.
        /// </summary>
        public static string GetRowName(this GridView view, object row)
        {
            return view.Columns.Where(column => column.Visible).OrderBy(column => column.VisibleIndex)
                .Select(column => TypeDescriptor.GetProperties(row)[column.FieldName]?.GetValue(row))
                .OfType<string>().FirstOrDefault();
        }
    }
}
