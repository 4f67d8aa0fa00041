using System;
using System.Windows.Forms;
using EvdeLia;

namespace SelnoRa
{
    /// <summary>
    /// Asks for the key container of the provider and its password (ASKDevicePasswordCreateKey).
    /// The containers named in ignoreAlias are not offered. OK submits the password to the chosen
    /// container; the dialog closes with OK only when the provider accepts it, and hProv is then
    /// the parameters opened on that container. No key is generated here, so keyLength is not used.
    /// </summary>
    public class FASKDevicePasswordCreateKey : Form
    {
        private readonly TalvivioProviderConnectParams pp;
        private readonly ComboBox cbDevice = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox tbPassword = new TextBox { Dock = DockStyle.Top, UseSystemPasswordChar = true };

        /// <summary>
        /// Описатель подготовленного устройства; null until OK succeeds.
        /// </summary>
        public IProviderParams hProv;

        public FASKDevicePasswordCreateKey(TalvivioProviderConnectParams pp, string[] ignoreAlias, int keyLength)
        {
            this.pp = pp;
            Text = pp.ProviderName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(320, 110);

            string[] devices = new string[0];
            string error = pp.Func.GetDeviceList(pp, ref devices, true);
            foreach (string device in devices)
                if (ignoreAlias == null || Array.IndexOf(ignoreAlias, device) < 0)
                    cbDevice.Items.Add(device);
            if (cbDevice.Items.Count > 0) cbDevice.SelectedIndex = 0;

            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            Button cancel = new Button { Text = "Отмена", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            ok.Click += OnOk;
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { tbPassword, new Label { Text = "Пароль:", Dock = DockStyle.Top },
                cbDevice, new Label { Text = error != string.Empty ? error : "Ключевой контейнер:", Dock = DockStyle.Top }, cancel, ok });
        }

        private void OnOk(object sender, EventArgs e)
        {
            if (cbDevice.SelectedItem == null) return;
            object prov = pp;
            string error = pp.Func.CheckPin(ref prov, (string)cbDevice.SelectedItem, tbPassword.Text, string.Empty);
            if (error != string.Empty)
            {
                MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            hProv = (IProviderParams)prov;
            DialogResult = DialogResult.OK;
        }
    }
}
