/*
 * Turns a key event into the character it types, for the letters A to Z and the top-row digits
 * only; every other key, modifier mix or message code gives '\0'. For letters, Caps Lock and Shift
 * work together: either one alone gives upper case and both together give lower case, so Shift+B
 * with Caps Lock on returns 'b'. Digits ignore Caps Lock and match only with no modifier held.
 */
using System.Windows.Forms;

namespace DXGameBase
{
	public class KeyManager
	{
		/// <summary>
		/// Caps Lock is read with Control.IsKeyLocked at the time of the call, not taken from msg.
		/// </summary>
		internal static char GetKeyCode(ref Message msg, Keys keyData)
		{
			// Any other message code skips the switch and falls through to the final return of
			// '\0'.
			if (msg.Msg == 256 || msg.Msg == 260)
			{
				bool isCapsLockOn = Control.IsKeyLocked(Keys.Capital);
				// keyData must equal a case label exactly, so a key combined with Control or Alt,
				// or a digit combined with Shift, matches no case and reaches default.
				switch (keyData)
				{
					// The default case does nothing and breaks out, so every unmatched key ends at
					// the final return of '\0'.
					default:
					{
						
					}
					break;
					// Each letter has two cases, the plain key and key|Shift; the plain case
					// returns lower case unless Caps Lock is on.
					case Keys.A:
					{
						if (!isCapsLockOn)
						{
							return 'a';
						}
						return 'A';
						
					}
					// With Shift held the result is the reverse of the plain case: upper case
					// normally and lower case when Caps Lock is on.
					case Keys.A | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'A';
						}
						return 'a';
		
					}
					case Keys.B:
					{
						if (!isCapsLockOn)
						{
							return 'b';
						}
						return 'B';
						
					}
					case Keys.B | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'B';
						}return 'b';
					}
					case Keys.C:
					{
						if (!isCapsLockOn)
						{
							return 'c';
						}
						return 'C';
						
						
					}
					case Keys.C | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'C';
						}
						return 'c';
	
					}
					
					// Keys.D here is the letter D, not a digit; the digits are Keys.D0 to Keys.D9
					// further down.
					case Keys.D:
					{
						if (!isCapsLockOn)
						{
							return 'd';
						}
						return 'D';
						
						
					}
					case Keys.D | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'D';
						}
						return 'd';
		
					}
					case Keys.E:
					{
						if (!isCapsLockOn)
						{
							return 'e';
						}
						return 'E';
						
						
					}
					case Keys.E | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'E';
						}
						return 'e';
						
						
					}
					case Keys.F:
					{
						if (!isCapsLockOn)
						{
							return 'f';
						}
						return 'F';
						
						
					}
					case Keys.F | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'F';
						}
						return 'f';
						
						
					}
					
					case Keys.G:
					{
						if (!isCapsLockOn)
						{
							return 'g';
						}
						return 'G';
						
						
					}
					case Keys.G | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'G';
						}
						return 'g';
						
						
					}
					case Keys.H:
					{
						if (!isCapsLockOn)
						{
							return 'h';
						}
						return 'H';
		
					}
					case Keys.H | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'H';
						}
						return 'h';
						
						
					}
					case Keys.I:
					{
						if (!isCapsLockOn)
						{
							return 'i';
						}
						return 'I';
						
						
					}
					case Keys.I | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'I';
						}
						return 'i';
						
						
					}
					case Keys.J:
					{
						if (!isCapsLockOn)
						{
							return 'j';
						}
						return 'J';
						
						
					}
					case Keys.J | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'J';
						}
						return 'j';
						
						
					}
					case Keys.K:
					{
						if (!isCapsLockOn)
						{
							return 'k';
						}
						return 'K';
						
						
					}
					case Keys.K | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'K';
						}
						return 'k';
						
						
					}
					case Keys.L:
					{
						if (!isCapsLockOn)
						{
							return 'l';
						}
						return 'L';
						
						
					}
					case Keys.L | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'L';
						}
						return 'l';
						
						
					}
					case Keys.M:
					{
						if (!isCapsLockOn)
						{
							return 'm';
						}
						return 'M';
						
						
					}
					case Keys.M | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'M';
						}
						return 'm';
						
						
					}
					case Keys.N:
					{
						if (!isCapsLockOn)
						{
							return 'n';
						}
						return 'N';
						
						
					}
					case Keys.N | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'N';
						}
						return 'n';
						
						
					}
					case Keys.O:
					{
						if (!isCapsLockOn)
						{
							return 'o';
						}
						return 'O';
						
						
					}
					case Keys.O | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'O';
						}
						return 'o';
						
						
					}
					case Keys.P:
					{
						if (!isCapsLockOn)
						{
							return 'p';
						}
						return 'P';
						
						
					}
					case Keys.P | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'P';
						}
						return 'p';
						
						
					}
					case Keys.Q:
					{
						if (!isCapsLockOn)
						{
							return 'q';
						}
						return 'Q';
						
						
					}
					case Keys.Q | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'Q';
						}
						return 'q';
						
						
					}
						
					case Keys.R:
					{
						if (!isCapsLockOn)
						{
							return 'r';
						}
						return 'R';
						
						
					}
					case Keys.R | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'R';
						}
						return 'r';
						
						
					}
					case Keys.S:
					{
						if (!isCapsLockOn)
						{
							return 's';
						}
						return 'S';
						
						
					}
					case Keys.S | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'S';
						}
						return 's';
						
						
					}
					case Keys.T:
					{
						if (!isCapsLockOn)
						{
							return 't';
						}
						return 'T';
						
						
					}
					case Keys.T | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'T';
						}
						return 't';
						
						
					}
					case Keys.U:
					{
						if (!isCapsLockOn)
						{
							return 'u';
						}
						return 'U';
						
						
					}
					case Keys.U | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'U';
						}
						return 'u';
						
						
					}
					case Keys.V:
					{
						if (!isCapsLockOn)
						{
							return 'v';
						}
						return 'V';
						
						
					}
					case Keys.V | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'V';
						}
						return 'v';
						
						
					}
					case Keys.X:
					{
						if (!isCapsLockOn)
						{
							return 'x';
						}
						return 'X';
						
						
					}
					case Keys.X | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'X';
						}
						return 'x';
						
						
					}
					case Keys.Y:
					{
						if (!isCapsLockOn)
						{
							return 'y';
						}
						return 'Y';
						
						
					}
					case Keys.Y | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'Y';
						}
						return 'y';
						
						
					}
					// W comes after Y rather than in alphabetical order, which a switch does not
					// care about; every letter from A to Z still has both of its cases.
					case Keys.W:
					{
						if (!isCapsLockOn)
						{
							return 'w';
						}
						return 'W';
						
						
					}
					case Keys.W | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'W';
						}
						return 'w';
						
						
					}
					case Keys.Z:
					{
						if (!isCapsLockOn)
						{
							return 'z';
						}
						return 'Z';
						
						
					}
					case Keys.Z | Keys.Shift:
					{
						if (!isCapsLockOn)
						{
							return 'Z';
						}
						return 'z';
						
						
					}
					// Digit keys give the same character whatever the Caps Lock state; numeric
					// keypad keys have no case here and give '\0'.
					case Keys.D0:
					{
						return '0';
						
						
					}
					case Keys.D1:
					{
						return '1';
						
						
					}
					case Keys.D2:
					{
						return '2';
						
						
					}
					case Keys.D3:
					{
						return '3';
						
						
					}
					case Keys.D4:
					{
						return '4';
						
						
					}
					case Keys.D5:
					{
						return '5';
						
						
					}
					case Keys.D6:
					{
						return '6';
					}
					case Keys.D7:
					{
						return '7';
						
						
					}
					case Keys.D8:
					{
						return '8';
						
						
					}
					case Keys.D9:
					{
						return '9';
						
						
					}
					
				}
			}
			// '\0' is the shared result for every unmatched message or key, which lets a caller
			// tell a typed character from other input.
			return '\0';
		}
	}
}
