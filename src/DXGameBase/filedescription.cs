/*
 * Reads keyword lines from a text file into five strings, skipping blank lines, lines starting
 * with # and unknown keywords; a missing file leaves all five empty.
 */
using System;
using System.IO;

namespace DXGameBase
{
	public class FileDescription
	{
		public string m_title = "";
		public string m_author = "";
		public string m_copyright = "";
		public string m_description = "";
		public string m_shape = "";

		public FileDescription ( string _path, string _fileName )
		{
			if ( File.Exists ( _path + _fileName ) )
			{
				string[] lines = File.ReadAllLines ( _path + _fileName );
				foreach (string line in lines)
				{
					string l = line.Trim ();
					string[] tokens = l.Split ();
					if ( l.Length >= 1 && l.Substring ( 0, 1 ) != "#" )
					{
						// The words after the keyword are rejoined with a trailing space each, so
						// "title My Game" gives "My Game "; only shape is trimmed.
						string text = "";
						for (int i = 1; i < tokens.Length; i++)
						{
							text += ( tokens[ i ] );
							text += ( " " );
						}
						switch ( tokens[ 0 ].ToLower () )
						{
							case "title": m_title = text; break;
							case "author": m_author = text; break;
							case "copyright": m_copyright = text; break;
							case "description": m_description = text; break;
							case "shape": m_shape = text.Trim (); break;
						}
					}
				}
			}
		}

	}
}
