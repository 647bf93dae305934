/*
 * Runs a shared static pool of particles. CreateExplosion adds a burst around a point, and Paint,
 * called once per frame, moves and draws every particle and then drops those that have left the
 * bounds. Each particle has a constant per-frame gravity and a per-frame slowing factor.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace DXGameBase
{
	internal class Particle
	{
		float m_x, m_y;
		float m_vx;
		float m_vy;
		float m_G;
		float m_attenuation = 1f;
		Color m_colour;
		bool m_outsider;
		int m_animCount;

        private Particle(int _x, int _y, int _drift, double _maxXshock, double _maxYshock, double _G
                        , double _attenuation )
		{
			// Position and both velocity parts are uniform in [-range, range) around their bases,
			// so drift 10 at x = 100 gives an x of about 90 to 110.
			Point pt = CreateRandomPoint ( _x, _y, _drift );
			m_x = pt.X;
			m_y = pt.Y;
			m_colour = RandomColor ();
			m_vx = CreateRandomFloat ( _maxXshock );
			m_vy = CreateRandomFloat ( _maxYshock );
			m_G = (float)_G;
			m_attenuation = (float)_attenuation;
		}

		/// <summary>
		/// Position moves by the old velocity before gravity is added, and then both velocity parts
		/// are scaled; an attenuation of 1 means no slowing. A particle that leaves the bounds is
		/// only flagged and stays in the list until cleanup.
		/// </summary>
		private void Move ( Rectangle _bounds ) 
		{
			m_animCount ++;
			m_x += m_vx;
			m_y += m_vy;
			m_vy += m_G;
			m_vx *= m_attenuation;
			m_vy *= m_attenuation;
			if ( !_bounds.Contains ( new Point ( (int)m_x, (int)m_y ) ) )
				m_outsider = true;
		}

		private void Draw ( TempGraphics _g, TextureManager _textureManager )
		{
			// Nothing is drawn for the first ten frames; after that the frame count picks one of
			// "particle1" to "particle8", so count 13 gives "particle6".
			if ( m_animCount > 10 )
			{
	            Animation anim = _textureManager.GetAnimation ( "particle" + ( m_animCount % 8 + 1 ) );
		        TextureWrap texture = _textureManager.GetTexture ( anim.m_textureID );
		        anim.Draw ( _g, texture.m_texture, (int)( m_x ), (int)( m_y ), Color.White );
			}
		}

		private string GetDebug ( )
		{
			return "";
		}

		internal static void CreateExplosion ( int _x, int _y, int _count, int _drift, double _maxXshock, double _maxYshock
		                                     , double _G, double _attenuation )
		{
			for ( int i = 0; i < _count ; i++ )
			{
                s_particles.Add ( new Particle ( _x, _y, _drift, _maxXshock, _maxYshock, _G, _attenuation ) );
			}
		}

		private static Point CreateRandomPoint ( int _x, int _y, int _drift )
		{
			PointF pt = CreateRandomPoint ( (double)_x, (double)_y, (double)_drift );
			return new Point ( (int)pt.X, (int)pt.Y );
		}
		
		private static double CreateRandomDouble ( double _drift )
		{
			// NextDouble is in [0, 1), so 0.25 with drift 10 gives 0.25 * 20 - 10 = -5.
			return s_random.NextDouble() * _drift * 2 - _drift;
		}
		
		private static float CreateRandomFloat ( double _drift )
		{
			return (float)CreateRandomDouble ( _drift );
		}
		
		private static PointF CreateRandomPoint ( double _x, double _y, double _drift )
		{
			float xd = (float)(_x + CreateRandomFloat ( _drift )) ;
			float yd = (float)(_y + CreateRandomFloat ( _drift ));
			return new PointF ( xd, yd );
		}
		
		private static Brush GetRandomBrush ( )
		{
			Brush brush;
			brush = new System.Drawing.Drawing2D.LinearGradientBrush ( CreateRandomPoint ( 0, 0, 10 ),
			                                                            CreateRandomPoint ( 20, 20, 10 ), RandomColor (), RandomColor () );
			return brush;
		}
		
		private static Color RandomColor ()
		{
			int r = s_random.Next() % 256;
			int g = s_random.Next() % 256;
			int b = s_random.Next() % 256;
			Color c = Color.FromArgb ( r, g, b );
			return c;
		}
		
		private static Brush GetBrush ( Color _c )
		{
			Brush brush;
			brush = new System.Drawing.SolidBrush ( _c );
			return brush;
		}
		
		private static void CleanupObjectsOutside()
		{
			bool cleaned;
			cleaned = true;
			// Removes one flagged particle per pass and rescans from the start, since RemoveAt
			// shifts the later indexes; it stops after a pass that removes nothing.
			while ( cleaned )
			{
				cleaned = false;
				for ( int i = 0; i < s_particles.Count ; i++ )
					{
						if ( s_particles[ i ] != null )
						if ( s_particles[ i ].m_outsider )
						{
							cleaned = true;
							s_particles.RemoveAt ( i );
							break;
						}
					}
				}
		}

		public static void CleanAllObjects ()
		{
			s_particles.Clear ();
		}
		
		internal static string debugText {
			get { return "Particles [" + s_particles.Count + "]."; }
		}

		internal static void Paint ( TempGraphics _g, TextureManager _textureManager, Rectangle _bounds )
		{
			Rectangle bounds = _bounds;
			
			// Moves and draws from a copy of the list, so the pool is changed only by the cleanup
			// that follows.
			List<Particle> newList = new List<Particle> ();
			for ( int i = 0; i < s_particles.Count ; i++ )
			{
				newList.Add ( s_particles[ i ] );
			}

			for ( int i = 0; i < newList.Count ; i++ )
			{
				if ( newList[ i ] != null )
				{
				newList[ i ].Move ( bounds );
				newList[ i ].Draw ( _g, _textureManager );
				}
			}
			
			CleanupObjectsOutside();
		}
		
		private static Random s_random = new Random ( (int)System.DateTime.Now.ToBinary () );
		private static List<Particle> s_particles = new List<Particle> ();
	}
}
