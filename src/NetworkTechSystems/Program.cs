/*
 * Starts the Windows Forms message loop on an STA thread, showing the main window.
 */
using System;
using System.Windows.Forms;

using NetworkTechSystems.Forms;

namespace NetworkTechSystems
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new fMain());
        }
    }
}
