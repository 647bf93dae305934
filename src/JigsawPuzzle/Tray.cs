/*
 * Keeps one on-screen tray window that holds puzzle pieces. It can be moved by its title, resized
 * from its corners and edges, minimized, maximized or closed, and it can be written to and rebuilt
 * from a single text line. Mouse input enters through Clicked and MouseMoved. A press on a handle
 * records the tray and the handle in static drag state shared by all trays. Later moves feed the
 * cursor into CalculateTraysButtons, which rebuilds and clamps the tray rectangle, recomputes
 * every hit rectangle and shifts the held pieces by the same offset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.DirectX;
using DXGameBase;

namespace JigsawPuzzle
{
  public class Tray
  {
    /// <summary>
    /// Writes the tray as one space-separated line, in this order: the rectangle in
    /// System.Drawing's {X=..,Y=..,Width=..,Height=..} form, the minimized and maximized flags as 1
    /// or 0, the piece count, each piece's m_originalCount, then the name. A tray at (100,50),
    /// sized 416x256, with pieces 7 and 12, named noname, gives "{X=100,Y=50,Width=416,Height=256}
    /// 0 0 2 7 12 noname".
    /// </summary>
    public string Save()
    {
      string s = "";
      s += m_onscreen.ToString();
      s += (m_isMinimized?" 1":" 0");
      s += (m_isMaximized?" 1":" 0");

      s += " "; s += m_pieces.Count;
      s += " ";
      foreach(Piece p in m_pieces)
      {
        s += p.m_originalCount; s += " ";
      }
      
        s += m_name;

      return s;
    }

    /// <summary>
    /// Layout measures in pixels, used to place the hit rectangles and the interface controls.
    /// </summary>
    public const int m_titleOffsetX = 8;
    public const int m_titleOffsetY = 8;
    public const int m_draggableMarginWidth = 8;
    public const int m_draggableMarginHeight = 8;
    public const int m_buttonHeight = 32;
    public const int m_buttonWidth = 32;
    /// <summary>
    /// s_minWidth and s_minHeight are the size a minimize applies and also the floor
    /// EnsureTrayInsideArea enforces on every layout. s_maxWidth and s_maxHeight are the size a
    /// maximize applies.
    /// </summary>
    public const int s_minWidth = 416;
    public const int s_minHeight = 256;
    public const int s_normalWidth = 300;
    public const int s_normalHeight = 200;
    public const int s_maxWidth = 600;
    public const int s_maxHeight = 400;

    /// <summary>
    /// Names of the tray interface's controls, used to position, show and hide them and to match
    /// the pressed control in Clicked.
    /// </summary>
    public const string s_trayBackground = "trayback";
    public const string s_trayTitleBar = "traytitlebar";
    public const string s_trayMinimize = "trayminimize";
    public const string s_trayMaximize = "traymaximize";
    public const string s_trayClose = "trayclose";
    public const string s_trayTitle = "traytitle";
    public const string s_trayLU = "traycornerlu";
    public const string s_trayRU = "traycornerru";
    public const string s_trayLD = "traycornerld";
    public const string s_trayRD = "traycornerrd";

    /// <summary>
    /// Written by SetCursor: s_cursor gets the Windows Forms cursor for the hovered or dragged
    /// handle, falling back to s_defaultCursor, and s_cursorTooltip is reset on each call.
    /// </summary>
    public static Cursor s_defaultCursor = Cursors.Arrow;
    public static Cursor s_cursor = Cursors.Arrow;
    public static Point s_cursorPos = new Point(0, 0);
    public static string s_cursorTooltip = "";
    /// <summary>
    /// Bounds that EnsureTrayInsideArea keeps each tray inside; 3000x2000 from the origin unless
    /// reassigned.
    /// </summary>
    public static Rectangle s_area = new Rectangle(0, 0, 3000, 2000);
    /// <summary>
    /// Drag state is shared by all trays, so only one tray can be moved or resized at a time. It
    /// holds the tray, the Buttons index of the grabbed handle (-1 for none), and the press point's
    /// offset from that handle's top-left corner.
    /// </summary>
    public static Tray s_isDragged = null;
    private static Point s_draggedDepl = new Point(0, 0);
    private static int s_isDraggedButton = -1;
    
    /// <summary>
    /// Pending size requests set by a click. The next CalculateTraysButtons applies the minimum or
    /// maximum size and clears both flags.
    /// </summary>
    private bool m_isMinimized = false;
    private bool m_isMaximized = false;
    /// <summary>
    /// Hit rectangles indexed by the Buttons constants, rebuilt on every layout and searched in
    /// index order by WhatIs.
    /// </summary>
    Rectangle[] m_buttons = new Rectangle[Buttons.count];
    
    /// <summary>
    /// Static, so every tray shares the managers handed to the most recently constructed one.
    /// </summary>
    public static DXGameBase.TextureManager m_textureManager;
    public static DXGameBase.FontManager m_fontManager;
    public static DXGameBase.TextsManager m_textsManager;
    public UInterface m_uiTrayInterface;

    public string m_name = "noname";
    private string m_path;

    /// <summary>
    /// The tray's full rectangle; all hit rectangles and interface controls are laid out from it.
    /// </summary>
    public Rectangle m_onscreen;
    public List<Piece> m_pieces = new List<Piece>();
    
    public float m_sx = 1;
    public float m_sy = 1;
    
    /// <summary>
    /// Piece IDs read by the string constructor; the other constructor leaves this null.
    /// </summary>
    public List<int> m_piecesID;

    /// <summary>
    /// Rebuilds a tray from a line written by Save. The saved IDs go to m_piecesID and m_pieces
    /// stays empty here. The title uses _name rather than the saved name.
    /// </summary>
    public Tray(string s, string _name, TextureManager _textureManager, FontManager _fontManager, ColourManager _colourManager, TextsManager _textsManager, string _path, float _sx, float _sy)
    {
      // Splitting on the rectangle's labels, braces, commas, equals signs and spaces leaves only
      // the values. For example, "{X=100,Y=50,Width=416,Height=256} 0 0 2 7 12 noname" becomes
      // 100, 50, 416, 256, 0, 0, 2, 7, 12 and noname, read in that order.
      string[] split = s.Split(new string[] { "X", "Y", "=", ",", " ", "Width", "Height", "{", "}" }, StringSplitOptions.RemoveEmptyEntries);
      int i = 0;
      m_onscreen.X = int.Parse(split[i++]);
      m_onscreen.Y = int.Parse(split[i++]);
      m_onscreen.Width = int.Parse(split[i++]);
      m_onscreen.Height = int.Parse(split[i++]);
      // The two flag tokens are parsed only to advance the index; their values are not kept.
      int.Parse(split[i++]);
      int.Parse(split[i++]);
      int count = int.Parse(split[i++]);

      m_piecesID = new List<int>();

      m_path = _path;
      m_sx = _sx;
      m_sy = _sy;

      // A token count shorter than the saved count, or a non-numeric token, makes the index or
      // int.Parse throw, so the line must follow Save's layout.
      for (int j = 0; j < count; j++)
      { 
        m_piecesID.Add( int.Parse(split[i++]));
      }
      m_name = split[i++];

      

      m_textureManager = _textureManager;
      m_fontManager = _fontManager;
      m_textsManager = _textsManager;

      // Each tray loads its own interface from ui_tray.txt under _path. Minimize starts hidden and
      // maximize shown, so only one of the two overlapping controls is visible.
      m_uiTrayInterface = new UInterface(m_path, "ui_tray.txt", ref _fontManager, ref _textureManager, ref _colourManager, ref m_textsManager);
      m_uiTrayInterface.m_visible = false;
      m_uiTrayInterface.HideControl(s_trayMinimize);
      m_uiTrayInterface.ShowControl(s_trayMaximize);
      // Lays out hit rectangles and controls from m_onscreen. A tray under construction is never
      // the dragged tray, so the 0,0 point is not used to move or resize it.
      CalculateTraysButtons(0, 0, true);

      m_uiTrayInterface.SetControlText(s_trayTitle, m_textsManager.GetText("ID_TRAYTITLE") + " " + _name);
      m_uiTrayInterface.SetScale(m_sx, m_sy);
      m_uiTrayInterface.Show();
    }

    /// <summary>
    /// Creates an empty tray at _r. The layout that follows applies the minimum size and the area
    /// limits, so the stored rectangle can differ from _r.
    /// </summary>
    public Tray(string _name, Rectangle _r, ref TextureManager _textureManager, ref FontManager _fontManager, ref ColourManager _colourManager, TextsManager _textsManager, string _path, float _sx, float _sy)
    {
      m_name = _name;
      m_onscreen = _r;
      m_textureManager = _textureManager;
      m_fontManager = _fontManager;
      m_textsManager = _textsManager;
      m_path = _path;
      m_sx = _sx;
      m_sy = _sy;

      m_uiTrayInterface = new UInterface(m_path, "ui_tray.txt", ref _fontManager, ref _textureManager, ref _colourManager, ref _textsManager);
      m_uiTrayInterface.m_visible = false;
      m_uiTrayInterface.HideControl(s_trayMinimize);
      m_uiTrayInterface.ShowControl(s_trayMaximize);
      CalculateTraysButtons(0, 0, true);

      m_uiTrayInterface.SetControlText(s_trayTitle, m_textsManager.GetText("ID_TRAYTITLE") + " " + _name);
      m_uiTrayInterface.SetScale(_sx, _sy);
      m_uiTrayInterface.Show();
    }

    /// <summary>
    /// Closes only the interface; m_pieces is left untouched.
    /// </summary>
    public void Close()
    {
      m_uiTrayInterface.Close();
    }

    public void SetScale(float _sx, float _sy)
    {
      m_sx = _sx;
      m_sy = _sy;

      if (m_uiTrayInterface != null)
        m_uiTrayInterface.SetScale(m_sx, m_sy);
    }

    public void Timer()
    {
      if (m_uiTrayInterface != null)
        m_uiTrayInterface.Timer();
    }

    /// <summary>
    /// Indexes into m_buttons. Because WhatIs returns the first match, the corners (0-3) win over
    /// the window buttons (4-6), which win over the edge strips (7-10), then the title, then the
    /// content. The count constant sizes the array.
    /// </summary>
    public class Buttons
    {
      public const int LT = 0;
      public const int RT = 1;
      public const int LB = 2;
      public const int RB = 3;
      public const int min = 4;
      public const int med = 5;
      public const int close = 6;
      public const int L = 7;
      public const int T = 8;
      public const int R = 9;
      public const int B = 10;
      public const int title = 11;
      public const int content = 12;
      public const int count = 13;
    }

    /// <summary>
    /// What a click on the tray hit, as Clicked returns it.
    /// </summary>
    public class SelectType
    {
      /// <summary>
      /// Equal to the content index, so a Clicked result of 12 means the press landed in the
      /// content area.
      /// </summary>
      public const int TRAY_CLICKED = Buttons.content;
    }

    /// <summary>
    /// Re-lays out at the current position. If this tray is being dragged, that position is taken
    /// as the cursor point for the grabbed handle.
    /// </summary>
    public void CalculateTraysButtons()
    {
      CalculateTraysButtons(m_onscreen.X, m_onscreen.Y, false);
    }

    /// <summary>
    /// Applies any pending minimize or maximize size, clears both flags, runs the main layout, then
    /// places the controls from the result. For a tray at (100,50) sized 416x256, the title text
    /// goes to (118,48), maximize and minimize share (392,40), and close sits at (472,52).
    /// </summary>
    private void CalculateTraysButtons(int _x, int _y, bool xyused)
    {
      if (m_isMinimized) CalculateTraysButtons_minimized(_x, _y);
      if (m_isMaximized) CalculateTraysButtons_maximized(_x, _y);
      m_isMaximized = m_isMinimized = false;
      CalculateTraysButtons_normal(_x, _y);

      // The title bar is inset 8 pixels on the left, right and top and is 32 pixels tall; in the
      // example it is (108,58,400,32).
      Rectangle r = m_onscreen;
      r.Height = 32;
      r.X += 8;
      r.Y += 8;
      r.Width -= 8+8;

      m_uiTrayInterface.SetControlRectangle(s_trayBackground, m_onscreen);
      m_uiTrayInterface.SetControlRectangle(s_trayTitleBar, r);

      m_uiTrayInterface.SetControlPosition(s_trayTitle, m_onscreen.X + m_titleOffsetX+10, m_onscreen.Y + m_titleOffsetY - 10);
      // Minimize and maximize occupy the same spot. Clicked keeps only one of them visible, so
      // together they act as one toggle.
      m_uiTrayInterface.SetControlPosition(s_trayMaximize, m_onscreen.X + m_onscreen.Width - 116 - m_draggableMarginHeight, m_onscreen.Y - 10);
      m_uiTrayInterface.SetControlPosition(s_trayMinimize, m_onscreen.X + m_onscreen.Width - 116 - m_draggableMarginHeight, m_onscreen.Y - 10);
      m_uiTrayInterface.SetControlPosition(s_trayClose, m_onscreen.X + m_onscreen.Width - 36 - m_draggableMarginHeight, m_onscreen.Y + 2);
    }

    private void CalculateTraysButtons_minimized(int _x, int _y)
    {
      m_onscreen.Width = Tray.s_minWidth;
      m_onscreen.Height = Tray.s_minHeight;
    }

    private void CalculateTraysButtons_maximized(int _x, int _y)
    {
      m_onscreen.Height = Tray.s_maxHeight;
      m_onscreen.Width = Tray.s_maxWidth;
    }

    /// <summary>
    /// While this tray is the dragged one, first builds a new rectangle n from the cursor, the grab
    /// offset and the grabbed handle. It then clamps n, stores it, rebuilds every hit rectangle
    /// from it, and moves the pieces by the change in position.
    /// </summary>
    private void CalculateTraysButtons_normal(int _x, int _y)
    {
      int oldX = 0;
      int oldY = 0;

      Rectangle old = m_onscreen;
      Rectangle n = m_onscreen;

      /// if we are dragging, we do something (button pressed). otherwise we simply compute
      /// the new buttons values.
      if (s_isDragged == this)
      {
        switch (s_isDraggedButton)
        {
          case Buttons.title:
            {
              // The title handle starts 32 px further in than the margin, so the grab point keeps
              // its place on the tray.
              n.X = _x - m_draggableMarginWidth - 32 - s_draggedDepl.X;
              // The vertical move uses the same offset scheme against the 8-pixel top margin. For
              // X: a tray at 100 has its title handle at 140, so a press at 150 stores an offset
              // of 10. A move to 170 then gives 170-8-32-10 = 120, matching the cursor's 20-pixel
              // move.
              n.Y = _y - m_draggableMarginHeight - s_draggedDepl.Y;
              break;
            }
          // Width and height come from the cursor's distance to the tray's left and top edges.
          // They are corrected by the grab offset and by how far the handle sticks out past the
          // content's right and bottom edges. X and Y are left unchanged.
          case Buttons.RB:
            {
              n.Width = _x - m_onscreen.X + m_buttons[s_isDraggedButton].Width
                      - s_draggedDepl.X + m_buttons[s_isDraggedButton].Right
                      - m_buttons[Buttons.content].Right;
              n.Height = _y - m_onscreen.Y + m_buttons[s_isDraggedButton].Height
                       - s_draggedDepl.Y + m_buttons[s_isDraggedButton].Bottom
                       - m_buttons[Buttons.content].Bottom;

              break;
            }
          // Width is computed as for RB. The top edge follows the cursor and the height grows by
          // however far Y moved up, so the bottom stays where it was before clamping.
          case Buttons.RT:
            {
              n.Width = _x - m_onscreen.X + m_buttons[s_isDraggedButton].Width
                     - s_draggedDepl.X + m_buttons[s_isDraggedButton].Right
                     - m_buttons[Buttons.content].Right;
              oldY = m_onscreen.Y;
              n.Y = _y - s_draggedDepl.Y
                      + m_buttons[s_isDraggedButton].Y - m_buttons[Buttons.content].Y;
              n.Height += oldY - n.Y;

              break;
            }
          // Both the left and top edges follow the cursor, and width and height absorb the change,
          // so the right and bottom edges stay put before clamping.
          case Buttons.LT:
            {
              oldX = m_onscreen.X;
              oldY = m_onscreen.Y;

              n.X = _x - s_draggedDepl.X
                      + m_buttons[s_isDraggedButton].X - m_buttons[Buttons.content].X;
              n.Width += oldX - n.X;

              n.Y = _y - s_draggedDepl.Y
                      + m_buttons[s_isDraggedButton].Y - m_buttons[Buttons.content].Y;
              n.Height += oldY - n.Y;

              break;
            }
          // The left edge works as for LT and the height as for RB.
          case Buttons.LB:
            {
              oldX = m_onscreen.X;

              n.X = _x - s_draggedDepl.X
                      + m_buttons[s_isDraggedButton].X - m_buttons[Buttons.content].X;
              n.Width += oldX - n.X;

              n.Height = _y - m_onscreen.Y + m_buttons[s_isDraggedButton].Height
                       - s_draggedDepl.Y + m_buttons[s_isDraggedButton].Bottom
                       - m_buttons[Buttons.content].Bottom;

              break;
            }
          // Side handles use the tray's own X, Right, Y or Bottom where the corner handles use the
          // handle's rectangle.
          case Buttons.L:
            {
              oldX = m_onscreen.X;

              n.X = _x - s_draggedDepl.X + m_onscreen.X - m_buttons[Buttons.content].X;
              n.Width += oldX - n.X;


              break;
            }
          case Buttons.R:
            {
              n.Width = _x - m_onscreen.X + m_buttons[s_isDraggedButton].Width
                      - s_draggedDepl.X + m_onscreen.Right
                      - m_buttons[Buttons.content].Right;
              break;
            }
          case Buttons.T:
            {
              oldY = m_onscreen.Y;
          
              n.Y = _y - s_draggedDepl.Y + m_onscreen.Y - m_buttons[Buttons.content].Y;
              n.Height += oldY - n.Y;
              break;
            }
          case Buttons.B:
            {
              n.Height = _y - m_onscreen.Y + m_buttons[s_isDraggedButton].Height
                       - s_draggedDepl.Y + m_onscreen.Bottom
                       - m_buttons[Buttons.content].Bottom;
              break;
            }
          default: break;
        }
        // Passes the grabbed handle, not the one under the pointer, so the cursor shape holds for
        // the whole drag.
        SetCursor(s_isDraggedButton);
      }

      EnsureTrayInsideArea(ref n, ref old);

      // Clips n to the play puzzle's area. Rectangle.Intersect leaves n empty if the two do not
      // overlap, and clipping can bring n below the minimum size just enforced.
      n.Intersect(GameJigsaw.s_playPuzzle.m_area);

      m_onscreen = n;

      // Content is computed first so that p below holds its full rectangle: inset 44 pixels left
      // and right, 36 from the top and 28 from the bottom. A tray at (100,50) sized 416x256 gives
      // content (144,86,328,192).
      m_buttons[Buttons.content].X = m_onscreen.X + m_draggableMarginWidth + 36;
      m_buttons[Buttons.content].Y = m_onscreen.Y + m_buttonHeight + m_draggableMarginHeight - 4;
      m_buttons[Buttons.content].Width = m_onscreen.Width - m_draggableMarginWidth*2 - 72;
      m_buttons[Buttons.content].Height = m_onscreen.Height - (m_buttonHeight+m_draggableMarginHeight*2) - m_draggableMarginHeight*2;
      
      Rectangle p = m_buttons[Buttons.content];

      int buttonWidth = m_buttonWidth;
      int buttonHeight = m_buttonHeight;
      int borderWidth = m_draggableMarginWidth;
      int borderHeight = m_draggableMarginHeight;

      int TLx = m_onscreen.X;
      int TLy = m_onscreen.Y;
      int w = m_onscreen.Width;
      int h = m_onscreen.Height;
      int Rx = TLx + w - buttonWidth;
      int b;

      // Every entry, content included, starts as a 32x32 box at the content's top-left. The
      // assignments below override only what differs; for example, min, med and close keep this Y.
      for (b = 0; b < Buttons.count; b++)
      {
        m_buttons[b].X = m_buttons[Buttons.content].X;
        m_buttons[b].Y = m_buttons[Buttons.content].Y;
        m_buttons[b].Width = buttonWidth;
        m_buttons[b].Height = buttonHeight;
      }

      // The loop shrank the content entry to 32x32, so it is rebuilt from the same formulas as
      // above.
      m_buttons[Buttons.content].X = TLx+m_draggableMarginWidth + 36;
      m_buttons[Buttons.content].Y = TLy + m_buttonHeight + m_draggableMarginHeight - 4;
      m_buttons[Buttons.content].Width = w - m_draggableMarginWidth*2 - 72;
      m_buttons[Buttons.content].Height = h - (m_buttonHeight+m_draggableMarginHeight*2) - m_draggableMarginHeight*2;
      // Corner handles are 32x32 boxes centred on the content's corners. In the example, LT is at
      // (128,70) and RB at (456,262).
      m_buttons[Buttons.LT].X = p.X - buttonWidth/2;
      m_buttons[Buttons.LT].Y = p.Y - buttonHeight/2;
      m_buttons[Buttons.RT].X = p.X + p.Width - buttonWidth/2;
      m_buttons[Buttons.RT].Y = p.Y - buttonHeight/2; 
      m_buttons[Buttons.LB].X = p.X - buttonWidth/2;
      m_buttons[Buttons.LB].Y = p.Y + p.Height - buttonHeight/2;
      m_buttons[Buttons.RB].X = p.X + p.Width - buttonWidth/2;
      m_buttons[Buttons.RB].Y = p.Y + p.Height - buttonHeight/2;

      // Window buttons form a row ending 8 pixels left of the last button-wide slot. In the
      // example Rx is 484, which puts min at 412, med at 444 and close at 476.
      m_buttons[Buttons.min].X = Rx - 2 * buttonWidth - m_draggableMarginWidth;
      m_buttons[Buttons.med].X = Rx - 1 * buttonWidth - m_draggableMarginWidth;
      m_buttons[Buttons.close].X = Rx + 0 * buttonWidth - m_draggableMarginWidth;
      
      // The title handle starts 40 pixels in, which is the 8 + 32 that the title drag subtracts.
      m_buttons[Buttons.title].X = m_onscreen.X +  borderWidth + 32;
      m_buttons[Buttons.title].Y = m_onscreen.Y + borderHeight;
      m_buttons[Buttons.title].Width = 234;

      // Edge strips are 8 pixels thick and lie just inside the content edges, so WhatIs reports a
      // press there as a resize rather than a content press.
      m_buttons[Buttons.L].X = p.X;
      m_buttons[Buttons.L].Width = borderWidth;
      m_buttons[Buttons.L].Height = p.Height;

      m_buttons[Buttons.R].Width = borderWidth;
      m_buttons[Buttons.R].Height = p.Height;

      m_buttons[Buttons.T].X = p.X;
      m_buttons[Buttons.T].Width = p.Width;
      m_buttons[Buttons.T].Height = borderHeight;

      m_buttons[Buttons.B].Width = p.Width;
      m_buttons[Buttons.B].Height = borderHeight;

      m_buttons[Buttons.R].X = p.X + p.Width - borderWidth;
      m_buttons[Buttons.B].Y = p.Y + p.Height - borderHeight;

      // Pieces and their linked pieces move by the tray's change in position, so a tray moved from
      // X=100 to X=120 shifts each one by 20. Resizing from the left or top also shifts them,
      // because X or Y changes.
      int depX = n.X - old.X;
      int depY = n.Y - old.Y;
      for (int i = 0; i < m_pieces.Count; i++)
      {
        m_pieces[i].m_onscreen.X += depX;
        m_pieces[i].m_onscreen.Y += depY;

        for (int j = 0; j < m_pieces[i].m_linked.Count; j++)
        {
          m_pieces[i].m_linked[j].m_onscreen.X += depX;
          m_pieces[i].m_linked[j].m_onscreen.Y += depY;
        }
      }
    }

    /// <summary>
    /// Raises n to at least s_minWidth by s_minHeight, lets GameJigsaw.EnsureItIsVisible adjust it,
    /// then clamps its position into s_area.
    /// </summary>
    private void EnsureTrayInsideArea(ref Rectangle _n, ref Rectangle _old)
    {
      Rectangle area = Tray.s_area;

      _n.Width = _n.Width > Tray.s_minWidth ? _n.Width : Tray.s_minWidth;
      _n.Height = _n.Height > Tray.s_minHeight ? _n.Height : Tray.s_minHeight;
        
      GameJigsaw.EnsureItIsVisible(ref _n, area);
      _n.X = _n.X > area.X ? _n.X : area.X;
      _n.X = _n.X + _n.Width < area.X + area.Width ? _n.X : area.X + area.Width - _n.Width;
      _n.Y = _n.Y > area.Y ? _n.Y : area.Y;
      _n.Y = _n.Y + _n.Height < area.Y + area.Height ? _n.Y : area.Y + area.Height - _n.Height;
      // Y is clamped to the top a second time, so a tray taller than the area keeps its top edge
      // inside. With an area 2000 tall and a tray 2100 tall, the bottom clamp gives Y = -100 and
      // this line resets it to 0.
      _n.Y = _n.Y > area.Y ? _n.Y : area.Y;
    }

    /// <summary>
    /// Maps a Buttons index to a Windows Forms cursor, kept in s_cursor, and to a cursor mode sent
    /// to the play puzzle. Corners get diagonal cursors, side strips horizontal or vertical ones,
    /// and the title gets UpArrow. Anything else, including -1 and content, gets the defaults.
    /// </summary>
    private void SetCursor(int _button)
    {
      string tooltip = "";
      switch (_button)
      {
        case Buttons.LT:
          s_cursor = Cursors.SizeNWSE;
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.resizePuzzleBottomRight);
          break;
        case Buttons.RB:
          s_cursor = Cursors.SizeNWSE;
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.resizeTray);
          break;
        case Buttons.RT:
          s_cursor = Cursors.SizeNESW;
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.resizePuzzleBottomLeft);
          break;
        case Buttons.LB:
          s_cursor = Cursors.SizeNESW;
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.resizePuzzleTopRight);
          break;
        case Buttons.L:
          s_cursor = Cursors.SizeWE;
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.resizePuzzleRight);
          break;
        case Buttons.T:
          s_cursor = Cursors.SizeNS;
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.resizePuzzleBottom);
          break;
        case Buttons.R:
          s_cursor = Cursors.SizeWE;
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.resizePuzzleLeft);
          break;
        case Buttons.B:
          s_cursor = Cursors.SizeNS;
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.resizePuzzleTop);
          break;
        case Buttons.title:
          s_cursor = Cursors.UpArrow;
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.moveTray);
          break;
        default:
          s_cursor = s_defaultCursor;
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.normal);
          break;
      }
      s_cursorTooltip = tooltip;
    }

    /// <summary>
    /// Tiles nine frame pieces over m_onscreen after scaling the transform. frame1 to frame4 are
    /// the corners, frame5 and frame6 the top and bottom, frame7 and frame8 the left and right, and
    /// frame9 the interior.
    /// </summary>
    public void DrawTrayFrame(TempGraphics _g, float _sx, float _sy, System.Drawing.Color _colour)
    {
      _g.TransformScaleDX(_sx, _sy, 1);

      Animation[] animations = new Animation[9];
      for (int i = 0; i < 9; i++)
      {
        animations[i] = m_textureManager.GetAnimation("frame" + (i + 1));
      }


      // The tile step is frame1's source size less a 1-pixel border on each side, the same trim
      // applied to every source rectangle below. The step comes from frame1 alone and is used for
      // all nine pieces.
      int borderWidth = animations[0].m_srcArea.Width - 2;
      int borderHeight = animations[0].m_srcArea.Height - 2;

      // The last tile snaps flush with the right edge, and the tile before it is narrowed by the
      // overlap. With X=0, width 100 and a step of 30, tiles start at 0, 30, 60 and 70. The tile
      // at 60 is cut to 10 pixels, and the one at 90 moves back to 70, which ends the loop.
      for (int x = m_onscreen.X; x < m_onscreen.X + m_onscreen.Width; x += borderWidth)
      {
        int xw = 0;
        if (x > m_onscreen.X + m_onscreen.Width - borderWidth)
        {
          x = m_onscreen.X + m_onscreen.Width - borderWidth;
        }
        else if (x + borderWidth > m_onscreen.X + m_onscreen.Width - borderWidth)
        {
          xw = (x + borderWidth) - (m_onscreen.X + m_onscreen.Width - borderWidth);
        }

        // Rows use the same snapping and narrowing as columns.
        for (int y = m_onscreen.Y; y < m_onscreen.Y + m_onscreen.Height; y += borderHeight)
        {
          int yh = 0;
          int index = -1;
          if (y > m_onscreen.Y + m_onscreen.Height - borderHeight)
          {
            y = m_onscreen.Y + m_onscreen.Height - borderHeight;
          }
          else if (y + borderHeight > m_onscreen.Y + m_onscreen.Height - borderHeight)
          {
            yh = (y + borderHeight) - (m_onscreen.Y + m_onscreen.Height - borderHeight);
          }

          // The four corner tests come first, then the left and right columns before the top and
          // bottom rows, so a corner never gets an edge piece.
          if (x == m_onscreen.X && y == m_onscreen.Y) index = 0;
          else if (x == m_onscreen.X + m_onscreen.Width - borderWidth && y == m_onscreen.Y) index = 1;
          else if (x == m_onscreen.X && y == m_onscreen.Y + m_onscreen.Height - borderHeight) index = 2;
          else if (x == m_onscreen.X + m_onscreen.Width - borderWidth && y == m_onscreen.Y + m_onscreen.Height - borderHeight) index = 3;
          else if (x == m_onscreen.X) index = 6;
          else if (x == m_onscreen.X + m_onscreen.Width - borderWidth ) index = 7;
          else if (y == m_onscreen.Y) index = 4;
          else if (y == m_onscreen.Y + m_onscreen.Height - borderHeight) index = 5;
          else index = 8;

          if (index >= 0 && x <= m_onscreen.X + m_onscreen.Width - borderWidth && y <= m_onscreen.Y + m_onscreen.Height - borderHeight)
          {
            Vector3 pos = new Vector3(0, 0, 0);
            pos.X = x;
            pos.Y = y;


            Vector3 center = new Vector3(0, 0, 0);
            Rectangle rectangle = animations[index].m_srcArea;
            rectangle.Width -= 2;
            rectangle.X++;
            rectangle.Height -= 2;
            rectangle.Y++;


            rectangle.Width -= xw;
            rectangle.Height -= yh;

            // An overlap of a whole tile happens when a tile already lands on the last position,
            // as at x=60 with width 90 and step 30. The width would then be zero, so the full tile
            // is drawn instead.
            if (rectangle.Width == 0) rectangle.Width = borderWidth;
            if (rectangle.Height == 0) rectangle.Height = borderHeight;

            _g.DrawImageDX(ref m_textureManager.GetTexture("controls").m_texture, rectangle, center, pos, _colour);

          }
        }
      }
    }

    /// <summary>
    /// Draws the interface, then the held pieces with the content rectangle passed as their area.
    /// </summary>
    public void Draw(TempGraphics _g)
    {
      m_uiTrayInterface.Draw(_g);
      GameJigsaw.DrawPieces(_g, m_pieces, m_buttons[Buttons.content], false, false);
    }

    /// <summary>
    /// Returns the first Buttons index whose rectangle contains the point, checked in index order,
    /// or -1 when none does. A point inside both RB and content gives 3.
    /// </summary>
    public int WhatIs(int _x, int _y)
    {
      Point p = new Point(_x, _y);

      for (int i = 0; i < Buttons.count; i++)
      {
        if (m_buttons[i].Contains(p))
        {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// For corner, edge and title handles, starts a drag or resize by recording this tray, the
    /// handle and the grab offset. min and med only mark a pending size. -1 is ignored entirely.
    /// </summary>
    private void TreatButton(int _b, int _x, int _y)
    {
      if (_b != -1)
      {
        // Cleared first so that min, med and content leave no handle grabbed and take no grab
        // offset.
        s_isDraggedButton = -1;
        switch (_b)
        {
          case Buttons.LT:
            s_isDragged = this;
            s_isDraggedButton = Buttons.LT;
            break;
          case Buttons.RT:
            s_isDragged = this;
            s_isDraggedButton = Buttons.RT;
            break;
          case Buttons.LB:
            s_isDragged = this;
            s_isDraggedButton = Buttons.LB;
            break;
          case Buttons.RB:
            s_isDragged = this;
            s_isDraggedButton = Buttons.RB;
            break;
          case Buttons.L:
            s_isDragged = this;
            s_isDraggedButton = Buttons.L;
            break;
          case Buttons.T:
            s_isDragged = this;
            s_isDraggedButton = Buttons.T;
            break;
          case Buttons.R:
            s_isDragged = this;
            s_isDraggedButton = Buttons.R;
            break;
          case Buttons.B:
            s_isDragged = this;
            s_isDraggedButton = Buttons.B;
            break;
          case Buttons.min: 
            m_isMinimized = true;
            break;
          case Buttons.med: 
            m_isMaximized = true;
            break;
          case Buttons.title: 
            s_isDragged = this;
            s_isDraggedButton = Buttons.title;
            break;
          case Buttons.content: break;
          default: break;
        }

        if (-1 != s_isDraggedButton)
        {
          // Offset from the handle's top-left corner to the press point, kept for the whole drag.
          // For example, a press at 150 on a title handle at 140 stores 10.
          s_draggedDepl.X = _x - m_buttons[s_isDraggedButton].X;
          s_draggedDepl.Y = _y - m_buttons[s_isDraggedButton].Y;
        }

        // With the drag state just set, this relayout runs the grabbed handle's formula at the
        // press point. For min or med it applies the pending size.
        CalculateTraysButtons(_x, _y, true);
      }
    }

    /// <summary>
    /// The interface gets the press first, and its pressed control, matched by name, decides
    /// minimize, maximize or close. Otherwise the tray's own hit rectangles are tested and a drag
    /// or resize may start. Returns the Buttons index acted on, or -1 when nothing was hit.
    /// </summary>
    internal int Clicked(int _x, int _y)
    {
      int buttonClicked = 0;
      if (m_uiTrayInterface.m_visible)
        m_uiTrayInterface.MouseDown(_x, _y);

      switch (m_uiTrayInterface.m_controlPressed)
      {
        // Minimize and maximize swap which of the two overlapping controls is visible, then re-lay
        // out so the pending size is applied at the current position.
        case s_trayMinimize:
          m_isMinimized = true;
          m_isMaximized = false;
          m_uiTrayInterface.m_controlPressed = null;
          m_uiTrayInterface.HideControl(s_trayMinimize);
          m_uiTrayInterface.ShowControl(s_trayMaximize);
          CalculateTraysButtons(m_onscreen.X, m_onscreen.Y, true);
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.normal);
          return Buttons.min;
        case s_trayMaximize:
          m_isMinimized = false;
          m_isMaximized = true;
          m_uiTrayInterface.m_controlPressed = null;
          m_uiTrayInterface.ShowControl(s_trayMinimize);
          m_uiTrayInterface.HideControl(s_trayMaximize);
          CalculateTraysButtons(m_onscreen.X, m_onscreen.Y, true);
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.normal);
          return Buttons.med;
        case s_trayClose:
          CalculateTraysButtons(m_onscreen.X, m_onscreen.Y, true);
          GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.normal);
          // Close only closes the interface and returns Buttons.close, which is 6.
          Close();
          m_uiTrayInterface.m_controlPressed = null;
          return Buttons.close;
        default: break;
      } 
      // Clearing the pressed control keeps a later press from repeating the same action, because
      // the switch above reads it on every call.
      m_uiTrayInterface.m_controlPressed = null;
      buttonClicked = WhatIs(_x, _y);
      TreatButton(buttonClicked, _x, _y);
      return buttonClicked;
    }

    /// <summary>
    /// The interface sees the move first; if it reports handling it, the tray does nothing. Returns
    /// true only while this tray is being dragged, after laying it out at the cursor.
    /// </summary>
    internal bool MouseMoved(int _x, int _y, MouseButtons _mouseButtons)
    {
      if (m_uiTrayInterface.MouseMove(_x, _y, _mouseButtons))
        return false;

      if (s_isDragged == this)
      {
        CalculateTraysButtons(_x, _y, true);
        return true;
      }


      // Hover feedback is given only when the left button is not held. With no handle under the
      // pointer, the cursor is left as it was.
      int lastHoveredButton = WhatIs(_x, _y);
      if (-1 != lastHoveredButton && _mouseButtons != MouseButtons.Left)
      {
        SetCursor(lastHoveredButton);
      }
      return false;
    }

  }
}
