/*
 * Runs a tower-versus-creep match as one XNA drawable component: it builds players and a Farseer
 * physics world, loads content on a background thread, then steps the simulation, draws the scene
 * and switches to the pause, end-game or menu components. In threaded mode each frame is a
 * handshake. Draw stores the GameTime and signals a worker thread, which runs CoreUpdate while the
 * main thread renders, and both meet in GlobalSync before the next frame. A third thread advances
 * the particle emitters, and the Add* methods feed it through emitterList and fixed ring pools of
 * emitters. Exit stops these threads in turn through the Halt flags and reset events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using DPSF.ParticleSystems;
using TowerVersus.DrawThread;
using TowerVersus.AI;
using TowerVersus.Particles;

using FarseerPhysics;
using FarseerPhysics.Controllers;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using System.Threading;

namespace TowerVersus
{
    // This is the game component that contains all of the gameplay logic. A lot of other stuff goes on around it though
    public class MainGameComponent : DrawableGameComponent
    {
        #region public fields

        //Indexes for animation loading
        public const int AnimIndex_CreepRun = 0;
        /// <summary>
        /// Slot layout in AnimationCollection: four creep run blocks of 12 at 0–11, 12–23, 24–35
        /// and 36–47, the tower base at 48, four tower models at 49–52, creep idle at 53–56, and
        /// four death blocks of 4 at 57–72.
        /// </summary>
        public const int AnimIndex_CreepRunSize = 12;
        public const int AnimIndex_TowerBase = AnimIndex_CreepRun + 4 * AnimIndex_CreepRunSize;
        public const int AnimIndex_Tower = AnimIndex_TowerBase + 1;
        public const int AnimIndex_CreepIdle = AnimIndex_Tower + 4;
        public const int AnimIndex_CreepDeath = AnimIndex_CreepIdle + 4;
        public const int AnimIndex_CreepDeathSize = 4;

        //Amount to scale by
        public const float scaleAmount = 3.0f / 4f;

        //How far the reserve platform is compared to everything
        public const float TowerPlayerOffsetBase = 0.2f;
        #endregion

        #region Threading fields

        //thread handle
        private Thread _DrawThread;
        /// <summary>
        /// Each thread is created only in FinalStart or LoadContent, so any of these can still be
        /// null when Exit runs; Exit tests for null before waiting on them.
        /// </summary>
        private Thread _LoadingThread;
        private Thread _PartThread;
        /// <summary>
        /// ReinsertEnemyNode counts its calls here and rebuilds the enemy quad tree once the count
        /// passes TreeUpdateThresh, so the 10001st move since the last rebuild triggers one.
        /// </summary>
        private int _treeMoveNum;
        private int TreeUpdateThresh = 10000;
        #endregion

        #region Particle fields

        //Particle system arrays
        RocketFireEmitter[] rocketFireEmitters;
        /// <summary>
        /// Ring cursors into the rocket emitter pools; they wrap with modulo, so the call after the
        /// last slot resets the first emitter again.
        /// </summary>
        int rocketFireIndex;
        RocketSmokeEmitter[] rocketSmokeEmitters;
        int rocketSmokeIndex;
        #endregion
        #region mainTower health

        /// <summary>
        /// The lock objects are created in the constructor, so these properties must not be read
        /// before construction finishes; health and repair can be touched from the update worker
        /// and the main thread.
        /// </summary>
        private object _mainHealthLock;
        private float _MainTowerHealth;
        
        private bool _MainTowerRepair;
        private object _mainRepairLock;

        /// <summary>
        /// Backing value for CountdownOffset, guarded by TowerCursorLock rather than by its own
        /// lock object.
        /// </summary>
        private float _CountdownOffset;

        #endregion

        #region Template and lists

        //Template of what type of player the user selects
        protected Dictionary<PlayerIndex, bool> _template;

        //Is everything in this game component loaded
        private bool loaded;
        public List<Enemy> Enemies { get; set; }
        public List<TowerBase> Towers { get; set; }
        /// <summary>
        /// Ring of 60 pre-built revenge bullets that CoreUpdate reuses for suicide blasts;
        /// suicideBulletIndex wraps modulo 60.
        /// </summary>
        private Bullet[] _suicideBullets;
        private int suicideBulletIndex;
        /// <summary>
        /// ThreatQuadTree is first built in the constructor and then replaced in LoadContentThread
        /// with wider bounds. EnemyQuadTree is maintained through ReinsertEnemyNode and
        /// ReconstructTree.
        /// </summary>
        public QuadTree<QTThreatNode> ThreatQuadTree { get; set; }
        public QuadTree<Enemy> EnemyQuadTree { get; set; }

        public bool IsHeightMapDirty { get; set; }
        #endregion

        #region Pooling info

        public  BodyRecycler enemyPool;

        #endregion


        #region Pausing

        /// <summary>
        /// PauseSignal only records a request; Draw acts on it at the end of a frame and clears it
        /// whether or not the pause was accepted.
        /// </summary>
        private bool pauseSignal;
        private PlayerIndex pausedPlayer;
        #endregion

        #region Particle Fields

        //Main particle handler
        public MultiThreadList emitterList;

        //Individual particle systems
        public SmokeParticleSystem smokeParticleSystem;
        public ExplosionParticleSystem expParticleSystem;
        public TowerExplosionParticleSystem expBigParticleSystem;
        public ExplosionSmokeParticleSystem expSmokeParticleSystem;
        public SnowParticleSystem snowParticleSystem;
        public SnowCloudParticleSystem snowCloudParticleSystem;
        public MuzzleFlashParticleSystem muzzleParticleSystem;
        public RocketSmokeParticleSystem rocketSmokeParticleSystem;
        public RocketFireParticleSystem rocketFireParticleSystem;
        public LaunchSmokeParticleSystem launchSmokeParticleSystem { get; set; }
        public LaunchFlameParticleSystem launchFlameParticleSystem { get; set; }
        //individual particle emitters
        public DyingEmitter[] towerExpEmitters;
        public DyingEmitter[] smokeExpEmitters;
        public DyingEmitter[] muzzleFlash;
        public SnowEmitter snowEmitter;
        private DyingEmitter[] jetpackEmitters;
        private int jetpackIndex;
        public int bigExpIndex { get; set; }
        public int muzzleFlashIndex { get; set; }

        #endregion

        #region DrawList

        public DrawList drawEngine;

        #endregion

        #region mainTower

        //public field
        public List<MainTower> MainTowers { get; set; }

        #endregion
        #region threat stuff

        public List<ThreatRegion> SortedThreatLists { get; set; }
        public double LastThreatUpdateTime { get; set; }
        #endregion
        #region HaltPart

        private object haltPartLock;

        /// <summary>
        /// Set by Exit; MainParticleLoop polls it once per loop pass and, on seeing true, stops and
        /// signals destroyParticleSystem.
        /// </summary>
        public bool HaltPart
        {
            get
            {
                lock (haltPartLock)
                {
                    return _haltPart;
                }
            }

            set
            {
                lock (haltPartLock)
                {
                    _haltPart = value;
                }
            }
        }
        private bool _haltPart;

        #endregion
        #region HaltDraw

        private object haltDrawLock;
        private bool _haltDraw;
        
        /// <summary>
        /// Set by Exit; the loop that runs CoreUpdate on the worker thread checks it after each
        /// wake-up and then signals destroyDrawSystem.
        /// </summary>
        public bool HaltDraw
        {
            get
            {
                lock (haltDrawLock)
                {
                    return _haltDraw;
                }
            }
            set
            {
                lock (haltDrawLock)
                {
                    _haltDraw = value;
                }
            }
        }

        #endregion
        #region Bullets

        //Bullet List
        public List<Bullet> Bullets { get; set; }
        public List<SnowChanger> Melters { get; private set; }
        //QuadTree
        public QuadTree<QTThreatNode> TowerQuadTree { get; set; }
        #endregion
        #region Misc Classes

        //Other components
        public AI.TargetEngine Targeting { get; set; }
        public Shun G { get; set; }

        //If the game ends. which it shouldn't
        public Timer TowerWinTimer { get; set; }
        public Timer CreepWinTimer { get; set; }
        public Timer FlashTimer { get; set; }
        #endregion
        #region Effects and Textures

        //Circle around a tower base
        public Texture2D CircleTex { get; set; }

        //mask textures for alphaMapping
        public Texture2D AlphaMask { get; set; }
        public Texture2D LightingMask { get; set; }

        //Misc textures
        public Texture2D FenceTex { get; set; }
        public Texture2D RepelTex { get; set; }
        public Texture2D PullTex { get; set; }
        #endregion

        #region Players

        //List of all players
        public List<Player> Players { get; set; }
        #endregion
        #region Misc Farseer Environment

        //Box2D physics objects
        public List<Body> MiscBodies { get; set; }
        #endregion
        #region Effects and Meshes
        //Shader effect
        public Effect AlphaEffect { get; set; }
        public Effect SpriteEffect { get; set; }

        //Sprite drawing
        public VertexBuffer Sprite { get; set; }
        #endregion
        #region Misc Towers

        //Fence stuff
        public List<Propaganda> PropList { get; set; }

        //List of creeps that killed the mainTower with a suicide and the damage they did
        public List<SuicideInfo> Suicide { get; set; }

        #endregion
        #region Lasers


        public List<Laser> Lasers { get; set; }

        #endregion
        #region Lighting

        //Laser texture
        public Texture2D LaserTex { get; set; }

        //Laser light texture
        public Texture2D LaserLightTex { get; private set; }

        #endregion
        #region Win loss fields
        //win loss fields
        public bool towersWin;
        public bool creepsWin;
        #endregion
        #region MainTower properties

        /// <summary>
        /// Copies the value out under the lock, so a reader on another thread never sees a write
        /// half-done; the setter takes the same lock.
        /// </summary>
        public float MainTowerHealth
        {
            get
            {
                float temp;
                lock (_mainHealthLock)
                {
                    temp = _MainTowerHealth;
                }
                return temp;
            }
            set
            {
                lock (_mainHealthLock)
                {
                    _MainTowerHealth = value;
                }
            }
        }


        public bool MainTowerRepair 
        { 
            get 
                {
                    bool temp;
                    lock (_mainRepairLock)
                    {
                        temp = _MainTowerRepair;
                    }
                    return temp;
                }
            set 
                { 
                lock(_mainRepairLock)
                    {
                    _MainTowerRepair = value;
                    } 
                } 
        }

        public float LastMainTowerHealth { get; set; }
        public float CurrentMainTowerHealth { get; set; }
        public bool MainTowerUnderAttack { get; set; }
        #endregion
        #region TowerCursor
        
        
        private object TowerCursorLock { get; set; }

        /// <summary>
        /// The vertical shift applied to the countdown display; CoreUpdate recomputes it every
        /// frame from TowerCursorOffset.
        /// </summary>
        public float CountdownOffset 
        {
            get
            {
                lock(TowerCursorLock)
                {
                    return _CountdownOffset;
                }                
            }

            set
            {
                lock(TowerCursorLock)
                {
                    _CountdownOffset = value;
                }
            }
        }
        /// <summary>
        /// Reset to 0 at the start of each CoreUpdate before players update, so a value above 0
        /// means a player set it during this frame.
        /// </summary>
        public float TowerCursorOffset { get; set; }

        #endregion

        
        #region Camera and matrices
        //transform matrices
        protected Matrix oldView;
        protected Matrix oldProj;
        public Dictionary<PlayerIndex, bool> Template
        {
            get
            {
                return _template;
            }
        }

        #endregion
        #region References To Current GameTime

        public float GameStartTime { get; set; }
        public GameTime CurGameTime { get; set; }

        #endregion
        /// <summary>
        /// Stays false until the one-second timer started in FinalStart expires, so pause requests
        /// made in the first second are dropped.
        /// </summary>
        public bool acceptPause = false;
        #region Circle

        //Place circles
        public Texture2D PlaceCircle { get; set; }
        public Texture2D PlaceCircleMask { get; set; }
        public Texture2D ExtraUnit { get; set; }

        #endregion

        #region Camera

        public bool CameraTrack { get; set; }
        public Camera Camera { get; set; }
        public BoundingBox CameraLimits { get; set; }


        #endregion

        #region Velocity Limit controller

        public VelocityLimitController VelLimit { get; private set; }

        #endregion        


        #region Main Particle Thread

        /// <summary>
        /// Smoke emitters are allocated fresh on each call and handed to the particle thread
        /// through the queue rather than added directly.
        /// </summary>
        public SmokeEmitter AddSmoke(Vector3 pos)
        {
            SmokeEmitter sm = new SmokeEmitter(smokeParticleSystem, pos);
            emitterList.QueueAdd(sm);
            return sm;
        }

        //Queue up a muzzle flash
        public TowerVersus.Particles.DyingEmitter AddMuzzleFlash(Vector3 pos)
        {
            // Takes the next pooled emitter from a ring of 550 and advances the cursor first; the
            // 551st call reuses the emitter from the 1st call even if it is still showing.
            DyingEmitter newFlash = muzzleFlash[muzzleFlashIndex];
            muzzleFlashIndex = (muzzleFlashIndex + 1) % muzzleFlash.Length;
            newFlash.FullResetAndStart(pos, 0.15f, 30);
            emitterList.QueueAdd(newFlash);
            return newFlash;
        }

        /// <summary>
        /// Only forwards the index to the draw engine, which handles the flash on its side.
        /// </summary>
        public void AddMuzzleFlashRequest(int dIndex)
        {
            drawEngine.AddFlashInstruction(dIndex);
        }

        //queue to spawn a snow cloud emitter
        public void AddSnowCloud(Vector3 cloudPos)
        {
            // Not pooled: every call allocates a new DyingEmitter, in contrast to the muzzle,
            // jetpack and big-explosion pools.
            emitterList.QueueAdd(new DyingEmitter(snowCloudParticleSystem, cloudPos, 0.1f, 500));
        }
        //Queue a bullet hit explosion
        public void AddExplosion(Vector3 exp)
        {
            // A bullet hit queues two fresh emitters at the same point, one fire burst and one
            // smoke puff.
            emitterList.QueueAdd(new DyingEmitter(expParticleSystem, exp));
            emitterList.QueueAdd(new DyingEmitter(expSmokeParticleSystem, exp));
        }
        
        //Queue an emitter
        private BasicParticleEmitter AddEmitter(MovingParticleSystem movingParticleSystem, Vector3 exp, int count)
        {
            // Shared helper for the launch effects; the count argument is passed straight to the
            // BasicParticleEmitter constructor and the emitter is returned so callers can keep a
            // handle on it.
            BasicParticleEmitter bpe = new BasicParticleEmitter(movingParticleSystem, exp, count);
            emitterList.QueueAdd(bpe);
            return bpe;
        }

        //Launch smoke
        public BasicParticleEmitter AddLaunchSmoke(Vector3 exp)
        {
            // Launch smoke passes 100 as the count, while launch fire below passes 20.
            return AddEmitter(launchSmokeParticleSystem, exp, 100);
        }
        public BasicParticleEmitter AddLaunchFire(Vector3 exp)
        {
            return AddEmitter(launchFlameParticleSystem, exp, 20);
        }

        //queue a big explosion
        public void AddBigExplosion(Vector3 exp)
        {
            // The tower and smoke pools have the same length (200) and share bigExpIndex, so slot
            // k of each always fires as a pair; the modulo uses towerExpEmitters.Length for both.
            DyingEmitter de = towerExpEmitters[bigExpIndex];
            de.FullResetAndStart(exp, 0.25f, 30);
            emitterList.QueueAdd(de);
            //Smoke
            de = smokeExpEmitters[bigExpIndex];
            de.FullResetAndStart(exp, 0.25f, 30);
            emitterList.QueueAdd(de);
            bigExpIndex = (bigExpIndex + 1) % towerExpEmitters.Length;
        }
        //Queue a jetpack smoke and pool the method
        public void AddJetpackSmoke(Vector3 exp)
        {
            // Jetpack puffs reuse a ring of 100 smoke emitters the same way the muzzle pool does.
            DyingEmitter de = jetpackEmitters[jetpackIndex];
            de.FullResetAndStart(exp, 0.25f, 30);
            emitterList.QueueAdd(de);
            jetpackIndex = (jetpackIndex + 1) % jetpackEmitters.Length;
        }

        //queue a missile smoke and fire
        public RocketSmokeEmitter AddRocketSmoke(Vector3 pos, Vector3 dir)
        {
            // Resets a pooled rocket emitter at pos with direction dir and a velocity of dir *
            // -0.25, so the smoke trails backwards; the returned emitter is kept by the bullet so
            // it can follow the missile.
            RocketSmokeEmitter rSmoke = rocketSmokeEmitters[rocketSmokeIndex];
            rSmoke.Reset(pos, dir, dir * -0.25f, 35);
            rocketSmokeIndex = (rocketSmokeIndex + 1) % rocketSmokeEmitters.Length;
            emitterList.QueueAdd(rSmoke);
            return rSmoke;
        }

        public RocketFireEmitter AddRocketFire(Vector3 pos, Vector3 dir)
        {
            RocketFireEmitter rFire = rocketFireEmitters[rocketFireIndex];
            // Same scheme as the smoke pool, but this reset passes 100 as its last argument
            // instead of 35; both pools hold 300 emitters.
            rFire.Reset(pos, dir, dir * -0.25f, 100);
            rocketFireIndex = (rocketFireIndex + 1) % rocketFireEmitters.Length;
            emitterList.QueueAdd(rFire);
            return rFire;
        }

        #endregion
        public ModelDetailCollection AnimationCollection { get; private set; }

        #region Game End Stuff

        public bool GameEndingState { get; set; }

        //Full screen rectangle for the end game flash
        public Rectangle fullScreen { get; set; }
        #endregion
        #region Misc Useful Methods


        //Method that just given a model, enables all lights
        public static void EnableDefaultLighting(Model toLight)
        {
            // Iterating each mesh's effects as IEffectLights casts each one, so a model whose
            // effects lack that interface throws an InvalidCastException.
            foreach (ModelMesh m in toLight.Meshes)
            {
                foreach (IEffectLights effect in m.Effects)
                {
                    effect.EnableDefaultLighting();
                }
            }
        }

        //Method that given a model, sets the actual model diffuse color to a color
        public static void SetColor(Model toColor, Vector3 v)
        {
            foreach (ModelMesh m in toColor.Meshes)
            {
                foreach (Effect e in m.Effects)
                {
                    // Hard cast: only models whose mesh effects are all BasicEffect work here;
                    // skinned models go through SetColorSkinned.
                    BasicEffect be = (BasicEffect)e;
                    be.DiffuseColor = v;
                }
            }
        }
        public static void SetColorSkinned(Model toColor, Vector3 v)
        {
            foreach (ModelMesh m in toColor.Meshes)
            {
                foreach (Effect e in m.Effects)
                {
                    // The skinned counterpart; every effect must be a SkinnedEffect or the cast
                    // throws.
                    SkinnedEffect be = (SkinnedEffect)e;
                    be.DiffuseColor = v;
                }
            }
        }
        //Spawns a tower for a player
        private void SpawnTower(int towerType)
        {
            // Number of towers affordable with the test budget, then halved (rounded up) per
            // column. Example: budget 1000, cost 200 gives 5, then (5+1)/2 = 3 per column, so 6
            // towers in total. A budget below the cost gives 0 and spawns nothing.
            int towerCount = G.TestBaseTowerMoney / G.TowerTypes[towerType].Cost;
            towerCount = (towerCount + 1) / 2;
            //hold on to
            float tempThresh = 0.4f;
            for (int j = -1; j < 2; j += 2)
            {
                for (int i = 0; i < towerCount; i++)
                {
                    // Two columns at x = -0.25 and x = 0.25 (j is -1 then 1), spread evenly over y
                    // from -0.4 to 0.4. With 3 per column, i = 0, 1, 2 gives y = -0.4, 0, 0.4;
                    // Math.Max keeps a single tower from dividing by zero and places it at -0.4.
                    Towers.Add(new Tower(G.TowerTypes[towerType], towerType, new Vector2(j * 0.25f, -tempThresh + (2.0f * tempThresh) * i / Math.Max(towerCount - 1, 1))));
                }
            }
        }
        //current mode
        public GameMode GameMode { get; private set; }
        //Spawns an entity for a creep
        private void EnemySpawn(int creepType)
        {
            // Multiplies before the integer division so small budgets still give creeps. Example:
            // budget 100, cost 30 gives 500 / 30 = 16 creeps, each at its own random entry point.
            int creepCount = 5 * G.TestBaseCreepMoney / G.EnemyTypes[creepType].Cost;
            for (int i = 0; i < creepCount; i++)
            {
                Enemies.Add(new Enemy(G.EnemyTypes[creepType], creepType, GetEntryPoint()));
            }
        }
        //function to create an unusable physOf Enemies and the vertical/horizontal bounds of the screen
        private static Body CreateBorderBody(bool vertical, Vector2 pos)
        {
            Body b;
            if (vertical)
            {
                // Wall pieces are 0.1 thick and 2.4 long, so at ±1.15 their inner faces sit at
                // ±1.1 and span ±1.2 along the other axis.
                b = BodyFactory.CreateRectangle(Trunk.Inst.PhysWorld, .1f, 2.4f, 1f);
            }
            else
            {
                b = BodyFactory.CreateRectangle(Trunk.Inst.PhysWorld, 2.4f, 0.1f, 1f);
            }
            b.Position = pos;
            b.BodyType = BodyType.Static;
            // Static walls in category 30 that only collide with fixtures in categories 4 and 17;
            // everything else passes through them.
            b.FixtureList[0].CollisionCategories = Category.Cat30;
            b.FixtureList[0].CollidesWith = Category.Cat4 | Category.Cat17;
            return b;
        }
        //When creeps spawn, they do so at a random entry way on the fence, all the way
        //down an angle. Finds that entry way, the last number being PI = 180 degrees around to -180 degrees.
        public static Vector2 GetEntryPoint()
        {
            Vector2 pos;
            // vertSize is the screen aspect Height/Width, for example 720/1280 = 0.5625. If
            // GetNextRandom yields a fraction between 0 and 1, y is spread over [-0.5625, 0.5625)
            // and x is -0.9 or 0.9 with even odds, so creeps enter from the left or right edge.
            float vertSize = Trunk.Inst.Height/(float)Trunk.Inst.Width;
            float rand = (float)(Trunk.Inst.GetNextRandom() * (vertSize) * 2);
            rand -= vertSize;
            pos = new Vector2(-0.9f, rand);
            if (Trunk.Inst.GetNextRandom() >= 0.5)
                pos.X = 0.9f;
            return pos;
        }
        //When creeps spawn, they do so at a random entry way on the fence, all the way
        //down an angle. Finds that entry way, the last number being PI = 180 degrees around to -180 degrees.
        public static Vector2 GetEntryPointOld()
        {
            Vector2 pos;
            // Picks a point along half the screen perimeter (Width + Height), then a side with a
            // second draw. With 1280×720, rand = 640 falls on the horizontal edge at x = 0, y =
            // ±0.5625; rand = 1640 maps to x = ±1, y = (360/720)·2·0.5625 − 0.5625 = 0.
            float half = Trunk.Inst.Width + Trunk.Inst.Height;
            float rand;
            rand = (float)(Trunk.Inst.GetNextRandom() * half);

            bool horiz = Trunk.Inst.GetNextRandom() >= 0.5 ? true : false;
            float ratio = (float)Trunk.Inst.Height / (float)Trunk.Inst.Width;
            if (rand < Trunk.Inst.Width)
                pos = new Vector2(rand / Trunk.Inst.Width * 2 - 1, horiz ? -ratio : ratio);
            else
                pos = new Vector2((horiz ? -1 : 1), (rand - Trunk.Inst.Width) / Trunk.Inst.Height * 2 * ratio - ratio);
            return pos;
        }
        #endregion

        #region Constructor/Initializer/Loader methods

        //Constructor that creates all the lists and locks
        public MainGameComponent(Shun game, Dictionary<PlayerIndex, bool> p_template, GameMode modeToUse)
            : base(game)
        {
            // Only allocates lists, locks and sync events and registers this instance globally; no
            // content or physics is created until Initialize and the loader thread run.
            this.GameMode = modeToUse;
            acceptPause = false;
            G = game;
            //Entity Lists
            Enemies = new List<Enemy>(300);
            Towers = new List<TowerBase>(150);
            MainTowers = new List<MainTower>(5);
            Bullets = new List<Bullet>(1000);
            Players = new List<Player>(4);

            //Borders
            MiscBodies = new List<Body>(10);

            //Propaganda
            PropList = new List<Propaganda>(50);

            //Suicide
            Suicide = new List<SuicideInfo>(200);

            //Lasers
            Lasers = new List<Laser>(50);

            //Meltings
            Melters = new List<SnowChanger>(150);

            //Template
            _template = p_template;

            //Locks
            haltPartLock = new Object();
            haltDrawLock = new Object();
            TowerCursorLock = new Object();
            _mainHealthLock = new Object();
            _mainRepairLock = new Object();
            pauseLock = new Object();

            // Four auto-reset events form the per-frame handshake between the main thread and the
            // update worker. Each Set releases exactly one WaitOne and then clears itself.
            updateFrameEnd = new AutoResetEvent(false);
            updateFrameStart = new AutoResetEvent(false);
            drawFrameEnd = new AutoResetEvent(false);
            drawFrameStart = new AutoResetEvent(false);
             
            //pool
            enemyPool = new BodyRecycler();
            
            //threat tree
            ThreatQuadTree = new QuadTree<QTThreatNode>
                (new AABB(new Vector2(-1, -1 * Trunk.Inst.GetVertSize()),
                 new Vector2(1, Trunk.Inst.GetVertSize())), 4, 5);
            LastThreatUpdateTime = 0;

            // Registers this instance as Trunk.Inst.MGC before anything else runs; other code
            // (CreepIdle, RenderAlphaMap) reaches the component through this global.
            Trunk.Inst.MGC = this;

            // A previous game left the load at 100; dropping it to 50 and clearing the ready flag
            // lets the loading screen run again. The loader thread waits while LoadPercent is
            // below 50.
            if (Trunk.Inst.LoadPercent == 100)
            {
                //this is a music fade out transition
                Trunk.Inst.LoadPercent = 50;
                //mark game as not ready, since it got destroyed
                Trunk.Inst.GameReadyStatus = false;
            }

            //Transformation Matrices
            oldView = Matrix.Identity;
            oldProj = Matrix.Identity;


            
        }

        //Initializer
        public override void Initialize()
        {
            // The component stays disabled and invisible until loading completes; the loaded flag
            // keeps a second Initialize from rebuilding players and the physics world.
            Enabled = false;
            Visible = false;
            if (!loaded)
            {
                // LoadMainGameComponent is added as a separate component and handed this instance;
                // LoadContent later starts the background load thread.
                Game.Components.Add(new LoadMainGameComponent(Game, this));
                //initialize box2d world
                
                //Box2D is used solely for collision detection at the moment
                int towersMade = 0, creepsMade = 0;
                // A fresh physics world with zero gravity replaces any previous one, and the
                // velocity limit controller is attached to it.
                Trunk.Inst.PhysWorld = new World(Vector2.Zero);
                #region Velocity Limit Controller

                // The arguments are passed as given to Farseer's VelocityLimitController, which
                // clamps the velocities of the bodies it controls each step.
                VelLimit = new VelocityLimitController(1.0f / 4.0f, 0);

                Trunk.Inst.PhysWorld.AddController(VelLimit);
                #endregion

                //create players
                
                //Check the template for new players and create
                if (_template == null)
                {
                    //if main game spawned from single player input
                    if (!Trunk.Inst.G.TestGame && !Trunk.Inst.G.Human)
                    {
                        // With no template and neither a test game nor a human game flagged, both
                        // sides are AI at normal difficulty, each told it is a team of one.
                        Players.Add(new AICreepPlayer(G.EnemyTypes, 1, CreepDifficulties.NORMAL));
                        Players.Add(new AITowerPlayer(G.TowerTypes, 1, TowerDifficulties.NORMAL));
                    }
                    else
                    {
                        // For a test or human game without a template, the tower player is
                        // controller One and the creep player is controller Two. A matching
                        // template is built so later screens (team select) see the same
                        // assignment.
                        Players.Add(new HumanCreepPlayer(PlayerIndex.Two, G.EnemyTypes, 1));
                        Players.Add(new HumanTowerPlayer(PlayerIndex.One, G.TowerTypes, 1));
                        //generate new template
                        _template = new Dictionary<PlayerIndex, bool>();
                        // Template values mean team: true is creeps, false is towers.
                        _template.Add(PlayerIndex.One, false);
                        _template.Add(PlayerIndex.Two, true);
                    }
                }
                else
                {
                    //if main game spawned from multiplayer input
                    //check for how many people on a team
                    #region Count how many per team

                    foreach (PlayerIndex key in _template.Keys)
                    {
                        // Counts are gathered first because every human player's constructor
                        // receives the final size of its team.
                        if (_template[key])
                        {
                            creepsMade++;
                        }
                        else
                        {
                            towersMade++;
                        }
                    }

                    #endregion

                    #region Make appropriate players for human players

                    //generate human players
                    foreach (PlayerIndex key in _template.Keys)
                    {
                        // One human player per template entry; dictionary order decides the order
                        // of the Players list.
                        if (_template[key])
                        {
                            Players.Add(new HumanCreepPlayer(key, G.EnemyTypes, creepsMade));
                        }
                        else
                        {
                            Players.Add(new HumanTowerPlayer(key, G.TowerTypes, towersMade));
                        }
                    }

                    #endregion

                    #region Make AI for empty team slots

                    //add AI opponents on each side, if there is no one on one
                    if (creepsMade == 0)
                    {
                        // Only one side is filled: if creeps are missing an AI creep is added,
                        // otherwise if towers are missing an AI tower is added. An empty template
                        // therefore gets only the AI creep.
                        creepsMade++;
                        Players.Add(new AICreepPlayer(G.EnemyTypes, 1, CreepDifficulties.NORMAL));
                    }
                    else if (towersMade == 0)
                    {
                        towersMade++;
                        Players.Add(new AITowerPlayer(G.TowerTypes, 1, TowerDifficulties.NORMAL));
                    }

                    #endregion
                }

                //Bound the physworld
                MiscBodies.Add(CreateBorderBody(false, new Vector2(0, -1.15f)));
                // Four static walls around the play field at ±1.15, see CreateBorderBody.
                MiscBodies.Add(CreateBorderBody(false, new Vector2(0, 1.15f)));
                MiscBodies.Add(CreateBorderBody(true, new Vector2(-1.15f, 0)));
                MiscBodies.Add(CreateBorderBody(true, new Vector2(1.15f, 0)));


                // The camera is updated once with a zero GameTime before the particle list is
                // built, because MultiThreadList takes the camera in its constructor.
                Camera = new Camera(20f);
                Camera.Update(new GameTime(new TimeSpan(0), new TimeSpan(0)));
                emitterList = new MultiThreadList(Camera);
                loaded = true;
            }

            base.Initialize();
        }
        public void FinalStart()
        {

            // -1 marks the start time as unset; the first CoreUpdate stores the current total game
            // time. FinalStart must run after loading, since the particle thread reads
            // emitterList.
            GameStartTime = -1;
            if (!Trunk.Inst.disableParticles)
            {
                // The particle thread starts unless particles are disabled; without it no emitter
                // is advanced.
                ThreadStart starter = MainParticleLoop;
                _PartThread = new Thread(starter);
                _PartThread.Start();
            }
            if (!Trunk.Inst.disableThreadDraw)
            {
                // Starts the worker that runs CoreUpdate in threaded mode. It blocks right away
                // until Draw signals the first frame through GlobalStartFrame.
                ThreadStart starter = MainUpdateLoop;
                _DrawThread = new Thread(starter);
                _DrawThread.Start();
            }     

            
            // One-shot 1000 ms timer whose expiry sets acceptPause.
            Timer t = new Timer();
            t.Loop = false;
            t.ExpiredEvent += t_ExpiredEvent;
            const int gameStartTime = 1000;
           
            t.MillisecondsUntilExpire = gameStartTime;
            t.Start();
            // Creep players start their own timers here, so their timing begins only once the
            // match actually starts.
            for (int i = 0; i < Players.Count; i++)
                if (Players[i] is CreepPlayer)
                {
                    ((CreepPlayer)Players[i]).StartTimers();
                }
            Trunk.Inst.G.DisableInputComponent();

            //projection
            oldProj = Matrix.Identity;
            oldView = Matrix.Identity;

            //Test Game
            if (Trunk.Inst.G.TestGame)
            {
                // Test games poll the enemy count every 10 s; Draw ends the run once the count has
                // stayed the same for three checks in a row.
                testTimer = new Timer();
                testTimer.Loop = true;
                testTimer.MillisecondsUntilExpire = 10000;
                enemSameCount = 0;
                oldEnemCount = Enemies.Count;
                testTimer.ExpiredEvent += testTimer_ExpiredEvent;
                testTimer.Start();
            }

            // Forces a full collection once at match start.
            System.GC.Collect();
        }
        private Timer testTimer;
        private int oldEnemCount;
        private int enemSameCount;

        void testTimer_ExpiredEvent(Timer timer)
        {
            // Counts consecutive unchanged checks and resets to zero whenever the enemy count
            // moves, remembering the new count.
            if (Enemies.Count == oldEnemCount)
            {
                enemSameCount++;
            }
            else
            {
                enemSameCount = 0;
                oldEnemCount = Enemies.Count;
            }
        }

        void t_ExpiredEvent(Timer timer)
        {
            acceptPause = true;
        }
        #region Content Loader
        protected override void LoadContent()
        {
            // Content loads on its own thread so the loading screen keeps drawing; the thread
            // reports progress through Trunk.Inst.LoadPercent.
            ThreadStart starter = LoadContentThread;
            _LoadingThread = new Thread(starter);
            _LoadingThread.Start();
        }
        public void LoadContentThread()
        {
            // Pins the loader to hardware thread 4, the same one the update worker uses later.
            Thread.CurrentThread.SetProcessorAffinity(new[] { 4 });
            // Polls every 200 ms until the loading screen reports 50 percent, so loading does not
            // start before that point.
            while (Trunk.Inst.LoadPercent < 50)
            {
                Thread.Sleep(200);
            }
            
            #region Matrices
            
            // The eye sits at -camPos = (0, 1.2, 0.5) looking at the origin. The up vector -m =
            // (0, 0.5, -1.2) has a zero dot product with the view direction (0, -1.2, -0.5), so it
            // is perpendicular to it.
            Vector3 camPos = new Vector3(0, -1.2f, -.5f);
            Vector3 m = new Vector3(0, camPos.Z, -camPos.Y);
            //Matrices
            Trunk.Inst.View = Matrix.CreateLookAt(-camPos, Vector3.Zero, -m);
            Trunk.Inst.View2D = Matrix.Identity;
            #endregion
            #region 2D Drawing Related

            // In 2D drawing mode both view matrices are replaced with the identity.
            if (Trunk.Inst.G.Draw2D)
            {
                Trunk.Inst.View = Matrix.Identity;
                Trunk.Inst.View2D = Matrix.Identity;
            }
            #endregion

            enemyPool.Initialize();


            // Progress checkpoints at 60, 65, 72, 80, 90 and 100, each followed by an ExitFlag
            // check, so a game exit during load stops at the next checkpoint.
            Trunk.Inst.LoadPercent = 60;
            if (Trunk.Inst.ExitFlag) return;
            #region Textures/Effects

            //Texture Loading
            lock (Trunk.Inst.GraphicsLock)
                FenceTex = Trunk.Inst.Content.Load<Texture2D>("Fence");
            // Each load takes GraphicsLock separately, because creating GPU resources must not
            // interleave with other code holding that lock.
            lock (Trunk.Inst.GraphicsLock)
                RepelTex = Trunk.Inst.Content.Load<Texture2D>("RepelEffect");
            lock (Trunk.Inst.GraphicsLock)
                PullTex = Trunk.Inst.Content.Load<Texture2D>("PullEffect");
            lock (Trunk.Inst.GraphicsLock)
                AlphaMask = Trunk.Inst.Content.Load<Texture2D>("terrainAlphaMap");
            lock (Trunk.Inst.GraphicsLock)
                LightingMask = Trunk.Inst.Content.Load<Texture2D>("lightingCircle");
            lock (Trunk.Inst.GraphicsLock)
                AlphaEffect = Trunk.Inst.Content.Load<Effect>("AlphaBlend");
            lock (Trunk.Inst.GraphicsLock)
                SpriteEffect = Trunk.Inst.Content.Load<Effect>("SpriteEffect");
            
            lock (Trunk.Inst.GraphicsLock)
                PlaceCircle = Trunk.Inst.Content.Load<Texture2D>("PlaceCircle");
            
            lock (Trunk.Inst.GraphicsLock)
                PlaceCircleMask = Trunk.Inst.Content.Load<Texture2D>("PlaceCircleMask");
            
            lock (Trunk.Inst.GraphicsLock)
                ExtraUnit = Trunk.Inst.Content.Load<Texture2D>("ExtraUnit");
            lock (Trunk.Inst.GraphicsLock)
                LaserTex = Trunk.Inst.Content.Load<Texture2D>("Laser");
            lock (Trunk.Inst.GraphicsLock)
                LaserLightTex = Trunk.Inst.Content.Load<Texture2D>("LaserLight");
            #endregion

            Trunk.Inst.LoadPercent = 65;
            if (Trunk.Inst.ExitFlag) return;
            #region Model Loading
            // Fills the slot layout described at AnimIndex_CreepRunSize: four creep run blocks of
            // 12 (each block a separate load), then single slots for the base and towers. The
            // highest slot used is 72.
            AnimationCollection = new ModelDetailCollection(100, Trunk.Inst.RandomGen);
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadPigGruntModel("pig_grunt_run"),
                AnimIndex_CreepRun, AnimIndex_CreepRunSize);
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadAirPigModel("AirPig_Rig"),
                AnimIndex_CreepRun + AnimIndex_CreepRunSize, AnimIndex_CreepRunSize);
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadPigHeavyModel("pig_grunt_run"),
                AnimIndex_CreepRun + AnimIndex_CreepRunSize * 2, AnimIndex_CreepRunSize);
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadVarkModel("ardvark_digging"),
                AnimIndex_CreepRun + AnimIndex_CreepRunSize * 3, AnimIndex_CreepRunSize);

            Trunk.Inst.LoadPercent = 72;
            if (Trunk.Inst.ExitFlag) return;

            AnimationCollection
                .AllocateDetails(ModelLoader.LoadTowerBaseModel(),
                AnimIndex_TowerBase, 1);
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadSingleshotModel()
                , AnimIndex_Tower, 1);
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadMultishotModel(),
                AnimIndex_Tower + 1, 1);
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadPropogandaModel(),
                AnimIndex_Tower + 2, 1);
            // The laser model occupies slot 52 (AnimIndex_Tower + 3). The line after this call
            // sets its third skin effect's diffuse color to pure red.
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadLaserModel(),
                AnimIndex_Tower + 3, 1);
            //Set laser color to red
            AnimationCollection.models[AnimIndex_Tower + 3].SkinEffect[0][2].DiffuseColor = new Vector3(1, 0, 0);

            //AnimIndex_CreepIdle
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadPigGruntModelNoRot("pig_grunt_idle"),
                AnimIndex_CreepIdle, 1);
            // Only idle slots 53 and 55 are loaded; the heavy pig's idle sits at
            // AnimIndex_CreepIdle + 2.
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadPigHeavyModelNoRot("pig_grunt_idle"),
                AnimIndex_CreepIdle + 2, 1);
            // Death blocks of 4 slots each start at 57, 61, 65 and 69, in the same creep order as
            // the run blocks.
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadPigGruntModelNoRot("pig_grunt_death"),
                AnimIndex_CreepDeath, AnimIndex_CreepDeathSize);
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadAirPigModel("AirPig_Death"),
                AnimIndex_CreepDeath + AnimIndex_CreepDeathSize, AnimIndex_CreepDeathSize);
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadPigHeavyModelNoRot("pig_grunt_death"),
                AnimIndex_CreepDeath + AnimIndex_CreepDeathSize * 2, AnimIndex_CreepDeathSize);
            AnimationCollection
                .AllocateDetails(ModelLoader.LoadVarkModel("vark_dying"),
                AnimIndex_CreepDeath + AnimIndex_CreepDeathSize * 3, AnimIndex_CreepDeathSize);
            #endregion
            Trunk.Inst.LoadPercent = 80;
            if (Trunk.Inst.ExitFlag) return;
            // Prop models load statically, shared by all Prop instances and updated in Draw
            // through Prop.Update.
            Prop.LoadModels();

            Trunk.Inst.LoadPercent = 90;
            if (Trunk.Inst.ExitFlag) return;
            #region draw related

            // The draw engine takes the emitter list, so emitterList from Initialize must exist by
            // this point; a zero-time update primes the animation collection.
            drawEngine = new DrawList(GraphicsDevice, emitterList);
            AnimationCollection.Update(new GameTime(new TimeSpan(0), new TimeSpan(0)), drawEngine);
            
            
            //this is the bullet for the suicides
            _suicideBullets = new Bullet[60];
            // Pre-builds the suicide bullet ring; each bullet does twice the basic attack scaled
            // by the simple tower's attack power and is flagged as a revenge bullet.
            for (int i = 0; i < _suicideBullets.Length; i++)
            {
                _suicideBullets[i] = Bullet.MakeTowerBullet(1.0f, scaleAmount, 1.0f, 3.0f, null);
                _suicideBullets[i].damagePower = 2.0f * Tower.basicAttack * Trunk.Inst.G.TowerTypes[(int)TowerIndex.SimpleTower].AttackPower;
                _suicideBullets[i].revengeBullet = true;
            }
            suicideBulletIndex = 0;
            

            //Render target related
            float vert = Trunk.Inst.GetVertSize();
            // A unit quad on the y = 0 plane, x and z from -1 to 1. DrawSprite3D draws these four
            // vertices as a two-triangle strip.
            List<VertexPositionColorTexture> verts = new List<VertexPositionColorTexture>(4);
            verts.Clear();
            //Sprite drawing related.

            verts.Add(new VertexPositionColorTexture(new Vector3(1.0f, 0, -1.0f), Color.White, new Vector2(1, 0)));
            verts.Add(new VertexPositionColorTexture(new Vector3(1.0f, 0, 1.0f), Color.White, new Vector2(1, 1)));
            verts.Add(new VertexPositionColorTexture(new Vector3(-1.0f, 0, -1.0f), Color.White, new Vector2(0, 0)));
            verts.Add(new VertexPositionColorTexture(new Vector3(-1.0f, 0, 1.0f), Color.White, new Vector2(0, 1)));
            // Vertex buffer creation and upload are GPU work, so each takes GraphicsLock.
            lock (Trunk.Inst.GraphicsLock)
                Sprite = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColorTexture), 4, BufferUsage.None);
            lock (Trunk.Inst.GraphicsLock)
                Sprite.SetData<VertexPositionColorTexture>(verts.ToArray());
            #endregion

            #region Particle intialization

            //Initialize Snow
            float totalTime = 2;
            // The snow volume spans x ±1.2 and z from -0.45 to 0.9; totalTime is the spawn height
            // the snow falls from.
            float snowMinZ = -0.45f;
            float snowMaxZ = 0.9f;
            float widthSnow = 1.2f;

            //Initialize Smoke, explosion, other sys
            smokeParticleSystem = new SmokeParticleSystem(Trunk.Inst.G);
            // Each system is initialized under GraphicsLock and then registered with emitterList,
            // which updates it on the particle thread and draws it in Draw.
            lock (Trunk.Inst.GraphicsLock)
                smokeParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content, Vector3.Zero);
            emitterList.AddParticleSystem(smokeParticleSystem);

            expParticleSystem = new ExplosionParticleSystem(Trunk.Inst.G);
            lock (Trunk.Inst.GraphicsLock)
                expParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content, Vector3.Zero);
            emitterList.AddParticleSystem(expParticleSystem);

            expBigParticleSystem = new TowerExplosionParticleSystem(Trunk.Inst.G);
            lock (Trunk.Inst.GraphicsLock)
                expBigParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content,
                null, Vector3.Zero);
            emitterList.AddParticleSystem(expBigParticleSystem);

            expSmokeParticleSystem = new ExplosionSmokeParticleSystem(Trunk.Inst.G);
            lock (Trunk.Inst.GraphicsLock)
                expSmokeParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content,
                null, Vector3.Zero);
            emitterList.AddParticleSystem(expSmokeParticleSystem);

            launchSmokeParticleSystem = new LaunchSmokeParticleSystem(Trunk.Inst.G);
            lock (Trunk.Inst.GraphicsLock)
                launchSmokeParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content,
                null, Vector3.Zero);
            emitterList.AddParticleSystem(launchSmokeParticleSystem);

            launchFlameParticleSystem = new LaunchFlameParticleSystem(Trunk.Inst.G);
            lock (Trunk.Inst.GraphicsLock)
                launchFlameParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content,
                null, Vector3.Zero);
            emitterList.AddParticleSystem(launchFlameParticleSystem);
            muzzleParticleSystem = new MuzzleFlashParticleSystem(Trunk.Inst.G);
            lock (Trunk.Inst.GraphicsLock)
                muzzleParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content, Vector3.Zero);
            emitterList.AddParticleSystem(muzzleParticleSystem);

            snowParticleSystem = new SnowParticleSystem(Trunk.Inst.G);
            lock (Trunk.Inst.GraphicsLock)
                snowParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content,
                new Vector3(-widthSnow, totalTime, snowMinZ),
                new Vector3(widthSnow, totalTime, snowMaxZ));
            emitterList.AddParticleSystem(snowParticleSystem);

            // The snow emitter spans the top face of the snow volume, at y = totalTime.
            snowEmitter = new SnowEmitter(snowParticleSystem,
                new Vector3(-widthSnow, totalTime, snowMinZ),
                new Vector3(widthSnow, totalTime, snowMaxZ));

            emitterList.QueueAdd(snowEmitter);

            //pool the muzzle flashes
            muzzleFlash = new DyingEmitter[550];
            // Pools are filled before any Add* method can run; the ring sizes are muzzle 550,
            // jetpack 100, big explosion 200 pairs and rocket 300 each.
            for (int i = 0; i < muzzleFlash.Length; i++)
                muzzleFlash[i] = new DyingEmitter(muzzleParticleSystem, Vector3.Zero, 30, 100, false);
            muzzleFlashIndex = 0;

            //jetpack smoke
            jetpackEmitters = new DyingEmitter[100];
            for (int i = 0; i < jetpackEmitters.Length; i++)
                jetpackEmitters[i] = new DyingEmitter(expSmokeParticleSystem, Vector3.Zero, 0.25f, 30, false);
            jetpackIndex = 0;

            //Init Big and smoke pools
            smokeExpEmitters = new DyingEmitter[200];
            // Sized from smokeExpEmitters so the paired pools always match, which AddBigExplosion
            // relies on.
            towerExpEmitters = new DyingEmitter[smokeExpEmitters.Length];
            for (int i = 0; i < smokeExpEmitters.Length; i++)
            {
                smokeExpEmitters[i] = new DyingEmitter(expSmokeParticleSystem, Vector3.Zero, 1000, 100, false);
                towerExpEmitters[i] = new DyingEmitter(expBigParticleSystem, Vector3.Zero, 1000, 100, false);
            }
            bigExpIndex = 0;
            //lightning strike
            snowCloudParticleSystem = new SnowCloudParticleSystem(Trunk.Inst.G);
            lock (Trunk.Inst.GraphicsLock)
                snowCloudParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content, Vector3.Zero);
            emitterList.AddParticleSystem(snowCloudParticleSystem);

            //missile stuff
            rocketFireParticleSystem = new RocketFireParticleSystem(Trunk.Inst.G);
            lock (Trunk.Inst.GraphicsLock)
                rocketFireParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content, Vector3.Zero);
            emitterList.AddParticleSystem(rocketFireParticleSystem);

            rocketSmokeParticleSystem = new RocketSmokeParticleSystem(Trunk.Inst.G);
            lock (Trunk.Inst.GraphicsLock)
                rocketSmokeParticleSystem.AutoInitialize(GraphicsDevice, Trunk.Inst.Content, Vector3.Zero);
            emitterList.AddParticleSystem(rocketSmokeParticleSystem);

            // Rocket emitters start at zero vectors and are positioned by Reset when
            // AddRocketSmoke or AddRocketFire takes them.
            rocketFireEmitters = new RocketFireEmitter[300];
            for (int i = 0; i < rocketFireEmitters.Length; i++)
            {
                rocketFireEmitters[i] = new RocketFireEmitter(rocketFireParticleSystem, Vector3.Zero, Vector3.Zero, Vector3.Zero);
            }
            rocketFireIndex = 0;

            rocketSmokeEmitters = new RocketSmokeEmitter[300];
            for (int i = 0; i < rocketSmokeEmitters.Length; i++)
            {
                rocketSmokeEmitters[i] = new RocketSmokeEmitter(rocketSmokeParticleSystem, Vector3.Zero, Vector3.Zero, Vector3.Zero);
            }
            rocketSmokeIndex = 0;

            #endregion

            //Tell the snow how many particles popped up at the start of the level. Make sure you add that snow at before the level
            //actually starts
            int fillUpAmt = (int)((totalTime / ((snowParticleSystem.InitialProperties.VelocityMin.Y + snowParticleSystem.InitialProperties.VelocityMax.Y) / -2)) * snowEmitter.PartPerSecond);
            if (Trunk.Inst.ExitFlag) return;
            Vector3 a, b;
            a = new Vector3(-widthSnow, 0, snowMinZ);
            b = new Vector3(widthSnow, totalTime, snowMaxZ); 
            // Pre-fills snow so the field looks full at the start. fillUpAmt is fall time × spawn
            // rate, the fall time being totalTime divided by the mean downward speed. Example: Y
            // velocities of -0.5 and -1.5 average 1.0, giving a 2 s fall, so 2 × PartPerSecond
            // flakes are scattered at random heights from 0 to totalTime.
            for (int i = 0; i < fillUpAmt; i++)
            {
                lock (Trunk.Inst.GraphicsLock)
                    snowParticleSystem.AddParticleAtPosition(new Vector3(
                    MathHelper.Lerp(a.X, b.X, (float)Trunk.Inst.RandomGen.NextDouble()),
                    MathHelper.Lerp(a.Y, b.Y, (float)Trunk.Inst.RandomGen.NextDouble()),
                    MathHelper.Lerp(a.Z, b.Z, (float)Trunk.Inst.RandomGen.NextDouble())));
            }

            //Init the main tower
            lock (Trunk.Inst.GraphicsLock)
                Towers.Add(new MainTower
                    (Trunk.Inst.Content.Load<Texture2D>("Lux"),
                        Vector2.Zero));


            //Initialize the AI
            Targeting = new TargetEngine(Towers[0]);
            // The main tower was just added as Towers[0]; targeting is seeded from it, and later
            // code (test exit) treats a Towers count below 2 as only the main tower being left.
            Targeting.AddStarTower(Towers[0]);
            Targeting.FinishGenerations();

            #region Quad Tree

            //Towers will add them on, but need to make it first. tower tree is easier
            AABB aabb = new AABB(new Vector2(-1, -1 * vert), new Vector2(1, vert));
            // Tower and enemy trees cover x ±1 and y ±vertical size; the numeric arguments are
            // passed to the QuadTree constructor as given.
            TowerQuadTree = new QuadTree<QTThreatNode>(aabb, 4, 5);
            EnemyQuadTree = new QuadTree<Enemy>
                (new AABB(new Vector2(-1, -1 * Trunk.Inst.GetVertSize()), 
                    new Vector2(1, Trunk.Inst.GetVertSize())), 8, 8);
           
            // Replaces the threat tree made in the constructor with one 10% wider in x, ±1.1,
            // matching the entry points just inside the ±1.1 walls.
            ThreatQuadTree = new QuadTree<QTThreatNode>
                (new AABB(new Vector2(-1.1f, -1 * Trunk.Inst.GetVertSize()),
                 new Vector2(1.1f, Trunk.Inst.GetVertSize())), 5, 4);
            #endregion

            if (Trunk.Inst.ExitFlag) return;

            //Spawn for testing
            if (G.TestGame)
            {
                // Test games pre-spawn both sides from the test budget instead of waiting for
                // players.
                SpawnTower(G.TestTowerType);
                EnemySpawn(G.TestCreepType);
            }

            //initialize full screen rectangle
            fullScreen = Trunk.GetExactRectangle(0, 0, 1, 1);
            System.GC.Collect();
            // Reaching 100 with GameReadyStatus set is what lets the rest of the game treat
            // loading as finished.
            Trunk.Inst.LoadPercent = 100;
            Trunk.Inst.GameReadyStatus = true;
            if (Trunk.Inst.ExitFlag) return;
        }
        #endregion
        #endregion

        #region Particle thread start method and run method

        //Start and run the main particle loop
        public void MainParticleLoop()
        {
            // Pins the particle thread to hardware thread 3, apart from the loader and update
            // worker on 4.
            Thread.CurrentThread.SetProcessorAffinity(new[] { 3 });
            int delta = 0;
            int oldTime = 0;
            int curTime;
            int timeUpdate = 10;
            
            bool oldPause;
            oldPause = false;
            Stopwatch partWatch = new Stopwatch();
            partWatch.Start();
            while (!HaltPart)
            {
                // The stopwatch stops when the game pauses and restarts on unpause, so paused time
                // never appears as one large particle step.
                if (Paused && !oldPause)//too scared NOT TO use bool logic :(
                {
                    partWatch.Stop();
                }
                else
                    if (!Paused)
                    {
                        if (oldPause)
                        {
                            partWatch.Start();
                        }
                    }
                oldPause = Paused;
                if (!oldPause)
                {
                    // delta is whole milliseconds since the last step, converted to seconds: 1000
                    // ms then 1016 ms gives 0.016.
                    curTime = (int)partWatch.ElapsedMilliseconds;
                    delta = curTime - oldTime;
                    emitterList.Update((float)delta / 1000);
                    oldTime = curTime;
                }
                // Sleeps about 10 ms per pass, so the particles update at up to roughly 100 steps
                // per second whatever the frame rate.
                Thread.Sleep(timeUpdate);
            }
            partWatch.Stop();
            // Signals Exit, which is blocked on destroyParticleSystem until this thread finishes.
            Trunk.Inst.G.destroyParticleSystem.Set();
        }
        #endregion
        public void ReinsertEnemyNode(Element<Enemy> node)
        {
            // A moving enemy is removed and re-added so its node lands in the correct cell for its
            // new position.
            EnemyQuadTree.RemoveNode(node);
            EnemyQuadTree.AddNode(node);
            // After more than TreeUpdateThresh moves the tree is rebuilt: Reconstruct runs first,
            // then ReconstructTree clears the tree and inserts a freshly generated node for every
            // enemy.
            if (++_treeMoveNum > TreeUpdateThresh)
            {
                EnemyQuadTree.Reconstruct();
                ReconstructTree();
                _treeMoveNum = 0;
            }
        }
        private void ReconstructTree()
        {
            // Builds new nodes from the live Enemies list, so enemies that have left the list do
            // not come back into the tree.
            EnemyQuadTree.Clear();
            foreach(Enemy enemy in Enemies)
                EnemyQuadTree.AddNode(enemy.GenerateEnemyNode());
        }
        #region Thread Coordination


        /// <summary>
        /// Read each pass by the particle thread and written by the main thread, hence the lock.
        /// </summary>
        public bool Paused
        {
            get
            {
                lock (pauseLock)
                {
                    return _Paused;
                }
            }

            set
            {
                lock (pauseLock)
                {
                    _Paused = value;
                }
            }
        }

        private bool _Paused;

        private  object pauseLock;
        /// <summary>
        /// These events are readonly and created in the constructor; Exit sets all four to release
        /// any thread still waiting on them.
        /// </summary>
        private readonly AutoResetEvent updateFrameStart;
        private readonly AutoResetEvent drawFrameStart;
        private readonly AutoResetEvent updateFrameEnd;
        private readonly AutoResetEvent drawFrameEnd;
        private GameTime updateGameTime;


        #endregion

        #region Input

        //Store the input state since it is static and singleton, it must be updated before
        //it is used. Since the core update is a multi-thread accessible method, update
        //input outside of the method. 
        //Have the main dispatch do it first, 
        //then update everything. Should be fine.
        public override void Update(GameTime gameTime)
        {
            // Only in single-threaded mode does Update do the work; input is refreshed before
            // CoreUpdate because the input state is a shared singleton. In threaded mode Draw
            // refreshes input and the worker runs CoreUpdate.
            if (Trunk.Inst.disableThreadDraw && Enabled)
            {
               
                    InputState.Instance.Update(gameTime);
                
                CoreUpdate(gameTime);
            }
        }
        
        /// <summary>
        /// Publishes this frame's GameTime and releases both sides; this must come after anything
        /// that needs the simulation to be idle, such as RenderAlphaMap in Draw.
        /// </summary>
        public void GlobalStartFrame(GameTime gameTime)
        {
            updateGameTime = gameTime;
            updateFrameStart.Set();
            drawFrameStart.Set();
        }
        public void GlobalSync()
        {
            // Waits for the update worker in 1 ms slices, calling WaitGraphics(0) between them
            // instead of blocking outright, then waits for the draw side to finish.
            while (!updateFrameEnd.WaitOne(1))
                Trunk.Inst.WaitGraphics(0);
            drawFrameEnd.WaitOne();
        }

        public void StartUpdateProcessing(out GameTime gameTime)
        {
            // Blocks until GlobalStartFrame; the barrier makes the stored updateGameTime visible
            // before it is read.
            updateFrameStart.WaitOne();
            Thread.MemoryBarrier();

            gameTime = updateGameTime;
        }

        public void StartRenderProcessing(out GameTime gameTime)
        {
            drawFrameStart.WaitOne();
            Thread.MemoryBarrier();

            gameTime = updateGameTime;
        }

        public void SubmitUpdate()
        {
            // The barrier publishes all writes from this frame's update before the main thread is
            // released.
            Thread.MemoryBarrier();
            updateFrameEnd.Set();
        }

        public void SubmitDraw()
        {
            Thread.MemoryBarrier();
            drawFrameEnd.Set();
        }

        public void MainUpdateLoop()
        {
            // The update worker: it waits for the first frame, then runs CoreUpdate, signals, and
            // waits again each frame.
            Thread.CurrentThread.SetProcessorAffinity(new[] { 4 });
            GameTime gameTime;
            StartUpdateProcessing(out gameTime);
            // When Exit sets HaltDraw and signals updateFrameStart, the pending wait returns, the
            // loop test fails and no extra CoreUpdate runs.
            while (!HaltDraw)
            {
                CoreUpdate(updateGameTime);
                SubmitUpdate();
                StartUpdateProcessing(out gameTime);
            }
            // Lets Exit, blocked on destroyDrawSystem, continue once the worker has left its loop.
            Trunk.Inst.G.destroyDrawSystem.Set();
        }

        public void CreepsWin()
        {
           // Creeps win, so towers explode and you camera diminish
            CreepWinTimer = new Timer();
            // The end screen follows 3.5 s after the creeps win; meanwhile a 1 s white flash
            // plays, towers explode and creeps go idle. GameEndingState stops the main simulation
            // in CoreUpdate and is what keeps this from running twice.
            CreepWinTimer.Loop = false;
            CreepWinTimer.ExpiredEvent += CreepWinTimer_ExpiredEvent;
            
            //Tuned for the creep win cue play
            CreepWinTimer.MillisecondsUntilExpire = 3500;
            CreepWinTimer.Start();

            FlashTimerSetup();

            // Plays the explosion cue once at the moment of the creep win.
            SoundManager.Inst.PlayCue("BigExplosion");
            ExplodeTowers();
            CreepIdle();
            GameEndingState = true;
        }

        void CreepWinTimer_ExpiredEvent(Timer timer)
        {
            // Input is re-enabled before the transition; a still-playing countdown alarm or siren
            // on the main tower is stopped first.
            Trunk.Inst.G.EnableInputComponent();

            if (MainTowers.Count > 0)
            {
                if (MainTowers[0].countdown.alarm.IsPlaying)
                    MainTowers[0].countdown.alarm.Stop(AudioStopOptions.AsAuthored);
                if (MainTowers[0].countdown.siren.IsPlaying)
                    MainTowers[0].countdown.siren.Stop(AudioStopOptions.AsAuthored);
            }

            // true tells the end screen the creeps won; the fade times and flags are passed to
            // ComponentTransition as given.
            Game.Components.Add(new ComponentTransition(
                Game,
                this,
                new EndGameComponent(G, this, true),
                .2f,
                .6f,
                true, //this is for wet handshake
                false,
                true));
        }


        private void FlashTimerSetup()
        {
            // A one-shot 1 s timer that Draw reads for the white flash overlay.
            FlashTimer = new Timer();
            FlashTimer.Loop = false;
            FlashTimer.MillisecondsUntilExpire = 1000;
            FlashTimer.Start();
        }

        private void CreepIdle()
        {
            // Reaches the enemy list through the global Trunk.Inst.MGC rather than this instance.
            foreach (Enemy e in Trunk.Inst.MGC.Enemies)
            {
                e.Idle();
            }
        }

        public void TowersWin()
        {
            //Time the airstrike
            TowerWinTimer = new Timer();
            // Mirrors CreepsWin: 3.5 s until the end screen and the same flash, but every creep is
            // killed, and in normal mode the end-game camera move is started.
            TowerWinTimer.MillisecondsUntilExpire = 3500;
            TowerWinTimer.Loop = false;
            TowerWinTimer.ExpiredEvent += TowerWinTimer_ExpiredEvent;
            TowerWinTimer.Start();

            FlashTimerSetup(); 


            if (GameMode == GameMode.Normal)
                Camera.ActivateEndGameCamera(2000f);
            DeathToCreeps();
            GameEndingState = true;
        }

        void TowerWinTimer_ExpiredEvent(Timer timer)
        {
            // false tells EndGameComponent that the towers won.
            Trunk.Inst.G.EnableInputComponent();


            Game.Components.Add(new ComponentTransition(
                Game,
                this,
                new EndGameComponent(G, this, false),
                .2f,
                .6f,
                true, 
                false,
                true));

        }

        public void CoreUpdate(GameTime gameTime)
        {
            //Set Game Start Time;
            if (GameStartTime < 0)
                GameStartTime = (float)gameTime.TotalGameTime.TotalSeconds;
            CurGameTime = gameTime;
            
            // While GameEndingState holds, physics, entities, bullets and players freeze;
            // propaganda, lasers, suicide blasts and the win camera still update.
            if (!GameEndingState)
            {
                //Bullets/Entities Step 0 before 1 in whatever order, walls, and then the world

                if (Trunk.Inst.PhysWorld != null)
                {
                    // Physics steps first with the frame's elapsed seconds, so entities read
                    // positions for this frame; it is skipped if no world exists.
                    Trunk.Inst.PhysWorld.Step((float)gameTime.ElapsedGameTime.TotalSeconds);
                }
                // Lists are walked from the end, so an entry that removes itself from its list
                // during its own Update does not make the loop skip the next one.
                for (int i = Enemies.Count - 1; i >= 0; i--)
                    Enemies[i].Update(gameTime);
                for (int i = Towers.Count - 1; i >= 0; i--)
                    Towers[i].Update(gameTime);
                for (int i = Bullets.Count - 1; i >= 0; i--)
                    Bullets[i].Update(gameTime);
                // Cleared before players update so only a player that sets it this frame moves the
                // countdown.
                TowerCursorOffset = 0;
                if (!G.DisableInput)
                    for (int i = Players.Count - 1; i >= 0; i--)
                        Players[i].Update(gameTime);
                #region Cursor offset for tower
                if (TowerCursorOffset > 0)
                {
                    // Maps the cursor's height above 0.2 onto a shift of 0 to 0.22. Example:
                    // vertical size 0.5625 and offset 0.4 give 0.2/0.3625 ≈ 0.55, so about 0.121.
                    // Lerp does not clamp, so an offset between 0 and 0.2 gives a negative shift.
                    CountdownOffset = MathHelper.Lerp(0, 0.22f, 
                        (TowerCursorOffset - TowerPlayerOffsetBase) / (Trunk.Inst.GetVertSize() - TowerPlayerOffsetBase));
                }
                else
                    CountdownOffset = 0;
                #endregion

            }
            //Everything else step 2 also in whatever order
            for (int i = PropList.Count - 1; i >= 0; i--)
                PropList[i].Update(gameTime);
            for (int i = Lasers.Count - 1; i >= 0; i--)
                Lasers[i].Update(gameTime);

            //Process suicide bombs
            for (int i = Suicide.Count - 1; i >= 0; i--)
            {
                // Each suicide entry fires numberBullets bullets in an even ring from its
                // position, starting along +X.
                Vector2 bv = Vector2.UnitX;
                for (int j = 0; j < Suicide[i].numberBullets; j++)
                {
                    Vector2 bPos = Suicide[i].pos;
                    _suicideBullets[suicideBulletIndex].TowerBulletReset(Suicide[i].pos, Suicide[i].pos + bv);
                    _suicideBullets[suicideBulletIndex].MissileSmoke = AddRocketSmoke(new Vector3(bPos.X, 0.035f, bPos.Y), new Vector3(bv.X, 0, bv.Y) * _suicideBullets[suicideBulletIndex].BaseSpeed);
                    _suicideBullets[suicideBulletIndex].MissileFire = AddRocketFire(new Vector3(bPos.X, 0.06f, bPos.Y), new Vector3(bv.X, 0, bv.Y) * _suicideBullets[suicideBulletIndex].BaseSpeed);
                    suicideBulletIndex = (suicideBulletIndex + 1) % _suicideBullets.Length;
                    // Rotates by 360/n degrees per bullet; n = 4 gives directions (1,0), (0,1),
                    // (-1,0), (0,-1). With n = 0 the loop body never runs, so no division happens.
                    bv = Vector2.Transform(bv, Matrix.CreateRotationZ(MathHelper.ToRadians(360.0f / Suicide[i].numberBullets)));
                }
                // Each entry is consumed the frame it is processed, so a blast fires only once.
                Suicide.RemoveAt(i);
            }

            //Main tower win for camera
            if (GameEndingState && MainTowers.Count > 0 && towersWin)
            {
                // After a tower win the main tower keeps updating its win sequence while the rest
                // is frozen.
                MainTowers[0].UpdateTowerWin(gameTime);
            }

            //AI update
            if (!GameEndingState)
                Targeting.Update();

            // Calls the base DrawableGameComponent update at the end of each CoreUpdate, in both
            // threaded and single-threaded modes.
            base.Update(gameTime);
        }
        #endregion

        #region Input component flag, Exit()

        public void Exit()
        {
            // Shutdown order: particle thread, update worker, loader, then entities and timers.
            // Each thread is waited on only if it exists, is alive and has not already been told
            // to halt.
            Enabled = false;
            Visible = false;
            if (!Trunk.Inst.disableParticles && _PartThread != null && _PartThread.IsAlive 
                && !HaltPart)
            {
                // The flag is raised and then this thread waits for the particle loop to signal
                // that it has exited.
                HaltPart = true;
                Trunk.Inst.G.destroyParticleSystem.WaitOne();
            }
            if (!Trunk.Inst.disableThreadDraw && _DrawThread != null && _DrawThread.IsAlive
                && !HaltDraw)
            {
                // All four events are set so the worker wakes from whichever wait it is in; it
                // then sees HaltDraw and exits.
                HaltDraw = true;
                updateFrameStart.Set();
                drawFrameStart.Set();
                drawFrameEnd.Set();
                updateFrameEnd.Set();
                Trunk.Inst.G.destroyDrawSystem.WaitOne();
            }

            //wait on loador
            if (_LoadingThread != null && _LoadingThread.IsAlive)
            {
                // The loader cannot be interrupted, so Exit waits in 500 ms WaitGraphics steps
                // until it finishes.
                while(_LoadingThread.IsAlive)
                    Trunk.Inst.WaitGraphics(500);
            }

            // Enemies and towers are destroyed back to front, so each can take itself out of its
            // list safely.
            for (int i = Enemies.Count - 1; i >= 0; i--)
            {
                    Enemies[i].ExternalDestroy();
            }
            for (int i = Towers.Count - 1; i >= 0; i--)
            {
                Towers[i].Destroy();
            }

            //kill detached timers
            TimerManager.Instance.Destroy();
            // All detached timers are destroyed and input goes back to the input component for the
            // next screen.
            Trunk.Inst.G.EnableInputComponent();

        }
        #endregion

        #region Draw method and Draw helpers

        //xna draw method. Set flag for TowerFence that the view mat has changed or not
        //from the previous time it was called. Also likewise renders everything that
        //is drawn.

        /// <summary>
        /// This is the main draw method, manages all of the draw calls in the game
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // In threaded mode input is refreshed here on the main thread, before the worker is
            // released to run CoreUpdate.
            if (!Trunk.Inst.disableThreadDraw && Enabled)
            {
                InputState.Instance.Update(gameTime);
            }
            // The change flags compare with last frame's matrices so shared models can skip
            // recomputing transforms when nothing moved.
            Trunk.Inst.ViewMatChanged = false;
            Trunk.Inst.ProjMatChanged = false;

            //is view matrix different than last frame
            if (!oldView.Equals(Trunk.Inst.View))
                Trunk.Inst.ViewMatChanged = true;

            //Is projection matrix different than last frame?
            if (!oldProj.Equals(Trunk.Inst.Projection))
                Trunk.Inst.ProjMatChanged = true;

            //set the transformations equal to the old ones
            oldView = Trunk.Inst.View;
            oldProj = Trunk.Inst.Projection;

            // The alpha and height maps are rendered before the worker is released, so the melters
            // are read while the simulation is idle.
            if (!GameEndingState)
                RenderAlphaMap();

            if (!Trunk.Inst.disableThreadDraw && Enabled)
            {
                // From here the worker runs CoreUpdate in parallel with the rest of this draw.
                GlobalStartFrame(gameTime);
                //sigh - the const. obj xna interface is so stupid
                StartRenderProcessing(out gameTime);
            }

            if (!GameEndingState)
                RenderLightMap();

            // The ground is drawn after the light map so it can sample this frame's lighting
            // target.
            Trunk.Inst.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GenerateTwoDimBackground3D();
            if (Enabled)
            {
                // Animation and shared model updates feed the draw engine with this frame's
                // transforms before it draws.
                AnimationCollection.Update(gameTime, drawEngine);
            }

            TowerFence.WallModel.Update(gameTime, Trunk.Inst.View, Trunk.Inst.Projection, Trunk.Inst.ViewMatChanged, Trunk.Inst.ProjMatChanged);
            TowerBase.RocketModel.Update(gameTime, Trunk.Inst.View, Trunk.Inst.Projection, Trunk.Inst.ViewMatChanged, Trunk.Inst.ProjMatChanged);
            TowerBase.LaunchPad.Update(gameTime, Trunk.Inst.View, Trunk.Inst.Projection, Trunk.Inst.ViewMatChanged, Trunk.Inst.ProjMatChanged);
            Prop.Update(gameTime,Trunk.Inst.View, Trunk.Inst.Projection, Trunk.Inst.ViewMatChanged, Trunk.Inst.ProjMatChanged);
            if (!G.DisableInput)
                foreach (Player p in Players)
                    p.Draw(gameTime);


            // States are reset to opaque, depth-tested rendering before the draw engine, then
            // particles draw over it.
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            drawEngine.Draw((float)gameTime.ElapsedGameTime.TotalSeconds);
            emitterList.Draw();

            // HUD sprites come next; SetAlphaMask then switches the effect to the swipe technique
            // that the player circle draws use.
            DrawSprites(gameTime);
            SetAlphaMask();

            foreach (Player p in Players)
                p.CircleDraw(gameTime);
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            foreach (Player p in Players)
                p.DrawTypeDisplay();
            // During the end state the white overlay has alpha 1 − FlashTimer.Delta; only the
            // overlay draw is guarded, and End always closes the batch.
            if (GameEndingState)
                if (FlashTimer != null)
                    if (FlashTimer.Running)
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel, fullScreen, new Microsoft.Xna.Framework.Color(new Vector4(1f, 1f, 1f, 1 - FlashTimer.Delta)));
                Trunk.Inst.SpriteBatch.End();
            Camera.Update(gameTime);
            base.Draw(gameTime);

            // Hands the draw off and waits for both halves, so the next frame never starts while
            // CoreUpdate is still running.
            if (!Trunk.Inst.disableThreadDraw && Enabled)
            {
                SubmitDraw();
                GlobalSync();
            }

            // Win flags raised during the frame are handled after the sync; GameEndingState keeps
            // each ending from starting twice.
            if (!GameEndingState)
            {
                if (creepsWin)
                    CreepsWin();
                else if (towersWin)
                    TowersWin();
            }
            //Pause game if opposite team hit back from inside pause menu.
            {
                bool interrupt;
                // Pauses on an accepted request or when the window loses focus while playing (not
                // in test games); losing focus is passed on as an interrupt.
                if ((pauseSignal && acceptPause) || (!Game.IsActive && Enabled && !Trunk.Inst.G.TestGame))
                {
                    interrupt = !Game.IsActive && Enabled;
                    Pause(pausedPlayer, interrupt);
                    pauseSignal = false;
                }
                // Cleared in every case, so a request made before acceptPause turned true is
                // discarded, not queued.
                pauseSignal = false;
            }
            //this should be our exit condition for a test game
            if (G.TestGame && Enabled)
            {
                // Test result -1 means every creep died; 1 means only the main tower is left, the
                // creep count stalled for three checks, or main tower health fell below 1.
                if (Enemies.Count == 0)
                {
                    G.TestResult = -1;
                    G.Exit();
                    return;
                }
                if (Towers.Count < 2 || enemSameCount > 2 ||
                    (MainTowers.Count > 0 && MainTowers[0].Health < 1))
                {
                    G.TestResult =  1;
                    G.Exit();
                }
            }
        }

        private void SetAlphaMask()
        {
            // Prepares the effect for later swipe-mask drawing with the placement circle mask.
            AlphaEffect.CurrentTechnique = AlphaEffect.Techniques["RenderSwipe"];
            AlphaEffect.Parameters["AlphaTexture"].SetValue(PlaceCircleMask);
        }

        private void DrawSprites(GameTime gameTime)
        {
            // HUD sprites are drawn with the 2D view matrix; crepe-mode sprites are drawn here
            // only when that mode is on.
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, Trunk.Inst.View2D);
            foreach (MainTower main in MainTowers)
            {
                main.HUDDraw(gameTime);
            }
            if (Trunk.Inst.G.CrepesMode)
            {
                drawEngine.CrepeSpriteDraw();
            }
            Trunk.Inst.SpriteBatch.End();
        }

        public void GenerateTwoDimBackground3D()
        {
            // Two passes over the screen mesh: the ground texture opaque with HeightMap off, then
            // the background blended over it with HeightMap on, masked by the height map target
            // and lit by the lighting target. World scaling by 1/scaleAmount is 4/3.
            AlphaEffect.CurrentTechnique = AlphaEffect.Techniques["AlphaMapVS"];
            Trunk.Inst.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            AlphaEffect.Parameters["Texture"].SetValue(Trunk.Inst.G.BackgroundTexGroundSample);
            AlphaEffect.Parameters["LightTexture"].SetValue(Trunk.Inst.G.LightingTarget);
            AlphaEffect.Parameters["AlphaTexture"].SetValue(Trunk.Inst.G.HeightMapTarget);
            AlphaEffect.Parameters["HeightMap"].SetValue(false);
            AlphaEffect.Parameters["World"].SetValue(Microsoft.Xna.Framework.Matrix.CreateScale(1 / scaleAmount));
            AlphaEffect.Parameters["ViewProj"].SetValue(Trunk.Inst.View * Trunk.Inst.Projection);
            GraphicsDevice.SetVertexBuffer(Trunk.Inst.G.Screen);
            AlphaEffect.CurrentTechnique.Passes[0].Apply();
            Trunk.Inst.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Trunk.Inst.G.ScreenPrimitiveCount);
            GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            AlphaEffect.Parameters["HeightMap"].SetValue(true);
            AlphaEffect.Parameters["Texture"].SetValue(Trunk.Inst.G.BackgroundTexSample);
            AlphaEffect.Parameters["World"].SetValue(Microsoft.Xna.Framework.Matrix.CreateScale(1 / scaleAmount));
            AlphaEffect.Parameters["ViewProj"].SetValue(Trunk.Inst.View * Trunk.Inst.Projection);
            AlphaEffect.CurrentTechnique.Passes[0].Apply();
            Trunk.Inst.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, Trunk.Inst.G.ScreenPrimitiveCount);
        }
        public void DrawSprite3D(Texture2D tex, Vector3 position, Vector2 scale)
        {
            // Scales the unit quad in x and z, moves it to position and projects it with the
            // shared view and projection, drawn as two triangles.
            SpriteEffect.CurrentTechnique = SpriteEffect.Techniques["SpriteBatch"];

            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            SpriteEffect.Parameters["Texture"].SetValue(tex);
            GraphicsDevice.SetVertexBuffer(Sprite);
            SpriteEffect.CurrentTechnique.Passes[0].Apply();

            SpriteEffect.Parameters["MatrixTransform"].SetValue
                (Matrix.CreateScale(scale.X, 1, scale.Y) * 
                Matrix.CreateTranslation(position) * 
                Trunk.Inst.View * 
                Trunk.Inst.Projection);

            Trunk.Inst.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }

        private void RenderAlphaMap()
        {
            // Melters draw their territory additively into the alpha target, scaled by 0.75 around
            // the screen centre. With width 1280, x = 0 maps to (0 − 640)·0.75 + 640 = 160.
            Trunk.Inst.MGC.IsHeightMapDirty = false;
            GraphicsDevice.SetRenderTarget(Trunk.Inst.G.AlphaMapTarget);
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
            AlphaEffect.CurrentTechnique = AlphaEffect.Techniques["RenderAlpha"];

            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, AlphaEffect,
                Matrix.CreateTranslation(-Trunk.Inst.Width / 2f, -Trunk.Inst.Height / 2f, 0) *
                Matrix.CreateScale(scaleAmount) *
                Matrix.CreateTranslation(Trunk.Inst.Width / 2f, Trunk.Inst.Height / 2f, 0));
            foreach (SnowChanger c in Melters)
            {
                c.TerritoryDraw();
            }
            Trunk.Inst.SpriteBatch.End();
            // The result is copied into the update target and the height map target at each
            // target's own size, and the screen is restored as render target.
            GraphicsDevice.SetRenderTarget(Trunk.Inst.G.AlphaMapUpdate);
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.AlphaMapTarget,
                new Rectangle(
                    0, 0,
                    Trunk.Inst.G.AlphaMapUpdate.Width,
                    Trunk.Inst.G.AlphaMapUpdate.Height),
                    Microsoft.Xna.Framework.Color.White);
            Trunk.Inst.SpriteBatch.End();
            GraphicsDevice.SetRenderTarget(Trunk.Inst.G.HeightMapTarget);
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.AlphaMapTarget,
                new Rectangle(
                    0, 0,
                    Trunk.Inst.G.HeightMapTarget.Width,
                    Trunk.Inst.G.HeightMapTarget.Height),
                    Microsoft.Xna.Framework.Color.White);
            Trunk.Inst.SpriteBatch.End();
            GraphicsDevice.SetRenderTarget(null);
        }

        private void RenderLightMap()
        {
            // Tower lights draw alpha-blended with the same centre scaling, then laser light draws
            // non-premultiplied on top, into the lighting target that the ground pass samples.
            GraphicsDevice.SetRenderTarget(Trunk.Inst.G.LightingTarget);
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
            AlphaEffect.CurrentTechnique = AlphaEffect.Techniques["RenderAlpha"];
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, AlphaEffect,
                Matrix.CreateTranslation(-Trunk.Inst.Width / 2f, -Trunk.Inst.Height / 2f, 0) *
                Matrix.CreateScale(scaleAmount) *
                Matrix.CreateTranslation(Trunk.Inst.Width / 2f, Trunk.Inst.Height / 2f, 0));
            //We're not setting the default, because the light mask texture works
            //just fine with this anyway


            //We only have a light mask for towers for the entire game
            drawEngine.TowerLightingDraw();
            Trunk.Inst.SpriteBatch.End();
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, AlphaEffect,
                Matrix.CreateTranslation(-Trunk.Inst.Width / 2f, -Trunk.Inst.Height / 2f, 0) *
                Matrix.CreateScale(scaleAmount) *
                Matrix.CreateTranslation(Trunk.Inst.Width / 2f, Trunk.Inst.Height / 2f, 0));
            drawEngine.LaserLightingDraw();

            Trunk.Inst.SpriteBatch.End();
            GraphicsDevice.SetRenderTarget(null);
        }
        #endregion
        #region Pausing and menu stuff


        public void PauseSignal(PlayerIndex pi)
        {
            // Only records the request and the player who asked; Draw decides whether to pause at
            // the end of the frame.
            pauseSignal = true;
            pausedPlayer = pi;
        }

        //Pause and move to the pause menu component
        public void Pause(PlayerIndex pi)
        {
            bool interrupt = false;
            Pause(pi, interrupt);   
        }

        public void Pause(PlayerIndex pi, bool interrupt)
        {
            //pause music
            AudioCategory cat = Trunk.Inst.G.SoundLibrary.AudioEngine.GetCategory("Music");
            // Pause halts music and effects audio, all managed timers and the particle clock
            // (through Paused), then fades to the pause menu and gives input back to the input
            // component.
            cat.Pause();
            cat = Trunk.Inst.G.SoundLibrary.AudioEngine.GetCategory("Sfx");
            cat.Pause();
            TimerManager.Instance.Pause();
            Paused = true;
            Game.Components.Add(new ComponentTransition(Game, this, new PauseComponent(Game, pi, interrupt), 0f, 0.3f, true, false, true));
            G.EnableInputComponent();
        }

      

        //Upause and resume the game
        public void UnPauseAndContinue()
        {
            // Reverses Pause and re-enables this component, then takes input away from the input
            // component again for gameplay.
            pauseSignal = false;
            Paused = false;
            Enabled = true;
            TimerManager.Instance.UnPause();
            AudioCategory cat = Trunk.Inst.G.SoundLibrary.AudioEngine.GetCategory("Music");
            cat.Resume();
            cat = Trunk.Inst.G.SoundLibrary.AudioEngine.GetCategory("Sfx");
            {
                cat.Resume();
            }
            G.DisableInputComponent();
        }

        /// <summary>
        /// Unpause and move to the team select component
        /// </summary>
        public void UnPauseAndTeamSelect()
        {
            // Resumes the clocks and audio, then transitions to team select, handing over the
            // current template so teams carry over.
            Paused = false;
            TimerManager.Instance.UnPause();
            AudioCategory cat = Trunk.Inst.G.SoundLibrary.AudioEngine.GetCategory("Music");
            cat.Resume();
            cat = Trunk.Inst.G.SoundLibrary.AudioEngine.GetCategory("Sfx");
            cat.Resume();
            Game.Components.Add(new ComponentTransition(
                Game,
                this,
                new TeamSelectComponent(G, _template),
                .6f, .6f));
        }

        //Unpause and go back to main menu
        public void UnPauseAndMainMenu()
        {
            // Same resume steps as team select, but the transition goes to the main menu.
            Paused = false;
            TimerManager.Instance.UnPause();
            AudioCategory cat = Trunk.Inst.G.SoundLibrary.AudioEngine.GetCategory("Music");
            cat.Resume();
            cat = Trunk.Inst.G.SoundLibrary.AudioEngine.GetCategory("Sfx");
            cat.Resume();
            Game.Components.Add(new ComponentTransition(
                Game, 
                this, 
                new MainMenuGameComponent(G),
                .6f, .6f));
        }

        #endregion

        #region End state
        //Make everything die
        public void DeathToCreeps()
        {
            // Walked from the end so creeps that drop out of the list on Death do not shift the
            // ones still to be visited.
            for (int i = Enemies.Count - 1; i >= 0; i--)
            {
                Enemies[i].Death();
            }

        }

        //Make towers die
        private void ExplodeTowers()
        {
            // Walked from the end for the same reason, in case Explode removes a tower from the
            // list.
            for (int i = Towers.Count - 1; i >= 0; i--)
            {
                Towers[i].Explode();
            }

        }
        #endregion
    }
}
