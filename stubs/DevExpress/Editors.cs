// Stands in for DevExpress.XtraEditors (with .Controls, .Repository and .Mask): forms, message box
// and editors built on the System.Windows.Forms controls of the same kind.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Mask
{
    public class MaskProperties
    {
        private string editMask = string.Empty;
        internal event Action Changed;
        public string EditMask { get { return editMask; } set { editMask = value ?? string.Empty; Changed?.Invoke(); } }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Ellipsis, Combo, Close }
    public enum BorderStyles { Default, NoBorder, Simple, Style3D }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    /// <summary>A collection that tells its owner when its content changes.</summary>
    public class NotifyingCollection<T> : Collection<T>
    {
        internal event Action Changed;
        public void AddRange(IEnumerable<T> items) { foreach (T item in items) { Adopt(item); Items.Add(item); } Raise(); }
        internal void Raise() { Changed?.Invoke(); }
        internal virtual void Adopt(T item) { }
        protected override void InsertItem(int index, T item) { Adopt(item); base.InsertItem(index, item); Raise(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); Raise(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Raise(); }
        protected override void ClearItems() { base.ClearItems(); Raise(); }
    }

    public class EditorButton
    {
        private bool enabled = true, visible = true;
        internal EditorButtonCollection Collection;

        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) : this(kind, string.Empty) { }
        /// <summary>The caption is shown as the button's tool tip.</summary>
        public EditorButton(ButtonPredefines kind, string caption) { Kind = kind; Caption = caption; }

        internal ButtonPredefines Kind { get; }
        internal string Caption { get; }
        public int Index => Collection?.IndexOf(this) ?? -1;
        public bool Enabled { get { return enabled; } set { enabled = value; Collection?.Raise(); } }
        public bool Visible { get { return visible; } set { visible = value; Collection?.Raise(); } }
    }

    public class EditorButtonCollection : NotifyingCollection<EditorButton>
    {
        internal override void Adopt(EditorButton item) { item.Collection = this; }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class RadioGroupItem
    {
        public RadioGroupItem(object value, string description) { Value = value; Description = description; }
        public object Value { get; set; }
        public string Description { get; set; }
    }

    public class ComboBoxItemCollection : NotifyingCollection<object>
    {
        public void AddRange(ICollection items) { AddRange(items.Cast<object>()); }
    }

    public enum StringId
    {
        XtraMessageBoxOkButtonText, XtraMessageBoxCancelButtonText, XtraMessageBoxYesButtonText,
        XtraMessageBoxNoButtonText, XtraMessageBoxAbortButtonText, XtraMessageBoxRetryButtonText,
        XtraMessageBoxIgnoreButtonText
    }

    /// <summary>Texts of the editors (the message box buttons); a subclass set as Active translates them.</summary>
    public class Localizer
    {
        public static Localizer Active { get; set; } = new Localizer();

        /// <summary>
        /// The default text is cut from the enum member name, so XtraMessageBoxOkButtonText gives
        /// "Ok" and XtraMessageBoxYesButtonText gives "Yes". DevExpress's own default localizer
        /// gives "OK" for the OK button.
        /// </summary>
        public virtual string GetLocalizedString(StringId id)
        {
            return id.ToString().Substring("XtraMessageBox".Length).Replace("ButtonText", string.Empty);
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an editor (its Properties) or of a grid column's in-place editor.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private bool readOnly;
        private BorderStyles borderStyle;
        internal event Action Changed;

        public RepositoryItem()
        {
            Appearance.Changed += Raise;
            AppearanceDisabled.Changed += Raise;
        }

        public string Name { get; set; }
        /// <summary>
        /// AutoHeight is only kept in this stub and nothing reads it, so an editor keeps the height
        /// it is given. In DevExpress, AutoHeight makes the editor size itself to its font.
        /// </summary>
        public bool AutoHeight { get; set; } = true;
        public bool ReadOnly { get { return readOnly; } set { readOnly = value; Raise(); } }
        public BorderStyles BorderStyle { get { return borderStyle; } set { borderStyle = value; Raise(); } }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();
        /// <summary>
        /// BeginInit and EndInit do nothing in this stub, so every property set during designer
        /// initialisation raises Changed and reapplies the settings at once. In DevExpress,
        /// RepositoryItem holds back such updates until EndInit.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
        internal void Raise() { Changed?.Invoke(); }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private int maxLength;
        private char passwordChar;

        public RepositoryItemTextEdit() { Mask.Changed += Raise; }

        /// <summary>0 means no limit.</summary>
        public int MaxLength { get { return maxLength; } set { maxLength = value; Raise(); } }
        public char PasswordChar { get { return passwordChar; } set { passwordChar = value; Raise(); } }
        public MaskProperties Mask { get; } = new MaskProperties();
        public FormatInfo EditFormat { get; } = new FormatInfo();
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit { }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private TextEditStyles textEditStyle;
        public RepositoryItemButtonEdit() { Buttons.Changed += Raise; }
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        /// <summary>
        /// ButtonsStyle is only kept in this stub: the buttons ButtonEdit builds always look the
        /// same whatever this is set to. DevExpress uses it to paint the editor buttons.
        /// </summary>
        public BorderStyles ButtonsStyle { get; set; }
        public TextEditStyles TextEditStyle { get { return textEditStyle; } set { textEditStyle = value; Raise(); } }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        /// <summary>A drop-down list never offers an empty choice in the stand-in, so this is only kept.</summary>
        public DefaultBoolean AllowNullInput { get; set; }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        private decimal minValue, maxValue;
        /// <summary>MinValue and MaxValue both 0 mean no limits.</summary>
        public decimal MinValue { get { return minValue; } set { minValue = value; Raise(); } }
        public decimal MaxValue { get { return maxValue; } set { maxValue = value; Raise(); } }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private string caption = string.Empty;
        private HorzAlignment glyphAlignment;
        public string Caption { get { return caption; } set { caption = value ?? string.Empty; Raise(); } }
        public HorzAlignment GlyphAlignment { get { return glyphAlignment; } set { glyphAlignment = value; Raise(); } }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        public RepositoryItemRadioGroup() { Items.Changed += Raise; }
        public NotifyingCollection<RadioGroupItem> Items { get; } = new NotifyingCollection<RadioGroupItem>();
    }
}

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form { }

    public class XtraUserControl : UserControl { }

    /// <summary>A message box whose button texts come from Localizer.Active.</summary>
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }

        /// <summary>
        /// The icon argument is never used in this stub, so the dialog shows only the text and the
        /// buttons. DevExpress shows the chosen icon beside the text.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult[] results;
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
                case MessageBoxButtons.YesNo: results = new[] { DialogResult.Yes, DialogResult.No }; break;
                case MessageBoxButtons.YesNoCancel: results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                case MessageBoxButtons.RetryCancel: results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
                case MessageBoxButtons.AbortRetryIgnore: results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
                default: results = new[] { DialogResult.OK }; break;
            }
            using (var form = new XtraForm
            {
                Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false,
                ShowInTaskbar = false, StartPosition = FormStartPosition.CenterScreen,
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(12)
            })
            {
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
                layout.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(500, 0), Margin = new Padding(0, 0, 0, 12) });
                var row = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
                foreach (DialogResult result in results)
                {
                    var id = (StringId)Enum.Parse(typeof(StringId), "XtraMessageBox" + (result == DialogResult.OK ? "Ok" : result.ToString()) + "ButtonText");
                    row.Controls.Add(new Button { Text = Localizer.Active.GetLocalizedString(id), DialogResult = result });
                }
                layout.Controls.Add(row);
                form.Controls.Add(layout);
                form.AcceptButton = (IButtonControl)row.Controls[0];
                form.CancelButton = (IButtonControl)row.Controls[row.Controls.Count - 1];
                return owner == null ? form.ShowDialog() : form.ShowDialog(owner);
            }
        }
    }

    /// <summary>
    /// A text editor: a WinForms editing control inside, its value in EditValue, its settings in
    /// Properties. Key events of the inner control are raised as the editor's own.
    /// </summary>
    public class TextEdit : Control
    {
        private object editValue;
        private bool showingValue;
        private BorderStyles borderStyle;
        private readonly RepositoryItemTextEdit properties;
        internal readonly Control Editor;

        public TextEdit()
        {
            properties = CreateRepositoryItem();
            Editor = CreateEditor();
            Editor.Dock = DockStyle.Fill;
            Controls.Add(Editor);
            Editor.TextChanged += (s, e) =>
            {
                if (!showingValue) SetEditValue(ParseEditorText(), false);
                OnTextChanged(e);
            };
            // Mono sizes a new multi-line TextBox to one line when its handle is made inside a
            // plain Control, so the docked editor is laid out again once that is done.
            Editor.HandleCreated += (s, e) => BeginInvoke((Action)PerformLayout);
            Editor.KeyDown += (s, e) => OnKeyDown(e);
            Editor.KeyPress += (s, e) => OnKeyPress(e);
            Editor.KeyUp += (s, e) => OnKeyUp(e);
            properties.Changed += ApplyProperties;
            ApplyProperties();
        }

        internal virtual RepositoryItemTextEdit CreateRepositoryItem() => new RepositoryItemTextEdit();
        internal virtual Control CreateEditor() => new TextBox();
        internal virtual object ParseEditorText() => Editor.Text;
        internal virtual void ShowEditValue(object value) { Editor.Text = Convert.ToString(value, CultureInfo.CurrentCulture); }
        protected override Size DefaultSize => new Size(100, 20);

        public RepositoryItemTextEdit Properties => properties;

        public event EventHandler EditValueChanged;

        public virtual object EditValue { get { return editValue; } set { SetEditValue(value, true); } }

        public override string Text
        {
            get { return Editor == null ? base.Text : Editor.Text; }
            set { if (Editor == null) base.Text = value; else Editor.Text = value; }
        }

        public BorderStyles BorderStyle { get { return borderStyle; } set { borderStyle = value; ApplyProperties(); } }

        internal void SetEditValue(object value, bool show)
        {
            if (show)
            {
                showingValue = true;
                try { ShowEditValue(value); } finally { showingValue = false; }
            }
            if (Equals(editValue, value)) return;
            editValue = value;
            OnEditValueChanged(EventArgs.Empty);
        }

        protected virtual void OnEditValueChanged(EventArgs e) { EditValueChanged?.Invoke(this, e); }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Editor.Focus();
        }

        internal virtual void ApplyProperties()
        {
            var box = Editor as TextBox;
            if (box == null) return;
            var style = borderStyle == BorderStyles.Default ? properties.BorderStyle : borderStyle;
            box.BorderStyle = style == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None
                : style == BorderStyles.Simple ? System.Windows.Forms.BorderStyle.FixedSingle : System.Windows.Forms.BorderStyle.Fixed3D;
            box.MaxLength = properties.MaxLength > 0 ? properties.MaxLength : int.MaxValue;
            box.PasswordChar = properties.PasswordChar;
            var buttonEdit = properties as RepositoryItemButtonEdit;
            box.ReadOnly = properties.ReadOnly || (buttonEdit != null && buttonEdit.TextEditStyle != TextEditStyles.Standard);
            box.Visible = buttonEdit == null || buttonEdit.TextEditStyle != TextEditStyles.HideTextEditor;
            var appearance = Enabled ? properties.Appearance : properties.AppearanceDisabled;
            var alignment = appearance.Alignment;
            box.TextAlign = alignment == ContentAlignment.MiddleRight ? HorizontalAlignment.Right
                : alignment == ContentAlignment.MiddleCenter ? HorizontalAlignment.Center : HorizontalAlignment.Left;
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            ApplyProperties();
        }
    }

    public class MemoEdit : TextEdit
    {
        internal override RepositoryItemTextEdit CreateRepositoryItem() => new RepositoryItemMemoEdit();
        internal override Control CreateEditor() => new TextBox { Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
        public new RepositoryItemMemoEdit Properties => (RepositoryItemMemoEdit)base.Properties;
        protected override Size DefaultSize => new Size(100, 96);
    }

    /// <summary>A text editor with buttons on its right; a click raises ButtonClick, also when read-only.</summary>
    public class ButtonEdit : TextEdit
    {
        private static readonly ToolTip Tips = new ToolTip();
        private static readonly Font ButtonFont = new Font(FontFamily.GenericSansSerif, 6.5f);
        private readonly List<Button> buttons = new List<Button>();

        public ButtonEdit()
        {
            Properties.Buttons.Changed += BuildButtons;
        }

        internal override RepositoryItemTextEdit CreateRepositoryItem() => new RepositoryItemButtonEdit();
        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;
        internal virtual bool DrawsButtons => true;

        public event ButtonPressedEventHandler ButtonClick;

        protected virtual void OnButtonClick(ButtonPressedEventArgs e) { ButtonClick?.Invoke(this, e); }

        private void BuildButtons()
        {
            if (!buttons.Select(b => b.Tag).SequenceEqual(Properties.Buttons))
            {
                foreach (Button old in buttons)
                {
                    Controls.Remove(old);
                    old.Dispose();
                }
                buttons.Clear();
                if (!DrawsButtons) return;
                foreach (EditorButton editorButton in Properties.Buttons)
                {
                    EditorButton pressed = editorButton;
                    var button = new Button
                    {
                        Text = editorButton.Kind == ButtonPredefines.Combo ? "▼" : editorButton.Kind == ButtonPredefines.Close ? "×" : "...",
                        Dock = DockStyle.Right, Width = 22, Font = ButtonFont, TabStop = false, Tag = editorButton
                    };
                    button.Click += (s, e) => OnButtonClick(new ButtonPressedEventArgs(pressed));
                    if (!string.IsNullOrEmpty(editorButton.Caption)) Tips.SetToolTip(button, editorButton.Caption);
                    buttons.Add(button);
                    Controls.Add(button);
                }
            }
            foreach (Button button in buttons)
            {
                button.Enabled = ((EditorButton)button.Tag).Enabled;
                button.Visible = ((EditorButton)button.Tag).Visible;
            }
        }
    }

    public class ComboBoxEdit : ButtonEdit
    {
        public ComboBoxEdit()
        {
            Combo.SelectedIndexChanged += (s, e) =>
            {
                SetEditValue(Combo.SelectedItem ?? Combo.Text, false);
                SelectedIndexChanged?.Invoke(this, e);
            };
            Properties.Items.Changed += () =>
            {
                Combo.Items.Clear();
                Combo.Items.AddRange(Properties.Items.ToArray());
            };
        }

        private ComboBox Combo => (ComboBox)Editor;
        internal override RepositoryItemTextEdit CreateRepositoryItem() => new RepositoryItemComboBox();
        internal override Control CreateEditor() => new ComboBox();
        internal override object ParseEditorText() => Combo.SelectedItem ?? Combo.Text;
        internal override bool DrawsButtons => false;
        public new RepositoryItemComboBox Properties => (RepositoryItemComboBox)base.Properties;

        public event EventHandler SelectedIndexChanged;
        public int SelectedIndex { get { return Combo.SelectedIndex; } set { Combo.SelectedIndex = value; } }
        public object SelectedItem { get { return Combo.SelectedItem; } set { Combo.SelectedItem = value; } }

        internal override void ShowEditValue(object value)
        {
            if (value != null && Combo.Items.Contains(value)) Combo.SelectedItem = value;
            else Combo.Text = Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        internal override void ApplyProperties()
        {
            Combo.DropDownStyle = Properties.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            Combo.Enabled = !Properties.ReadOnly;
        }
    }

    /// <summary>A number editor over NumericUpDown; the mask's digit count gives the decimal places.</summary>
    public class SpinEdit : ButtonEdit
    {
        public SpinEdit()
        {
            Spin.ValueChanged += (s, e) => SetEditValue(Spin.Value, false);
            SetEditValue(Spin.Value, false);
        }

        private NumericUpDown Spin => (NumericUpDown)Editor;
        internal override RepositoryItemTextEdit CreateRepositoryItem() => new RepositoryItemSpinEdit();
        internal override Control CreateEditor() => new NumericUpDown();
        internal override object ParseEditorText() => Spin.Value;
        internal override bool DrawsButtons => false;
        public new RepositoryItemSpinEdit Properties => (RepositoryItemSpinEdit)base.Properties;

        public decimal Value
        {
            get { return Spin.Value; }
            set { Spin.Value = Math.Max(Spin.Minimum, Math.Min(Spin.Maximum, value)); }
        }

        public override object EditValue
        {
            get { return base.EditValue; }
            set { Value = Convert.ToDecimal(value ?? 0m, CultureInfo.CurrentCulture); }
        }

        public override string Text
        {
            get { return Editor == null ? base.Text : Spin.Value.ToString(CultureInfo.CurrentCulture); }
            set
            {
                decimal number;
                if (Editor == null) base.Text = value;
                else if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out number)) Value = number;
            }
        }

        internal override void ShowEditValue(object value) { }

        internal override void ApplyProperties()
        {
            bool limited = Properties.MinValue != 0 || Properties.MaxValue != 0;
            Spin.Maximum = limited ? Properties.MaxValue : int.MaxValue;
            Spin.Minimum = limited ? Properties.MinValue : int.MinValue;
            string mask = Properties.Mask.EditMask;
            int places;
            Spin.DecimalPlaces = mask.Length > 1 && char.ToUpperInvariant(mask[0]) == 'N' && int.TryParse(mask.Substring(1), out places) ? Math.Min(places, 10) : 0;
            Spin.ReadOnly = Properties.ReadOnly;
            Spin.Increment = Properties.ReadOnly ? 0 : 1;
        }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit();
            Properties.Changed += () =>
            {
                base.Text = Properties.Caption;
                AutoCheck = !Properties.ReadOnly;
                CheckAlign = Properties.GlyphAlignment == HorzAlignment.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            };
        }

        public RepositoryItemCheckEdit Properties { get; }
        public override string Text { get { return base.Text; } set { if (Properties == null) base.Text = value; else Properties.Caption = value; } }
        public object EditValue { get { return Checked; } set { Checked = Convert.ToBoolean(value, CultureInfo.InvariantCulture); } }
    }

    /// <summary>Radio buttons, one per item, the chosen item's value in EditValue.</summary>
    public class RadioGroup : Panel
    {
        private object editValue;
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };

        public RadioGroup()
        {
            Controls.Add(panel);
            Properties = new RepositoryItemRadioGroup();
            Properties.Items.Changed += Build;
            Properties.Changed += () =>
            {
                Properties.Appearance.ApplyTo(panel);
                BorderStyle = Properties.BorderStyle == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.Fixed3D;
            };
        }

        public RepositoryItemRadioGroup Properties { get; }
        public event EventHandler SelectedIndexChanged;

        public object EditValue
        {
            get { return editValue; }
            set { editValue = value; SelectedIndex = Properties.Items.ToList().FindIndex(i => Equals(i.Value, value)); }
        }

        public int SelectedIndex
        {
            get { return panel.Controls.Cast<RadioButton>().ToList().FindIndex(b => b.Checked); }
            set
            {
                for (int i = 0; i < panel.Controls.Count; i++) ((RadioButton)panel.Controls[i]).Checked = i == value;
            }
        }

        private void Build()
        {
            panel.Controls.Clear();
            for (int i = 0; i < Properties.Items.Count; i++)
            {
                RadioGroupItem item = Properties.Items[i];
                var button = new RadioButton { Text = item.Description, AutoSize = true, Checked = Equals(item.Value, editValue) };
                button.CheckedChanged += (s, e) =>
                {
                    if (!button.Checked) return;
                    editValue = item.Value;
                    SelectedIndexChanged?.Invoke(this, e);
                };
                panel.Controls.Add(button);
            }
        }
    }

    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
            Appearance.Changed += () => Appearance.ApplyTo(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class SimpleButton : Button
    {
        private static readonly ToolTip Tips = new ToolTip();
        private string toolTip;
        public string ToolTip { get { return toolTip; } set { toolTip = value; Tips.SetToolTip(this, value); } }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public PanelControl()
        {
            base.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Appearance.Changed += () => Appearance.ApplyTo(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public new BorderStyles BorderStyle
        {
            // Only NoBorder survives a round trip in this stub: Simple, Style3D and Default all
            // become FixedSingle, so they read back as Default. DevExpress returns the value that
            // was set.
            get { return base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Default; }
            set { base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public enum SplitPanelVisibility { Both, Panel1, Panel2 }

    public class SplitGroupPanel : Panel
    {
        /// <summary>Kept only: the splitter is placed by SplitterPosition.</summary>
        public int MinSize { get; set; }
    }

    /// <summary>Two panels with a splitter: over SplitContainer, each panel filled by a SplitGroupPanel.</summary>
    public class SplitContainerControl : SplitContainer, ISupportInitialize
    {
        public SplitContainerControl()
        {
            base.Panel1.Controls.Add(Panel1);
            base.Panel2.Controls.Add(Panel2);
        }

        public new SplitGroupPanel Panel1 { get; } = new SplitGroupPanel { Dock = DockStyle.Fill };
        public new SplitGroupPanel Panel2 { get; } = new SplitGroupPanel { Dock = DockStyle.Fill };

        /// <summary>True puts the panels side by side, false one above the other.</summary>
        public bool Horizontal
        {
            get { return Orientation == Orientation.Vertical; }
            set { Orientation = value ? Orientation.Vertical : Orientation.Horizontal; }
        }

        public int SplitterPosition { get { return SplitterDistance; } set { SplitterDistance = value; } }

        public SplitPanelVisibility PanelVisibility
        {
            get { return Panel2Collapsed ? SplitPanelVisibility.Panel1 : Panel1Collapsed ? SplitPanelVisibility.Panel2 : SplitPanelVisibility.Both; }
            set { Panel1Collapsed = value == SplitPanelVisibility.Panel2; Panel2Collapsed = value == SplitPanelVisibility.Panel1; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
