using System.Windows.Forms;
using DevExpress.XtraEditors;
using UserIUtils.UserControls;
namespace UserIUtils.Forms
{
    /// <summary>
    /// Window base author, which contains two DevExpress.
    /// Buttonov - OK and Cancel
    /// </summary>
    public class AuthorBaseDialogForm : AuthorBaseForm
    {
        #region fields

        /// <summary>
        /// This form's own container, separate from the one in the base form; each Dispose releases
        /// its own.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private AuthorButtonDialogControl authorButtonDialogControl1;
        #region Properties

        /// <summary>
        /// Return DevExpress.XtraEditors.SimpleButton buttons on which you
        /// agreed and with which a dialog.
        /// </summary>
        public SimpleButton ButtonOK
        {
            get { return this.authorButtonDialogControl1.ButtonOK; }
        }

        /// <summary>
        /// Return DevExpress.XtraEditors.SimpleButton buttons on which you
        /// canceled yourself and with which a dialog.
        /// </summary>
        public SimpleButton ButtonCancel
        {
            get { return this.authorButtonDialogControl1.ButtonCancel; }
        }

        /// <summary>
        /// Return System.Windows.Forms.DialogResult constant value, this value that will be
        /// loop when you click the "OK" button - ButtonOK. </summary>
        /// Если клик по ButtonCancel то возвращаемое значение - CANCEL
        /// <value>If you click on the button then ButtonCancel return value will be CANCEL.</value>
        public DialogResult DialogChoice
        {
            get { return this.authorButtonDialogControl1.DialogChoice; }
        }

        /// <summary>
        /// Return true or false, if the mouse over cancels button, then true.
        /// </summary>
        public bool MouseOverCancelButton
        {
            get
            {
                // The value comes straight from the button control's CancelEnter flag.
                return this.authorButtonDialogControl1.CancelEnter;
            }
        }
        #endregion 
        #endregion
        #region initialization

        #region constructor

        /// <summary>
        /// Window base author, which contains two DevExpress.
        /// Buttonov - OK and Cancel
        /// </summary>
        public AuthorBaseDialogForm()
        {
            // Required for Windows Form Designer support

            this.InitializeComponent();
        }  
        #endregion

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Any close not started by the dialog buttons, such as Escape or the title-bar X,
            // gives DialogResult.Cancel.
            if (!this.authorButtonDialogControl1.CloseFormAfterButtonClick)
                this.DialogResult = DialogResult.Cancel;

            base.OnFormClosing(e);
            // The flag is reset after closing, so a reused form treats the next close as a cancel
            // unless a button is clicked again.
            this.authorButtonDialogControl1.CloseFormAfterButtonClick = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.authorButtonDialogControl1 = new UserIUtils.UserControls.AuthorButtonDialogControl();
            this.SuspendLayout();
            // 
            // authorButtonDialogControl1
            // 
            this.authorButtonDialogControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.authorButtonDialogControl1.Location = new System.Drawing.Point(0, 227);
            this.authorButtonDialogControl1.Name = "authorButtonDialogControl1";
            this.authorButtonDialogControl1.Size = new System.Drawing.Size(302, 46);
            this.authorButtonDialogControl1.TabIndex = 500;
            // 
            // AuthorBaseDialogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(302, 273);
            this.Controls.Add(this.authorButtonDialogControl1);
            this.Name = "AuthorBaseDialogForm";
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
