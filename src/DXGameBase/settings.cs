/*
 * Keeps per-user options in a dictionary keyed by name and reads and writes them as a text file
 * with one user per line. Each line holds eight words, then six integers, then the name, which may
 * contain spaces. The constructor sets m_lastUser to the last user line it reads, and Save writes
 * users in dictionary enumeration order. The getters never return null: a missing name falls back
 * to "user", which is created if absent.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DXGameBase
{
	public class Settings
	{
		/// <summary>
		/// A user added by name or created as the fallback keeps these defaults; m_game and
		/// m_gameMode start null.
		/// </summary>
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
		
		/// <summary>
		/// This can name a user that is no longer in m_users after RemoveUser; GetLastUser then
		/// falls back to "user".
		/// </summary>
		public string m_lastUser = "";
		
		public Settings ( string _path, string _fileName )
		{
			m_users = new Dictionary<string, User> ();
			try
			{
				if ( File.Exists ( _path + _fileName ) )
				{
					string[] lines = File.ReadAllLines ( _path + _fileName );
					foreach (string line in lines)
					{
						string l = line.Trim ();
						string[] tokens = l.Split ();
						if (l.Length >= 1 && l.Substring ( 0, 1 ) != "#")
						{
							// A line with fewer than 14 tokens, a non-numeric field or a duplicate
							// name throws. The catch then adds a default "user" unless one was read,
							// and users parsed before the bad line are kept.
							int lastLevel = Int32.Parse ( tokens[ 8 ] );
							int colorSelected = Int32.Parse ( tokens[ 9 ] );
							int patternSelected = Int32.Parse ( tokens[ 10 ] );
							int snapDistance = Int32.Parse ( tokens[ 11 ] );
							int soundVolume = Int32.Parse ( tokens[ 12 ] );
							int musicVolume = Int32.Parse ( tokens[ 13 ] );
							
							User user = new User ();
							
							string userName = "";
							// Tokens from index 14 on are rejoined with single spaces, so a line
							// ending "50 50 Player One" yields "Player One"; a line with exactly
							// 14 tokens gives an empty name.
							for ( int i = 14 ; i < tokens.Length ; i ++ )
							{
								userName += tokens[ i ];
								if ( i < tokens.Length-1 )
								userName += " ";
							}
							
							user.m_userName = userName;
							user.m_lastLevel = lastLevel;
							user.m_colorSelected = colorSelected;
							user.m_patternSelected = patternSelected;
							user.m_snapDistance = snapDistance;
							user.m_soundVolume = soundVolume;
							user.m_musicVolume = musicVolume;
							
							// Tokens 0 to 7 are stored as raw strings without any check; Save
							// writes the fields back in this same order.
							user.m_music = tokens[ 0 ];
							user.m_sound = tokens[ 1 ];
							user.m_ghostImage = tokens[ 2 ];
							user.m_thumbnailImage = tokens[ 3 ];
							user.m_useCursors = tokens[ 4 ];
							user.m_difficulty = tokens[ 5 ];
							user.m_game = tokens[ 6 ];
							user.m_gameMode = tokens[ 7 ];
							
							m_users.Add ( userName, user );
							m_lastUser = userName;
						}
					}
				}
			}
			catch ( Exception )
			{
				User user = new User ();
				if ( !m_users.ContainsKey ( user.m_userName ) )
					m_users.Add ( user.m_userName, user );
				m_lastUser = user.m_userName;
			}
		}
		
		public void AddUser ( string _userName )
		{
			if ( !m_users.ContainsKey ( _userName ) )
			{
				User user = new User ();
				user.m_userName = _userName;
				m_users.Add ( _userName, user );
			}
			else
			{
				// An existing user is removed and then added to a rebuilt dictionary, which makes
				// it the latest insertion and keeps its settings.
				User user = m_users[ _userName ];
				m_users.Remove ( _userName );
				Dictionary<string, User> users = new Dictionary<string, User> ( m_users );
				users.Add ( _userName, user );
				m_users = users;
			}
			m_lastUser = _userName;
		}
		
		public void RemoveUser ( string _userName )
		{
			if ( m_users.ContainsKey ( _userName ) )
			{
				m_users.Remove ( _userName );

				// When the current user is removed, the first remaining user in enumeration order
				// takes its place. If none remain, a default "user" is added, but m_lastUser keeps
				// the removed name.
				if ( m_lastUser == _userName ) 
				{
				if ( m_users.Count > 0 )
				{
					Dictionary<string,User>.Enumerator enumerator = m_users.GetEnumerator ();
					if ( enumerator.MoveNext () )
						m_lastUser = enumerator.Current.Value.m_userName;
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
		
		public void Save ( string _path, string _fileName )
		{
			List<string> lines = new List<string> ();
			Dictionary<string,User>.Enumerator enumerator = m_users.GetEnumerator ();
			while ( enumerator.MoveNext () )
			{
				User user = enumerator.Current.Value;
				string line = user.m_music + " " +
				                user.m_sound + " " +
				                user.m_ghostImage + " " +
				                user.m_thumbnailImage + " " +
				                user.m_useCursors + " " +
				                user.m_difficulty + " " +
				                user.m_game + " " +
				                user.m_gameMode + " " +
				                user.m_lastLevel + " " +
				                user.m_colorSelected + " " +
				                user.m_patternSelected + " " +
				                user.m_snapDistance + " " +
				                user.m_soundVolume + " " +
				                user.m_musicVolume + " " +
				                user.m_userName;
				lines.Add ( line );
			}
			try
			{
				// Any exception from the write is swallowed, so a failed save gives the caller no
				// sign.
				System.IO.File.WriteAllLines ( _path + _fileName, lines.ToArray() );
			}
			catch ( Exception )
			{
				
			}
		}
		
		public User GetUser( string _user )
		{
			if ( m_users.ContainsKey ( _user ) )
				return m_users[ _user ];
			// An unknown name returns the "user" entry, which is created and stored if needed, so
			// the caller can get a different user from the one asked for.
			if ( m_users.ContainsKey ( "user" ) )
				return m_users[ "user" ];
			else
			{
				User userNew = new User ();
				userNew.m_userName = "user";
				m_users.Add ( userNew.m_userName, userNew );
				return m_users[ userNew.m_userName ];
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
				User user = new User ();
				m_lastUser = "user";
				user.m_userName = m_lastUser;
				m_users.Add ( user.m_userName, user );
				return m_users[ user.m_userName ];
			}
		}
		
		public Dictionary<string, User> m_users;
	}
}
