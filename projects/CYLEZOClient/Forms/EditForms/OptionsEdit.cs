/*
 * Edits the client options loaded from ClientOptions.LoadConfig: a style name in a text box and
 * one colour per transport status, each picked on its own button. InitializeComponent finds the
 * Color properties of ClientOptions by reflection and maps each one to its button. On closing, the
 * handler writes the button colours back through those same PropertyInfo objects and then saves. A
 * failed save shows the error and keeps the form open. A successful save makes the style name the
 * default skin and repaints the open lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;

namespace CYLEZO.Client.Forms.EditForms
{
    /// <summary>
    /// Клієнтські налаштування (ClientOptions.xml): стиль оформлення і кольори рядків документів
    /// за транспортним статусом. Після збереження відкриті реєстри перефарбовуються.
    /// </summary>
    public class OptionsEdit : BaseDialogForm
    {
        private readonly ClientOptions clientOptions = ClientOptions.LoadConfig();
        private readonly Dictionary<PropertyInfo, SimpleButton> colorButtons = new Dictionary<PropertyInfo, SimpleButton>();
        private TextEdit teStyleName;

        public OptionsEdit()
        {
            // Field initializers run before this body, so clientOptions is already loaded when
            // InitializeComponent reads the starting button colours from it.
            InitializeComponent();
            teStyleName.Text = clientOptions.StyleName;
            FormClosing += OptionsEditFormClosing;
        }

        private void OptionsEditFormClosing(object sender, FormClosingEventArgs e)
        {
            // If another handler has already cancelled the close, or closeWithoutSave is set, the
            // options file is left untouched.
            if (e.Cancel || closeWithoutSave)
                return;
            clientOptions.StyleName = teStyleName.Text;
            foreach (var colorButton in colorButtons)
                colorButton.Key.SetValue(clientOptions, colorButton.Value.BackColor, null);
            try
            {
                clientOptions.SaveConfig();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(this, ex.Message, "Збереження налаштувань", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Cancelling keeps the dialog open with its edits, and the skin and the open grids
                // are changed only after a save that succeeds.
                e.Cancel = true;
                return;
            }
            UserLookAndFeel.Default.SkinName = clientOptions.StyleName;
            RefreshOpenGrids();
        }

        /// <summary>
        /// Kept apart: Mono builds ClientAplicationConstant, which needs the server's provider
        /// parameters, as soon as a method that uses it is compiled.
        /// </summary>
        private void RefreshOpenGrids()
        {
            ClientAplicationConstant.ListFormsForRefresh?.RefreshClientOptions(clientOptions);
        }

        private void ColorButtonClick(object sender, EventArgs e)
        {
            var button = (SimpleButton)sender;
            using (var dialog = new ColorDialog { Color = button.BackColor })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    button.BackColor = dialog.Color;
        }

        /// <summary>
        /// Each Color property's name must be a TransportStatus member, or Enum.Parse throws while
        /// the form is built. Rows start at 70 and step by 28, so four colours give a client height
        /// of 70 + 4·28 + 56 = 238.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Controls.Add(new LabelControl { Text = "Стиль оформлення", Location = new Point(12, 15), Size = new Size(200, 18) });
            teStyleName = new TextEdit { Location = new Point(220, 12), Size = new Size(150, 22), Name = "teStyleName" };
            Controls.Add(teStyleName);
            Controls.Add(new LabelControl { Text = "Кольори транспортних статусів:", Location = new Point(12, 45), Size = new Size(358, 18) });
            // One colour per transport status that ClientOptions keeps a colour for, named by the
            // status's description.
            int top = 70;
            foreach (var property in typeof(ClientOptions).GetProperties().Where(p => p.PropertyType == typeof(Color)))
            {
                var status = (TransportStatus)Enum.Parse(typeof(TransportStatus), property.Name);
                Controls.Add(new LabelControl { Text = status.GetEnumDescription(), Location = new Point(24, top + 4), Size = new Size(190, 18) });
                var button = new SimpleButton { Location = new Point(220, top), Size = new Size(150, 23), Name = "btn" + property.Name, BackColor = (Color)property.GetValue(clientOptions, null) };
                button.Click += ColorButtonClick;
                colorButtons.Add(property, button);
                Controls.Add(button);
                top += 28;
            }
            ClientSize = new Size(384, top + 56);
            Name = "OptionsEdit";
            Text = "Клієнтські налаштування";
            ResumeLayout(false);
        }
    }
}
