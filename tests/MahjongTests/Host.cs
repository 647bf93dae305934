using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DXGameBase;
using Mahjong;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The mahjong as its Program starts it: a DXForm over a MahjongInterface, ticked by hand, run from a folder beside a
/// fresh copy of MahjongFiles (the program writes its settings and tables there).
/// </summary>
public class Host : IDisposable
{
    public static readonly string s_root = Path.Combine(Path.GetTempPath(), "mahjongtests" + System.Diagnostics.Process.GetCurrentProcess().Id);
    public static readonly string s_data = Path.Combine(s_root, "MahjongFiles");
    public static readonly string s_title = Path.Combine(s_data, "Titles", "Classic");

    public MahjongInterface m_game;
    public DXForm m_form;

    /// <summary>
    /// Copies the data; _prepare may add files before the program starts.
    /// </summary>
    public Host(Action _prepare = null)
    {
        string source = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(source, "MahjongFiles")))
            source = Path.GetDirectoryName(source.TrimEnd(Path.DirectorySeparatorChar));
        source = Path.Combine(source, "MahjongFiles");
        if (Directory.Exists(s_root))
            Directory.Delete(s_root, true);
        foreach (string f in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(s_data, f.Substring(source.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(f, copy);
        }
        if (_prepare != null)
            _prepare();
        Directory.CreateDirectory(Path.Combine(s_root, "run"));
        Directory.SetCurrentDirectory(Path.Combine(s_root, "run"));

        DXGameBase.Debug.s_debug = false;
        m_game = new MahjongInterface();
        m_form = new DXForm(m_game);
        m_form.Show();
        m_form.Bounds = new Rectangle(0, 0, 1280, 1024);
        m_form.InitializeGraphics();
        while (m_game.m_uiLoading != null)
            Tick(10);
    }

    public GameMahjong Board { get { return (GameMahjong)typeof(MahjongInterface).GetField("mahjong", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_game); } }

    /// <summary>
    /// _count timer ticks, the last one with its frame.
    /// </summary>
    public void Tick(int _count)
    {
        for (int i = 1; i < _count; i++)
            m_game.Timer();
        m_form.Tick();
    }

    public void Click(int _x, int _y, MouseButtons _button = MouseButtons.Left)
    {
        MouseEventArgs e = new MouseEventArgs(_button, 1, _x, _y, 0);
        m_game.MouseDown(m_form, e);
        m_game.MouseUp(m_form, e);
        Tick(1);
    }

    /// <summary>
    /// Clicks the middle of a control; bg screens have theirs in 1280x1024 too, only control 0 is in 1024x768.
    /// </summary>
    public void Click(UInterface _ui, string _id)
    {
        Rectangle r = _ui.GetControlPos(_id);
        Assert.False(r.IsEmpty, "no control " + _id);
        Click(r.X + r.Width / 2, r.Y + r.Height / 2);
    }

    /// <summary>
    /// Clicks a tile _dx from its left edge, by default in its middle.
    /// </summary>
    public void Click(Piece _p, int _dx = -1)
    {
        Click(_p.m_onscreen.X + Piece.m_realDeplX + (_dx < 0 ? Piece.s_w / 2 : _dx), _p.m_onscreen.Y + Piece.m_realDeplY + Piece.s_h / 2);
    }

    /// <summary>
    /// Logs in as _user (typed), unless null, and starts the layout whose button on title page _page reads _layout.
    /// </summary>
    public void Start(string _user, string _layout, int _page = 0)
    {
        if (_user != null)
        {
            foreach (char c in _user)
                Key((Keys)char.ToUpper(c));
            Click(m_game.m_uiUserName, "ok_username");
        }
        foreach (ControlText c in m_game.m_uiTitles[_page].m_controls)
        {
            if (c.m_text == _layout)
            {
                Click(m_game.m_uiTitles[_page], c.m_controlID);
                Tick(UInterface.s_uiThreshold);
                return;
            }
        }
        Assert.Fail("no layout " + _layout);
    }

    public void Key(Keys _key)
    {
        Message msg = Message.Create(m_form.Handle, 0x100, IntPtr.Zero, IntPtr.Zero);
        m_game.ProcessCmdKey(ref msg, _key);
    }

    /// <summary>
    /// A row of four with a tile on each end pair: only the two on top are free at the start.
    /// </summary>
    public static void AddRowLayout()
    {
        File.WriteAllText(Path.Combine(s_title, "row.lay"), "0 0 0\n2 0 0\n4 0 0\n6 0 0\n1 0 1\n5 0 1\n");
        File.Copy(Path.Combine(s_title, "pyramid.thb"), Path.Combine(s_title, "row.thb"));
    }

    /// <summary>
    /// Profiles "user", then "alice" with the given colour and pattern: alice was the last user.
    /// </summary>
    public static void AddUsers(int _colour, int _pattern)
    {
        File.WriteAllText(Path.Combine(s_data, "settings.txt"), "On On On On On Easy - - 0 0 0 0 50 50 user\nOn On On On On Easy - - 0 " + _colour + " " + _pattern + " 0 50 50 alice\n");
    }

    public void Dispose()
    {
        m_form.Close();
        m_form.Dispose();
    }
}
