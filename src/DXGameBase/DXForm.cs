using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace DXGameBase
{
    /// <summary>
    /// The borderless window that hosts a game: it makes the device, calls Timer and draws a frame
    /// every 1000/30 ms, forwards the mouse and the keys, and acts on the window states the game
    /// asks for.
    /// </summary>
    public class DXForm : Form
    {
        private GameInterface m_game;
        private Device m_device;
        private Sprite m_sprite;
        private Timer m_timer = new Timer();

        public DXForm(GameInterface _game)
        {
            m_game = _game;
            Text = Application.ProductName;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.Bounds;
            m_timer.Interval = 1000 / 30;
            m_timer.Tick += delegate { Tick(); };
        }

        public bool InitializeGraphics()
        {
            m_device = new Device(this);
            m_sprite = new Sprite(m_device);

            // Initialize derives every scale from the size, so the size comes first.
            m_game.SetSize(ClientSize.Width, ClientSize.Height);
            m_game.Initialize(m_device);
            m_timer.Start();
            return true;
        }

        public void Tick()
        {
            if (m_game.IsMinimized())
            {
                m_game.SetMinimized(false);
                WindowState = FormWindowState.Minimized;
                m_game.Minimize();
            }
            if (m_game.IsMaximized())
            {
                m_game.SetMaximized(false);
                Bounds = Screen.PrimaryScreen.Bounds;
            }
            if (m_game.IsRestored())
            {
                m_game.SetRestored(false);
                ClientSize = new Size(1024, 768);
                Location = new Point((Screen.PrimaryScreen.Bounds.Width - Width) / 2, (Screen.PrimaryScreen.Bounds.Height - Height) / 2);
            }
            if (m_game.IsClosed())
            {
                Close();
                return;
            }

            m_game.Timer();
            Cursor = m_game.GetCursor();

            m_device.Clear(Color.Black);
            m_game.Draw(m_sprite);
            m_device.Present();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (m_device == null)
                return;

            // Minimized by other means, the game is told as by its own button.
            if (WindowState == FormWindowState.Minimized)
            {
                m_game.Minimize();
            }
            else
            {
                m_game.SetSize(ClientSize.Width, ClientSize.Height);
                m_game.Scale();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            m_game.MouseDown(this, e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            m_game.MouseUp(this, e);
        }

        /// <summary>
        /// The game reports a title-bar drag as an offset in GetWindowPos; the window is moved by
        /// it and the offset taken back.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            m_game.MouseMove(this, e);

            Rectangle offset = m_game.GetWindowPos();
            if (offset.X != 0 || offset.Y != 0)
            {
                Location = new Point(Location.X + offset.X, Location.Y + offset.Y);
                m_game.SetWindowPos(Rectangle.Empty);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            m_game.SetCursorIn(true);
            if (m_game.GetCustomCursor())
                Cursor.Hide();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            m_game.SetCursorIn(false);
            if (m_game.GetCustomCursor())
                Cursor.Show();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            m_game.ProcessCmdKey(ref msg, keyData);
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Close saves the settings, whichever way the window was closed.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_timer.Stop();
            m_game.Close();
            base.OnFormClosed(e);
        }
    }
}
