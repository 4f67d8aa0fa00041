using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace ServiceMailOptions
{
    public partial class FMailOptions
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FMailOptions));
            this.gbMailConfig = new System.Windows.Forms.GroupBox();
            this.gbInputConfig = new System.Windows.Forms.GroupBox();
            this.btnCheckInput = new DevExpress.XtraEditors.SimpleButton();
            this.teInputPassword = new DevExpress.XtraEditors.TextEdit();
            this.ceInputSsl = new DevExpress.XtraEditors.CheckEdit();
            this.labelInputPassword = new DevExpress.XtraEditors.LabelControl();
            this.labelInputPort = new DevExpress.XtraEditors.LabelControl();
            this.teInputPort = new DevExpress.XtraEditors.TextEdit();
            this.teInputLogin = new DevExpress.XtraEditors.TextEdit();
            this.labelInputLogin = new DevExpress.XtraEditors.LabelControl();
            this.labelInputHost = new DevExpress.XtraEditors.LabelControl();
            this.teInputHost = new DevExpress.XtraEditors.TextEdit();
            this.ceUseImap4 = new DevExpress.XtraEditors.CheckEdit();
            this.gbSmtpConfig = new System.Windows.Forms.GroupBox();
            this.ceSmtpAuth = new DevExpress.XtraEditors.CheckEdit();
            this.labelEmail = new DevExpress.XtraEditors.LabelControl();
            this.teEmail = new DevExpress.XtraEditors.TextEdit();
            this.btnCheckSmtp = new DevExpress.XtraEditors.SimpleButton();
            this.ceSmtpSsl = new DevExpress.XtraEditors.CheckEdit();
            this.teSmtpPassword = new DevExpress.XtraEditors.TextEdit();
            this.teSmtpLogin = new DevExpress.XtraEditors.TextEdit();
            this.labelSmtpPassword = new DevExpress.XtraEditors.LabelControl();
            this.labelSmtpLogin = new DevExpress.XtraEditors.LabelControl();
            this.labelSmtpPort = new DevExpress.XtraEditors.LabelControl();
            this.teSmtpPort = new DevExpress.XtraEditors.TextEdit();
            this.labelSmtpHost = new DevExpress.XtraEditors.LabelControl();
            this.teSmtpHost = new DevExpress.XtraEditors.TextEdit();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.seScanInterval = new DevExpress.XtraEditors.SpinEdit();
            this.labelScanInterval = new DevExpress.XtraEditors.LabelControl();
            this.btnDialogControl = new UserIUtils.UserControls.AuthorButtonDialogControl();
            this.sbServiceState = new DevExpress.XtraEditors.SimpleButton();
            this.labelServiceState = new DevExpress.XtraEditors.LabelControl();
            this.labelServiceStateTitle = new DevExpress.XtraEditors.LabelControl();
            this.gbMailConfig.SuspendLayout();
            this.gbInputConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.teInputPassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ceInputSsl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teInputPort.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teInputLogin.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teInputHost.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ceUseImap4.Properties)).BeginInit();
            this.gbSmtpConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ceSmtpAuth.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teEmail.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ceSmtpSsl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSmtpPassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSmtpLogin.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSmtpPort.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSmtpHost.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.seScanInterval.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // gbMailConfig
            // 
            this.gbMailConfig.Controls.Add(this.gbInputConfig);
            this.gbMailConfig.Controls.Add(this.ceUseImap4);
            this.gbMailConfig.Controls.Add(this.gbSmtpConfig);
            this.gbMailConfig.Location = new System.Drawing.Point(5, 5);
            this.gbMailConfig.Name = "gbMailConfig";
            this.gbMailConfig.Size = new System.Drawing.Size(466, 304);
            this.gbMailConfig.TabIndex = 0;
            this.gbMailConfig.TabStop = false;
            this.gbMailConfig.Text = "Налаштування сервера електронної пошти";
            // 
            // gbInputConfig
            // 
            this.gbInputConfig.Controls.Add(this.btnCheckInput);
            this.gbInputConfig.Controls.Add(this.teInputPassword);
            this.gbInputConfig.Controls.Add(this.ceInputSsl);
            this.gbInputConfig.Controls.Add(this.labelInputPassword);
            this.gbInputConfig.Controls.Add(this.labelInputPort);
            this.gbInputConfig.Controls.Add(this.teInputPort);
            this.gbInputConfig.Controls.Add(this.teInputLogin);
            this.gbInputConfig.Controls.Add(this.labelInputLogin);
            this.gbInputConfig.Controls.Add(this.labelInputHost);
            this.gbInputConfig.Controls.Add(this.teInputHost);
            this.gbInputConfig.Location = new System.Drawing.Point(4, 194);
            this.gbInputConfig.Name = "gbInputConfig";
            this.gbInputConfig.Size = new System.Drawing.Size(455, 104);
            this.gbInputConfig.TabIndex = 4;
            this.gbInputConfig.TabStop = false;
            this.gbInputConfig.Text = "POP сервер";
            // 
            // btnCheckInput
            // 
            this.btnCheckInput.Location = new System.Drawing.Point(148, 69);
            this.btnCheckInput.Name = "btnCheckInput";
            this.btnCheckInput.Size = new System.Drawing.Size(116, 23);
            this.btnCheckInput.TabIndex = 5;
            this.btnCheckInput.Text = "Перевірка зв\'язку";
            this.btnCheckInput.Click += new System.EventHandler(this.BtnCheckInputClick);
            // 
            // teInputPassword
            // 
            this.teInputPassword.Location = new System.Drawing.Point(347, 45);
            this.teInputPassword.Name = "teInputPassword";
            this.teInputPassword.Properties.PasswordChar = '*';
            this.teInputPassword.Size = new System.Drawing.Size(102, 20);
            this.teInputPassword.TabIndex = 3;
            // 
            // ceInputSsl
            // 
            this.ceInputSsl.Location = new System.Drawing.Point(4, 71);
            this.ceInputSsl.Name = "ceInputSsl";
            this.ceInputSsl.Properties.Caption = "Сервер потребує SSL";
            this.ceInputSsl.Size = new System.Drawing.Size(127, 18);
            this.ceInputSsl.TabIndex = 4;
            this.ceInputSsl.CheckedChanged += new System.EventHandler(this.CeInputSslCheckedChanged);
            // 
            // labelInputPassword
            // 
            this.labelInputPassword.Location = new System.Drawing.Point(304, 48);
            this.labelInputPassword.Name = "labelInputPassword";
            this.labelInputPassword.Size = new System.Drawing.Size(37, 13);
            this.labelInputPassword.TabIndex = 5;
            this.labelInputPassword.Text = "Пароль";
            // 
            // labelInputPort
            // 
            this.labelInputPort.Location = new System.Drawing.Point(6, 48);
            this.labelInputPort.Name = "labelInputPort";
            this.labelInputPort.Size = new System.Drawing.Size(25, 13);
            this.labelInputPort.TabIndex = 3;
            this.labelInputPort.Text = "Порт";
            // 
            // teInputPort
            // 
            this.teInputPort.Location = new System.Drawing.Point(128, 45);
            this.teInputPort.Name = "teInputPort";
            this.teInputPort.Size = new System.Drawing.Size(136, 20);
            this.teInputPort.TabIndex = 1;
            // 
            // teInputLogin
            // 
            this.teInputLogin.Location = new System.Drawing.Point(347, 19);
            this.teInputLogin.Name = "teInputLogin";
            this.teInputLogin.Size = new System.Drawing.Size(102, 20);
            this.teInputLogin.TabIndex = 2;
            // 
            // labelInputLogin
            // 
            this.labelInputLogin.Location = new System.Drawing.Point(304, 22);
            this.labelInputLogin.Name = "labelInputLogin";
            this.labelInputLogin.Size = new System.Drawing.Size(26, 13);
            this.labelInputLogin.TabIndex = 3;
            this.labelInputLogin.Text = "Логін";
            // 
            // labelInputHost
            // 
            this.labelInputHost.Location = new System.Drawing.Point(6, 22);
            this.labelInputHost.Name = "labelInputHost";
            this.labelInputHost.Size = new System.Drawing.Size(110, 13);
            this.labelInputHost.TabIndex = 1;
            this.labelInputHost.Text = "Адреса POP3 сервера";
            // 
            // teInputHost
            // 
            this.teInputHost.Location = new System.Drawing.Point(128, 19);
            this.teInputHost.Name = "teInputHost";
            this.teInputHost.Size = new System.Drawing.Size(136, 20);
            this.teInputHost.TabIndex = 0;
            // 
            // ceUseImap4
            // 
            this.ceUseImap4.Location = new System.Drawing.Point(9, 169);
            this.ceUseImap4.Name = "ceUseImap4";
            this.ceUseImap4.Properties.Caption = "Використовувати IMAP4";
            this.ceUseImap4.Size = new System.Drawing.Size(153, 18);
            this.ceUseImap4.TabIndex = 2;
            this.ceUseImap4.CheckedChanged += new System.EventHandler(this.CeUseImap4CheckedChanged);
            // 
            // gbSmtpConfig
            // 
            this.gbSmtpConfig.Controls.Add(this.ceSmtpAuth);
            this.gbSmtpConfig.Controls.Add(this.labelEmail);
            this.gbSmtpConfig.Controls.Add(this.teEmail);
            this.gbSmtpConfig.Controls.Add(this.btnCheckSmtp);
            this.gbSmtpConfig.Controls.Add(this.ceSmtpSsl);
            this.gbSmtpConfig.Controls.Add(this.teSmtpPassword);
            this.gbSmtpConfig.Controls.Add(this.teSmtpLogin);
            this.gbSmtpConfig.Controls.Add(this.labelSmtpPassword);
            this.gbSmtpConfig.Controls.Add(this.labelSmtpLogin);
            this.gbSmtpConfig.Controls.Add(this.labelSmtpPort);
            this.gbSmtpConfig.Controls.Add(this.teSmtpPort);
            this.gbSmtpConfig.Controls.Add(this.labelSmtpHost);
            this.gbSmtpConfig.Controls.Add(this.teSmtpHost);
            this.gbSmtpConfig.Location = new System.Drawing.Point(5, 19);
            this.gbSmtpConfig.Name = "gbSmtpConfig";
            this.gbSmtpConfig.Size = new System.Drawing.Size(454, 133);
            this.gbSmtpConfig.TabIndex = 1;
            this.gbSmtpConfig.TabStop = false;
            this.gbSmtpConfig.Text = "SMTP сервер";
            // 
            // ceSmtpAuth
            // 
            this.ceSmtpAuth.Location = new System.Drawing.Point(301, 19);
            this.ceSmtpAuth.Name = "ceSmtpAuth";
            this.ceSmtpAuth.Properties.Caption = "Авторизований доступ";
            this.ceSmtpAuth.Size = new System.Drawing.Size(152, 18);
            this.ceSmtpAuth.TabIndex = 3;
            this.ceSmtpAuth.CheckedChanged += new System.EventHandler(this.CeInputAuthCheckedChanged);
            // 
            // labelEmail
            // 
            this.labelEmail.Location = new System.Drawing.Point(5, 22);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Size = new System.Drawing.Size(95, 13);
            this.labelEmail.TabIndex = 12;
            this.labelEmail.Text = "Електронна пошта";
            // 
            // teEmail
            // 
            this.teEmail.Location = new System.Drawing.Point(128, 19);
            this.teEmail.Name = "teEmail";
            this.teEmail.Size = new System.Drawing.Size(135, 20);
            this.teEmail.TabIndex = 0;
            // 
            // btnCheckSmtp
            // 
            this.btnCheckSmtp.Location = new System.Drawing.Point(147, 98);
            this.btnCheckSmtp.Name = "btnCheckSmtp";
            this.btnCheckSmtp.Size = new System.Drawing.Size(116, 23);
            this.btnCheckSmtp.TabIndex = 7;
            this.btnCheckSmtp.Text = "Перевірка зв\'язку";
            this.btnCheckSmtp.Click += new System.EventHandler(this.btnCheckSmtp_Click);
            // 
            // ceSmtpSsl
            // 
            this.ceSmtpSsl.Location = new System.Drawing.Point(4, 100);
            this.ceSmtpSsl.Name = "ceSmtpSsl";
            this.ceSmtpSsl.Properties.Caption = "Сервер потребує SSL";
            this.ceSmtpSsl.Size = new System.Drawing.Size(137, 18);
            this.ceSmtpSsl.TabIndex = 6;
            this.ceSmtpSsl.CheckedChanged += new System.EventHandler(this.CeSmtpSslCheckedChanged);
            // 
            // teSmtpPassword
            // 
            this.teSmtpPassword.Enabled = false;
            this.teSmtpPassword.Location = new System.Drawing.Point(346, 71);
            this.teSmtpPassword.Name = "teSmtpPassword";
            this.teSmtpPassword.Properties.PasswordChar = '*';
            this.teSmtpPassword.Size = new System.Drawing.Size(102, 20);
            this.teSmtpPassword.TabIndex = 5;
            // 
            // teSmtpLogin
            // 
            this.teSmtpLogin.Enabled = false;
            this.teSmtpLogin.Location = new System.Drawing.Point(346, 45);
            this.teSmtpLogin.Name = "teSmtpLogin";
            this.teSmtpLogin.Size = new System.Drawing.Size(102, 20);
            this.teSmtpLogin.TabIndex = 4;
            // 
            // labelSmtpPassword
            // 
            this.labelSmtpPassword.Location = new System.Drawing.Point(303, 74);
            this.labelSmtpPassword.Name = "labelSmtpPassword";
            this.labelSmtpPassword.Size = new System.Drawing.Size(37, 13);
            this.labelSmtpPassword.TabIndex = 6;
            this.labelSmtpPassword.Text = "Пароль";
            // 
            // labelSmtpLogin
            // 
            this.labelSmtpLogin.Location = new System.Drawing.Point(303, 48);
            this.labelSmtpLogin.Name = "labelSmtpLogin";
            this.labelSmtpLogin.Size = new System.Drawing.Size(26, 13);
            this.labelSmtpLogin.TabIndex = 4;
            this.labelSmtpLogin.Text = "Логін";
            // 
            // labelSmtpPort
            // 
            this.labelSmtpPort.Location = new System.Drawing.Point(6, 74);
            this.labelSmtpPort.Name = "labelSmtpPort";
            this.labelSmtpPort.Size = new System.Drawing.Size(25, 13);
            this.labelSmtpPort.TabIndex = 3;
            this.labelSmtpPort.Text = "Порт";
            // 
            // teSmtpPort
            // 
            this.teSmtpPort.EditValue = "";
            this.teSmtpPort.Location = new System.Drawing.Point(128, 71);
            this.teSmtpPort.Name = "teSmtpPort";
            this.teSmtpPort.Size = new System.Drawing.Size(135, 20);
            this.teSmtpPort.TabIndex = 2;
            // 
            // labelSmtpHost
            // 
            this.labelSmtpHost.Location = new System.Drawing.Point(6, 48);
            this.labelSmtpHost.Name = "labelSmtpHost";
            this.labelSmtpHost.Size = new System.Drawing.Size(110, 13);
            this.labelSmtpHost.TabIndex = 1;
            this.labelSmtpHost.Text = "Адреса SMTP сервера";
            // 
            // teSmtpHost
            // 
            this.teSmtpHost.Location = new System.Drawing.Point(128, 45);
            this.teSmtpHost.Name = "teSmtpHost";
            this.teSmtpHost.Size = new System.Drawing.Size(135, 20);
            this.teSmtpHost.TabIndex = 1;
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.sbServiceState);
            this.panelControl1.Controls.Add(this.labelServiceState);
            this.panelControl1.Controls.Add(this.labelServiceStateTitle);
            this.panelControl1.Controls.Add(this.labelControl1);
            this.panelControl1.Controls.Add(this.seScanInterval);
            this.panelControl1.Controls.Add(this.labelScanInterval);
            this.panelControl1.Controls.Add(this.btnDialogControl);
            this.panelControl1.Controls.Add(this.gbMailConfig);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(476, 411);
            this.panelControl1.TabIndex = 1;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(232, 318);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(21, 13);
            this.labelControl1.TabIndex = 6;
            this.labelControl1.Text = "сек.";
            // 
            // seScanInterval
            // 
            this.seScanInterval.EditValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.seScanInterval.Location = new System.Drawing.Point(157, 315);
            this.seScanInterval.Name = "seScanInterval";
            this.seScanInterval.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.seScanInterval.Properties.Mask.EditMask = "N00";
            this.seScanInterval.Properties.MaxValue = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.seScanInterval.Size = new System.Drawing.Size(69, 20);
            this.seScanInterval.TabIndex = 5;
            this.seScanInterval.EditValueChanged += new System.EventHandler(this.SeScanIntervalEditValueChanged);
            // 
            // labelScanInterval
            // 
            this.labelScanInterval.Location = new System.Drawing.Point(5, 318);
            this.labelScanInterval.Name = "labelScanInterval";
            this.labelScanInterval.Size = new System.Drawing.Size(143, 13);
            this.labelScanInterval.TabIndex = 4;
            this.labelScanInterval.Text = "Інтервал сканування пошти";
            // 
            // btnDialogControl
            // 
            this.btnDialogControl.CloseFormAfterButtonClick = false;
            this.btnDialogControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnDialogControl.Location = new System.Drawing.Point(3, 366);
            this.btnDialogControl.Name = "btnDialogControl";
            this.btnDialogControl.Size = new System.Drawing.Size(470, 42);
            this.btnDialogControl.TabIndex = 5;
            // 
            // sbServiceState
            // 
            this.sbServiceState.Location = new System.Drawing.Point(390, 341);
            this.sbServiceState.Name = "sbServiceState";
            this.sbServiceState.Size = new System.Drawing.Size(74, 23);
            this.sbServiceState.TabIndex = 48;
            this.sbServiceState.Click += new System.EventHandler(this.SbServiceStateClick);
            // 
            // labelServiceState
            // 
            this.labelServiceState.Location = new System.Drawing.Point(157, 344);
            this.labelServiceState.Name = "labelServiceState";
            this.labelServiceState.Size = new System.Drawing.Size(46, 13);
            this.labelServiceState.TabIndex = 47;
            this.labelServiceState.Text = "Невідомо";
            // 
            // labelServiceStateTitle
            // 
            this.labelServiceStateTitle.Location = new System.Drawing.Point(5, 344);
            this.labelServiceStateTitle.Name = "labelServiceStateTitle";
            this.labelServiceStateTitle.Size = new System.Drawing.Size(64, 13);
            this.labelServiceStateTitle.TabIndex = 46;
            this.labelServiceStateTitle.Text = "Стан сервісу";
            // 
            // FMailOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(476, 411);
            this.Controls.Add(this.panelControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FMailOptions";
            this.Text = "Налаштування електронної пошти";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FMailOptionsFormClosing);
            this.gbMailConfig.ResumeLayout(false);
            this.gbInputConfig.ResumeLayout(false);
            this.gbInputConfig.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.teInputPassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ceInputSsl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teInputPort.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teInputLogin.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teInputHost.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ceUseImap4.Properties)).EndInit();
            this.gbSmtpConfig.ResumeLayout(false);
            this.gbSmtpConfig.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ceSmtpAuth.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teEmail.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ceSmtpSsl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSmtpPassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSmtpLogin.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSmtpPort.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSmtpHost.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.seScanInterval.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Поля формы

        private GroupBox gbMailConfig;
        private GroupBox gbSmtpConfig;

        private UserIUtils.UserControls.AuthorButtonDialogControl btnDialogControl;
        private PanelControl panelControl1;

        private TextEdit teSmtpHost;
        private DevExpress.XtraEditors.LabelControl labelSmtpHost;

        private LabelControl labelSmtpPort;
        private TextEdit teSmtpPort;

        private CheckEdit ceUseImap4;

        private GroupBox gbInputConfig;

        private LabelControl labelInputPort;
        private TextEdit teInputPort;

        private LabelControl labelInputHost;
        private TextEdit teInputHost;

        private CheckEdit ceInputSsl;

        private LabelControl labelInputLogin;
        private TextEdit teInputLogin;

        private LabelControl labelInputPassword;
        private TextEdit teInputPassword;
        
        private LabelControl labelScanInterval;
        private SpinEdit seScanInterval;
        private LabelControl labelControl1;

        private LabelControl labelSmtpLogin;
        private LabelControl labelSmtpPassword;
        private TextEdit teSmtpPassword;
        private TextEdit teSmtpLogin;

        private CheckEdit ceSmtpSsl;
        private SimpleButton btnCheckSmtp;

        private SimpleButton btnCheckInput;

        private TextEdit teEmail;
        private LabelControl labelEmail;

        private CheckEdit ceSmtpAuth;
        
        private SimpleButton sbServiceState;
        private LabelControl labelServiceState;
        private LabelControl labelServiceStateTitle;

        #endregion
    }
}
