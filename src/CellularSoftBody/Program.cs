/*
 * Runs the Windows Forms message loop for the main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace CellularSoftBody
{
    static class Program
    {
        // Entry point: run the main window
        [STAThread]
        static void Main()
        {
            Application.Run(new MainWindow());
        }
    }
}
