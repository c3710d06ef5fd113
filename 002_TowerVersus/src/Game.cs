/*
 * Sets up and runs the game: the constructor pins the main thread and fixes a 34 ms update step,
 * and LoadContent then sizes the back buffer, loads unit types and textures, builds render targets
 * and a grid vertex buffer, and publishes the device, sprite batch and content to the shared
 * Trunk.Inst. It then starts audio, adds gamer services, input and timer components, starts
 * Trunk.Inst.LoadContent on a second thread, and opens either the main menu or, in test or AI-war
 * runs, the main game. Later screens are swapped in through ComponentTransition components. Update
 * and Draw speed up elapsed time in test runs.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using TowerCore.Runtime;
using System.Threading;


namespace TowerVersus {
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Shun : Game {
        /// <summary>
        /// Created in the constructor; the back buffer size, depth format and multisampling are set
        /// on it and applied at the start of LoadContent.
        /// </summary>
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Each name array holds four entries, as do creepDesc and towerDesc, which the constructor
        /// fills.
        /// </summary>
        public string[] creepName = new string[] {"Grunt", "Jetpig",   "Boar",   "Spy"};
        public string[] towerName = new string[] {"Wall", "Rockets", "Repel", "Laser"};
	    
		
        public string[] creepDesc {get; set;}
	    public string[] towerDesc {get; set;}

        /// <summary>
        /// When true, Update and Draw multiply elapsed time by testSpeedRate, the background music
        /// cue is not played, and LoadContent goes straight to the main game instead of the menu.
        /// </summary>
        public bool TestGame {get; set;} // for video capture
        public bool CrepesMode {get; set;}
        public bool LoadIntro {get; set;}
        public bool AIWar {get; set;}

        /// <summary>
        /// Cast to long before it scales the tick count, so only the whole part counts: 2.0 doubles
        /// elapsed time, and 2.5 would also double it.
        /// </summary>
        private float testSpeedRate = 2.0f;

        /// <summary>
        /// Starting money values, read and written through TestBaseCreepMoney and
        /// TestBaseTowerMoney.
        /// </summary>
        private int intBaseCreepMoney = 1000; // for balancing test
        private int intBaseTowerMoney = 600; // for balancing test

        public int TestTowerType {get; set;}
        public int defaultTower = -1;
        public int TestCreepType {get; set;}
        public int defaultCreep = -1;
        public int TestBaseCreepMoney {
            get {return intBaseCreepMoney;} set {intBaseCreepMoney = value;}}
        public int TestBaseTowerMoney {
            get {return intBaseTowerMoney;} set {intBaseTowerMoney = value;}}

        public int TestResult {get; set;}
        public GameMode TestGameMode {get; set;}
        public InputComponent inputComp;

        /// <summary>
        /// Backing field for DisableInput. It is separate from EnableInputComponent and
        /// DisableInputComponent, which switch inputComp.Enabled instead.
        /// </summary>
        bool blnDisableInput = false;
        public bool DisableInput {
            get {return blnDisableInput;} set {blnDisableInput = value;}}

        public bool TrialMode { get; set; }

        public bool Draw2D { get; set; }
        public bool Human {get; set;}
        public bool CleanBrowser { get; set; }
        public bool Lofi {get; set;}
        public bool FirstRun { get; set; }

        public EnemyBasis[] EnemyTypes { get; set; }
        public TowerBasis[] TowerTypes { get; set; }
        public SpriteFont HUDFont { get; set; }
        
        public Texture2D Pixel { get; set; }
        public Texture2D DarkWindowTex { get; set; }
        public Texture2D WindowTex { get; set; }
        public Texture2D ButtonA { get; set; }
        public Texture2D LockTex { get; set; }
        public GamerServicesComponent GSC { get; set; }
        public Texture2D BackgroundTex { get; set; }
        public Texture2D BackgroundTexRed { get; set; }
        public RenderTarget2D BackgroundTexSample { get; set; }
        public RenderTarget2D BackgroundTexGroundSample { get; set; }
        public Texture2D AlphaTex { get; set; }
        public Texture2D DirtyFilter { get; set; }
        public Texture2D SelectorTex { get; set; }
        public Texture2D Beret { get; set; }

        /// <summary>
        /// These textures have private setters and in this class are only assigned in LoadContent,
        /// so they are null until it has run.
        /// </summary>
        public Texture2D logo { get; private set;}
        public Texture2D mask { get; private set;}
        public Texture2D mainScreen { get; private set; }
        public Texture2D crepesOverlay { get; private set; }
        public Texture2D button { get; private set; }
        public Texture2D backgroundTeamSelect { get; private set; }
        public SpriteFont sfKremlin { get; private set; }
        public Texture2D pressStart { get; private set; }

        public Texture2D texNoChoice { get; private set; }
        public Texture2D texTower { get; private set; }
        public Texture2D texCreep { get; private set; }

        public Texture2D texReady { get; private set; }

        public Texture2D creepStar { get; private set; }
        public Texture2D towerHammer { get; private set; }
      
        public Texture2D arrow {get; set;}

        public RenderTarget2D AlphaMapTarget { get; set; }
        public RenderTarget2D HeightMapTarget { get; private set; }
        /// <summary>
        /// The reference is read and written only under _alphamaplock, so a swap made on one thread
        /// is seen whole on another. The lock covers only the swap, not later drawing into the
        /// target that was returned.
        /// </summary>
        private RenderTarget2D _alphamapupdate = null;
        private object _alphamaplock = new object();
        /// <summary>
        /// LoadContent creates this target at a quarter of the viewport on each axis, for example
        /// 320x180 for a 1280x720 viewport.
        /// </summary>
        public RenderTarget2D AlphaMapUpdate {
            get {
                RenderTarget2D retVal = null;
                lock(_alphamaplock) {
                    retVal = _alphamapupdate;
                }
                return retVal;
            }
            set {
                lock(_alphamaplock) {
                    _alphamapupdate = value;
                }
            }
        }

        public RenderTarget2D LightingTarget { get; set; }

        public Matrix View { get; set; }
        public Matrix View2D { get; set; }
        public Matrix Projection { get; set; }

        public VertexBuffer Screen { get; set; }
        /// <summary>
        /// Triangle count for drawing Screen: the vertex count divided by 3. A 1280x720 viewport
        /// gives 32x18 cells with two triangles each, which is 1152.
        /// </summary>
        public int ScreenPrimitiveCount { get; private set; }

        /// <summary>
        /// Both events start unsignaled (false). AutoResetEvent resets itself after it releases one
        /// waiting thread.
        /// </summary>
        public AutoResetEvent destroyParticleSystem;
        public AutoResetEvent destroyDrawSystem;


        public SoundManager SoundLibrary;
        /// <summary>
        /// Starts at 1, so a setter pushes a value to the XACT "Music" category only when it
        /// differs. LoadContent assigns SoundLibrary before setting 1.35; setting either volume
        /// before SoundLibrary is assigned would dereference null.
        /// </summary>
        float _musicVolume = 1;
        public float MusicVolume {
            get { return _musicVolume; }
            set {
                if (value != _musicVolume) {
                    _musicVolume = value;
                    SoundLibrary.AudioEngine.GetCategory("Music").SetVolume(_musicVolume);
                }
            }
        }
        float _sfxVolume = 1;
        public float SfxVolume {
            get { return _sfxVolume; }
            set {
                if (value != _sfxVolume) {
                    _sfxVolume = value;
                    SoundLibrary.AudioEngine.GetCategory("Sfx").SetVolume(_sfxVolume);
                }
            }
        }

        /// <summary>
        /// Pins the calling thread to hardware thread 1 before the graphics manager is created.
        /// Content lookups resolve under the "Content" folder.
        /// </summary>
        public Shun() {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 1 });
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            destroyParticleSystem = new AutoResetEvent(false);
            destroyDrawSystem = new AutoResetEvent(false);

            FirstRun = true;

            IsFixedTimeStep = true;
            // 68/2 is integer math giving 34 ms. With IsFixedTimeStep on, that is about 29.4
            // updates per second.
            TargetElapsedTime = new TimeSpan(0, 0, 0, 0, 68/2);

            TestGameMode = GameMode.Normal;

            creepDesc = new string[] {"Cheap, strong in swarms" , 
                                      "Rushes rocket", 
                                      "Strong but expensive", 
                                      "Duplicates on tower destroy"};
            towerDesc = new string[] {"Creates walls",
                                      "Spreadshot, self-destruct",
                                      "Pushes creeps away" ,
                                      "Low damage, piercing"};
        }
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize() {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent() {
            // The size and format must be applied before the viewport is read below.
            // Trunk.Inst.Width and Height, the render target sizes and the grid all come from the
            // viewport that results.
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            graphics.PreferMultiSampling = true;
            graphics.ApplyChanges();

            // Sets sampler slot 1 to linear filtering with clamped addressing.
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            Trunk.Inst.Width = graphics.GraphicsDevice.Viewport.Width;
            Trunk.Inst.Height = graphics.GraphicsDevice.Viewport.Height;

            TestResult = 0;

            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            #region Load & Create Content
            // Both arrays have 15 slots, but only indices 0 to 3 are loaded here; the rest stay
            // null.
            EnemyTypes = new EnemyBasis[15];
            EnemyTypes[0] = Content.Load<EnemyBasis>("Creep");
            EnemyTypes[1] = Content.Load<EnemyBasis>("Creeper");
            EnemyTypes[2] = Content.Load<EnemyBasis>("Creepest");
            EnemyTypes[3] = Content.Load<EnemyBasis>("Spy");

            TowerTypes = new TowerBasis[15];
            TowerTypes[0] = Content.Load<TowerBasis>("Tower");
            TowerTypes[1] = Content.Load<TowerBasis>("TowerSpread");
            TowerTypes[2] = Content.Load<TowerBasis>("TowerSpeaker");
            TowerTypes[3] = Content.Load<TowerBasis>("TowerLaser");

            // Static field, so every Bullet shares this one texture.
            Bullet.bulletTex = Content.Load<Texture2D>("Bullet");

            HUDFont = Content.Load<SpriteFont>("HUDFont");
            Pixel = Content.Load<Texture2D>("Pixel");
            BackgroundTex = Content.Load<Texture2D>("SnowGround");
            BackgroundTexRed = Content.Load<Texture2D>("FrozenGround");
            WindowTex = Content.Load<Texture2D>("Window");
            DarkWindowTex = Content.Load<Texture2D>("DarkWindow");
            LockTex = Content.Load<Texture2D>("Lock");
            ButtonA = Content.Load<Texture2D>("ButtonImages/ButtonA");
            DirtyFilter = Content.Load<Texture2D>("DirtyFilter");
            SelectorTex = Content.Load<Texture2D>("Selector");
            logo = Content.Load<Texture2D>("UI/LogoCompositeSized");
            Beret = Content.Load<Texture2D>("Beret");
            mask = Content.Load<Texture2D>("ScreenMask");

            mainScreen = Content.Load<Texture2D>("UI/titleScreen");
            crepesOverlay = Content.Load<Texture2D>("CrepesOverlay");
            button = Content.Load<Texture2D>("UI/titleScreenButton");

            backgroundTeamSelect = Content.Load<Texture2D>("UI/TeamSelect");
            sfKremlin = Content.Load<SpriteFont>("Kremlin");
            pressStart = Content.Load<Texture2D>("UI/titleScreenButton");

            texNoChoice = Content.Load<Texture2D>("UI/TeamSelectPlayerChoose");
            texTower = Content.Load<Texture2D>("UI/TeamSelectPlayerRed");
            texCreep = Content.Load<Texture2D>("UI/TeamSelectPlayerGreen");

            texReady = Content.Load<Texture2D>("UI/TeamSelectReady");

            creepStar = Content.Load<Texture2D>("creepStar");
            towerHammer = Content.Load<Texture2D>("towerHammerSickle");

            arrow = Content.Load<Texture2D>("arrow");

            // Chooses a viewport-sized window inside the larger ground texture. The free space on
            // each axis is scaled by a value from Trunk.Inst.GetNextRandom(). For a 2048-wide
            // texture and a 1280 viewport, the X offset is 768 times that value. The same offset
            // is used for both ground textures, so their samples line up.
            float randomOffsetX = BackgroundTex.Width - GraphicsDevice.Viewport.Width;
            float randomOffsetY = BackgroundTex.Height - GraphicsDevice.Viewport.Height;
            randomOffsetX *= (float)Trunk.Inst.GetNextRandom();
            randomOffsetY *= (float)Trunk.Inst.GetNextRandom();
            Vector2 randomOffset = new Vector2(randomOffsetX, randomOffsetY);

            int viewportWidth = GraphicsDevice.Viewport.Width;
            int viewportHeight = GraphicsDevice.Viewport.Height;
            // A viewport-sized texture filled row by row (index i * width + j). Color's int
            // constructor takes 0–255 values, so each pixel is black with alpha 1 of 255.
            AlphaTex = new Texture2D( GraphicsDevice, viewportWidth, viewportHeight );
            Color[] cl = new Color[viewportWidth * viewportHeight];
            for ( int i = 0; i < viewportHeight; ++i ) {
                for ( int j = 0; j < viewportWidth; ++j ) {
                    cl[i * viewportWidth + j] = new Color( 0, 0, 0, 1 );
                }
            }
            AlphaTex.SetData<Color>( cl );

            // HeightMapTarget stores one float per pixel and has a 16-bit depth buffer. The other
            // targets use the default surface format.
            AlphaMapTarget = new RenderTarget2D( GraphicsDevice, viewportWidth, viewportHeight );
            AlphaMapUpdate = new RenderTarget2D( GraphicsDevice, viewportWidth / 4, viewportHeight / 4 );
            HeightMapTarget = new RenderTarget2D( GraphicsDevice, viewportWidth, viewportHeight, false, SurfaceFormat.Single, DepthFormat.Depth16 );
            LightingTarget = new RenderTarget2D( GraphicsDevice, viewportWidth, viewportHeight );

            BackgroundTexSample = new RenderTarget2D(GraphicsDevice, viewportWidth, viewportHeight);
            BackgroundTexGroundSample = new RenderTarget2D(GraphicsDevice, viewportWidth, viewportHeight);
            // Pre-renders the chosen window of each ground texture into its own viewport-sized
            // target, once at load. Setting the target to null afterwards sends drawing back to
            // the back buffer.
            graphics.GraphicsDevice.SetRenderTarget(BackgroundTexSample);
            graphics.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            spriteBatch.Draw(BackgroundTex, new Rectangle(0, 0, viewportWidth, viewportHeight),
                new Rectangle((int)randomOffset.X, (int)randomOffset.Y, viewportWidth, viewportHeight), Color.White);
            spriteBatch.End();
            graphics.GraphicsDevice.SetRenderTarget(BackgroundTexGroundSample);
            graphics.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            spriteBatch.Draw(BackgroundTexRed, new Rectangle(0, 0, viewportWidth, viewportHeight),
                new Rectangle((int)randomOffset.X, (int)randomOffset.Y, viewportWidth, viewportHeight), Color.White);
            spriteBatch.End();
            graphics.GraphicsDevice.SetRenderTarget(null);

            // These shared references are set before the thread that runs Trunk.Inst.LoadContent
            // is started below.
            Trunk.Inst.G = this;
            Trunk.Inst.GraphicsDevice = GraphicsDevice;
            Trunk.Inst.SpriteBatch = spriteBatch;
            Trunk.Inst.Content = Content;
            Trunk.Inst.HUDFont = HUDFont;

            // Builds a flat grid in the y = 0 plane. x runs from -1 to 1, and z runs from -aspect
            // to aspect. At 1280x720: numPointsX is 32, numPointsY is 18, aspect is 0.5625, and
            // both sizeX (2/32) and sizeY (1.125/18) are 0.0625, so the cells are square. Texture
            // coordinates run from 0 to 1 across the grid. The list's starting capacity of 4 is
            // only a hint, and it grows to 3456 vertices.
            List<VertexPositionColorTexture> vl = new List<VertexPositionColorTexture>(4);
            float aspect = (float)Trunk.Inst.Height / (float)Trunk.Inst.Width;

            int numPointsX = Trunk.Inst.Width / 40; // Enough(?) to fill the widescreen
            int numPointsY = Trunk.Inst.Height / 40;
            float sizeX = 2.0f / numPointsX;
            float sizeY = 2.0f * aspect / numPointsY;
            for ( int i = 0; i < numPointsX; ++i ) {
                for ( int j = 0; j < numPointsY; ++j ) {
                    float x = -1.0f + i * sizeX;
                    float y = -aspect + j * sizeY;
                    float x2 = x + sizeX;
                    float y2 = y + sizeY;
                    float u = (float)i / (float)numPointsX;
                    float v = (float)j / (float)numPointsY;
                    float u2 = (float)( i + 1 ) / (float)numPointsX;
                    float v2 = (float)( j + 1 ) / (float)numPointsY;
                    // Each cell adds two triangles with six vertices. The first triangle is
                    // (x2,y), (x2,y2), (x,y), and the second is (x2,y2), (x,y2), (x,y), so both
                    // have the same winding.
                    vl.Add( new VertexPositionColorTexture( new Vector3( x2, 0, y ), Color.White, new Vector2( u2, v ) ) );
                    vl.Add( new VertexPositionColorTexture( new Vector3( x2, 0, y2 ), Color.White, new Vector2( u2, v2 ) ) );
                    vl.Add( new VertexPositionColorTexture( new Vector3( x, 0, y ), Color.White, new Vector2( u, v ) ) );
                    vl.Add( new VertexPositionColorTexture( new Vector3( x2, 0, y2 ), Color.White, new Vector2( u2, v2 ) ) );
                    vl.Add( new VertexPositionColorTexture( new Vector3( x, 0, y2 ), Color.White, new Vector2( u, v2 ) ) );
                    vl.Add( new VertexPositionColorTexture( new Vector3( x, 0, y ), Color.White, new Vector2( u, v ) ) );
                }
            }
            ScreenPrimitiveCount = vl.Count / 3;
            Screen = new VertexBuffer( GraphicsDevice, typeof( VertexPositionColorTexture ), vl.Count, BufferUsage.None );
            Screen.SetData<VertexPositionColorTexture>( vl.ToArray() );

            #endregion

            #region Audio
            #region XACT version
            // Assigned before the volume setters below, which go through SoundLibrary.AudioEngine.
            SoundLibrary = SoundManager.Inst;
            
            MusicVolume = 1.35f;
            SfxVolume = 1.35f;
            #endregion

            #endregion

            // These properties stay identity. The perspective projection is stored separately on
            // Trunk.Inst.Projection below.
            View = View2D = Projection = Matrix.Identity;

            // The cue is fetched in every run but played only outside test runs.
            Trunk.Inst.BGCue = SoundLibrary.GetCue("Gameplay");
            if (!TestGame)
                Trunk.Inst.BGCue.Play();

            // Initialize is called directly before the component is added to Components.
            GSC = new GamerServicesComponent(this);
            GSC.Initialize();
            base.Components.Add(GSC);

            inputComp = new InputComponent(this);
            this.Components.Add(inputComp);

            Components.Add(new TimerManagerComponent(this));

            // 45-degree vertical field of view, using the viewport's aspect ratio, with near and
            // far planes at 0.01 and 10.
            Trunk.Inst.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45),
                                                        GraphicsDevice.Viewport.AspectRatio, 0.01f , 10f); 

            // Trunk.Inst.LoadContent runs on its own thread. The thread is not joined here, so the
            // menu or main game below is built while it may still be running.
            Thread contentThread = new Thread(Trunk.Inst.LoadContent);
            contentThread.Start();

            // Test and AI-war runs skip the menu and team selection, passing no template and no
            // current component.
            if (TestGame || AIWar)
                LoadMainGame(null, null, GameMode.Normal);
            else
                LoadMainMenu();
        }

        /// <summary>
        /// Adds the menu component directly, with no ComponentTransition, because there is no
        /// earlier screen to move from.
        /// </summary>
        public void LoadMainMenu() {

            LoadGameComponent lgc = new LoadGameComponent(this);
            lgc.Initialize();
            this.Components.Add(lgc);


        }

        /// <summary>
        /// Builds and initializes the team-select component, then hands it and the current screen
        /// to a ComponentTransition, which is added to Components.
        /// </summary>
        public void LoadTeamSelect(DrawableGameComponent dgcCurrent, GameMode gameMode) {
            TeamSelectComponent tsc = new TeamSelectComponent(this, gameMode);
            tsc.Initialize();
            ComponentTransition compTrans = new ComponentTransition(this, dgcCurrent, tsc, 0.6f, 0.6f);
            this.Components.Add(compTrans);
        }

        /// <summary>
        /// Same as the overload above, but the team-select component is built from a per-player
        /// template instead of a game mode.
        /// </summary>
        public void LoadTeamSelect(Dictionary<PlayerIndex, bool> template, DrawableGameComponent dgcCurrent) {
            TeamSelectComponent tsc = new TeamSelectComponent(this, template);
            tsc.Initialize();
            ComponentTransition compTrans = new ComponentTransition(this, dgcCurrent, tsc, 0.6f, 0.6f);
            this.Components.Add(compTrans);

        }

        /// <summary>
        /// Same transition pattern as team select, with three extra flags passed to
        /// ComponentTransition. The template may be null, as in the call from LoadContent.
        /// </summary>
        public void LoadMainGame(Dictionary<PlayerIndex, bool> template, DrawableGameComponent dgcCurrent, GameMode gameMode) {
            MainGameComponent mgc = new MainGameComponent(this, template, gameMode);
            mgc.Initialize();
            ComponentTransition compTrans = new ComponentTransition(this, dgcCurrent, mgc, 0.6f, 0.6f, false, true, false);
            this.Components.Add(compTrans);
        }
        
        public void EnableInputComponent() {
            inputComp.Enabled = true;
        }

        public void DisableInputComponent() {
            inputComp.Enabled = false;
        }

        /// <summary>
        /// Called on every Update, so TrialMode follows Guide.IsTrialMode frame by frame.
        /// </summary>
        public void CheckTrial() {
            TrialMode = Guide.IsTrialMode;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent() {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime) {
            // In test runs, elapsed time is scaled before components see it: a 34 ms step becomes
            // 68 ms at rate 2, while total game time stays as reported.
            if (TestGame) {
                gameTime = new GameTime(gameTime.TotalGameTime, new TimeSpan(gameTime.ElapsedGameTime.Ticks * (long)testSpeedRate));
            }
            // The trial flag and the audio engine are updated before the components run.
            CheckTrial();
            SoundLibrary.AudioEngine.Update();
            
            base.Update(gameTime);
        }

        /// <summary>
        /// Sets the shared exit flag first, then exits the main game component if one exists, then
        /// ends the game loop.
        /// </summary>
        public void FullExit() {
            Trunk.Inst.ExitFlag = true;
            if (Trunk.Inst.MGC != null)
                Trunk.Inst.MGC.Exit();
            this.Exit();
        }
        /// <summary>
        /// Sends exits started outside FullExit, such as closing the window, through the same
        /// shutdown steps.
        /// </summary>
        protected override void OnExiting( object sender, EventArgs args ) {
            FullExit();
            base.OnExiting( sender, args );
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime) {
            // The object returned by Trunk.Inst.LockGraphics is held across the clear and all
            // component drawing, and disposed when the block ends.
            using (Trunk.Inst.LockGraphics()) {

                GraphicsDevice.Clear(Color.Black);

                // Applies the same test-run scaling as Update, so drawn components get matching
                // elapsed time.
                if (TestGame) {
                    gameTime = new GameTime(gameTime.TotalGameTime, new TimeSpan(gameTime.ElapsedGameTime.Ticks * (long)testSpeedRate));
                }
                
                base.Draw(gameTime);
            }
            
        }

        /// <summary>
        /// Disposes the shared Trunk.Inst before the base class disposes the game's own resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            Trunk.Inst.Dispose();
            base.Dispose(disposing);
        }
    }
}
