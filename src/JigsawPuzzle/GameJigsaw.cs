/*
 * Runs one jigsaw or hidden-object board. It reads piece layouts from a text file, then either
 * restores a saved game or scatters the pieces. It handles picking, dragging, box selection,
 * snapping, autosolve and Direct3D drawing. Board pieces are kept in m_pieces as group heads, and
 * the pieces joined to each head sit in its m_linked. A picked-up group moves to m_selectedPieces
 * and goes back to the board or a tray when it is dropped. The static pick, connect and draw
 * methods read shared state through s_playPuzzle, m_image and mouseDepl, and Timer advances the
 * intro, autosolve and found-object animations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DXGameBase;

namespace JigsawPuzzle
{
	/// <summary>
	/// There is one instance per board, but many fields are static and so shared by every instance:
	/// the managers, the three textures, the pause and gray flags, s_playPuzzle and the drag
	/// offset.
	/// </summary>
	public class GameJigsaw : Game
	{
		/// <summary>
		/// Cursor ids for SetCursor, drawn from the "cursor" + id animations.
		/// </summary>
		public class CursorMode
		{
			public const int normal = 0;
			public const int resizePuzzleTopRight = AW_Platform_Cursors.IDC_SIZENWSE;
			public const int resizeTray = AW_Platform_Cursors.IDC_SIZENESW;
			public const int resizePuzzleBottomLeft = AW_Platform_Cursors.IDC_SIZESWNE;
			public const int resizePuzzleBottomRight = AW_Platform_Cursors.IDC_SIZESENW;
			public const int resizePuzzleRight = AW_Platform_Cursors.IDC_SIZEWE;
			public const int resizePuzzleLeft = AW_Platform_Cursors.IDC_SIZEEW;
			public const int resizePuzzleBottom = AW_Platform_Cursors.IDC_SIZENS;
			public const int resizePuzzleTop = AW_Platform_Cursors.IDC_SIZESN;
			public const int moveTray = AW_Platform_Cursors.IDC_SELECTSUCCES;
		}

		/// <summary>
		/// Pixels taken off a shadow's width or height when the clip has already narrowed the
		/// visible part on that side.
		/// </summary>
		const int SHADOW_OFFSET = 4;

		/// <summary>
		/// Both colours are reloaded from the colour manager on every shadow or piece draw, so
		/// these starting values only last until the first draw.
		/// </summary>
		static public Color m_shadowColor = Color.FromArgb(128, 0, 0, 0);
		static public Color m_selectionColor = Color.FromArgb(255, 200, 120, 120);
		/// <summary>
		/// Largest Manhattan distance, in pixels, by which two neighbours may miss their solved
		/// offset and still snap; the test is strict, and SetSnapDistance sets the value.
		/// </summary>
		static int			s_snapDistance = 10;
		/// <summary>
		/// Offset from the mouse to the top-left of the piece hit last, written by TryToPickPiece
		/// and added to the mouse position while dragging.
		/// </summary>
		static Point		mouseDepl = new Point();

		/// <summary>
		/// Keys under which the textures and animations are stored in the texture manager;
		/// CreatePuzzle deletes and re-adds them under the same keys.
		/// </summary>
		const string		s_puzzleImg = "puzzle_img";
		const string		s_ghostImg = "ghost_img";
		const string		s_rubberImg = "rubber_img";
		const string		s_patternImg = "pattern_img";
		const string		s_originalImg = "original_img";

		/// <summary>
		/// Ticks left in the current autosolve slide; 0 means no slide is running and the next
		/// AutosolveOnePiece call chooses a new pair.
		/// </summary>
		int				m_autosolveSlidingStep = 0;
		Piece			m_autosolvePiece0;
		Piece			m_autosolvePiece1;

		/// <summary>
		/// While false, the mouse handlers and Paint return at once.
		/// </summary>
		public bool			m_visible = false;
		/// <summary>
		/// Static, so pausing stops the clock of every instance; Paint adds no time while it or
		/// m_grayed is set.
		/// </summary>
		public static bool	m_paused = false;
		public static bool	m_grayed = false;

		public static TextureManager	m_textureManager;
		public static FontManager		m_fontManager;
		public static ColourManager		m_colourManager;
		public static TextsManager		m_textsManager;

		/// <summary>
		/// The puzzle texture that holds every piece's cut-out pixels; the static draw and pick
		/// methods read from it through each piece's m_compact rectangle.
		/// </summary>
		public static TextureWrap		m_image;
		public static TextureWrap		m_ghostImage;
		public static TextureWrap		m_originalImage;

		public string					m_thumbnailID;
		public int						m_levelID;

		public string					m_debug = "";
		int								m_debugCount = 0;
		public float					m_sx = 1.0f;
		public float					m_sy = 1.0f;

		public bool						m_showGhost = true;

		/// <summary>
		/// The static pick, connect and draw methods read the find-object flag, scale, board area
		/// and last click point through this field, so it must refer to the active board before
		/// those methods run.
		/// </summary>
		public static GameJigsaw	s_playPuzzle;
		public Trays				m_trays;
		public string				m_userName = "";

		private string				m_path;
		private string				m_tempPath;
		private string				m_positionsFileName;
		public  string				m_imageFileName;
		private string				m_saveFileName;
		private string				m_traysFileName;

		/// <summary>
		/// Group heads that are held or floating; they are drawn after the board and trays, so they
		/// appear on top.
		/// </summary>
		public List<Piece>			m_selectedPieces = new List<Piece>();
		/// <summary>
		/// When set, box selection and blowing act on this tray's pieces instead of the board's.
		/// </summary>
		public Tray					m_rubberTray;

		/// <summary>
		/// Band rectangle, normalised and clipped to the board, written by Paint and read by the
		/// box-selection code.
		/// </summary>
		Rectangle		m_rubberRectangle = new Rectangle();
		int				m_rubberX;
		int				m_rubberY;
		int				m_rubberToX;
		int				m_rubberToY;
		/// <summary>
		/// Ids (m_originalCount) of the candidate pieces, captured in list order when a band
		/// starts, so that selection can keep the drawing order.
		/// </summary>
		List<int>		m_rubberOrder = null;
		public bool		m_rubber = false;
		/// <summary>
		/// Set when a band selection was released with pieces in it; the group then follows the
		/// mouse until a click drops it or grabs one of its pieces.
		/// </summary>
		bool			m_rubberedFloating = false;
		/// <summary>
		/// Enables shadows and the selection-counter lift when pieces are drawn.
		/// </summary>
		bool			m_selectionCompleted = false;

		public Cutout		m_cutout = null;

		public Rectangle	m_area;
		public TimeSpan		m_time;
		public DateTime		m_startTime;
		public Scores		m_scores;
		public bool			m_gameCompleted = false;
		/// <summary>
		/// Largest right and bottom edge of the solved layout, used to centre the solved picture
		/// for the intro and autosolve.
		/// </summary>
		Rectangle			m_puzzleSize = new Rectangle(0,0,1,1);

		/// <summary>
		/// Board group heads, drawn in list order, so the last one is on top and is hit first.
		/// </summary>
		private List<Piece>	m_pieces = new List<Piece>();
		public int			m_countPieces = 0;
		public int			m_countConnectedPieces = 0;
		public int			m_cursor = 0;

		/// <summary>
		/// Last mouse-up point; Connect places its snap explosion here.
		/// </summary>
		int					m_mouseClickX = 0;
		int					m_mouseClickY = 0;

		private ObjectsList		m_objectsList;
		Piece					m_foundObject;
		/// <summary>
		/// Frames left in the 40-frame flight of a found object, from its spot to the board centre
		/// and then to its list entry.
		/// </summary>
		int						m_foundObjectStep;
		bool					m_findObjectMode = false;
		UInterface				m_uiHiddenObjects;

		/// <summary>
		/// Intro frames left out of 20, and each board piece's scattered position that the intro
		/// ends at.
		/// </summary>
		int						m_entryCount = 0;
		List<Position>			m_entryListTarget = new List<Position>();

		public GameJigsaw(Device _device, Rectangle _area, TextureManager _textureManager, FontManager _fontManager, ColourManager _colourManager, TextsManager _textsManager, string _path, string _tempPath)
		{
			// Tray.s_area is static, so creating a board resets the area that every tray shares.
			Tray.s_area			= _area;

			m_path				= _path;
			m_tempPath			= _tempPath;
			m_area				= _area;
			m_textureManager	= _textureManager;
			m_fontManager		= _fontManager;
			m_colourManager		= _colourManager;
			m_textsManager		= _textsManager;

			m_trays				= new Trays(m_textureManager, m_fontManager, m_colourManager, m_textsManager, m_path, m_sx, m_sy);
		}

		public void ShowPicture()
		{
			m_trays.ShowPicture();
		}

		public void HidePicture()
		{
			m_trays.HidePicture();
		}

		public void LoadPicture()
		{
			m_trays.LoadPicture();
		}

		public void SetCursor(int _cursor)
		{
			m_cursor = _cursor;
		}

		public void SetScale(float _sx, float _sy)
		{
			m_sx = _sx;
			m_sy = _sy;

			m_trays.SetScale(_sx, _sy);
		}

		public void SetHiddenObjectMode(bool _findObjectMode)
		{
			m_findObjectMode = _findObjectMode;
		}

		/// <summary>
		/// Loads the layout and save state, optionally picks the objects to find, and then rebuilds
		/// the puzzle, ghost and original textures. In jigsaw mode it paints the picture into the
		/// piece cut-outs.
		/// </summary>
		public void CreatePuzzle(string _filename, Device _device)
		{
			Load(_filename);
			m_cursor = CursorMode.normal;


			// Size of the solved layout, used as the size at which the original image is loaded.
			Size s = GetPosMaxExtents();

			if (m_findObjectMode)
			{
				// Load has already run NewGame in this mode, which built an objects list; the list
				// built here replaces it.
				List<string>	_strlist = new List<string>();
				Random _rand = new Random();

				// The distinct names are counted, so a duplicate is redrawn only while one is left.
				List<string>	_names = new List<string>();
				foreach (Piece p in m_pieces)
					if (!_names.Contains(p.m_name))
						_names.Add(p.m_name);

				// Ten draws at most, each adding at most one name; a draw that lands on an empty
				// name adds nothing.
				for (int i=0; i<10; i++)
				{
					// NextDouble is below 1, so the product truncates to 0..Count-1 and the modulo
					// keeps it there; at least one piece is needed, because a modulo by zero
					// throws.
					int _r = (int) (_rand.NextDouble() * m_pieces.Count) % m_pieces.Count;
					if (!_strlist.Contains(m_pieces[_r].m_name) && m_pieces[_r].m_name != "")
					{
						_strlist.Add(m_pieces[_r].m_name);
					}
					else if (_strlist.Contains(m_pieces[_r].m_name) && _strlist.Count < _names.Count)
					{
						while (_strlist.Contains(m_pieces[_r].m_name))
							_r = (int) (_rand.NextDouble() * m_pieces.Count) % m_pieces.Count;
						_strlist.Add(m_pieces[_r].m_name);
					}
				}

				m_objectsList		= new ObjectsList(_strlist, m_textureManager, m_fontManager, m_colourManager);
				m_uiHiddenObjects	= new UInterface(m_path, "ui_hiddenobjects.txt", ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);

				LoadHiddenObjects(m_objectsList, m_uiHiddenObjects);
				m_uiHiddenObjects.m_visible = true;
				m_uiHiddenObjects.SetScale(m_sx, m_sy);
				m_uiHiddenObjects.Show();
			}

			// The old textures are removed before new ones are added under the same keys.
			m_textureManager.DeleteTexture(s_puzzleImg);
			m_textureManager.DeleteTexture(s_ghostImg);
			m_textureManager.DeleteTexture(s_originalImg);

			GC.Collect();

			TextureWrap tex;

			// With a cutout in jigsaw mode, the piece shapes come from the cutout file; otherwise
			// they come from the image file itself.
			if (m_cutout == null || m_findObjectMode)
				tex = new TextureWrap(_device, s_puzzleImg, m_path, m_imageFileName);
			else
				tex = new TextureWrap(_device, s_puzzleImg, m_path, m_cutout.m_cutoutFile);

			TextureWrap orig;

			// In jigsaw mode the ".orig" picture is loaded at the solved layout's size. In find
			// mode it is loaded under the ghost key instead.
			if (!m_findObjectMode)
				orig = new TextureWrap(_device, s_originalImg, m_path, Path.ChangeExtension(m_imageFileName, "orig"), s.Width, s.Height, false);
			else
				orig = new TextureWrap(_device, s_ghostImg, m_path, Path.ChangeExtension(m_imageFileName, ".orig"), true);

			TextureWrap tex1 = new TextureWrap(_device, s_ghostImg, m_path, Path.ChangeExtension(m_imageFileName, ".orig"), true);

			m_textureManager.AddTexture(s_puzzleImg, tex);
			m_textureManager.AddTexture(s_ghostImg, tex1);
			m_textureManager.AddTexture(s_originalImg, orig);

			// Must run after both textures are registered, because CutOriginalImage looks them up
			// by key.
			if (!m_findObjectMode)
			{
				CutOriginalImage(s_puzzleImg, s_originalImg);
			}

			// Registers a thumbnail animation over a fixed rectangle of the ghost texture, placed
			// below its original height.
			Animation an1 = new Animation("smalloriginalthumb", s_ghostImg, new Rectangle(304, tex1.m_originalHeight, 120, 90));
			m_textureManager.DeleteAnimation("smalloriginalthumb");
			m_textureManager.AddAnimation("smalloriginalthumb", an1);

			Animation an2 = new Animation(s_originalImg, s_originalImg, new Rectangle(0, 0, orig.m_originalWidth, orig.m_originalHeight));
			m_textureManager.DeleteAnimation(s_originalImg);
			m_textureManager.AddAnimation(s_originalImg, an2);

			SetTexture(tex);
			SetGhostTexture(tex1);
			SetOriginalTexture(orig);

			// Sets the band fill to ForestGreen at alpha 128.
			m_textureManager.ChangeRubber(_device, Color.FromArgb(128, Color.ForestGreen).ToArgb());

			GC.Collect();
		}

		/// <summary>
		/// Scans every board head (not linked members or the selection) for the largest orig right
		/// and bottom edge; with no pieces it returns 0×0.
		/// </summary>
		private Size GetPosMaxExtents()
		{
			int _retvalx = 0;
			int _retvaly = 0;

			for(int i=0; i<m_pieces.Count; i++)
			{
				Piece pc = m_pieces[i];
				int _x = pc.m_orig.X + pc.m_orig.Width;
				int _y = pc.m_orig.Y + pc.m_orig.Height;

				if (_retvalx < _x)
					_retvalx = _x;
				if (_retvaly < _y)
					_retvaly = _y;
			}
			return new Size(_retvalx, _retvaly);
		}

		/// <summary>
		/// Paints the original picture into each piece's cut-out in the puzzle texture. Each
		/// cut-out pixel keeps its own alpha, and its blue channel minus 128 is added to R, G and B
		/// as shading.
		/// </summary>
		public void CutOriginalImage(string _texttureCutout, string _textureOriginal)
		{
			TextureWrap	 tex	    = m_textureManager.GetTexture(_texttureCutout);
			TextureWrap  origtex    = m_textureManager.GetTexture(_textureOriginal);

			Rectangle  exRectTex	= new Rectangle(0, 0, tex.m_width, tex.m_height);
			int[]	   exSizeTex	= { tex.m_height, tex.m_width };
			// With sizes given as {height, width}, the locked array is indexed [row, column], that
			// is [y, x].
			uint[,]	   texdata		= (uint[,]) tex.m_texture.LockRectangle(typeof(uint), 0, exRectTex, 0, exSizeTex);

			Rectangle  exRectOrig	= new Rectangle(0, 0, origtex.m_width, origtex.m_height);
			int[]	   exSizeOrig	= { origtex.m_height, origtex.m_width };
			uint[,]	   origdata		= (uint[,]) origtex.m_texture.LockRectangle(typeof(uint), 0, exRectOrig, 0, exSizeOrig);

			Random rand = new Random();
			List<Piece> ls = GetAllPiecesList();

			// Takes every piece from GetAllPiecesList, so joined members are covered as well as
			// heads.
			for (int k = 0; k < ls.Count; k++)
			{
				Piece p = ls[k];
				int _tx = p.m_compact.X;
				int _ty = p.m_compact.Y;
				int _tw = p.m_compact.Width;
				int _th = p.m_compact.Height;

				for (int i = _tx; i < _tx + _tw; i++)
				{
					for (int j = _ty; j < _ty + _th; j++)
					{
						int x = (int) texdata[j, i];

						int a = Color.FromArgb(x).A;
						int _r = Color.FromArgb(x).R;
						int _g = Color.FromArgb(x).G;
						// The shading offset ranges from -128 to 127; blue 150 gives +22 and blue
						// 100 gives -28.
						int _b = Color.FromArgb(x).B - 128;

						// Maps the pixel from the piece's place in the texture (m_compact) to its
						// place in the solved picture (m_orig).
						int _x = p.m_orig.X + i - _tx;
						int _y = p.m_orig.Y + j - _ty;


						// Pixels that would read past the original image keep their cut-out value.
						if (_x < origtex.m_width && _y < origtex.m_height)
						{
							int _o = (int) origdata[_y, _x];
							int _or = Color.FromArgb(_o).R;
							int _og = Color.FromArgb(_o).G;
							int _ob = Color.FromArgb(_o).B;

							// Transparent pixels and pixels with blue exactly 128 take the
							// original colour unchanged. Otherwise each channel is shifted and
							// clamped: red 240 with +22 becomes 262, which is clamped to 255.
							if (a > 0 && _b != 0)
							{
								_or += _b;
								if (_or < 0)
									_or = 0;
								if (_or > 255)
									_or = 255;

								_og += _b;
								if (_og < 0)
									_og = 0;
								if (_og > 255)
									_og = 255;

								_ob += _b;
								if (_ob < 0)
									_ob = 0;
								if (_ob > 255)
									_ob = 255;
							}

							// Writes the original colour (possibly shaded) back with the cut-out's
							// alpha, so the piece outline is kept.
							texdata[j,i] = (uint) Color.FromArgb(a, _or, _og, _ob).ToArgb();
						}
					}
				}
			}
			// Both textures must be unlocked before Direct3D can draw them again.
			origtex.m_texture.UnlockRectangle(0);
			origdata = null;

			tex.m_texture.UnlockRectangle(0);
			texdata = null;

			GC.Collect();
		}

		/// <summary>
		/// True when any held head carries the selected flag.
		/// </summary>
		private bool SelectedSelected()
		{
			for (int i=0; i<m_selectedPieces.Count; i++)
			{
				if (m_selectedPieces[i].m_selectedFlag)
					return true;
			}
			return false;
		}

		public void SetGhost(bool _ghost)
		{
			m_showGhost = _ghost;
		}

		public void SetGhostTexture(TextureWrap _texture)
		{
			m_ghostImage = _texture;
		}

		public void SetOriginalTexture(TextureWrap _texture)
		{
			m_originalImage = _texture;
		}
		public void SetTexture(TextureWrap _texture)
		{
			m_image = _texture;
		}

		/// <summary>
		/// Right drag blows pieces around. Otherwise, while a band is active, the move updates the
		/// band and reselects; without a band it goes to the trays. A left drag then moves every
		/// held group.
		/// </summary>
		public void MouseMove(int _x, int _y, MouseButtons _mouseButtons)
		{
			if (!m_visible)
				return;
			if (m_findObjectMode)
				return;

			if (_mouseButtons == MouseButtons.Right)
			{
				if (m_rubberTray != null)
				{
					// A tray's pieces are blown and the move ends there. Blowing the board instead
					// falls through, but the drag step below needs the left button, so nothing
					// else happens.
					BlowAir(_x, _y, ref m_rubberTray.m_pieces);
					return;
				}
				else
				{
					BlowAir(_x, _y, ref m_pieces);
				}
			}
			else
			{
				if (m_rubber)
				{
					m_rubberToX = _x;
					m_rubberToY = _y;

					// Moves of under 10 pixels on both axes from the band start are ignored, so a
					// plain click does not select.
					if (Math.Abs(m_rubberX - m_rubberToX) < 10 &&
						Math.Abs(m_rubberY - m_rubberToY) < 10)
					{
						return;
					}

					// The selection uses m_rubberRectangle as Paint last computed it, not the end
					// point just stored.
					if (m_rubberTray == null)
						TryToAddToSelectedPieces(ref m_pieces, ref m_selectedPieces, m_rubberRectangle);
					else
						TryToAddToSelectedPieces(ref m_rubberTray.m_pieces, ref m_selectedPieces, m_rubberRectangle);
					return;
				}
				else
				{
					m_trays.MouseMove(_x, _y, _mouseButtons);
				}
			}

            // Each head lands at mouse + mouseDepl + its own rubber offset. For example, mouse
            // (300,200), mouseDepl (-20,-10) and offset (0,0) put the head at (280,190).
            if (_mouseButtons == MouseButtons.Left)
            {
                for (int i = 0; i < m_selectedPieces.Count; i++)
                {
                    Piece p0 = m_selectedPieces[i];
                    int x0 = _x + mouseDepl.X + p0.m_rubberDeplX;
                    int y0 = _y + mouseDepl.Y + p0.m_rubberDeplY;
                    p0.m_onscreen.X = x0;
                    p0.m_onscreen.Y = y0;

                    for (int j = 0; j < p0.m_linked.Count; j++)
                    {
                        Piece p = p0.m_linked[j];

                        // Members keep their solved offset from the head: head orig (100,50) at
                        // (300,200) puts a member with orig (160,50) at (360,200).
                        p.m_onscreen.X = x0 - (p0.m_orig.X - p.m_orig.X);
                        p.m_onscreen.Y = y0 - (p0.m_orig.Y - p.m_orig.Y);
                    }
                }
            }
		}

		public int CountAllPieces()
		{
			// Counts every piece, joined members included, across the selection, the board and all
			// trays.
			return GetAllPiecesList().Count;
		}

		/// <summary>
		/// Dispatches a press. It unpauses, finds objects, grabs a piece of a floating group, lets
		/// trays take the click, picks a board piece, or starts a selection band, in that order.
		/// </summary>
		public void MouseDown(int _x, int _y, MouseButtons _mouseButtons)
		{
			if (!m_visible)
				return;

			// The click that ends a pause does nothing else.
			if (m_paused)
			{
				m_paused = false;
				m_trays.m_uiPicture.m_grayed = false;
				return;
			}

			if (m_findObjectMode)
			{
				// In find mode a press picks at most one piece, because TryToPickPieceAt returns
				// on the first hit when no band is used.
				TryToPickPieceAt(_x, _y, ref m_pieces, ref m_selectedPieces, false, m_rubberRectangle, false);
				for (int i = 0; i < m_selectedPieces.Count; i++)
				{
					if (m_objectsList.m_objects.Contains(m_selectedPieces[i].m_name))
					{
						int iPos = m_objectsList.m_objects.IndexOf(m_selectedPieces[i].m_name);

						if (!m_objectsList.m_found[iPos])
						{
							m_objectsList.m_found[iPos]	= true;
							m_foundObject				= m_selectedPieces[i];
							// m_orig is reused as the start point of the flight that
							// MoveHiddenObject runs over the next 40 frames.
							m_foundObject.m_orig.X		= m_foundObject.m_onscreen.X;
							m_foundObject.m_orig.Y		= m_foundObject.m_onscreen.Y;
							m_foundObjectStep			= 40;

							break;
						}
					}
				}

				// The picked piece goes straight back, so in find mode nothing stays held.
				DropSelectedPieces(-1, -1);

				return;
			}

			if (m_rubberedFloating)
			{
				List<Piece> picked = new List<Piece>();
				// Grabbing a piece of the floating group moves it from m_selectedPieces into
				// picked, then back onto the end of the list.
				if (TryToPickPieceAt(_x, _y, ref m_selectedPieces, ref picked, false, m_rubberRectangle, true))
				{
					m_selectedPieces.AddRange(picked);
					// Offsets are rebased on the grabbed piece, and mouseDepl was set when it was
					// hit, so the whole group follows the mouse rigidly.
					SetAllRubberDepls(picked[0]);
					return;
				}
			}

			bool selected = m_trays.Click(_x, _y);

            if (!selected)
            {
                // A right press that no tray handled blows the board's pieces.
                if (_mouseButtons == MouseButtons.Right)
                {
                    BlowAir(_x, _y, ref m_pieces);
                    return;
                }

                // While a group floats and no band is being drawn, only flagged pieces can be
                // picked; a click on empty board drops the group.
                bool _onlyASelected = m_rubberedFloating && !m_rubber;
                selected = selected || TryToPickPieceAt(_x, _y, ref m_pieces, ref m_selectedPieces, false, m_rubberRectangle, _onlyASelected);

                if (!selected)
                {
                    if (_onlyASelected)
                    {
                        DropSelectedPieces(-1, -1);
                        return;
                    }
                }
            }
            // An empty-board press, or any press while a rubber tray is set, starts a band. A
            // right press with a rubber tray blows that tray's pieces instead.
            if (!selected || m_rubberTray != null)
            {
                if (m_rubberTray == null)
                {
                    // The order is captured before the drop merges held pieces back, so the held
                    // ids come after the board ids.
                    m_rubberOrder = GetOrder(ref m_pieces, ref m_selectedPieces);
                }
                else if (_mouseButtons == MouseButtons.Right)
                {
                    BlowAir(_x, _y, ref m_rubberTray.m_pieces);
                    return;
                }
                else
                {
                    m_rubberOrder = GetOrder(ref m_rubberTray.m_pieces, ref m_selectedPieces);
                }
                DropSelectedPieces(-1, -1);
                m_selectionCompleted = false;
                m_rubberX = _x;
                m_rubberY = _y;
                m_rubberToX = _x;
                m_rubberToY = _y;
                m_rubber = true;
            }
            else
            {
                // A single pick clears the band offsets, so the held group is placed by mouseDepl
                // alone.
                ClearAllRubberDepls();
                m_rubber = false;
                m_selectionCompleted = true;
                for (int i = 0; i < m_selectedPieces.Count; i++)
                {
                    Piece p0 = m_selectedPieces[i];
                };
            }

			if (m_findObjectMode)
			{
				for (int i = 0; i < m_selectedPieces.Count; i++)
				{
					if (m_objectsList.m_objects.Contains(m_selectedPieces[i].m_name))
					{
						int iPos = m_objectsList.m_objects.IndexOf(m_selectedPieces[i].m_name);
						if (!m_objectsList.m_found[iPos])
						{
							m_objectsList.m_found[iPos]	= true;
							m_foundObject				= m_selectedPieces[i];
							m_foundObjectStep			= 40;

							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Lets every piece on the board and in every tray carry on its blow motion before a new
		/// gust is applied.
		/// </summary>
		private void BlowAirInertia()
		{
			for (int i = 0; i < m_pieces.Count; i++)
			{
				m_pieces[i].BlowAirInertial();
			}

			for (int j = 0; j < m_trays.m_trays.Count; j++)
				for (int i = 0; i < m_trays.m_trays[j].m_pieces.Count; i++)
				{
					m_trays.m_trays[j].m_pieces[i].BlowAirInertial();
				}
		}
		/// <summary>
		/// Applies the gust centred at (_x, _y) to the given list only.
		/// </summary>
		private void BlowAir(int _x, int _y, ref List<Piece>_pieces)
		{
			BlowAirInertia();

			for (int i=0; i<_pieces.Count; i++)
			{
				_pieces[i].BlowAir(_x, _y);
			}
		}

		/// <summary>
		/// Stores each held head's position relative to the given piece, so a later drag moves them
		/// all together.
		/// </summary>
		private void SetAllRubberDepls(Piece _piece)
		{
			for (int i=0; i<m_selectedPieces.Count; i++)
			{
				Piece p0 = m_selectedPieces[i];
				p0.m_rubberDeplX = p0.m_onscreen.X - _piece.m_onscreen.X;
				p0.m_rubberDeplY = p0.m_onscreen.Y - _piece.m_onscreen.Y;
			}
		}

		/// <summary>
		/// Only heads are reset; a member's position is always derived from its head.
		/// </summary>
		private void ClearAllRubberDepls()
		{
			for (int i=0; i<m_pieces.Count; i++)
			{
				Piece p0 = m_pieces[i];
				p0.m_rubberDeplX = p0.m_rubberDeplY = 0;
			}

			for (int i=0; i<m_selectedPieces.Count; i++)
			{
				Piece p0 = m_selectedPieces[i];
				p0.m_rubberDeplX = p0.m_rubberDeplY = 0;
			}

			for (int i=0; i<m_trays.m_trays.Count; i++)
				for (int j=0; j<m_trays.m_trays[i].m_pieces.Count; j++)
				{
					Piece p0 = m_trays.m_trays[i].m_pieces[j];
					p0.m_rubberDeplX = p0.m_rubberDeplY = 0;
				}
		}

		/// <summary>
		/// Clears the flag on heads and members on the board, in the selection and in every tray.
		/// </summary>
		private void ClearAllSelectedFlags()
		{
			for (int i=0; i<m_pieces.Count; i++)
			{
				Piece p0 = m_pieces[i];

				p0.m_selectedFlag = false;
				for (int j=0; j<p0.m_linked.Count; j++)
				{
					Piece p = p0.m_linked[j];

					p.m_selectedFlag = false;
				}
			}

			for (int i=0; i<m_selectedPieces.Count; i++)
			{
				Piece p0 = m_selectedPieces[i];

				p0.m_selectedFlag = false;
				for (int j=0; j<p0.m_linked.Count; j++)
				{
					Piece p = p0.m_linked[j];

					p.m_selectedFlag = false;
				}
			}

			for (int i = 0; i < m_trays.m_trays.Count; i++)
			{
				Tray t = m_trays.m_trays[i];
				for (int k = 0; k < t.m_pieces.Count; k++)
				{
					Piece p0 = t.m_pieces[k];

					p0.m_selectedFlag = false;
					for (int j = 0; j < p0.m_linked.Count; j++)
					{
						Piece p = p0.m_linked[j];

						p.m_selectedFlag = false;
					}
				}
			}
		}

		/// <summary>
		/// Returns the board ids followed by the held ids; TryToAddToSelectedPieces sorts both
		/// lists by this order.
		/// </summary>
		private List<int> GetOrder(ref List<Piece> _pieces, ref List<Piece> _selectedPieces)
		{
			List<int>	 ret = new List<int>();

			for (int i=0; i<_pieces.Count; i++)
				ret.Add(_pieces[i].m_originalCount);

			for (int i=0; i<_selectedPieces.Count; i++)
				ret.Add(_selectedPieces[i].m_originalCount);

			return ret;
		}
		/// <summary>
		/// Walks from the last (topmost) head down. Without a band it checks each head and then its
		/// members, and returns true at the first hit. With a band it tests only heads against the
		/// rectangle and keeps going, collecting every head that intersects it.
		/// </summary>
		public static bool TryToPickPieceAt(int _x, int _y, ref List<Piece> _pieces, ref List<Piece> _selectedPieces, bool _useRubber, Rectangle _rubber, bool _onlyASelected)
		{
			Point ptMouse = new Point(_x, _y);

			bool ret = false;

			for (int i=_pieces.Count-1; i>=0; i--)
			{
				Piece p0 = _pieces[i];

				// The or keeps ret true once any head has been taken during a band pass.
				if (ret = ret | TryToPickPiece(p0, p0, ptMouse, ref _pieces, ref _selectedPieces, _useRubber, _rubber, _onlyASelected))
				{
					if (!_useRubber)
						return true;
				}
				else if (!_useRubber)
				{
					// A hit on a joined member grabs the whole group, with that member as the new
					// head.
					for (int k=0; k<p0.m_linked.Count; k++)
					{
						Piece p = p0.m_linked[k];
						if ((ret = ret | TryToPickPiece(p0, p, ptMouse, ref _pieces, ref _selectedPieces, _useRubber, _rubber, _onlyASelected)) && !_useRubber)
							return true;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Tests one piece (_p, from the group headed by _p0) against the point or the band. On
		/// success it moves the group into _selectedPieces, removes it from _pieces and records
		/// mouseDepl.
		/// </summary>
		private static bool TryToPickPiece(Piece _p0, Piece _p, Point _mousePt, ref List<Piece> _pieces, ref List<Piece> _selectedPieces, bool _useRubber, Rectangle _rubber, bool _onlyASelected)
		{
			bool ret = false;
			bool ret1 = false;

			// With a band, any overlap of the piece's on-screen bounds counts, and the pixel test
			// is skipped.
			ret = _useRubber && _rubber.IntersectsWith(_p.m_onscreen);

			if (_p.m_onscreen.Contains(_mousePt) || ret)
			{
				// In find mode, pieces whose names are not in the list cannot be picked.
				if (s_playPuzzle.m_findObjectMode)
					if (!s_playPuzzle.m_objectsList.m_objects.Contains(_p.m_name))
						return false;

				// Converts the mouse point into texture coordinates. Mouse (250,130) over a piece
				// at (200,100) with m_compact at (40,0) reads texel (90,30).
				int t = _mousePt.X - _p.m_onscreen.X + _p.m_compact.X;
				int u = _mousePt.Y - _p.m_onscreen.Y + _p.m_compact.Y;

				if (!_useRubber)
				{
					Rectangle  exRect = new Rectangle(t, u, 1, 1);
					int[]	   exSize = { exRect.Height, exRect.Width };
					// Locks just that one texel of the shared puzzle texture and reads its alpha.
					uint[,]	   texdata = (uint[,])m_image.m_texture.LockRectangle(typeof(uint), 0, exRect, 0, exSize);
					int a = Color.FromArgb((int)texdata[0, 0]).A;

					m_image.m_texture.UnlockRectangle(0);
					// Alpha above 10 counts as a hit, so clicks on near-transparent edges fall
					// through to pieces below.
					ret1 = a > 10;
				}

				if (ret || ret1)
				{
					mouseDepl.X = _p.m_onscreen.X - _mousePt.X;
					mouseDepl.Y = _p.m_onscreen.Y - _mousePt.Y;

					// In a filtered pick, mouseDepl has already been updated even though the piece
					// is rejected.
					if (_onlyASelected && !_p0.m_selectedFlag && !_p.m_selectedFlag)
						return false;
					
					try
					{
						// Makes the grabbed member the head: it takes over _p0's other members
						// plus _p0 itself, and _p0 is left with no links.
						if (_p != _p0)
						{
							_p0.m_linked.Remove(_p);

							_p.m_linked.AddRange(_p0.m_linked);
							_p.m_linked.Add(_p0);
							_p0.m_linked.Clear();

							_selectedPieces.Add(_p);

							Remove(ref _pieces, ref _p0);
							_pieces.Remove(_p);

						}
						else
						{
							// Remove takes the head out of the top-level list; the Remove call
							// after it then finds nothing more to take.
							Remove(ref _pieces, ref _p);
							_pieces.Remove(_p);
							_selectedPieces.Add(_p);
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message);
					}
					return true;
				}
					
			}
			return false;
		}

		/// <summary>
		/// Removes _p from the top-level list if it is there; otherwise it removes _p from the
		/// member list of the first head that holds it.
		/// </summary>
		private static void Remove(ref List<Piece> _pieces, ref Piece _p)
		{
			if (_pieces.Contains(_p))
			{
				_pieces.Remove(_p);
			}
			else
			{
				for (int j=0; j<_pieces.Count; j++)
				{
					Piece p = _pieces[j];

					if (p.m_linked.Contains(_p))
					{
						p.m_linked.Remove(_p);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Ends a band, drops a floating group, or lets the held pieces snap onto the board.
		/// </summary>
		public void MouseUp(int _x, int _y)
		{
			if (!m_visible)
				return;
			if (m_findObjectMode)
				return;

			// Stored before any snap, so the explosion appears where the button was released.
			m_mouseClickX = _x; m_mouseClickY = _y;

			// Trays see the release, and the held list, only when no band is active.
			if (!m_rubber)
			{
				m_trays.MouseUp(_x, _y, ref m_selectedPieces);
			}

            if (m_rubber)
            {
                m_rubber = false;
                m_selectionCompleted = true;

                // A band that caught pieces leaves them floating. Each offset simplifies to its
                // position minus the band end point, and mouseDepl is zero, so the group stays
                // still until the mouse moves.
                if (m_selectedPieces.Count > 0)
                {
                    m_rubberedFloating = true;
                    mouseDepl.X = 0; mouseDepl.Y = 0;

                    for (int i=0; i<m_selectedPieces.Count; i++)
                    {
                        Piece p0 = m_selectedPieces[i];
                        p0.m_rubberDeplX = p0.m_onscreen.X - m_rubberX - (m_rubberToX - m_rubberX);
                        p0.m_rubberDeplY = p0.m_onscreen.Y - m_rubberY - (m_rubberToY - m_rubberY);
                        p0.m_selectedFlag = true;
                    };
                }
            }
            else
            {
                if (m_rubberedFloating)
                {
                    DropSelectedPieces(_x, _y);
                }
                else
                {
                    // Snapping also puts every held group back onto the board.
                    TryToConnectPiece(ref m_pieces, ref m_selectedPieces, ref m_trays.m_trays);

                    m_countConnectedPieces = GetConnectedCount();

                    ArrangeJigsawPuzzlePieces.RefreshPiecesWithLinks(ref m_pieces);
                }
            }
		}

        /// <summary>
        /// Puts the held heads into the tray at the point if there is one, else onto the board. It
        /// then clears the selection, band offsets and flags, and ends the floating state.
        /// </summary>
        private void DropSelectedPieces(int x, int y)
        {
            m_rubberedFloating = false;
            Tray t = m_trays.GetTray(x, y);
            if (t != null)
            {
                t.m_pieces.AddRange(m_selectedPieces);
            }
            else
            {
                m_pieces.AddRange(m_selectedPieces);
            }
            m_selectedPieces.Clear();

            ClearAllRubberDepls();
            ClearAllSelectedFlags();
        }

        /// <summary>
        /// Repeats passes over held groups against board groups, starting again after each join
        /// because Connect changes _pieces. It stops after a pass with no join and then moves the
        /// held groups onto the board.
        /// </summary>
        public static void TryToConnectPiece(ref List<Piece> _pieces, ref List<Piece> _selectedPieces, ref List<Tray> _trays)
        {
            bool connected = true;
            while (connected)
            {
                connected = false;
                for (int i = 0; i < _selectedPieces.Count && !connected; i++)
                {
                    Piece p0 = _selectedPieces[i];

                    for (int j = 0; j < _pieces.Count; j++)
                    {
                        Piece p = _pieces[j];

                        // A join absorbs the board group p into p0, so p leaves _pieces and the
                        // inner loop must stop at once.
                        if (Connect(p0, p, ref _pieces))
                        {
                            connected = true;
                            break;
                        }
                    }
                }
            }

            _pieces.AddRange(_selectedPieces);
            _selectedPieces.Clear();
        }

		private static bool Connect(Piece _a, Piece _p, ref List<Piece> _pieces)
		{
			return Connect(_a, _p, ref _pieces, false);
		}
		/// <summary>
		/// Makes _a the head of _p and of all _p's members, and removes _p from the top-level list;
		/// a forced join skips the neighbour and distance test.
		/// </summary>
		private static bool Connect(Piece _a, Piece _p, ref List<Piece> _pieces, bool _forceConnect)
		{
			if (_forceConnect || CanLink(_a, _p))
			{
				_a.m_linked.Add(_p);
				_pieces.Remove(_p);

				_a.m_linked.AddRange(_p.m_linked);
				_p.m_linked.Clear();

				// Explodes particles at the last mouse-up point and plays the snap sound,
				// whichever code path joined the groups.
				Particle.CreateExplosion(s_playPuzzle.m_mouseClickX, s_playPuzzle.m_mouseClickY, 20, 15, 5, 2.5, .5, .999);
				SoundPlayer.PlaySound("snap.wav");

				return true;
			}
			return false;
		}

		/// <summary>
		/// True if any piece of group _a (head or member) is a listed neighbour of, and close to,
		/// any piece of group _p.
		/// </summary>
		private static bool CanLink(Piece _a, Piece _p)
		{
			if (CloseAndNeighbour(_a, _p))
			{
				return true;
			}
			for (int i=0; i<_a.m_linked.Count; i++)
			{
				Piece p = _a.m_linked[i];
				if (CloseAndNeighbour(p, _p))
				{
					return true;
				}
			}

			for (int i=0; i<_p.m_linked.Count; i++)
			{
				Piece p = _p.m_linked[i];
				if (CloseAndNeighbour(_a, p))
				{
					return true;
				}
			}

			for (int i=0; i<_a.m_linked.Count; i++)
			{
				Piece p = _a.m_linked[i];

				for (int j=0; j<_p.m_linked.Count; j++)
				{
					Piece q = _p.m_linked[j];

					if (CloseAndNeighbour(p, q))
					{
						return true;
					}
				}
			}
			return false;
		}

		private static bool CloseAndNeighbour(Piece _a, Piece _p)
		{
			// Only _a's neighbour list is checked, using ids from the layout file; both pieces
			// must also sit near their solved relative offset.
			return _a.m_neighbours.Contains(_p.m_originalCount) && VeryClose(_a, _p);
		}

		/// <summary>
		/// Compares the solved offset with the on-screen offset. For example, orig 100 apart on x
		/// with screen offsets (105,2) gives a difference of (-5,-2), which sums to 7 and snaps at
		/// the default distance of 10.
		/// </summary>
		private static bool VeryClose(Piece _a, Piece _p)
		{
			int a0x = _a.m_orig.X - _p.m_orig.X;
			int a0y = _a.m_orig.Y - _p.m_orig.Y;

			int a1x = _a.m_onscreen.X - _p.m_onscreen.X;
			int a1y = _a.m_onscreen.Y - _p.m_onscreen.Y;

			int nx = a0x - a1x;
			int ny = a0y - a1y;

			return (Math.Abs(nx) + Math.Abs(ny)) < s_snapDistance;
		}
		
		/// <summary>
		/// Runs on every paint. It pulls each board head's centre back into Tray.s_area and each
		/// tray head's centre into its tray's rectangle.
		/// </summary>
		private void MoveAnythingToVisibility()
		{
			for (int i=0; i<m_pieces.Count; i++)
			{
				EnsureItIsVisible(ref m_pieces[i].m_onscreen, Tray.s_area);
			}

			foreach (Tray t in m_trays.m_trays)
			{
				for (int i=0; i<t.m_pieces.Count; i++)
				{
					EnsureItIsVisible(ref t.m_pieces[i].m_onscreen, t.m_onscreen);
				}
			}
		}

		/// <summary>
		/// Moves r so that its centre lies inside _area. For example, a 100-wide rect at X=-80 in
		/// an area starting at 0 has its centre at -30 and is moved to X=-50.
		/// </summary>
		public static void EnsureItIsVisible(ref Rectangle r, Rectangle _area)
		{
			if (r.X + r.Width/2 < _area.X)
				r.X = _area.X - r.Width/2;
			if (r.Y + r.Height/2 < _area.Y)
				r.Y = _area.Y - r.Height/2;
			if (r.X + r.Width/2 > _area.X + _area.Width)
				r.X = _area.X + _area.Width - r.Width/2;
			if (r.Y + r.Height/2 > _area.Y + _area.Height)
				r.Y = _area.Y + _area.Height - r.Height/2;
		}

		/// <summary>
		/// Draws one frame: the background or hidden-object picture, the ghost, board pieces,
		/// trays, the band, held pieces and particles, in that order.
		/// </summary>
		public void Paint(TempGraphics _g)
		{
			if (!m_visible)
				return;

			// Each frame adds the time since the previous frame. m_startTime is reset every frame
			// until completion, so time spent paused or grayed is skipped rather than added later.
			if (!m_paused && !m_gameCompleted && !m_grayed)
				m_time += DateTime.Now - m_startTime;

			if (!m_gameCompleted)
				m_startTime = DateTime.Now;

			Color		color = Color.White;
			Vector3		tr = new Vector3(0, 0, 0);
			Vector3		tr1 = new Vector3(0, 0, 0);
			Rectangle	_rect = new Rectangle(0, 0, m_area.Width, m_area.Height);

			tr1.X = m_area.X;
			tr1.Y = m_area.Y;

			// In find mode the full ghost picture is drawn at the origin as the scene; otherwise
			// the patterned frame is drawn over the board.
			if (m_findObjectMode)
			{
				Rectangle _rect1 = new Rectangle(0, 0, m_ghostImage.m_originalWidth, m_ghostImage.m_originalHeight);

				tr1.X = tr1.Y = 0;

				_g.DrawImageDX(ref m_ghostImage.m_texture, _rect1, tr, tr1, color);
			}
			else
			{
				DrawBackground.DrawIrregularPatternFrame(_g, ref m_textureManager, m_area, "irregularframe", color, true, s_patternImg, false);
			}

			if (!m_findObjectMode)
			{
				if (m_showGhost && m_ghostImage != null && m_ghostImage.m_texture != null)
				{
					Rectangle _rect1 = new Rectangle(0, 0, m_ghostImage.m_originalWidth, m_ghostImage.m_originalHeight);

					// Centres the ghost in the board and tints it with the "ghost" colour.
					tr1.X = (m_area.Width - m_ghostImage.m_originalWidth)/2 + m_area.X;
					tr1.Y = (m_area.Height - m_ghostImage.m_originalHeight)/2 + m_area.Y;

					_g.DrawImageDX(ref m_ghostImage.m_texture, _rect1, tr, tr1, m_colourManager.GetColour("ghost"));
				}
			}

			if (m_findObjectMode)
			{
				m_uiHiddenObjects.Draw(_g);

				m_objectsList.Draw(_g);
			}

			MoveAnythingToVisibility();

			// Shadows are drawn only once a selection is complete, and only for flagged pieces,
			// because unflagged board pieces are drawn with _selected false.
			if (m_selectionCompleted)
			{
				DrawPiecesShadows(_g, m_pieces, Tray.s_area, false, true);
			}
			DrawPieces(_g, m_pieces, Tray.s_area, false, true);

			m_trays.Draw(_g);

			if (m_rubber)
			{
				// Normalises the band so that dragging up or to the left still gives a positive
				// width and height.
				int	_x0	=	m_rubberX < m_rubberToX ? m_rubberX : m_rubberToX;
				int	_x1	=	m_rubberX > m_rubberToX ? m_rubberX : m_rubberToX;
				int	_y0	=	m_rubberY < m_rubberToY ? m_rubberY : m_rubberToY;
				int	_y1	=	m_rubberY > m_rubberToY ? m_rubberY : m_rubberToY;

				Rectangle _r = new Rectangle(_x0, _y0, _x1 - _x0, _y1 - _y0);
				_r.Intersect(m_area);

				// Stored for the next mouse move's selection pass.
				m_rubberRectangle = _r;

				// Not drawn when empty, or when it spans the whole board width or height.
				if (_r.Width > 0 && _r.Height > 0 && _r.Width < m_area.Width && _r.Height < m_area.Height)
				{
					DrawBackground.DrawPatternBackground(_g, ref m_textureManager, _r, s_rubberImg, false);
				}
			}

			if (m_selectionCompleted)
			{
				DrawPiecesShadows(_g, m_selectedPieces, m_area, true, true);
			}
			DrawPieces(_g, m_selectedPieces, m_area, true, true);

			Particle.Paint(_g, m_textureManager, m_area);
		}

		/// <summary>
		/// Puts the earlier selection back, reselects every head that meets the band, and then
		/// rebuilds both lists in m_rubberOrder order so that drawing order survives the selection.
		/// </summary>
		private void TryToAddToSelectedPieces(ref List<Piece>_pieces, ref List<Piece>_selectedPieces, Rectangle _rubber)
		{
			List<Piece> selected = new List<Piece>();
			List<Piece> unselected = new List<Piece>();

			_pieces.AddRange(_selectedPieces);
			_selectedPieces.Clear();

			// The point (0,0) is ignored because the band is used.
			TryToPickPieceAt(0, 0, ref _pieces, ref _selectedPieces, true, _rubber, false);

			for (int j=0; j<m_rubberOrder.Count; j++)
			{
				// Both lists are rebuilt in the order stored in m_rubberOrder, which is the list
				// order when the band started, so z-order survives the box selection.
				for (int i=0; i<_selectedPieces.Count; i++)
				{
					Piece p = _selectedPieces[i];
					if (m_rubberOrder[j] == p.m_originalCount)
						selected.Add(p);
				}
			}

			for (int j=0; j<m_rubberOrder.Count; j++)
			{
				for (int i=0; i<_pieces.Count; i++)
				{
					Piece p = _pieces[i];
					if (m_rubberOrder[j] == p.m_originalCount)
						unselected.Add(p);
				}
			}

			// Both parameters are ref, so these assignments replace the caller's lists, such as
			// m_selectedPieces or the tray's m_pieces.
			_selectedPieces = selected;
			_pieces			= unselected;
		}

		/// <summary>
		/// Draws the shadow of each head and then of its members, in member-list order.
		/// </summary>
		public static void DrawPiecesShadows(TempGraphics _g, List<Piece> _pieces, Rectangle _clip, bool _selected, bool _border)
		{
			int s = 0;
			for (int i = 0; i < _pieces.Count; i++)
			{
				Piece p = _pieces[i];

				DrawPieceShadowClipped(_g, p, p.m_onscreen, _clip, _selected, p.m_selectedFlag, "" + s++, _border);

				for (int j = 0; j < p.m_linked.Count; j++)
				{
					Piece p1 = p.m_linked[j];
					DrawPieceShadowClipped(_g, p1, p1.m_onscreen, _clip, _selected, p1.m_selectedFlag, "" + s++, _border);
				}
			}
		}
		/// <summary>
		/// Draws each group with its pieces sorted by id, so the head does not always come first.
		/// For example, head 7 with members 3 and 9 draws 3, 7, 9. Null members and repeated ids
		/// are skipped.
		/// </summary>
		public static void DrawPieces(TempGraphics _g, List<Piece> _pieces, Rectangle _clip, bool _selected, bool _border)
		{
			int s = 0;
			for (int i = 0; i < _pieces.Count; i++)
			{
				Piece _p = _pieces[i];

				SortedDictionary<int, Piece> p1 = new SortedDictionary<int, Piece>();

				p1.Add(_p.m_originalCount, _p);
				for (int j = 0; j < _p.m_linked.Count; j++)
				{
					Piece p;
					if ((_p.m_linked[j] != null) && (!p1.TryGetValue(_p.m_linked[j].m_originalCount, out p)))
						p1.Add(_p.m_linked[j].m_originalCount, _p.m_linked[j]);
				}

				foreach (Piece p in p1.Values)
					if (p != null)
						DrawPieceClipped(_g, p, p.m_onscreen, _clip, _selected, p.m_selectedFlag, "" + s++, _border);
			}
		}

		/// <summary>
		/// Draws one piece's shadow, clipped to the board. The shadow is shifted by max minus
		/// current selection counter, and only flagged or held pieces get one.
		/// </summary>
		private static void DrawPieceShadowClipped(TempGraphics _g, Piece _p, Rectangle _where, Rectangle _clip, bool _selected, bool _selectedFlag, string s, bool _border)
		{
			Vector3 tr = new Vector3(0, 0, 0);
			Vector3 tr1 = new Vector3(0, 0, 0);

			m_shadowColor = m_colourManager.GetColour("shadow");

			Rectangle	_rDone = _where;
			Rectangle	_rClip = _clip;

			// With _border, the clip shrinks by fixed insets on each side, so pieces are hidden
			// under the frame.
			if (_border)
			{
				_rClip.X += 40;
				_rClip.Y += 36;
				_rClip.Width -= 80;
				_rClip.Height -= 62;
			}
			_rDone.Intersect(_rClip);

			Rectangle	_source = _rDone;
			Rectangle	_dest = _p.m_compact;

			// Turns the visible part into an offset inside the piece; the part of m_compact that
			// is drawn is moved by the same amount.
			_source.X = _rDone.X - _where.X;
			_source.Y = _rDone.Y - _where.Y;

			int _sel = _p.m_maxSelectionCounter - _p.m_selectionCounter;

			// A piece cut on the left skips those texels. For example, a piece at X=30 with the
			// clip starting at 40 skips 10 texels and loses 10 + _sel in width.
			if (_source.X > 0)
			{
				_dest.X = _dest.X + (_rDone.X - _where.X);
				_dest.Width = _dest.Width - (_rDone.X - _where.X) - _sel;
			}
			else if (_source.Width < _dest.Width)
			{
				_dest.Width = _source.Width - SHADOW_OFFSET;
			}
			if (_source.Y > 0)
			{
				_dest.Y = _dest.Y + (_rDone.Y - _where.Y);
				_dest.Height = _dest.Height - (_rDone.Y - _where.Y) - _sel;
			}
			else if (_source.Height < _dest.Height)
			{
				_dest.Height = _source.Height - SHADOW_OFFSET - _sel;
			}

			// Trims one texel on every side of the source.
			_dest.X += 1; _dest.Y += 1;
			_dest.Width -= 2; _dest.Height -= 2;

			// Converts degrees to radians. The pivot is the scaled centre of the piece at its
			// visible top-left: at (100,50), 60×40 and m_sx 1.5, the pivot is (195,105).
			float _angle = (float)_p.m_degrees*(float)Math.PI / (float)180;
			Vector3 tr2 = new Vector3((_rDone.X + _p.m_compact.Width / 2)*s_playPuzzle.m_sx, (_rDone.Y + _p.m_compact.Height / 2)*s_playPuzzle.m_sy, 0.0f);

			if (_selectedFlag)
			{
				tr1.X = _rDone.X + _sel;
				tr1.Y = _rDone.Y + _sel;

				// Drawn only when the shifted top-left is not left of or above the board's
				// top-left.
				if (tr1.X >= s_playPuzzle.m_area.X && tr1.Y >= s_playPuzzle.m_area.Y)
				{
					// DirectX matrices apply left to right: move the pivot to the origin, rotate,
					// scale, then move back.
					Microsoft.DirectX.Matrix mt = Microsoft.DirectX.Matrix.Translation(-tr2) * 
												  Microsoft.DirectX.Matrix.RotationZ(_angle) *
												  Microsoft.DirectX.Matrix.Scaling(_p.m_scale, _p.m_scale, 1) * 
												  Microsoft.DirectX.Matrix.Translation(tr2);

					_g.TransformDX(mt);
					_g.DrawImageDX(ref m_image.m_texture, _dest, tr, tr1, m_shadowColor);
				}
			}
			else
			{
				if (_selected)
				{
					tr1.X = _rDone.X + _sel;
					tr1.Y = _rDone.Y + _sel;

					if (tr1.X >= s_playPuzzle.m_area.X && tr1.Y >= s_playPuzzle.m_area.Y)
					{
						Microsoft.DirectX.Matrix mt = Microsoft.DirectX.Matrix.Translation(-tr2) * 
													  Microsoft.DirectX.Matrix.RotationZ(_angle) *
													  Microsoft.DirectX.Matrix.Scaling(_p.m_scale, _p.m_scale, 1) * 
													  Microsoft.DirectX.Matrix.Translation(tr2);

						_g.TransformDX(mt);
						_g.DrawImageDX(ref m_image.m_texture, _dest, tr, tr1, m_shadowColor);
					}
				}
			}
		}


		/// <summary>
		/// Draws one piece clipped to the board, rotated and scaled about its centre. It uses the
		/// selection colour when the piece is flagged or held, and white otherwise.
		/// </summary>
		private static void DrawPieceClipped(TempGraphics _g, Piece _p, Rectangle _where, Rectangle _clip, bool _selected, bool _selectedFlag, string s, bool _border)
		{
			Vector3		tr		= new Vector3(0, 0, 0);
			Vector3		tr1		= new Vector3(0, 0, 0);
			Rectangle	_rDone	= _where;
			Color		_color	= Color.White;
			Rectangle	_rClip	= _clip;

			m_selectionColor = m_colourManager.GetColour("selection");
			if (_border)
			{
				_rClip.X += 40;
				_rClip.Y += 36;
				_rClip.Width -= 80;
				_rClip.Height -= 62;
			}
			_rDone.Intersect(_rClip);

			Rectangle	_source = _rDone;
			Rectangle	_dest = _p.m_compact;
			Rectangle	_orig = _p.m_compact;

			_source.X = _rDone.X - _where.X;
			_source.Y = _rDone.Y - _where.Y;

			if (_source.X > 0)
			{
				_dest.X = _dest.X + (_rDone.X - _where.X);
				_dest.Width = _dest.Width - (_rDone.X - _where.X);
			}
			// Runs even after a left trim, so the width never exceeds the visible width and a
			// piece cut on the right is not drawn past the clip.
			if (_source.Width < _dest.Width)
			{
				_dest.Width = _source.Width;
			}
			if (_source.Y > 0)
			{
				_dest.Y = _dest.Y + (_rDone.Y - _where.Y);
				_dest.Height = _dest.Height - (_rDone.Y - _where.Y);
			}
			if (_source.Height < _dest.Height)
			{
				_dest.Height = _source.Height;
			}

			// In find mode 2 texels are trimmed on each side, and _offset adds 2 to the position,
			// so the pixels that remain stay where they would be without the trim.
			if (s_playPuzzle.m_findObjectMode)
			{
				_dest.X += 2; _dest.Y += 2;
				_dest.Width -= 4; _dest.Height -= 4;
			}
			else
			{
				_dest.X += 1; _dest.Y += 1;
				_dest.Width -= 2; _dest.Height -= 2;
			}

			int	_offset = s_playPuzzle.m_findObjectMode ? 2 : 0;
			float _angle = (float)_p.m_degrees * (float)Math.PI / (float)180;
			Vector3 tr2 = new Vector3((_rDone.X + _p.m_compact.Width/2)*s_playPuzzle.m_sx, (_rDone.Y + _p.m_compact.Height/2)*s_playPuzzle.m_sy, 0.0f);

			Microsoft.DirectX.Matrix mt = Microsoft.DirectX.Matrix.Translation(-tr2) * 
										  Microsoft.DirectX.Matrix.RotationZ(_angle) *
										  Microsoft.DirectX.Matrix.Scaling(_p.m_scale, _p.m_scale, 1) * 
										  Microsoft.DirectX.Matrix.Translation(tr2);
										  
			// The transform is set before either branch, so it also applies to unselected pieces.
			_g.TransformDX(mt);

			if (_selectedFlag)
			{
				tr1.X = _rDone.X + _offset;
				tr1.Y = _rDone.Y + _offset;

				if (tr1.X >= s_playPuzzle.m_area.X && tr1.Y >= s_playPuzzle.m_area.Y)
				{
					// Once the selection is complete, selected pieces are lifted diagonally by
					// their selection counter.
					if (s_playPuzzle.m_selectionCompleted)
					{
						if (_p.m_selectionCounter > 0)
						{
							tr1.X += _p.m_selectionCounter;
							tr1.Y += _p.m_selectionCounter;
						}
					}
					_g.DrawImageDX(ref m_image.m_texture, _dest, tr, tr1, m_selectionColor);
				}
			}
			else
			{
				if (_selected)
				{
					tr1.X = _rDone.X + _offset;
					tr1.Y = _rDone.Y + _offset;

					if (tr1.X >= s_playPuzzle.m_area.X && tr1.Y >= s_playPuzzle.m_area.Y)
					{
						if (s_playPuzzle.m_selectionCompleted)
						{
							if (_p.m_selectionCounter > 0)
							{
								tr1.X += _p.m_selectionCounter;
								tr1.Y += _p.m_selectionCounter;
							}
						}
						_g.DrawImageDX(ref m_image.m_texture, _dest, tr, tr1, m_selectionColor);
					}
				}
				else
				{
					tr1.X = _rDone.X + _offset;
					tr1.Y = _rDone.Y + _offset;

					if (tr1.X >= s_playPuzzle.m_area.X && tr1.Y >= s_playPuzzle.m_area.Y)
					{
						_g.DrawImageDX(ref m_image.m_texture, _dest, tr, tr1, _color);
					}
				}
			}

			_p.DrawForce();
		}

		public TimeSpan GetTime()
		{
			return m_time;
		}

		/// <summary>
		/// Seconds from the Hours, Minutes and Seconds parts: 1 h 2 min 3 s scores 3723.
		/// </summary>
		public int GetGameScore()
		{
			return m_time.Seconds + 60*m_time.Minutes + 60*60*m_time.Hours;
		}

		/// <summary>
		/// Restarts the clock, rebuilds the pieces from the layout file at random spots, picks the
		/// objects in find mode, recreates the trays and, in jigsaw mode, scatters the pieces and
		/// starts the intro.
		/// </summary>
		public void NewGame()
		{
			m_startTime		= DateTime.Now;
			m_time			= new TimeSpan();
			m_gameCompleted = false;
			m_paused		= false;

			Particle.CleanAllObjects();

			List<Piece> pieces = new List<Piece>();
			string[] _blocks;

		    // Any read or parse error ends parsing silently; pieces from the lines before the bad
		    // one are kept.
		    try 
			{
				_blocks = File.ReadAllLines(m_path + m_positionsFileName);
				int count = 0;

				foreach (String line in _blocks)
				{
					// A line such as "orig=0 0 50 40 compact=0 0 60 52 neighbour=1 5 name=red car"
					// splits into the eight rectangle numbers, the neighbour ids 1 and 5, and
					// tokens starting at "name=red".
					String[] _commands = line.Split(new string[] {" ", "orig=", "compact=", "neighbour=" }, StringSplitOptions.RemoveEmptyEntries);
					
					Piece p = new Piece();
					p.m_orig			= new Rectangle(int.Parse(_commands[0]), int.Parse(_commands[1]), int.Parse(_commands[2]), int.Parse(_commands[3]));
					p.m_compact			= new Rectangle(int.Parse(_commands[4]), int.Parse(_commands[5]), int.Parse(_commands[6]), int.Parse(_commands[7]));
					p.m_neighbours		= new List<int>();
					// The line index becomes the piece id, which neighbour lists, save lines and
					// links refer to.
					p.m_originalCount	= count++;

					int _len = -1;
					for (int j=8; j<_commands.Length; j++)
					{
						if (!_commands[j].ToLower().Contains("name="))
						{
							p.m_neighbours.Add(int.Parse(_commands[j]));
						}
						else
						{
							_len = j;
							break;
						}
					}
					if (_len != -1)
					{
						// The name is everything after "name=" on the line, spaces included, so
						// the example gives "red car".
						int _r = line.IndexOf("name=");
						if (_r != -1)
						{
							string _name = line.Substring(_r + "name=".Length);
							p.m_name = _name;
						}
					}
					pieces.Add(p);
				}
			}
			catch {}

			Random r = new Random();

			for (int i=0; i<pieces.Count; i++)
			{
				Piece p = pieces[i];

				// Each piece's top-left is placed at random inside the board area, sized to its
				// m_compact rectangle.
				p.m_onscreen.X		= (int)(r.NextDouble() * m_area.Width) + m_area.X;
				p.m_onscreen.Y		= (int)(r.NextDouble() * m_area.Height) + m_area.Y;
				p.m_onscreen.Width	= p.m_compact.Width;
				p.m_onscreen.Height	= p.m_compact.Height;
			}

			if (m_findObjectMode)
			{
			        List<string>	_strlist = new List<string>();
				List<string>	_names = new List<string>();

				foreach (Piece p in pieces)
					if (!_names.Contains(p.m_name))
						_names.Add(p.m_name);

				// Ten draws, or one per distinct name if the pieces have fewer.
				for (int i=0; i<10 && i<_names.Count; i++)
				{
					int _r = (int) (r.NextDouble() * pieces.Count) % pieces.Count;
					// Draws until the name is new.
					while (_strlist.Contains(pieces[_r].m_name))
					{
						_r = (int) (r.NextDouble() * pieces.Count) % pieces.Count;
					}
					_strlist.Add(pieces[_r].m_name);
				}

				m_objectsList		= new ObjectsList(_strlist, m_textureManager, m_fontManager, m_colourManager);
				m_uiHiddenObjects	= new UInterface(m_path, "ui_hiddenobjects.txt", ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);

				LoadHiddenObjects(m_objectsList, m_uiHiddenObjects);
				m_uiHiddenObjects.m_visible = true;
				m_uiHiddenObjects.SetScale(m_sx, m_sy);
				m_uiHiddenObjects.Show();
			}

		    m_pieces	= pieces;

			// Trays are created again, so pieces left in the old trays are not carried over.
			m_trays				= new Trays(m_textureManager, m_fontManager, m_colourManager, m_textsManager, m_path, m_sx, m_sy);
			Tray.s_area			= m_area;
			m_trays.SetScale(m_sx, m_sy);

			if (!m_findObjectMode)
			{
				ArrangeJigsawPuzzlePieces.Disarrange(m_pieces, m_area);
			}
			if (!m_findObjectMode)
			{
				// The first call records the scattered positions as targets and jumps the pieces
				// to the solved layout, which the intro then animates away from.
				MoveIntroPieces();
			}
		}

		/// <summary>
		/// Sets up file names and scores, reads the layout, then restores the save and trays if
		/// they can be read; otherwise it calls NewGame.
		/// </summary>
		public void Load(string _fileName)
		{
			m_imageFileName = _fileName;

			if (!m_findObjectMode && m_cutout != null)
			{
				// With a cutout in jigsaw mode, the layout file is named after the cutout;
				// otherwise after the image.
				m_positionsFileName = System.IO.Path.ChangeExtension(m_cutout.m_cutoutFile, "pos");
			}
			else
			{
				m_positionsFileName = System.IO.Path.ChangeExtension(m_imageFileName, "pos");
			}

			// The extension is replaced, so "cat.jpg" for user "u1" gives "cat.sav.u1" and
			// "cat.tray.u1".
			m_saveFileName	= Path.ChangeExtension(m_imageFileName, "sav." + m_userName);
			m_traysFileName = Path.ChangeExtension(m_imageFileName, "tray." + m_userName);
			m_scores		= new Scores(m_tempPath, Path.ChangeExtension(m_imageFileName, "dat"));

			m_startTime		= DateTime.Now;
			m_paused		= false;
			m_trays.m_uiPicture.m_grayed = false;
			m_time			= new TimeSpan();
			m_gameCompleted = false;

			bool loaded		= false;

			Particle.CleanAllObjects();

			List<Piece> pieces = new List<Piece>();
			string[] _blocks;
			int _count = 0;

			// Reset for each puzzle, so the size only reflects the layout read below.
			m_puzzleSize = new Rectangle(0,0,1,1);

		    try 
			{
				_blocks = File.ReadAllLines(m_path + m_positionsFileName);

				foreach (String line in _blocks)
				{
					String[] _commands = line.Split(new string[] {" ", "orig=", "compact=", "neighbour=" }, StringSplitOptions.RemoveEmptyEntries);
					
					Piece p = new Piece();
					p.m_orig			= new Rectangle(int.Parse(_commands[0]), int.Parse(_commands[1]), int.Parse(_commands[2]), int.Parse(_commands[3]));

					// m_puzzleSize starts at 1×1 for each puzzle and only grows. Its size is the
					// largest right and bottom edge of the solved layout, and it is used to centre
					// the intro and autosolve positions.
					if (m_puzzleSize.Width + 0 < p.m_orig.Width + p.m_orig.X)
						m_puzzleSize.Width = p.m_orig.Width + p.m_orig.X;
					if (m_puzzleSize.Height+ 0 < p.m_orig.Height + p.m_orig.Y)
						m_puzzleSize.Height = p.m_orig.Height + p.m_orig.Y;

					p.m_compact			= new Rectangle(int.Parse(_commands[4]), int.Parse(_commands[5]), int.Parse(_commands[6]), int.Parse(_commands[7]));
					p.m_neighbours		= new List<int>();
					p.m_originalCount	= _count++;

					int _len = -1;
					for (int j=8; j<_commands.Length; j++)
					{
						if (!_commands[j].ToLower().Contains("name="))
						{
							p.m_neighbours.Add(int.Parse(_commands[j]));
						}
						else
						{
							_len = j;
							break;
						}
					}
					if (_len != -1)
					{
						int _r = line.IndexOf("name=");
						if (_r != -1)
						{
							string _name = line.Substring(_r + "name=".Length);
							p.m_name = _name;
						}
					}
					pieces.Add(p);
				}
			}
			catch (Exception ex)
			{
			}

			Random r = new Random();

			Dictionary<int, List<int>> links = new Dictionary<int, List<int>>();

			// A save is restored only in jigsaw mode, and only if it exists.
			if (!m_findObjectMode && File.Exists(m_tempPath + m_saveFileName))
			{

				try 
				{
					_blocks = File.ReadAllLines(m_tempPath + m_saveFileName);

					int count = 0;
					foreach (String line in _blocks)
					{
						if (line.Trim() != "")
						{
							// The extra separators also split rectangles written as
							// {X=..,Y=..,Width=..,Height=..} into plain numbers, and they drop the
							// "link=" marker.
							String[] _commands = line.Split(new string[] {" ", ",", "{", "X=", "Y=", "Width=", "Height=", "}", "link="}, StringSplitOptions.RemoveEmptyEntries);

							if (count > pieces.Count)
							{
								throw new Exception("The saved game has a different number of pieces as compared to the image's.");
							}
							else
							{
								// Save line k restores piece k. The tokens from the index that
								// Piece.Load returns onward are read as link ids.
								int		_last  = pieces[count++].Load(_commands);

								if (_commands.Length > _last)
								{
									List<int>	lst = new List<int>();

									for (int j = _last; j < _commands.Length; j++)
									{
										lst.Add(int.Parse(_commands[j]));
									}
									links[count - 1] = lst;
								}
							}
						}
					}
					loaded = true;
				}
				catch (Exception ex)
				{
					// An unreadable save deletes both the save and the tray file, and a new game
					// follows.
					if (File.Exists(m_tempPath + m_saveFileName))
						File.Delete(m_tempPath + m_saveFileName);
					if (File.Exists(m_tempPath + m_traysFileName))
						File.Delete(m_tempPath + m_traysFileName);
				}
			}

			if (loaded && !m_findObjectMode)
			{
				List<Piece> toDelete = new List<Piece>();

				foreach (int _a in links.Keys)
				{
					foreach (int _b in links[_a])
					{
						try
						{
							// Rebuilds each group; a link id out of range is skipped by the catch.
							pieces[_a].m_linked.Add(pieces[_b]);
							toDelete.Add(pieces[_b]);
						}
						catch (Exception ex)
						{
						}
					}
				}
				foreach (Piece p in toDelete)
				{
					pieces.Remove(p);
				}
				// Sorts the heads by saved z-order. A piece whose m_zorder is outside 0.._count-1
				// is left out.
				m_pieces = ReorderByZorder(pieces, _count);

				if (File.Exists(m_tempPath + m_traysFileName))
					m_trays.LoadTrays(m_tempPath + m_traysFileName, ref m_pieces);
			}
			else
			{
				NewGame();
			}

			// In jigsaw mode the full piece count becomes the total.
			if (!m_findObjectMode)
				m_countPieces = m_debugCount = CountAllPieces();
		}

		private List<Piece> ReorderByZorder(List<Piece> _pieces, int _maxPieces)
		{
			List<Piece> _retvalPieces = new List<Piece>();

			for (int i=0; i<_maxPieces; i++)
			{
				for (int j=0; j<_pieces.Count; j++)
				{
					if (_pieces[j].m_zorder == i)
						_retvalPieces.Add(_pieces[j]);
				}
			}
			return _retvalPieces;
		}

		/// <summary>
		/// Maps a level to a snap distance: 0 gives 30, 1 gives 20, 2 gives 10, and 3 gives 0, at
		/// which no pair is ever close enough.
		/// </summary>
		public void SetSnapDistance(int _distance)
		{
			s_snapDistance = (3-_distance)*10;
		}

		/// <summary>
		/// Saves the game and trays. A finished game is replaced by a fresh shuffle, which is saved
		/// over it so the next Load starts anew.
		/// </summary>
		public void Deactivate()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(m_tempPath + m_saveFileName));
			SaveAs(m_tempPath + m_saveFileName);

			if (m_gameCompleted)
			{
				NewGame();
				SaveAs(m_tempPath + m_saveFileName);
			}

			if (m_traysFileName != null)
				m_trays.SaveTrays(m_tempPath + m_traysFileName);
		}

		/// <summary>
		/// Saves the scores, then writes one line per piece in id order: x y width height scale
		/// degrees zorder and, if the piece heads a group, "link=" followed by member ids.
		/// </summary>
		public void SaveAs(string _saveFileName)
		{
			if (m_imageFileName == null)
				return;
			
			if (m_scores != null)
				m_scores.Save(m_tempPath, Path.ChangeExtension(m_imageFileName, ".dat"));

			List<Piece>		pieces = GetAllPiecesList();

			List<string>	_strListToSave = new List<string>();

			// Z-order is the position in GetAllPiecesList: held pieces first, then board, then
			// trays, with each member right after its head.
			for (int i=0; i<pieces.Count; i++)
				pieces[i].m_zorder = i;

			// Indexed by id, so that line k can be read back onto piece k by Load.
			for (int k=0; k<pieces.Count; k++)
				for (int i=0; i<pieces.Count; i++)
				{
					Piece p = pieces[i];
					if (p.m_originalCount == k)
					{
						string	_links = "";

						if (p.m_linked.Count > 0)
						{
							_links = "link=";
							foreach (Piece p1 in p.m_linked)
							{
								_links += " " + p1.m_originalCount;
							}
						}

						// Scale is written with the invariant culture, so the decimal point does
						// not depend on the system locale.
						_strListToSave.Add(p.m_onscreen.X + " " +
											p.m_onscreen.Y + " " +
											p.m_onscreen.Width + " " +
											p.m_onscreen.Height + " " +
											p.m_scale.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + 
											p.m_degrees + " " +
											p.m_zorder + "  " +
											_links);
					}
				}

			if (_saveFileName != null && _saveFileName != "")
				File.WriteAllLines(_saveFileName, _strListToSave.ToArray());
		}

		/// <summary>
		/// Flattens held, board and tray groups into one list, each head followed by its members.
		/// </summary>
		private List<Piece> GetAllPiecesList()
		{
			List<Piece>	retval = new List<Piece>();

			for (int i=0; i<m_selectedPieces.Count; i++)
			{
				Piece p = m_selectedPieces[i];

				retval.Add(p);
				for (int j=0; j<p.m_linked.Count; j++)
				{
					Piece p1 = p.m_linked[j];
					retval.Add(p1);
				}
			}

			for (int i=0; i<m_pieces.Count; i++)
			{
				Piece p = m_pieces[i];

				retval.Add(p);
				for (int j=0; j<p.m_linked.Count; j++)
				{
					Piece p1 = p.m_linked[j];
					retval.Add(p1);
				}
			}

			for (int i=0; i<m_trays.GetTrays().Count; i++)
			{
				Tray t = m_trays.GetTrays()[i];
				for (int j = 0; j < t.m_pieces.Count; j++)
				{
					Piece p = t.m_pieces[j];

					retval.Add(p);
					for (int k=0; k<p.m_linked.Count; k++)
					{
						Piece p1 = p.m_linked[k];
						retval.Add(p1);
					}
				}
			}

			return retval;
		}


		public bool EverythingIsConnected()
		{
			if (m_findObjectMode)
				return CheckHiddenObjects();

			return EverythingIsConnected(ref s_playPuzzle.m_pieces, ref s_playPuzzle.m_selectedPieces, ref s_playPuzzle.m_trays.m_trays);
		}

		/// <summary>
		/// Solved when the board holds one group, nothing is held and every tray is empty; the
		/// instance overload passes s_playPuzzle's lists.
		/// </summary>
		public static bool EverythingIsConnected(ref List<Piece> _pieces, ref List<Piece> _selectedPieces, ref List<Tray> _trays)
		{
			if (_pieces.Count == 1 && _selectedPieces.Count == 0)
			{
				for (int i=0; i<_trays.Count; i++)
				{
					Tray t = _trays[i];
					if (t.m_pieces.Count != 0)
						return false;
				}
				return true;
			}
			return false;
		}

		public int GetPiecesCount()
		{
			int[]		_result			= ArrangeJigsawPuzzlePieces.CountPieces(m_pieces);
			int[]		_resultSelected	= ArrangeJigsawPuzzlePieces.CountPieces(m_selectedPieces);

			// Sums the unlinked and linked counts from the board and the held list; tray pieces
			// are not counted.
			return _result[ArrangeJigsawPuzzlePieces.CountPieces_UNLINKED] +
					_resultSelected[ArrangeJigsawPuzzlePieces.CountPieces_UNLINKED] +
					_result[ArrangeJigsawPuzzlePieces.CountPieces_LINKED] +
					_resultSelected[ArrangeJigsawPuzzlePieces.CountPieces_LINKED];
		}

		public int GetConnectedCount()
		{
			int[]		_result			= ArrangeJigsawPuzzlePieces.CountPieces(m_pieces);
			int[]		_resultSelected	= ArrangeJigsawPuzzlePieces.CountPieces(m_selectedPieces);

			return _result[ArrangeJigsawPuzzlePieces.CountPieces_LINKED] +
					_resultSelected[ArrangeJigsawPuzzlePieces.CountPieces_LINKED];
		}

		public void ArrangeInRows()
		{
			ArrangeJigsawPuzzlePieces.ArrangeInRows(m_pieces, Tray.s_area);
		}

		public void ArrangeOnTheSides()
		{
			ArrangeJigsawPuzzlePieces.ArrangeOnTheSide(m_pieces, Tray.s_area);
		}

		public void ArrangeCompact()
		{
			ArrangeJigsawPuzzlePieces.Disarrange(m_pieces, Tray.s_area);
		}

		public void AddTray()
		{
			m_trays.AddTray();
		}

		private static void RefreshEverything()
		{
			if (s_playPuzzle.m_rubber)
			{
			}
		}

		public void LinkAll()
		{
			ArrangeJigsawPuzzlePieces.LinkAll(ref m_pieces);
		}

		internal void AddPiecesFromTray(List<Piece> _list)
		{
			m_pieces.AddRange(_list);
		}

		/// <summary>
		/// Returns the current selection to the board, then holds the tray's list.
		/// </summary>
		internal void PickPiecesFromTray(List<Piece> _list)
		{
			if (m_selectedPieces.Count > 0)
			{
				m_pieces.AddRange(m_selectedPieces);
			}
			m_selectedPieces.Clear();

			m_selectedPieces.AddRange(_list);
		}

		public void Pause()
		{
			// Toggles the pause and grays the picture UI to match.
			m_paused = !m_paused;
			m_trays.m_uiPicture.m_grayed = m_paused;
		}

		/// <summary>
		/// Writes a desktop executable made of GiftBase.exe followed by the puzzle's files and a
		/// text index, so the game state can be passed on.
		/// </summary>
		public void SaveGift()
		{
			// Split with no arguments breaks on whitespace; the empty entries it makes are skipped
			// below.
			string[] lines = File.ReadAllText(m_path + "demolist.txt").Split();
			List<string> _lst = new List<string>();

			Directory.CreateDirectory(Path.GetDirectoryName(m_tempPath + m_saveFileName));
			SaveAs(m_tempPath + m_saveFileName);
			m_trays.SaveTrays(m_tempPath + m_traysFileName);

			foreach (string str in lines)
			{
				if (str != "")
					_lst.Add(m_path + str);
			}
			// As in Load, a puzzle with no cutout has its own .cut and .pos, named as the image.
			if (!m_findObjectMode && m_cutout != null)
			{
				_lst.Add(m_path + m_cutout.m_cutoutFile);
				_lst.Add(m_path + Path.ChangeExtension(m_cutout.m_cutoutFile, ".pos"));
			}
			else
			{
				_lst.Add(m_path + m_imageFileName);
				_lst.Add(m_path + Path.ChangeExtension(m_imageFileName, ".pos"));
			}
			_lst.Add(m_path + Path.ChangeExtension(m_imageFileName, ".orig"));
			_lst.Add(m_path + Path.ChangeExtension(m_imageFileName, ".thb"));

			string _infFileName = Path.ChangeExtension(m_imageFileName, ".inf");
			if (File.Exists(m_path + _infFileName))
				_lst.Add(m_path + _infFileName);

			string _datFileName = Path.ChangeExtension(m_imageFileName, ".dat");
			if (File.Exists(m_tempPath + _datFileName))
				_lst.Add(m_tempPath + _datFileName);

			_lst.Add(m_tempPath + m_traysFileName);
			_lst.Add(m_tempPath + m_saveFileName);

			// GiftBase.exe is first in the list, so its bytes appear twice: as the executable
			// prefix and as the first packed file.
			_lst.Insert(0, m_path + "GiftBase.exe");

			try
			{
				List<byte>			lstBytes		= new List<byte>();
				List<byte[]>		lstBytesArrays	= new List<byte[]>();
				List<string>		lstStrings		= new List<string>();

				byte[]		_aBytes;

				// Any unreadable file throws, and the message box reports it; no gift is written.
				foreach (string s in _lst)
				{
					lstStrings.Add(Path.GetFileName(s) + "\n");
					_aBytes = File.ReadAllBytes(s);
					lstBytesArrays.Add(_aBytes);
					lstStrings.Add(_aBytes.Length + "\n");
				}

				foreach (byte[] arr in lstBytesArrays)
				{
					for (int i=0; i<arr.Length; i++)
						lstBytes.Add(arr[i]);
				}

				// The zero byte ends the packed data and is included in the byte count written to
				// the index.
				lstBytes.Add(0x00);
				// The index reads "file count", "byte count", then for each file its name and
				// length, every entry ending in a newline.
				lstStrings.Insert(0, "" + lstBytes.Count + "\n");
				lstStrings.Insert(0, "" + _lst.Count + "\n");

				int _count = 0;
				// Each character is cast to a byte, keeping only its low 8 bits.
				foreach (string _str in lstStrings)
				{
					foreach (char _ch in _str.ToCharArray())
					{
						_count++;
						lstBytes.Add((byte) _ch);
					}
				}

				List<byte>		lstBytesResult	= new List<byte>();

				lstBytesResult.AddRange(lstBytesArrays[0]);
				lstBytesResult.AddRange(lstBytes);

				// Appends the index length as four little-endian bytes, so a reader can find the
				// index from the end of the file; a 57-character index ends in 57,0,0,0.
				long _p1 = (_count & 0x000000FF);
				long _p2 = (_count & 0x0000FF00) >> 8;
				long _p3 = (_count & 0x00FF0000) >> 16;
				long _p4 = (_count & 0xFF000000) >> 24;

				lstBytesResult.Add((byte) _p1);
				lstBytesResult.Add((byte) _p2);
				lstBytesResult.Add((byte) _p3);
				lstBytesResult.Add((byte) _p4);

				File.WriteAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "CuteJigsawPuzzleGift.exe"), lstBytesResult.ToArray());
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Each call either advances a running slide by one tick or pairs the topmost board group
		/// with another that contains one of its neighbours and starts a five-tick slide.
		/// </summary>
		public void AutosolveOnePiece()
		{
			if (m_autosolveSlidingStep > 0)
			{
				Piece autosolvePiece = m_autosolvePiece0;
				Piece expectedPiece = m_autosolvePiece1;

				// Ticks 5 to 2 halve the gap to the solved offset. A piece at x 400 that belongs
				// at 100 moves to 250, 175, 137 and 118, then to 100 on the last tick.
				if (m_autosolveSlidingStep > 1)
				{
					expectedPiece.m_onscreen.X = (autosolvePiece.m_onscreen.X + (expectedPiece.m_orig.X - autosolvePiece.m_orig.X) + expectedPiece.m_onscreen.X)/2;
					expectedPiece.m_onscreen.Y = (autosolvePiece.m_onscreen.Y + (expectedPiece.m_orig.Y - autosolvePiece.m_orig.Y) + expectedPiece.m_onscreen.Y)/2;
				}
				else
				{
					expectedPiece.m_onscreen.X = autosolvePiece.m_onscreen.X + (expectedPiece.m_orig.X - autosolvePiece.m_orig.X);
					expectedPiece.m_onscreen.Y = autosolvePiece.m_onscreen.Y + (expectedPiece.m_orig.Y - autosolvePiece.m_orig.Y);

					// On the last tick the pair is aligned exactly, then joined through the usual
					// neighbour and distance test.
					Connect(autosolvePiece, expectedPiece, ref m_pieces);
					List<Piece> li = new List<Piece>();
					li.Add(autosolvePiece);
					ArrangeJigsawPuzzlePieces.RefreshPiecesWithLinks(ref li);
				}
				List<Piece> ll = new List<Piece>();
				ll.Add(expectedPiece);
				ArrangeJigsawPuzzlePieces.RefreshPiecesWithLinks(ref ll);
				m_autosolveSlidingStep--;
			}
			else
			{
				if (m_pieces.Count > 1)
				{
					// The topmost group is placed at its solved spot, centred in Tray.s_area, and
					// the partner slides to meet it.
					Piece _last = m_pieces[m_pieces.Count - 1];
					List<int> _lsn = ListNeighbours(_last);

					Piece _ret = null;
					Piece _test = null;
					List<int> _lsp = null;

					// Takes the first lower group that shares an id with the top group's neighbour
					// list; with none, no slide starts.
					for (int i = 0; i < m_pieces.Count - 1 && _ret == null; i++)
					{
						_test = m_pieces[i];
						_lsp = ListPieceAndSubpieces(_test);

						foreach (int _id in _lsp)
						{
							if (_lsn.Contains(_id))
							{
								_ret = _test;
								break;
							}
						}
					}

					if (_ret != null)
					{
						Rectangle rx0 = Tray.s_area;
						int x0 = rx0.Left + rx0.Width / 2 - m_puzzleSize.Width / 2;
						int y0 = rx0.Top + rx0.Height / 2 - m_puzzleSize.Height / 2;
						_last.m_onscreen.X = _last.m_orig.X + x0;
						_last.m_onscreen.Y = _last.m_orig.Y + y0;

						m_autosolveSlidingStep = 5;
						m_autosolvePiece0 = _last;
						m_autosolvePiece1 = _ret;

						ArrangeJigsawPuzzlePieces.RefreshPiecesWithLinks(ref m_pieces);
					}
				}
			}
		}

		/// <summary>
		/// The head's id followed by its members' ids.
		/// </summary>
		private List<int> ListPieceAndSubpieces(Piece _p0)
		{
			List<int>	_retvallst = new List<int>();
			_retvallst.Add(_p0.m_originalCount);

			for (int i=0; i<_p0.m_linked.Count; i++)
			{
				Piece _p = _p0.m_linked[i];
				_retvallst.Add(_p.m_originalCount);
			}

			return _retvallst;
		}

		/// <summary>
		/// Neighbour ids of the head and of every member, repeats included.
		/// </summary>
		private List<int> ListNeighbours(Piece _p0)
		{
			List<int>	_retvallst = new List<int>();
			foreach (int nid in _p0.m_neighbours)
			{
				_retvallst.Add(nid);
			}

			for (int i=0; i<_p0.m_linked.Count; i++)
			{
				Piece _p = _p0.m_linked[i];
				foreach (int nid in _p.m_neighbours)
				{
					_retvallst.Add(nid);
				}
			}

			return _retvallst;
		}

		public void Timer()
		{
			// The intro runs first, so autosolve is held back until it ends.
			if (m_entryCount > 0)
			{
				MoveIntroPieces();
			}
			else if (m_autosolveSlidingStep > 0)
			{
				AutosolveOnePiece();
			}

			if (m_findObjectMode)
			{
				m_uiHiddenObjects.Timer();
				MoveHiddenObject();
			}

			m_trays.Timer();
		}

		/// <summary>
		/// Starts or advances the 20-frame intro, which moves board pieces from the solved layout,
		/// centred in the board, to their recorded scattered spots.
		/// </summary>
		public void MoveIntroPieces()
		{
			// If the board's head count no longer matches the recorded targets, the intro stops
			// where it is.
			if (m_entryListTarget.Count != m_pieces.Count && m_entryCount != 0)
			{
				m_entryCount = 0;
				return;
			}

			Rectangle rx0 = m_area;
			int x0 = rx0.Left + rx0.Width / 2 - m_puzzleSize.Width / 2;
			int y0 = rx0.Top + rx0.Height / 2 - m_puzzleSize.Height / 2;

			if (m_entryCount > 0)
			{
				m_entryCount--;

				for (int i=0; i<m_pieces.Count; i++)
				{
					// Linear blend: with 15 frames left a piece sits at (solved×15 + target×5)/20,
					// and at 0 it reaches its target.
					m_pieces[i].m_onscreen.X = ((m_pieces[i].m_orig.X + x0) * m_entryCount + m_entryListTarget[i].pos.X * (20-m_entryCount)) / 20;
					m_pieces[i].m_onscreen.Y = ((m_pieces[i].m_orig.Y + y0) * m_entryCount + m_entryListTarget[i].pos.Y * (20-m_entryCount)) / 20;
				}
			}
			else
			{
				m_entryCount = 20;

				m_entryListTarget = new List<Position>();

				for (int i=0; i<m_pieces.Count; i++)
				{
					Piece pc = m_pieces[i];

					// Targets are recorded before the jump, so the intro ends where the pieces
					// were scattered.
					m_entryListTarget.Add(new Position(pc.m_onscreen.X, pc.m_onscreen.Y, 0));

					pc.m_onscreen = pc.m_orig;
					pc.m_onscreen.X += x0;
					pc.m_onscreen.Y += y0;
				}
			}
			ArrangeJigsawPuzzlePieces.RefreshPiecesWithLinks(ref m_pieces);
		}

		/// <summary>
		/// Adds _r × 10 degrees to each held head; joined members keep their own angle.
		/// </summary>
		public void RotatePiece(int _r)
		{
			for (int i=0; i<m_selectedPieces.Count; i++)
			{
				Piece p = m_selectedPieces[i];

				GraphicsPath path0 = new GraphicsPath();
				System.Drawing.Drawing2D.Matrix m0 = new System.Drawing.Drawing2D.Matrix();

				m0.RotateAt((float)p.m_degrees, new PointF(p.m_compact.Width / 2, p.m_compact.Height / 2));
				m0.Scale(p.m_scale, p.m_scale);

				path0.AddRectangle(new RectangleF(0, 0, p.m_compact.Width, p.m_compact.Height));
				RectangleF x0 = path0.GetBounds(m0);
				RectangleF y0 = path0.GetBounds(m0);
				RectangleF w0 = path0.GetBounds(m0);
				RectangleF h0 = path0.GetBounds(m0);

				p.m_degrees += _r * 10;

				GraphicsPath path1 = new GraphicsPath();
				System.Drawing.Drawing2D.Matrix m1 = new System.Drawing.Drawing2D.Matrix();
				m1.RotateAt((float)p.m_degrees, new PointF(p.m_compact.Width / 2, p.m_compact.Height / 2));
				m1.Scale(p.m_scale, p.m_scale);

				path1.AddRectangle(new RectangleF(0, 0, p.m_compact.Width, p.m_compact.Height));
				RectangleF x1 = path1.GetBounds(m1);
				RectangleF y1 = path1.GetBounds(m1);
				RectangleF w1 = path1.GetBounds(m1);
				RectangleF h1 = path1.GetBounds(m1);

				path0.Dispose();
				m0.Dispose();
				path1.Dispose();
				m1.Dispose();
			}
		}

		/// <summary>
		/// Adds _r × 0.1 to each held head's scale, so 1.0 with _r = 2 becomes 1.2.
		/// </summary>
		public void ScalePiece(int _r)
		{
			for (int i=0; i<m_selectedPieces.Count; i++)
			{
				Piece p = m_selectedPieces[i];

				GraphicsPath path0 = new GraphicsPath();
				System.Drawing.Drawing2D.Matrix m0 = new System.Drawing.Drawing2D.Matrix();

				m0.RotateAt((float)p.m_degrees, new PointF(p.m_compact.Width / 2, p.m_compact.Height / 2));
				m0.Scale(p.m_scale, p.m_scale);

				path0.AddRectangle(new RectangleF(0, 0, p.m_compact.Width, p.m_compact.Height));
				RectangleF x0 = path0.GetBounds(m0);
				RectangleF y0 = path0.GetBounds(m0);
				RectangleF w0 = path0.GetBounds(m0);
				RectangleF h0 = path0.GetBounds(m0);

				p.m_scale += _r * 0.1f;

				GraphicsPath path1 = new GraphicsPath();
				System.Drawing.Drawing2D.Matrix m1 = new System.Drawing.Drawing2D.Matrix();

				m1.RotateAt((float)p.m_degrees, new PointF(p.m_compact.Width / 2, p.m_compact.Height / 2));
				m1.Scale(p.m_scale, p.m_scale);

				path1.AddRectangle(new RectangleF(0, 0, p.m_compact.Width, p.m_compact.Height));
				RectangleF x1 = path1.GetBounds(m1);
				RectangleF y1 = path1.GetBounds(m1);
				RectangleF w1 = path1.GetBounds(m1);
				RectangleF h1 = path1.GetBounds(m1);

				path0.Dispose();
				m0.Dispose();
				path1.Dispose();
				m1.Dispose();
			}
		}

		/// <summary>
		/// Moves the found object one frame along its 40-frame flight and releases it when the
		/// flight ends.
		/// </summary>
		private void MoveHiddenObject()
		{
			if (m_foundObject != null)
			{
				if (m_foundObjectStep > 0)
				{
					int x0 = m_area.Left + m_area.Width / 2;
					int y0 = m_area.Top + m_area.Height / 2;

					// Frames 40 to 21 move from the stored start to the board centre; at 30 the
					// object is midway.
					if (m_foundObjectStep > 20)
					{
						m_foundObject.m_onscreen.X = (m_foundObject.m_orig.X * (m_foundObjectStep - 20)  + x0 * (20-(m_foundObjectStep-20))) / 20;
						m_foundObject.m_onscreen.Y = (m_foundObject.m_orig.Y * (m_foundObjectStep - 20) + y0 * (20-(m_foundObjectStep-20))) / 20;
					}
					else
					{
						// Frames 20 to 1 move from the centre to the object's entry in the list;
						// at 1 it is 19/20 of the way there.
						Point _new = m_objectsList.GetPosition(m_foundObject.m_name);

						m_foundObject.m_onscreen.X = (x0 * m_foundObjectStep + _new.X * (20-m_foundObjectStep)) / 20;
						m_foundObject.m_onscreen.Y = (y0 * m_foundObjectStep + _new.Y * (20-m_foundObjectStep)) / 20;
					}

					m_foundObjectStep--;
				}
				
				if (m_foundObjectStep == 0)
				{
					m_foundObject = null;
				}
			}
		}

		/// <summary>
		/// Adds one text control per object, laid out in ObjectsList.s_columns columns 150 pixels
		/// apart and 40 pixels per row; with 3 columns the fifth object goes in the second column
		/// of the second row.
		/// </summary>
		private void LoadHiddenObjects(ObjectsList _objectsList, UInterface _ui)
		{
			for (int i = 0; i < _objectsList.m_objects.Count; i++)
			{
				List<Extras>	ls = new List<Extras>();
				ls.Add(new Extras("image", "usertext1",							new Rectangle(0, 0, 200, 40), "usertext1", "thick3", "darkgray"));
				ls.Add(new Extras("image", "usertext2" + (i + 1),	new Rectangle(0, 0, 200, 40), "usertext2", "thick3", "darkgray"));

				_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "text",
					"objects" + (i+1),
					_objectsList.m_objects[i],

					new Rectangle(ObjectsList.s_startx + (i % ObjectsList.s_columns) * 150, ObjectsList.s_starty + 40 * (i / ObjectsList.s_columns), 200, 40),
					"thick2",
					"darkgray",
					false,
					ls));
			}
		}

		/// <summary>
		/// True only when the list is non-empty and every entry is marked found.
		/// </summary>
		private bool CheckHiddenObjects()
		{
			if (m_objectsList.m_objects.Count < 1)
				return false;

			for (int i=0; i<m_objectsList.m_objects.Count; i++)
			{
				if (!m_objectsList.m_found[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// One intro target point; rot is stored as given, and the intro always passes 0.
		/// </summary>
		private class Position
		{
			public Point pos;
			public double rot;

			public Position(int _posx, int _posy, double _rot)
			{
				pos.X = _posx;
				pos.Y = _posy;
				rot = _rot;
			}
		}
	}
}
