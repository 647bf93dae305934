/*
 * Draws a grid of object names, five per row, and overdraws a dashed line on each name whose
 * m_found entry is set. GetPosition gives the screen point of a name's cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DXGameBase
{
	public class ObjectsList
	{
		public List<string> m_objects;
		/// <summary>
		/// Fixed at ten entries; the constructor writes one entry per name, so more than ten names
		/// throws IndexOutOfRangeException.
		/// </summary>
		public bool[] m_found = new bool[ 10 ];

		public static int s_columns = 5;
		public static int s_startx = 400;
		public static int s_starty = 900;
		
		
		private TextureManager m_textureManager;
		private FontManager m_fontManager;
		private ColourManager m_colourManager;
		
		public ObjectsList ( List<string> _objects, TextureManager _textureManager, FontManager _fontManager, ColourManager _colourManager )
		{
			m_textureManager = _textureManager;
			m_fontManager = _fontManager;
			m_colourManager = _colourManager;
			m_objects = _objects;
			int i = 0;
			foreach ( string s in m_objects )
			{
				m_found[ i ++ ] = false;
			}
		}

		public void Draw ( TempGraphics _g )
		{
			for ( int i = 0; i < m_objects.Count ; i++ )
			{
			m_fontManager.GetFont ( "thick3" ).DrawTextMultiline ( 
				m_objects[ i ], _g, s_startx + ( i % s_columns * 150 ),
			                   s_starty + ( i / s_columns * 40 ), 160, 40, Color.White );
				if ( m_found[ i ] )
			m_fontManager.GetFont ( "thick3" ).DrawTextMultiline ( 
				" ------------ ", _g, s_startx + ( i % s_columns * 150 )
				              , s_starty + ( i / s_columns * 40 ), 160, 40, Color.White );
			}
		}

		public Point GetPosition ( string _objectName )
		{
			int i = m_objects.IndexOf ( _objectName );
			// Cells are 150 wide and 40 high from (400, 900), so index 7 is column 2, row 1, at
			// (700, 940); a name not in the list gives index -1 and so (250, 900).
			return new Point ( s_startx + i % s_columns * 150, s_starty + i / s_columns * 40 );
		}
	}
}
