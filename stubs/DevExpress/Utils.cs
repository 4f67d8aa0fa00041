// Stands in for DevExpress (DevExpress.Utils, .Data, .LookAndFeel, .Skins): shared appearance,
// format and enum types of the suite, built on System.Windows.Forms and System.Drawing.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum FormatType { None, Numeric, DateTime, Custom }
    public enum DefaultBoolean { True, False, Default }

    /// <summary>Mouse arguments that the grid passes to its DoubleClick handlers.</summary>
    public class DXMouseEventArgs : MouseEventArgs
    {
        public DXMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta) : base(button, clicks, x, y, delta) { }
    }

    public class TextOptions
    {
        private readonly AppearanceObject owner;
        private HorzAlignment hAlignment;
        internal TextOptions(AppearanceObject owner) { this.owner = owner; }
        public HorzAlignment HAlignment { get { return hAlignment; } set { hAlignment = value; owner.Raise(); } }
    }

    public class AppearanceOptions
    {
        private readonly AppearanceObject owner;
        private bool useFont, useForeColor, useBackColor, useTextOptions;
        internal AppearanceOptions(AppearanceObject owner) { this.owner = owner; }
        public bool UseFont { get { return useFont; } set { useFont = value; owner.Raise(); } }
        public bool UseForeColor { get { return useForeColor; } set { useForeColor = value; owner.Raise(); } }
        public bool UseBackColor { get { return useBackColor; } set { useBackColor = value; owner.Raise(); } }
        public bool UseTextOptions { get { return useTextOptions; } set { useTextOptions = value; owner.Raise(); } }
    }

    /// <summary>
    /// Colours, font and alignment of a visual element. Setting a colour or the font also turns on
    /// its Use flag; owners apply the values whenever they change.
    /// </summary>
    public class AppearanceObject
    {
        private Color foreColor, backColor;
        private Font font = Control.DefaultFont;
        internal event Action Changed;

        public AppearanceObject()
        {
            Options = new AppearanceOptions(this);
            TextOptions = new TextOptions(this);
        }

        public AppearanceOptions Options { get; }
        public TextOptions TextOptions { get; }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; Options.UseForeColor = true; } }
        public Color BackColor { get { return backColor; } set { backColor = value; Options.UseBackColor = true; } }
        public Font Font { get { return font; } set { font = value ?? Control.DefaultFont; Options.UseFont = true; } }

        internal void Raise() { Changed?.Invoke(); }

        internal void ApplyTo(Control control)
        {
            if (Options.UseFont) control.Font = Font;
            if (Options.UseForeColor) control.ForeColor = ForeColor;
            if (Options.UseBackColor) control.BackColor = BackColor;
        }

        internal ContentAlignment? Alignment
        {
            get
            {
                if (!Options.UseTextOptions) return null;
                switch (TextOptions.HAlignment)
                {
                    case HorzAlignment.Center: return ContentAlignment.MiddleCenter;
                    case HorzAlignment.Far: return ContentAlignment.MiddleRight;
                    case HorzAlignment.Near: return ContentAlignment.MiddleLeft;
                    default: return null;
                }
            }
        }
    }

    /// <summary>How a value is turned into display text: a format string, or a custom formatter.</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = string.Empty;
        public IFormatProvider Format { get; set; }

        internal string GetDisplayText(object value)
        {
            if (value == null || value == DBNull.Value) return string.Empty;
            var formatter = Format?.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter;
            if (formatter != null) return formatter.Format(FormatString, value, Format);
            if (FormatType != FormatType.None && !string.IsNullOrEmpty(FormatString) && value is IFormattable formattable)
                return formattable.ToString(FormatString, Format);
            return Convert.ToString(value);
        }
    }
}

namespace DevExpress.Utils.Menu
{
    /// <summary>A component that gives controls their menus (the bar manager).</summary>
    public interface IDXMenuManager { }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
}

namespace DevExpress.Data.Helpers
{
    public static class ServerModeCore
    {
        /// <summary>The stand-in's find filter ignores case for every source, so this is only kept.</summary>
        public static bool DefaultForceCaseInsensitiveForAnySource { get; set; }
    }
}

namespace DevExpress.LookAndFeel
{
    /// <summary>The stand-in draws plain WinForms controls; the skin name is kept for who reads it.</summary>
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();
        public string SkinName { get; set; } = string.Empty;
    }

    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel() { }
        public DefaultLookAndFeel(IContainer container) { container?.Add(this); }
        public UserLookAndFeel LookAndFeel => UserLookAndFeel.Default;
    }
}

namespace DevExpress.Skins
{
    public class Skin
    {
        /// <summary>Skin colours by element name, answered from the system colours of that name.</summary>
        public SkinColors Colors { get; } = new SkinColors();
    }

    public class SkinColors
    {
        public Color this[string name] => Color.FromName(name).IsSystemColor ? Color.FromName(name) : SystemColors.Control;
    }

    public static class CommonSkins
    {
        public static Skin GetSkin(DevExpress.LookAndFeel.UserLookAndFeel lookAndFeel) => new Skin();
    }
}

// Namespaces that the code names in using directives only.
namespace DevExpress.Data.Filtering { internal static class Namespace { } }
namespace DevExpress.Data.Filtering.Helpers { internal static class Namespace { } }
namespace DevExpress.Data.Find { internal static class Namespace { } }
namespace DevExpress.Data.Linq { internal static class Namespace { } }
namespace DevExpress.Data.Linq.Helpers { internal static class Namespace { } }
namespace DevExpress.XtraNavBar { internal static class Namespace { } }
namespace DevExpress.XtraEditors.DXErrorProvider { internal static class Namespace { } }
namespace DevExpress.XtraEditors.Filtering { internal static class Namespace { } }
namespace DevExpress.XtraGrid.Filter { internal static class Namespace { } }
