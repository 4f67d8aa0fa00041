namespace UserIUtils.UserControls
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using UserIUtils.Types;

    /// <summary>
    /// Field with the name of a file and two buttons: the first chooses a file and reads it in, the
    /// second saves the file that QueryOfFile hands over. A file read in is told by ChoiceOfFiles.
    /// </summary>
    public class OpenSaveFileButtonEdit : XtraUserControl
    {
        /// <summary>
        /// Which buttons are shown: none, only the first (choose), or both.
        /// </summary>
        public enum ButtonsSet
        {
            None,
            OnlyFirst,
            OpenSave
        }

        public delegate void ChoiceOfFilesEventHandler(object sender, string fileName);

        public delegate void QueryOfFileEventHandler(object sender, QueryOfFileEventArgs queryArg);

        public delegate bool CanReloadFileEventHandler();

        /// <summary>
        /// Several files chosen at once are packed into one archive of this name.
        /// </summary>
        private const string PacketFileName = "FilePacket.zip";

        private readonly ButtonEdit buttonEdit;
        private ButtonsSet buttonsMode = ButtonsSet.OpenSave;
        private bool existDocument;

        public OpenSaveFileButtonEdit()
        {
            this.buttonEdit = new ButtonEdit { Dock = DockStyle.Fill };
            this.buttonEdit.Properties.ReadOnly = true;
            this.buttonEdit.Properties.Buttons.AddRange(new[]
            {
                new EditorButton(ButtonPredefines.Ellipsis, "Завантажити файл"),
                new EditorButton(ButtonPredefines.Ellipsis, "Зберегти файл")
            });
            this.buttonEdit.ButtonClick += this.ButtonEditButtonClick;
            this.Controls.Add(this.buttonEdit);
            this.Size = new Size(200, 20);
            this.ShowButtons();
        }

        public event ChoiceOfFilesEventHandler ChoiceOfFiles;

        public event QueryOfFileEventHandler QueryOfFile;

        /// <summary>
        /// Asked before a file is read in; a false answer keeps the current file.
        /// </summary>
        public event CanReloadFileEventHandler CanReloadFile;

        public ButtonsSet ButtonsMode
        {
            get { return this.buttonsMode; }
            set { this.buttonsMode = value; this.ShowButtons(); }
        }

        /// <summary>
        /// Whether there is a file to save: one read in, or one the owner keeps.
        /// </summary>
        public bool ExistDocument
        {
            get { return this.existDocument; }
            set { this.existDocument = value; this.ShowButtons(); }
        }

        /// <summary>
        /// Name (without folder) of the file read in; empty before one is.
        /// </summary>
        public string FileName { get; private set; } = string.Empty;

        /// <summary>
        /// Content of the file read in, from its start; null before one is.
        /// </summary>
        public Stream Stream { get; private set; }

        public string Filter { get; set; }

        public string InitialDirectory { get; set; }

        public bool MultiSelect { get; set; }

        /// <summary>
        /// Largest file, in bytes, that is read in.
        /// </summary>
        public long MaxSizeFile { get; set; } = long.MaxValue;

        public BorderStyles BorderStyleEx
        {
            get { return this.buttonEdit.BorderStyle; }
            set { this.buttonEdit.BorderStyle = value; }
        }

        /// <summary>
        /// Content of the file read in: the body alone, or packed with its name by FileUtil.
        /// </summary>
        public byte[] Read(bool onlyBody)
        {
            if (this.Stream == null)
                return new byte[0];
            byte[] body;
            using (var copy = new MemoryStream())
            {
                this.Stream.Position = 0;
                this.Stream.CopyTo(copy);
                this.Stream.Position = 0;
                body = copy.ToArray();
            }
            return onlyBody ? body : FileUtil.FileNamePlusFileBodyToBinary(this.FileName, body);
        }

        /// <summary>
        /// Reads the content in as if the file had been chosen with the first button.
        /// </summary>
        public void LoadFileFromWithout(Stream content, string fileName)
        {
            if (this.MayReload())
                this.ReadIn(content, fileName);
        }

        private void ButtonEditButtonClick(object sender, ButtonPressedEventArgs e)
        {
            if (e.Button.Index == 0)
                this.OpenFile();
            else
                this.SaveFile();
        }

        private void OpenFile()
        {
            if (!this.MayReload())
                return;
            using (var dialog = new OpenFileDialog { Multiselect = this.MultiSelect, InitialDirectory = this.InitialDirectory ?? string.Empty })
            {
                if (!string.IsNullOrEmpty(this.Filter))
                    dialog.Filter = this.Filter;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                if (dialog.FileNames.Length > 1)
                    this.ReadIn(Pack(dialog.FileNames), PacketFileName);
                else
                    this.ReadIn(new MemoryStream(File.ReadAllBytes(dialog.FileName)), dialog.FileName);
            }
        }

        private void SaveFile()
        {
            var query = new QueryOfFileEventArgs();
            this.QueryOfFile?.Invoke(this, query);
            if (!string.IsNullOrEmpty(query.ErrorMessage))
                XtraMessageBox.Show(query.ErrorMessage, "Збереження файла", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else if (query.FileContentStream != null)
                ShowDialog.ShowDialogSaveFile(query.FileContentStream, query.FileName, this.Filter);
        }

        private bool MayReload()
        {
            return this.CanReloadFile == null
                || this.CanReloadFile.GetInvocationList().Cast<CanReloadFileEventHandler>().All(ask => ask());
        }

        private void ReadIn(Stream content, string fileName)
        {
            if (content.Length > this.MaxSizeFile)
            {
                XtraMessageBox.Show(string.Format("Розмір файла перевищує допустимий ({0} байт)", this.MaxSizeFile),
                    "Завантаження файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.Stream = content;
            this.Stream.Position = 0;
            this.FileName = Path.GetFileName(fileName);
            this.buttonEdit.EditValue = this.FileName;
            // Set before the event, so a handler that rejects the file can clear it again.
            this.ExistDocument = true;
            this.ChoiceOfFiles?.Invoke(this, this.FileName);
        }

        private static Stream Pack(string[] paths)
        {
            var packet = new FileStream(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + PacketFileName), FileMode.Create, FileAccess.ReadWrite);
            using (var archive = new ZipArchive(packet, ZipArchiveMode.Create, true))
            {
                foreach (string path in paths)
                    using (Stream entry = archive.CreateEntry(Path.GetFileName(path)).Open())
                    using (FileStream file = File.OpenRead(path))
                        file.CopyTo(entry);
            }
            return packet;
        }

        private void ShowButtons()
        {
            EditorButtonCollection buttons = this.buttonEdit.Properties.Buttons;
            buttons[0].Visible = this.buttonsMode != ButtonsSet.None;
            buttons[1].Visible = this.buttonsMode == ButtonsSet.OpenSave;
            buttons[1].Enabled = this.existDocument;
        }
    }
}
