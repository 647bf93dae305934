/*
 * Holds one cutout entry as plain public fields: an id, a description and a file name, filled once
 * by the constructor.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace JigsawPuzzle
{
    public class Cutout
    {
        public string m_cutoutDesc;
        public string m_cutoutFile;
        public string m_cutoutID;

        public Cutout(string _cutoutID, string _cutoutDesc, string _cutoutFile)
        {
            m_cutoutDesc = _cutoutDesc;
            m_cutoutFile = _cutoutFile;
            m_cutoutID = _cutoutID;
        }
    }
}
