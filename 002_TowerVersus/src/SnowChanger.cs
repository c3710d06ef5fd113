/*
 * A timed circular region that melts snow or adds it. Start registers the region in the game's
 * Melters list and starts a one-shot timer. TerritoryDraw paints a fading alpha mask over the
 * region and flags the height map dirty while the change runs. A snowing changer removes itself
 * when its timer expires, while a melting one stays listed until Destroy is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus
{
    public class SnowChanger
    {
        public Vector2 Position { get; private set; }
        public Timer ChangeTimer { get; private set; }
        public float Radius { get; private set; }
        public ChangeMethod Direction { get; set; }
        public SnowChanger(Vector2 pos, ChangeMethod cm, float r)
            : this(pos, cm, r, 750f) {
        }
        public SnowChanger(Vector2 pos, ChangeMethod cm, float r, float milliSec) {
            Position = pos;
            Direction = cm;
            Radius = r;
            ChangeTimer = new Timer();
            ChangeTimer.Loop = false;
            ChangeTimer.MillisecondsUntilExpire = milliSec;
        }

        public void Start() {
            // Only snowing changers unregister when the timer expires.
            if (Direction == ChangeMethod.Snowing) {
                ChangeTimer.ExpiredEvent += new TimerExpiredHandler(ChangeTimer_ExpiredEvent);
            }
            ChangeTimer.Start();
            Trunk.Inst.MGC.Melters.Add(this);
        }

        void ChangeTimer_ExpiredEvent(Timer timer) {
            Destroy();
        }

        public void Destroy() {
            ChangeTimer.Stop();
            if (Trunk.Inst.MGC.Melters.Contains(this)) {
                Trunk.Inst.MGC.Melters.Remove(this);
            }
        }

        public void TerritoryDraw() {
            // The lerp from zero to one gives Delta on every channel for melting and 1 - Delta for
            // snowing. For example, Delta 0.25 gives 0.25 for melting and 0.75 for snowing. The
            // mask is centred on Position and scaled to Radius.
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.MGC.AlphaMask, Trunk.GetTruePosition2D(Position), null,
                            new Color((Vector4.Lerp(new Vector4(0f, 0f, 0f, 0f), new Vector4(1f, 1f, 1f, 1f), (Direction == ChangeMethod.Melting) ? ChangeTimer.Delta : (1f - ChangeTimer.Delta)))),
                            0f, new Vector2(Trunk.Inst.MGC.AlphaMask.Width, Trunk.Inst.MGC.AlphaMask.Height) / 2f, Trunk.GetTrueSize(Radius, Trunk.Inst.MGC.AlphaMask.Width), SpriteEffects.None, 0);
            if (ChangeTimer.Running) {
                Trunk.Inst.MGC.IsHeightMapDirty = true;
            }
        }
    }
}
