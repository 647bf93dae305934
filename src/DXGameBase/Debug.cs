using System;
using System.Windows.Forms;

namespace DXGameBase
{
	public class Debug
	{
		#if DEBUG
		public static bool s_debug = true;
		#else
		public static bool s_debug = false;
		#endif

		public static void TreatException ( Exception _e, string _s )
		{
				string m_message = "";
				while ( _e != null )
				{
					m_message += ( _e.Message );
					m_message += ("\n" + _e.Source);
					m_message += ("\n" + _e.StackTrace);
					m_message += ("\n" + _e.TargetSite);
					m_message += ("\n" + _e.Data.ToString());
					m_message += ("\n" + _e.ToString());
					m_message += ("\n" + _e.StackTrace);
					_e = _e.InnerException;
				}
				MessageBox.Show ( m_message, _s );
		}

	}
}
