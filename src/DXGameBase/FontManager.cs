/*
 * Loads the fonts listed in a description file and returns them by name. The constructor skips
 * blank and '#' lines and passes each line's fields to AddFont, which builds a Font and stores it
 * under the lowercased name. GetFont matches the key exactly, so callers must pass lowercase
 * names.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.IO;

namespace DXGameBase
{
    /// <summary>
    /// Contains all loaded fonts, used to get the right font
    /// </summary>
    public class FontManager
    {
        /// <summary>Contains all fonts, per name</summary>
        private Dictionary<string, Font> m_fonts;
        public FontManager(Device _device, string _path, string _fileName)
        {
            m_fonts = new Dictionary<string, Font>();
            string[] data = File.ReadAllLines(_path + _fileName);

            foreach (string s in data)
            {
                string t = s.Trim();
                string[] chunks = t.Split();
                // Fields in order are image file, character file, name, scale, horizontal kerning
                // and vertical kerning; a line with fewer than six fields throws here.
                if (t.Length >= 1 && t.Substring(0, 1) != "#")
                    AddFont(_path, chunks[0], chunks[1], chunks[2].ToLower(), _device, float.Parse(chunks[3]), int.Parse(chunks[4]), int.Parse(chunks[5]));
            }
        }
        public void AddFont(string _path, string _fontImageFile, string _fontDescFile, string _fontName, Device _device, float _scale, int _kerningH, int _kerningV)
        {
            Font font = new Font(_path, _fontImageFile, _fontDescFile, _device, _scale, _kerningH, _kerningV);
            // Dictionary.Add throws on a duplicate name.
            m_fonts.Add(_fontName, font);
        }
        /// <summary>Returns a font based on the name</summary>
        /// <param name="_font">The name of the font</param>
        public Font GetFont(string _font)
        {
            if (m_fonts.ContainsKey(_font))
                return m_fonts[_font];
            // An unknown name shows a message box and returns null.
            MessageBox.Show("Unknown font " + _font);
            return null;
        }
    }
}
