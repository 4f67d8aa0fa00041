/*
 * Base XtraForm for the library's dialogs: a fixed-size window with no maximize or minimize
 * buttons, centered on screen and kept out of the taskbar. KeyPreview is on, so pressing Escape
 * anywhere in the form closes it. On load it installs a localizer as the active DevExpress editors
 * localizer. Subclasses get a named menu-icon image list, a protected visibility flag that the
 * public read-only property reports, and a helper that runs actions on the UI thread.
 */
namespace UserIUtils.Forms
{
    using DevExpress.XtraEditors;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Window base author
    /// </summary>
    public class AuthorBaseForm : XtraForm
    {
        #region fields

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Built in InitializeComponent from the form's resources with named keys, and owned by
        /// components so it is disposed with the form.
        /// </summary>
        private System.Windows.Forms.ImageList imageList1;
        #endregion

        /// <summary>
        /// set bolue variableto determine if you want to must hide window;
        /// Does not send you to return value.
        /// </summary>
        protected bool formNotMustVisible;

        /// <summary>
        /// Return <see cref="bool"/>, value which determines whether you want to hide the window.
        /// </summary>
        public bool FormNotMustVisible
        {
            get { return this.formNotMustVisible; }
        }

        /// <summary>
        /// Assigns the title.
        /// </summary>
        public string CaptionForm
        {
            // Only an empty string keeps the current caption; a null value is not equal to
            // string.Empty, so it is assigned to Text.
            set { this.Text = value != string.Empty ? value : this.Text; }
        }

        /// <summary>
        /// Image list
        /// </summary>
        protected ImageList IconContextMenu
        {
            get { return this.imageList1; }
        }

        #region initialization

        #region constructor

        /// <summary>
        /// Window base author
        /// </summary>
        protected AuthorBaseForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.formNotMustVisible = false;
            Load += new EventHandler(this.AuthorBaseForm_Load);
            // This fires even when a child control has focus, because InitializeComponent sets
            // KeyPreview to true.
            this.KeyDown+=new KeyEventHandler(AuthorBaseFormKeyDown);
        }  
        #endregion

        private void AuthorBaseFormKeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyValue == (int)Keys.Escape)
                this.Close();
        }

        private void AuthorBaseForm_Load(object sender, EventArgs e)
        {
            UkraineEditorsLocalizer locale = new UkraineEditorsLocalizer();
            // Localizer.Active is static, so every DevExpress editor in the process uses this
            // localizer, not only this form's editors.
            DevExpress.XtraEditors.Controls.Localizer.Active = locale;
        }

        /// <summary>
        /// Method gets a thread
        /// </summary>
        /// <param name="action">Calling action thread</param>
        protected void ThreadSafeActionInvoker(Action action)
        {
            // Off the UI thread, BeginInvoke queues the action and returns at once without
            // waiting; on the UI thread, the action runs before this method returns.
            if (this.InvokeRequired)
                this.BeginInvoke(action);
            else
                action();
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthorBaseForm));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "new.png");
            this.imageList1.Images.SetKeyName(1, "edit.png");
            this.imageList1.Images.SetKeyName(2, "file_del.png");
            this.imageList1.Images.SetKeyName(3, "search.png");
            this.imageList1.Images.SetKeyName(4, "Check_signature.png");
            this.imageList1.Images.SetKeyName(5, "send_doc.png");
            this.imageList1.Images.SetKeyName(6, "stamp.png");
            this.imageList1.Images.SetKeyName(7, "wizard.png");
            this.imageList1.Images.SetKeyName(8, "detail_check_sign.png");
            this.imageList1.Images.SetKeyName(9, "Detail_prw.png");
            this.imageList1.Images.SetKeyName(10, "documents_info.png");
            this.imageList1.Images.SetKeyName(11, "Error_info.png");
            this.imageList1.Images.SetKeyName(12, "TypeDoc.png");
            this.imageList1.Images.SetKeyName(13, "history.png");
            this.imageList1.Images.SetKeyName(14, "Preview.png");
            this.imageList1.Images.SetKeyName(15, "Wizard_loop.png");
            this.imageList1.Images.SetKeyName(16, "refresh.png");
            this.imageList1.Images.SetKeyName(17, "save.png");
            this.imageList1.Images.SetKeyName(18, "copy.png");
            // 
            // AuthorBaseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthorBaseForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AuthorBaseForm";
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }

}
