using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Transport.Tests
{
    /// <summary>
    /// Answers the message boxes that GUI test bodies (run by UserIUtils.Tests' Ui.Run) open.
    /// </summary>
    internal static class Dialogs
    {
        /// <summary>
        /// Does the action, answering each modal dialog it opens; gives the texts the dialogs showed.
        /// </summary>
        public static List<string> Answering(Action action, DialogResult answer)
        {
            var shown = new List<string>();
            var handled = new HashSet<Form>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && handled.Add(f)).ToList())
                    {
                        shown.Add(dialog.Text + ": " + string.Join(" ", Labels(dialog)));
                        dialog.DialogResult = answer;
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        private static IEnumerable<string> Labels(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => c is Label ? new[] { c.Text } : Labels(c));
        }

        /// <summary>A control of the form, by its field name.</summary>
        public static T Get<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }
    }
}
