/*
 * Attaches a display text to enum members and reads it back by reflection, either directly or
 * through the GetEnumDescription extension. For example, ModeModification.Delete yields
 * "Видалення".
 */
using System;
using System.Reflection;


namespace CYLEZO.GeneralUseLibrary
{
    public class EnumDescriptionAttribute : Attribute
    {
        readonly string mStrDescription;

        public EnumDescriptionAttribute(string strEnumDescription)
        {
            mStrDescription = strEnumDescription;
        }

        public static string GetEnumDescription(Enum enumObj)
        {
            // The value is looked up through its member name. For a value no member defines,
            // ToString gives digits, GetField returns null and the next line throws.
            FieldInfo fieldInfo = enumObj.GetType()
                .GetField(enumObj.ToString());
            
            object[] objArrAttr
                = fieldInfo.GetCustomAttributes(false);
            
            if (objArrAttr.Length == 0)
                return string.Empty;

            // Only the first attribute is examined; if it is some other attribute type, the result
            // is an empty string.
            EnumDescriptionAttribute theAttribute 
                = objArrAttr[0] as EnumDescriptionAttribute;

            return theAttribute != null ? theAttribute.mStrDescription : string.Empty;
        }
    }
}

namespace CYLEZO.GeneralUseLibrary
{
    public static class EnumDescriptionExtensions
    {
        /// <summary>
        /// Форма розширення для EnumDescriptionAttribute.GetEnumDescription.
        /// </summary>
        public static string GetEnumDescription(this System.Enum enumObj)
        {
            return EnumDescriptionAttribute.GetEnumDescription(enumObj);
        }
    }
}
