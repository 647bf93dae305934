using System;
using System.Collections.Generic;
using System.IO;

namespace DXGameBase
{
	/// <summary>
	/// Users are stored one per line as 14 space-separated fields followed by the name. The name
	/// may contain spaces because it takes the rest of the line. Lines starting with # are skipped.
	/// </summary>
	public class Settings
	{
		public class User
		{
			public string m_userName = "user";
			public string m_music = "On";
			public string m_sound = "On";
			public string m_ghostImage = "On";
			public string m_thumbnailImage = "On";
			public string m_useCursors = "On";
			public string m_difficulty = "Easy";
			public string m_game;
			public string m_gameMode;
			public int m_soundVolume = 50;
			public int m_musicVolume = 50;


			public int m_colorSelected;
			public int m_patternSelected;
			public int m_snapDistance ;
			public int m_lastLevel;


			public User ()
			{
			}
		}
		
		public string m_lastUser = "";
		
		public Settings ( string _path, string _fileName )
		{
			m_users = new Dictionary<string, User> ();
			try
			{
				if ( File.Exists ( _path + _fileName ) )
				{
					string[] m_lines = File.ReadAllLines ( _path + _fileName );
					foreach (string line in m_lines)
					{
						string l = line.Trim ();
						// Split() with no arguments splits on any whitespace. Runs of spaces
						// inside a name collapse to a single space when the tokens are rejoined.
						string[] m_tokens = l.Split ();
						if (l.Length >= 1 && l.Substring ( 0, 1 ) != "#")
						{
							// A line with fewer than 14 tokens, a non-numeric field or a duplicate
							// name throws. The catch then adds a default "user" unless one was read,
							// and users parsed before the bad line are kept.
							int m_lastLevel = Int32.Parse ( m_tokens[ 8 ] );
							int m_colorSelected = Int32.Parse ( m_tokens[ 9 ] );
							int m_patternSelected = Int32.Parse ( m_tokens[ 10 ] );
							int m_snapDistance = Int32.Parse ( m_tokens[ 11 ] );
							int m_soundVolume = Int32.Parse ( m_tokens[ 12 ] );
							int m_musicVolume = Int32.Parse ( m_tokens[ 13 ] );
							
							User m_user = new User ();
							
							string m_userName = "";
							for ( int i = 14 ; i < m_tokens.Length ; i ++ )
							{
								m_userName += m_tokens[ i ];
								if ( i < m_tokens.Length-1 )
								m_userName += " ";
							}
							
							m_user.m_userName = m_userName;
							m_user.m_lastLevel = m_lastLevel;
							m_user.m_colorSelected = m_colorSelected;
							m_user.m_patternSelected = m_patternSelected;
							m_user.m_snapDistance = m_snapDistance;
							m_user.m_soundVolume = m_soundVolume;
							m_user.m_musicVolume = m_musicVolume;
							
							m_user.m_music = m_tokens[ 0 ];
							m_user.m_sound = m_tokens[ 1 ];
							m_user.m_ghostImage = m_tokens[ 2 ];
							m_user.m_thumbnailImage = m_tokens[ 3 ];
							m_user.m_useCursors = m_tokens[ 4 ];
							m_user.m_difficulty = m_tokens[ 5 ];
							m_user.m_game = m_tokens[ 6 ];
							m_user.m_gameMode = m_tokens[ 7 ];
							
							m_users.Add ( m_userName, m_user );
							// The last line in the file becomes the current user.
							m_lastUser = m_userName;
						}
					}
				}
			}
			catch ( Exception )
			{
				User m_user = new User ();
				if ( !m_users.ContainsKey ( m_user.m_userName ) )
					m_users.Add ( m_user.m_userName, m_user );
				m_lastUser = m_user.m_userName;
			}
		}
		
		/// <summary>
		/// An existing name is moved to the end of the dictionary so it is written last by Save,
		/// and so it becomes m_lastUser on the next load.
		/// </summary>
		public void AddUser ( string _userName )
		{
			if ( !m_users.ContainsKey ( _userName ) )
			{
				User m_user = new User ();
				m_user.m_userName = _userName;
				m_users.Add ( _userName, m_user );
			}
			else
			{
				User m_temp = m_users[ _userName ];
				m_users.Remove ( _userName );
				Dictionary<string, User> m_buf = new Dictionary<string, User> ( m_users );
				m_buf.Add ( _userName, m_temp );
				m_users = m_buf;
			}
			m_lastUser = _userName;
		}
		
		public void RemoveUser ( string _userName )
		{
			if ( m_users.ContainsKey ( _userName ) )
			{
				m_users.Remove ( _userName );

				if ( m_lastUser == _userName ) 
				{
				// If the list is empty a default "user" is added instead, but m_lastUser keeps the
				// removed name. GetLastUser then falls back to "user".
				if ( m_users.Count > 0 )
				{
					Dictionary<string,User>.Enumerator m_enum = m_users.GetEnumerator ();
					if ( m_enum.MoveNext () )
						m_lastUser = m_enum.Current.Value.m_userName;
					else
						m_lastUser = "";
				}
				else
				{
					User userDef = new User ();
					userDef.m_userName = "user";
					m_users.Add ( userDef.m_userName, userDef );
				}
				}
			}
		}
		
		/// <summary>
		/// Write failures are swallowed, so settings may silently not persist.
		/// </summary>
		public void Save ( string _path, string _fileName )
		{
			List<string> m_lines = new List<string> ();
			Dictionary<string,User>.Enumerator m_enum = m_users.GetEnumerator ();
			while ( m_enum.MoveNext () )
			{
				User m_user = m_enum.Current.Value;
				// The field order must match the token indexes read by the constructor. The name
				// must stay last.
				string line = m_user.m_music + " " +
				                m_user.m_sound + " " +
				                m_user.m_ghostImage + " " +
				                m_user.m_thumbnailImage + " " +
				                m_user.m_useCursors + " " +
				                m_user.m_difficulty + " " +
				                m_user.m_game + " " +
				                m_user.m_gameMode + " " +
				                m_user.m_lastLevel + " " +
				                m_user.m_colorSelected + " " +
				                m_user.m_patternSelected + " " +
				                m_user.m_snapDistance + " " +
				                m_user.m_soundVolume + " " +
				                m_user.m_musicVolume + " " +
				                m_user.m_userName;
				m_lines.Add ( line );
			}
			try
			{
				System.IO.File.WriteAllLines ( _path + _fileName, m_lines.ToArray() );
			}
			catch ( Exception )
			{
				
			}
		}
		
		/// <summary>
		/// An unknown name falls back to "user", creating it if needed. The returned object is the
		/// stored instance, so callers may change it in place.
		/// </summary>
		public User GetUser( string _user )
		{
			if ( m_users.ContainsKey ( _user ) )
				return m_users[ _user ];
			if ( m_users.ContainsKey ( "user" ) )
				return m_users[ "user" ];
			else
			{
				User m_userNew = new User ();
				m_userNew.m_userName = "user";
				m_users.Add ( m_userNew.m_userName, m_userNew );
				return m_users[ m_userNew.m_userName ];
			}
		}
		
		public User GetLastUser ( )
		{
			if ( m_users.ContainsKey ( m_lastUser ) )
				return m_users[ m_lastUser ];
			else
				if ( m_users.ContainsKey ( "user" ) )
			{
				m_lastUser = "user";
				return m_users[ m_lastUser ];
			}
			else
			{
				User m_user = new User ();
				m_lastUser = "user";
				m_user.m_userName = m_lastUser;
				m_users.Add ( m_user.m_userName, m_user );
				return m_users[ m_user.m_userName ];
			}
		}
		
		public Dictionary<string, User> m_users;
	}
}
