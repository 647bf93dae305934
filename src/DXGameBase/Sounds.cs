/*
 * Holds the file names of the six sound effects; SoundPlayer loads each from its path and uses the
 * name as its key.
 */
namespace DXGameBase
{
    public class Sounds
    {
        public const string s_fileSoundSelected = "select.wav";
        public const string s_fileSoundSnap = "snap.wav";
        public const string s_fileSoundOpen = "open.wav";
        public const string s_fileSoundHover = "hover.wav";
        public const string s_fileSoundClick = "click.wav";
        public const string s_fileSoundWin = "win.wav";
    }
}
