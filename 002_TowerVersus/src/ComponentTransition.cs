/*
 * Fades a full-screen black quad in over a timed interval, then swaps two drawable components when
 * that timer expires. On expiry, the first component is hidden or disposed, the second is added
 * and optionally started, and the transition removes and disposes itself. Both components are
 * disabled at construction, so neither updates while the fade runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TowerVersus
{
    public class ComponentTransition : DrawableGameComponent
    {
        private readonly Timer inTimer;
        private readonly Timer outTimer;
        private readonly Rectangle r;
        public DrawableGameComponent dgcIn { get; private set; }
        public DrawableGameComponent dgcOut { get; private set; }
        public float secIn { get; private set; }
        public float secOut { get; private set; }

        private readonly bool keepIn;
        private readonly bool outExists;
        private readonly bool inVisible;
        /// <summary>
        /// Chains to the five-argument constructor, so the timers exist and the in timer is already
        /// running before the flags are set. With the shorter constructor all three flags stay
        /// false.
        /// </summary>
        public ComponentTransition(Game g, DrawableGameComponent _dIn, DrawableGameComponent _dOut, float timeIn, float timeOut, bool _keepIn, bool _outExists, bool _inVisible)
            : this(g, _dIn, _dOut, timeIn, timeOut)
        {
            this.keepIn = _keepIn;
            this.outExists = _outExists;
            this.inVisible = _inVisible;
        }

        public ComponentTransition(Game g, DrawableGameComponent _dIn, DrawableGameComponent _dOut, float timeIn, float timeOut)
            : base(g)
        {
            this.dgcIn = _dIn;
            this.dgcOut = _dOut;
            this.secIn = timeIn;
            this.secOut = timeOut;
            this.inTimer = new Timer();
            this.inTimer.Loop = false;
            // Seconds become milliseconds, so 0.5 becomes 500. With Loop false, the handler fires
            // once.
            this.inTimer.MillisecondsUntilExpire = timeIn * 1000;
            this.inTimer.ExpiredEvent += inTimer_ExpiredEvent;
            this.inTimer.Start();
            this.outTimer = new Timer();
            this.outTimer.Loop = false;
            this.outTimer.MillisecondsUntilExpire = timeOut * 1000;
            // The first component may be null, but the second is used without a check.
            if(this.dgcIn != null)
                this.dgcIn.Enabled = false;
            this.dgcOut.Enabled = false;
            this.dgcOut.Visible = false;
            // The screen size is read once here, so the quad keeps this size.
            this.r = new Rectangle(0, 0, Trunk.Inst.Width, Trunk.Inst.Height);
        }

        public ComponentTransition(Game game) : base(game) { }

        void inTimer_ExpiredEvent(Timer timer)
        {
            if (dgcIn != null)
            {
                if(!this.inVisible)
                    dgcIn.Visible = false;
                if (!keepIn)
                {
                    this.Game.Components.Remove(this.dgcIn);
                    if (this.dgcIn is MainGameComponent)
                        ((MainGameComponent)this.dgcIn).Exit();
                    this.dgcIn.Dispose();
                }
            }
            // The Contains check keeps the component from being added twice.
            if (!this.Game.Components.Contains(this.dgcOut))
                this.Game.Components.Add(this.dgcOut);
            if (!outExists)
            {
                this.dgcOut.Visible = true;
                this.dgcOut.Enabled = true;
                if (this.dgcOut is MainGameComponent)
                {
                    // FinalStart holds the shared graphics lock, which Prop.LoadModels also takes.
                    lock (Trunk.Inst.GraphicsLock)
                    {
                        ((MainGameComponent)this.dgcOut).FinalStart();
                    }
                }
            }
            
            this.Game.Components.Remove(this);
            this.Dispose();
        }

        public override void Draw(GameTime gameTime)
        {
            // NonPremultiplied blending lets the alpha of the plain black colour set how much of
            // the scene is covered.
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // The timer's Delta is the Lerp amount, so a Delta of 0.25 gives black at quarter
            // opacity. Once the in timer stops, the out timer's Delta lerps back toward clear.
            if (inTimer.Running)
            {
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel,
                r, new Color(Vector4.Lerp(new Vector4(0, 0, 0, 0), new Vector4(0, 0, 0, 1), inTimer.Delta)));
            }
            else
            {
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel,
                r,new Color(Vector4.Lerp(new Vector4(0, 0, 0, 1), new Vector4(0, 0, 0, 0), outTimer.Delta)));
            }
            Trunk.Inst.SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
