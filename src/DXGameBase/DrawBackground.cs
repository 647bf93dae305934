/*
 * Draws window frames and tiled backgrounds with Direct3D sprites through
 * TempGraphics.DrawImageDX. Source rectangles come from animations and textures held by the
 * TextureManager. The frame methods load nine animations named after the frame plus 1 to 9, used
 * as four corners, top, bottom, left and right edges and a center. They then either walk a
 * nine-slice grid or tile each edge on its own and place the corners last. The background methods
 * tile a texture or animation over a rectangle and clip the final column and row. Each tile steps
 * by its source size minus 2 and reads its source inset by one pixel per side, so drawn tiles abut
 * exactly while the outer pixel ring of every source is never sampled.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DXGameBase
{
  /// <summary>
  /// Holds only static methods and keeps no state between calls, so every call fetches its
  /// animations and textures from the texture manager again.
  /// </summary>
  public class DrawBackground
  {
    /// <summary>
    /// Dessine un cadre qui a une forme qui peut changer
    /// </summary>
    /// <param name="_g">Objet graphique factory</param>
    /// <param name="_textureManager">Gestionnaire de texture</param>
    /// <param name="_onscreen">Aire à afficher</param>
    /// <param name="_frameName">Nom du fond pour le cadre</param>
    /// <param name="_color">Couleur</param>
    /// <param name="_fillBackground">Remplir le fond?</param>
    /// <param name="_pattern">Pattern de remplissage</param>
    /// <param name="_drawPattern">Le fond est même si _fillBackground est à false mais il y a un second fond et ce bool à true)</param>
    public static void DrawIrregularPatternFrame(TempGraphics _g, ref TextureManager _textureManager, Rectangle _onscreen, string _frameName, Color _color, bool _fillBackground, string _pattern, bool _drawPattern)
    {
      // center stays at zero for every draw; vec carries the screen position of each tile and is
      // rewritten before each DrawImageDX call.
      Vector3 center = new Vector3(0, 0, 0);
      Vector3 vec = new Vector3(0, 0, 0);
      Rectangle textureRect = new Rectangle(0, 0, _onscreen.Width, _onscreen.Height);

      vec.X = _onscreen.X;
      vec.Y = _onscreen.Y;

      // Index i holds animation frameName plus (i+1): 0 to 3 are the corners (top-left, top-right,
      // bottom-left, bottom-right), 4 and 5 the top and bottom edges, 6 and 7 the left and right
      // edges, and 8 the center.
      Animation[] anims = new Animation[9];
      for (int i = 0; i < 9; ++i)
      {
        anims[i] = _textureManager.GetAnimation(_frameName + (i + 1));
      }
      
      // These first steps only size the fill inset: the top edge's width and the left edge's
      // height, each minus the 2 pixels lost to the source inset.
      int width_step = anims[4].m_srcArea.Width - 2;
      int height_step = anims[6].m_srcArea.Height - 2;

      //PAS bouger dans une région trop petite!!!!
      if (_fillBackground)
      {
        // The fill area is inset by one and a half steps on the left and right and one step on the
        // top and bottom. Example: steps 16 and 16 on (0,0,200,100) give (24,16,152,68). The
        // background is painted before the edges and corners so they cover its border.
        Rectangle fillarea = _onscreen;
        fillarea.X += width_step + (width_step/2);
        fillarea.Y += height_step;
        fillarea.Width -= 3 * width_step; 
        fillarea.Height -= 2 * height_step;
        DrawPatternBackground(_g, ref _textureManager, fillarea, _pattern, false);
      }
      else if (_drawPattern)
      {
        Rectangle fillarea = _onscreen;
        fillarea.X += width_step + (width_step / 2);
        fillarea.Y += height_step;
        fillarea.Width -= 3 * width_step;
        fillarea.Height -= 2 * height_step;
        // With no pattern fill, the frame's own ninth animation is tiled from the controls texture
        // in the same inset area.
        DrawBackground.DrawPatternBackgroundAnimation(_g, ref _textureManager, fillarea, "controls", _frameName + "9", false);
      }

      //top drawing
      width_step = anims[4].m_srcArea.Width - 2;
      height_step = anims[4].m_srcArea.Height - 2;

      // Top tiles begin 2 pixels before the top-left corner ends and stop 2 pixels after the
      // top-right corner begins, so the run slides under both corners, which are drawn over it at
      // the end.
      int x = _onscreen.X + anims[0].m_srcArea.Width-2; //Skip first

      while (x < _onscreen.X + _onscreen.Width - anims[1].m_srcArea.Width+2)
      {
        vec.X = x;
        vec.Y = _onscreen.Y;
        textureRect = anims[4].m_srcArea;
        // Only the last tile can pass the stop point, and its source width is cut to the span that
        // is left. Example: corners 34 wide, edge 18 wide (step 16), X 0 and width 100 give a stop
        // of 68. Tiles at 32 and 48 are whole, and the tile at 64 keeps 4 pixels, or 2 after the
        // inset.
        if (x + width_step > _onscreen.X + _onscreen.Width - anims[1].m_srcArea.Width + 2)
        {
          textureRect.Width = (_onscreen.X + _onscreen.Width - anims[1].m_srcArea.Width + 2) - x;
        }
        // The 1-pixel inset makes each drawn tile exactly one step wide and high, so consecutive
        // tiles meet without a gap.
        textureRect.X += 1;
        textureRect.Width -= 2;
        textureRect.Y += 1;
        textureRect.Height -= 2;
        _g.DrawImageDX(ref _textureManager.GetTexture("controls").m_texture, textureRect, center, vec, _color);

        x += width_step;
      }

      //bottom drawing
      width_step = anims[5].m_srcArea.Width - 2;
      height_step = anims[5].m_srcArea.Height - 2;

      // The bottom run spans from the bottom-left corner to the bottom-right corner with the same
      // 2-pixel overlap at each end as the top run.
      x = _onscreen.X + anims[2].m_srcArea.Width - 2; //Skip first

      while (x < _onscreen.X + _onscreen.Width - anims[3].m_srcArea.Width + 2)
      {
        vec.X = x;
        // Bottom tiles sit one step above the bottom, so their drawn body ends on the rectangle's
        // bottom side.
        vec.Y = _onscreen.Y + _onscreen.Height - height_step;
        textureRect = anims[5].m_srcArea;
        if (x + width_step > _onscreen.X + _onscreen.Width - anims[3].m_srcArea.Width + 2)
        {
          textureRect.Width = (_onscreen.X + _onscreen.Width - anims[3].m_srcArea.Width + 2) - x;
        }
        textureRect.X += 1;
        textureRect.Width -= 2;
        textureRect.Y += 1;
        textureRect.Height -= 2;
        _g.DrawImageDX(ref _textureManager.GetTexture("controls").m_texture, textureRect, center, vec, _color);

        x += width_step;
      }

      //left drawing
      width_step = anims[6].m_srcArea.Width - 2;
      height_step = anims[6].m_srcArea.Height - 2;

      // The top-left corner is drawn 32 pixels above the rectangle, so the left run starts 2
      // pixels above that corner's lower end, hence the minus 32.
      int y = _onscreen.Y + anims[0].m_srcArea.Height - 32-2; //skip first

      while (y < _onscreen.Y + _onscreen.Height - anims[2].m_srcArea.Height + 2)
      {
        // Left tiles sit 32 pixels inside the rectangle's left side rather than flush with it.
        vec.X = _onscreen.X+32;
        vec.Y = y;
        textureRect = anims[6].m_srcArea;
        // The last left tile's source height is cut so the run stops 2 pixels below where the
        // bottom-left corner begins.
        if (y + height_step > _onscreen.Y + _onscreen.Height - anims[2].m_srcArea.Height + 2)
        {
          textureRect.Height = (_onscreen.Y + _onscreen.Height - anims[2].m_srcArea.Height + 2) - y;
        }
        textureRect.Y += 1;
        textureRect.Height -= 2;
        textureRect.X += 1;
        textureRect.Width -= 2;
        _g.DrawImageDX(ref _textureManager.GetTexture("controls").m_texture, textureRect, center, vec, _color);

        y += height_step;
      }

      //right drawing
      width_step = anims[7].m_srcArea.Width - 2;
      height_step = anims[7].m_srcArea.Height - 2;

      // The right run starts under the top-right corner, with the same 32-pixel upward shift as
      // the left run.
      y = _onscreen.Y + anims[1].m_srcArea.Height - 32-2; //Skip first

      while (y < _onscreen.Y + _onscreen.Height - anims[3].m_srcArea.Height + 2)
      {
        // Right tiles end 32 pixels inside the rectangle's right side, mirroring the left run.
        vec.X = _onscreen.X + _onscreen.Width - width_step-32;
        vec.Y = y;
        textureRect = anims[7].m_srcArea;
        if (y + height_step > _onscreen.Y + _onscreen.Height - anims[3].m_srcArea.Height + 2)
        {
          textureRect.Height = (_onscreen.Y + _onscreen.Height - anims[3].m_srcArea.Height + 2) - y;
        }
        textureRect.Y += 1;
        textureRect.Height -= 2;
        textureRect.X += 1;
        textureRect.Width -= 2;
        _g.DrawImageDX(ref _textureManager.GetTexture("controls").m_texture, textureRect, center, vec, _color);

        y += height_step;
      }

      //corners
      vec.X = _onscreen.X;
      // Corners go last so they cover the ends of all four runs. Both top corners are raised 32
      // pixels above the rectangle, while the bottom corners align with its bottom.
      vec.Y = _onscreen.Y-32;
      textureRect = anims[0].m_srcArea;
      textureRect.X += 1;
      textureRect.Y += 1;
      textureRect.Width -= 2;
      textureRect.Height -= 2;
      _g.DrawImageDX(ref _textureManager.GetTexture("controls").m_texture, textureRect, center, vec, _color);
     
      textureRect = anims[1].m_srcArea;
      // Right and bottom corners are placed by their full source size before the inset is removed,
      // so each drawn image ends 2 pixels short of the rectangle's right or bottom side.
      vec.X = _onscreen.X + _onscreen.Width - textureRect.Width;
      vec.Y = _onscreen.Y - 32;
      textureRect.X += 1;
      textureRect.Y += 1;
      textureRect.Width -= 2;
      textureRect.Height -= 2;
      _g.DrawImageDX(ref _textureManager.GetTexture("controls").m_texture, textureRect, center, vec, _color);
      
      textureRect = anims[2].m_srcArea;
      vec.X = _onscreen.X;
      vec.Y = _onscreen.Y + _onscreen.Height - textureRect.Height;
      textureRect.X += 1;
      textureRect.Y += 1;
      textureRect.Width -= 2;
      textureRect.Height -= 2;
      _g.DrawImageDX(ref _textureManager.GetTexture("controls").m_texture, textureRect, center, vec, _color);
     
      textureRect = anims[3].m_srcArea;
      vec.X = _onscreen.X + _onscreen.Width - textureRect.Width;
      vec.Y = _onscreen.Y + _onscreen.Height - textureRect.Height;
      textureRect.X += 1;
      textureRect.Y += 1;
      textureRect.Width -= 2;
      textureRect.Height -= 2;
      _g.DrawImageDX(ref _textureManager.GetTexture("controls").m_texture, textureRect, center, vec, _color);
    }

    /// <summary>
    /// Dessine un cadre qui a une forme qui peut changer
    /// </summary>
    /// <param name="g">Objet graphique factory</param>
    /// <param name="textureManager">Gestionnaire de texture</param>
    /// <param name="_onscreen">Aire à afficher</param>
    /// <param name="_frameName">Nom du fond pour le cadre</param>
    /// <param name="_color">Couleur</param>
    /// <param name="_fillBackground">Remplir le fond?</param>
    /// <param name="_pattern">Pattern de remplissage</param>
    public static void DrawPatternFrame(TempGraphics _g, ref TextureManager _textureManager, Rectangle _onscreen, string _frameName, Color _color, bool _fillBackground, string _pattern)
    {
      Vector3 center = new Vector3(0, 0, 0);
      Vector3 vec = new Vector3(0, 0, 0);
      Rectangle textureRect = new Rectangle(0, 0, _onscreen.Width, _onscreen.Height);
      vec.X = _onscreen.X;
      vec.Y = _onscreen.Y;

      Animation[] anims = new Animation[9];
      for (int i = 0; i < 9; ++i)
      {
        anims[i] = _textureManager.GetAnimation(_frameName + (i + 1));
      }

      
      // Every grid cell is one step wide and one step high, taken from the top edge's width and
      // the left edge's height. The same step applies to every cell even when that cell's own
      // animation has a different size.
      int width_step = anims[4].m_srcArea.Width - 2;
      int height_step = anims[6].m_srcArea.Height - 2;
      //PAS bouger dans une région trop petite!!!!
      for (int x = _onscreen.X; x < _onscreen.X + _onscreen.Width; x+=width_step)
      {
        int colwrap = 0;
        // A column that would start past the last slot is pulled back onto it, which right-aligns
        // the final column.
        if (x > _onscreen.X + _onscreen.Width - width_step)
        {
          x = (_onscreen.X + _onscreen.Width - width_step);
        }
        else if (x + width_step > _onscreen.X + _onscreen.Width - width_step)
        {
          // A column that runs into the last slot is trimmed by the overlap, colwrap, so it stops
          // where the last column begins. Example: X 0, width 100, step 30 give a last slot at 70.
          // Columns at 0 and 30 are whole, the one at 60 loses 20 pixels, and the next step to 90
          // is clamped back to 70.
          colwrap = x + width_step - (_onscreen.X + _onscreen.Width - width_step);
        }

        // Rows use the same clamp and trim vertically, restarting from the top for each column.
        for (int y = _onscreen.Y; y < _onscreen.Y + _onscreen.Height; y+=height_step)
        {
          int rowwrap = 0;
          int side; //-1 no draw, 0 up-left, 1 up-right, 2 down-left, 3 down-right, 4 up, 5 down, 6 left, 7 right, 8 good
          if (y > _onscreen.Y + _onscreen.Height - height_step)
          {
             y = (_onscreen.Y + _onscreen.Height - height_step);
          }
          else if (y + height_step > _onscreen.Y + _onscreen.Height - height_step)
          {
            rowwrap = y + height_step - (_onscreen.Y + _onscreen.Height - height_step);
          }
          // Corner tests come first so a corner cell is never taken for an edge. The left and
          // right columns are checked before the top and bottom rows, and whatever remains is
          // center.
          if (x == _onscreen.X && y == _onscreen.Y)
          {
            side = 0;
          }
          else if (x == _onscreen.X + _onscreen.Width - width_step && y == _onscreen.Y)
          {
            side = 1;
          }
          else if (x == _onscreen.X && y == _onscreen.Y + _onscreen.Height - height_step)
          {
            side = 2;
          }
          else if (x == _onscreen.X + _onscreen.Width - width_step && y == _onscreen.Y + _onscreen.Height - height_step)
          {
            side = 3;
          }
          else if (x == _onscreen.X)
          {
            side = 6;
          }
          else if (x == _onscreen.X + _onscreen.Width - width_step)
          {
            side = 7;
          }
          else if (y == _onscreen.Y)
          {
            side = 4;
          }
          else if (y == _onscreen.Y + _onscreen.Height - height_step)
          {
            side = 5;
          }
          else
          {
            side = 8;
          }
          
          //dessin
          if (side >= 0 && x <= _onscreen.X + _onscreen.Width - width_step && y <= _onscreen.Y + _onscreen.Height - height_step)
          {
            vec.X = x;
            vec.Y = y;
            textureRect = anims[side].m_srcArea;
            // The wrap is removed from the chosen piece's full source before the 1-pixel inset is
            // taken.
            textureRect.Width = textureRect.Width - colwrap;
            textureRect.Height = textureRect.Height - rowwrap;
            textureRect.X += 1;
            textureRect.Y += 1;
            textureRect.Width -= 2;
            textureRect.Height -= 2;
            // A width of exactly zero means the column reached the last slot by stepping and was
            // trimmed by a whole step, so it falls back to a full step. Example: width 90, step
            // 30, source 32: at x 60, colwrap is 30 and 32−30−2 is 0, so 30 is used.
            if (textureRect.Width == 0)
            {
              textureRect.Width = width_step;
            }
            if (textureRect.Height == 0)
            {
              textureRect.Height = height_step;
            }
            if (!_fillBackground || side != 8) //do not draw the center when the pattern background is on, it interfer in the sampling of the image
            {
            _g.DrawImageDX(ref _textureManager.GetTexture("controls").m_texture, textureRect, center, vec, _color);
            }
          }
        }
      }
      if (_fillBackground)
      {
        // The pattern fills the inner area one step in from each side, drawn after the border,
        // where the skipped center cells would have been.
        Rectangle fillarea = _onscreen;
        fillarea.X += width_step ;
        fillarea.Y += height_step;
        fillarea.Width -= 2 * width_step;
        fillarea.Height -= 2 * height_step;
        DrawPatternBackground(_g, ref _textureManager, fillarea, _pattern, false);
      }
    }

    /// <summary>
    /// Dessine un cadre de fenêtre de debug
    /// </summary>
    /// <param name="g">Objet de dessin</param>
    /// <param name="textureManager">Gestionnaire de texture</param>
    /// <param name="onscreen">Aire à dessiner</param>
    /// <param name="color">Couleur</param>
    public static void DrawDebugFrame(TempGraphics _g, ref TextureManager _textureManager, Rectangle _onscreen, Color _color)
    {
      Vector3 center = new Vector3(0, 0, 0);
      Vector3 vec = new Vector3(0, 0, 0);
      Rectangle textureRect = new Rectangle(0, 0, _onscreen.Width, _onscreen.Height);
      vec.X = _onscreen.X;
      vec.Y = _onscreen.Y;
      // A fixed 2 by 2 source at (400,14) in the buttons texture serves every cell, so the result
      // is a thin outline in the given colour.
      Animation anim = new Animation("", "buttons", new Rectangle(400, 14, 2, 2));

      // With 2-pixel steps, the grid walk, clamp and trim match DrawPatternFrame. Here the source
      // is not inset, and a trimmed size of zero or less falls back to a full step.
      int width_step = 2;
      int height_step = 2;
      //PAS bouger dans une région trop petite!!!!
      for (int x = _onscreen.X; x < _onscreen.X + _onscreen.Width; x += width_step)
      {
        int colwrap = 0;
        if (x > _onscreen.X + _onscreen.Width - width_step)
        {
          x = (_onscreen.X + _onscreen.Width - width_step);
        }
        else if (x + width_step > _onscreen.X + _onscreen.Width - width_step)
        {
          colwrap = x + width_step - (_onscreen.X + _onscreen.Width - width_step);
        }

        for (int y = _onscreen.Y; y < _onscreen.Y + _onscreen.Height; y += height_step)
        {
          int rowwrap = 0;
          int side; //-1 no draw, 0 up-left, 1 up-right, 2 down-left, 3 down-right, 4 up, 5 down, 6 left, 7 right, 8 good
          if (y > _onscreen.Y + _onscreen.Height - height_step)
          {
            y = (_onscreen.Y + _onscreen.Height - height_step);
          }
          else if (y + height_step > _onscreen.Y + _onscreen.Height - height_step)
          {
            rowwrap = y + height_step - (_onscreen.Y + _onscreen.Height - height_step);
          }
          if (x == _onscreen.X && y == _onscreen.Y)
          {
            side = 0;
          }
          else if (x == _onscreen.X + _onscreen.Width - width_step && y == _onscreen.Y)
          {
            side = 1;
          }
          else if (x == _onscreen.X && y == _onscreen.Y + _onscreen.Height - height_step)
          {
            side = 2;
          }
          else if (x == _onscreen.X + _onscreen.Width - width_step && y == _onscreen.Y + _onscreen.Height - height_step)
          {
            side = 3;
          }
          else if (x == _onscreen.X)
          {
            side = 6;
          }
          else if (x == _onscreen.X + _onscreen.Width - width_step)
          {
            side = 7;
          }
          else if (y == _onscreen.Y)
          {
            side = 4;
          }
          else if (y == _onscreen.Y + _onscreen.Height - height_step)
          {
            side = 5;
          }
          else
          {
            side = 8;
          }

          //dessin
          if (side >= 0 && x <= _onscreen.X + _onscreen.Width - width_step && y <= _onscreen.Y + _onscreen.Height - height_step)
          {
            vec.X = x;
            vec.Y = y;
            textureRect = anim.m_srcArea;
            textureRect.Width = textureRect.Width - colwrap;
            textureRect.Height = textureRect.Height - rowwrap;
            if (textureRect.Width <= 0)
            {
              textureRect.Width = width_step;
            }
            if (textureRect.Height <= 0)
            {
              textureRect.Height = height_step;
            }
            // Center cells are never drawn, so only the outline appears and the inside is left as
            // it was.
            if (side != 8)
            {
              
              _g.DrawImageDX(ref _textureManager.GetTexture("buttons").m_texture, textureRect, center, vec, _color);
            }
          }
        }
      }
    }

    /// <summary>
    /// Dessine un fond décoratif
    /// </summary>
    /// <param name="g">Objet graphique factory</param>
    /// <param name="textureManager">Gestionnaire de texture</param>
    /// <param name="_onscreen">Aire à afficher</param>
    /// <param name="_texture">Texture du pattern</param>
    /// <param name="_grayed">Griser?</param>
    public static void DrawPatternBackground(TempGraphics _g, ref TextureManager _textureManager, Rectangle _onscreen, string _texture, bool _grayed)
    {
      Vector3 center = new Vector3(0, 0, 0);
      Vector3 vec = new Vector3(0, 0, 0);
      Rectangle textureRect = new Rectangle(0, 0, _onscreen.Width, _onscreen.Height);
      // The texture's original size sets the tile: each step is that size minus 2.
      TextureWrap texture = _textureManager.GetTexture(_texture);
      Color color = Color.White;
      // When grayed, every tile is tinted gray instead of drawn in white.
      if (_grayed == true)
      { color = Color.Gray; }

      vec.X = _onscreen.X;
      vec.Y = _onscreen.Y;

      //PAS bouger dans une région trop petite!!!!
      for (int x = _onscreen.X; x < _onscreen.X + _onscreen.Width; x += texture.m_originalWidth - 2)
      {
        int colwrap = 0;
        if (x + texture.m_originalWidth - 2 > _onscreen.X + _onscreen.Width)
        {
          // colwrap is how far this tile would spill past the right side. Example: original width
          // 66 (step 64), X 0, width 150: tiles at 0 and 64 are whole, and the tile at 128 spills
          // 42, leaving 66−42−2 = 22 pixels that end at 150.
          colwrap = x + texture.m_originalWidth - 2 - (_onscreen.X + _onscreen.Width);
        }

        for (int y = _onscreen.Y; y < _onscreen.Y + _onscreen.Height; y += texture.m_originalHeight - 2)
        {
          int rowwrap = 0;

          // The same spill is measured downward for the last row.
          if (y + texture.m_originalHeight - 2 > _onscreen.Y + _onscreen.Height)
          {
            rowwrap = y + texture.m_originalHeight - 2 - (_onscreen.Y + _onscreen.Height);
          }
          //dessin
          if (x < _onscreen.X + _onscreen.Width && y < _onscreen.Y + _onscreen.Height)
          {
            vec.X = x;
            vec.Y = y;
            // The source starts as the whole texture from its origin, before the wrap trim and the
            // inset.
            textureRect =new Rectangle(0,0,texture.m_originalWidth, texture.m_originalHeight);
            textureRect.Width = textureRect.Width - colwrap;
            textureRect.Height = textureRect.Height - rowwrap;
            textureRect.X += 1;
            textureRect.Y += 1;
            textureRect.Width -= 2;
            textureRect.Height -= 2;

            if (textureRect.Width == 0)
            {
              textureRect.Width = texture.m_originalWidth - 2;
            }
            if (textureRect.Height == 0)
            {
              textureRect.Height = texture.m_originalHeight - 2;
            }

            _g.DrawImageDX(ref texture.m_texture, textureRect, center, vec, color);
          }
        }
      }
    }

    /// <summary>
    /// Dessine un fond décoratif
    /// </summary>
    /// <param name="g">Objet graphique factory</param>
    /// <param name="textureManager">Gestionnaire de texture</param>
    /// <param name="_onscreen">Aire à afficher</param>
    /// <param name="_texture">Texture du pattern</param>
    /// <param name="_animation">Animation du pattern</param>
    /// <param name="_grayed">Griser?</param>
    public static void DrawPatternBackgroundAnimation(TempGraphics _g, ref TextureManager _textureManager, Rectangle _onscreen, string _texture, string _animation, bool _grayed)
    {
      Vector3 center = new Vector3(0, 0, 0);
      Vector3 vec = new Vector3(0, 0, 0);
      Rectangle textureRect ;
      TextureWrap texture = _textureManager.GetTexture(_texture);
      // The animation selects a sub-rectangle of the named texture, and that rectangle's size
      // minus 2 is the tile step.
      Animation anim = _textureManager.GetAnimation(_animation);
      Color color = Color.White;
      if (_grayed == true)
      { color = Color.Gray; }

      vec.X = _onscreen.X;
      vec.Y = _onscreen.Y;

      int w = anim.m_srcArea.Width - 2;
      int h = anim.m_srcArea.Height - 2;
      //PAS bouger dans une région trop petite!!!!
      for (int x = _onscreen.X; x < _onscreen.X + _onscreen.Width; x += w)
      {
        int colwrap = 0;
        // The last column and row are clipped the same way as in DrawPatternBackground.
        if (x + w > _onscreen.X + _onscreen.Width)
        {
          colwrap = x + w - (_onscreen.X + _onscreen.Width);
        }

        for (int y = _onscreen.Y; y < _onscreen.Y + _onscreen.Height; y += h)
        {
          int rowwrap = 0;

          if (y + h > _onscreen.Y + _onscreen.Height)
          {
            rowwrap = y + h - (_onscreen.Y + _onscreen.Height);
          }
          //dessin
          if (x < _onscreen.X + _onscreen.Width && y < _onscreen.Y + _onscreen.Height)
          {
            vec.X = x;
            vec.Y = y;
            // Trim and inset start from the animation's area instead of the whole texture.
            textureRect = anim.m_srcArea;
            textureRect.Width = textureRect.Width - colwrap;
            textureRect.Height = textureRect.Height - rowwrap;
            textureRect.X += 1;
            textureRect.Y += 1;
            textureRect.Width -= 2;
            textureRect.Height -= 2;


            if (textureRect.Width == 0)
            {
              textureRect.Width = w;
            }
            if (textureRect.Height == 0)
            {
              textureRect.Height = h;
            }


            _g.DrawImageDX(ref texture.m_texture, textureRect, center, vec, color);
          }
        }
      }
    }

    /// <summary>
    /// Dessine un cadre qui a une forme qui peut changer
    /// </summary>
    /// <param name="_g">Objet graphique factory</param>
    /// <param name="_textureManager">Gestionnaire de texture</param>
    /// <param name="_onscreen">Aire à afficher</param>
    /// <param name="_frameName">Nom du fond pour le cadre</param>
    /// <param name="_colour">Couleur</param>
    public static void DrawTrayFrame(TempGraphics _g, ref TextureManager _textureManager, Rectangle _onscreen, string _frameName, Color _colour)
    {
      Vector3 center = new Vector3(0, 0, 0);
      Vector3 vec = new Vector3(0, 0, 0);
      Rectangle textureRect = new Rectangle(0, 0, _onscreen.Width, _onscreen.Height);
      vec.X = _onscreen.X;
      vec.Y = _onscreen.Y;

      Animation[] anims = new Animation[9];
      for (int i = 0; i < 9; ++i)
      {
        anims[i] = _textureManager.GetAnimation(_frameName + (i + 1));
      }


      // Unlike DrawPatternFrame, both steps come from the top-left corner's size, so every cell is
      // sized by that corner minus 2.
      int width_step = anims[0].m_srcArea.Width - 2;
      int height_step = anims[0].m_srcArea.Height - 2;
      //PAS bouger dans une région trop petite!!!!
      for (int x = _onscreen.X; x < _onscreen.X + _onscreen.Width; x += width_step)
      {
        int colwrap = 0;
        if (x > _onscreen.X + _onscreen.Width - width_step)
        {
          x = (_onscreen.X + _onscreen.Width - width_step);
        }
        else if (x + width_step > _onscreen.X + _onscreen.Width - width_step)
        {
          colwrap = x + width_step - (_onscreen.X + _onscreen.Width - width_step);
        }

        for (int y = _onscreen.Y; y < _onscreen.Y + _onscreen.Height; y += height_step)
        {
          int rowwrap = 0;
          int side; //-1 no draw, 0 up-left, 1 up-right, 2 down-left, 3 down-right, 4 up, 5 down, 6 left, 7 right, 8 good
          // Rows are clamped and trimmed the same way as columns, so the last row is
          // bottom-aligned.
          if (y > _onscreen.Y + _onscreen.Height - height_step)
          {
            y = (_onscreen.Y + _onscreen.Height - height_step);
          }
          else if (y + height_step > _onscreen.Y + _onscreen.Height - height_step)
          {
            rowwrap = y + height_step - (_onscreen.Y + _onscreen.Height - height_step);
          }
          if (x == _onscreen.X && y == _onscreen.Y)
          {
            side = 0;
          }
          else if (x == _onscreen.X + _onscreen.Width - width_step && y == _onscreen.Y)
          {
            side = 1;
          }
          else if (x == _onscreen.X && y == _onscreen.Y + _onscreen.Height - height_step)
          {
            side = 2;
          }
          else if (x == _onscreen.X + _onscreen.Width - width_step && y == _onscreen.Y + _onscreen.Height - height_step)
          {
            side = 3;
          }
          else if (x == _onscreen.X)
          {
            side = 6;
          }
          else if (x == _onscreen.X + _onscreen.Width - width_step)
          {
            side = 7;
          }
          else if (y == _onscreen.Y)
          {
            side = 4;
          }
          else if (y == _onscreen.Y + _onscreen.Height - height_step)
          {
            side = 5;
          }
          else
          {
            side = 8;
          }

          //dessin
          if (side >= 0 && x <= _onscreen.X + _onscreen.Width - width_step && y <= _onscreen.Y + _onscreen.Height - height_step)
          {
            vec.X = x;
            vec.Y = y;
            textureRect = anims[side].m_srcArea;
            textureRect.Width = textureRect.Width - colwrap;
            textureRect.Height = textureRect.Height - rowwrap;
            textureRect.X += 1;
            textureRect.Y += 1;
            textureRect.Width -= 2;
            textureRect.Height -= 2;
            if (textureRect.Width == 0)
            {
              textureRect.Width = width_step;
            }
            if (textureRect.Height == 0)
            {
              textureRect.Height = height_step;
            }

            // Every cell is drawn, center included, and no pattern fill is added afterwards.
            _g.DrawImageDX(ref _textureManager.GetTexture("controls").m_texture, textureRect, center, vec, _colour);
          }
        }
      }

    }
  }
}
