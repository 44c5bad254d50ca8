/*
 * Starts the program: sets visual styles and GDI text rendering, then runs the Konfigurator window
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created; WinForms throws
            // InvalidOperationException otherwise.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Konfigurator());
        }
    }
}
