/*
 * Runs FormMain as the application's main window on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;
using Skyline.Upgrade.Ui;

namespace Skyline.Upgrade
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FormMain());
        }
    }
}
