/*
 * Wraps a DevExpress BarShortcut and sets the text shown beside a menu item for its key
 * combination.
 */
namespace UserIUtils.GridContextMenu
{
    using System.Windows.Forms;
    using DevExpress.XtraBars;


    /// <summary>
    ///  Short key comb
    /// </summary>
    public sealed class ContextBarShortCut : BarShortcut
    {
        /// <summary>
        ///  Short key comb
        /// </summary>
        public ContextBarShortCut(Keys keys, bool displayedShortKeys = true)
            : base(keys)
        {
            // When displayedShortKeys is false, DisplayString is left at whatever the base
            // constructor set.
            if (!displayedShortKeys)
                return;
            switch (keys)
            {
                case Keys.NumPad6 | Keys.F17:
                    {
                        DisplayString = "Ctrl+F";
                        break;
                    }
                case Keys.NumPad3 | Keys.F17:
                    {
                        DisplayString = "Ctrl+C";
                        break;
                    }
                default:
                    // Any other combination shows the Keys enum's own text form.
                    DisplayString = keys.ToString();
                    break;
            }
        }
    }
}
