using System;
using System.Windows.Forms;
using CYLEZO.Client.Forms;

namespace CYLEZO.Client
{
    internal static class Program
    {
        /// <summary>
        /// The client's start: the main form connects to the server named by the connection string
        /// CYLEZO.ServerHost in the program's config.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
