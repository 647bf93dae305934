/*
 * Loads named colours from a text file into a lookup table and hands them out by name. Each line
 * that is not blank and not a # comment gives a name and four integers. The constructor reads
 * every line at once, and GetColour afterwards only reads the table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace DXGameBase
{
    public class ColourManager
    {
        private Dictionary<string, Color> m_colours;

        public ColourManager(string _path, string _fileName)
        {
            m_colours = new Dictionary<string,Color>();

            string[] lines = File.ReadAllLines(_path + _fileName);

            foreach (string line in lines)
            {
                string trimmed = line.Trim();

                string[] parts = trimmed.Split();

                if ((trimmed.Length >= 1) && (trimmed.Substring(0, 1) != "#"))
                {
                    // The fields are read in r g b a order; FromArgb takes alpha first. A line
                    // "red 255 0 0 255" therefore gives opaque red.
                    int r = int.Parse(parts[1]);
                    int g = int.Parse(parts[2]);
                    int b = int.Parse(parts[3]);
                    int a = int.Parse(parts[4]);

                    // Names are stored lower-cased, and a repeated name makes Add throw, which
                    // ends the load.
                    m_colours.Add(parts[0].ToLower(), Color.FromArgb(a, r, g, b));
                }
            }
        }

        /// <summary>
        /// The lookup is case-sensitive, so callers must pass the lower-case name. An unknown name
        /// shows a message box and yields Color.Black.
        /// </summary>
        public Color GetColour(string _colour)
        {
            if (m_colours.ContainsKey(_colour))
            {
                return m_colours[_colour];
            }
            MessageBox.Show("Unknown colour " + _colour);
            return Color.Black;
        }
    }
}
