/*
 * Plays XACT sound cues and tracks them until they finish. Initialize loads the engine, wave bank
 * and sound bank from files and gets the Default category. Initialize must run before Play, Update
 * or Shutdown, because those fields stay null until then. Play starts a named cue and adds it to a
 * shared list. Update applies the volume setting, advances the engine and drops cues that have
 * stopped.
 */
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;

namespace MooXna
{
    static class MooSound
    {
        /// <summary>
        /// Holds each started cue until Update sees it is no longer playing.
        /// </summary>
        static private List<Cue> currentSounds = new List<Cue>();

        private static AudioEngine engine;
        private static WaveBank wavebank;
        private static SoundBank soundbank;

        private static AudioCategory soundCategory;

        /// <summary>
        /// Plays the sound cue with the given name.
        /// </summary>
        public static void Play(string name)
        {
            // When the pews setting is off, "pew" is replaced by "plainPistol".
            if (name == "pew" && !MooSettings.boolPews)
            {
                name = "plainPistol";
            }

            Cue thisSound = soundbank.GetCue(name);
            thisSound.Play();

            // Play and Update both change this list, so both lock it.
            lock (currentSounds)
            {
                currentSounds.Add(thisSound);
            }
        }

        public static void Initialize()
        {
            engine = new AudioEngine("Sound/sounds.xgs");
            wavebank = new WaveBank(engine, "Sound/Wave Bank.xwb");
            soundbank = new SoundBank(engine, "Sound/Sound Bank.xsb");

            soundCategory = engine.GetCategory("Default");
        }

        public static void Update()
        {
            soundCategory.SetVolume((float)MooSettings.volumeSound);

            engine.Update();

            // Remove finished cues.
            lock (currentSounds)
            {
                // Walking backwards means RemoveAt never shifts an index that has not yet been
                // checked.
                for (int cueLoop = currentSounds.Count - 1; cueLoop >= 0; cueLoop--)
                {
                    if (!currentSounds[cueLoop].IsPlaying)
                    {
                        currentSounds.RemoveAt(cueLoop);
                    }
                }
            }
        }

        public static void Shutdown()
        {
            soundbank.Dispose();
            wavebank.Dispose();
            engine.Dispose();
        }
    }
}
