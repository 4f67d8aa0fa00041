/*
 * Wraps a DevExpress ButtonEdit as a folder-path field. Pressing its first button opens a folder
 * dialog seeded with the current text. A non-empty choice becomes the edit value, which raises
 * ChangedTextDirectory with the new text. ExistSaidPath checks the current text against the disk.
 * The size handler keeps the control exactly as tall as the editor.
 */
#region Using

using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using UserIUtils.Forms;
using UserIUtils.Types;

#endregion

namespace UserIUtils.UserControls
{
    public partial class SelectDirectoryButtonEdit : DevExpress.XtraEditors.XtraUserControl
    {
        public delegate void EventSelectOfDiractory(object sender, SelectedDiractoryEventArgs dirArg);
        public delegate void EventChangedTextDirectory(object sender, SelectedDiractoryEventArgs dirArg);
        private EventSelectOfDiractory SelectOfDiractoryEvent;
        private EventChangedTextDirectory ChangedTextDirectoryEvent;
        public event EventSelectOfDiractory SelectOfDiractory
        {
            // Handlers are stored in the private delegate fields. Add and remove lock on the
            // control instance, so concurrent subscriptions do not overwrite each other.
            add { lock (this) SelectOfDiractoryEvent += value; }
            remove { lock (this) SelectOfDiractoryEvent -= value; }
        }
        public event EventChangedTextDirectory ChangedTextDirectory
        {
            add { lock (this) ChangedTextDirectoryEvent += value; }
            remove { lock (this) ChangedTextDirectoryEvent -= value; }
        }
        #region Circuit

        public int MaxLengSymbol
        {
            // Write-only, and it limits how many characters the editor accepts.
            set { buttonEdit1.Properties.MaxLength = value; }
        }

        public string Directory
        {
            get
            {
                // The text shown: a folder picked through the dialog is put there, and typing changes it.
                return buttonEdit1.Text;
            }
        }

        public BorderStyles BorderStyleEx
        {
            get
            {
                return buttonEdit1.BorderStyle;
            }
            set
            {
                buttonEdit1.BorderStyle = value;
                buttonEdit1.Properties.ButtonsStyle = value;
                // Rerunning the size handler makes the control's height follow the editor's height
                // after the style change.
                SelectDiractoryButtonEditSizeChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The new modifier hides Control.Text, so reads and writes go to the editor. Code that
        /// holds this control as a base type still reaches the base property.
        /// </summary>
        public new string Text { get { return buttonEdit1.Text; } set { buttonEdit1.Text = value; } }
        #endregion

        public SelectDirectoryButtonEdit()
        {
            InitializeComponent();

            buttonEdit1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            buttonEdit1.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;

            buttonEdit1.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(ButtonEdit1ButtonClick);
        }

        void SelectDiractoryButtonEditSizeChanged(object sender, EventArgs e)
        {

            // Width comes from the control and height from the editor. The editor is then
            // stretched to the control's whole size. For example, resizing to 300x50 with a
            // 22-high editor gives 300x22.
            Size = new System.Drawing.Size(this.Size.Width,  buttonEdit1.Size.Height);
            buttonEdit1.Size = Size;
        }

        void ButtonEdit1ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // Only button index 0, the single button the designer adds, opens the dialog.
            if (e.Button.Index != 0)return;;
            var path = ShowDialog.ShowDialogDirectorySelected(buttonEdit1.Text, null);

            // An empty result leaves the editor text unchanged.
            if (path == string.Empty)return;;

            // Setting EditValue raises EditValueChanged. Picking a folder therefore also fires
            // ChangedTextDirectory.
            buttonEdit1.EditValue = path;
        }

        public bool ExistSaidPath()
        {
            // Null or empty text returns false without touching the disk.
            if (string.IsNullOrEmpty(Directory))
                return false;
            try
            {
                // An invalid path can make the constructor throw. The catch turns any such
                // exception into false.
                var dr = new System.IO.DirectoryInfo(Directory);

                return dr.Exists ;
            }
            catch
            {
                return false;
            }
        }

        private void ButtonEdit1EditValueChanged(object sender, EventArgs e)
        {
            // The event passes the current editor text, which Directory gives too.
            if (ChangedTextDirectoryEvent != null)
            {
                var v = new SelectedDiractoryEventArgs(Text);
                ChangedTextDirectoryEvent(this, v);
            }
        }
    }

    public class SelectedDiractoryEventArgs : EventArgs
    {
        /// <summary>
        /// Starts empty, but the constructor always overwrites it with the passed value, which may
        /// be null.
        /// </summary>
        string Dir = string.Empty;

        public SelectedDiractoryEventArgs(string diractory)
        {
            this.Diractory = diractory;
        }
        public string Diractory { get { return Dir; } set { Dir = value; } }
    }
}
