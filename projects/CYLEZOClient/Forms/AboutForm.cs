/*
 * About dialog that shows a fixed program name and the product version from the running assembly's
 * file version information.
 */
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UserIUtils.Forms;

namespace CYLEZO.Client.Forms
{
    /// <summary>
    /// Вікно "Про програму": назва програми і версія клієнтського додатку.
    /// </summary>
    public class AboutForm : AuthorBaseForm
    {
        private LabelControl lblName;
        private LabelControl lblVersion;
        private SimpleButton btnOk;

        public AboutForm()
        {
            InitializeComponent();
            // The version is read from the assembly file on disk at the time the dialog is built.
            lblVersion.Text = "Версія: " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        }

        private void InitializeComponent()
        {
            lblName = new LabelControl();
            lblVersion = new LabelControl();
            btnOk = new SimpleButton();
            SuspendLayout();
            lblName.Font = new Font(Font.FontFamily, 14F, FontStyle.Bold);
            lblName.Location = new Point(12, 12);
            lblName.Size = new Size(296, 28);
            lblName.Text = "СПЕД";
            lblVersion.Location = new Point(12, 48);
            lblVersion.Size = new Size(296, 18);
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(218, 80);
            btnOk.Size = new Size(90, 25);
            btnOk.Text = "OK";
            AcceptButton = btnOk;
            ClientSize = new Size(320, 116);
            Controls.AddRange(new Control[] { lblName, lblVersion, btnOk });
            Name = "AboutForm";
            Text = "Про програму";
            ResumeLayout(false);
        }
    }
}
