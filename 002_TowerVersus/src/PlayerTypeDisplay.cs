/*
 * Shows a player's unit name as text beside that player, keeps it fully visible for a while, then
 * fades it out. The constructor works out the text origin once and starts VisibleTimer. When that
 * expires after 2000 ms, it starts RemoveTimer. Each update of RemoveTimer sets Visibility to 1
 * minus the timer's Delta, and when it expires the parent player is asked to remove this display.
 * Draw reads Visibility as the alpha each frame.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion
namespace TowerVersus
{
    public class PlayerTypeDisplay
    {
        private static readonly float _fadeOutTime = 1500f;
        private static readonly float _visibleTime = 2000f;

        public string UnitName
        {
            get;
            private set;
        }

        public Timer RemoveTimer
        {
            get;
            set;
        }

        public Timer VisibleTimer
        {
            get;
            set;
        }

        public Player ParentPlayer
        {
            get;
            set;
        }

        public float Visibility
        {
            get;
            set;
        }

        public Vector2 Offset
        {
            get;
            set;
        }

        public bool CreepPlayer
        {
            get;
            set;
        }

        public PlayerTypeDisplay(string _name, Player p)
        {
            UnitName = _name;
            ParentPlayer = p;
            if (p is CreepPlayer)
            {
                CreepPlayer = true;
            }
            if (CreepPlayer)
            {
                // For creep players the origin is the full text width and half its height, so the
                // text's right edge sits at the drawn position.
                Offset = Trunk.Inst.G.sfKremlin.MeasureString(_name);
                Offset = new Vector2(Offset.X, Offset.Y / 2f);
            }
            else
            {
                // Other players use the text's centre as origin.
                Offset = (Trunk.Inst.G.sfKremlin.MeasureString(_name) / 2f);
            }
            RemoveTimer = new Timer
            {
                Loop = false,
                MillisecondsUntilExpire = _fadeOutTime
            };
            RemoveTimer.ExpiredEvent += RemoveTimer_ExpiredEvent;
            RemoveTimer.UpdateEvent += RemoveTimer_UpdateEvent;
            VisibleTimer = new Timer
            {
                Loop = false,
                MillisecondsUntilExpire = _visibleTime
            };
            VisibleTimer.ExpiredEvent += VisibleTimer_ExpiredEvent;
            VisibleTimer.Start();
            Visibility = 1f;
        }

        void RemoveTimer_UpdateEvent(Timer timer)
        {
            // Visibility drops as RemoveTimer advances, so the alpha used by Draw fades over the
            // 1500 ms fade-out time.
            Visibility = 1f - timer.Delta;
        }

        void VisibleTimer_ExpiredEvent(Timer timer)
        {
            RemoveTimer.Start();
        }

        void RemoveTimer_ExpiredEvent(Timer timer)
        {
            ParentPlayer.RemoveTypeDisplay();
        }

        public void Stop()
        {
            // Each timer is stopped only if it is running, so Stop can be called in either phase.
            if (RemoveTimer.Running)
            {
                RemoveTimer.Stop();
            }
            if (VisibleTimer.Running)
            {
                VisibleTimer.Stop();
            }
        }

        public void Draw()
        {
            Vector2 position = this.ParentPlayer.TruePosition;
            Vector2 offset = this.Offset;
            // Creep text goes 80 px to the side facing the screen centre. On the left half the
            // origin X becomes 0, so the text runs rightward from the player. Other players' text
            // is centred 80 px below in the top half and 80 px above otherwise.
            if (this.CreepPlayer)
            {
                if (position.X < (Trunk.Inst.Width / 2f))
                {
                    position.X += 80f;
                    offset = new Vector2(0, offset.Y);
                }
                else
                {
                    position.X -= 80f;
                }
            }
            else if (position.Y < (Trunk.Inst.Height / 2f))
            {
                position.Y += 80f;
            }
            else
            {
                position.Y -= 80f;
            }
            // A black copy is drawn 2 px up and left first as a shadow, then the position is
            // restored for the white text at 0.65 scale.
            position -= new Vector2(2f, 2f);
            Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, this.UnitName,
                position, new Color(new Vector4(0f, 0f, 0f, this.Visibility)),
                0f, offset, 0.65f, SpriteEffects.None, 0f);
            position += new Vector2(2f, 2f);
            Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, this.UnitName,
                position, new Color(new Vector4(1f, 1f, 1f, this.Visibility)),
                0f, offset, 0.65f, SpriteEffects.None, 0f);
        }
    }
}
