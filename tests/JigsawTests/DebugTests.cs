using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DXGameBase;
using JigsawPuzzle;
using Xunit;

/// <summary>
/// The author's debug keys, on when a folder named C:\Work.svn is in the working folder.
/// </summary>
public class DebugTests
{
    /// <summary>
    /// The program in debug mode, past the profile screen; _setUp may change the data first.
    /// </summary>
    static Host Debug(Action _setUp = null)
    {
        Host.Prepare();
        Directory.CreateDirectory(Path.Combine(Host.s_run, "C:\\Work.svn"));
        if (_setUp != null)
            _setUp();
        Host host = new Host(true);
        host.Enter();
        return host;
    }

    [Fact]
    public void TheCreditsListTheDebugKeys()
    {
        using (Host host = Debug())
        {
            host.Start("halves.img");
            host.Click(host.m_game.m_uiGame, "credits");
            for (int i = 1; i <= 4; i++)
                Assert.True(host.m_game.m_textsManager.IsText(host.m_game.m_uiCredits.GetControlText("helpdebug" + i)));
        }
    }

    static string ThingsFile(string _ext)
    {
        return Path.Combine(Host.s_run, "JigsawFiles", "Titles", "Hidden", "things.img", "things" + _ext);
    }

    [Fact]
    public void HiddenObjectModeListsThePosNamesFindsThemAndEndsOnTheTitlesLastLevel()
    {
        // the twelve pieces carry four names, three each: each of the four is listed once
        using (Host host = Debug(() => File.WriteAllLines(ThingsFile(".pos"), File.ReadAllLines(ThingsFile(".pos")).Select((l, i) => l.Substring(0, l.IndexOf("name=") + 5) + new[] { "apple", "ball", "cat", "duck" }[i % 4]))))
        {
            host.Key(Keys.F6);
            host.Start("things.img");
            // the browser's page takes clicks until it has closed: one on the ball's place below would restart the puzzle
            host.Tick(UInterface.s_uiThreshold);

            string pos = Path.ChangeExtension(Path.Combine("JigsawFiles", host.Board.m_imageFileName.TrimStart('/')), ".pos");
            string[] names = File.ReadAllLines(pos).Select(l => l.Substring(l.IndexOf("name=") + 5)).ToArray();
            ObjectsList list = Host.Get<ObjectsList>(host.Board, "m_objectsList");
            UInterface shown = Host.Get<UInterface>(host.Board, "m_uiHiddenObjects");
            Assert.Equal(4, list.m_objects.Count);
            Assert.Equal(list.m_objects.Count, list.m_objects.Distinct().Count());
            for (int i = 0; i < list.m_objects.Count; i++)
            {
                Assert.Contains(list.m_objects[i], names);
                Assert.Equal(list.m_objects[i], shown.GetControlText("objects" + (i + 1)));
            }

            // the pieces laid apart, a click on each listed one
            List<Piece> pieces = host.Pieces;
            for (int i = 0; i < pieces.Count; i++)
                Host.Put(pieces[i], 20 + i % 5 * 250, 50 + i / 5 * 250);
            host.Tick(1);
            for (int i = 0; i < list.m_objects.Count; i++)
            {
                Piece p = pieces.Find(q => q.m_name == list.m_objects[i]);
                host.Down(p.m_onscreen.X + p.m_onscreen.Width / 2, p.m_onscreen.Y + p.m_onscreen.Height / 2);
                Assert.True(list.m_found[i], list.m_objects[i] + " found");
                host.Up(p.m_onscreen.X, p.m_onscreen.Y);
                host.Tick(41);
                // the found object has flown to the list, where it may cover another: it is put away
                Host.Put(p, -1000, -1000);
            }

            Assert.True(host.Board.m_gameCompleted);
            host.m_game.m_uiBuy.m_counter = 1001;
            host.Tick(1);
            host.Key(Keys.Return);
            host.Tick(UInterface.s_uiThreshold);
            Assert.True(host.m_game.m_uiHallOfFame.m_visible);

            // the title's only puzzle is its last level: closing the hall of fame stays on it
            host.Key(Keys.Return);
            Assert.Equal(0, host.Board.m_levelID);
            Assert.Contains("things", host.Board.m_imageFileName);
        }
    }

    /// <summary>
    /// F7, then the gift file's header: file count, byte total, then a name and a length for each file.
    /// </summary>
    static string[] Gift(Host _host)
    {
        _host.Key(Keys.F7);
        byte[] gift = File.ReadAllBytes(Path.Combine(Host.s_desktop, "CuteJigsawPuzzleGift.exe"));
        byte[] stub = File.ReadAllBytes(Path.Combine("JigsawFiles", "GiftBase.exe"));
        Assert.Equal(stub, gift.Take(stub.Length));

        int length = BitConverter.ToInt32(gift, gift.Length - 4);
        string[] header = Encoding.ASCII.GetString(gift, gift.Length - 4 - length, length).Split('\n');
        int files = int.Parse(header[0]), total = int.Parse(header[1]);
        Assert.Equal(gift.Length - 4 - length, stub.Length + total);
        Assert.Equal(2 * files + 3, header.Length);
        Assert.Equal("GiftBase.exe", header[2]);
        return header;
    }

    [Fact]
    public void F7WritesTheGiftFileToTheDesktop()
    {
        // things.inf names no shape: that puzzle is cut by its own things.cut and things.pos
        using (Host host = Debug(() => File.WriteAllLines(ThingsFile(".inf"), File.ReadAllLines(ThingsFile(".inf")).Where(l => !l.StartsWith("shape")))))
        {
            Directory.CreateDirectory(Host.s_desktop);
            host.Start("halves.img");
            Assert.Contains("halves.orig", Gift(host));

            host.Menu("exitmenu");
            host.Tick(UInterface.s_uiThreshold);
            host.Start("things.img");
            Assert.Null(host.Board.m_cutout);
            string[] header = Gift(host);
            Assert.Contains("things.cut", header);
            Assert.Contains("things.pos", header);
        }
    }

    [Fact]
    public void F8SolvesAPieceATickAndStartsANewGameWhenThePictureIsWhole()
    {
        using (Host host = Debug())
        {
            host.Start("quarters.img");
            host.Key(Keys.F8);
            for (int i = 0; i < 60 && host.Pieces.Count > 1; i++)
                host.Tick(1);
            Assert.Single(host.Pieces);

            host.Tick(2);
            Assert.Equal(4, host.Pieces.Count);
            Assert.False(File.Exists(Host.UserFile("quarters.img", ".dat")));
        }
    }

    [Fact]
    public void F9MakesControlsMovableAndCloseWritesTheMovedOneToItsUiFile()
    {
        using (Host host = Debug())
        {
            host.Start("halves.img");
            host.Menu("gameoptions");
            host.Key(Keys.F9);
            UInterface options = host.m_game.m_uiOptions;
            System.Drawing.Rectangle r = options.GetControlPos("exitoptions");
            host.Drag(r.X + r.Width / 2, r.Y + r.Height / 2, 400, 900);
            Assert.Equal(new System.Drawing.Point(400, 900), options.GetControlPos("exitoptions").Location);
        }
        string line = File.ReadAllLines(Path.Combine(Host.s_run, "JigsawFiles", "ui_options.txt")).First(l => l.Contains(" exitoptions "));
        Assert.Contains("content 400 900 160 48 exitoptions ", line);
    }
}
