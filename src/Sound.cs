using System;
using System.IO;
using System.Media;

namespace Valsara.Advantage
{
    /// <summary>
    /// A sound loaded from a wave stream, such as the key click.
    /// </summary>
    public class Sound
    {
        private SoundPlayer player;

        public Sound(Stream stream)
        {
            player = new SoundPlayer(stream);
        }

        /// <summary>
        /// Plays without waiting. On Unix /dev/snd is taken as the sign of a sound device.
        /// </summary>
        public void Play()
        {
            // Mono's player spins for ever where there is no sound device.
            if (Environment.OSVersion.Platform != PlatformID.Unix || Directory.Exists("/dev/snd"))
                player.Play();
        }
    }
}
