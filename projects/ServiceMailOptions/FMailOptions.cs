/*
 * Edits the mail transport settings. The constructor loads the stored MailOptions into the
 * controls and reads the state of the CYLEZOTransportMail service. Closing with OK validates the
 * fields through CheckFields, writes a new MailOptions built by SaveConfigFromForm, and offers to
 * start or restart that service. The two test buttons build a MailStructure from the fields as
 * currently typed and try a connection without saving anything. The serviceStatus field is
 * refreshed after loading and after each service-button click, and it decides whether that button
 * stops or starts the service.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;

using DevExpress.XtraEditors;

using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;
using CYLEZO.TransportAccess.Mail;

using UserIUtils;
using UserIUtils.Verified;


namespace ServiceMailOptions
{
    public partial class FMailOptions : Form
    {
        #region Константы

        /// <summary>
        /// Every status query, start and stop in this form targets this service name.
        /// </summary>
        const string ServiceName = "CYLEZOTransportMail";

        #endregion
        #region Поля

        /// <summary>
        /// Last known service state. LoadConfigToForm and the end of SbServiceStateClick replace it
        /// through the out parameter of GetServiceStatus, and only SbServiceStateClick reads it.
        /// </summary>
        private ServiceStatus serviceStatus = ServiceStatus.Stoped;

        #endregion
        #region Конструктор

        public FMailOptions()
        {
            InitializeComponent();

            LoadConfigToForm();

            // A stored SMTP port of 0 is replaced with the plain default from
            // SmtpSslChecked(false), which is 25; the SSL box keeps its loaded state.
            if (teSmtpPort.Text == "0")
                SmtpSslChecked(false);

            // Same for the input port: a stored 0 becomes 143 when IMAP4 is checked and 110
            // otherwise, whatever ceInputSsl shows.
            if (teInputPort.Text == "0")
                InputSslChecked(false);
        }

        #endregion
        #region Методы

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Any close the dialog button control did not flag is turned into Cancel before the
            // FormClosing handler runs, so closing from the title bar goes through the
            // leave-without-changes prompt rather than validation.
            if (!btnDialogControl.CloseFormAfterButtonClick) this.DialogResult = DialogResult.Cancel;

            base.OnFormClosing(e);

            // Cleared after the handlers run, so if a handler cancelled the close, a later close
            // not started by a button counts as Cancel again.
            btnDialogControl.CloseFormAfterButtonClick = false;
        }

        #endregion

        /// <summary>
        /// Only captions change here; the port keeps its value until an SSL box is toggled, and
        /// that handler then reads ceUseImap4 to pick the IMAP or POP default.
        /// </summary>
        private void CeUseImap4CheckedChanged(object sender, EventArgs e)
        {
            if (ceUseImap4.Checked)
            {
                gbInputConfig.Text = "IMAP сервер";
                labelInputHost.Text = "Адреса IMAP сервера";
            }
            else
            {
                gbInputConfig.Text = "POP сервер";
                labelInputHost.Text = "Адреса POP сервера";
            }
        }

        private void FMailOptionsFormClosing(object sender, FormClosingEventArgs e)
        {
            // The Cancel path only asks for confirmation, while the OK path validates, saves, then
            // offers to apply the settings through the service.
            if (DialogResult != DialogResult.OK)
            {
                var result = XtraMessageBox.Show(this,
                    "Ви дійсно бажаєте вийти без змін?",
                    "Підтвердження", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (result != DialogResult.Yes)
                {
                    // Answering No keeps the form open with its edits intact.
                    e.Cancel = true;
                }
            }
            else
            {
                #region Перевірка правильності введених значень

                try
                {
                    CheckFields();
                }
                catch (InputControlDataException ex)
                {
                    XtraMessageBox.Show(this, ex.Message, "Налаштування електронної пошти",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    // Focus moves to the control carried by the exception; cancelling keeps the
                    // form open and skips saving.
                    ex.InputControl.Focus();

                    e.Cancel = true;
                    return;
                }

                #endregion
                #region Збереження налаштувань

                // Reached only after CheckFields passed, so the int.Parse calls in
                // SaveConfigFromForm get numeric text.
                var config = SaveConfigFromForm();
                config.SaveConfig();

                #endregion

                #region Рестарт служби

                // A fresh query stored in a local that shadows the field; neither the field nor
                // the state label is updated here.
                var serviceStatus = CYLEZO.Options.ServiceFunctions.GetServiceStatus(ServiceName);

                if (serviceStatus == ServiceStatus.Stoped)
                {
                    if (DialogResult.Yes ==
                        XtraMessageBox.Show(this, "Конфігурацію успішно збережено. " +
                            "Для застосування нової конфігурації необхідно запустити службу.\n" +
                            "Виконати запуск служби зараз?", "Налаштування електронної пошти",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                    {
                        CYLEZO.Options.ServiceFunctions.StartService(ServiceName);
                    }
                }
                else if (serviceStatus == ServiceStatus.Started)
                {
                    if (DialogResult.Yes ==
                        XtraMessageBox.Show(this, "Конфігурацію успішно збережено. " +
                            "Для застосування нової конфігурації необхідно перезапустити службу.\n" +
                            "Виконати перезапуск служби зараз?", "Налаштування електронної пошти",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                    {
                        // The service is started again only when the stop reports success. A state
                        // other than stopped or started gets no prompt at all.
                        if (CYLEZO.Options.ServiceFunctions.StopService(ServiceName))
                            CYLEZO.Options.ServiceFunctions.StartService(ServiceName);
                    }
                }

                #endregion
            }
        }

        #region Работа с конфигурацией

        private void LoadConfigToForm()
        {
            MailOptions config = MailOptions.LoadConfig();

            // Check boxes are set before the port fields. The SSL boxes' CheckedChanged handlers
            // write default ports, and the stored ports assigned below overwrite them, so a saved
            // non-default port survives loading. ceSmtpAuth likewise enables or disables the SMTP
            // login and password through its handler.
            ceInputSsl.Checked = config.IsInputSSL;
            teEmail.Text = config.EMail;
            ceUseImap4.Checked = config.IsIMAP4;

            teInputLogin.Text = config.InputLogin;
            teInputPassword.Text = config.InputPassword;
            teInputHost.Text = config.InputHost;
            teInputPort.Text = config.InputPort.ToString();

            ceSmtpSsl.Checked = config.IsSmtpSSL;
            ceSmtpAuth.Checked = config.UseSmtpAuth;
            teSmtpHost.Text = config.SmtpHost;
            teSmtpPort.Text = config.SmtpPort.ToString();
            teSmtpLogin.Text = config.SmtpLogin;
            teSmtpPassword.Text = config.SmtpPassword;

            seScanInterval.Text = config.ScanInterval.ToString();

            // Also fills the serviceStatus field through the out parameter, with sbServiceState
            // passed along to GetServiceStatus.
            labelServiceState.Text = CYLEZO.Options.ServiceFunctions.
                GetServiceStatus(ServiceName, out serviceStatus, sbServiceState);
        }

        /// <summary>
        /// int.Parse throws FormatException on non-numeric port or interval text, so every caller
        /// runs CheckFields first.
        /// </summary>
        private MailOptions SaveConfigFromForm()
        {
            return new MailOptions()
            {
                EMail = teEmail.Text,
                IsIMAP4 = ceUseImap4.Checked,

                InputLogin = teInputLogin.Text,
                InputPassword = teInputPassword.Text,
                InputHost = teInputHost.Text,
                InputPort = int.Parse(teInputPort.Text),
                IsInputSSL = ceInputSsl.Checked,

                SmtpHost = teSmtpHost.Text,
                SmtpPort = int.Parse(teSmtpPort.Text),
                SmtpLogin = teSmtpLogin.Text,
                SmtpPassword = teSmtpPassword.Text,
                IsSmtpSSL = ceSmtpSsl.Checked,
                UseSmtpAuth = ceSmtpAuth.Checked,

                ScanInterval = int.Parse(seScanInterval.Text)
            };
        }

        /// <summary>
        /// Checks run in the order the fields appear and stop at the first failure; the exception
        /// carries the offending control so the caller can focus it. Input-server messages name
        /// IMAP or POP according to ceUseImap4.
        /// </summary>
        private void CheckFields()
        {
            int inputPort;
            int smtpPort;
            int scanInterval;

            if (string.IsNullOrEmpty(teEmail.Text))
                throw new InputControlDataException("Адреса електронної пошти не може бути порожньою",
                    teEmail);

            if (string.IsNullOrEmpty(teInputHost.Text))
                throw new InputControlDataException((ceUseImap4.Checked) ?
                    "Адреса IMAP сервера не може бути порожньою" : "Адреса POP сервера не може бути порожньою",
                    teInputHost);

            // The input port must parse to 1..65535; for example "0", "70000" and "abc" are all
            // rejected.
            if (string.IsNullOrEmpty(teInputPort.Text) || !int.TryParse(teInputPort.Text, out inputPort) ||
                (inputPort <= 0) || (inputPort > 65535))
            {
                throw new InputControlDataException((ceUseImap4.Checked) ?
                    "Недопустиме значення порту IMAP сервера" : "Недопустиме значення порту POP сервера",
                    teInputPort);
            }

            if (string.IsNullOrEmpty(teInputLogin.Text))
                throw new InputControlDataException((ceUseImap4.Checked) ?
                    "Логін для доступу до IMAP сервера має бути заповнений" : "Логін для доступу до POP сервера має бути заповнений",
                    teInputLogin);

            if (string.IsNullOrEmpty(teInputPassword.Text))
                throw new InputControlDataException((ceUseImap4.Checked) ?
                    "Пароль для доступу до IMAP сервера має бути заповнений" : "Пароль для доступу до POP сервера має бути заповнений",
                    teInputPassword);

            if (string.IsNullOrEmpty(teSmtpHost.Text))
                throw new InputControlDataException("Адреса SMTP сервера не може бути порожньою",
                    teSmtpHost);

            // The SMTP port check accepts any integer except 0.
            if (string.IsNullOrEmpty(teSmtpPort.Text) || !int.TryParse(teSmtpPort.Text, out smtpPort) || smtpPort == 0)
                throw new InputControlDataException("Недопустиме значення порту SMTP сервера",
                    teSmtpPort);

            // Login and password are required only while authorised access is checked, matching
            // the handler that enables these two fields.
            if ((ceSmtpAuth.Checked) && (string.IsNullOrEmpty(teSmtpLogin.Text)))
                throw new InputControlDataException("Логін для доступу до SMTP сервера має бути заповнений",
                    teSmtpLogin);

            if ((ceSmtpAuth.Checked) && (String.IsNullOrEmpty(teSmtpPassword.Text)))
                throw new InputControlDataException("Пароль для доступу до SMTP сервера має бути заповнений",
                    teSmtpPassword);

            // The interval is only checked to parse as an integer; its range is kept by
            // SeScanIntervalEditValueChanged and the editor's MaxValue of 1000.
            if (!int.TryParse(seScanInterval.Text, out scanInterval))
                throw new InputControlDataException("Недопустиме значення інтервалу сканування",
                    seScanInterval);
        }

        #endregion

        /// <summary>
        /// Clamps typed text into the spin editor's MinValue..MaxValue range, so 1500 becomes
        /// "1000". Text that doesn't parse, such as an empty field, throws inside the try and is
        /// left as typed for CheckFields to reject.
        /// </summary>
        private void SeScanIntervalEditValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (int.Parse(seScanInterval.Text) < seScanInterval.Properties.MinValue)
                    seScanInterval.Text = seScanInterval.Properties.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

                if (int.Parse(seScanInterval.Text) > seScanInterval.Properties.MaxValue)
                    seScanInterval.Text = seScanInterval.Properties.MaxValue.
                        ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tests the SMTP settings as currently typed, without saving them. A non-numeric port
        /// shows the same message as a failed connection.
        /// </summary>
        private void btnCheckSmtp_Click(object sender, EventArgs e)
        {
            int port;
            if (!int.TryParse(teSmtpPort.Text, out port))
            {
                XtraMessageBox.Show(this, "Не вдалося встановити зв'язок з поштовим сервером.",
                    "Налаштування електронної пошти", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MailStructure mail = new MailStructure()
            {
                Host = teSmtpHost.Text,
                Port = port,
                FromEMailAddresses = teEmail.Text,
                UseSsl = ceSmtpSsl.Checked
            };

            // Credentials go into the test only with authorised access checked, the same condition
            // under which CheckFields requires them.
            if (ceSmtpAuth.Checked)
            {
                mail.Username = teSmtpLogin.Text;
                mail.Password = teSmtpPassword.Text;
            }

            try
            {
                this.Cursor = Cursors.WaitCursor;

                // Any exception from the connect attempt counts as failure; the full exception
                // text goes to the event log, while the user sees only a generic message.
                SmtpClient.Connect(mail);

                XtraMessageBox.Show(this, "Зв'язок з поштовим сервером встановлено.\n" +
                    "Дані коректні.", "Налаштування електронної пошти",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                CYLEZOEventLog.WriteErrorMessage(ex.ToString());

                XtraMessageBox.Show(this, "Не вдалося встановити зв'язок з поштовим сервером.",
                    "Налаштування електронної пошти", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Restored in finally so that a failed connect doesn't leave the wait cursor
                // showing.
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same pattern for the POP or IMAP server, except that login and password are always sent
        /// and UseImap4 carries the protocol choice to InputMailFactory.
        /// </summary>
        private void BtnCheckInputClick(object sender, EventArgs e)
        {
            int port;
            if (!int.TryParse(teInputPort.Text, out port))
            {
                XtraMessageBox.Show(this, "Не вдалося встановити зв'язок з поштовим сервером.",
                    "Налаштування електронної пошти", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MailStructure mail = new MailStructure()
            {
                Host = teInputHost.Text,
                Port = port,
                Username = teInputLogin.Text,
                Password = teInputPassword.Text,
                UseSsl = ceInputSsl.Checked,
                UseImap4 = ceUseImap4.Checked
            };

            try
            {
                this.Cursor = Cursors.WaitCursor;

                InputMailFactory.Connect(mail);

                XtraMessageBox.Show(this, "Зв'язок з поштовим сервером встановлено.\n" +
                    "Дані коректні.", "Налаштування електронної пошти",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                CYLEZOEventLog.WriteErrorMessage(ex.ToString());

                XtraMessageBox.Show(this, "Не вдалося встановити зв'язок з поштовим сервером.",
                    "Налаштування електронної пошти", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Keeps the SMTP login and password editable only while authorised access is checked; the
        /// designer starts both disabled.
        /// </summary>
        private void CeInputAuthCheckedChanged(object sender, EventArgs e)
        {
            teSmtpLogin.Enabled = ceSmtpAuth.Checked;
            teSmtpPassword.Enabled = ceSmtpAuth.Checked;
        }

        private void CeSmtpSslCheckedChanged(object sender, EventArgs e)
        {
            SmtpSslChecked(ceSmtpSsl.Checked);
        }

        private void CeInputSslCheckedChanged(object sender, EventArgs e)
        {
            InputSslChecked(ceInputSsl.Checked);
        }

        private void SmtpSslChecked(bool value)
        {
            // SSL selects 465 and plain selects 25, overwriting any port typed earlier.
            teSmtpPort.Text = (value) ? "465" : "25";
        }

        private void InputSslChecked(bool value)
        {
            // Defaults are IMAP 993 with SSL or 143 without, and POP 995 with SSL or 110 without.
            // Changing ceUseImap4 afterwards doesn't recompute the port.
            if (value)
                teInputPort.Text = (ceUseImap4.Checked) ? "993" : "995";
            else
                teInputPort.Text = (ceUseImap4.Checked) ? "143" : "110";
        }

        private void SbServiceStateClick(object sender, EventArgs e)
        {
            // Acts on the state from the last refresh rather than a new query. After a stop the
            // field still reads Started until the refresh below, so the start branch is skipped
            // and one click never both stops and starts.
            if (serviceStatus == ServiceStatus.Started)
                CYLEZO.Options.ServiceFunctions.StopService(ServiceName);

            // Starting first validates and saves the form, so the service runs with what is on
            // screen; if the start reports failure, the service is stopped again.
            if (serviceStatus == ServiceStatus.Stoped)
            {
                try
                {
                    CheckFields();
                }
                catch (InputControlDataException ex)
                {
                    XtraMessageBox.Show(this, ex.Message, "Налаштування електронної пошти",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ex.InputControl.Focus();
                    return;
                }

                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                var config = SaveConfigFromForm();
                config.SaveConfig();

                if (!CYLEZO.Options.ServiceFunctions.StartService(ServiceName))
                    CYLEZO.Options.ServiceFunctions.StopService(ServiceName);

                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }

            // Refreshes the label and the serviceStatus field for the next click; any other state
            // only gets this refresh.
            labelServiceState.Text = CYLEZO.Options.ServiceFunctions.
                GetServiceStatus(ServiceName, out serviceStatus, sbServiceState);
        }
    }
}
