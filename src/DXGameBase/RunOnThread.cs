using System;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DXGameBase
{
    /// <summary>
    /// This class is used to run an EXE.
    /// </summary>
    public class RunOnThread
    {
        private string m_command;
        // The thread that starts the exe.
        private Thread thread;

        public RunOnThread(string _command)
        {
            // The command is stored before Run so the new thread never reads an unset value.
            m_command = _command;
            Run();
        }

        // This is the thread function.
        private void StartProcess()
        {
            // Any failure to start the process, such as a missing file, is swallowed, so the
            // caller is never told.
            try
            {
                // Start the application
                Process proc = new Process();

                proc.StartInfo.FileName = m_command;

                // Mono cannot open an address by itself: the desktop's opener is started with it.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    proc.StartInfo.FileName = "xdg-open";
                    proc.StartInfo.Arguments = "\"" + m_command + "\"";
                }
                proc.Start();
                proc.Dispose();
            }
            catch { }
        }

        private void Run()
        {
            // Starting on a separate thread keeps the constructor from blocking the caller while
            // the process launches.
            thread = new Thread(new ThreadStart(this.StartProcess));
            thread.Start();
        }
    }
}
