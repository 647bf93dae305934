/*
 * Subtracts each byte's index from it, wrapping modulo 256, then decodes the bytes as UTF-8 and
 * splits the text on '\n', so any '\r' stays at line ends.
 */
using System;
using System.Text;
using System.IO;

namespace CuteJigsawPuzzle.DXGameBase
{
    class EncryptedFile1
    {
        internal static string[] ReadAllLines(string _p)
        {
            byte[] bytes = File.ReadAllBytes(_p);
            for( int i = 0; i< bytes.Length; i++)
            {
                bytes[i] -= (byte)i;
            }
            string s = Encoding.UTF8.GetString(bytes);
            return s.Split('\n');
        }

        internal static void WriteAllLines(string[] _p)
        {
        }
    }
}
