namespace UserIUtils.UserControls
{
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;

    /// <summary>
    /// OK and Cancel buttons of a dialog. A click records the choice, gives it to the form as its
    /// DialogResult and closes the form.
    /// </summary>
    public class AuthorButtonDialogControl : XtraUserControl
    {
        private DialogResult dialogChoice = DialogResult.None;

        public AuthorButtonDialogControl()
        {
            // The size comes first, so the buttons anchored to the right edge keep their places.
            this.Size = new Size(302, 46);
            this.ButtonOK = new SimpleButton { Text = "Прийняти", Size = new Size(90, 25), Location = new Point(112, 10), TabIndex = 0 };
            this.ButtonCancel = new SimpleButton { Text = "Відміна", Size = new Size(90, 25), Location = new Point(207, 10), TabIndex = 1 };
            this.ButtonOK.Anchor = this.ButtonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.ButtonOK.Click += (sender, e) => this.Choose(DialogResult.OK);
            this.ButtonCancel.Click += (sender, e) => this.Choose(DialogResult.Cancel);
            this.ButtonCancel.MouseEnter += (sender, e) => this.CancelEnter = true;
            this.ButtonCancel.MouseLeave += (sender, e) => this.CancelEnter = false;
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.ButtonCancel);
        }

        public SimpleButton ButtonOK { get; }

        public SimpleButton ButtonCancel { get; }

        /// <summary>
        /// OK or Cancel, after the button of that choice was clicked.
        /// </summary>
        public DialogResult DialogChoice
        {
            get { return this.dialogChoice; }
        }

        /// <summary>
        /// True while the mouse is over the Cancel button.
        /// </summary>
        public bool CancelEnter { get; private set; }

        /// <summary>
        /// Set by a click, so the form's closing can tell a button's close from any other.
        /// </summary>
        public bool CloseFormAfterButtonClick { get; set; }

        private void Choose(DialogResult choice)
        {
            this.dialogChoice = choice;
            this.CloseFormAfterButtonClick = true;
            Form form = this.FindForm();
            if (form == null)
                return;
            // A modal form closes when its DialogResult is set; any other form is closed here.
            form.DialogResult = choice;
            if (!form.Modal)
                form.Close();
        }
    }
}
