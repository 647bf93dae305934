using System;
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace DXGameBase
{
    /// <summary>
    /// Class containing fonts, loaded from picture
    /// </summary>
    public class Font
    {
        /// <summary>File name</summary>
        private string m_fileName;       
        /// <summary>Path of file</summary>
        private string m_path;
        /// <summary>Texture with font data</summary>
        public Texture m_fontTexture;
        /// <summary>A list of all fonts, with their dimensions and positions in the font texture</summary>
        private List<Animation> m_characters;
        /// <summary>Scale to draw the font</summary>
        public float m_scale;
        /// <summary>By how much in percentage should the width of each font be decreased</summary>
        public int m_kerningHorizontal;
        /// <summary>By how much in percentage should the height of each font be decreased</summary>
        public int m_kerningVertical;
        /// <summary>Calculate where a char is placed</summary>
        /// <param name="_text">The src text from which to take the character</param>
        /// <param name="index">The index of the char to get the src of</param>
        public int GetCharacterOffset(string _text, int index)
        {
            // Sums the kerned widths of the characters before index; index must not exceed the
            // text length.
            int left = 0;
            for (int n = 0; n < index; ++n)
            {
                foreach (Animation anim in m_characters)
                {
                    // A space is checked inside the loop, so it is only counted when at least one
                    // character is loaded.
                    string s = _text.Substring(n, 1);
                    if (s == " ")
                    {
                        // A space has no glyph and uses the average glyph width, reduced by the
                        // horizontal kerning percentage; with an average of 20 and kerning 10, a
                        // space advances 18.
                        left += GetMedCharacterWidth() * (100 - m_kerningHorizontal) / 100;
                        break;
                    }
                    if (anim.m_text == s)
                    {
                        left += anim.m_pos.Width * (100 - m_kerningHorizontal) / 100;
                        break;
                    }
                }
            }
            // The result is shifted 2 pixels to the right of the summed widths.
            return left+2;
        }
        /// <summary>
        /// Average width of all glyphs, using integer division; with no glyphs loaded it falls back
        /// to 8.
        /// </summary>
        public int GetMedCharacterWidth()
        {
            int medWidth = 0;
            if (m_characters.Count < 1)
                return 8;
            foreach (Animation anim in m_characters)
                medWidth += anim.m_pos.Width;
            return medWidth / m_characters.Count;
        }
        /// <summary>Determines the length of a certain text</summary>
        /// <param name="_text">The text to check</param>
        public int GetTextLength(string _text)
        {
            // Characters with no matching glyph add no width, matching how DrawText skips them.
            int width = 0;
            for (int i = 0; i < _text.Length; ++i)
            {
                foreach (Animation anim in m_characters)
                {
                    string s = _text.Substring(i, 1);
                    if (s == " ")
                    {
                        width += GetMedCharacterWidth() * (100 - m_kerningHorizontal) / 100;
                        break;
                    }
                    if (anim.m_text == s)
                    {
                        width += anim.m_pos.Width * (100 - m_kerningHorizontal) / 100;
                        break;
                    }
                }
            }
            return width;
        }

        /// <summary>Determines the height of the font</summary>
        public int GetFontHeight()
        {
            // The tallest glyph is the line height; with no glyphs loaded this is 0.
            int maxHeight = 0;
            foreach (Animation anim in m_characters)
            {
                if (anim.m_pos.Height > maxHeight)
                    maxHeight = anim.m_pos.Height;
            }
            return maxHeight;
        }

        /// <summary>Draw a text.  It will use the 2D device to draw it</summary>
        /// <param name="_text">The text to draw</param>
        /// <param name="_x">X coordinate on backbuffer where to start the text</param>
        /// <param name="_y">Y coordinate on backbuffer where to start the text</param>
        public void DrawText(string _text, TempGraphics _g, int _x, int _y, Color _color)
        {
            // Advances by the same kerned widths as GetTextLength, so measured and drawn lengths
            // agree.
            int left = 0;
            for (int i = 0; i < _text.Length; ++i)
            {
                foreach (Animation anim in m_characters)
                {
                    string s = _text.Substring(i, 1);
                    if (s == " ")
                    {
                        left += GetMedCharacterWidth() * (100 - m_kerningHorizontal) / 100;
                        break;
                    }
                    if (anim.m_text == s)
                    {
                        // Every glyph is raised by the vertical kerning percentage of the font
                        // height; with height 30 and kerning 20, by 6 pixels.
                        anim.DrawAt(_g, m_fontTexture, _x + left, _y - GetFontHeight() * m_kerningVertical / 100, _color);
                        left += anim.m_pos.Width * (100 - m_kerningHorizontal) / 100;
                        break;
                    }
                }
            }
        }
        /// <summary>Draw a text wrapped over several lines.  It will use the 2D device to draw it</summary>
        /// <param name="_text">The text to draw</param>
        /// <param name="_x">X coordinate on backbuffer where to start the text</param>
        /// <param name="_y">Y coordinate on backbuffer where to start the text</param>
        public void DrawTextMultiline(string _text, TempGraphics _g, int _x, int _y, int _dx, int _dy, Color _color)
        {
            // The word wrapping here must stay in step with GetTextMultilineHeight and
            // GetTextMultilineWidth, which repeat it without drawing.
            int left = _x;
            int top = _y;
            int origHeight = GetFontHeight();
            // Split() with no arguments breaks on any whitespace, and consecutive spaces give
            // empty words that still add a space.
            string[] words = _text.Split();
            for(int i = 0; i < words.Length; ++i)
            {
                int len = GetTextLength(words[i]);
                // A word that would pass the right edge starts a new line; a word wider than _dx
                // is still drawn, overflowing the line.
                if (left + len > _x + _dx)
                {
                    // The line step is the font height minus the vertical kerning share; with
                    // height 30 and kerning 20, lines are 24 apart.
                    top += origHeight - GetFontHeight() * m_kerningVertical / 100;
                    left = _x;
                }
                DrawText(words[i], _g, left, top, _color);
                left += len;
                if (i < words.Length - 1)
                {
                    len = GetTextLength(" ");
                    // A space that would reach the right edge is not drawn and breaks the line
                    // instead.
                    if (left + len >= _x + _dx)
                    {
                        top += origHeight - GetFontHeight() * m_kerningVertical / 100;
                        left = _x;
                    }
                    else
                    {
                        DrawText(" ", _g, left, top, _color);
                        left += len;
                    }
                }
            }
        }
        /// <summary>Determines the height of a text wrapped over several lines</summary>
        /// <param name="_text">The text to measure</param>
        /// <param name="_x">X coordinate on backbuffer where to start the text</param>
        /// <param name="_y">Y coordinate on backbuffer where to start the text</param>
        public int GetTextMultilineHeight(string _text, int _x, int _y, int _dx, int _dy)
        {
            int left = _x;
            int top = _y;
            int origHeight = GetFontHeight();
            string[] words = _text.Split();
            for (int i = 0; i < words.Length; ++i)
            {
                int len = GetTextLength(words[i]);
                if (left + len > _x + _dx)
                {
                    top += origHeight - GetFontHeight() * m_kerningVertical / 100;
                    left = _x;
                }
                left += len;
                if (i < words.Length - 1)
                {
                    len = GetTextLength(" ");
                    if (left + len >= _x + _dx)
                    {
                        top += origHeight - GetFontHeight() * m_kerningVertical / 100;
                        left = _x;
                    }
                    else
                    {
                        left += len;
                    }
                }
            }
            // A last line with content adds one more line step; the raw kerning value is then
            // added as a plain pixel count.
            return top + (left - _x == 0 ? 0 : origHeight - GetFontHeight() * m_kerningVertical / 100) - _y + m_kerningVertical;
        }

        /// <summary>
        /// The width of the widest line, the final one included.
        /// </summary>
        public int GetTextMultilineWidth(string _text, int _x, int _y, int _dx, int _dy)
        {
            int left = _x;
            int top = _y;
            int origHeight = GetFontHeight();
            int maxWidth = 0;
            string[] words = _text.Split();
            for (int i = 0; i < words.Length; ++i)
            {
                int len = GetTextLength(words[i]);
                if (left + len > _x + _dx)
                {
                    top += origHeight - GetFontHeight() * m_kerningVertical / 100;
                    if (left - _x > maxWidth)
                        maxWidth = left - _x;
                    left = _x;
                }
                left += len;
                if (i < words.Length - 1)
                {
                    len = GetTextLength(" ");
                    if (left + len >= _x + _dx)
                    {
                        top += origHeight - GetFontHeight() * m_kerningVertical / 100;
                        if (left - _x > maxWidth)
                            maxWidth = left - _x;
                        left = _x;
                    }
                    else
                    {
                        left += len;
                    }
                }
            }
            if (left - _x > maxWidth)
                maxWidth = left - _x;
            return maxWidth;
        }

        /// <summary>Constructor, will load a font, that can be used to draw text with</summary>
        /// <param name="_device">Used to load the image that contains the font</param>
        /// <param name="_fileName">File name of the font image</param>
        /// <param name="_scale">Scale of the font</param>
        public Font(string _path, string _fileName, string _fileNameText, Device _device, float _scale, int _kerningH, int _kerningV)
        {
            // Load image of character
            ImageInformation imageInformation = TextureLoader.ImageInformationFromFile(_path + _fileName);
            m_scale = _scale;
            m_kerningHorizontal = _kerningH;
            m_kerningVertical = _kerningV;
            int colorKey = 1;

            // Point filtering at the image's own size keeps glyph pixels sharp; the color key
            // makes matching pixels transparent.
            m_fontTexture = TextureLoader.FromFile(_device, _path + _fileName,
                imageInformation.Width, imageInformation.Height,
                colorKey, 0, Format.A8R8G8B8, Pool.Managed,
                Filter.Point, Filter.Point, -16777216, ref imageInformation);

            // Load characters of sprite from file
            m_fileName = _fileName;
            m_path = _path;

            m_characters = new List<Animation>();

            // Each description line holds the character, its source rectangle x, y, width and
            // height, then a point.
            try
            {
                string[] lines = File.ReadAllLines(_path + _fileNameText);
                foreach (string s in lines)
                {
                    string t = s.Trim();
                    // A line with fewer than seven fields throws, which ends loading and keeps
                    // only the glyphs read so far.
                    string[] chunks = t.Split();
                    Rectangle r = new Rectangle();
                    Point p = new Point();
                    r.X = int.Parse(chunks[1]);
                    r.Y = int.Parse(chunks[2]);
                    r.Width = int.Parse(chunks[3]);
                    r.Height = int.Parse(chunks[4]);
                    p.X = int.Parse(chunks[5]);
                    p.Y = int.Parse(chunks[6]);
                    m_characters.Add(new Animation(chunks[0], r, p));
                }
            }
            catch (Exception)
            {
            }

        }
    }
}
