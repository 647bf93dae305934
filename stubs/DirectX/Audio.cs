// Stand-in for Managed DirectX's AudioVideoPlayback: silent; it keeps Playing and Volume and,
// like the real one, fails when its file is missing.
using System.IO;

namespace Microsoft.DirectX.AudioVideoPlayback
{
    public sealed class Audio
    {
        public bool Playing;
        public int Volume;

        public Audio(string _fileName)
        {
            if (!File.Exists(_fileName))
            {
                throw new FileNotFoundException("Cannot open the file " + _fileName, _fileName);
            }
        }

        public void Play()
        {
            Playing = true;
        }

        public void Stop()
        {
            Playing = false;
        }

        public void Pause()
        {
            Playing = false;
        }
    }
}
