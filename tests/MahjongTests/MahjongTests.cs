/*
 * Drives the mahjong program end to end through Host, which gives each test its own fresh copy of
 * the data in a per-process temp folder, optionally adds files before start-up, and runs the
 * program until its loading screen is gone. A test logs in, starts a layout, and then clicks
 * controls, tiles and screen points or sends keys, ticking the timer by hand. It checks public
 * fields, private fields read by reflection, pixels of the rendered frame, and the settings and
 * .dat files the program writes. ScreenTests cover the name, title, options, profile, hall-of-fame
 * and background screens; GameTests cover dealing, selecting, winning, pausing and autosolve.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DXGameBase;
using Mahjong;
using Xunit;

public class ScreenTests
{
    [Fact]
    public void TypedNameAndOkAddTheUserAndOpenTheBrowser()
    {
        // No prepare delegate, so settings.txt is the shipped one and the user name screen is up.
        using (Host h = new Host())
        {
            // Keys go through ProcessCmdKey as the form would send them; Back drops the second B,
            // so the typed name ends up as "bod".
            h.Key(Keys.B);
            h.Key(Keys.O);
            h.Key(Keys.B);
            h.Key(Keys.Back);
            h.Key(Keys.D);
            h.Click(h.m_game.m_uiUserName, "ok_username");

            Assert.True(h.m_game.m_settings.m_users.ContainsKey("bod"));
            Assert.Equal("bod", h.m_game.m_settings.m_lastUser);
            // Accepting the name sets the user name screen to null and brings up the title browser
            // with its first page of layouts.
            Assert.Null(h.m_game.m_uiUserName);
            Assert.True(h.m_game.m_uiImageManager.m_visible);
            Assert.True(h.m_game.m_uiTitles[0].m_visible);
        }
    }

    [Fact]
    public void TitleClickLoadsItsTileSetAndListsItsLayouts()
    {
        // The second title folder is made before the program starts, from a subset of Classic's
        // files: two faces and one layout.
        using (Host h = new Host(delegate
        {
            string second = Path.Combine(Host.s_data, "Titles", "Second");
            Directory.CreateDirectory(second);
            foreach (string f in new string[] { "face1.png", "face2.png", "towers.thb", "towers.lay" })
                File.Copy(Path.Combine(Host.s_title, f), Path.Combine(second, f));
        }))
        {
            h.Click(h.m_game.m_uiUserName, "ok_username");
            // The face1 texture object is kept so that NotSame below can show the tile set was
            // loaded again.
            TextureWrap first = h.m_game.m_textureManager.GetTexture("face1");
            // Which folder title2 stands for is read from its own text, not assumed.
            string folder = Path.Combine(Host.s_data, "Titles", h.m_game.m_uiImageManager.GetControlText("title2"));

            h.Click(h.m_game.m_uiImageManager, "title2");

            Assert.NotSame(first, h.m_game.m_textureManager.GetTexture("face1"));
            Assert.False(h.m_game.m_uiTitles[0].m_visible);
            Assert.True(h.m_game.m_uiTitles[1].m_visible);
            // Page 1's layout buttons must be exactly the clicked folder's .thb file names; both
            // sides are sorted, so button order does not matter.
            Assert.Equal(Directory.GetFiles(folder, "*.thb").Select(f => Path.GetFileName(f)).OrderBy(f => f),
                h.m_game.m_uiTitles[1].m_controls.Where(c => c.m_controlID.StartsWith("puzzlebutton")).Select(c => c.m_text).OrderBy(f => f));
            h.Start(null, "towers.thb", 1);
            Assert.Equal(70, h.Board.m_pieces.Count);
            // Tile ids index the folder's face images, so each must be below their count.
            Assert.True(h.Board.m_pieces.All(p => p.m_id < Directory.GetFiles(folder, "face*.png").Length));
        }
    }

    [Fact]
    public void OptionsSoundChoiceReachesSoundPlayerAndIsSaved()
    {
        using (Host h = new Host())
        {
            h.Start("ann", "pyramid.thb");
            h.Click(h.m_game.m_uiGame, "gameoptions");
            // Sound starts on while the "sound" box is unchecked; after the click both flip (see
            // the checks after Close), so a checked box means sound off.
            Assert.True(SoundPlayer.s_soundon);
            Assert.False(h.m_game.m_uiOptions.GetCheckboxState("sound"));

            h.Click(h.m_game.m_uiOptions, "sound");
            System.Drawing.Rectangle slider = h.m_game.m_uiOptions.GetControlPos("slider1");
            // A fifth of the slider's width is expected to give volume 20, which SoundPlayer gets
            // as -(10000 - 100 * 20) = -8000.
            h.Click(slider.X + slider.Width / 5, slider.Y + slider.Height / 2);
            h.Click(h.m_game.m_uiOptions, "exitoptions");
            // Close writes settings.txt, which the checks below read.
            h.m_game.Close();

            Assert.False(SoundPlayer.s_soundon);
            Assert.True(h.m_game.m_uiOptions.GetCheckboxState("sound"));
            Assert.Equal(-(10000 - 100 * 20), SoundPlayer.s_volume);
            // Fields as AddUsers writes them: 1 is the sound flag, 12 the volume (50 by default)
            // and 14 the name; the last line is the profile just saved.
            string[] user = File.ReadAllLines(Path.Combine(Host.s_data, "settings.txt")).Last().Split(' ');
            Assert.Equal("ann", user[14]);
            Assert.Equal("Off", user[1]);
            Assert.Equal("20", user[12]);
        }
    }

    [Fact]
    public void PickedProfileIsPrefilledAtTheNextStartAndShowsOnlyItsOwnBadges()
    {
        using (Host h = new Host(delegate
        {
            // Profiles "user" and then "alice", with alice as the last user; the .dat row gives
            // alice a best time on towers.
            Host.AddUsers(0, 0);
            File.WriteAllText(Path.Combine(Host.s_title, "towers.dat"), "0 69 alice\n");
        }))
        {
            // The name box is prefilled with the last user, and the other profile is offered as
            // users1.
            Assert.Equal("alice", h.m_game.m_uiUserName.GetControlText("username1"));
            Assert.Equal("user", h.m_game.m_uiUserName.GetControlText("users1"));
            // At start the badges are built for alice, who has a towers row.
            Assert.Contains(h.m_game.m_uiTitles[0].m_controls, c => c.m_text == "besttime");
            h.Click(h.m_game.m_uiUserName, "users1");
            // The badges built at the start were the last user's: the picked one has none.
            Assert.DoesNotContain(h.m_game.m_uiTitles[0].m_controls, c => c.m_text == "completed" || c.m_text == "besttime");
            h.m_game.Close();

            // A new Settings read of the saved file shows that picking a profile made it the last
            // user; the folder is passed with a trailing separator.
            Assert.Equal("user", new Settings(Host.s_data + Path.DirectorySeparatorChar, "settings.txt").m_lastUser);
        }
    }

    [Fact]
    public void BrowserHallOfFameReadsItsDatAndClearEmptiesOnlyThatFile()
    {
        using (Host h = new Host(delegate
        {
            // Two .dat files, so clearing one can be told apart from clearing both.
            File.WriteAllText(Path.Combine(Host.s_title, "towers.dat"), "0 69 alice\n");
            File.WriteAllText(Path.Combine(Host.s_title, "pyramid.dat"), "0 104 Tess\n");
        }))
        {
            h.Start("alice", "towers.thb");
            // exitmenu goes back to the title browser; the threshold ticks let the screen change
            // finish before its controls are clicked.
            h.Click(h.m_game.m_uiGame, "exitmenu");
            h.Tick(UInterface.s_uiThreshold);
            ControlText button = h.m_game.m_uiTitles[0].m_controls.First(c => c.m_text == "pyramid.thb");
            // Each layout's hall-of-fame button shares its number with its puzzle button, e.g.
            // "puzzlebutton3" gives "halloffame3".
            string fame = button.m_controlID.Replace("puzzlebutton", "halloffame");

            h.Click(h.m_game.m_uiTitles[0], fame);
            Assert.True(h.m_game.m_uiHallOfFame.m_visible);
            // Names are padded on screen, hence Trim.
            Assert.Equal("Tess", h.m_game.m_uiHallOfFame.GetControlText("name1").Trim());
            Assert.Equal("104", h.m_game.m_uiHallOfFame.GetControlText("score1"));
            h.Click(h.m_game.m_uiHallOfFame, "deletescores");
            // deletescores only asks; ok_score confirms the clearing.
            h.Click(h.m_game.m_uiHallOfFame, "ok_score");
            h.Tick(UInterface.s_uiThreshold);
            h.Click(h.m_game.m_uiTitles[0], fame);
            Assert.Equal("", h.m_game.m_uiHallOfFame.GetControlText("name1").Trim());
            h.m_game.Close();

            // towers.dat keeps its row: clearing touched only pyramid.dat.
            Assert.Equal("0 69 alice", File.ReadAllLines(Path.Combine(Host.s_title, "towers.dat"))[0].Trim());
            Assert.DoesNotContain("Tess", File.ReadAllText(Path.Combine(Host.s_title, "pyramid.dat")));
        }
    }

    [Fact]
    public void SavedBackgroundIsBuiltAtStartAndAChosenOneShowsUnderTheTiles()
    {
        // alice is saved with colour 3 and pattern 2 and is prefilled, so ok_username logs her in.
        using (Host h = new Host(delegate { Host.AddUsers(3, 2); }))
        {
            h.Click(h.m_game.m_uiUserName, "ok_username");
            ControlText button = h.m_game.m_uiTitles[0].m_controls.First(c => c.m_text == "pyramid.thb");
            System.Drawing.Rectangle r = h.m_game.m_uiTitles[0].GetControlPos(button.m_controlID);
            // Mouse down and up are sent by hand with no Tick, so the texture check sees what
            // exists straight after the click, before any frame is drawn.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
            h.m_game.MouseDown(h.m_form, e);
            h.m_game.MouseUp(h.m_form, e);
            object textures = typeof(TextureManager).GetField("m_textures", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.m_game.m_textureManager);
            Assert.True(((System.Collections.IDictionary)textures).Contains("pattern_img"));
            h.Tick(UInterface.s_uiThreshold);
            // The pixel with alice's saved background, taken once the game screen is up.
            System.Drawing.Color saved = Pixel(h);

            h.Click(h.m_game.m_uiGame, "gameoptions");
            h.Click(h.m_game.m_uiOptions, "colorselect1");
            h.Click(h.m_game.m_uiOptions, "exitoptions");
            h.Tick(UInterface.s_uiThreshold);
            Assert.NotEqual(saved, Pixel(h));
            h.Click(h.m_game.m_uiGame, "gameoptions");
            // colorselect4 is expected to give back the frame of the saved colour 3.
            h.Click(h.m_game.m_uiOptions, "colorselect4");
            h.Click(h.m_game.m_uiOptions, "exitoptions");
            h.Tick(UInterface.s_uiThreshold);
            Assert.Equal(saved, Pixel(h));
        }
    }

    /// <summary>
    /// The frame's colour at the board area's top left corner, where no tile lies.
    /// </summary>
    static System.Drawing.Color Pixel(Host _h)
    {
        // The back buffer hangs off the private device, so both are read by reflection.
        object device = typeof(MahjongInterface).GetField("m_device", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_h.m_game);
        System.Drawing.Bitmap frame = (System.Drawing.Bitmap)device.GetType().GetField("m_backBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
        return frame.GetPixel(_h.Board.m_area.X + 4, _h.Board.m_area.Y + 4);
    }
}

public class GameTests
{
    [Fact]
    public void DealHasEvenFacesAndIsClearedByMenuHintPairs()
    {
        using (Host h = new Host())
        {
            h.Start("ann", "pyramid.thb");
            GameMahjong board = h.Board;

            // Pyramid deals 82 tiles, with each face an even number of times so every tile can be
            // paired.
            Assert.Equal(82, board.m_pieces.Count);
            Assert.True(board.m_pieces.GroupBy(p => p.m_id).All(g => g.Count() % 2 == 0));
            // Each hint must mark exactly two tiles of one face, and clicking both removes them;
            // if a hint finds no pair the assert fails, so the loop cannot spin on.
            while (board.m_pieces.Count > 0)
            {
                h.Click(h.m_game.m_uiGame, "hint");
                Piece[] pair = board.m_pieces.Where(p => p.m_isMenuHinted).ToArray();
                Assert.Equal(2, pair.Length);
                Assert.Equal(pair[0].m_id, pair[1].m_id);
                h.Click(pair[0]);
                h.Click(pair[1]);
                Assert.DoesNotContain(pair[0], board.m_pieces);
            }
            Assert.True(h.m_game.m_uiWin.m_visible);
        }
    }

    [Fact]
    public void NewGameMixesTheFacesAgain()
    {
        using (Host h = new Host())
        {
            h.Start("ann", "pyramid.thb");
            // The deal as a string of face ids in generation order; a new game must give a
            // different string.
            string first = string.Join(" ", h.Board.m_pieces.OrderBy(p => p.m_generated).Select(p => p.m_id));
            h.Click(h.m_game.m_uiGame, "newgame");

            Assert.NotEqual(first, string.Join(" ", h.Board.m_pieces.OrderBy(p => p.m_generated).Select(p => p.m_id)));
        }
    }

    [Fact]
    public void MatchingFreeTilesGoAndCoveredOrBlockedOnesAreNotSelected()
    {
        using (Host h = new Host(Host.AddRowLayout))
        {
            h.Start("ann", "row.thb");
            GameMahjong board = h.Board;
            // Bottom tiles sit at x 0, 2, 4, 6; the two top ones at x 1 and 5 each lie over half
            // of an end pair.
            Piece[] row = board.m_pieces.Where(p => p.m_z == 0).OrderBy(p => p.m_x).ToArray();
            Piece[] top = board.m_pieces.Where(p => p.m_z == 1).ToArray();

            // Clicked 10 pixels in from its left edge, away from the top tile over its right half:
            // it is hit but covered, so it is not selected.
            h.Click(row[0], 10);
            Assert.Null(board.m_selected);
            h.Click(top[0]);
            Assert.Same(top[0], board.m_selected);
            // The two top tiles match, so both go and no selection is left.
            h.Click(top[1]);
            Assert.Equal(4, board.m_pieces.Count);
            Assert.Null(board.m_selected);

            // row[1] has neighbours on both sides and stays unselected; row[0] is at an end and
            // can be picked.
            h.Click(row[1]);
            Assert.Null(board.m_selected);
            h.Click(row[0]);
            Assert.Same(row[0], board.m_selected);
        }
    }

    [Fact]
    public void FinishingALayoutWritesItsDatRowOnce()
    {
        using (Host h = new Host(Host.AddRowLayout))
        {
            h.Start("ann", "row.thb");
            GameMahjong board = h.Board;
            while (board.m_pieces.Count > 0)
            {
                h.Click(h.m_game.m_uiGame, "hint");
                foreach (Piece p in board.m_pieces.Where(p => p.m_isMenuHinted).ToArray())
                    h.Click(p);
            }
            // Once the board is empty, a board click moves on to the win screen; the later clicks
            // close the win and hall-of-fame screens.
            h.Click(600, 500);
            h.Click(h.m_game.m_uiWin, "ok_win");
            h.Click(h.m_game.m_uiHallOfFame, "ok_score");
            h.Tick(UInterface.s_uiThreshold);
            h.Click(600, 500);
            Assert.False(h.m_game.m_uiHallOfFame.m_visible);

            string[] rows = File.ReadAllLines(Path.Combine(Host.s_title, "row.dat"));
            // Exactly one row for ann, and it is first, with a score of at least 1.
            Assert.Single(rows, r => r.Contains("ann"));
            string[] best = rows[0].Trim().Split(' ');
            Assert.Equal("ann", best[2]);
            Assert.True(int.Parse(best[1]) >= 1);
            Assert.Equal(-1, board.GetGameTiles());
        }
    }

    [Fact]
    public void PauseStopsTheClockUntilABoardClick()
    {
        using (Host h = new Host())
        {
            h.Start("ann", "pyramid.thb");
            // The sleep and tick let the clock pass zero before pausing.
            Thread.Sleep(30);
            h.Tick(1);
            h.Click(h.m_game.m_uiGame, "gamepause");
            TimeSpan paused = h.Board.GetTime();
            Assert.True(paused > TimeSpan.Zero);

            Thread.Sleep(30);
            h.Tick(2);
            // Time and ticks pass while paused, but the clock does not move.
            Assert.Equal(paused, h.Board.GetTime());

            // A click on the board area of the 1280x1024 form ends the pause and ungrays the game
            // screen.
            h.Click(1200, 980);
            Assert.False(h.m_game.m_uiGame.m_grayed);
            Thread.Sleep(30);
            h.Tick(1);
            Assert.True(h.Board.GetTime() > paused);
        }
    }

    [Fact]
    public void AutosolveClearsTheBoardFromTimerWithoutScoring()
    {
        using (Host h = new Host(Host.AddRowLayout))
        {
            h.Start("ann", "row.thb");
            h.Click(h.m_game.m_uiGame, "autosolve");
            // Autosolve removes nothing at once; the tiles go over the following timer ticks.
            Assert.Equal(6, h.Board.m_pieces.Count);

            h.Tick(10);
            h.Click(600, 500);

            Assert.Equal(-1, h.Board.GetGameTiles());
            Assert.False(h.m_game.m_uiWin.m_visible);
            // The board ends empty with no win screen and no .dat row, so an autosolved game
            // scores nothing.
            Assert.False(File.Exists(Path.Combine(Host.s_title, "row.dat")));
        }
    }
}
