/*
 * Draws one shared tooltip bubble with an arrow and text, from static state that other code sets:
 * s_tooltipString and s_tooltipPos give the text and anchor, and s_foundTooltip says whether the
 * tooltip is still active. Draw runs each frame. It counts s_tooltipStartCount up while found,
 * which grows and fades the bubble in. After the tooltip is lost it counts s_tooltipEndCount down
 * and clears the string at zero. Init must run before the first Draw that has text.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DXGameBase
{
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
		/// Frames left before a lost tooltip is cleared; it is reset to 40 when the string is
		/// cleared.
		/// </summary>
		public static int s_tooltipEndCount = s_tooltipThreshold;
		public static bool s_foundTooltip = false;
		
		/********************************************************************/
		// CODE
		/********************************************************************/

		private Tooltip ()
		{
		}

		public static void Init ( TextureManager _textureManager, FontManager _fontManager )
		{
			s_textureManager = _textureManager;
			s_fontManager = _fontManager;
		}

		public static void Draw ( TempGraphics _g, float _sx, float _sy )
		{
			Vector3 pos = new Vector3 ( 0f, 0f, 0f );
			Vector3 center = new Vector3 ( 0f, 0f, 0f );
			Rectangle bounds = new Rectangle ( 0, 0, 100, 100 );
			_g.TransformResetDX();
			_g.TransformScaleDX ( _sx, _sy, 1f );
			// The start count is not reset on loss, so a tooltip found again before it is cleared
			// does not grow a second time.
			if ( s_foundTooltip ) { s_tooltipStartCount += s_tooltipStep; }
			if ( !s_foundTooltip && s_tooltipString != "" ) { s_tooltipEndCount -= s_tooltipStep; }
			if ( !s_foundTooltip && s_tooltipString != "" && s_tooltipEndCount == 0 ) 
			{
				s_tooltipString = "";
				s_tooltipStartCount = 0;
				s_tooltipEndCount = s_tooltipThreshold;
			}
			if ( s_tooltipString != "" )
			{
				pos.X = s_tooltipPos.X; 
				pos.Y = s_tooltipPos.Y;
		
				Animation anim = s_textureManager.GetAnimation ( "tooltipbubble" );
		        Texture texture = s_textureManager.GetTexture ( anim.m_textureID ).m_texture;

		        anim.m_pos.X = s_tooltipPos.X;
				anim.m_pos.Y = s_tooltipPos.Y;
				
				Color withoutAlpha = Color.White;
				Color withoutAlpha2 = Color.FromArgb ( 255, 0, 128, 80 );
				
				float zoom = 0;
				UInt32 c = 0;
				if ( s_tooltipStartCount < s_tooltipThreshold )
				{
					// Alpha and size depend on the frames left before the threshold, using integer
					// division. Start count 0 gives c = (255/40)*3 = 18 and zoom 0.025; 35 gives
					// 153 and 0.2; 39 gives 765, clamped to 255, with zoom 1.
					c = (UInt32)( ( 255 / ( s_tooltipThreshold - s_tooltipStartCount ) ) * 3 );
					zoom = 1f / ( s_tooltipThreshold - s_tooltipStartCount );
					if ( c > 255 ) 
						c = 255;
					withoutAlpha =  Color.FromArgb ( (int)c, (int)c, (int)c, (int)c );
					withoutAlpha2 =  Color.FromArgb ( (int)c, 0, 128, 80 );
				}
				else
				{
					if ( s_tooltipEndCount > 0 && !s_foundTooltip )
					{
						int fadeCount = s_tooltipThreshold - s_tooltipEndCount;
						// The fade alpha drops as frames pass: end count 39 gives fadeCount 1 and
						// c 255, while end count 10 gives fadeCount 30 and c = 8*3 = 24.
						c = (UInt32)( ( 255 / ( fadeCount > 0 ? fadeCount : 1 ) ) * 3 );
						// The bubble fades at its full size; the text is not drawn while it fades.
						zoom = 1f;
						if ( c > 255 ) 
						c = 255;
						withoutAlpha =  Color.FromArgb ( (int)c, (int)c, (int)c, (int)c );
						withoutAlpha2 =  Color.FromArgb ( (int)c, 0, 128, 80 );
					}
					else
					{
						c = 255;
						zoom = 1f;
						withoutAlpha2 =  Color.FromArgb ( (int)c, 0, 128, 80 );
						withoutAlpha = Color.White;
					}
					
				}
				
				// Once s_count reaches 300 the scaled frame and text are no longer drawn.
				if ( s_count < 300 )
				if ( zoom > 0 && zoom < 1f )
					_g.TransformScaleDX ( _sx * zoom , _sy * zoom, 1f );

				int len = s_fontManager.GetFont ( "thick3" ).GetTextLength ( s_tooltipString );
				
				int height;
				
				Animation arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow1" );
				
				Rectangle newBounds;
				int h;
				bool top = false;
				bool end = false;
				int limit = 0;
				// Text wider than 300 pixels is wrapped to 300 and measured again, so len becomes
				// the wrapped width.
				if ( len > 300 )
				{
					height = s_fontManager.GetFont ( "thick3" ).GetTextMultilineHeight ( s_tooltipString,
					                                        (int)pos.X -24, (int)pos.Y - 92, 300, 90 );
					h = height + 98;
					len = s_fontManager.GetFont ( "thick3" ).GetTextMultilineWidth ( s_tooltipString,
					                                        (int)pos.X -24, (int)pos.Y - 92, 300, 90 );
					// If the frame would run past x = 1280, it is shifted left by the overflow
					// plus 50 and the arrow moves right by the same amount. For example, x 1100
					// with width 200 overflows by 80, giving a limit of 130.
					if ( pos.X + len + 60 > 1280 ) { end = true; limit = (int)( pos.X + len + 60 - 1280 ); limit += 50; }
					// Above y = 120 the frame sits above the anchor and its arrow is drawn at the
					// frame's bottom. Otherwise the frame goes below the anchor, top is set and
					// the arrow is drawn at its top, using "tooltiparrow3" when the frame is
					// shifted at the right edge.
					if ( pos.Y > 120 )
					{
				        arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow1" );
						// Dividing by zoom offsets the scale transform set above. At zoom 1 the
						// corner is (pos.X - 48 - limit, pos.Y - h), so an anchor y of 400 with
						// text height 30 gives h 128 and y 272.
						newBounds = new Rectangle (
						(int)( ( pos.X - 48 - limit ) / zoom - 48 + 48 / zoom ), 
						(int)( ( pos.Y - h ) / zoom - h + h / zoom ), len + 60, 70 + height );
					}
					else
					{
						if ( end )
							arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow3" );
						else
				            arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow2" );
						newBounds = new Rectangle ( 
						(int)( ( pos.X - 48 - limit / 2 ) / zoom - 48 + 48 / zoom ), 
						(int)( ( pos.Y ) / zoom + 1 * 64/ zoom ), len + 60,  70 + height );
						top = true;
					}
				}
				else
				{
					height = s_fontManager.GetFont ( "thick3" ).GetTextMultilineHeight ( s_tooltipString,
					                                        (int)pos.X -24, (int)pos.Y - 92, 300, 90 );
					h = height + 98;
					
					if ( pos.X + len + 60 > 1280 ) { end = true; limit = (int)( pos.X + len + 60 - 1280 ); limit += 60; }
					if ( pos.Y > 120 )
					{
				        arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow1" );
						newBounds = new Rectangle (
						(int)( ( pos.X - 48 - limit ) / zoom - 48 + 48 / zoom ), 
						(int)( ( pos.Y - h ) / zoom - h + h / zoom ), len + 60, 70 + height );
					}
					else
					{
						if ( end )
							arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow3" );
						else
				            arrowAnim = s_textureManager.GetAnimation ( "tooltiparrow2" );
						newBounds = new Rectangle ( 
						(int)( ( pos.X - 48 - limit / 2 ) / zoom - 48 + 48 / zoom), 
						(int)( ( pos.Y ) / zoom + 1 * 64/ zoom ), len + 60,  70 + height );
						top = true;
					}
				}

				if ( s_count < 300 )
				{
					DrawBackground.DrawPatternFrame ( _g, ref s_textureManager, newBounds, "frame", withoutAlpha, false, "" );

					if ( top )
						arrowAnim.Draw ( _g, s_textureManager.GetTexture ( "controls" ).m_texture, 
                                        newBounds.X + 48 + limit / 3, 
                                        (int)( newBounds.Top - 40 * zoom ), withoutAlpha );
					else
				arrowAnim.Draw ( _g, s_textureManager.GetTexture ( "controls" ).m_texture,
                                    newBounds.X + 28 + limit,
                                    newBounds.Bottom - 8, withoutAlpha );
				}

				// Restores the plain scale so the text is drawn at full size.
				if ( s_count < 300 )
					if ( zoom > 0 && zoom < 1f )
						_g.TransformScaleDX ( _sx , _sy, 1f );

				// The text appears only once the bubble is fully grown and while the tooltip is
				// still found.
				if ( s_count < 300 )
					if ( zoom >= 1f && s_foundTooltip )
				{
					if ( top )
					s_fontManager.GetFont ( "thick3" ).DrawTextMultiline ( s_tooltipString, _g, (int)( pos.X - 24  - limit / 2 ), (int)( pos.Y + 84 ), len + 1, 60 + height, Color.Blue );
					else
					s_fontManager.GetFont ( "thick3" ).DrawTextMultiline ( s_tooltipString, _g, (int)( pos.X - 24  - limit ), newBounds.Y + 30, len + 1, 60 + height, Color.Blue );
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
