/*
 * Exercises trays on things.img. Each test opens the puzzle, adds a tray through the menu, then
 * drags pieces, handles and title bars with Host's mouse calls. A piece dropped in a tray leaves
 * the board's list for the tray's own list, and goes back when it is dragged out or the tray
 * closes. The tests keep Tray references because the board reorders its tray list as trays come to
 * the front. Saving and resuming the puzzle must bring trays and their pieces back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DXGameBase;
using JigsawPuzzle;
using Xunit;

/// <summary>
/// Trays, on the twelve-piece puzzle.
/// </summary>
public class TrayTests
{
    /// <summary>
    /// The middle of the piece's screen rectangle: a 60x50 piece at (800, 600) gives (830, 625).
    /// </summary>
    static Point Centre(Piece _p)
    {
        return new Point(_p.m_onscreen.X + _p.m_onscreen.Width / 2, _p.m_onscreen.Y + _p.m_onscreen.Height / 2);
    }

    /// <summary>
    /// The puzzle with one new tray at (224, 224).
    /// </summary>
    static Host PlayWithATray(out Tray _tray)
    {
        Host host = new Host();
        host.Enter();
        host.Start("things.img");
        host.Menu("newtray");
        // Right after the first newtray, the new tray is the only entry in the list.
        _tray = host.Board.m_trays.m_trays[0];
        return host;
    }

    /// <summary>
    /// Drags a board piece by its middle and drops it on (_x, _y), the other pieces out of the way.
    /// </summary>
    static void Drop(Host _host, Piece _p, int _x, int _y)
    {
        // Parking the other pieces first means the press lands on this piece alone. The tick lets
        // the new positions count before the press.
        _host.Park();
        Host.Put(_p, 800, 600);
        _host.Tick(1);
        _host.Drag(Centre(_p).X, Centre(_p).Y, _x, _y);
    }

    [Fact]
    public void ANewTrayOpens64FurtherOnWithItsTitleAndNumber()
    {
        Tray first;
        using (Host host = PlayWithATray(out first))
        {
            // A second tray opens 64 px right and down from the first, numbered 2 in its title.
            host.Menu("newtray");
            List<Tray> trays = host.Board.m_trays.m_trays;
            string title = host.m_game.m_textsManager.GetText("ID_TRAYTITLE");

            Assert.Equal(2, trays.Count);
            Assert.Equal(title + " 1", first.m_uiTrayInterface.GetControlText("traytitle"));
            Assert.Equal(title + " 2", trays[1].m_uiTrayInterface.GetControlText("traytitle"));
            Assert.Equal(new Point(first.m_onscreen.X + 64, first.m_onscreen.Y + 64), trays[1].m_onscreen.Location);
        }
    }

    [Fact]
    public void ATrayMovesByItsTitleResizesByItsHandlesWithTheirCursorsAndMinimizesAndMaximizes()
    {
        Tray tray;
        using (Host host = PlayWithATray(out tray))
        {
            Rectangle r;
            // each handle dragged outwards: the edges it holds follow the mouse, the others stay
            List<string> wrong = new List<string>();
            // Each handle's cursor must have a line in cursors.ini and an animation in
            // texmanager.ini. seen makes sure no two handles share a cursor.
            string[] cursors = File.ReadAllLines(Path.Combine("JigsawFiles", "cursors.ini"));
            string[] animations = File.ReadAllLines(Path.Combine("JigsawFiles", "texmanager.ini"));
            HashSet<int> seen = new HashSet<int>();
            // Each row holds a handle, then the drag's dx and dy. Corners move on both axes, edges
            // on one, always outwards.
            int[,] handles = { { Tray.Buttons.LT, -30, -20 }, { Tray.Buttons.RT, 30, -20 }, { Tray.Buttons.LB, -30, 20 }, { Tray.Buttons.RB, 30, 20 },
                               { Tray.Buttons.L, -30, 0 }, { Tray.Buttons.R, 30, 0 }, { Tray.Buttons.T, 0, -20 }, { Tray.Buttons.B, 0, 20 } };
            for (int i = 0; i < handles.GetLength(0); i++)
            {
                r = tray.m_onscreen;
                Rectangle handle = Host.Get<Rectangle[]>(tray, "m_buttons")[handles[i, 0]];
                Point at = new Point(handle.X + handle.Width / 2, handle.Y + handle.Height / 2);
                // Hovering without a button, plus one tick, is what sets the board's cursor.
                host.Move(at.X, at.Y);
                host.Tick(1);
                int cursor = host.Board.m_cursor;
                Assert.True(seen.Add(cursor), "handle " + handles[i, 0] + " shows cursor " + cursor);
                Assert.Contains(cursors, l => l.StartsWith("cursor" + cursor + " "));
                Assert.Contains(animations, l => l.StartsWith("animation cursor" + cursor + " "));

                int dx = handles[i, 1], dy = handles[i, 2];
                host.Drag(at.X, at.Y, at.X + dx, at.Y + dy);
                Rectangle n = tray.m_onscreen;
                // Only the edges on the drag's side move. For the LT row on a tray spanning (224,
                // 224) to (524, 424), the expected box is (194, 204) to (524, 424).
                Rectangle expected = Rectangle.FromLTRB(dx < 0 ? r.Left + dx : r.Left, dy < 0 ? r.Top + dy : r.Top, dx > 0 ? r.Right + dx : r.Right, dy > 0 ? r.Bottom + dy : r.Bottom);
                // the corner handles land up to 12 px off the mouse, as the code has it; the edges follow it exactly
                int slack = i < 4 ? 12 : 0;
                // Failures are collected rather than asserted at once, so every handle and the
                // title drag report together at the end.
                if (Math.Abs(expected.Left - n.Left) > slack || Math.Abs(expected.Top - n.Top) > slack || Math.Abs(expected.Right - n.Right) > slack || Math.Abs(expected.Bottom - n.Bottom) > slack)
                    wrong.Add("handle " + handles[i, 0] + ": " + r + " became " + n + ", not " + expected);
            }
            // Moving off the tray must bring the cursor back to normal.
            host.Move(800, 900);
            Assert.Equal(GameJigsaw.CursorMode.normal, host.Board.m_cursor);

            host.Click(tray.m_uiTrayInterface, "traymaximize");
            Assert.Equal(new Size(Tray.s_maxWidth, Tray.s_maxHeight), tray.m_onscreen.Size);
            host.Click(tray.m_uiTrayInterface, "trayminimize");
            Assert.Equal(new Size(Tray.s_minWidth, Tray.s_minHeight), tray.m_onscreen.Size);

            r = tray.m_onscreen;
            // A press 100 px in and 16 px down is on the tray's title, so the drag moves the tray
            // rather than resizing it.
            host.Drag(r.X + 100, r.Y + 16, r.X + 150, r.Y + 56);
            if (tray.m_onscreen.Location != new Point(r.X + 50, r.Y + 40))
                wrong.Add("title: " + r + " became " + tray.m_onscreen + " for a drag of (50, 40)");
            Assert.True(wrong.Count == 0, string.Join("\n", wrong));
        }
    }

    [Fact]
    public void PiecesDroppedInATraySnapThereMoveWithItAndAClickTakesThemOut()
    {
        Tray tray;
        using (Host host = PlayWithATray(out tray))
        {
            Piece a = host.Piece(0), b = host.Piece(1);
            // (401, 370) lies inside the tray opened at (224, 224). The piece must leave the
            // board's list for the tray's.
            Drop(host, a, 401, 370);
            Assert.Equal(new[] { a }, tray.m_pieces);
            Assert.DoesNotContain(a, host.Pieces);

            // b by a point near its left edge, to its place beside a
            Host.Put(b, 800, 600);
            host.Tick(1);
            // b is held 20 px right and 30 px below its corner. Adding that same (20, 30) to the
            // spot beside a puts b's corner exactly where it joins a.
            host.Drag(820, 630, a.m_onscreen.X + b.m_orig.X - a.m_orig.X + 20, a.m_onscreen.Y + b.m_orig.Y - a.m_orig.Y + 30);
            // After joining, the tray still holds one entry: a, with b linked to it.
            Assert.Single(tray.m_pieces);
            Assert.Single(tray.m_pieces[0].m_linked);

            Point pa = a.m_onscreen.Location, pb = b.m_onscreen.Location, t = tray.m_onscreen.Location;
            host.Drag(t.X + 100, t.Y + 16, t.X + 160, t.Y + 66);
            // The move is measured from where the tray actually went, and both pieces must have
            // moved by the same amount.
            Size moved = new Size(tray.m_onscreen.X - t.X, tray.m_onscreen.Y - t.Y);
            Assert.NotEqual(Size.Empty, moved);
            Assert.Equal(pa + moved, a.m_onscreen.Location);
            Assert.Equal(pb + moved, b.m_onscreen.Location);

            // Dropping a at (700, 850), outside the tray, returns it to the board.
            host.Drag(Centre(a).X, Centre(a).Y, 700, 850);
            Assert.Empty(tray.m_pieces);
            Assert.Contains(a, host.Pieces);
        }
    }

    [Fact]
    public void AClickOnEmptyTrayContentBringsTheTrayToTheFrontAndStartsABandThere()
    {
        Tray first;
        using (Host host = PlayWithATray(out first))
        {
            Piece a = host.Piece(0);
            Drop(host, a, 501, 380);
            // The new tray goes to the end of the list, which holds the front tray.
            host.Menu("newtray");
            Assert.NotSame(first, host.Board.m_trays.m_trays[1]);

            // Pressing on empty content of the first tray moves it back to the end of the list and
            // starts a rubber band that belongs to it.
            host.Down(300, 300);
            Assert.Same(first, host.Board.m_trays.m_trays[1]);
            Assert.Same(first, host.Board.m_rubberTray);
            Assert.True(host.Board.m_rubber);
            // The move, tick, move and release repeat Drag's steps with the button held. The band
            // from (300, 300) to (520, 420) takes in a, which was dropped at (501, 380).
            host.Move(520, 420, System.Windows.Forms.MouseButtons.Left);
            host.Tick(1);
            host.Move(520, 420, System.Windows.Forms.MouseButtons.Left);
            host.Up(520, 420);

            Assert.Equal(new[] { a }, host.Board.m_selectedPieces);
            Assert.True(a.m_selectedFlag);
        }
    }

    [Fact]
    public void ClosingATrayGivesItsPiecesBackToTheBoard()
    {
        Tray tray;
        using (Host host = PlayWithATray(out tray))
        {
            Piece a = host.Piece(0);
            Drop(host, a, 401, 370);
            Assert.Contains(a, tray.m_pieces);

            host.Click(tray.m_uiTrayInterface, "trayclose");
            // The ticks let the tray's closing run out before the lists are checked.
            host.Tick(UInterface.s_uiThreshold);

            Assert.Empty(host.Board.m_trays.m_trays);
            Assert.Contains(a, host.Pieces);
        }
    }

    [Fact]
    public void ASavedTrayComesBackWithItsPiecesWhenThePuzzleIsResumed()
    {
        Tray tray;
        using (Host host = PlayWithATray(out tray))
        {
            Piece a = host.Piece(0);
            Drop(host, a, 401, 370);
            Rectangle r = tray.m_onscreen;
            Point pa = a.m_onscreen.Location;

            // Leaving through the menu and starting things.img again resumes the saved puzzle.
            host.Menu("exitmenu");
            host.Tick(UInterface.s_uiThreshold);
            host.Start("things.img");

            Tray back = Assert.Single(host.Board.m_trays.m_trays);
            Assert.Equal(r, back.m_onscreen);
            Piece p = Assert.Single(back.m_pieces);
            // The match goes by original number, so it holds whether or not the resumed piece is
            // the same object.
            Assert.Equal(a.m_originalCount, p.m_originalCount);
            Assert.Equal(pa, p.m_onscreen.Location);
            Assert.DoesNotContain(host.Pieces, q => q.m_originalCount == a.m_originalCount);
        }
    }
}
