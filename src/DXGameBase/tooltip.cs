using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DXGameBase
{
	/// <summary>
	/// Static-only tooltip bubble. One tooltip string is shown at a time. It grows in over
	/// s_tooltipThreshold frames while the pointer stays on a target, and fades out over the same
	/// count once it leaves.
	/// </summary>
	public class Tooltip
	{
		/********************************************************************/
		// DATA ITEMS
		/********************************************************************/

		public const int s_tooltipThreshold = 40;
		public static string s_tooltipString = "";
		public static Point s_tooltipPos;
		public static int s_count = 0;
		public static int s_tooltipStartCount = 0;
		public static int s_tooltipStep = 1;
		/// <summary>
		/// Counts down from the threshold during fade-out. When it reaches exactly zero the tooltip
		/// is cleared, so the step must divide the threshold evenly.
		/// </summary>
		public static int s_tooltipEndCount = s_tooltipThreshold;
		public static bool s_foundTooltip = false;
		
		/********************************************************************/
		// CODE
		/********************************************************************/

		private Tooltip ()
		{
		}

		/// <summary>
		/// Must be called before Draw, which dereferences both managers.
		/// </summary>
		public static void Init ( TextureManager _textureManager, FontManager _fontManager )
		{
			s_textureManager = _textureManager;
			s_fontManager = _fontManager;
		}

		public static void Draw ( TempGraphics _g, float _sx, float _sy )
		{
			Vector3 m_pos = new Vector3 ( 0f, 0f, 0f );
			Vector3 m_center = new Vector3 ( 0f, 0f, 0f );
			Rectangle m_bounds = new Rectangle ( 0, 0, 100, 100 );
			_g.TransformResetDX();
			_g.TransformScaleDX ( _sx, _sy, 1f );
			// Counters advance once per Draw call, so the animation speed follows the frame rate.
			if ( s_foundTooltip ) { s_tooltipStartCount += s_tooltipStep; }
			if ( !s_foundTooltip && s_tooltipString != "" ) { s_tooltipEndCount -= s_tooltipStep; }
			// This reset is the only place that clears the string and restores both counters for
			// the next tooltip.
			if ( !s_foundTooltip && s_tooltipString != "" && s_tooltipEndCount == 0 ) 
			{
				s_tooltipString = "";
				s_tooltipStartCount = 0;
				s_tooltipEndCount = s_tooltipThreshold;
			}
			if ( s_tooltipString != "" )
			{
				m_pos.X = s_tooltipPos.X; 
				m_pos.Y = s_tooltipPos.Y;
		
				Animation m_anim = s_textureManager.GetAnimation ( "tooltipbubble" );
		        Texture m_texture = s_textureManager.GetTexture ( m_anim.m_textureID ).m_texture;

		        m_anim.m_pos.X = s_tooltipPos.X;
				m_anim.m_pos.Y = s_tooltipPos.Y;
				
				Color m_withoutAlpha = Color.White;
				Color m_withoutAlpha2 = Color.FromArgb ( 255, 0, 128, 80 );
				
				float m_zoom = 0;
				UInt32 m_c = 0;
				if ( s_tooltipStartCount < s_tooltipThreshold )
				{
					// Integer division happens before the multiply. With a threshold of 40: at
					// start count 0 this gives 255/40=6, times 3 = 18. At count 37 it gives
					// 255/3=85, times 3 = 255. The zoom runs 1/40 up to 1/1 over the same range.
					m_c = (UInt32)( ( 255 / ( s_tooltipThreshold - s_tooltipStartCount ) ) * 3 );
					m_zoom = 1f / ( s_tooltipThreshold - s_tooltipStartCount );
					if ( m_c > 255 ) 
						m_c = 255;
					m_withoutAlpha =  Color.FromArgb ( (int)m_c, (int)m_c, (int)m_c, (int)m_c );
					m_withoutAlpha2 =  Color.FromArgb ( (int)m_c, 0, 128, 80 );
				}
				else
				{
					if ( s_tooltipEndCount > 0 && !s_foundTooltip )
					{
						int m_var = s_tooltipThreshold - s_tooltipEndCount;
						// Guards against dividing by zero on the first fade frame, when the end
						// count still equals the threshold.
						m_c = (UInt32)( ( 255 / ( m_var > 0 ? m_var : 1 ) ) * 3 );
						// The bubble fades at its full size; the text is not drawn while it fades.
						m_zoom = 1f;
						if ( m_c > 255 ) 
						m_c = 255;
						m_withoutAlpha =  Color.FromArgb ( (int)m_c, (int)m_c, (int)m_c, (int)m_c );
						m_withoutAlpha2 =  Color.FromArgb ( (int)m_c, 0, 128, 80 );
					}
					else
					{
						m_c = 255;
						m_zoom = 1f;
						m_withoutAlpha2 =  Color.FromArgb ( (int)m_c, 0, 128, 80 );
						m_withoutAlpha = Color.White;
					}
					
				}
				
				// Once s_count reaches 300 the scaled frame and text are no longer drawn.
				if ( s_count < 300 )
				if ( m_zoom > 0 && m_zoom < 1f )
					_g.TransformScaleDX ( _sx * m_zoom , _sy * m_zoom, 1f );

				int m_len = s_fontManager.GetFont ( "thick3" ).GetTextLength ( s_tooltipString );
				
				int m_height;
				
				Animation m_arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow1" );
				
				Rectangle m_newBounds;
				int m_h;
				bool m_top = false;
				bool m_end = false;
				int m_limit = 0;
				// Text wider than 300 pixels is wrapped into a 300-pixel box. Its real width and
				// height are then measured from that wrapped layout.
				if ( m_len > 300 )
				{
					m_height = s_fontManager.GetFont ( "thick3" ).GetTextMultilineHeight ( s_tooltipString,
					                                        (int)m_pos.X -24, (int)m_pos.Y - 92, 300, 90 );
					m_h = m_height + 98;
					m_len = s_fontManager.GetFont ( "thick3" ).GetTextMultilineWidth ( s_tooltipString,
					                                        (int)m_pos.X -24, (int)m_pos.Y - 92, 300, 90 );
					// The bubble is shifted left when it would pass x=1280. For example, at pos.X
					// 1200 with length 100: 1200+100+60-1280 = 80, plus a 50 margin, gives a shift
					// of 130.
					if ( m_pos.X + m_len + 60 > 1280 ) { m_end = true; m_limit = (int)( m_pos.X + m_len + 60 - 1280 ); m_limit += 50; }
					// Near the top (Y ≤ 120) the bubble is placed below the point with an upward
					// arrow. Otherwise it sits above the point.
					if ( m_pos.Y > 120 )
					{
				        m_arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow1" );
						// Positions are divided by the zoom because the transform is already
						// scaled by it. The extra terms keep the bubble anchored near the point
						// while it grows.
						m_newBounds = new Rectangle (
						(int)( ( m_pos.X - 48 - m_limit ) / m_zoom - 48 + 48 / m_zoom ), 
						(int)( ( m_pos.Y - m_h ) / m_zoom - m_h + m_h / m_zoom ), m_len + 60, 70 + m_height );
					}
					else
					{
						if ( m_end )
							m_arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow3" );
						else
				            m_arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow2" );
						m_newBounds = new Rectangle ( 
						(int)( ( m_pos.X - 48 - m_limit / 2 ) / m_zoom - 48 + 48 / m_zoom ), 
						(int)( ( m_pos.Y ) / m_zoom + 1 * 64/ m_zoom ), m_len + 60,  70 + m_height );
						m_top = true;
					}
				}
				else
				{
					m_height = s_fontManager.GetFont ( "thick3" ).GetTextMultilineHeight ( s_tooltipString,
					                                        (int)m_pos.X -24, (int)m_pos.Y - 92, 300, 90 );
					m_h = m_height + 98;
					
					if ( m_pos.X + m_len + 60 > 1280 ) { m_end = true; m_limit = (int)( m_pos.X + m_len + 60 - 1280 ); m_limit += 60; }
					if ( m_pos.Y > 120 )
					{
				        m_arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow1" );
						m_newBounds = new Rectangle (
						(int)( ( m_pos.X - 48 - m_limit ) / m_zoom - 48 + 48 / m_zoom ), 
						(int)( ( m_pos.Y - m_h ) / m_zoom - m_h + m_h / m_zoom ), m_len + 60, 70 + m_height );
					}
					else
					{
						if ( m_end )
							m_arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow3" );
						else
				            m_arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow2" );
						m_newBounds = new Rectangle ( 
						(int)( ( m_pos.X - 48 - m_limit / 2 ) / m_zoom - 48 + 48 / m_zoom), 
						(int)( ( m_pos.Y ) / m_zoom + 1 * 64/ m_zoom ), m_len + 60,  70 + m_height );
						m_top = true;
					}
				}

				if ( s_count < 300 )
				{
					DrawBackground.DrawPatternFrame ( _g, ref s_textureManager, m_newBounds, "frame", m_withoutAlpha, false, "" );

					if ( m_top )
						m_arrowAnim.Draw ( _g, s_textureManager.GetTexture ( "controls" ).m_texture, 
                                        m_newBounds.X + 48 + m_limit / 3, 
                                        (int)( m_newBounds.Top - 40 * m_zoom ), m_withoutAlpha );
					else
				m_arrowAnim.Draw ( _g, s_textureManager.GetTexture ( "controls" ).m_texture,
                                    m_newBounds.X + 28 + m_limit,
                                    m_newBounds.Bottom - 8, m_withoutAlpha );
				}

				// Restores the unzoomed scale set at the start of Draw, so the text is drawn at
				// full size.
				if ( s_count < 300 )
					if ( m_zoom > 0 && m_zoom < 1f )
						_g.TransformScaleDX ( _sx , _sy, 1f );

				// Text appears only after the grow-in completes (zoom 1). It is hidden during both
				// grow and fade.
				if ( s_count < 300 )
					if ( m_zoom >= 1f && s_foundTooltip )
				{
					if ( m_top )
					s_fontManager.GetFont ( "thick3" ).DrawTextMultiline ( s_tooltipString, _g, (int)( m_pos.X - 24  - m_limit / 2 ), (int)( m_pos.Y + 84 ), m_len + 1, 60 + m_height, Color.Blue );
					else
					s_fontManager.GetFont ( "thick3" ).DrawTextMultiline ( s_tooltipString, _g, (int)( m_pos.X - 24  - m_limit ), m_newBounds.Y + 30, m_len + 1, 60 + m_height, Color.Blue );
				}
					
			}
		}
		
		/// <summary>
		/// Called on a timer. s_count restarts only while no tooltip is growing, so it measures how
		/// long the current tooltip has been visible.
		/// </summary>
		public static void Timer ()
		{
			if ( s_tooltipStartCount == 0 )
		    s_count = 0;
		    s_count ++;
		}
		
		private static TextureManager s_textureManager;
		private static FontManager s_fontManager;
	}
}
