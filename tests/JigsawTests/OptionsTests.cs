/*
 * Each test starts the program through Host, usually confirms the profile and opens halves.img,
 * then clicks, types and drags as a user would. It checks the interfaces' state, the board's
 * statics, pixels of the last frame and the settings file written on close. Host's folders and the
 * GameJigsaw statics are shared by every test, which is why the assembly runs them one at a time.
 * A test that needs a restart disposes one Host and builds another with _prepared set, so the
 * second run reads what the first one saved.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DXGameBase;
using JigsawPuzzle;
using Xunit;

/// <summary>
/// Options, help, credits, the window, tooltips and keys.
/// </summary>
public class OptionsTests
{
    /// <summary>
    /// With _prepared true, the folders and settings.txt left by the previous Host are kept, so
    /// this is how a test "restarts" the program.
    /// </summary>
    static Host Play(bool _prepared = false)
    {
        Host host = new Host(_prepared);
        host.Enter();
        host.Start("halves.img");
        return host;
    }

    [Fact]
    public void ADifficultySetsTheSnapDistanceAndHoldsAfterARestart()
    {
        using (Host host = Play())
        {
            UInterface options = host.m_game.m_uiOptions;
            host.Menu("gameoptions");
            host.Click(options, "difficultymedium");
            Assert.True(options.GetCheckboxState("difficultymedium"));
            Assert.False(options.GetCheckboxState("difficultyeasy"));
            // Return closes the options screen, and the ticks let its closing run out before
            // visibility is checked.
            host.Key(Keys.Return);
            host.Tick(UInterface.s_uiThreshold);
            Assert.False(options.m_visible);

            // Piece 1 is dropped 25 px right of its place beside piece 0, which is outside
            // medium's reach.
            Assert.False(host.Join(host.Piece(0), host.Piece(1), 25, 0), "medium snaps from under 20 px only");
        }
        // The first Host's Dispose closed the form, and this run starts from the folders that run
        // left behind.
        using (Host host = Play(true))
        {
            Assert.True(host.m_game.m_uiOptions.GetCheckboxState("difficultymedium"));
            // Host puts the snap distance back to 10 on every start, so a join at 15 px depends on
            // the saved medium choice being applied again.
            Assert.True(host.Join(host.Piece(0), host.Piece(1), 15, 0), "medium snaps from under 20 px");
        }
    }

    [Fact]
    public void VolumeColourPatternAndSoundChoicesAreTheUsersAndSavedOnClose()
    {
        using (Host host = Play())
        {
            UInterface options = host.m_game.m_uiOptions;
            host.Menu("gameoptions");
            // The title is drawn in colours.txt's blue, a line "name r g b a".
            int[] blue = File.ReadAllLines(Path.Combine("JigsawFiles", "colours.txt")).First(l => l.StartsWith("blue ")).Split(' ').Skip(1).Select(int.Parse).ToArray();
            Rectangle title = options.GetControlPos("optionstitle");
            Bitmap frame = host.Frame;
            // Color.FromArgb takes alpha first, so the file's fourth number goes first. Every
            // pixel of the title's rectangle in the last frame is searched for that colour.
            Assert.Contains(Color.FromArgb(blue[3], blue[0], blue[1], blue[2]), Enumerable.Range(title.X, title.Width).SelectMany(x => Enumerable.Range(title.Y, title.Height).Select(y => frame.GetPixel(x, y))));

            Rectangle slider = options.GetControlPos("slider1");
            // Pressing at three quarters of the slider's width sets the volume to 75, which is
            // checked below. Nothing is ticked between the press and the release.
            host.Down(slider.X + slider.Width * 3 / 4, slider.Y + slider.Height / 2);
            host.Up(slider.X + slider.Width * 3 / 4, slider.Y + slider.Height / 2);
            // The texture object is kept so the colour click can be shown to replace it, not just
            // change the checkbox.
            object pattern = host.m_game.m_textureManager.GetTexture("pattern_img");
            host.Click(options, "colorselect5");
            Assert.NotSame(pattern, host.m_game.m_textureManager.GetTexture("pattern_img"));
            host.Click(options, "patternselect3");
            host.Click(options, "sound");

            Settings.User user = host.m_game.m_settings.GetLastUser();
            Assert.Equal(75, user.m_soundVolume);
            // The checkboxes count from 1 and the settings count from 0: colorselect5 is stored as
            // 4 and patternselect3 as 2.
            Assert.Equal(4, user.m_colorSelected);
            Assert.Equal(2, user.m_patternSelected);
            Assert.Equal("Off", user.m_sound);
            Assert.True(options.GetCheckboxState("colorselect5") && options.GetCheckboxState("patternselect3") && options.GetCheckboxState("sound"));
            Assert.False(options.GetCheckboxState("colorselect1") || options.GetCheckboxState("patternselect1"));

            host.Click(options, "exitoptions");
            host.Tick(UInterface.s_uiThreshold);
            Assert.False(options.m_visible);
        }
        // Split on single spaces, a line like "On On On On On Easy   0 5 0 0 50 50 alice" leaves
        // two empty fields after Easy. So index 1 is the sound, 9 the colour (the 5), 10 the
        // pattern and 12 the first 50, the volume.
        string[] saved = File.ReadAllLines(Path.Combine(Host.s_userFolder, "settings.txt")).Last().Split(' ');
        Assert.Equal(new[] { "Off", "4", "2", "75" }, new[] { saved[1], saved[9], saved[10], saved[12] });
    }

    [Fact]
    public void HelpAndCreditsOpenAndClose()
    {
        using (Host host = Play())
        {
            UInterface help = host.m_game.m_uiHelp, credits = host.m_game.m_uiCredits;
            host.Menu("help");
            Assert.True(help.m_visible);
            host.Click(help, "ok_help");
            host.Tick(UInterface.s_uiThreshold);
            Assert.False(help.m_visible);

            // With help open, a click on the game screen's info control must leave neither help
            // nor the puzzle info showing.
            host.Menu("help");
            host.Click(host.m_game.m_uiGame, "info");
            host.Tick(UInterface.s_uiThreshold);
            Assert.False(help.m_visible || host.m_game.m_uiPuzzleInfo.m_visible);

            host.Click(host.m_game.m_uiGame, "credits");
            Assert.True(credits.m_visible);
            Assert.StartsWith("Cute Jigsaw Puzzle ", credits.GetControlText("programname"));
            host.Key(Keys.Return);
            host.Tick(UInterface.s_uiThreshold);
            Assert.False(credits.m_visible);
            // Closing credits must lift the graying from both the game interface and the board's
            // static flag.
            Assert.False(host.m_game.m_uiGame.m_grayed || GameJigsaw.m_grayed);
        }
    }

    [Fact]
    public void MaximizeSwitchesToAWindowWithATitleBarThatMovesItAndBack()
    {
        using (Host host = new Host())
        {
            host.Enter();
            UInterface bar = host.m_game.m_uiTitleBar;
            // No puzzle is opened here. Host starts the program full screen, so this first click
            // switches it to a window.
            host.Click(host.m_game.m_uiTitleButtons, "gamemaximize");

            Assert.False(host.m_game.m_fullScreen);
            Assert.Equal(new Size(1024, 768), host.m_form.ClientSize);
            Assert.True(bar.m_visible);

            Point at = host.m_form.Location;
            // A press at (300, 10) is on the title bar. Moving by (50, 30) with the left button
            // held shifts the form by the same amount, with no tick needed.
            host.Down(300, 10);
            host.Move(350, 40, MouseButtons.Left);
            host.Up(350, 40);
            Assert.Equal(new Point(at.X + 50, at.Y + 30), host.m_form.Location);

            host.Click(host.m_game.m_uiTitleButtons, "gamemaximize");
            Assert.True(host.m_game.m_fullScreen);
            Assert.Equal(Screen.PrimaryScreen.Bounds, host.m_form.Bounds);
            Assert.False(bar.m_visible);
        }
    }

    [Fact]
    public void MinimizePausesTheClockAndStopsTheMusic()
    {
        using (Host host = Play())
        {
            Assert.True(host.m_game.m_music.Playing);
            host.Click(host.m_game.m_uiTitleButtons, "gameminimize");

            Assert.True(GameJigsaw.m_paused);
            Assert.False(host.m_game.m_music.Playing);
            // The sleep lets real time pass, so a clock that was still running would differ after
            // the two ticks.
            TimeSpan time = host.Board.m_time;
            Thread.Sleep(50);
            host.Tick(2);
            Assert.Equal(time, host.Board.m_time);
        }
    }

    [Fact]
    public void RestingTheMouseOnAControlShowsItsTooltip()
    {
        using (Host host = new Host())
        {
            host.Enter();
            UInterface browser = host.m_game.m_uiImageManager;
            Rectangle title = browser.GetControlPos("title1");
            // The mouse rests on title1's middle with no button held, and 140 ticks give the
            // tooltip time to appear.
            host.Move(title.X + title.Width / 2, title.Y + title.Height / 2);
            host.Tick(140);

            TextsManager texts = host.m_game.m_textsManager;
            Assert.True(Tooltip.s_foundTooltip);
            Assert.Equal(texts.GetText("ID_CLICKVIEW") + " " + browser.GetControlText("title1") + " " + texts.GetText("ID_PUZZLE"), Tooltip.s_tooltipString);

            // Wrapped at 300 px, this one's last line is its widest: the bubble is as wide as that
            // line and covers the page well right of the pointer.
            string n;
            UInterface page = host.Page("quarters.img", out n);
            // The ticks let the page switch settle before the button's position and the frame are
            // read.
            host.Tick(UInterface.s_uiThreshold);
            Rectangle button = page.GetControlPos("halloffame" + n);
            Point at = new Point(button.X + button.Width / 2, button.Y + button.Height / 2);
            // A point 290 px right of and 100 px above the button's middle is sampled before the
            // bubble shows, then compared after.
            Color before = host.Frame.GetPixel(at.X + 290, at.Y - 100);
            host.Move(at.X, at.Y);
            host.Tick(200);
            Assert.Equal(texts.GetText("ID_CLICKSTART") + " quarters " + texts.GetText("ID_PUZZLEHALLOFFAME"), Tooltip.s_tooltipString);
            Assert.NotEqual(before, host.Frame.GetPixel(at.X + 290, at.Y - 100));
        }
    }

    [Fact]
    public void F5TogglesTheDebugFrames()
    {
        using (Host host = new Host())
        {
            // Debug.s_debug is static and may carry over from earlier tests in this process, so
            // each press is compared with the value before it.
            bool before = DXGameBase.Debug.s_debug;
            host.Key(Keys.F5);
            Assert.NotEqual(before, DXGameBase.Debug.s_debug);
            host.Tick(2);
            host.Key(Keys.F5);
            Assert.Equal(before, DXGameBase.Debug.s_debug);
        }
    }
}
