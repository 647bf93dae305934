using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using System.Drawing;
using System.Windows.Forms;

namespace JigsawPuzzle
{
    public class Piece
	{
        public int m_maxSelectionCounter=4;
        public int m_shockX;
        public int m_shockY;


        public string m_name="";
        public int m_originalCount;
        public int m_x;
        public int m_y;
        public int m_rubberDeplX;
        public int m_rubberDeplY;
        public int m_selectionCounter;
        public bool m_selectedFlag;


        /// <summary>
        /// where the image should be put onscreen
        /// </summary>
        public Rectangle m_onscreen=new Rectangle();

        /// <summary>
        /// where is this in the original picture
        /// </summary>
        public Rectangle m_orig;
        /// <summary>
        /// where it is when this piece is the view has been 'zoomed'
        /// </summary>
        public Rectangle m_compact;

        /// <summary>
        /// the links for this piece
        /// </summary>
        public List< Piece> m_linked = new List< Piece>();

        /// <summary>
        /// what is the scale of the puzzle play pieces
        /// </summary>
        public  float m_scale = 1;

        /// <summary>
        /// list of indexes of the neighbouring pieces
        /// </summary>
        public List<int> m_neighbours;


        /// <summary>
        /// change all the piece rotations this much
        /// </summary>
        public int m_degrees;
        public int m_degreesOld;

        public int m_zorder;

        internal void BlowAir(int _x, int _y)
        {
			// Only unlinked pieces react to air, so groups never scatter.
			if (m_linked.Count == 0)
			{
                        //calcuate centre of piece
				int px = m_onscreen.X + m_onscreen.Width / 2;
				int py = m_onscreen.Y + m_onscreen.Height / 2;
                        //find shock direction
				double dx = _x - px;
				double dy = _y - py;
				double d = dx * dx + dy * dy;
                        //the speed of the shock wave is based on its constant
                        //the strength is based on the distance between the spend and you, the square of the distance
				double bang = 3000d+6000d;
                // When the air lands on the piece centre, the point is nudged by one pixel so the
                // distance is never zero.
                if (d < 1d)//check for divide by zero or near divide by zero
                {
                    dx = _x+1 - px;
                    d = dx * dx + dy * dy;
                }
                if (d > bang)//too far away just get out of here
                {
					m_shockX = 0;
					m_shockY = 0;
                    return;
                }




				// Strength is the square root of bang over the squared distance; at 30 pixels that
				// is about 3.2 times the offset, pushing the piece away from the air point.
				double ff = bang / d;
				ff = System.Math.Sqrt(ff);
				double sssx = dx * -ff;
				double sssy = dy * -ff;

				m_shockX = (int)(sssx + dx);
				m_shockY = (int)(sssy + dy);


			}
        }




			
        internal void DrawForce()
        {
			int px = m_onscreen.X;
			int wx = m_onscreen.Width/2;
			int py = m_onscreen.Y;
			int wy = m_onscreen.Height/2;
        }
        

		internal void BlowAirInertial()
		{
			if (m_linked.Count == 0)
			{
				// Halving each step makes the push fade; a shock of 40 moves 20, then 10, 5, 2 and
				// 1 pixels.
				m_shockX = m_shockX/2;
				m_shockY = m_shockY/2;

				m_onscreen.X += m_shockX;
				m_onscreen.Y += m_shockY;
			}

		}

        internal int Load(string[] _s)
        {
            int i=0;
            // Fields are read in the same order Save writes them, and the count of values used is
            // returned so the caller can move to the next piece.
            m_onscreen.X = int.Parse(_s[i++]);
            m_onscreen.Y = int.Parse(_s[i++]);
            m_onscreen.Width = int.Parse(_s[i++]);
            m_onscreen.Height = int.Parse(_s[i++]);
            // The scale is written with a decimal point whatever the culture, as a comma would
            // split the line, and is read back the same way.
            m_scale = float.Parse(_s[i++], System.Globalization.CultureInfo.InvariantCulture);
            m_degrees = int.Parse(_s[i++]);
            m_zorder = int.Parse(_s[i++]);

            return i;

        }

        internal string Save()
        {
            string s="";
            s += "" + m_onscreen.X;
            s += " " + m_onscreen.Y;
            s += " " + m_onscreen.Width;
            s += " " + m_onscreen.Height;

            s += " " + m_scale.ToString(System.Globalization.CultureInfo.InvariantCulture);
            s += " "+m_degrees;
            s += " " + m_zorder;
             
            return s;
        }


    
    }
}
