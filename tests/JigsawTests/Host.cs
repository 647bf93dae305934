using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DXGameBase;
using JigsawPuzzle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jigsaw as Program starts it: a DXForm over a JigsawInterface, ticked by hand, with the data in a fresh copy of
/// JigsawFiles and the per-user folder in a temporary directory.
/// </summary>
public class Host : IDisposable
{
    public static readonly string s_root = Path.Combine(Path.GetTempPath(), "jigsawtests" + System.Diagnostics.Process.GetCurrentProcess().Id);
    public static readonly string s_userFolder = Path.Combine(s_root, "user", "CuteJigsawPuzzle", "JigsawFiles");
    static readonly string s_data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JigsawFiles");

    public JigsawInterface m_game;
    public DXForm m_form;

    static Host()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(s_root, "user"));
    }

    /// <summary>
    /// Starts the program; with _keepUserFolder the settings of the last run stay.
    /// </summary>
    public Host(bool _keepUserFolder = false)
    {
        string run = Path.Combine(s_root, "run");
        if (!_keepUserFolder)
        {
            if (Directory.Exists(s_root))
                Directory.Delete(s_root, true);
            foreach (string f in Directory.GetFiles(s_data, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(run, "JigsawFiles", f.Substring(s_data.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(f, copy);
            }
        }
        Directory.SetCurrentDirectory(run);

        m_game = new JigsawInterface();
        m_form = new DXForm(m_game);
        m_form.Show();
        m_form.Bounds = new Rectangle(0, 0, 1276, 1020);
        m_form.InitializeGraphics();
        Tick(1);
        while (m_game.m_uiLoading != null)
            Tick(1);
        Tick(UInterface.s_uiThreshold + 10);
    }

    public GameJigsaw Board { get { return GameJigsaw.s_playPuzzle; } }

    public void Tick(int _count)
    {
        for (int i = 0; i < _count; i++)
            m_form.Tick();
    }

    public void Down(float _x, float _y, MouseButtons _button = MouseButtons.Left)
    {
        m_game.MouseDown(m_form, new MouseEventArgs(_button, 1, (int)_x, (int)_y, 0));
    }

    public void Up(float _x, float _y, MouseButtons _button = MouseButtons.Left)
    {
        m_game.MouseUp(m_form, new MouseEventArgs(_button, 1, (int)_x, (int)_y, 0));
    }

    public void Move(float _x, float _y, MouseButtons _button = MouseButtons.None)
    {
        m_game.MouseMove(m_form, new MouseEventArgs(_button, 0, (int)_x, (int)_y, 0));
    }

    /// <summary>
    /// Clicks the middle of a control; bg screens are laid out in 1024x768, the others in 1280x1024.
    /// </summary>
    public void Click(UInterface _ui, string _id, bool _bg = false)
    {
        Rectangle r = _ui.GetControlPos(_id);
        Assert.False(r.IsEmpty, "no control " + _id);
        float x = (r.X + r.Width / 2f) * (_bg ? 1280f / 1024f : 1);
        float y = (r.Y + r.Height / 2f) * (_bg ? 1024f / 768f : 1);
        Down(x, y);
        Up(x, y);
        Tick(1);
    }

    public void Key(Keys _key)
    {
        Message msg = Message.Create(m_form.Handle, 0x100, IntPtr.Zero, IntPtr.Zero);
        m_game.ProcessCmdKey(ref msg, _key);
        Tick(1);
    }

    public void Dispose()
    {
        m_form.Close();
        m_form.Dispose();
    }
}
