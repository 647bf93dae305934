/*
 * Starts the jigsaw game: if more than one process has the given name it shows a message and
 * stops, otherwise it gives the game interface to a DirectX form, sets up graphics and runs the
 * message loop until the form closes.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.AudioVideoPlayback;
using System.Windows.Forms;
using System.Diagnostics;
using JigsawPuzzle;
using DXGameBase;

namespace Main
{
	static class Program
	{

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			if (Process.GetProcessesByName("CuteJigsawPuzzle").Length > 1)
			{
				MessageBox.Show("An instance of this program is already running!");
				return;
			}

			// Any exception during setup or the run is shown as a message, then the application
			// exits.
			try{
				JigsawInterface game = new JigsawInterface();

				
				using (DXForm frmMain = new DXForm(game))
				{
					frmMain.Show();
					frmMain.InitializeGraphics();
					Application.Run(frmMain);
					frmMain.Refresh();

				}

				Application.Exit();
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show("Error creating DX "+e.Message);
				Application.Exit();
			}

		}
	}
}
