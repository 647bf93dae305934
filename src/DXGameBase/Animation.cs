/*
 * Describes one sprite frame and queues it for drawing. One constructor keeps a text and a
 * position rectangle, and the other keeps an animation ID, texture ID and source rectangle with a
 * zero offset. DrawAt draws from m_pos and Draw from m_srcArea, and each trims one pixel per edge.
 * Both hand the result to TempGraphics, which only records the draw until its buffer is flushed.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace DXGameBase
{
    public class Animation
    {
        public Rectangle m_srcArea;
        public Point m_offset;
        public Rectangle m_pos;
        public String m_text;

        public string m_animationID;
        public string m_textureID;

        public Animation(String _text, Rectangle _pos, Point _offset)
        {
            m_text = _text;
            m_pos = _pos;
            m_offset = _offset;
        }

        public Animation(string _animationID, string _textureID, Rectangle _src)
        {
            m_animationID = _animationID;
            m_textureID = _textureID;
            m_srcArea = _src;
            m_offset = new Point(0, 0);
        }

        public void DrawAt(TempGraphics _g, Texture _texture, int _x, int _y, Color _color)
        {
            // Only the vertical offset is applied here; m_offset.X is not used.
            Vector3 position = new Vector3(_x, _y + m_offset.Y, 0);
            Vector3 center = new Vector3(0, 0, 0);
            Rectangle src = m_pos;
            // Trims one pixel on every side, so a rectangle (10, 20, 32, 32) becomes (11, 21, 30,
            // 30).
            src.X = src.X + 1;
            src.Y = src.Y + 1;
            src.Width = src.Width - 2;
            src.Height = src.Height - 2;
            _g.DrawImageDX(ref _texture, src, center, position, _color);
        }

        public void Draw(TempGraphics _g, Texture _texture, int _x, int _y, Color _color)
        {
            Vector3 position = new Vector3(_x, _y, 0);
            Vector3 center = new Vector3(0, 0, 0);
            Rectangle src;
            src = new Rectangle();
            src.X = m_srcArea.X + 1;
            src.Y = m_srcArea.Y + 1;
            src.Width = m_srcArea.Width - 2;
            src.Height = m_srcArea.Height - 2;
            _g.DrawImageDX(ref _texture, src, center, position, _color);
        }
    }
}
