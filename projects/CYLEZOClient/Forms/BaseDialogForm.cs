using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using CYLEZO.Client.GridUtils;
using CYLEZO.DataAccess.Repositories;
using UserIUtils.Forms;
using UserIUtils.Verified;

namespace CYLEZO.Client.Forms
{
    /// <summary>
    /// Діалог редагування об'єкта з кнопками "Прийняти"/"Відміна". При закритті кнопкою "Прийняти"
    /// спочатку перевіряються введені дані (ValidateInputData), і лише потім обробники FormClosing
    /// дочірньої форми зберігають об'єкт через SaveObjectDelegate.
    /// </summary>
    public class BaseDialogForm : AuthorBaseDialogForm
    {
        protected const string MenuItemAdd = "ADD";
        protected const string MenuItemEdit = "EDIT";
        protected const string MenuItemDelete = "DELETE";

        /// <summary>
        /// True unless the dialog is being closed by "Прийняти" with valid data.
        /// </summary>
        protected bool closeWithoutSave = true;

        protected SaveBussinesObject _saveObjectDelegate;

        public SaveBussinesObject SaveObjectDelegate
        {
            set { _saveObjectDelegate = value; }
        }

        public ModeEditForm ModeEditForm { get; set; }

        public BaseDialogForm()
        {
            // Subscribed before the subclass's InitializeComponent, so it runs before its handlers.
            FormClosing += BaseDialogFormClosing;
        }

        private void BaseDialogFormClosing(object sender, FormClosingEventArgs e)
        {
            closeWithoutSave = DialogResult != DialogResult.OK;
            if (closeWithoutSave)
                return;
            try
            {
                ValidateInputData();
            }
            catch (InputControlDataException ex)
            {
                XtraMessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                if (ex.InputControl != null)
                    ex.InputControl.Focus();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Throws InputControlDataException naming the control whose value is wrong.
        /// </summary>
        protected virtual void ValidateInputData()
        {
        }

        protected virtual bool OnSaveBussinesObject(params object[] bussinesObject)
        {
            return false;
        }

        /// <summary>
        /// Limits each editor to the size of the database column its property is stored in.
        /// </summary>
        protected void SetInputControlsSize<T>(T bussinesObject, Dictionary<string, TextEdit> inputControls)
        {
            foreach (var inputControl in inputControls)
                inputControl.Value.Properties.MaxLength = NHibernateHelper.GetFieldSizeInDb(typeof(T), inputControl.Key);
        }

        /// <summary>
        /// Removes the selected rows from the grid's list after the user confirms; a row for which
        /// canDelete returns false stays. "{0}" in questionOne is the row's name.
        /// </summary>
        protected void DeleteRowsFromGrid<T>(GridControl grid, string questionOne, string questionMany, string caption,
                                             Func<T, bool> canDelete = null) where T : class
        {
            var view = (GridView)grid.MainView;
            var list = grid.DataSource as List<T>;
            var rows = view.GetSelectedRows().Select(view.GetRow).OfType<T>().ToList();
            if (list == null || rows.Count == 0)
                return;
            string question = rows.Count == 1 ? string.Format(questionOne, view.GetRowName(rows[0])) : questionMany;
            if (XtraMessageBox.Show(this, question, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            view.BeginDataUpdate();
            list.RemoveAll(row => rows.Contains(row) && (canDelete == null || canDelete(row)));
            view.EndDataUpdate();
        }
    }
}
