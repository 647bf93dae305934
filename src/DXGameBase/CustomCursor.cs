/*
 * Draws a software cursor from sprite animations named "cursor" + id, using a hot point and an
 * offset per id read from the CursorsDepl list. Init must run before Draw, because Draw reads the
 * static cursor list and texture manager that Init sets. Draw crops the sprite by the hot point
 * and a one-pixel border, and shifts resize cursors half a cell toward the side they point at. It
 * then draws a half-transparent black shadow three pixels down and right, and the cursor itself
 * over it.
 */
namespace DXGameBase
{
    public class CustomCursor
    {
        /// <summary>
        /// Static and shared by every caller; both stay null until Init.
        /// </summary>
        static CursorsDepl s_cursorsList;
        static TextureManager s_textureManager;

        public static void Init(string _path, string _fileName, TextureManager _textureManager)
        {
            s_cursorsList = new CursorsDepl(_path, _fileName);
            s_textureManager = _textureManager;
        }

        public static void Draw(TempGraphics _g, float _x, float _y, int _cursorID)
        {
            Animation cursor = s_textureManager.GetAnimation("cursor" + _cursorID);
            System.Drawing.Point hotPoint = s_cursorsList.m_cursors["cursor" + _cursorID].m_p1;
            System.Drawing.Point offset = s_cursorsList.m_cursors["cursor" + _cursorID].m_p2;
            System.Drawing.Rectangle r = cursor.m_srcArea;
            Microsoft.DirectX.Vector3 v0 = new Microsoft.DirectX.Vector3();
            Microsoft.DirectX.Vector3 v = new Microsoft.DirectX.Vector3();
            int addX = 0;
            int addY = 0;

            const int halfXCell = 16;
            const int halfYCell = 16;

            // Ids not listed here keep no shift, as IDC_SELECTSUCCES does explicitly.
            switch (_cursorID)
            {
                case AW_Platform_Cursors.IDC_SIZENWSE: addX = halfXCell; addY = -halfYCell; break;
                case AW_Platform_Cursors.IDC_SIZENESW: addX = -halfXCell; addY = -halfYCell; break;
                case AW_Platform_Cursors.IDC_SIZESWNE: addX = -halfXCell; addY = +halfYCell; break;
                case AW_Platform_Cursors.IDC_SIZESENW: addX = halfXCell; addY = +halfYCell; break;
                case AW_Platform_Cursors.IDC_SIZEWE: addX = halfXCell; addY = 0; break;
                case AW_Platform_Cursors.IDC_SIZEEW: addX = -halfXCell; addY = 0; break;
                case AW_Platform_Cursors.IDC_SIZENS: addX = 0; addY = halfYCell; break;
                case AW_Platform_Cursors.IDC_SIZESN: addX = 0; addY = -halfYCell; break;
                case AW_Platform_Cursors.IDC_SELECTSUCCES: addX = 0; addY = 0; break;
            }

            // Example: a 32x32 source at 0,0 with hot point (4,4) becomes 4,4,28,28. The border
            // trim below then makes it 5,5,26,26.
            r.X = r.X + hotPoint.X;
            r.Y = r.Y + hotPoint.Y;
            r.Width = r.Width - hotPoint.X;
            r.Height = r.Height - hotPoint.Y;

            // Trims one pixel from every edge of the source area.
            r.X += 1;
            r.Y += 1;
            r.Width -= 2;
            r.Height -= 2;


            v.X = _x + 3 + (float)(offset.X) + addX;
            v.Y = _y + 3 + (float)(offset.Y) + addY;
            // The shadow is drawn first so the white-tinted cursor drawn next covers it.
            _g.DrawImageDX(ref s_textureManager.GetTexture(cursor.m_textureID).m_texture, r, v0, v, System.Drawing.Color.FromArgb(128, 0, 0, 0));

            v.X = _x + (float)(offset.X) + addX;
            v.Y = _y + (float)(offset.Y) + addY;
            _g.DrawImageDX(ref s_textureManager.GetTexture(cursor.m_textureID).m_texture, r, v0, v, System.Drawing.Color.White);
        }
    }

    /// <summary>
    /// Cursor ids that Draw shifts half a cell towards the side they resize; the ids share one
    /// space with the "cursor" + id animations.
    /// </summary>
    public class AW_Platform_Cursors
    {
        public const int IDC_SIZENWSE = 1;
        public const int IDC_SIZENESW = 2;
        public const int IDC_SIZESWNE = 3;
        public const int IDC_SIZESENW = 4;
        public const int IDC_SIZEWE = 5;
        public const int IDC_SIZEEW = 6;
        public const int IDC_SIZENS = 7;
        public const int IDC_SIZESN = 8;
        public const int IDC_SELECTSUCCES = 9;
    }
}
