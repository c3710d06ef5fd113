/*
 * Keeps one sound cue fetched ahead of need. Each Get returns the held cue and immediately fetches
 * a fresh one from the sound bank, so each call returns a different cue instance.
 */
using System;

using Microsoft.Xna.Framework.Audio;

namespace TowerVersus
{
    public class PreloadCue
    {
        private string _cueName;
        public string CueName {
            get {
                return _cueName;
            }
            set {
                _cueName = value;
            }
        }
        private Cue _loadCue;
        private Cue _newCue;
        private SoundBank sBank;

        private event EventHandler ReloadCue;

        public PreloadCue(string cueName, SoundBank _sb) {
            sBank = _sb;
            _cueName = cueName;
            // The handler is attached before the event is raised, so the first cue exists once
            // construction ends.
            ReloadCue += new EventHandler(PreloadCue_ReloadCue);
            ReloadCue(this, null);
        }

        void PreloadCue_ReloadCue(object sender, EventArgs e) {
            _loadCue = sBank.GetCue(CueName);
        }

        public Cue Get() {
            _newCue = _loadCue;
            ReloadCue(this, null);
            return _newCue;
        }
    }
}
