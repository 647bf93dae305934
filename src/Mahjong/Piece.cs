using System.Drawing;

namespace Mahjong
{
    /// <summary>
    /// Piece class containing one onscreen pieces position (x,y,z, and id (to get which type of piece it is)) 
    /// </summary>
    public class Piece
    {
        /// <summary>
        /// Width of one piece
        /// </summary>
        static public int s_w;

        /// <summary>
        /// Height of one piece
        /// </summary>
        static public int s_h;

        /// <summary>
        /// Details the onscreen pixels of which to draw the piece
        /// </summary>
        static public Rectangle s_onscreenDepl;

        /// <summary>
        /// Details the onscreen pixels of which to draw the piece
        /// </summary>
        static public Rectangle s_stoneSize;

        public bool m_isMenuHinted = false;
        public int m_generated;
        public int m_x;
        public int m_y;
        public int m_z;
        public int m_id;
        public Rectangle m_onscreen;
        public Rectangle m_onscreen_backup;
        public bool[,] m_shadows;
        public int[] m_shadowsInt;
        public static int m_realDeplX;
        public static int m_realDeplY;
        public static int s_depthDeplX;
        public static int s_depthDeplY;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_x">The x value</param>
        /// <param name="_y">The y value</param>
        /// <param name="_z">The z value</param>
        /// <param name="_id">The id identifying which type this piece is</param>
        public Piece(int _x, int _y, int _z, int _id)
        {
            setxyz(_x, _y, _z, _id);
        }

        /// <summary>
        /// Change position of piece
        /// </summary>
        /// <param name="_x">The x value</param>
        /// <param name="_y">The y value</param>
        /// <param name="_z">The z value</param>
        /// <param name="_id">The id identifying which type this piece is</param>
        public void setxyz(int _x, int _y, int _z, int _id)
        {
            m_x = _x;
            m_y = _y;
            m_z = _z;
            m_id = _id;
            // Two grid units span one piece, so pieces can sit half a piece apart; each layer of z
            // moves the piece up and left by the depth shift.
            m_onscreen_backup.X = m_x * s_w / 2 - m_z * s_depthDeplX;
            m_onscreen_backup.Y = m_y * s_h / 2 - m_z * s_depthDeplY;
            // The size statics must be set before any piece is created or moved, or rectangles
            // come out empty.
            m_onscreen_backup.Width = s_w;
            m_onscreen_backup.Height = s_h;
            // The backup keeps the computed rectangle so the onscreen rectangle can be restored
            // after it is changed.
            m_onscreen = m_onscreen_backup;
        }
    }
}
