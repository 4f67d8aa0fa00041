using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace CYLEZO.Client.Forms
{
    /// <summary>
    /// Вікно виконання тривалої операції: дія виконується для кожного кроку 0..count-1 з переданим
    /// аргументом, вікно показує скільки кроків виконано. "Відміна" зупиняє роботу перед наступним
    /// кроком. Результат - OK, якщо виконано всі кроки, інакше Cancel. Помилка кроку показується
    /// користувачу, і робота продовжується з наступного кроку.
    /// </summary>
    public class ProgressForm : XtraForm
    {
        private readonly Func<object, int, bool> action;
        private readonly int count;
        private readonly object argument;
        private bool cancelled;

        private ProgressBar progressBar;
        private LabelControl lblProgress;
        private SimpleButton btnCancel;

        public ProgressForm(Func<object, int, bool> action, int count)
            : this(action, count, null)
        {
        }

        public ProgressForm(Func<object, int, bool> action, int count, object argument)
        {
            this.action = action;
            this.count = count;
            this.argument = argument;
            InitializeComponent();
            progressBar.Maximum = Math.Max(count, 1);
            // The steps run on the UI thread once the window is up, since the actions show
            // messages of their own.
            Shown += (sender, e) => BeginInvoke(new Action(Run));
        }

        private void Run()
        {
            for (int index = 0; index < count && !cancelled; index++)
            {
                lblProgress.Text = string.Format("Виконано {0} з {1}", index, count);
                Application.DoEvents();
                try
                {
                    action(argument, index);
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                progressBar.Value = index + 1;
            }
            DialogResult = cancelled ? DialogResult.Cancel : DialogResult.OK;
        }

        private void InitializeComponent()
        {
            lblProgress = new LabelControl();
            progressBar = new ProgressBar();
            btnCancel = new SimpleButton();
            SuspendLayout();
            lblProgress.Location = new Point(12, 12);
            lblProgress.Size = new Size(356, 16);
            progressBar.Location = new Point(12, 34);
            progressBar.Size = new Size(356, 20);
            btnCancel.Location = new Point(278, 64);
            btnCancel.Size = new Size(90, 25);
            btnCancel.Text = "Відміна";
            btnCancel.Click += (sender, e) => cancelled = true;
            Controls.AddRange(new Control[] { lblProgress, progressBar, btnCancel });
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(380, 100);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Виконання операції";
            ResumeLayout(false);
        }
    }
}
