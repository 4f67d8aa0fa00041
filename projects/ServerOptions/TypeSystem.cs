/*
 * Exposes one static OnLine flag shared process-wide; instances hold no state.
 */
using System.Windows.Forms;

namespace ServerOptions
{
    public class TypeSystem
    {
        public TypeSystem()
        { }

        /// <summary>
        /// Public and static, so every caller shares this one value, which starts false.
        /// </summary>
        public static bool OnLine = false;
    }
}
