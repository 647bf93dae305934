/*
 * Plays a fixed set of sound effects through DirectX AudioVideoPlayback, with all state held in
 * static fields. SoundInit must run before any other call: it creates the table, loads the six
 * files named in Sounds from the project path keyed by file name, and stores the enabled flag and
 * volume. SetVolume and EnableSound only change those fields, and PlaySound reads them each time
 * it starts a clip.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.AudioVideoPlayback;

namespace DXGameBase
{
    class SoundPlayer
    {
        public static int s_volume;
        public static Dictionary<string, Audio> s_sounds;
        public static bool s_soundon;
        public static string s_path;

        public static void SoundInit(string _projectPath, bool _soundOn, int _volume)
        {
            s_sounds = new Dictionary<string, Audio>();

            s_path = _projectPath;

            s_soundon = _soundOn;

            if (_volume > 100)
            {
                _volume = 100;
            }

            // Maps 0 to 100 onto the Audio.Volume range of -10000 to 0: 50 gives -(10000 - 5000) =
            // -5000, and 100 gives 0.
            int k = -(10000 - (100 * _volume));

            // Only a negative input gets here; for example, -10 gives -11000, which becomes -9999.
            if (k < -10000)
            {
                k = -9999;
            }
            s_volume = k;

            s_sounds.Add(Sounds.s_fileSoundSelected, new Audio(s_path + Sounds.s_fileSoundSelected));
            s_sounds.Add(Sounds.s_fileSoundSnap, new Audio(s_path + Sounds.s_fileSoundSnap));
            s_sounds.Add(Sounds.s_fileSoundOpen, new Audio(s_path + Sounds.s_fileSoundOpen));
            s_sounds.Add(Sounds.s_fileSoundHover, new Audio(s_path + Sounds.s_fileSoundHover));
            s_sounds.Add(Sounds.s_fileSoundClick, new Audio(s_path + Sounds.s_fileSoundClick));
            s_sounds.Add(Sounds.s_fileSoundWin, new Audio(s_path + Sounds.s_fileSoundWin));
        }

        public static void SoundsStop()
        {
            foreach (Audio snd in s_sounds.Values)
            {
                if (snd.Playing)
                {
                    snd.Stop();
                }
            }
        }

        public static void SetVolume(int _volume)
        {
            if (_volume > 100)
            {
                _volume = 100;
            }

            int k = -(10000 - (100 * _volume));

            if (k < -10000)
            {
                k = -9999;
            }
            s_volume = k;
        }

        public static void EnableSound(bool _on)
        {
            s_soundon = _on;
        }

        public static void PlaySound(string _soundName)
        {
            if (s_soundon)
            {
                // A clip that is already playing is stopped so that it restarts. An unknown name
                // throws KeyNotFoundException.
                if (s_sounds[_soundName].Playing)
                {
                    s_sounds[_soundName].Stop();
                }
                s_sounds[_soundName].Volume = s_volume;
                s_sounds[_soundName].Play();
            }
        }
    }
}
