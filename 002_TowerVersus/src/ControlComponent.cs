/*
 * Runs a controls screen that can be opened for a PauseComponent, a MainMenuGameComponent or the
 * MainGameComponent, and returns to the one it came from once a player presses confirm. Four
 * one-shot timers chain into a looping demo. In it a scripted player walks around four slots,
 * switches tower type and builds towers, and each build melts a patch through a SnowChanger. Draw
 * renders the snow territory and tower lighting into shared render targets. It then uses a stencil
 * mask to show terrain only inside a few rectangles, and finally draws button icons, labels and 3D
 * tower models. Pressing X toggles between the tower and creep instruction sets.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;

namespace TowerVersus
{
    /// <summary>
    /// It is left only through Return, which queues a ComponentTransition from this component to
    /// the screen chosen there.
    /// </summary>
    public class ControlComponent : Microsoft.Xna.Framework.DrawableGameComponent
    {
        public Matrix View { get; private set; }

        public Matrix Proj { get; private set; }

        /// <summary>
        /// Update ignores every pad until this turns true, which t_ExpiredEvent does 500 ms after
        /// construction.
        /// </summary>
        public bool acceptInput;
        /// <summary>
        /// InitializeComponent overwrites this with Trunk.Inst.MGC whichever constructor ran;
        /// Return falls back to it when neither pc nor mmgc is set.
        /// </summary>
        public MainGameComponent mgc;
        /// <summary>
        /// Holds the snow changer of the fixed tutorial tower; unlike builtSC it is started once
        /// and never reversed by the demo.
        /// </summary>
        List<SnowChanger> otherSC;

        // Instructions
        SpriteFont sfKremlin;
        Texture2D alphaCircle;
        /// <summary>
        /// Labels drawn while ShowCreepControls is false; creepText holds the same set without the
        /// snow warning.
        /// </summary>
        List<TextDisplayConfig> towerText;
        List<TextDisplayConfig> creepText;

        // "Back" components
        public PauseComponent pc;
        /// <summary>
        /// pc and mmgc choose the screen Return goes back to; pc is checked first, and each
        /// constructor sets only one of the two.
        /// </summary>
        public MainMenuGameComponent mmgc;

        // Position contents
        public DemoTowerPlayer demoTowerPlayer;

        // Timers
        public Timer towerPlayerTimer;
        /// <summary>
        /// Each timer is one-shot and its expiry starts the next. towerPlayerTimer (2000 ms, moves
        /// the player) fires DemoTowerSwitch. That starts towerSwitchTimer (1500 ms), or
        /// towerDelayTimer (2000 ms) once four towers stand, which leads through DemoTowerDelay
        /// back to towerSwitchTimer. towerSwitchTimer fires DemoTowerBuild, which starts
        /// towerBuildTimer (1500 ms), and its expiry calls DemoTowerMove to restart
        /// towerPlayerTimer.
        /// </summary>
        public Timer towerBuildTimer;
        public Timer towerSwitchTimer;
        public Timer towerDelayTimer;

        // More positional movement stuff
        public Vector2 startPos;
        /// <summary>
        /// Endpoints read by towerPlayerTimer_UpdateEvent, set by DemoTowerMove from the current
        /// slot and the next one.
        /// </summary>
        public Vector2 endPos;
        /// <summary>
        /// Four slot positions walked in index order with wraparound; builtSC holds one snow
        /// changer per slot in the same order.
        /// </summary>
        public Vector2[] demoTowerPos;
        public Vector2[] demoPlayerPos;
        public Vector2 towerPos { get; private set; }
        public Vector2 creepPos { get; private set; }
        /// <summary>
        /// Index 0 is the thumbstick, 1 the A button, 2 the left trigger, 3 the left shoulder, and
        /// 4 a second A button on the row of the "TO CONTINUE" label.
        /// </summary>
        public SpriteDisplayConfig[] controlSprites;
        /// <summary>
        /// A single green circle that the demo steps move onto the control being demonstrated.
        /// </summary>
        public SpriteDisplayConfig[] pressSprites;
        /// <summary>
        /// Slot the demo player walks away from on the next move; DemoTowerSwitch advances it
        /// modulo 4.
        /// </summary>
        public int activeTowerPosSlot;
        /// <summary>
        /// Towers placed by the demo, at most four before DemoTowerDelay clears them.
        /// </summary>
        public List<TowerVersus.DrawThread.DrawInstruction> builtTowers;
        public List<TowerVersus.DrawThread.DrawInstruction> otherTowers;
        public List<SnowChanger> builtSC;
        /// <summary>
        /// Toggled by X in Update; when true, Draw skips the territory, lighting, tower models and
        /// demo player, and shows creepText with one larger terrain rectangle.
        /// </summary>
        public bool ShowCreepControls { get; private set; }

        // Definition of custom depth-stencil states
        DepthStencilState stencilStateWrite;
        /// <summary>
        /// Used as a pair by Draw: stencilStateWrite marks drawn pixels with 1 in the stencil
        /// buffer, and stencilStateLimit then passes only pixels whose stencil value is 1.
        /// </summary>
        DepthStencilState stencilStateLimit;

        /// <summary>
        /// Each constructor records the screen to return to and then runs the shared setup.
        /// </summary>
        public ControlComponent(Game g, PauseComponent _pc) : base(g)
        {
            pc = _pc;
            InitializeComponent();
        }

        public ControlComponent(Game g, MainGameComponent _mgc) : base(g)
        {
            mgc = _mgc;
            InitializeComponent();
        }

        public ControlComponent(Game g, MainMenuGameComponent mmgc) : base(g)
        {
            this.mmgc = mmgc;
            InitializeComponent();
        }

        /// <summary>
        /// Builds what does not need loaded content: a local 500 ms timer that enables input, the
        /// demo player and its timer chain, and one unstarted snow changer per demo slot. It also
        /// adds a fixed tutorial tower at (0.32, 0) whose changer starts at once. The tutorial
        /// tower gets a ground-level rootPosition and a drawPosition raised by Tower.basicHeight,
        /// which DrawItem uses for base and model. DecrementTowerType pairs with the
        /// IncrementTowerType that DemoTowerSwitch runs before the first build. View looks straight
        /// down from y = 1 with Forward as up, and Proj spans 2 units across by 2 × GetVertSize.
        /// </summary>
        protected void InitializeComponent()
        {
            acceptInput = false;
            Timer t = new Timer();
            t.Loop = false;
            t.MillisecondsUntilExpire = 500;
            t.ExpiredEvent += new TimerExpiredHandler(t_ExpiredEvent);
            t.Start();
            mgc = Trunk.Inst.MGC;
            towerText = new List<TextDisplayConfig>(20);
            creepText = new List<TextDisplayConfig>(20);
            builtSC = new List<SnowChanger>();
            otherSC = new List<SnowChanger>();

            // Do the demo tower things!
            demoTowerPlayer = new DemoTowerPlayer(Trunk.Inst.G.TowerTypes);
            demoTowerPlayer.DecrementTowerType();
            towerPlayerTimer = new Timer();
            towerPlayerTimer.MillisecondsUntilExpire = 2000;
            towerPlayerTimer.Loop = false;
            towerPlayerTimer.UpdateEvent += new TimerUpdateHandler(towerPlayerTimer_UpdateEvent);
            towerPlayerTimer.ExpiredEvent += new TimerExpiredHandler(DemoTowerSwitch);
            towerBuildTimer = new Timer();
            towerBuildTimer.MillisecondsUntilExpire = 1500;
            towerBuildTimer.Loop = false;
            towerBuildTimer.ExpiredEvent += new TimerExpiredHandler(DemoTowerMove);
            towerSwitchTimer = new Timer();
            towerSwitchTimer.MillisecondsUntilExpire = 1500;
            towerSwitchTimer.Loop = false;
            towerSwitchTimer.ExpiredEvent += new TimerExpiredHandler(DemoTowerBuild);
            towerDelayTimer = new Timer();
            towerDelayTimer.MillisecondsUntilExpire = 2000;
            towerDelayTimer.Loop = false;
            towerDelayTimer.ExpiredEvent += new TimerExpiredHandler(DemoTowerDelay);
            builtTowers = new List<TowerVersus.DrawThread.DrawInstruction>(10);
            otherTowers = new List<TowerVersus.DrawThread.DrawInstruction>(10);
            activeTowerPosSlot = 0;
            demoTowerPos = new Vector2[] { new Vector2(-0.58f, -0.35f), new Vector2(-0.58f, -0.19f),
                new Vector2(-0.42f, -0.19f), new Vector2(-0.42f, -0.35f) };
            for (int i = 0; i < demoTowerPos.Length; i++)
                builtSC.Add(new SnowChanger(demoTowerPos[i], ChangeMethod.Melting, Tower.basicSize * 4.5f));

            // Add tutorial tower
            towerPos = new Vector2(0.32f, 0.0f);
            TowerVersus.DrawThread.DrawInstruction di = new TowerVersus.DrawThread.DrawInstruction(0, TowerVersus.DrawThread.DrawType.Tower,
                towerPos, 0, Color.White);
            di.rootPosition = new Vector3(di.position.X, 0, di.position.Y);
            di.drawPosition = new Vector3(di.position.X, Tower.basicHeight, di.position.Y);
            di.typeIndex = 5;
            di.miscData = Trunk.Inst.MGC.AnimationCollection.GetInstance(di.typeIndex);
            otherTowers.Add(di);
            SnowChanger s = new SnowChanger(towerPos, ChangeMethod.Melting, Tower.basicSize * 4.5f);
            s.Start();
            otherSC.Add(s);

            // Set camera transformations
            View = Matrix.CreateLookAt(new Vector3(0.0f, 1.0f, 0.0f), Vector3.Zero, Vector3.Forward);
            Proj = Matrix.CreateOrthographic(2.0f, 2.0f * Trunk.Inst.GetVertSize(), 0.1f, 10.0f);
            alphaCircle = Trunk.Inst.Content.Load<Texture2D>("alphaCircle");
            ShowCreepControls = false;
        }

        /// <summary>
        /// Fills the label lists, loads the button icons and places the highlight circle, all from
        /// screen fractions passed through Trunk helpers. pressSprites must exist before
        /// DemoTowerMove runs, because that call moves pressSprites[0] and starts the demo loop.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            sfKremlin = Trunk.Inst.G.sfKremlin;
            towerText.Add(new TextDisplayConfig(sfKremlin, "TO CONTINUE", Trunk.GetExactPosition(0.8f, 0.84f), 
                TextAlignment.TopCenter, 0.5f, Color.White, 0.0f));
            towerText.Add(new TextDisplayConfig(sfKremlin, "THUMBSTICK", Trunk.GetExactPosition(0.175f, 0.52f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            towerText.Add(new TextDisplayConfig(sfKremlin, "MOVE", Trunk.GetExactPosition(0.2f, 0.58f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            towerText.Add(new TextDisplayConfig(sfKremlin, "SHOULDERS", Trunk.GetExactPosition(0.175f, 0.66f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            towerText.Add(new TextDisplayConfig(sfKremlin, "SWITCH TYPE", Trunk.GetExactPosition(0.2f, 0.72f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            towerText.Add(new TextDisplayConfig(sfKremlin, "A BUTTON", Trunk.GetExactPosition(0.175f, 0.8f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            towerText.Add(new TextDisplayConfig(sfKremlin, "SPAWN", Trunk.GetExactPosition(0.2f, 0.86f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            towerText.Add(new TextDisplayConfig(sfKremlin, "TOWERS CANNOT SPAWN ON SNOW", Trunk.GetExactPosition(0.5f, 0.13f),
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            creepText.Add(new TextDisplayConfig(sfKremlin, "TO CONTINUE", Trunk.GetExactPosition(0.8f, 0.84f), 
                TextAlignment.TopCenter, 0.5f, Color.White, 0.0f));
            creepText.Add(new TextDisplayConfig(sfKremlin, "THUMBSTICK", Trunk.GetExactPosition(0.175f, 0.52f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            creepText.Add(new TextDisplayConfig(sfKremlin, "MOVE", Trunk.GetExactPosition(0.2f, 0.58f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            creepText.Add(new TextDisplayConfig(sfKremlin, "SHOULDERS", Trunk.GetExactPosition(0.175f, 0.66f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            creepText.Add(new TextDisplayConfig(sfKremlin, "SWITCH TYPE", Trunk.GetExactPosition(0.2f, 0.72f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            creepText.Add(new TextDisplayConfig(sfKremlin, "A BUTTON", Trunk.GetExactPosition(0.175f, 0.8f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            creepText.Add(new TextDisplayConfig(sfKremlin, "SPAWN", Trunk.GetExactPosition(0.2f, 0.86f), 
                TextAlignment.TopLeft, 0.5f, Color.White, 0.0f));
            controlSprites = new SpriteDisplayConfig[5];
            controlSprites[0] = new SpriteDisplayConfig(Trunk.Inst.Content.Load<Texture2D>
                ("ButtonImages/LeftThumbstick"), null, Trunk.GetExactRectangleSquare(0.125f, 0.52f, 0.055f, 0.055f),
                Color.White, 0.0f, 0.05f, TextAlignment.Center);
            controlSprites[1] = new SpriteDisplayConfig(Trunk.Inst.Content.Load<Texture2D>
                ("ButtonImages/ButtonA"), null, Trunk.GetExactRectangleSquare(0.125f, 0.82f, 0.05f, 0.048f),
                Color.White, 0.0f, 0.05f, TextAlignment.Center);
            controlSprites[2] = new SpriteDisplayConfig(Trunk.Inst.Content.Load<Texture2D>
                ("ButtonImages/LeftTrigger"), null, Trunk.GetExactRectangleSquare(0.125f, 0.7f, 0.025f, 0.05f),
                Color.White, 0.0f, 0.05f, TextAlignment.Center);
            controlSprites[3] = new SpriteDisplayConfig(Trunk.Inst.Content.Load<Texture2D>
                ("ButtonImages/LeftShoulder"), null, Trunk.GetExactRectangleSquare(0.125f, 0.66f, 0.05f, 0.025f),
                Color.White, 0.0f, 0.05f, TextAlignment.Center);
            controlSprites[4] = new SpriteDisplayConfig(Trunk.Inst.Content.Load<Texture2D>
                ("ButtonImages/ButtonA"), null, Trunk.GetExactRectangleSquare(0.67f, 0.82f, 0.05f, 0.05f),
                Color.White, 0.0f, 0.05f, TextAlignment.Center);
            pressSprites = new SpriteDisplayConfig[1];
            // GrowRect enlarges the thumbstick rectangle around the icon; the demo steps later
            // change only its Location, so this size is kept.
            pressSprites[0] =  new SpriteDisplayConfig(alphaCircle, null, GrowRect(controlSprites[0].displayRect, 
                0.02f), Color.Green, 0.0f, 0.1f, TextAlignment.Center);
            // Starts the demo loop directly; DemoTowerMove does not read its timer argument.
            DemoTowerMove(towerPlayerTimer);
            stencilStateWrite = new DepthStencilState();
            stencilStateWrite.StencilEnable = true;
            stencilStateWrite.ReferenceStencil = 1;
            // With Never every pixel fails the stencil test, and StencilFail Replace writes
            // ReferenceStencil 1 there, so rectangles drawn with this state mark the stencil
            // without changing colour.
            stencilStateWrite.StencilFunction = CompareFunction.Never;
            stencilStateWrite.StencilFail = StencilOperation.Replace;
            stencilStateWrite.DepthBufferEnable = false;
            stencilStateLimit = new DepthStencilState();
            stencilStateLimit.StencilEnable = true;
            // Equal against reference 1 lets later draws through only where the write state marked
            // the stencil.
            stencilStateLimit.StencilFunction = CompareFunction.Equal;
            stencilStateLimit.ReferenceStencil = 1;
            stencilStateLimit.DepthBufferEnable = true;
        }

        /// <summary>
        /// Returns a square of side a.Height + b.Height, with its top at a.Y, centred horizontally
        /// on a. Example: a = (100, 50, 40, 20) and b.Height = 30 give side 50 and X = 100 + (20 −
        /// 25) = 95, so (95, 50, 50, 50).
        /// </summary>
        public static Rectangle CombineVert(Rectangle a, Rectangle b)
        {
            return new Rectangle(a.X + (int)((float)a.Width / 2 - ((float)a.Height + (float)b.Height) / 2), a.Y, a.Height + b.Height, a.Height + b.Height);
        }

        /// <summary>
        /// Inflates a by amount × screen width on every side, then shifts it right by the same
        /// distance. The left edge stays put while width and height grow by twice the margin.
        /// Example: width 1280 and amount 0.02 give 25 px (25.6 truncated), turning (100, 200, 40,
        /// 40) into (100, 175, 90, 90).
        /// </summary>
        public static Rectangle GrowRect(Rectangle a, float amount)
        {
            Rectangle toReturn = a;
            toReturn.Inflate((int)(amount * Trunk.Inst.Width), (int)(amount * Trunk.Inst.Width));
            toReturn.Offset((int)(amount * Trunk.Inst.Width), 0);
            return toReturn;
        }

        /// <summary>
        /// Handler of the one-shot 500 ms timer created in InitializeComponent.
        /// </summary>
        void t_ExpiredEvent(Timer timer)
        {
            acceptInput = true;
        }

        /// <summary>
        /// Polls every player once input is enabled. Any confirm, or the TestGame or AIWar flag,
        /// requests a return, and X requests a view toggle. Return wins over a toggle in the same
        /// frame.
        /// </summary>
        public override void Update(GameTime gametime)
        {
            bool shouldReturn = false;
            bool changeDisplay = false;
            if (acceptInput)
            {
                // Flags are collected across all players before acting, so two players pressing X
                // in one frame toggle the view once, not twice.
                foreach (PlayerIndex i in InputState.playerIndices)
                {
                    // In test or AI-war games the screen leaves on the first update after input is
                    // enabled, with no press needed.
                    if (InputState.Instance.Players[i].PressedConfirm() || Trunk.Inst.G.TestGame || Trunk.Inst.G.AIWar)
                        shouldReturn = true;
                    if (InputState.Instance.Players[i].PadPressed(Buttons.X))
                    {
                        changeDisplay = true;
                    }
                }
            }
            // Updated every frame, even before input is enabled and in the creep view where it is
            // not drawn.
            demoTowerPlayer.Update(gametime);

            if (shouldReturn)
            {
                Return(gametime);
            }
            else if (changeDisplay)
            {
                ShowCreepControls = !ShowCreepControls;
            }
            base.Update(gametime);
        }

        /// <summary>
        /// Hands control back: the pause screen or main menu gets a 0.4/0.4 transition, otherwise
        /// the main game gets 0.8/0.6. Every snow changer is destroyed and all four demo timers are
        /// stopped, so no demo step can start another after leaving.
        /// </summary>
        public void Return(GameTime gametime)
        {
            InputState.Instance.Update(gametime);
            if(pc != null)
                Game.Components.Add(new ComponentTransition(Game, this, pc, 0.4f, 0.4f));
            else if(mmgc != null)
                Game.Components.Add(new ComponentTransition(Game, this, mmgc, 0.4f, 0.4f));
            else
            {
                Game.Components.Add(new ComponentTransition(Game, this, mgc, 0.8f, 0.6f));
                // Set only on the path into the main game; the pause and menu returns leave it
                // untouched.
                Trunk.Inst.GameStartSignal.Set();
            }
            for (int i = 0; i < builtSC.Count; i++)
            {
                builtSC[i].Destroy();
            }
            for (int i = 0; i < otherSC.Count; i++)
            {
                otherSC[i].Destroy();
            }
            towerBuildTimer.Stop();
            towerDelayTimer.Stop();
            towerPlayerTimer.Stop();
            towerSwitchTimer.Stop();
        }

        /// <summary>
        /// Works in four stages. Snow territory is drawn additively into AlphaMapTarget and copied
        /// into AlphaMapUpdate and HeightMapTarget. Tower lighting goes into LightingTarget. The
        /// back buffer then gets a stencil mask and two full-screen terrain passes limited to it.
        /// Icons, labels, the demo player and 3D tower models are drawn on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Start by drawing the sihlouettes to an off-screen buffer
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;
            GraphicsDevice.SetRenderTarget(Trunk.Inst.G.AlphaMapTarget);
            GraphicsDevice.Clear(Color.Black);
            Trunk.Inst.MGC.AlphaEffect.CurrentTechnique = Trunk.Inst.MGC.AlphaEffect.Techniques["RenderAlpha"];
            if (!ShowCreepControls)
            {
                // The transform shrinks sprites to 0.75 around the screen centre: for 1280×720,
                // (0, 0) becomes (−640, −360) × 0.75 + (640, 360) = (160, 90).
                Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null, Trunk.Inst.MGC.AlphaEffect,
                    Matrix.CreateTranslation(-Trunk.Inst.Width / 2f, -Trunk.Inst.Height / 2f, 0.0f) * Matrix.CreateScale(0.75f) * Matrix.CreateTranslation(Trunk.Inst.Width / 2f, Trunk.Inst.Height / 2f, 0.0f));
                for (int i = 0; i < builtSC.Count; i++)
                    builtSC[i].TerritoryDraw();
                for (int i = 0; i < otherSC.Count; i++)
                    otherSC[i].TerritoryDraw();
                Trunk.Inst.SpriteBatch.End();
            }

            // Then, update the alpha map and heighmap
            GraphicsDevice.SetRenderTarget(Trunk.Inst.G.AlphaMapUpdate);
            GraphicsDevice.Clear(Color.Black);
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            // The territory map is copied into both targets, stretched to each target's size, with
            // alpha blending here and opaque blending below.
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.AlphaMapTarget, new Rectangle(0, 0, Trunk.Inst.G.AlphaMapUpdate.Width, Trunk.Inst.G.AlphaMapUpdate.Height), Color.White);
            Trunk.Inst.SpriteBatch.End();
            GraphicsDevice.SetRenderTarget(Trunk.Inst.G.HeightMapTarget);
            GraphicsDevice.Clear(Color.Black);
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.AlphaMapTarget, new Rectangle(0, 0, Trunk.Inst.G.HeightMapTarget.Width, Trunk.Inst.G.HeightMapTarget.Height), Color.White);
            Trunk.Inst.SpriteBatch.End();

            // Draw the towers/bases
            GraphicsDevice.SetRenderTarget(Trunk.Inst.G.LightingTarget);
            GraphicsDevice.Clear(Color.Black);
            Trunk.Inst.MGC.AlphaEffect.CurrentTechnique = Trunk.Inst.MGC.AlphaEffect.Techniques["RenderAlpha"];
            if (!ShowCreepControls)
            {
                // Uses the same 0.75 transform as the territory pass, so lighting and snow share
                // one layout.
                Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, Trunk.Inst.MGC.AlphaEffect,
                        Matrix.CreateTranslation(-Trunk.Inst.Width / 2f, -Trunk.Inst.Height / 2f, 0.0f) * Matrix.CreateScale(0.75f) * Matrix.CreateTranslation(Trunk.Inst.Width / 2f, Trunk.Inst.Height / 2f, 0.0f));
                for (int i = 0; i < builtTowers.Count; i++)
                    Tower.LightingDraw(builtTowers[i]);
                for (int i = 0; i < otherTowers.Count; i++)
                    Tower.LightingDraw(otherTowers[i]);
                Trunk.Inst.SpriteBatch.End();
            }

            // Next, draw on top of the sihlouettes
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);
            GraphicsDevice.DepthStencilState = stencilStateWrite;
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, stencilStateWrite, null);
            // In Deferred mode SpriteBatch submits its sprites at End, so this stencil clear to 0
            // still comes before the mask rectangles, though it follows Begin.
            Trunk.Inst.GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
            if (!ShowCreepControls)
            {
                // The tower view marks two rectangles and the creep view one larger one; only
                // these receive the terrain passes below.
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel, Trunk.GetExactRectangleSquare(0.155f, 0.08f,
                    0.23f, 0.23f), Color.White);
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel, Trunk.GetExactRectangleSquare(0.5f, 0.24f,
                    0.3f, 0.3f), Color.White);
            }
            else
            {
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel, Trunk.GetExactRectangleSquare(0.4f, 0.18f,
                    0.35f, 0.35f), Color.White);
            }
            Trunk.Inst.SpriteBatch.End();
            GraphicsDevice.DepthStencilState = stencilStateLimit;
            // Terrain is drawn twice over the screen vertex buffer, both times clipped by
            // stencilStateLimit and fed the lighting and height targets. The first pass draws the
            // ground texture opaque with HeightMap false. The second blends the background texture
            // on top with HeightMap true.
            Trunk.Inst.MGC.AlphaEffect.CurrentTechnique = Trunk.Inst.MGC.AlphaEffect.Techniques["AlphaMapVS"];
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            Trunk.Inst.MGC.AlphaEffect.Parameters["Texture"].SetValue(Trunk.Inst.G.BackgroundTexGroundSample);
            Trunk.Inst.MGC.AlphaEffect.Parameters["LightTexture"].SetValue(Trunk.Inst.G.LightingTarget);
            Trunk.Inst.MGC.AlphaEffect.Parameters["AlphaTexture"].SetValue(Trunk.Inst.G.HeightMapTarget);
            Trunk.Inst.MGC.AlphaEffect.Parameters["HeightMap"].SetValue(false);
            // 4/3 is the reciprocal of the 0.75 scale used when drawing into the territory and
            // lighting targets.
            Trunk.Inst.MGC.AlphaEffect.Parameters["World"].SetValue(Matrix.CreateScale(4.0f / 3.0f));
            Trunk.Inst.MGC.AlphaEffect.Parameters["ViewProj"].SetValue(Trunk.Inst.View * Trunk.Inst.Projection);
            GraphicsDevice.SetVertexBuffer(Trunk.Inst.G.Screen);
            Trunk.Inst.MGC.AlphaEffect.CurrentTechnique.Passes[0].Apply();
            Trunk.Inst.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Trunk.Inst.G.ScreenPrimitiveCount);
            GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            Trunk.Inst.MGC.AlphaEffect.Parameters["HeightMap"].SetValue(true);
            Trunk.Inst.MGC.AlphaEffect.Parameters["Texture"].SetValue(Trunk.Inst.G.BackgroundTexSample);
            Trunk.Inst.MGC.AlphaEffect.CurrentTechnique.Passes[0].Apply();
            Trunk.Inst.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Trunk.Inst.G.ScreenPrimitiveCount);
            // Restoring the default ends the stencil limit, so the sprites and models below can
            // cover the whole screen.
            Trunk.Inst.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // All right, let's see about doing some sprite drawing!
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            foreach (SpriteDisplayConfig sdc in controlSprites)
            {
                sdc.Draw(Trunk.Inst.SpriteBatch);
            }
            foreach (SpriteDisplayConfig sdc in pressSprites)
            {
                sdc.Draw(Trunk.Inst.SpriteBatch);
            }
            if (!ShowCreepControls)
            {
                foreach (TextDisplayConfig tdc in towerText)
                {
                    tdc.Draw(Trunk.Inst.SpriteBatch);
                }
                demoTowerPlayer.Draw(gameTime);
            }
            else
            {
                foreach (TextDisplayConfig tdc in creepText)
                {
                    tdc.Draw(Trunk.Inst.SpriteBatch);
                }
            }
            Trunk.Inst.SpriteBatch.End();

            // Resets the depth-stencil and blend states after SpriteBatch so the 3D models draw
            // with depth testing and opaque blending.
            Trunk.Inst.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            Trunk.Inst.GraphicsDevice.BlendState = BlendState.Opaque;
            if (!ShowCreepControls)
            {
                DrawNormalObjects(gameTime);
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws the demo towers and then the tutorial tower as 3D models; Draw calls it last and
        /// only in the tower view.
        /// </summary>
        public void DrawNormalObjects(GameTime gametime)
        {
            for (int i = 0; i < builtTowers.Count; i++)
            {
                DrawItem(builtTowers[i], gametime);
            }
            for (int i = 0; i < otherTowers.Count; i++)
            {
                DrawItem(otherTowers[i], gametime);
            }
        }

        /// <summary>
        /// Tower instructions draw the model indexed by the TowerDead zone at rootPosition as a
        /// base, then the model in miscData at drawPosition. MainTower draws TowerBase's launch pad
        /// and rocket. Other types go to DrawList.DrawItem with the elapsed seconds. Every model
        /// here uses a 0.3 scale.
        /// </summary>
        public static void DrawItem(TowerVersus.DrawThread.DrawInstruction di, GameTime gametime)
        {
            if (di.objectType == TowerVersus.DrawThread.DrawType.Tower)
            {
                EffectHelpers.DrawModel(Trunk.Inst.MGC.AnimationCollection.models[Trunk.Inst.MGC.AnimationCollection.Zones[(int)Zones.TowerDead].index], 0, di.rootPosition,
                    1.0f, new Vector3(0.3f, 0.3f, 0.3f), true);
                EffectHelpers.DrawModel(Trunk.Inst.MGC.AnimationCollection.models[di.miscData], 0, di.drawPosition, 1.0f,
                        new Vector3(0.3f, 0.3f, 0.3f), true);
            }
            else if (di.objectType == TowerVersus.DrawThread.DrawType.MainTower)
            {
                EffectHelpers.DrawModel(TowerBase.LaunchPad, 0, di.rootPosition, 1.0f,
                    new Vector3(0.3f, 0.3f, 0.3f), true);
                EffectHelpers.DrawModel(TowerBase.RocketModel, 0, di.drawPosition, 1.0f,
                        new Vector3(0.3f, 0.3f, 0.3f), true);
            }
            else
            {
                TowerVersus.DrawThread.DrawList.DrawItem(di, (float)gametime.ElapsedGameTime.TotalSeconds);
            }
        }

        /// <summary>
        /// Runs after each build: moves the highlight just above the thumbstick icon, sets the walk
        /// from the current slot to the next (slot 3 wraps to 0), and starts the 2000 ms walk.
        /// </summary>
        public void DemoTowerMove(Timer t)
        {
            pressSprites[0].displayRect.Location = controlSprites[0].displayRect.Location;
            pressSprites[0].displayRect.Y -= (int)(0.03f * Trunk.Inst.Height);
            startPos = demoTowerPos[activeTowerPosSlot];
            endPos = demoTowerPos[(activeTowerPosSlot + 1) % 4];
            towerPlayerTimer.Start();
        }

        /// <summary>
        /// Fired by towerSwitchTimer: moves the highlight to the A button, starts towerBuildTimer
        /// and places a tower at the player's position with a ground base and a raised model.
        /// </summary>
        public void DemoTowerBuild(Timer t)
        {
            pressSprites[0].displayRect.Location = controlSprites[1].displayRect.Location;
            pressSprites[0].displayRect.Y -= (int)(0.035f * Trunk.Inst.Height);
            towerBuildTimer.Start();
            TowerVersus.DrawThread.DrawInstruction di = new TowerVersus.DrawThread.DrawInstruction(0, TowerVersus.DrawThread.DrawType.Tower,
                demoTowerPlayer.Position, 0, Color.White);
            // Offsets the player's BuildTowerIndex from the same base index 5 the tutorial tower
            // uses.
            di.typeIndex = 5 + demoTowerPlayer.BuildTowerIndex;
            di.drawPosition = new Vector3(di.position.X, Tower.basicHeight, di.position.Y);
            di.rootPosition = new Vector3(di.position.X, 0, di.position.Y);
            di.miscData = Trunk.Inst.MGC.AnimationCollection.GetInstance(di.typeIndex);
            builtTowers.Add(di);
            // The changer is picked by the new count, which matches the slot the tower stands on.
            // Starting with an empty list and the walk from slot 0 to 1, builds 1, 2, 3 and 4 land
            // on slots 1, 2, 3 and 0, and 4 % 4 = 0 melts builtSC[0].
            builtSC[builtTowers.Count % builtSC.Count].Direction = ChangeMethod.Melting;
            builtSC[builtTowers.Count % builtSC.Count].Start();
        }

        /// <summary>
        /// Fired when the walk ends: highlights the left trigger, advances the slot to the walk's
        /// end and changes tower type.
        /// </summary>
        public void DemoTowerSwitch(Timer t)
        {
            pressSprites[0].displayRect.Location = controlSprites[2].displayRect.Location;
            pressSprites[0].displayRect.Y -= (int)(0.065f * Trunk.Inst.Height);
            activeTowerPosSlot = (activeTowerPosSlot + 1) % 4;
            demoTowerPlayer.IncrementTowerType();
            // The count reaches 4 only after the fourth build and one more walk; the delay then
            // clears the towers and building resumes from the new slot.
            if (builtTowers.Count == 4)
            {
                towerDelayTimer.Start();
            }
            else
            {
                towerSwitchTimer.Start();
            }
        }

        /// <summary>
        /// Resets the demo: drops all built towers, turns every slot's changer to Snowing and
        /// restarts it, and starts towerSwitchTimer so the next build begins a new round.
        /// </summary>
        public void DemoTowerDelay(Timer t)
        {
            builtTowers.Clear();
            towerSwitchTimer.Start();
            for (int i = 0; i < builtSC.Count; i++)
            {
                builtSC[i].Direction = ChangeMethod.Snowing;
                builtSC[i].Start();
            }
        }

        /// <summary>
        /// Runs on each towerPlayerTimer update and moves the demo player along the segment
        /// DemoTowerMove set.
        /// </summary>
        void towerPlayerTimer_UpdateEvent(Timer timer)
        {
            demoTowerPlayer.Position = timer.Vector2Lerp(startPos, endPos);
        }
    }
}
