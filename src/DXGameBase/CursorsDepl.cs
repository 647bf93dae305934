using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.IO;
using System.Diagnostics;

namespace DXGameBase
{
  public class PointPair
  {
    public Point m_p1;
    public Point m_p2;

    public PointPair(Point _p1, Point _p2)
    {
      m_p1 = _p1;
      m_p2 = _p2;

    }
  }

  public class CursorsDepl
  {
    public Dictionary<string, PointPair> m_cursors;
    /// <summary>
    /// Classe contenant les informations sur les curseurs et la façon de les déplacer
    /// un fichier .cur qui a le même nom (sans extension) doit être dans le dossier Image des curseurs, défini comme 
    /// C:\Windows\Cursors
    /// </summary>
    /// <param name="_path"></param>
    /// <param name="_fileName"></param>
    public CursorsDepl(string _path, string _fileName)
    {
      m_cursors = new Dictionary<string, PointPair>();

      try
      {
        // The path is concatenated directly, so _path must end with a separator.
        string[] fileLines = File.ReadAllLines(_path + _fileName);

        foreach (string fileLine in fileLines)
        {
          string line = fileLine.Trim();
          // Splitting on an empty separator array splits on any whitespace; the empty fields
          // that consecutive spaces yield are dropped.
          string[] fields = line.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

          // Blank lines and lines starting with "#" are skipped as comments.
          if (line.Length >= 1 && line.Substring(0, 1) != "#")
          {
            int x1 = int.Parse(fields[1]);
            int y1 = int.Parse(fields[2]);
            int x2 = int.Parse(fields[3]);
            int y2 = int.Parse(fields[4]);
            // Names are lower-cased, so lookups must use lower case; a duplicate name throws,
            // stopping the load with the entries read so far kept.
            m_cursors.Add(fields[0].ToLower(), new PointPair(new Point(x1, y1),new Point(x2, y2)));
          }
        }
      }
      catch (Exception ex)
      {
        // Any read or parse failure is reported and swallowed, leaving a partially filled
        // dictionary rather than throwing to the caller.
        Debug.TreatException(ex, "CursorsDepls::CursorsDepl");
      }
    }

  }
}
