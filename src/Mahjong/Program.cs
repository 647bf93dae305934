/*
 * Lets only one copy run: if more than one process of that name exists, it shows a message and
 * stops. Otherwise it builds the interface and the DXForm around it, makes the device, and runs
 * the message loop until the form closes.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using DXGameBase;

namespace Mahjong
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The count includes this process when it runs under that name, so more than one means
            // another copy is running.
            if (Process.GetProcessesByName("BrasatorMahjong").Length > 1)
            {
                MessageBox.Show("An instance of this program is already running!");
                return;
            }

            try
            {
                MahjongInterface game = new MahjongInterface();

                using (DXForm frmMain = new DXForm(game))
                {
                    frmMain.Show();
                    frmMain.InitializeGraphics();
                    Application.Run(frmMain);
                }

                Application.Exit();
            }
            catch (Exception e)
            {
                // An exception from setup or from the message loop ends up here and ends the
                // program.
                MessageBox.Show("Error creating DX " + e.Message);
                Application.Exit();
            }
        }
    }
}
