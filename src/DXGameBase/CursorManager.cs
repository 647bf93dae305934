/*
 * Neither SetCursor overload uses the cursor value: the Cursor one returns when _standardWindows
 * is true and throws otherwise, while the int one returns when it is false and throws otherwise.
 */
using System;

using System.Windows.Forms;

namespace DXGameBase
{
    public class CursorManager
    {
        public static void SetCursor(Cursor _cursor, bool _standardWindows)
        {
            if (_standardWindows)
            {
                return;
            }

            throw new Exception("Setting the workg cursor");
        }

        public static void SetCursor(int _cursor, bool _standardWindows)
        {
            if (!_standardWindows)
            {
                return;
            }

            throw new Exception("Setting the workg cursor 2.");
        }
    }
}
