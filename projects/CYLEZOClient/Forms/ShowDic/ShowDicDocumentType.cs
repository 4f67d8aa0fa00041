/*
 * Binds a ButtonEdit to the choice of a document type. The editor is made read-only, so a value
 * can only come from the Id setter or from a row picked in an OwnerDocumentTypeGridForm. Both
 * paths go through SetValueByControl, which stores the view, shows its name and moves focus to
 * NextControl. ValidationInputData re-reads the stored type from the server before the caller
 * trusts it.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using CYLEZO.BussinesService;
using CYLEZO.Client.Forms.GridForms;
using CYLEZO.Client.GridUtils;
using CYLEZO.ClientService;
using CYLEZO.DataAccess.Views;
using DevExpress.XtraBars;

namespace CYLEZO.Client.Forms.ShowDic
{
    public class ShowDicDocumentType
    {
        #region Fields
        /// <summary>
        /// Focus goes here after a value is set, if it isn't null.
        /// </summary>
        public Control NextControl;
        private OwnerDocumentTypeView ownerDocumentType;

        #endregion Fields

        #region Constructors

        public ShowDicDocumentType(ButtonEdit btnEdit)
        {
            ButtonEdit = btnEdit;
            ButtonEdit.ButtonClick += BtnEditButtonClick;
            ButtonEdit.Properties.ReadOnly = true;
        }

        #endregion Constructors

        #region Properties

        public OwnerDocumentTypeView DocumentType
        {
            get { return ownerDocumentType; }
        }

        public int Id
        {
            // A null lookup result is ignored by SetValueByControl, so the previous selection
            // stays in place.
            set { SetValueByControl(OwnerDocumentTypeClient.GetOwnerDocumentTypeView(value)); }
        }

        public ButtonEdit ButtonEdit { get; private set; }

        #endregion Properties

        #region Methods

        public void BtnEditButtonClick(object sender, ButtonPressedEventArgs e)
        {
            ShowGridDocumentType();
        }

        private bool DtGrFrRowsIsSelectedEvent(object selectedRow)
        {
            // A null row throws. A row of another type is ignored, yet the handler still returns
            // true.
            if (selectedRow == null)
                throw new ArgumentException("Не вказано параметри для вибору рядка", "selectedRow");

            var selOrdDocType = selectedRow as OwnerDocumentTypeView;
            if (selOrdDocType != null)
                SetValueByControl(selOrdDocType);

            return true;
        }

        private void ShowGridDocumentType()
        {
            // The current user's role id is passed to the grid form.
            EmployeeView emp = UserClient.GetEmployeeView(HighUsageClientVariable.UserId);

            using (var doctypeGrFrm = new OwnerDocumentTypeGridForm(new BarManager(DefaultStyleGridView.MainBarManadger.Container), true, emp.IdUserRole))
            {
                // A grid form that flags itself as not to be shown is closed without being
                // displayed.
                if (doctypeGrFrm.FormNotMustVisible)
                {
                    doctypeGrFrm.Close();
                    return;
                }

                // The handler is attached before data loading and ShowDialog, so a selection made
                // in the dialog reaches it.
                doctypeGrFrm.RowsIsSelectedEvent += DtGrFrRowsIsSelectedEvent;
                doctypeGrFrm.FillDataAsync();
                doctypeGrFrm.ShowDialog();

                // Если выбор не подтверждён, возвращаем фокус на поле ввода
                if (doctypeGrFrm.DialogResult != DialogResult.OK)
                    ButtonEdit.Focus();
            }
        }

        private void SetValueByControl(OwnerDocumentTypeView ownerDocType)
        {
            if (ownerDocType == null)
                return;

            ownerDocumentType = ownerDocType;

            ButtonEdit.Text = ownerDocumentType.Name;

            if (NextControl != null)
                NextControl.Focus();
        }

        public bool ValidationInputData()
        {
            if (ownerDocumentType == null)
                return false;

            try
            {
                // Refreshes the stored type from the server. A null result fails the check and
                // also clears DocumentType. Errors show a message and return false.
                ownerDocumentType = OwnerDocumentTypeClient.GetOwnerDocumentTypeView(ownerDocumentType.Id);
                return ownerDocumentType != null;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        #endregion Methods
    }
}
