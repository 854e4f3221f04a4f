// Stand-in for XNA's MediaPlayer visualization, which MonoGame lacks (its IsVisualizationEnabled
// is read-only and it has no GetVisualizationData). Playback is passed on to MonoGame's
// MediaPlayer; the spectrum of the playing song is not available, so it reports silence.
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Media;

namespace RighteousAxe
{
    static class MediaPlayer
    {
        public static float Volume
        {
            get { return Microsoft.Xna.Framework.Media.MediaPlayer.Volume; }
            set { Microsoft.Xna.Framework.Media.MediaPlayer.Volume = value; }
        }
        public static bool IsRepeating
        {
            get { return Microsoft.Xna.Framework.Media.MediaPlayer.IsRepeating; }
            set { Microsoft.Xna.Framework.Media.MediaPlayer.IsRepeating = value; }
        }
        public static bool GameHasControl { get { return Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl; } }
        public static MediaState State { get { return Microsoft.Xna.Framework.Media.MediaPlayer.State; } }
        public static bool IsVisualizationEnabled { get; set; }

        public static void Play(Song song) { Microsoft.Xna.Framework.Media.MediaPlayer.Play(song); }
        public static void Stop() { Microsoft.Xna.Framework.Media.MediaPlayer.Stop(); }
        public static void Pause() { Microsoft.Xna.Framework.Media.MediaPlayer.Pause(); }
        public static void Resume() { Microsoft.Xna.Framework.Media.MediaPlayer.Resume(); }

        public static void GetVisualizationData(VisualizationData data)
        {
            Array.Clear(data.frequencies, 0, data.frequencies.Length);
        }
    }

    class VisualizationData
    {
        internal readonly float[] frequencies = new float[256];
        public ReadOnlyCollection<float> Frequencies { get { return Array.AsReadOnly(frequencies); } }
    }
}
