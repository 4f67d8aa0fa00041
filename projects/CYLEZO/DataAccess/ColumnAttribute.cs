/*
 * Defines an attribute that carries one integer length value.
 */
using System;

namespace CYLEZO.DataAccess
{
    public class ColumnAttribute : Attribute
    {
        #region Properties

        int length;
        /// <summary>
        /// Set as a named argument when applied; reads 0 if omitted.
        /// </summary>
        public int Length
        {
            get { return length; }
            set { length = value; }
        }

        #endregion
    }
}
