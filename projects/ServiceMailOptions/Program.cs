using System;
using System.Windows.Forms;

namespace ServiceMailOptions
{
    static class Program
    {
        /// <summary>
        /// Головна точка входу для програми: форма налаштувань поштового сервісу.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FMailOptions());
        }
    }
}
