/*
 * Drives the puzzle browser from a Host that Enter brings to the title pages. It checks which
 * windows show after clicks on title tabs, a puzzle's info, hall of fame and thumbnail buttons,
 * the exit button and the Return key. Host.Page finds the page that holds a puzzle and returns the
 * suffix n that its control IDs carry. Two tests write a hall-of-fame .dat file between
 * Host.Prepare and new Host(true), before the game starts, so the browser shows its contents.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DXGameBase;
using Xunit;

/// <summary>
/// The puzzle browser.
/// </summary>
public class BrowserTests
{
    [Fact]
    public void ClickingATitleShowsItsPage()
    {
        using (Host host = new Host())
        {
            host.Enter();
            UInterface browser = host.m_game.m_uiImageManager;
            Assert.True(host.m_game.m_uiTitles[0].m_visible);

            // Switching the tab shows the second page, hides the first and moves the checked state
            // from title1 to title2.
            host.Click(browser, "title2");

            Assert.True(host.m_game.m_uiTitles[1].m_visible);
            Assert.False(host.m_game.m_uiTitles[0].m_visible);
            Assert.True(browser.GetCheckboxState("title2"));
            Assert.False(browser.GetCheckboxState("title1"));
        }
    }

    [Fact]
    public void InfoShowsTheInfAndEnterClosesIt()
    {
        using (Host host = new Host())
        {
            host.Enter();
            string n;
            host.Click(host.Page("halves.img", out n), "info" + n);

            UInterface info = host.m_game.m_uiPuzzleInfo;
            Assert.True(info.m_visible);
            Assert.Equal(Host.Inf("halves.img", "title"), info.GetControlText("puzzletitle").Trim());
            Assert.Equal(Host.Inf("halves.img", "author"), info.GetControlText("puzzleauthor").Trim());

            // Return closes the info window without starting the puzzle, so the board stays
            // hidden.
            host.Key(Keys.Return);
            host.Tick(UInterface.s_uiThreshold);
            Assert.False(info.m_visible);
            Assert.False(host.Board.m_visible);
        }
    }

    [Fact]
    public void HallOfFameListsThePuzzlesDatAndClearsIt()
    {
        Host.Prepare();
        string dat = Host.UserFile("halves.img", ".dat");
        Directory.CreateDirectory(Path.GetDirectoryName(dat));
        // Each line holds a leading number, a time and a name. The table shows row 1 as alice with
        // 42, and row 2 as bob.
        File.WriteAllLines(dat, new[] { "0 42 alice", "1 97 bob" });
        using (Host host = new Host(true))
        {
            host.Enter();
            string n;
            host.Click(host.Page("halves.img", out n), "halloffame" + n);

            UInterface hall = host.m_game.m_uiHallOfFame;
            Assert.True(hall.m_visible);
            Assert.Equal("1", hall.GetControlText("rank1"));
            Assert.Equal("alice", hall.GetControlText("name1").Trim());
            Assert.Equal("42", hall.GetControlText("score1"));
            Assert.Equal("bob", hall.GetControlText("name2").Trim());

            // Deleting scores empties the table at once and removes the names from the .dat file.
            host.Click(hall, "deletescores");
            Assert.Equal("", hall.GetControlText("name1"));
            Assert.DoesNotContain("alice", File.ReadAllText(dat));

            host.Click(hall, "ok_score");
            host.Tick(UInterface.s_uiThreshold);
            Assert.False(hall.m_visible);
        }
    }

    [Fact]
    public void ThumbnailStartsThePuzzleWithThePosPieceCount()
    {
        using (Host host = new Host())
        {
            host.Enter();
            string n;
            UInterface page = host.Page("quarters.img", out n);
            host.Start("quarters.img");

            // The .pos file has one line per piece. Its line count is both the caption under the
            // thumbnail and the number of pieces laid out.
            int count = File.ReadAllLines(Path.Combine("JigsawFiles", Path.ChangeExtension(host.Board.m_cutout.m_cutoutFile, ".pos"))).Length;
            Assert.Equal(count.ToString(), page.GetControlText("puzzleimagecut" + n));
            Assert.True(host.Board.m_visible);
            Assert.True(host.m_game.m_uiGame.m_visible);
            Assert.False(host.m_game.m_uiImageManager.m_visible);
            Assert.Contains("quarters", host.Board.m_imageFileName);
            Assert.Equal(count, host.Board.m_countPieces);
            Assert.Equal(count, host.Pieces.Count);
            // Every piece starts overlapping the board area.
            Assert.All(host.Pieces, p => Assert.True(host.Board.m_area.IntersectsWith(p.m_onscreen)));
        }
    }

    [Fact]
    public void EnterOnTheSecondTitlePageStartsItsFirstPuzzle()
    {
        using (Host host = new Host())
        {
            host.Enter();
            host.Click(host.m_game.m_uiImageManager, "title2");
            // The text of the second page's first puzzle button is that puzzle's folder name,
            // which must appear in the image path.
            string first = host.m_game.m_uiTitles[1].m_controls.Find(c => c.m_controlID.StartsWith("puzzlebutton")).m_text;

            host.Key(Keys.Return);

            Assert.True(host.Board.m_visible);
            Assert.Contains(Path.DirectorySeparatorChar + first + Path.DirectorySeparatorChar, host.Board.m_imageFileName);
        }
    }

    [Fact]
    public void APuzzleTheUserCompletedShowsTheCompletedBadge()
    {
        Host.Prepare();
        string dat = Host.UserFile("halves.img", ".dat");
        Directory.CreateDirectory(Path.GetDirectoryName(dat));
        // A score line under the current Windows user name marks halves as completed for that
        // user. quarters has no .dat, so it stays uncompleted.
        File.WriteAllLines(dat, new[] { "0 42 " + Environment.UserName });
        using (Host host = new Host(true))
        {
            host.Enter();
            string n, m;
            UInterface page = host.Page("halves.img", out n);
            UInterface other = host.Page("quarters.img", out m);

            Assert.Equal("completed", page.m_controls.Find(c => c.m_controlID == "completed" + n).m_extras[0].m_text);
            Assert.NotNull(page.m_controls.Find(c => c.m_controlID == "besttime" + n));
            Assert.Equal("uncompleted", other.m_controls.Find(c => c.m_controlID == "completed" + m).m_extras[0].m_text);
        }
    }

    [Fact]
    public void ExitInTheBrowserQuitsThroughTheDemoScreen()
    {
        using (Host host = new Host())
        {
            host.Enter();
            // Exit in the browser opens the demo screen first and does not close the game.
            host.Click(host.m_game.m_uiImageManager, "exitmenu");

            Assert.NotNull(host.m_game.m_uiDemo);
            Assert.True(host.m_game.m_uiDemo.m_visible);
            Assert.False(host.m_game.m_closed);
        }
    }
}
