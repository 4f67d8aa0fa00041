/*
 * Dialog for entering or viewing multi-line text. After construction, callers set it up through
 * write-only properties: a closing question, view mode and the visibility of the file button. The
 * text goes in and comes out through Comment. The closing handler asks the question only when the
 * dialog is closed without the OK result.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UserIUtils.Forms;

namespace CYLEZO.Client.Forms.EditForms
{
    /// <summary>
    /// Введення багаторядкового тексту (причина доопрацювання) або його перегляд (опис помилки).
    /// Текст можна завантажити з файлу.
    /// </summary>
    public class CommentEdit : AuthorBaseDialogForm
    {
        private MemoEdit meComment;
        private SimpleButton btnLoadFromFile;
        private string messageExit;

        /// <summary>
        /// maxLength limits the memo editor and also cuts text loaded from a file.
        /// </summary>
        public CommentEdit(int maxLength, string caption)
            : this(caption)
        {
            meComment.Properties.MaxLength = maxLength;
        }

        public CommentEdit(string caption)
        {
            InitializeComponent();
            Text = caption;
            // The handler is attached after the controls are built, so every close goes through
            // the confirmation check.
            FormClosing += CommentEditFormClosing;
        }

        public string Comment
        {
            get { return meComment.Text; }
            set { meComment.Text = value; }
        }

        /// <summary>
        /// The question asked before the dialog is closed without "Прийняти".
        /// </summary>
        public string MessageExit
        {
            set { messageExit = value; }
        }

        /// <summary>
        /// Switches to view mode: the text is read-only and one button, with this caption, closes.
        /// </summary>
        public string ButtonCaptionInVoewMode
        {
            // Setting any value, even null, switches on view mode. Nothing in this class switches
            // it off again.
            set
            {
                meComment.Properties.ReadOnly = true;
                ButtonCancel.Visible = false;
                ButtonOK.Text = value;
            }
        }

        public bool ViewLoadCommentFromFileBtn
        {
            set { btnLoadFromFile.Visible = value; }
        }

        private void CommentEditFormClosing(object sender, FormClosingEventArgs e)
        {
            // A close with OK, or with no question set, is never blocked. Otherwise any answer
            // other than Yes cancels the close and keeps the dialog open.
            if (DialogResult != DialogResult.OK && !string.IsNullOrEmpty(messageExit))
                e.Cancel = XtraMessageBox.Show(this, messageExit, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes;
        }

        private void BtnLoadFromFileClick(object sender, System.EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "Текстові файли (*.txt)|*.txt|Всі файли (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // Read errors are not caught here and pass on to the caller of the click handler.
                string text = File.ReadAllText(dialog.FileName);
                int maxLength = meComment.Properties.MaxLength;
                // A positive MaxLength cuts the loaded text, so a 700-character file with
                // MaxLength 500 keeps its first 500 characters. With 0, the text is kept whole.
                Comment = maxLength > 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
            }
        }

        private void InitializeComponent()
        {
            meComment = new MemoEdit();
            btnLoadFromFile = new SimpleButton();
            SuspendLayout();
            meComment.Location = new Point(12, 12);
            meComment.Size = new Size(420, 180);
            meComment.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            meComment.Name = "meComment";
            btnLoadFromFile.Location = new Point(12, 200);
            btnLoadFromFile.Size = new Size(160, 25);
            btnLoadFromFile.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnLoadFromFile.Text = "Завантажити з файлу";
            btnLoadFromFile.Click += BtnLoadFromFileClick;
            FormBorderStyle = FormBorderStyle.Sizable;
            ClientSize = new Size(444, 280);
            Controls.Add(meComment);
            Controls.Add(btnLoadFromFile);
            Name = "CommentEdit";
            ResumeLayout(false);
        }
    }
}
