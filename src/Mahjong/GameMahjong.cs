using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DXGameBase;

namespace Mahjong
{
	/// <summary>
	/// The board: the layout's slots, the tiles dealt on them, the selection and hints, the clock
	/// and the layout's hall of fame. A tile is free when no tile lies on it and its left or right
	/// side is open; two free tiles with the same face are removed together.
	/// </summary>
	public class GameMahjong : Game
	{
		const int			HINT_TICKS = 60;

		static Color		s_sideColor = Color.FromArgb(255, 90, 90, 90);
		static Color		s_selectionColor = Color.FromArgb(255, 200, 120, 120);
		static Color		s_hintColor = Color.FromArgb(255, 120, 200, 120);

		public bool			m_visible = false;
		public bool			m_paused = false;
		public Rectangle	m_area;
		public Scores		m_scores;
		public string		m_userName = "";
		public string		m_gameFile;

		public List<Piece>	m_pieces = new List<Piece>();
		public Piece		m_selected;

		string				m_tempPath;
		TextureManager		m_textureManager;
		List<TextureWrap>	m_faces = new List<TextureWrap>();
		List<Piece>			m_slots = new List<Piece>();
		List<int>			m_deal = new List<int>();
		Random				m_random = new Random();

		float				m_sx = 1.0f;
		float				m_sy = 1.0f;

		Piece				m_pressed;
		bool				m_boardPressed = false;
		int					m_hintCount = 0;
		int					m_autosolveStep = 0;
		int					m_autosolveCount = 0;
		bool				m_autosolved = false;
		bool				m_won = false;

		TimeSpan			m_time;
		DateTime			m_startTime;

		/// <summary>
		/// The layout's scores are read and written under _tempPath (MahjongInterface passes "": beside
		/// the layout). Until a layout is loaded an empty table stands in, which deletescores may clear.
		/// </summary>
		public GameMahjong(string _path, string _tempPath, TextureManager _textureManager, Device _device)
		{
			m_tempPath			= _tempPath;
			m_textureManager	= _textureManager;
			m_scores			= new Scores(m_tempPath, null);
		}

		/// <summary>
		/// The faces are face1.png, face2.png... in the title folder, all of one size, which is the
		/// grid step of the tiles.
		/// </summary>
		public void LoadTileSet(string _path, TextureManager _textureManager, Device _device)
		{
			for (int i=0; i<m_faces.Count; i++)
			{
				_textureManager.DeleteTexture("face" + (i+1));
			}
			m_faces.Clear();

			while (File.Exists(_path + "face" + (m_faces.Count+1) + ".png"))
			{
				string		id = "face" + (m_faces.Count+1);
				TextureWrap	tex = new TextureWrap(_device, id, _path, id + ".png");

				_textureManager.AddTexture(id, tex);
				m_faces.Add(tex);
			}

			if (m_faces.Count > 0)
			{
				Piece.s_w			= m_faces[0].m_originalWidth;
				Piece.s_h			= m_faces[0].m_originalHeight;
				Piece.s_depthDeplX	= Piece.s_w / 10;
				Piece.s_depthDeplY	= Piece.s_w / 10;
			}
		}

		public void SetCursor(int _cursor)
		{
		}

		public void SetScale(float _sx, float _sy)
		{
			m_sx = _sx;
			m_sy = _sy;
		}

		public void MouseMove(int _x, int _y, MouseButtons _mouseButtons)
		{
		}

		public void MouseDown(int _x, int _y, MouseButtons _mouseButtons)
		{
			if (!m_visible)
				return;

			// A click on a paused board only starts the clock again.
			if (m_paused)
			{
				m_paused = false;
				return;
			}

			m_boardPressed	= true;
			m_pressed		= GetPieceAt(_x, _y);
		}

		/// <summary>
		/// Every release reaches here, so only one that ends a press on the board acts.
		/// </summary>
		public void MouseUp(int _x, int _y)
		{
			if (!m_visible || !m_boardPressed)
				return;

			m_boardPressed = false;

			Piece p = m_pressed;

			if (p == null || !IsFree(p, m_pieces))
			{
				m_selected = null;
			}
			else if (m_selected == p)
			{
				m_selected = null;
			}
			else if (m_selected != null && m_selected.m_id == p.m_id)
			{
				RemovePair(m_selected, p);
			}
			else
			{
				m_selected = p;
				SoundPlayer.PlaySound("select.wav");
			}
		}

		public void Paint(TempGraphics _g)
		{
			if (!m_visible)
				return;

			_g.TransformScaleDX(m_sx, m_sy, 1);
			DrawBackground.DrawPatternBackground(_g, ref m_textureManager, m_area, "pattern_img", false);

			Vector3		tr = new Vector3(0, 0, 0);
			Vector3		tr1 = new Vector3(0, 0, 0);
			int			maxZ = 0;

			foreach (Piece p in m_pieces)
			{
				if (p.m_z > maxZ)
					maxZ = p.m_z;
			}

			// Layer by layer, the sides first, shifted by the depth, then the faces, so a side shows
			// only where no face of the same layer covers it.
			for (int z=0; z<=maxZ; z++)
			{
				for (int side=1; side>=0; side--)
				{
					foreach (Piece p in m_pieces)
					{
						if (p.m_z != z)
							continue;

						TextureWrap	tex = m_faces[p.m_id];
						Rectangle	src = new Rectangle(0, 0, tex.m_originalWidth, tex.m_originalHeight);
						Color		color = Color.White;

						if (side == 1)
							color = s_sideColor;
						else if (p == m_selected)
							color = s_selectionColor;
						else if (p.m_isMenuHinted && (m_hintCount / 5) % 2 == 0)
							color = s_hintColor;

						tr1.X = p.m_onscreen.X + Piece.m_realDeplX + side * Piece.s_depthDeplX;
						tr1.Y = p.m_onscreen.Y + Piece.m_realDeplY + side * Piece.s_depthDeplY;

						_g.DrawImageDX(ref tex.m_texture, src, tr, tr1, color);
					}
				}
			}

			Particle.Paint(_g, m_textureManager, m_area);
		}

		public TimeSpan GetTime()
		{
			return m_time;
		}

		/// <summary>
		/// Whole seconds played, lower being better; at least 1, as 0 marks an empty row in Scores.
		/// </summary>
		public int GetGameScore()
		{
			return Math.Max(1, (int)m_time.TotalSeconds);
		}

		public int GetGameTime()
		{
			return GetGameScore();
		}

		/// <summary>
		/// The tiles left, or -1 when no game is being played (none dealt, won or autosolved), so a
		/// stray click on an empty board records nothing.
		/// </summary>
		public int GetGameTiles()
		{
			return m_pieces.Count > 0 ? m_pieces.Count : -1;
		}

		/// <summary>
		/// True once after the player removed the last pair.
		/// </summary>
		public bool GameCompleted()
		{
			bool completed = m_won;

			m_won = false;
			return completed;
		}

		public void NewGame()
		{
			GenerateLevel(0);
		}

		/// <summary>
		/// A layout (.lay) is plain text, one slot per line: "x y z" in half-tile units, x to the
		/// right, y down and z the layer, 0 at the bottom. A tile covers two units each way, so tiles
		/// side by side are 2 apart and a tile on two others sits 1 unit off. A layer may only lie
		/// on tiles of the layers under it; the number of slots is even. Lines starting with # are
		/// skipped.
		/// </summary>
		public void Load(string _fileName)
		{
			m_gameFile	= _fileName;
			m_scores	= new Scores(m_tempPath, Path.ChangeExtension(_fileName, ".dat"));

			m_slots.Clear();
			m_pieces.Clear();
			m_deal.Clear();
			m_selected	= null;
			m_paused	= false;
			m_won		= false;
			m_time		= new TimeSpan();

			try
			{
				string[] lines = File.ReadAllLines(_fileName);

				foreach (string line in lines)
				{
					string[] _commands = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

					if (_commands.Length < 3 || _commands[0].StartsWith("#"))
						continue;

					m_slots.Add(new Piece(int.Parse(_commands[0]), int.Parse(_commands[1]), int.Parse(_commands[2]), 0));
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Fills the bag of faces GenerateLevel deals from, one face per pair of slots. The arguments
		/// are the sizes of the tile set's three suits in face order (MahjongInterface passes 8, 8
		/// and 5: faces 1-8, 9-16 and 17-21, or as many as the set holds); those faces are taken in
		/// turn, so each comes up as evenly as the layout allows; each deal mixes the bag anew.
		/// </summary>
		public void Shuffle(int _suit1, int _suit2, int _suit3)
		{
			int faces = Math.Min(_suit1 + _suit2 + _suit3, m_faces.Count);

			m_deal.Clear();
			for (int i=0; i<m_slots.Count/2; i++)
			{
				m_deal.Add(i % faces);
			}
		}

		/// <summary>
		/// Mixes the bag, then deals it on the layout in reverse: starting from an empty board, each
		/// pair is put on two slots that would both be free there, so taking the pairs off in the
		/// opposite order always clears the board. m_generated keeps the pair's number for hints and
		/// autosolve. A try that gets stuck starts again.
		/// </summary>
		public void GenerateLevel(int _level)
		{
			for (int i=m_deal.Count-1; i>0; i--)
			{
				int j		= m_random.Next(i+1);
				int face	= m_deal[i];

				m_deal[i]	= m_deal[j];
				m_deal[j]	= face;
			}

			for (int attempt=0; attempt<100; attempt++)
			{
				if (TryToDeal())
					break;
			}

			m_pieces.Clear();
			foreach (Piece s in m_slots)
			{
				if (s.m_generated >= 0)
				{
					Piece p = new Piece(s.m_x, s.m_y, s.m_z, s.m_id);
					p.m_generated = s.m_generated;
					m_pieces.Add(p);
				}
			}

			// The board is centred in the area, the side of the tiles included.
			Rectangle bounds = Rectangle.Empty;
			foreach (Piece p in m_pieces)
			{
				Rectangle r = p.m_onscreen;
				r.Width		+= Piece.s_depthDeplX;
				r.Height	+= Piece.s_depthDeplY;
				bounds		= bounds.IsEmpty ? r : Rectangle.Union(bounds, r);
			}
			Piece.m_realDeplX = m_area.X + (m_area.Width - bounds.Width) / 2 - bounds.X;
			Piece.m_realDeplY = m_area.Y + (m_area.Height - bounds.Height) / 2 - bounds.Y;

			Particle.CleanAllObjects();

			m_selected			= null;
			m_boardPressed		= false;
			m_paused			= false;
			m_won				= false;
			m_autosolved		= false;
			m_autosolveStep		= 0;
			m_hintCount			= 0;
			m_time				= new TimeSpan();
			m_startTime			= DateTime.Now;
		}

		private bool TryToDeal()
		{
			List<Piece> filled = new List<Piece>();

			foreach (Piece s in m_slots)
			{
				s.m_generated = -1;
			}

			for (int pair=0; pair<m_deal.Count; pair++)
			{
				List<Piece> candidates = new List<Piece>();

				foreach (Piece s in m_slots)
				{
					if (s.m_generated < 0 && IsSupported(s) && IsFree(s, filled) && !ClosesGap(s, filled))
						candidates.Add(s);
				}

				Piece a = null, b = null;

				for (int i=0; i<candidates.Count && b == null; i++)
				{
					int k = m_random.Next(i, candidates.Count);
					Piece c = candidates[k];

					candidates[k] = candidates[i];
					candidates[i] = c;

					filled.Add(c);
					for (int j=0; j<candidates.Count && b == null; j++)
					{
						Piece d = candidates[j];

						if (d == c)
							continue;

						filled.Add(d);
						if (IsFree(c, filled) && IsFree(d, filled) && !ClosesGap(d, filled))
						{
							a = c;
							b = d;
						}
						filled.Remove(d);
					}
					filled.Remove(c);
				}

				if (b == null)
					return false;

				a.m_id = b.m_id = m_deal[pair];
				a.m_generated = b.m_generated = pair;
				filled.Add(a);
				filled.Add(b);
			}
			return true;
		}

		/// <summary>
		/// Every slot under a slot must be dealt before it.
		/// </summary>
		private bool IsSupported(Piece _s)
		{
			foreach (Piece t in m_slots)
			{
				if (t.m_z < _s.m_z && Overlaps(t, _s) && t.m_generated < 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// A slot would close a gap when the empty slots next to it on one side run into a dealt
		/// tile: those could never be dealt free.
		/// </summary>
		private bool ClosesGap(Piece _s, List<Piece> _filled)
		{
			return RunsIntoTile(_s, -2, _filled, false) || RunsIntoTile(_s, 2, _filled, false);
		}

		private bool RunsIntoTile(Piece _s, int _dx, List<Piece> _filled, bool _inGap)
		{
			foreach (Piece t in m_slots)
			{
				if (t.m_z != _s.m_z || t.m_x != _s.m_x + _dx || Math.Abs(t.m_y - _s.m_y) >= 2)
					continue;

				if (_filled.Contains(t))
				{
					if (_inGap)
						return true;
				}
				else if (RunsIntoTile(t, _dx, _filled, true))
				{
					return true;
				}
			}
			return false;
		}

		private static bool Overlaps(Piece _a, Piece _b)
		{
			return Math.Abs(_a.m_x - _b.m_x) < 2 && Math.Abs(_a.m_y - _b.m_y) < 2;
		}

		/// <summary>
		/// Nothing of _pieces lies on the tile, and its left or right side is open.
		/// </summary>
		private static bool IsFree(Piece _p, List<Piece> _pieces)
		{
			bool left = false, right = false;

			foreach (Piece q in _pieces)
			{
				if (q == _p)
					continue;
				if (q.m_z > _p.m_z && Overlaps(q, _p))
					return false;
				if (q.m_z == _p.m_z && Math.Abs(q.m_y - _p.m_y) < 2)
				{
					if (q.m_x == _p.m_x - 2)
						left = true;
					if (q.m_x == _p.m_x + 2)
						right = true;
				}
			}
			return !left || !right;
		}

		/// <summary>
		/// The topmost tile whose face is under the point.
		/// </summary>
		private Piece GetPieceAt(int _x, int _y)
		{
			Piece found = null;

			foreach (Piece p in m_pieces)
			{
				Rectangle r = p.m_onscreen;
				r.Offset(Piece.m_realDeplX, Piece.m_realDeplY);

				if (r.Contains(_x, _y) && (found == null || p.m_z >= found.m_z))
					found = p;
			}
			return found;
		}

		/// <summary>
		/// A free pair with one face: the pair dealt last of those still whole, else any.
		/// </summary>
		private Piece[] FindPair()
		{
			Piece[] found = null;

			foreach (Piece a in m_pieces)
			{
				if (!IsFree(a, m_pieces))
					continue;

				foreach (Piece b in m_pieces)
				{
					if (b == a || b.m_id != a.m_id || !IsFree(b, m_pieces))
						continue;

					if (found == null ||
						(a.m_generated == b.m_generated && (found[0].m_generated != found[1].m_generated || a.m_generated > found[0].m_generated)))
					{
						found = new Piece[] { a, b };
					}
				}
			}
			return found;
		}

		private void RemovePair(Piece _a, Piece _b)
		{
			m_pieces.Remove(_a);
			m_pieces.Remove(_b);
			m_selected = null;
			ClearHints();

			foreach (Piece p in new Piece[] { _a, _b })
			{
				Particle.CreateExplosion(p.m_onscreen.X + Piece.m_realDeplX + Piece.s_w/2, p.m_onscreen.Y + Piece.m_realDeplY + Piece.s_h/2, 20, 15, 5, 2.5, .5, .999);
			}
			SoundPlayer.PlaySound("snap.wav");

			if (m_pieces.Count == 0)
			{
				m_autosolveStep = 0;

				// An autosolved game does not enter the hall of fame.
				if (!m_autosolved)
				{
					m_won = true;
					SoundPlayer.PlaySound("win.wav");
				}
			}
		}

		private void ClearHints()
		{
			m_hintCount = 0;
			foreach (Piece p in m_pieces)
			{
				p.m_isMenuHinted = false;
			}
		}

		/// <summary>
		/// Marks the free tiles with the face of the tile under the point.
		/// </summary>
		public void Hint(int _x, int _y)
		{
			if (!m_visible)
				return;

			Piece under = GetPieceAt(_x, _y);

			ClearHints();
			if (under == null)
				return;

			foreach (Piece p in m_pieces)
			{
				if (p.m_id == under.m_id && IsFree(p, m_pieces))
				{
					p.m_isMenuHinted	= true;
					m_hintCount			= HINT_TICKS;
				}
			}
		}

		public void MenuHint()
		{
			Piece[] pair = FindPair();

			ClearHints();
			if (pair == null)
				return;

			pair[0].m_isMenuHinted	= true;
			pair[1].m_isMenuHinted	= true;
			m_hintCount				= HINT_TICKS;
		}

		/// <summary>
		/// Takes pairs off from Timer until the board is empty; _step is the number of ticks between
		/// two pairs (the autosolve button passes 2: a pair every other tick). The game then does not
		/// count as won.
		/// </summary>
		public void Autosolve(int _step)
		{
			if (m_pieces.Count == 0)
				return;

			m_autosolved		= true;
			m_autosolveStep		= _step;
			m_autosolveCount	= _step;
		}

		public void Deactivate()
		{
			SaveAs(m_scores.m_fileName);
		}

		/// <summary>
		/// A board is never restored (every Load is followed by a new deal), so the scores are all
		/// that is kept: the table of the layout last played or last shown from the browser.
		/// </summary>
		public void SaveAs(string _saveFileName)
		{
			m_scores.Save(m_tempPath, _saveFileName);
		}

		public void Pause()
		{
			m_paused = true;
		}

		public void Timer()
		{
			if (!m_paused && m_pieces.Count > 0)
				m_time += DateTime.Now - m_startTime;

			m_startTime = DateTime.Now;

			if (m_hintCount > 0)
			{
				m_hintCount--;
				if (m_hintCount == 0)
					ClearHints();
			}

			if (m_autosolveStep > 0 && !m_paused)
			{
				m_autosolveCount--;
				if (m_autosolveCount <= 0)
				{
					Piece[] pair = FindPair();

					m_autosolveCount = m_autosolveStep;
					if (pair == null)
						m_autosolveStep = 0;
					else
						RemovePair(pair[0], pair[1]);
				}
			}
		}
	}
}
