/*
 * Plays short sound effects through the shared CrossSimpleAudioPlayer instance. The enum members
 * come in four pairs, and both members of a pair play the same file, for example Mittel_Hoch and
 * MessungBeenden. Beep plays its own fixed file. Any exception is swallowed, so callers never see
 * playback failures.
 */
using Plugin.SimpleAudioPlayer;
using IXRITRA.Logging;

using Serilog;

namespace NorbeTiaLT.Klassen
{
    /// <summary>
    /// Audiomanager
    /// </summary>
    internal class AudioManager
    {
        /// <summary>
        /// Ausgewählte Datei
        /// </summary>
        public enum eAudioFile
        {
            Mittel_Hoch,
            MessungBeenden,

            Mittel_Tief,
            MessungFehler,

            Mittel,
            MessungStarten,
            
            Mittel_SehrHoch,
            Speichern
        }

        /// <summary>
        /// Spiele Audio ab
        /// </summary>
        /// <param name="Audio"></param>
        public static void PlayAudio(eAudioFile Audio)
        {
            try
            {
                var player = CrossSimpleAudioPlayer.Current;

                string audiofile = string.Empty;
                // A value outside the listed members leaves the file name empty; Load then handles
                // it, and a false result or an exception simply means no sound.
                switch (Audio)
                {
                    case eAudioFile.Mittel_Hoch:
                    case eAudioFile.MessungBeenden:
                        audiofile = "audio_messung_beenden.wav"; break;
                    case eAudioFile.Mittel_Tief:
                    case eAudioFile.MessungFehler:
                        audiofile = "audio_messung_fehler.wav"; break;
                    case eAudioFile.Mittel:
                    case eAudioFile.MessungStarten:
                        audiofile = "audio_messung_starten.wav"; break;
                    case eAudioFile.Mittel_SehrHoch:
                    case eAudioFile.Speichern:
                        audiofile = "audio_speichern.wav"; break;
                }

                // Play is called only when Load reports success.
                if (player.Load(audiofile))
                    player.Play();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Spielt einfaches Beep ab.
        /// </summary>
        public static void Beep()
        {
            try
            {
                // Beep uses the same player instance, so it loads over whatever file PlayAudio
                // loaded last.
                var player = CrossSimpleAudioPlayer.Current;
                if (player.Load("Scanner_Beep.wav"))
                    player.Play();
            }
            catch
            {
            }


        }
    }
}
