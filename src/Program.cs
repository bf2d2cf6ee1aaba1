/*
 * Starts the application: enables visual styles, keeps GDI text rendering as default, and runs
 * Form1 as the main window.
 */
using System;
using System.Windows.Forms;

namespace HB201
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
