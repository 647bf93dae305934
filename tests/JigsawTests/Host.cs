using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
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
    public static readonly string s_run = Path.Combine(s_root, "run");
    public static readonly string s_userFolder = Path.Combine(s_root, "user", "CuteJigsawPuzzle", "JigsawFiles");
    public static readonly string s_desktop = Path.Combine(s_root, "desktop");
    static readonly string s_opened = Path.Combine(s_root, "opened.txt");
    static readonly string s_data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JigsawFiles");

    public JigsawInterface m_game;
    public DXForm m_form;

    static Host()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(s_root, "user"));
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", s_desktop);
        // The desktop's opener (xdg-open) hands addresses to $BROWSER: here a script that writes them down.
        Environment.SetEnvironmentVariable("BROWSER", "sh " + Path.Combine(s_root, "opener.sh"));
    }

    /// <summary>
    /// A fresh run folder holding a copy of the data, and an empty per-user folder.
    /// </summary>
    public static void Prepare()
    {
        if (Directory.Exists(s_root))
            Directory.Delete(s_root, true);
        foreach (string f in Directory.GetFiles(s_data, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(s_run, "JigsawFiles", f.Substring(s_data.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(f, copy);
        }
        Directory.CreateDirectory(s_userFolder);
        File.WriteAllText(Path.Combine(s_root, "opener.sh"), "echo \"$1\" >> '" + s_opened + "'\n");
    }

    /// <summary>
    /// The first address opened since Prepare that holds _part; addresses are opened on other threads.
    /// </summary>
    public static string Opened(string _part)
    {
        for (int i = 0; i < 100; i++)
        {
            if (File.Exists(s_opened))
                foreach (string line in File.ReadAllLines(s_opened))
                    if (line.Contains(_part))
                        return line;
            System.Threading.Thread.Sleep(100);
        }
        throw new Exception("nothing opened with " + _part);
    }

    /// <summary>
    /// Starts the program; with _prepared the folders are kept as they are (the last run's settings or a test's set-up).
    /// </summary>
    public Host(bool _prepared = false)
    {
        if (!_prepared)
            Prepare();
        Directory.SetCurrentDirectory(s_run);

        // A new process starts the board's statics from their first values.
        typeof(GameJigsaw).GetField("s_snapDistance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 10);
        GameJigsaw.m_paused = GameJigsaw.m_grayed = false;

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

    /// <summary>
    /// The loose pieces and groups on the board, last drawn on top.
    /// </summary>
    public List<Piece> Pieces { get { return Get<List<Piece>>(Board, "m_pieces"); } }

    public static T Get<T>(object _o, string _field)
    {
        return (T)_o.GetType().GetField(_field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(_o);
    }

    public void Tick(int _count)
    {
        for (int i = 0; i < _count && !m_form.IsDisposed; i++)
            m_form.Tick();
    }

    /// <summary>
    /// Mouse events in client pixels, through the form's own handlers as Windows Forms calls them.
    /// </summary>
    void Mouse(string _handler, MouseButtons _button, float _x, float _y)
    {
        typeof(Control).GetMethod(_handler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(m_form, new object[] { new MouseEventArgs(_button, 1, (int)_x, (int)_y, 0) });
    }

    public void Down(float _x, float _y, MouseButtons _button = MouseButtons.Left)
    {
        Mouse("OnMouseDown", _button, _x, _y);
    }

    public void Up(float _x, float _y, MouseButtons _button = MouseButtons.Left)
    {
        Mouse("OnMouseUp", _button, _x, _y);
    }

    public void Move(float _x, float _y, MouseButtons _button = MouseButtons.None)
    {
        Mouse("OnMouseMove", _button, _x, _y);
    }

    /// <summary>
    /// Presses at one point, drags with the left button to another and lets go there.
    /// </summary>
    public void Drag(int _x0, int _y0, int _x1, int _y1)
    {
        Down(_x0, _y0);
        Move(_x1, _y1, MouseButtons.Left);
        Tick(1);
        Move(_x1, _y1, MouseButtons.Left);
        Up(_x1, _y1);
        Tick(1);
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

    /// <summary>
    /// Confirms the profile screen with the name already in the box, into the browser.
    /// </summary>
    public void Enter()
    {
        Key(Keys.Return);
        Tick(UInterface.s_uiThreshold + 2);
    }

    /// <summary>
    /// The browser page and id of the puzzle whose folder is _folder (e.g. "halves.img").
    /// </summary>
    public int Find(string _folder, out string _id)
    {
        for (int i = 0; i < JigsawInterface.NR_MAX_INTERFACES; i++)
            foreach (ControlText c in m_game.m_uiTitles[i].m_controls)
                if (c.m_controlID.StartsWith("puzzlebutton") && c.m_text == _folder)
                {
                    _id = c.m_controlID;
                    return i;
                }
        throw new Exception("no puzzle " + _folder);
    }

    /// <summary>
    /// Shows the puzzle's title page, clicks its thumbnail and lets the pieces fly out.
    /// </summary>
    public void Start(string _folder)
    {
        string id;
        int page = Find(_folder, out id);
        if (!m_game.m_uiTitles[page].m_visible)
            Click(m_game.m_uiImageManager, "title" + (page + 1));
        Click(m_game.m_uiTitles[page], id);
        Tick(25);
    }

    /// <summary>
    /// Opens the menu and clicks one of its controls.
    /// </summary>
    public void Menu(string _id)
    {
        Click(m_game.m_uiGame, "menudown");
        Tick(UInterface.s_uiThreshold + 2);
        Click(m_game.m_uiMenu, _id, true);
    }

    public void Dispose()
    {
        if (!m_form.IsDisposed)
            m_form.Close();
        m_form.Dispose();
    }
}
