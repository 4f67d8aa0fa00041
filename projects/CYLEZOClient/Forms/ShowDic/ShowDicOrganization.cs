/*
 * Binds a read-only ButtonEdit to an organization choice. Pressing a button opens UserGridForm as
 * a dialog. A selected OrganizationView is stored, its name is written into the edit, and focus
 * moves to NextControl. The Id setter loads an organization directly instead, and
 * ValidationInputData fetches the current choice again from the server before accepting it.
 */
using System;
using DevExpress.XtraEditors.Controls;
using CYLEZO.DataAccess.Views;
using CYLEZO.ClientService;
using CYLEZO.Client.Forms.GridForms;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace CYLEZO.Client.Forms.ShowDic
{
	public class ShowDicOrganization
	{
		private OrganizationView organization;
		private bool readOnlyInfo;

		public OrganizationView Organization {
			get { return organization; }
			private set { organization = value; }
		}

		/// <summary>
		/// The value is compared with the last one set, and the field starts as false, so setting
		/// false before any true leaves the buttons unchanged.
		/// </summary>
		public bool IsReadOnlyInfo
		{
			set
			{
				if (readOnlyInfo == value)
					return;

				for (int indx = 0; indx < ButtonEdit.Properties.Buttons.Count; indx++)
					ButtonEdit.Properties.Buttons[indx].Enabled = !value;

				readOnlyInfo = value;
			}
		}

		public int Id
		{
			set
			{
				try
				{
					SetValueByControl(UserClient.GetOrganizationView(value));
				}
				catch (Exception ex)
				{
					XtraMessageBox.Show(ex.Message, "Отримання інформації про організацію", MessageBoxButtons.OK,
					                    MessageBoxIcon.Error); }
			}
		}

		public Control NextControl;

		public DevExpress.XtraEditors.ButtonEdit ButtonEdit { get; private set; }

		public ShowDicOrganization(DevExpress.XtraEditors.ButtonEdit btnEdit){

			ButtonEdit = btnEdit;
			this.ButtonEdit.ButtonClick += new ButtonPressedEventHandler(this.BtnEditButtonClick);

			ButtonEdit.RightToLeft = RightToLeft.No;
			// The text can only change through the dialog or the Id setter, never by typing.
			ButtonEdit.Properties.ReadOnly = true;
		}

		public void BtnEditButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
		{
			ShowGridOrganization();
		}

		/// <summary>
		/// Callback for a row picked in the grid form. An organization whose Id equals
		/// ExcludeIdOwner is refused with an exception; the field starts as 0, so until it is set,
		/// Id 0 is refused. A row that is not an OrganizationView is ignored but still returns
		/// true.
		/// </summary>
		bool DtGrFrRowsIsSelectedEvent(Object selectedRow)
		{
		    if (selectedRow == null)
		        throw new ArgumentException("Не вказано параметри для вибору рядка", "selectedRow");

            if (selectedRow is OrganizationView)
            {
                var org = selectedRow as OrganizationView;
                if (org.Id == this.ExcludeIdOwner)
                    throw new Exception ("Неможливо вибрати зареєстровану організацію");
                else
                    SetValueByControl(selectedRow as OrganizationView);
            }
            
            return true;
		}

		private void ShowGridOrganization()
		{
			using (var frm = new UserGridForm(null, true))
			{
				// The grid form reports that it must not be shown, so it is closed without opening
				// the dialog.
				if (frm.FormNotMustVisible)
				{
					frm.Close();
					return;
				}

                frm.RowsIsSelectedEvent += new Func<object, bool>(DtGrFrRowsIsSelectedEvent);

				frm.FillDataAsync();
				frm.ShowDialog();

				// On cancel, focus goes back to the edit so the user can try again.
				if (frm.DialogResult != DialogResult.OK)
					ButtonEdit.Focus();
			}
		}

		private void SetValueByControl(OrganizationView org) {
			if (org == null)
				return ;
            
            organization = org; 
			ButtonEdit.Text = Organization.Name;

			if(NextControl != null) NextControl.Focus();
		}

		public bool ValidationInputData(){

			try {

				if(string.IsNullOrEmpty(ButtonEdit.Text))
					return false;

				if(organization == null)
					return false;

				// Fetches the organization again by Id, so a choice that no longer exists on the
				// server fails validation.
				Organization = UserClient.GetOrganizationView(organization.Id);

				return Organization != null ;
			} catch (Exception ex) {
				XtraMessageBox.Show(ex.Message, "Помилка отримання даних", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}



		}

	public int ExcludeIdOwner
	{
		private get
		{
			return em;
		}
		set
		{
			em = value;
		}
	}

	int em;
	}
}
