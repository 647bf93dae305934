/*
 * Loads a text file of ID-to-text entries into a dictionary when constructed, then answers lookups
 * by ID. More entries can be added later. Each line that is not blank and does not start with '#'
 * gives its first whitespace-separated token as the ID and the rest of the line as the text.
 */
namespace DXGameBase
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using System.Collections.Generic;


	//----------------------------------------------------------------//
	// CLAS: TextsManager
	//----------------------------------------------------------------//
	public class TextsManager
	{
		private Dictionary<string, string> m_texts;


		//----------------------------------------------------------------//
		public TextsManager( string _path, string _fileName )
		{
			// Open localized texts file.
			m_texts	= new Dictionary<string, string>();
			// The two parts are joined with no separator, so _path must end with one.
			string[] lines	= File.ReadAllLines( _path + _fileName );

			// Add these texts to the dictionary.
			foreach( string l in lines )
			{
				string line		= l.Trim();
				string[] split	= line.Split();

				// Ignore comments and empty lines.
				if( line.Length < 1 ) { continue; }
				if( line.Substring( 0, 1 ) == "#" ) { continue; }

				// Format the string.
				string content = "";
				// Rejoins the tokens after the ID with single spaces, so 'TITLE\tHello world'
				// gives 'Hello world'. A line holding only an ID gives an empty text.
				for( int i = 1; i < split.Length; i++ )
				{
					content += split[i];
					if( i < ( split.Length - 1 ) ) { content += " "; }
				}

				// Add this localized text.
				m_texts.Add( split[0], content.Trim() );
			}
		}

		//----------------------------------------------------------------//
		public bool IsText( string _textID )
		{
			string content;
			return m_texts.TryGetValue( _textID, out content );
		}

		//----------------------------------------------------------------//
		public void AddLocalizedText( string _textID, string _content )
		{
			// A duplicate ID throws, as it also does while loading the file.
			m_texts.Add( _textID, _content );
		}

		//----------------------------------------------------------------//
		public string GetText( string _textID )
		{
			if( m_texts.ContainsKey( _textID ) )
			{
				return m_texts[_textID];
			}

			// An unknown ID shows a message box and returns null, so callers must handle null.
			MessageBox.Show( "Unknown text " + _textID );
			return null;
		}
	};
}
