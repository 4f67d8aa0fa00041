/*
 * Edits the server's log settings, the maximum record count and the cleanup mode, and can wipe the
 * whole log. The constructor shows the current record count and loads the options; if loading
 * fails, it reports the error and sets formNotMustVisible. On closing, unless the close was
 * cancelled or closeWithoutSave is set, the options are fetched again, the two fields are
 * overwritten and the result is saved. A failed save cancels the close.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using CYLEZO.ClientService;

namespace CYLEZO.Client.Forms.EditForms
{
	public partial class LogOptionsEdit : BaseDialogForm
	{
		
		/// <summary>
		/// Діалог параметрів журналу логів
		/// </summary>
		public LogOptionsEdit()
		{
			InitializeComponent();
            try
            {
                labelLogSize.Text += LogClient.LogMessagesCount();
                Options.ServerOptions serverOptions = ServerOptionsClient.GetServerOptions();
                spinLogMaxSize.Value = serverOptions.MaxLogRecords;
                // The radio index is used directly as the mode number, so item 0 removes old
                // records and item 1 keeps them.
                radioGroupLogClear.SelectedIndex = serverOptions.LogCleanupMode;
            }
            catch (Exception e)
            {
                XtraMessageBox.Show(e.Message, "Помилка отримання даних", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                formNotMustVisible = true;
            }
           
		}

	    private void LogOptionsEditFormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.Cancel || closeWithoutSave) return;
			try
			{
			// The options are fetched again so that the other server settings are saved with their
			// current values.
			Options.ServerOptions serverOptions = ServerOptionsClient.GetServerOptions();

            // The decimal spin value is clamped to the int range before conversion; for example,
            // 5000000000 becomes int.MaxValue and -5 becomes 0.
            if (spinLogMaxSize.Value > int.MaxValue) serverOptions.MaxLogRecords = int.MaxValue;
            else if (spinLogMaxSize.Value < 0) serverOptions.MaxLogRecords = 0;
			else serverOptions.MaxLogRecords = Convert.ToInt32(spinLogMaxSize.Value);

			serverOptions.LogCleanupMode = radioGroupLogClear.SelectedIndex;

            ServerOptionsClient.SaveServerOptions(serverOptions);
			}
			catch (Exception exp)
			{
				XtraMessageBox.Show(exp.Message, "Помилка збереження даних", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Cancelling keeps the dialog open, so the user can retry or close without saving.
				e.Cancel = true;
			}
		}

		private void BtnClearLogClick(object sender, EventArgs e)
		{
			if (XtraMessageBox.Show("Ви впевнені що бажаєте видалити всі записи із журналу? В разі продовження буде неможливо їх відновити!", "Очищення журналу", MessageBoxButtons.YesNo,
									MessageBoxIcon.Warning) != DialogResult.Yes) return;
			try
			{
				LogClient.DeleteAllLogMessages();
			}
			catch(Exception exp)
			{
				XtraMessageBox.Show(exp.Message, "Помилка очищення журналу", MessageBoxButtons.OK, MessageBoxIcon.Error);	
			}
		}

	}
}
