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

    public Piece Piece(int _n)
    {
        return Pieces.Find(p => p.m_originalCount == _n);
    }

    public static void Put(Piece _p, int _x, int _y)
    {
        _p.m_onscreen.X = _x;
        _p.m_onscreen.Y = _y;
    }

    /// <summary>
    /// Moves every loose piece to the bottom right corner, out of the way of the pieces a test lays out.
    /// </summary>
    public void Park()
    {
        foreach (Piece p in Pieces)
            Put(p, 1000, 800);
    }

    /// <summary>
    /// Lays _a at (100, 450), _b apart and the other pieces out of the way, then drags _b by its middle to its place
    /// beside _a, off by (_dx, _dy). True if the two joined.
    /// </summary>
    public bool Join(Piece _a, Piece _b, int _dx = 0, int _dy = 0)
    {
        int count = Pieces.Count;
        Park();
        Put(_a, 100, 450);
        Put(_b, 700, 450);
        Tick(1);
        int x = _b.m_onscreen.Width / 2;
        int y = _b.m_onscreen.Height / 2;
        Drag(700 + x, 450 + y, 100 + _b.m_orig.X - _a.m_orig.X + _dx + x, 450 + _b.m_orig.Y - _a.m_orig.Y + _dy + y);
        return Pieces.Count < count;
    }

    /// <summary>
    /// The per-user mirror of a puzzle's file: {user folder}/Titles/{title}/{folder}/{name}{_ext}.
    /// </summary>
    public static string UserFile(string _folder, string _ext)
    {
        string data = Path.Combine(s_run, "JigsawFiles");
        string dir = Directory.GetDirectories(Path.Combine(data, "Titles"), _folder, SearchOption.AllDirectories)[0];
        return Path.Combine(s_userFolder, dir.Substring(data.Length + 1), Path.GetFileNameWithoutExtension(_folder) + _ext);
    }

    /// <summary>
    /// A field of a puzzle's .inf (title, author...).
    /// </summary>
    public static string Inf(string _folder, string _key)
    {
        string dir = Directory.GetDirectories(Path.Combine(s_run, "JigsawFiles", "Titles"), _folder, SearchOption.AllDirectories)[0];
        foreach (string line in File.ReadAllLines(Path.Combine(dir, Path.GetFileNameWithoutExtension(_folder) + ".inf")))
            if (line.StartsWith(_key + " "))
                return line.Substring(_key.Length + 1);
        return null;
    }

    public static T Get<T>(object _o, string _field)
    {
        return (T)_o.GetType().GetField(_field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(_o);
    }

    /// <summary>
    /// The last frame drawn, in client pixels.
    /// </summary>
    public Bitmap Frame { get { return Get<Bitmap>(Get<object>(m_form, "m_device"), "m_backBuffer"); } }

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
        float x = (r.X + r.Width / 2f) * m_game.m_width / (_bg ? 1024f : 1280f);
        float y = (r.Y + r.Height / 2f) * m_game.m_height / (_bg ? 768f : 1024f);
        Down(x, y);
        Up(x, y);
        Tick(1);
    }

    /// <summary>
    /// A key down through the form's ProcessCmdKey.
    /// </summary>
    public void Key(Keys _key)
    {
        Message msg = Message.Create(m_form.Handle, 0x100, IntPtr.Zero, IntPtr.Zero);
        typeof(DXForm).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_form, new object[] { msg, _key });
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
    /// Shows the browser page of the puzzle whose folder is _folder (e.g. "halves.img"); _n is its number there.
    /// </summary>
    public UInterface Page(string _folder, out string _n)
    {
        for (int i = 0; i < JigsawInterface.NR_MAX_INTERFACES; i++)
            foreach (ControlText c in m_game.m_uiTitles[i].m_controls)
                if (c.m_controlID.StartsWith("puzzlebutton") && c.m_text == _folder)
                {
                    _n = c.m_controlID.Substring("puzzlebutton".Length);
                    if (!m_game.m_uiTitles[i].m_visible)
                        Click(m_game.m_uiImageManager, "title" + (i + 1));
                    return m_game.m_uiTitles[i];
                }
        throw new Exception("no puzzle " + _folder);
    }

    /// <summary>
    /// Starts the program, confirms the profile screen's name and opens the puzzle.
    /// </summary>
    public static Host Play(string _folder)
    {
        Host host = new Host();
        host.Enter();
        host.Start(_folder);
        return host;
    }

    /// <summary>
    /// Clicks the puzzle's thumbnail and lets the pieces fly out.
    /// </summary>
    public void Start(string _folder)
    {
        string n;
        Click(Page(_folder, out n), "puzzlebutton" + n);
        Tick(25);
    }

    /// <summary>
    /// Opens the menu, clicks one of its controls and waits for the menu to close (while it closes it still takes clicks).
    /// </summary>
    public void Menu(string _id)
    {
        Click(m_game.m_uiGame, "menudown");
        Click(m_game.m_uiMenu, _id, true);
        Tick(UInterface.s_uiThreshold);
    }

    public void Dispose()
    {
        if (!m_form.IsDisposed)
            m_form.Close();
        m_form.Dispose();
    }
}
