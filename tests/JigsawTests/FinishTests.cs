/*
 * Checks what happens when a puzzle ends or the player leaves: the .dat score, the buy prompt, the
 * win screen, the hall of fame, the demo exit screen, the shop links and the gift upload. Shop
 * links are checked with Host.Opened, and the single-open check reads the opened.txt list under
 * s_root. The buy prompt is skipped by setting its counter past its 1000 ticks. The gift test
 * lists and downloads the uploaded file over FTP with the Ftp and Gifts helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using DXGameBase;
using JigsawPuzzle;
using Xunit;

/// <summary>
/// Finishing, the hall of fame, the demo's prompt and exit screen, the shop links and the gift.
/// </summary>
public class FinishTests
{
    [Fact]
    public void FinishingSavesTheTimeForTheUserAndTheWinScreenFollowsThePrompt()
    {
        using (Host host = Host.Play("halves.img"))
        {
            string user = host.m_game.m_settings.m_lastUser;
            // The clock is set before the last join, so the finish writes 37 s as "0 37 user" to
            // the .dat file.
            host.Board.m_time = TimeSpan.FromSeconds(37);
            Assert.True(host.Join(host.Piece(0), host.Piece(1)));

            Assert.True(host.Board.m_gameCompleted);
            Assert.Contains("0 37 " + user, File.ReadAllLines(Host.UserFile("halves.img", ".dat")));
            Assert.True(host.m_game.m_uiBuy.m_visible);
            Assert.False(host.m_game.m_uiWin.m_visible);

            // the prompt has been up for its 1000 ticks
            host.m_game.m_uiBuy.m_counter = 1001;
            host.Tick(1);
            Assert.True(host.m_game.m_uiWin.m_visible);

            // Return on the win screen opens the hall of fame, with the new score on its first
            // row.
            host.Key(Keys.Return);
            UInterface hall = host.m_game.m_uiHallOfFame;
            Assert.True(hall.m_visible);
            Assert.Equal(user, hall.GetControlText("name1").Trim());
            Assert.Equal("37", hall.GetControlText("score1"));
        }
    }

    [Fact]
    public void TheGamesHallOfFameButtonShowsThePuzzlesTable()
    {
        Host.Prepare();
        string dat = Host.UserFile("halves.img", ".dat");
        Directory.CreateDirectory(Path.GetDirectoryName(dat));
        File.WriteAllLines(dat, new[] { "0 42 alice" });
        using (Host host = new Host(true))
        {
            host.Enter();
            host.Start("halves.img");
            host.Click(host.m_game.m_uiGame, "halloffame");

            Assert.True(host.m_game.m_uiHallOfFame.m_visible);
            Assert.Equal("alice", host.m_game.m_uiHallOfFame.GetControlText("name1").Trim());
            Assert.Equal("42", host.m_game.m_uiHallOfFame.GetControlText("score1"));
        }
    }

    [Fact]
    public void FiveMinutesOfPlayOpenTheBuyPromptAndAClickOnItOpensTheShop()
    {
        using (Host host = Host.Play("halves.img"))
        {
            // 300 s is the five minutes after which a tick opens the buy prompt.
            host.Board.m_time = TimeSpan.FromSeconds(300);
            host.Tick(1);
            Assert.True(host.m_game.m_uiBuy.m_visible);

            // The click on the prompt starts it closing and opens the shop page.
            host.Down(640, 600);
            host.Up(640, 600);

            Assert.True(host.m_game.m_uiBuy.m_closing);
            Host.Opened("buy_jigsaw_puzzle_demo.php");
        }
    }

    [Fact]
    public void TheExitScreenClosesTheWindowAfterItsTicksAndCloseSavesSettingsAndPuzzle()
    {
        using (Host host = Host.Play("halves.img"))
        {
            string user = host.m_game.m_settings.m_lastUser;
            Host.Put(host.Piece(0), 123, 456);
            host.Click(host.m_game.m_uiTitleButtons, "gameclose");
            Assert.True(host.m_game.m_uiDemo.m_visible);

            // 299 ticks leave the window open and two more dispose it. The exit screen closes it
            // on the 300th or 301st tick.
            host.Tick(299);
            Assert.False(host.m_form.IsDisposed);
            host.Tick(2);
            Assert.True(host.m_form.IsDisposed);

            Assert.Contains(File.ReadAllLines(Path.Combine(Host.s_userFolder, "settings.txt")), l => l.EndsWith(" " + user));
            // The save's first line starts with the first piece's place, "123 456".
            Assert.StartsWith("123 456 ", File.ReadAllLines(Host.UserFile("halves.img", ".sav." + user))[0]);
        }
    }

    [Fact]
    public void TheExitScreensFirstClickOpensTheShopOnce()
    {
        using (Host host = new Host())
        {
            host.Enter();
            host.Click(host.m_game.m_uiImageManager, "exitmenu");
            // Two clicks on the exit screen. After a second's wait, opened.txt must hold one line,
            // so only the first click opened the shop.
            host.Down(500, 500);
            host.Up(500, 500);
            host.Down(500, 500);
            host.Up(500, 500);

            Host.Opened("buy_jigsaw_puzzle_demo.php");
            Thread.Sleep(1000);
            Assert.Single(File.ReadAllLines(Path.Combine(Host.s_root, "opened.txt")));
        }
    }

    [Fact]
    public void BuyAndMorePuzzlesOpenTheShopPages()
    {
        using (Host host = new Host())
        {
            host.Enter();
            host.Click(host.m_game.m_uiImageManager, "morepuzzles");
            Host.Opened("buy_more_puzzles_demo.php");

            host.Start("halves.img");
            host.Menu("buy");
            Host.Opened("buy_jigsaw_puzzle_demo.php");
        }
    }

    static WebResponse Ftp(string _name, string _method)
    {
        // Each call makes a new request. GetResponse performs it, with Method saying whether to
        // list or download.
        FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://gifts.example/" + _name);
        request.Method = _method;
        request.Credentials = new NetworkCredential("FTP_USER", "FTP_PASSWORD");
        return request.GetResponse();
    }

    static List<string> Gifts()
    {
        // The directory listing is split on CR and LF, dropping empty entries, to give one file
        // name per entry.
        using (StreamReader reader = new StreamReader(Ftp("", WebRequestMethods.Ftp.ListDirectory).GetResponseStream()))
            return new List<string>(reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void TheGiftUploadsThePictureAndMailsALinkToTheSameName()
    {
        using (Host host = Host.Play("halves.img"))
        {
            List<string> before = Gifts();
            host.Menu("gift");

            string mail = Host.Opened("mailto:");
            // The mailed link's id, after "gift.php?id=", is the name the picture was uploaded
            // under.
            string name = mail.Substring(mail.IndexOf("gift.php?id=") + "gift.php?id=".Length).Trim();
            // The upload may finish later, so the test polls up to 50 × 100 ms = 5 s for the name.
            for (int i = 0; i < 50 && !Gifts().Contains(name); i++)
                Thread.Sleep(100);
            Assert.DoesNotContain(name, before);

            MemoryStream got = new MemoryStream();
            using (Stream s = Ftp(name, WebRequestMethods.Ftp.DownloadFile).GetResponseStream())
                s.CopyTo(got);
            // The downloaded bytes must equal the .orig file beside the puzzle's image.
            Assert.Equal(File.ReadAllBytes(Path.Combine("JigsawFiles", Path.ChangeExtension(host.Board.m_imageFileName, ".orig").TrimStart('/'))), got.ToArray());
        }
    }
}
