/*
 * Plays puzzles through a Host that starts the game on a named image and feeds it mouse, key, menu
 * and tick events, then checks the board's pieces, selection, groups, windows and saved files.
 * Each test opens its own Host in a using block, so it is disposed when the test ends. Most tests
 * lay pieces out with Host.Put and tick the board once before any mouse input. Centre gives the
 * point a test presses on a piece. Alpha reads one texel of the shared puzzle texture to check a
 * premise about the cut's shape.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DXGameBase;
using JigsawPuzzle;
using Xunit;

/// <summary>
/// Playing a puzzle.
/// </summary>
public class BoardTests
{
    /// <summary>
    /// Integer midpoint of the on-screen rectangle: X 100 with width 51 gives 100 + 25 = 125.
    /// </summary>
    static Point Centre(Piece _p)
    {
        return new Point(_p.m_onscreen.X + _p.m_onscreen.Width / 2, _p.m_onscreen.Y + _p.m_onscreen.Height / 2);
    }

    /// <summary>
    /// The alpha of a piece's texel at (_x, _y) inside it, from the cut the board drew it with.
    /// </summary>
    static int Alpha(Piece _p, int _x, int _y)
    {
        // The piece's texels start at m_compact inside the shared texture, so (_x, _y) is offset
        // from there to read this piece's own pixel.
        Rectangle r = new Rectangle(_p.m_compact.X + _x, _p.m_compact.Y + _y, 1, 1);
        // Locks only that 1×1 texel and reads it as a 1×1 uint array.
        uint[,] texel = (uint[,])GameJigsaw.m_image.m_texture.LockRectangle(typeof(uint), 0, r, 0, new int[] { 1, 1 });
        // Unlocked before the value is used, so the texture is not left locked if the caller's
        // assert fails.
        GameJigsaw.m_image.m_texture.UnlockRectangle(0);
        // The uint is packed ARGB, so Color.FromArgb gives its top byte as A, 0 to 255.
        return Color.FromArgb((int)texel[0, 0]).A;
    }

    [Fact]
    public void APieceDroppedByItsNeighbourJoinsItAndTheGroupMovesAsOne()
    {
        using (Host host = Host.Play("quarters.img"))
        {
            Piece a = host.Piece(0), b = host.Piece(1);
            Assert.True(host.Join(a, b, 6, -5));

            // Four quarters become three entries in Pieces, and the board counts two connected
            // pieces.
            Assert.Equal(3, host.Pieces.Count);
            Assert.Equal(2, host.Board.m_countConnectedPieces);
            // The pair keeps the offsets it has in the whole picture (m_orig), which shows that b
            // was snapped into place beside a.
            Assert.Equal(b.m_orig.X - a.m_orig.X, b.m_onscreen.X - a.m_onscreen.X);
            Assert.Equal(b.m_orig.Y - a.m_orig.Y, b.m_onscreen.Y - a.m_onscreen.Y);

            Point pa = a.m_onscreen.Location, pb = b.m_onscreen.Location;
            // Only a's centre is dragged, by (40, 30). b must move by the same amount, because it
            // is in a's group.
            host.Drag(Centre(a).X, Centre(a).Y, Centre(a).X + 40, Centre(a).Y + 30);

            Assert.Equal(new Point(pa.X + 40, pa.Y + 30), a.m_onscreen.Location);
            Assert.Equal(new Point(pb.X + 40, pb.Y + 30), b.m_onscreen.Location);
        }
    }

    [Fact]
    public void AClickInAPiecesTransparentGapTakesThePieceBelow()
    {
        using (Host host = Host.Play("halves.img"))
        {
            Piece a = host.Piece(0), b = host.Piece(1);
            Host.Put(a, 100, 450);
            Host.Put(b, 440, 490);
            host.Tick(1);
            // Pressing and releasing on a raises it to the top of the draw order, which is the
            // last entry of Pieces.
            host.Down(Centre(a).X, Centre(a).Y);
            host.Up(Centre(a).X, Centre(a).Y);
            Assert.Same(a, host.Pieces[host.Pieces.Count - 1]);
            // Checks the premise. a's texel (390, 100) lands on screen at 100+390, 450+100 = (490,
            // 550) and is transparent (alpha at most 10). b's texel (50, 60) lands at 440+50,
            // 490+60, the same point, and is opaque.
            Assert.True(Alpha(a, 390, 100) <= 10 && Alpha(b, 50, 60) > 10, "the cut has a gap in a over b");

            // The press falls in a's gap, so the board must select b underneath rather than a on
            // top.
            host.Down(490, 550);

            Assert.Equal(new[] { b }, host.Board.m_selectedPieces);
        }
    }

    [Fact]
    public void ABoxSelectionTakesThePiecesInsideAndTheyMoveTogether()
    {
        using (Host host = Host.Play("quarters.img"))
        {
            Piece[] p = { host.Piece(0), host.Piece(1), host.Piece(2), host.Piece(3) };
            Host.Put(p[0], 100, 460);
            Host.Put(p[1], 500, 460);
            Host.Put(p[2], 100, 780);
            Host.Put(p[3], 900, 700);
            host.Tick(1);

            // The box runs from (60, 445) to (850, 770). p[0] and p[1] start inside it. p[2]'s top
            // at 780 is below the box, and p[3]'s left at 900 is to the right of it.
            host.Drag(60, 445, 850, 770);

            Assert.Equal(2, host.Board.m_selectedPieces.Count);
            Assert.Contains(p[0], host.Board.m_selectedPieces);
            Assert.Contains(p[1], host.Board.m_selectedPieces);
            Assert.True(p[0].m_selectedFlag && p[1].m_selectedFlag);

            // Dragging one selected piece by (30, 40) moves both selected pieces and then clears
            // the selection.
            host.Drag(Centre(p[0]).X, Centre(p[0]).Y, Centre(p[0]).X + 30, Centre(p[0]).Y + 40);

            Assert.Empty(host.Board.m_selectedPieces);
            // (100, 460) becomes (130, 500) and (500, 460) becomes (530, 500). The unselected
            // pieces stay put.
            Assert.Equal(new Point(130, 500), p[0].m_onscreen.Location);
            Assert.Equal(new Point(530, 500), p[1].m_onscreen.Location);
            Assert.Equal(new Point(100, 780), p[2].m_onscreen.Location);
            Assert.Equal(new Point(900, 700), p[3].m_onscreen.Location);
        }
    }

    [Fact]
    public void TheRightButtonBlowsNearbyLoosePiecesAway()
    {
        using (Host host = Host.Play("halves.img"))
        {
            Piece a = host.Piece(0), b = host.Piece(1);
            Host.Put(a, 100, 450);
            Host.Put(b, 800, 450);
            host.Tick(1);
            Point c = Centre(a);

            // Right press, move and release 40 px left of a's centre, in place. a must be pushed
            // rightwards, away from the press, while b, 700 px to the right, is left alone.
            host.Down(c.X - 40, c.Y, MouseButtons.Right);
            host.Move(c.X - 40, c.Y, MouseButtons.Right);
            host.Up(c.X - 40, c.Y, MouseButtons.Right);

            Assert.True(a.m_onscreen.X > 100);
            Assert.Equal(new Point(800, 450), b.m_onscreen.Location);
        }
    }

    [Fact]
    public void BlowingInATrayMovesTheTraysPiecesOnly()
    {
        using (Host host = Host.Play("things.img"))
        {
            host.Menu("newtray");
            Tray tray = host.Board.m_trays.m_trays[0];
            Piece inTray = host.Piece(0), onBoard = host.Piece(1);
            host.Park();
            Host.Put(inTray, 700, 500);
            Host.Put(onBoard, 300, 290);
            host.Tick(1);
            // Dropping inTray at (480, 360) puts it in the new tray's m_pieces, which the next
            // assert checks.
            host.Drag(Centre(inTray).X, Centre(inTray).Y, 480, 360);
            Assert.Contains(inTray, tray.m_pieces);
            Point t = inTray.m_onscreen.Location, b = onBoard.m_onscreen.Location;

            // A right press at (300, 330) inside the tray makes that tray the blowing target.
            // onBoard at (300, 290) lies near the press but outside the tray, so it must not move.
            host.Down(300, 330, MouseButtons.Right);
            Assert.Same(tray, host.Board.m_rubberTray);
            host.Move(430, 375, MouseButtons.Right);
            host.Move(430, 375, MouseButtons.Right);

            Assert.NotEqual(t, inTray.m_onscreen.Location);
            Assert.Equal(b, onBoard.m_onscreen.Location);
        }
    }

    [Fact]
    public void TheMenuOpensAndClosesAndABoardClickClosesItAndReachesTheBoard()
    {
        using (Host host = Host.Play("halves.img"))
        {
            UInterface menu = host.m_game.m_uiMenu;
            host.Click(host.m_game.m_uiGame, "menudown");
            Assert.True(menu.m_visible && !menu.m_closing);
            // Closing runs over s_uiThreshold ticks: the menu is still visible until they have
            // passed.
            host.Click(menu, "menuup", true);
            host.Tick(UInterface.s_uiThreshold);
            Assert.False(menu.m_visible);

            host.Click(host.m_game.m_uiGame, "menudown");
            Piece a = host.Piece(0);
            host.Park();
            Host.Put(a, 100, 450);
            host.Tick(1);
            // With the menu open, a press on a piece both starts the menu closing and selects the
            // piece.
            host.Down(Centre(a).X, Centre(a).Y);

            Assert.True(menu.m_closing);
            Assert.Equal(new[] { a }, host.Board.m_selectedPieces);
        }
    }

    [Fact]
    public void ThePictureWindowShowsThePuzzleTitleMovesInsideTheBoardAndCloses()
    {
        using (Host host = Host.Play("halves.img"))
        {
            UInterface picture = host.Board.m_trays.m_uiPicture;
            Assert.True(picture.m_visible);
            Assert.Equal(Host.Inf("halves.img", "title"), picture.GetControlText("thumbnailpicture1").Trim());

            Rectangle bar = picture.GetControlPos("thumbnailpicture1");
            // The title bar is dragged by (-200, +100), so the control moves from (bar.X, bar.Y)
            // to (bar.X - 200, bar.Y + 100).
            host.Drag(bar.X + 100, bar.Y + 18, bar.X - 100, bar.Y + 118);
            Assert.Equal(new Point(bar.X - 200, bar.Y + 100), picture.GetControlPos("thumbnailpicture1").Location);

            host.Click(picture, "pictureclose");
            host.Tick(UInterface.s_uiThreshold);
            Assert.False(picture.m_visible);
            // Closing the picture is stored in the last user's settings as "Off".
            Assert.Equal("Off", host.m_game.m_settings.GetLastUser().m_thumbnailImage);
        }
    }

    [Fact]
    public void MenuTicksFollowTheGhostThePictureAndThePauseThatStopsTheClock()
    {
        using (Host host = Host.Play("halves.img"))
        {
            UInterface menu = host.m_game.m_uiMenu;
            UInterface picture = host.Board.m_trays.m_uiPicture;
            Assert.True(menu.GetCheckboxState("ghostimage") && host.Board.m_showGhost);

            host.Menu("ghostimage");
            Assert.False(menu.GetCheckboxState("ghostimage"));
            Assert.False(host.Board.m_showGhost);

            host.Menu("thumbnailimage");
            Assert.False(menu.GetCheckboxState("thumbnailimage"));
            Assert.False(picture.m_visible);
            host.Menu("thumbnailimage");
            Assert.True(menu.GetCheckboxState("thumbnailimage"));
            Assert.True(picture.m_visible && !picture.m_closing);

            host.Menu("gamepause");
            Assert.True(menu.GetCheckboxState("gamepause"));
            TimeSpan time = host.Board.m_time;
            // While paused, 50 ms of real time and two ticks must leave m_time unchanged.
            Thread.Sleep(50);
            host.Tick(2);
            Assert.Equal(time, host.Board.m_time);

            // A click at (640, 1000) ends the pause and unticks its menu box. The clock then runs
            // again.
            host.Down(640, 1000);
            host.Up(640, 1000);
            Assert.False(GameJigsaw.m_paused);
            Assert.False(menu.GetCheckboxState("gamepause"));
            Thread.Sleep(50);
            host.Tick(2);
            Assert.True(host.Board.m_time > time);
        }
    }

    [Fact]
    public void TheArrangeButtonsPlaceEveryLoosePiece()
    {
        using (Host host = Host.Play("quarters.img"))
        {
            foreach (string button in new[] { "arrangeframe", "arrangeedge", "arrangeshuffle" })
            {
                // Copied, so that piece i stays the same piece while arranging may reorder Pieces.
                List<Piece> pieces = new List<Piece>(host.Pieces);
                for (int i = 0; i < pieces.Count; i++)
                    Host.Put(pieces[i], 101 + 13 * i, 503 + 7 * i);

                host.Menu(button);

                for (int i = 0; i < pieces.Count; i++)
                    Assert.True(pieces[i].m_onscreen.Location != new Point(101 + 13 * i, 503 + 7 * i), button + " left a piece where it was");
            }
        }
    }

    [Fact]
    public void AHintPutsAGroupInItsPlaceAndJoinsANeighbour()
    {
        using (Host host = Host.Play("quarters.img"))
        {
            Rectangle area = host.Board.m_area;
            host.Menu("hint");
            // Six ticks after the hint, one pair has been joined, leaving three entries.
            host.Tick(6);

            Assert.Equal(3, host.Pieces.Count);
            Piece head = host.Pieces.Find(p => p.m_linked.Count > 0);
            // width and height are the picture's size: the largest m_orig right and bottom edge
            // over every piece and its linked pieces.
            int width = 0, height = 0;
            foreach (Piece p in host.Pieces)
                foreach (Piece q in new List<Piece>(p.m_linked) { p })
                {
                    width = Math.Max(width, q.m_orig.Right);
                    height = Math.Max(height, q.m_orig.Bottom);
                }
            foreach (Piece q in new List<Piece>(head.m_linked) { head })
                Assert.Equal(new Point(q.m_orig.X + area.X + area.Width / 2 - width / 2, q.m_orig.Y + area.Y + area.Height / 2 - height / 2), q.m_onscreen.Location);
        }
    }

    [Fact]
    public void TheStatusShowsTimeAndJoinedPiecesAndNewGameStartsAgain()
    {
        using (Host host = Host.Play("quarters.img"))
        {
            UInterface game = host.m_game.m_uiGame;
            Assert.True(host.Join(host.Piece(0), host.Piece(1)));
            host.Board.m_time = TimeSpan.FromSeconds(75);
            host.Tick(1);
            // The status shows the connected pieces over the total, and 75 s as "01:15".
            Assert.Equal("2/4", game.GetControlText("pieces1"));
            Assert.Equal("01:15", game.GetControlText("timer1"));

            host.Menu("newgame");
            // After a new game and 25 ticks, the title and picture match, all four pieces are
            // loose, and the clock restarts under ten seconds.
            host.Tick(25);
            Assert.Equal(game.GetControlText("puzzletitle"), host.Board.m_trays.m_uiPicture.GetControlText("thumbnailpicture1"));

            Assert.Equal(4, host.Pieces.Count);
            Assert.All(host.Pieces, p => Assert.Empty(p.m_linked));
            Assert.StartsWith("00:0", game.GetControlText("timer1"));
        }
    }

    [Fact]
    public void LeavingSavesTheBoardAndStartingAgainRestoresPiecesAndGroups()
    {
        using (Host host = Host.Play("quarters.img"))
        {
            Assert.True(host.Join(host.Piece(0), host.Piece(1)));
            Host.Put(host.Piece(3), 900, 700);
            Dictionary<int, Point> places = new Dictionary<int, Point>();
            foreach (Piece p in host.Pieces)
                foreach (Piece q in new List<Piece>(p.m_linked) { p })
                    places[q.m_originalCount] = q.m_onscreen.Location;

            host.Menu("exitmenu");
            host.Tick(UInterface.s_uiThreshold);
            Assert.False(host.Board.m_visible);
            Assert.True(host.m_game.m_uiImageManager.m_visible);
            // The save is named after the puzzle plus ".sav." and the last user's name.
            Assert.True(File.Exists(Host.UserFile("quarters.img", ".sav." + host.m_game.m_settings.m_lastUser)));

            // Starting the same puzzle again must restore the group and every place.
            host.Start("quarters.img");

            Assert.Equal(3, host.Pieces.Count);
            Assert.Equal(2, host.Board.GetConnectedCount());
            foreach (Piece p in host.Pieces)
                foreach (Piece q in new List<Piece>(p.m_linked) { p })
                    Assert.Equal(places[q.m_originalCount], q.m_onscreen.Location);
        }
    }
}
