/*
 * Reads cutout entries from a text file into a table keyed by id and returns them on request. Each
 * line that is not blank and does not start with # needs at least three whitespace-separated
 * fields: id, description and file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace JigsawPuzzle
{
    public class CutoutsManager
    {
        private Dictionary<string, Cutout> m_cutouts;

        public CutoutsManager(string _path, string _fileName)
        {
            m_cutouts = new Dictionary<string,Cutout>();

            string[] lines = File.ReadAllLines(_path + _fileName);

            foreach (string line in lines)
            {
                string trimmed = line.Trim();

                // The fields are split on any run of whitespace, so a description cannot itself
                // contain spaces.
                string[] parts = trimmed.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

                if ((trimmed.Length >= 1) && (trimmed.Substring(0, 1) != "#"))
                {
                    // A line with fewer than three fields, or a repeated id, makes this throw, and
                    // the constructor does not catch it.
                    AddCutout(parts[0], parts[1], parts[2]);
                }
            }
         }

        public void AddCutout(string _cutoutID, string _cutoutDesc, string _cutoutFile)
        {
            Cutout cout = new Cutout(_cutoutID, _cutoutDesc, _cutoutFile);

            m_cutouts.Add(_cutoutID, cout);
        }

        public Cutout GetCutout(string _cutout)
        {
            // Unlike the other managers, an unknown id here just returns null, with no message.
            // The lookup is case-sensitive.
            if (m_cutouts.ContainsKey(_cutout))
            {
                return m_cutouts[_cutout];
            }
            return null;
        }
    }
}
