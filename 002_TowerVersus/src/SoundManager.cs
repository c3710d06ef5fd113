/*
 * Loads the XACT audio engine, sound bank and wave bank once, through a shared instance created on
 * first use, and plays cues by name. Each cue name gets a PreloadCue on first use, kept in a
 * dictionary, so later requests reuse its prefetched cue. A mute flag stops PlayCue but not
 * GetCue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using TowerVersus;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace TowerVersus
{
    public class SoundManager
    {
        /// <summary>
        /// Created on first access, so the content loading in the constructor happens at that
        /// point.
        /// </summary>
        public static SoundManager Inst {
            get {
                if (_inst == null) {
                    _inst = new SoundManager();
                }
                return _inst;
            }
        }
        private static SoundManager _inst;
        private AudioEngine p_audioEngine;
        private SoundBank p_soundBank;
        private WaveBank p_waveBank;

        private Dictionary<string, PreloadCue> cues;

        public AudioEngine AudioEngine {
            get {
                return p_audioEngine;
            }
            set {
                p_audioEngine = value;
            }
        }

        public SoundBank SoundBank {
            get {
                return p_soundBank;
            }
            set {
                p_soundBank = value;
            }
        }

        public WaveBank WaveBank {
            get {
                return p_waveBank;
            }
            set {
                p_waveBank = value;
            }
        }
        public SoundManager() {
            AudioEngine = new AudioEngine("Content\\TowerVersus.xgs");
            SoundBank = new SoundBank(AudioEngine, "Content\\Sound Bank.xsb");
            WaveBank = new WaveBank(AudioEngine, "Content\\Wave Bank.xwb");
            cues = new Dictionary<string, PreloadCue>();
        }
        private bool MUTE;
        public void SetMute(bool _m) {
            MUTE = _m;
        }

        public void LoadList(List<string> cuePreloadList) {
            foreach (String cueName in cuePreloadList) {
                // Dictionary.Add throws for a name that is already present, including one added
                // earlier by GetCue or PlayCue.
                cues.Add(cueName, new PreloadCue(cueName, SoundBank));
            }
        }

        /// <summary>
        /// Not affected by mute; the caller decides whether to play the returned cue.
        /// </summary>
        public Cue GetCue(string cueName) {
            if (!cues.Keys.Contains(cueName)) {
                cues.Add(cueName, new PreloadCue(cueName, SoundBank));
            }
            return cues[cueName].Get();
        }
        public void PlayCue(string cueName) {
            // Checked first, so no cue is fetched or cached while muted.
            if (!MUTE) {
                if (!cues.Keys.Contains(cueName)) {
                    cues.Add(cueName, new PreloadCue(cueName, SoundBank));
                }
                Cue newCue = cues[cueName].Get();
                newCue.Play();
            }
        }
        public void PlayCue(string cueName, float volume, float pitchMod) {
            if (!MUTE) {
                if (!cues.Keys.Contains(cueName)) {
                    cues.Add(cueName, new PreloadCue(cueName, SoundBank));
                }
                Cue newCue = cues[cueName].Get();
                // pitchMod and volume go to the cue variables PitchVariance and VolVariance before
                // the cue plays.
                newCue.SetVariable("PitchVariance", pitchMod);
                newCue.SetVariable("VolVariance", volume);
                newCue.Play();
            }
        }
    }
}
