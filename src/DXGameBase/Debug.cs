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
				string message = "";
				while ( _e != null )
				{
					message += ( _e.Message );
					message += ("\n" + _e.Source);
					message += ("\n" + _e.StackTrace);
					message += ("\n" + _e.TargetSite);
					message += ("\n" + _e.Data.ToString());
					message += ("\n" + _e.ToString());
					message += ("\n" + _e.StackTrace);
					_e = _e.InnerException;
				}
				MessageBox.Show ( message, _s );
		}

	}
}
