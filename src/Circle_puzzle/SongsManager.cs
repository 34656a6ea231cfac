/*
 * Holds the game's sound effects in two parallel arrays filled by setup and AddEffect: the
 * SoundEffect assets and one current instance per slot. PlayEffect fires one-off sounds.
 * PlayInstancedEffect replaces a slot's instance with a fresh one, either looped at zero volume or
 * one-shot. Each call to a VolumeManager method steps a slot's volume up or down according to
 * MusicIsActive and Circle.finalize. chooseNote and chooseNextLevel store random picks in
 * currentNote and currentNextLevel.
 */
using System;
using Circle_puzzle.Objetos;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;


namespace Circle_puzzle
{
    struct SongsManager
    {
        public static SoundEffectInstance[] Ieffects;
        public static SoundEffect[] _effects;
        /// <summary>
        /// Ring of the last 15 one-shot instances replaced by PlayInstancedEffect; each is stopped
        /// and disposed when the ring comes back round to it.
        /// </summary>
        public static SoundEffectInstance[] marginEffects = new SoundEffectInstance[15];
        static int marginIndex = 0;

        public static float MediaPan = 0.5f;
        public static float MediaVolume = 0.5f;
        public static float EffectPan = 0.5f;
        public static float EffectVolume = 0.5f;

        internal static Random rand;
        internal static int currentNote = 0;
        internal static int currentNextLevel = 0;

        public static float Volume = 1f;
        public static bool MusicIsActive = true;
        public static bool SfxIsActive = true;

        /// <summary>
        /// Must run before AddEffect; both arrays get bufferSize slots.
        /// </summary>
        public static void setup(int bufferSize)
        {
            Ieffects = new SoundEffectInstance[bufferSize];
            _effects = new SoundEffect[bufferSize];
            SoundEffect.MasterVolume = 1;
            rand = new Random();
        }

        public static void Stopeffect(int i)
        {
            Ieffects[i].Stop();
        }

        public static void PlayEffect(int effectNumber)
        {
            if (SfxIsActive)
            {
                _effects[effectNumber].Play();
            }
        }

        public static void PlayInstancedEffect(int effectNumber, bool repeat)
        {
            // A one-shot instance is parked in the ring rather than stopped, so it can finish
            // playing while its slot gets a fresh instance.
            if (!repeat)
            {
                if (marginEffects[marginIndex] != null)
                {
                    marginEffects[marginIndex].Stop();
                    marginEffects[marginIndex].Dispose();
                }

                marginEffects[marginIndex] = Ieffects[effectNumber];
                marginIndex++;
                marginIndex %= marginEffects.Length;
            }
            else
            {
                // A looped instance is reached only through Ieffects, so the one it replaces stops here.
                Ieffects[effectNumber].Stop();
                Ieffects[effectNumber].Dispose();
            }
            


            Ieffects[effectNumber] = _effects[effectNumber].CreateInstance();

            // Looped instances start silent and are faded in by the VolumeManager methods;
            // one-shots are muted when effects are off.
            if (repeat)
            {
                Ieffects[effectNumber].IsLooped = true;
                Ieffects[effectNumber].Volume = 0f;
            }
            else 
            if(!SfxIsActive){ Ieffects[effectNumber].Volume = 0f;}

            Ieffects[effectNumber].Play();
        }

        public static void AddEffect(SoundEffect effect, int position)
        {
            Ieffects[position] = effect.CreateInstance();
            _effects[position] = effect;
        }

        public static void setIeffectVolume(float v, int ID)
        {
            // Clamps to the range 0 to 1. Any exception, such as one from an empty slot, is
            // swallowed, and the getters return 0 instead.
            try
            {
                if (v > 1) v = 1;
                if (v < 0) v = 0;
                Ieffects[ID].Volume = v;
            }
            catch { }
        }

        public static float getIeffectVolume(int ID)
        {
            try
            {
                return Ieffects[ID].Volume;
            }
            catch { return 0; }
        }

        public static float getIeffectPitch(int ID)
        {
            try
            {
                return Ieffects[ID].Pitch;
            }
            catch { return 0; }
        }
        public static void setIeffectPitch(float p, int ID)
        {
            try
            {
                Ieffects[ID].Pitch = p;
            } catch { }
        }

        public static void chooseNote(params int[] v)
        {
            int i = -1;
            // Draws again until the pick differs from the stored value, so the same value never
            // comes twice in a row.
            do
            {
                i = v[rand.Next(0, v.Length)];
            } while (i == currentNote);
            currentNote = i;
        }
        public static void chooseNextLevel(params int[] v)
        {
            int i = -1;
            do
            {
                i = v[rand.Next(0, v.Length)];
            } while (i == currentNextLevel);
            currentNextLevel = i;
        }

        /// <summary>
        /// Each call raises the volume by 0.005 toward Volume (200 calls from 0 to 1) or lowers it
        /// by 0.005 when it is at or above Volume. With music off it lowers by 0.01, and
        /// Circle.finalize removes another 0.02 per call.
        /// </summary>
        public static void VolumeManagerNote(int i)
        {
            if (getIeffectVolume(i) < Volume * (MusicIsActive ? 1 : 0))
            {
                setIeffectVolume(getIeffectVolume(i) + 0.005f, i);
            }

            else setIeffectVolume(getIeffectVolume(i) - (MusicIsActive ? 0.005f : 0.01f), i);

            if (Circle.finalize)
            {
                setIeffectVolume(getIeffectVolume(i) - 0.02f, i);
            }
        }
        /// <summary>
        /// Same ramp at a tenth of the rising rate (2000 calls from 0 to 1), and the volume rises
        /// only once Map.IndexMap exceeds index.
        /// </summary>
        public static void VolumeManagerMelody(int i, int index)
        {
            if (getIeffectVolume(i) < (MusicIsActive ? 1 : 0) && Map.IndexMap > index)
            {
                setIeffectVolume(getIeffectVolume(i) + 0.0005f, i);
            }
            else 
            setIeffectVolume(getIeffectVolume(i) - (MusicIsActive ? 0.0005f : 0.01f), i);


            if (Circle.finalize)
            {
                setIeffectVolume(getIeffectVolume(i) - 0.02f, i);
            }
        }
    }
}
