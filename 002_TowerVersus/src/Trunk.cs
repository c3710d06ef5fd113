/*
 * Keeps process-wide game state in one lazily built instance: the graphics device, content
 * manager, Farseer physics world, random generator, and thread-safe loading and ready flags, while
 * the camera matrices live on the Shun object in G. Static helpers turn screen fractions or world
 * points into pixel positions and rectangles, and static tables hold the threat values and beret
 * placements. LoadContent runs on a loader thread and loads assets in groups under GraphicsLock,
 * raising LoadPercent after each group and returning early once ExitFlag is set. The UI thread
 * takes the same lock through LockGraphics, which keeps servicing MonoGame's queued graphics calls
 * while it waits, so neither thread stalls the other.
 */
using System;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using System.Threading;

using TowerVersus.Effects;

namespace TowerVersus
{
    public class Trunk
    {
        #region Singl.

        private static Trunk _inst;
        /// <summary>
        /// Creates the instance on first access. After Dispose clears _inst, the next access builds
        /// a fresh instance with a new Random and a new World.
        /// </summary>
        public static Trunk Inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = new Trunk();
                }
                return _inst;
            }
        }

        private Trunk()
        {
            _rG = new Random();
            // Vector2.Zero means the physics world has no gravity.
            _physWorld = new World(Vector2.Zero);
            viewLock = new object();
            projLock = new object();
            contentLock = new object();
            loadLock = new object();
            loadPerc = 0;
            // The event starts unsignaled, and each Set releases a single waiting thread before
            // the event resets itself.
            GameStartSignal = new AutoResetEvent(false);
            gameReadyLock = new object();
            _gameReadyStatus = false;

            // These are the progress milestones that LoadContent writes to LoadPercent after each
            // asset group, in order. The last one is 50, so this loader reports at most 50.
            loadPercents = new int[9];
            loadPercents[0] = 6;
            loadPercents[1] = 12;
            loadPercents[2] = 20;
            loadPercents[3] = 22;
            loadPercents[4] = 25;
            loadPercents[5] = 30;
            loadPercents[6] = 35;
            loadPercents[7] = 40;
            loadPercents[8] = 50;

        }

        public int Width { get; set; }
        public int Height { get; set; }
        public bool disableParticles = false;
        /// <summary>
        /// Program sets this from the /THREADDISABLE argument before the game runs.
        /// </summary>
        public bool disableThreadDraw = false;

        /// <summary>
        /// Height divided by Width, so 1280x720 gives 0.5625. The division is in float, so a Width
        /// of 0 yields infinity or NaN rather than an exception.
        /// </summary>
        public float GetVertSize()
        {
            return ((float)Height / (float)Width);
        }
        
        public int[] loadPercents { get; private set; }

        #endregion

        #region Fields + Props

        private GraphicsDevice _graphics;
        public GraphicsDevice GraphicsDevice
        {
            get { return _graphics; }
            set { _graphics = value; }
        }

        private SpriteBatch _sprite;
        public SpriteBatch SpriteBatch
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        private ContentManager _contMgr;
        private object contentLock;
        public ContentManager Content
        {
            // Reads and writes go through contentLock, so a loader thread and the UI thread can
            // both reach the manager reference.
            get { lock (contentLock) { return _contMgr; } }
            set { lock (contentLock) {_contMgr = value; } }
        }

        private MainGameComponent _mgc;
        public MainGameComponent MGC
        {
            get { return _mgc; }
            set { _mgc = value; }
        }

        private Shun _g;
        public Shun G
        {
            get { return _g; }
            set { _g = value; }
        }

        private Random _rG;
        public Random RandomGen
        {
            get { return _rG; }
            set { _rG = value; }
        }

        public double GetNextRandom()
        {
            return RandomGen.NextDouble();
        }

        public int GetNextInt(int total)
        {
            // Returns a value from 0 to total - 1. A negative total makes Random.Next throw
            // ArgumentOutOfRangeException.
            return RandomGen.Next(total);
        }

        private World _physWorld;
        public World PhysWorld
        {
            get { return _physWorld; }
            set { _physWorld = value; }
        }

        private SpriteFont _hudFont;
        public SpriteFont HUDFont
        {
            get { return _hudFont; }
            set { _hudFont = value; }
        }

        private Cue _bgCue;
        public Cue BGCue
        {
            get { return _bgCue; }
            set { _bgCue = value; }
        }

        private object viewLock;
        /// <summary>
        /// Stored on G rather than here, so G must be set before any access or this throws a
        /// NullReferenceException. View2D below forwards to G the same way but takes no lock.
        /// </summary>
        public Matrix View
        {
            get { lock (viewLock) { return G.View; } }
            set { lock (viewLock) { G.View = value; } }
        }

        public Matrix View2D
        {
            get { return G.View2D; }
            set { G.View2D = value; }
        }

        private object projLock;
        public Matrix Projection
        {
            get { lock (projLock) { return G.Projection; } }
            set { lock (projLock) { G.Projection = value; } }
        }

        /// <summary>
        /// Held by LoadContent around each asset load and taken by the UI thread through
        /// LockGraphics.
        /// </summary>
        public object GraphicsLock = new object();
        private object GetRandomLock = new object();
        private object loadLock;
        private int loadPerc;
        public AutoResetEvent GameStartSignal;
        public int LoadPercent
        {
            get { lock (loadLock) { return loadPerc; } }
            set { lock (loadLock) { loadPerc = value; } }
        }

        /// <summary>
        /// Volatile, so the loader thread sees a shutdown request written by another thread without
        /// taking a lock.
        /// </summary>
        public volatile bool ExitFlag;

        public bool ViewMatChanged = true;
        public bool ProjMatChanged = true;

        private object gameReadyLock;
        private bool _gameReadyStatus;
        public bool GameReadyStatus
        {
            get { lock (gameReadyLock) { return _gameReadyStatus; } }
            set { lock (gameReadyLock) { _gameReadyStatus = value; } }
        }

        public static float[] beretScale;
        public static Vector3[] beretOffset;

        #endregion

        /// <summary>
        /// Uses the 2D mapping when G.Draw2D is set, which Program turns on with /2D, and the 3D
        /// projection otherwise.
        /// </summary>
        public static Vector2 GetTruePosition(Vector2 input)
        {
            if (Inst.G.Draw2D)
            {
                return GetTruePosition2D(input);
            }
            else
            {
                return GetTruePosition3D(input);
            }
        }

        public static Vector2 GetTruePosition3D(Vector2 input)
        {
            // Treats the 2D input as a point on the ground plane, (x, 0, y), with an identity
            // world matrix. Projecting it through the current projection and view gives screen
            // pixels, and the depth component is dropped.
            Vector3 pos = Inst.GraphicsDevice.Viewport.Project(
                new Vector3(input.X, 0f, input.Y),
                Inst.Projection, Inst.View, Matrix.Identity);
            return new Vector2(pos.X, pos.Y);
        }

        public static Vector2 GetTruePosition2D(Vector2 input)
        {
            // Maps X from -1..1 and Y from -H/W..H/W onto pixels, with both axes scaled by Width.
            // At 1280x720, (0, 0) becomes (640, 360) and (-1, -0.5625) becomes (0, 0).
            Vector2 result = input;
            result.X += 1;
            result.Y += (float)Inst.Height / (float)Inst.Width;
            result /= 2;
            result *= Inst.Width;
            return result;
        }

        public static float GetTrueSize(float radius, float SpriteWidth)
        {
            // Scale factor that makes a sprite SpriteWidth pixels wide span radius times the
            // screen width. For example, radius 0.1 at Width 1280 with a 64-pixel sprite gives 2.
            return ((radius * Inst.Width) / (1 * SpriteWidth));
        }

        public static Vector2 GetExactPosition(float x, float y)
        {
            // x and y are fractions of the screen: (0.5, 0.5) at 1280x720 is (640, 360).
            return new Vector2(x * Inst.Width, y * Inst.Height);
        }

        public static Rectangle GetExactRectangleSquare(float xPos, float yPos, float xWidth, float yWidth)
        {
            Vector2 pos = GetExactPosition(xPos, yPos);
            // Both sizes are multiplied by Width, so equal fractions give a square in pixels: 0.1
            // by 0.1 at 1280x720 is 128x128.
            return new Rectangle((int)pos.X, (int)pos.Y,
                (int)(xWidth * Inst.Width), (int)(yWidth * Inst.Width));
        }

        public static Rectangle GetExactRectangle(float xPos, float yPos, float xWidth, float texWidth, float texHeight)
        {
            // Chooses the height fraction that keeps the texture's aspect ratio once it is scaled
            // by Height. With xWidth 0.1, a 200x100 texture and 1280x720, yWidth is
            // 0.1*100/(200*0.5625), about 0.0889, which gives 128x64 pixels, the same 2:1 ratio as
            // the texture.
            float yWidth = xWidth * texHeight / (texWidth * Inst.GetVertSize());
            return GetExactRectangle(xPos, yPos, xWidth, yWidth);
        }

        public static Rectangle GetExactRectangle(float xPos, float yPos, float xWidth, float yWidth)
        {
            Vector2 pos = GetExactPosition(xPos, yPos);
            return new Rectangle((int)pos.X, (int)pos.Y,
                (int)(xWidth * Inst.Width), (int)(yWidth*Inst.Height));
        }

        static float[] defaultTable = new float[] {1f, 1f, 1f, 1f};
        /// <summary>
        /// Each towerN row holds four values, and each creepN array further down is column N of
        /// these rows: creepZero is the first entry of towerZero through towerThree. A change in
        /// one table must be mirrored in the other to keep them transposed.
        /// </summary>
        public static float[] towerZero = new float[] {1400f, 1700f, 1300f, 979f};
        public static float[] towerOne = new float[] {800f, 1300f, 771f, 2600f};
        public static float[] towerTwo = new float[] {850f, 1200f, 1301f, 2000f};
        public static float[] towerThree = new float[] {1000f, 1750f, 300f, 2500f};

        public static ThreatTable normalThreat = new ThreatTable(defaultTable);
        public static ThreatTable threatTowerZero = new ThreatTable(towerZero);
        public static ThreatTable threatTowerOne = new ThreatTable(towerOne);
        public static ThreatTable threatTowerTwo = new ThreatTable(towerTwo);
        public static ThreatTable threatTowerThree = new ThreatTable(towerThree);

        /// <summary>
        /// Indexed 0 to 3 in the same order as the row arrays above.
        /// </summary>
        public static ThreatTable[] towerThreats = new ThreatTable[] {
            threatTowerZero, threatTowerOne, threatTowerTwo, threatTowerThree};

        public static float[] creepZero = new float[] {1400f, 800f, 850f, 1000f};
        public static float[] creepOne = new float[] {1700f, 1300f, 1200f, 1750f};
        public static float[] creepTwo = new float[] {1300f, 771f, 1301f, 300f};
        public static float[] creepThree = new float[] {979f, 2600f, 2000f, 2500f};

        public static ThreatTable threatCreepZero = new ThreatTable(creepZero);
        public static ThreatTable threatCreepOne = new ThreatTable(creepOne);
        public static ThreatTable threatCreepTwo = new ThreatTable(creepTwo);
        public static ThreatTable threatCreepThree = new ThreatTable(creepThree);

        public static ThreatTable[] creepThreats = new ThreatTable[] {
            threatCreepZero, threatCreepOne, threatCreepTwo, threatCreepThree};

        /// <summary>
        /// Every entry in a row is the same, so these tables give the same value for all four
        /// indices.
        /// </summary>
        private static float[] creepThreatZero = new float[] {-110f, -110f, -110f, -110f};
        private static float[] creepThreatOne = new float[] {-110f, -110f, -110f, -110f};
        private static float[] creepThreatTwo = new float[] {-130f, -130f, -130f, -130f};
        private static float[] creepThreatThree = new float[] {-140f, -140f, -140f, -140f};

        public static ThreatTable threatCreepThreatZero = new ThreatTable(creepThreatZero);
        public static ThreatTable threatCreepThreatOne = new ThreatTable(creepThreatOne);
        public static ThreatTable threatCreepThreatTwo = new ThreatTable(creepThreatTwo);
        public static ThreatTable threatCreepThreatThree = new ThreatTable(creepThreatThree);

        public static ThreatTable[] creepActiveThreats = new ThreatTable[] {
            threatCreepThreatZero, threatCreepThreatOne, threatCreepThreatTwo, threatCreepThreatThree };

        #region Graphics lock on MonoGame

        //MonoGame runs the graphics calls of other threads on the UI thread, between frames (its internal
        //Threading.Run). A loader thread holding GraphicsLock waits there, so the UI thread runs those
        //calls itself while it waits for the lock or for a loader.
        private static readonly Type monoGameThreading = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading");

        /// <summary>
        /// When called on the UI thread, it first runs the graphics calls that other threads have
        /// queued, then sleeps. Other threads only sleep.
        /// </summary>
        public void WaitGraphics(int milliseconds)
        {
            if ((bool)monoGameThreading.GetMethod("IsOnUIThread").Invoke(null, null))
            {
                monoGameThreading.GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            }
            Thread.Sleep(milliseconds);
        }

        //Runs a graphics call that MonoGame allows on the UI thread only (such as GetData) from another thread
        public void OnGraphicsThread(Action action)
        {
            // Looks up, by reflection on every call, the static non-public overload that takes a
            // single Action, then invokes it with the given action.
            monoGameThreading.GetMethod("BlockOnUIThread", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(Action) }, null)
                .Invoke(null, new object[] { action });
        }

        public IDisposable LockGraphics()
        {
            // Tries the lock with a 1 ms timeout and services queued graphics work between
            // attempts. A loader holding GraphicsLock may be waiting on that queued work, so a
            // plain blocking lock on the UI thread could leave both threads waiting on each other.
            while (!Monitor.TryEnter(GraphicsLock, 1))
            {
                WaitGraphics(0);
            }
            // The caller owns the lock until it disposes the holder. Dispose must run once, on the
            // same thread, since Monitor.Exit throws when the calling thread does not own the
            // lock.
            return new GraphicsLockHolder(GraphicsLock);
        }

        private class GraphicsLockHolder : IDisposable
        {
            private readonly object held;

            public GraphicsLockHolder(object toHold)
            {
                held = toHold;
            }

            public void Dispose()
            {
                Monitor.Exit(held);
            }
        }

        #endregion

        /// <summary>
        /// Dropping _inst means the next Inst access builds a new instance.
        /// </summary>
        public void Dispose()
        {
            _rG = null;
            _physWorld = null;
            _inst = null;
        }

        public void LoadContent()
        {
            #region Initial Load

            // Pins this loading thread to processor index 3.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

            // Four fixed scale and offset entries, filled before any asset is loaded.
            beretScale = new float[4];
            beretOffset = new Vector3[4];

            beretScale[0] = 0.25f;
            beretOffset[0] = Vector3.Up * 0.04f + Vector3.Forward * 0.025f;

            beretScale[1] = 0.25f;
            beretOffset[1] = Vector3.Up * 0.085f + Vector3.Forward * 0.015f;

            beretScale[2] = 0.36f;
            beretOffset[2] = Vector3.Up * 0.065f + Vector3.Forward * 0.035f;

            beretScale[3] = 0.25f;
            beretOffset[3] = Vector3.Up * 0.0125f + Vector3.Left * 0.025f;

            LoadPercent = 0;

            // Each asset takes its own lock, so the lock is released between loads and the UI
            // thread can acquire it in between. The results are discarded, but ContentManager
            // keeps loaded assets, so later Load calls with the same name get the cached object.
            lock (GraphicsLock)
            {
                Content.Load<Model>("Models/Creeps/PigGrunt");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Creeps/PigGruntTex");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Creeps/PigGruntNormal");
            }

            // Progress rises only after a whole group has loaded.
            LoadPercent = loadPercents[0];

            // ExitFlag is checked only between groups, so a shutdown takes effect at the next
            // group boundary and the assets loaded so far stay loaded.
            if (Inst.ExitFlag) { return; }

            lock (GraphicsLock)
            {
                Content.Load<Model>("Models/Creeps/AirPig");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Creeps/AirPigTex");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Creeps/AirPigNormal");
            }
            LoadPercent = loadPercents[1];

            if (Inst.ExitFlag) { return; }

            lock (GraphicsLock)
            {
                Content.Load<Model>("Models/Creeps/Vark");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Creeps/VarkNormal");
            }

            LoadPercent = loadPercents[2];

            if (Inst.ExitFlag) { return; }

            lock (GraphicsLock)
            {
                Content.Load<Model>("Models/Towers/TowerMat");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Towers/TowerTex");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Towers/TowerNormal");
            }

            LoadPercent = loadPercents[3];

            if (Inst.ExitFlag) { return; }

            lock (GraphicsLock)
            {
                Content.Load<Model>("Models/Towers/SingleShot");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Towers/SingleShotNormal");
            }
            LoadPercent = loadPercents[4];

            if (Inst.ExitFlag) { return; }

            lock (GraphicsLock)
            {
                Content.Load<Model>("Models/Towers/MultiShot");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Towers/MultiShotTex");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Towers/MultiShotNormal");
            }

            LoadPercent = loadPercents[5];

            if (Inst.ExitFlag) { return; }

            lock (GraphicsLock)
            {
                Content.Load<Model>("Models/Towers/Propoganda");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Towers/PropogandaTex");
            }
            lock (GraphicsLock)
            {
                Content.Load<Texture2D>("Models/Towers/PropogandaNormal");
            }

            LoadPercent = loadPercents[6];

            if (Inst.ExitFlag) { return; }

            lock (GraphicsLock)
            {
                Content.Load<Model>("Models/Towers/Laser");
            }

            LoadPercent = loadPercents[7];

            if (Inst.ExitFlag) { return; }
 
            // The null checks skip models that are already loaded, so a second LoadContent call
            // does not reload them. CountdownTimer.LoadContent runs only while RocketModel is
            // still null.
            if (TowerBase.RocketModel == null)
            {
                lock (GraphicsLock)
                {
                    TowerBase.LoadMainTowerModel();
                }
                lock (GraphicsLock)
                {
                    CountdownTimer.LoadContent();
                }
            }
            if (TowerFence.WallModel == null)
            {
                lock (GraphicsLock)
                {
                    TowerFence.LoadTowerFenceModel();
                }
            }

            if (Bullet.BulletModel == null)
            {
                lock (GraphicsLock)
                {
                    Bullet.LoadBulletModel();
                }
            }
            if (Laser.LaserModel == null)
            {
                lock (GraphicsLock)
                {
                    Laser.LoadLaserModel();
                }
            }
            // Set only after the static model loaders above have finished, or been skipped.
            LoadPercent = loadPercents[8];
            
            if (Inst.ExitFlag) { return; }
            
            #endregion
        }
    }
}
