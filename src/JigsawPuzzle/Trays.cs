/*
 * Keeps a list of floating trays that hold puzzle pieces, plus one movable picture window, and
 * passes timer ticks, clicks, mouse moves, drops and drawing to them. The list order is the
 * stacking order: the last tray is drawn on top and is tested first by Click and DropPieces. The
 * constructor stores the four managers in static fields, so trays created later share them.
 * SaveTrays writes one line per tray from Tray.Save, and LoadTrays rebuilds the trays from those
 * lines and moves the matching pieces off the board list into them.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using DXGameBase;

namespace JigsawPuzzle
{
	//----------------
	// Gère les tiroirs

	public class Trays
	{
		// fichier des textures
		private const string s_uiPicture = "ui_picture.txt";

		// racine
		private string m_path;

		// gestionnaire de texture
		public static TextureManager m_textureManager;

		// gest. de font
		public static FontManager m_fontManager;

		// gest. des couleurs
		public static ColourManager m_colourManager;

		// gest. de textes
		public static TextsManager m_textsManager;

		/// <summary>
		/// Index Count-1 is the topmost tray; Click moves a clicked tray to the end to bring it
		/// forward.
		/// </summary>
		public List<Tray> m_trays = new List<Tray>();

		public UInterface m_uiPicture;

		/// <summary>
		/// AddTray adds 64 to both values before use, so the first tray opens at (224,224); X wraps
		/// to 0 on the seventh tray (608 &gt; 600) and Y on the fourth (416 &gt; 400).
		/// </summary>
		private int m_trayNewPosX = 160;
		private int m_trayNewPosY = 160;


		/// <summary>
		/// Current scale, passed to every tray created afterwards and re-applied to all trays by
		/// SetScale.
		/// </summary>
		private float m_sx = 1f;
		private float m_sy = 1f;

		//--------------------------------
		public Trays( TextureManager _textureManager, FontManager _fontManager, ColourManager _colourManager, TextsManager _textsManager, string _path, float _sx, float _sy)
		{
			m_textureManager = _textureManager;
			m_fontManager = _fontManager;
			m_colourManager = _colourManager;
			m_textsManager = _textsManager;

			m_path = _path;

			m_sx = _sx;
			m_sy = _sy;

			// The window is built hidden and movable, and its close control is not resizable.
			m_uiPicture = new UInterface( m_path, s_uiPicture, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
			m_uiPicture.m_visible = false;
			m_uiPicture.SetControlResizable( "pictureclose", false);
			m_uiPicture.m_movable = true;
		}

		public void SetScale(float _sx, float _sy) 
		{
			m_sx = _sx;
			m_sy = _sy;
			m_uiPicture.SetScale(_sx,_sy);

			for ( int c=0; c<m_trays.Count; c++ )
				m_trays[c].SetScale( _sx, _sy);
		}

		public void ShowPicture( )
		{
			m_uiPicture.SetControlResizable( "pictureclose", false);


			// The window is inset from the play area: an area of (0,0,800,600) gives
			// (30,50,740,520).
			Rectangle rect = GameJigsaw.s_playPuzzle.m_area;
			rect.X += 30;			
			rect.Y += 50;
			rect.Width -= 60;
			rect.Height -= 80;

			m_uiPicture.SetArea( rect );
			m_uiPicture.Show();
			m_uiPicture.m_movable = true;
		}

	

		public void HidePicture(  )
		{
			
			// Does nothing when the window was never created or is not visible.
			if ( m_uiPicture != null && m_uiPicture.m_visible == true )
			{
				m_uiPicture.m_movable = false;
				m_uiPicture.SetControlResizable( "pictureclose", false);
				m_uiPicture.Close();
			}
		}

		public void LoadPicture() 
		{
			m_uiPicture.Load();
		}




		//--------------------------------
		public void Timer()
		{
			m_uiPicture.Timer();

			for ( int c=0; c<m_trays.Count; c++ )
			{
				Tray tray = m_trays[c];
				tray.Timer();
				// A closing tray's pieces go back to the board. When it is removed the loop
				// returns, since removing it would shift the indices still to visit.
				if ( tray.m_uiTrayInterface.m_closing )
				{
					GameJigsaw.s_playPuzzle.AddPiecesFromTray( tray.m_pieces);
					tray.m_pieces.Clear();
					// The pieces are moved back on each tick while the tray is closing, and the
					// tray stays in the list until its end count drops to 1 or below.
					if ( tray.m_uiTrayInterface.m_uiEndCount <= 1 )
					{
						m_trays.Remove( tray );
						return;
					}
				}
			}
		}


		public void AddTray()
		{
			m_trayNewPosX += 64;
			m_trayNewPosY += 64;

			if ( m_trayNewPosX > 600 )
				m_trayNewPosX = 0;

			if ( m_trayNewPosY > 400 )
				m_trayNewPosY = 0;

			// The name is the 1-based count at creation, so after removing tray "2" of three, the
			// next tray is also named "3".
			Tray _tray = new Tray( (m_trays.Count+1).ToString(), new Rectangle( m_trayNewPosX, m_trayNewPosY, Tray.s_normalWidth, Tray.s_normalHeight ), ref m_textureManager, ref m_fontManager, ref m_colourManager, m_textsManager, m_path, m_sx, m_sy );

			m_trays.Add( _tray );
		}

		public List<Tray> GetTrays()
		{
			return m_trays;
		}
	
		/// <summary>
		/// Scans from the bottom tray upward and returns the first tray whose WhatIs is not -1, or
		/// null when no tray is at the point.
		/// </summary>
		public Tray GetTray( int _x, int _y )
		{
			for ( int c=0; c<m_trays.Count; c++ )
			{
				Tray tray = m_trays[c];

				int whatIs = tray.WhatIs( _x, _y );
				if ( whatIs != -1 )
					return tray;
			}
			return null;
		}

		//--------------------------------
		public bool Click( int _x, int _y )
		{
			// Cleared on every click; it is set again only when a click on a tray body picks no
			// piece.
			GameJigsaw.s_playPuzzle.m_rubberTray = null;

			// eposition du corkboard/images
			if ( m_uiPicture != null && m_uiPicture.m_visible == true )
			{
				// The picture window gets the click first; pressing any of its controls consumes
				// the click, and the close control also hides the window.
				m_uiPicture.MouseDown( _x, _y );
				if ( m_uiPicture.m_controlPressed != null )
				{
					if ( m_uiPicture.m_controlPressed == "pictureclose" )
					{
						HidePicture();
						m_uiPicture.m_controlPressed = null;
						return true;
					}

					m_uiPicture.m_controlPressed = null;
					return true;
				}
			}



			// Scans from the top so that the tray drawn over the others receives the click.
			for ( int c=m_trays.Count-1; c>=0; c-- )
			{
				Tray tray = m_trays[c];


				// un tiroir a ete choisit
				int whatIs = tray.Clicked( _x, _y );
				if ( whatIs != -1 )
				{
					//-----------------
					// change layer
					if ( m_trays.IndexOf(tray) != m_trays.Count-1 )
					{
						m_trays.Remove(tray);
						m_trays.Add(tray);				
						
					}


					//----------------
					// click ?

					if ( whatIs == Tray.SelectType.TRAY_CLICKED )
					{						
						// Tries to move a piece under the cursor from the tray into the selected
						// pieces; if none is picked, the tray is stored as the rubber tray.
						if ( GameJigsaw.TryToPickPieceAt( _x, _y, ref tray.m_pieces, ref GameJigsaw.s_playPuzzle.m_selectedPieces, false, default(Rectangle), false ) == false )
							GameJigsaw.s_playPuzzle.m_rubberTray = tray;
					}



					// Any hit on a tray consumes the click, even one that is not TRAY_CLICKED.
					return true;
				}

			}

			return false;
			
		}


		//--------------------------------
		public void Draw( TempGraphics _g )
		{
			for ( int c=0; c<m_trays.Count; c++ ) 
			{
				// While a tray is being dragged, the last tray is skipped here and drawn after the
				// picture window, so it stays above it.
				if ( c == m_trays.Count-1 && Tray.s_isDragged != null )
					break;
				m_trays[c].Draw( _g );
			}


			// le resultat
			if ( GameJigsaw.s_playPuzzle.m_visible == true )
				m_uiPicture.Draw( _g );


			// keep dragged on top of others
			if ( Tray.s_isDragged != null )
				m_trays[ m_trays.Count-1 ].Draw( _g );
		}

		//--------------------------------
		internal bool MouseMove(int _x, int _y, MouseButtons _mouseButtons)
		{
			// Tooltip and cursor are reset on every move, and the trays set them again as the
			// cursor passes over them.
			Tray.s_cursorTooltip = "";
			Tray.s_cursor = Tray.s_defaultCursor;
			Tray.s_cursorPos = new Point( _x, _y );


			bool catched = false;

			GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.normal);

			// corkboard presente
			if ( m_uiPicture != null && m_uiPicture.m_visible == true && m_uiPicture.m_closing == false )
			{
				// When the picture window handles the move, the trays do not see it.
				if ( m_uiPicture.MouseMove( _x, _y, _mouseButtons) == true )
					return true;
			}


			// Every tray receives the move, not only the first one that catches it; the result is
			// true if any tray caught it.
			for ( int c=0; c<m_trays.Count; c++ )		
				catched |= m_trays[c].MouseMoved( _x, _y, _mouseButtons);

		
			return catched;
		}




		//--------------------------------
		public void LoadTrays( string _traysFileName, ref List<Piece> _pieces )
		{
			// pas de fichier
			if ( File.Exists( _traysFileName ) == false )
				return;


			// Existing trays are discarded only when the file exists; a missing file leaves them
			// unchanged.
			m_trays.Clear();
			


			string[] traysLines = File.ReadAllLines( _traysFileName );
			List<string> lines = new List<string>();
			foreach( string line in traysLines )
				lines.Add(line);



			foreach( string line in lines )
			{
				Tray tray = new Tray( line , (m_trays.Count+1).ToString(), m_textureManager, m_fontManager, m_colourManager, m_textsManager, m_path, m_sx, m_sy );
				m_trays.Add( tray );
			}





			//----------------
			List<Piece> pieces = new List<Piece>();





			// Pieces are matched by m_originalCount against each tray's IDs; matches are collected
			// and removed from the board list after the loops, because removing them inside the
			// index loop would shift it.
			for ( int c=0; c<m_trays.Count; c++ )
			{
				Tray tray = m_trays[c];
				for ( int c2=0; c2<_pieces.Count; c2++ )
				{
					Piece piece = _pieces[c2];
					foreach ( int id in tray.m_piecesID )
						if ( id == piece.m_originalCount )
						{
							tray.m_pieces.Add( piece );
							ArrangeJigsawPuzzlePieces.RefreshPiecesWithLinks( ref _pieces );
							pieces.Add( piece );
						}
				}
			}
			



			// supprime les pieces des plateaux de jeu
			for ( int c=0; c<pieces.Count; c++ )
				_pieces.Remove( pieces[c] );
		}

		public void SaveTrays( string _traysFileName )
		{
			// With a null name nothing is written; otherwise the file is overwritten with one line
			// per tray, in stacking order.
			if ( _traysFileName == null )
				return;

	
			List<string> lines = new List<string>();


			foreach ( Tray tray in m_trays ) 
				lines.Add( tray.Save() );

			File.WriteAllLines( _traysFileName, lines.ToArray() );
		}
	

		
		//--------------------------------
		internal void MouseUp(int _x, int _y, ref List<Piece> _selectedPieces )
		{
			// Any drag ends on every mouse-up.
			Tray.s_isDragged = null;
	
			// on deplace le corkboard 
			if ( m_uiPicture != null && m_uiPicture.m_visible == true )
				m_uiPicture.MouseUp( _x, _y  );

			DropPieces( _x, _y, ref _selectedPieces );
		}


		//------------
		// On dépose une pièce sur les tiroirs
		private void DropPieces( int _x, int _y, ref List<Piece> _pieces )
		{
			// The loop does not stop at the first tray hit, but _pieces is cleared there, so lower
			// trays under the point get no pieces added.
			for ( int c=m_trays.Count-1; c>=0; c-- )
			{
				Tray tray = m_trays[c];

				
				if ( tray.WhatIs( _x, _y ) != -1 )
				{
					// Connections are tried before the selected pieces are moved into the tray;
					// the caller's selection list is then emptied.
					GameJigsaw.TryToConnectPiece( ref tray.m_pieces, ref _pieces, ref m_trays );					
					
					ArrangeJigsawPuzzlePieces.RefreshPiecesWithLinks( ref tray.m_pieces );

					for ( int c2=0; c2<_pieces.Count; c2++ )
					{
						Piece piece = _pieces[c2];
						tray.m_pieces.Add( piece );
					}
					_pieces.Clear();
				}
			}

		}



	}
}
