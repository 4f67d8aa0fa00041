namespace CYLEZO.Client.GridUtils
{
    using System;
    using GeneralUseLibrary;

    /// <summary>
    /// Shows an enum value in a grid column as its description (EnumDescriptionAttribute).
    /// </summary>
    public class EnumDataFormatter : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            return this;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            var value = arg as Enum;
            return value != null ? value.GetEnumDescription() : Convert.ToString(arg);
        }
    }
}
