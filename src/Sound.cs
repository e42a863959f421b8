/*
 * Central audio: effects go through the XACT engine and banks, and music through MediaPlayer.
 * StaticInit must run before Update, SoundVolume or PlaySound, since these use the engine and
 * banks, and PlayMusic needs ContentStore's songs loaded. Update is called each frame to tick the
 * engine and either fade the music out or raise it toward the target volume. The positional
 * PlaySound turns the screen distance from the player into a "Distance" cue variable.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace GrowingPains
{
    static class Sound
    {
        /// <summary>
        /// This must be set before any positional sound, because CalculateDistance reads
        /// player.Centre.
        /// </summary>
        public static Player player = null;

        private static AudioEngine audioEngine;
        private static WaveBank waveBank;
        private static SoundBank soundBank;
        
        private static bool fadeout = false;
        private static Music lasttrack = Music.None;
        private static float musicvolume = 0.5f;
        private static float soundvolume = 0.5f;

        public enum Music
        {
            None,
            InGame,
            InGame2,
            InGame3,
            Title,
        }

        public static void StaticInit()
        {
            audioEngine = new AudioEngine("Content/sfx/sfx.xgs");
            waveBank = new WaveBank(audioEngine, "Content/sfx/Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content/sfx/Sound Bank.xsb");
        }

        public static void PlayMusic(Music track)
        {
            // Every call cancels a fade, even for the current track, but the same track is not
            // restarted. A new track starts at volume 0 so that Update can raise it. Music.None
            // plays nothing new, yet still zeroes the volume and is recorded as the last track.
            fadeout = false;            
            if (track == lasttrack)
                return;

            MediaPlayer.Volume = 0.0f;
            fadeout = false;

            if (track == Music.InGame)
                MediaPlayer.Play(ContentStore.Music.ingame[0]);
            if (track == Music.InGame2)
                MediaPlayer.Play(ContentStore.Music.ingame[1]);
            if (track == Music.InGame3)
                MediaPlayer.Play(ContentStore.Music.ingame[2]);
            if (track == Music.Title)
                MediaPlayer.Play(ContentStore.Music.title);

            lasttrack = track;
        }

        public static bool MusicFadeOut
        {
            set { fadeout = value; }
        }

        public static void Update()
        {
            audioEngine.Update();

            if (fadeout)
            {
                // The fade lowers the volume by 0.01 per Update, so from 0.5 it takes about fifty
                // frames.
                if (MediaPlayer.Volume > 0.0f)
                {
                    MediaPlayer.Volume -= 0.01f;
                }
            }
            else
            {
                // extra is added in a single step whenever the volume is below target. For
                // example, with a target of 0.5 on InGame, one Update takes the volume from 0 to
                // 0.7, and the next sees it above target and leaves it.
                float extra = musicvolume;
                if (lasttrack == Music.InGame)
                    extra += 0.2f;

                if (MediaPlayer.Volume < musicvolume)
                    MediaPlayer.Volume += extra;
            }
        }

        public static float MusicVolume
        {
            set 
            { 
                musicvolume = value;
                // The new volume takes effect immediately, without waiting for Update.
                MediaPlayer.Volume = musicvolume;
            }
            get { return musicvolume; }
        }

        public static float SoundVolume
        {
            set
            {
                soundvolume = value;
                // This applies to the XACT "Default" category only.
                audioEngine.GetCategory("Default").SetVolume(soundvolume);
            }
            get { return soundvolume; }
        }

        public static Cue PlaySound(string effect)
        {
            Cue cue = soundBank.GetCue(effect);
            cue.Play();
            return cue;
        }

        public static Cue PlaySound(string effect, float distance)
        {
            Cue cue = soundBank.GetCue(effect);
            // The cue's "Distance" variable is set before Play, so it applies from the start.
            cue.SetVariable("Distance", distance);
            cue.Play();
            return cue;
        }

        public static Cue PlaySound(string effect, Map map, Vector2 soundpos, float soundscale)
        {
            float distance = CalculateDistance(map, soundpos, soundscale);
            return PlaySound(effect, distance);
        }

        public static float CalculateDistance(Map map, Vector2 soundpos, float soundscale)
        {
            // get info
            Vector2 sound = map.WorldToScreen(soundpos);
            Vector2 character = map.WorldToScreen(player.Centre);

            // how far away are we?
            float distance = (sound - character).Length();
            // The distance is measured in quarters of the screen width. On a 1280-wide screen,
            // sounds 640 pixels away give 2.
            distance = 4 * distance / Global.screenWidth;

            // adjust for specific sound scale loosing in importance
            float scale = soundscale * map.Scale * 0.04f;
            if (scale < 1.0f)
                scale = 1.0f / scale;
            float offset = (float)System.Math.Log(scale);

            // keep adding after a certain point
            if (offset > 0.5f)
                distance += 2.0f * (offset - 0.5f);

            // return answer
            return distance;
        }
    }
}
