/*
 * Models a defended tower as a static circular physics body with render sizing, a smoke emitter
 * and a damage-to-removal lifecycle. The constructor builds the body, sizes the tower from a 3D
 * model's bounding box and places a disabled smoke emitter near its top. TakeDamage lowers Health,
 * turns smoke on below half of MaxHealth and calls Death once Health reaches zero. Death starts a
 * repeating explosion timer and a one-shot timer whose expiry stops the explosions and calls
 * Destroy. Destroy removes the body, smoke and tower from the world and starts a snowing
 * SnowChanger in Melter's place. Explode plays the same explosion burst without removing the
 * tower.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using TowerVersus.AI;
using TowerVersus;
using TowerVersus.Effects;

namespace TowerVersus
{
    public class TowerBase
    {
        public static Texture2D launchTex;
        /// <summary>
        /// Starts empty with room for eight entries; nothing in this class adds to it.
        /// </summary>
        public List<AStarCoord> blockedNodes;
        /// <summary>
        /// Set at the end of Death and checked by TakeDamage, so Death runs only once however much
        /// more damage arrives.
        /// </summary>
        protected bool dying;
        /// <summary>
        /// Null until Death creates it; Destroy stops it if running and clears it.
        /// </summary>
        public Timer _DeathTimer;
        /// <summary>
        /// Half the Z extent of the chosen model's bounds, used as the divisor in TrueSize3D, so it
        /// must be set before TrueSize3D is read.
        /// </summary>
        public float towerWidth;
        public float vertOffset;
        public Color tintColor;
        /// <summary>
        /// The model's Y extent scaled by TrueSize3D, giving the tower's height at its render
        /// radius.
        /// </summary>
        public float towerOrigHeight;

        public Body PhysBody
        {
            get;
            set;
        }
        public virtual Texture2D RenderSprite
        {
            get;
            set;
        }

        public static ModelDetails RocketModel
        {
            get;
            set;
        }
        public static ModelDetails LaunchPad
        {
            get;
            set;
        }
        /// <summary>
        /// Read from the physics body, so it needs PhysBody to be assigned.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return PhysBody.Position;
            }
        }

        public float Radius
        {
            get;
            set;
        }

        public float Health
        {
            get;
            set;
        }

        public Timer SplodeTimer
        {
            get;set;
        }
        public bool destroyed
        {
            get;
            set;
        }
        public bool Dead
        {
            get { return dying; }
        }
        public virtual float MaxHealth
        {
            get;
            set;
        }

        public Vector2 TruePosition
        {
            get
            {
                return Trunk.GetTruePosition(Position);
            }
        }

        /// <summary>
        /// Model-to-world scale: with Radius 2 and towerWidth 0.5 it is 4, so a model 3 units tall
        /// gives towerOrigHeight 12.
        /// </summary>
        public float TrueSize3D
        {
            get
            {
                return Radius / towerWidth;
            }
        }

        public float ProjToScreen
        {
            get
            {
                return Radius * Trunk.Inst.Width;
            }
        }
        public Particles.SmokeEmitter Smoke
        {
            get;
            set;
        }
        /// <summary>
        /// Destroy reads Melter.Radius without a null check, so Melter must be assigned before
        /// Destroy runs.
        /// </summary>
        public SnowChanger Melter
        {
            get;
            protected set;
        }
        /// <summary>
        /// radius sets the render size and TrueSize3D scale, while physRadius sets only the
        /// collision circle.
        /// </summary>
        public TowerBase(float radius, float physRadius, Vector2 _pos)
        {
            Radius = radius;
            this.PhysBody = GetTowerBody(physRadius);
            // GetTowerBody creates one circle fixture, so index 0 is that fixture; it is placed in
            // category 15 and collides only with categories 2, 4 and 31.
            PhysBody.FixtureList[0].CollisionGroup = 1;
            PhysBody.FixtureList[0].CollisionCategories = Category.Cat15;
            PhysBody.FixtureList[0].CollidesWith = Category.Cat2 | Category.Cat4 | Category.Cat31;
            PhysBody.FixedRotation = true;
            PhysBody.BodyType = BodyType.Static;
            PhysBody.Position = _pos;
            this.blockedNodes = new List<AStarCoord>(8);

            // The static rocket and launch pad models load on the first MainTower built; this must
            // happen before LaunchPad.Bounds is read below.
            if (RocketModel == null && (this is MainTower))
            {
                LoadMainTowerModel();
                CountdownTimer.LoadContent();
            }
            vertOffset = 0f;
            this.tintColor = Color.White;
            BoundingBox box;
            if (this is MainTower)
            {
                box = LaunchPad.Bounds;
            }
            else
            {
                box = Trunk.Inst.MGC.AnimationCollection.models[Trunk.Inst.MGC.AnimationCollection.Zones[(int)Zones.TowerDead].index].Bounds;
            }
            // towerWidth is set before towerOrigHeight because TrueSize3D divides by it.
            this.towerWidth = (box.Max.Z - box.Min.Z) / 2f;
            this.towerOrigHeight = (box.Max.Y - box.Min.Y) * TrueSize3D;

            // The 2D physics Y becomes the world Z, and the emitter sits at nine tenths of the
            // tower's height; one zero-time Update runs before it is disabled until damage or
            // Explode turns it on.
            Smoke = Trunk.Inst.MGC.AddSmoke(new Vector3(Position.X, 0.9f*towerOrigHeight, Position.Y));
            Smoke.Update(0f);
            Smoke.Enabled = false;
        }

        public TowerBase(float radius, float physRadius, Texture2D renderSprite, Vector2 _pos)
            : this(radius, physRadius, _pos)
        {
            this.RenderSprite = renderSprite;
        }
        /// <summary>
        /// For main tower only.
        /// </summary>
        public static void LoadMainTowerModel()
        {
            // Both models get white diffuse and specular light on every effect of every skin; only
            // the third direction vector passed to SetLightingAngles differs between the rocket
            // and the launch pad.
            launchTex = Trunk.Inst.Content.Load<Texture2D>("ExtraUnit");
            RocketModel = new ModelDetails("Models/Towers/Rocket", "Models/Towers/RocketNormal", MainTower.basicSize / 4f, "", false, true, 35f);
            for (int i = 0; i < RocketModel.SkinEffect.Length; i++)
            {
                foreach (IEffectNormal effect in (RocketModel.SkinEffect[i])) //Set default color to all white.
                {
                    effect.DirectionalLight0.DiffuseColor = new Vector3(1f, 1f, 1f);
                    effect.DirectionalLight0.SpecularColor = new Vector3(1f, 1f, 1f);
                    effect.SetLightingAngles(effect.DirectionalLight0, effect.DirectionalLight1, effect.DirectionalLight2, Vector3.Zero, new Vector3(0.5f, .5f, .5f), new Vector3(-.5f, 0.5f, 0f), false);
                }
            }

            LaunchPad = new ModelDetails("Models/Towers/LaunchPad", "Models/Towers/LaunchPadTex", "Models/Towers/LaunchPadNormal", MainTower.basicSize * .65f, "", false, false, 20f);
            for (int j = 0; j < LaunchPad.SkinEffect.Length; j++)
            {
                foreach (IEffectNormal effect in (LaunchPad.SkinEffect[j])) //Set default color to all white.
                {
                    effect.DirectionalLight0.DiffuseColor = new Vector3(1f, 1f, 1f);
                    effect.DirectionalLight0.SpecularColor = new Vector3(1f, 1f, 1f);
                    effect.SetLightingAngles(effect.DirectionalLight0, effect.DirectionalLight1, effect.DirectionalLight2, Vector3.Zero, new Vector3(0.5f, .5f, .5f), new Vector3(0f, 0.5f, 0f), false);
                }
            }
        }

        /// <summary>
        /// A static circle of density 1 whose UserData is this tower, so any code holding the body
        /// can reach the tower.
        /// </summary>
        public Body GetTowerBody(float radius)
        {
            Body body = BodyFactory.CreateCircle(Trunk.Inst.PhysWorld, radius, 1);
            body.BodyType = BodyType.Static;
            body.UserData = this;
            return body;
        }

        /// <summary>
        /// Health may go below zero. With MaxHealth 100, a hit of 60 leaves 40 and turns smoke on;
        /// a later hit of 50 leaves -10 and calls Death, then SpawnMore if a source enemy was
        /// given.
        /// </summary>
        public virtual void TakeDamage(float amt, Enemy source)
        {
            this.Health -= amt;
            if (this.Health <= 0f && !dying)
            {
                Death();
                if (source != null)
                {
                    source.SpawnMore(this);
                }
            }
            else if ((this.Health < (this.MaxHealth / 2f)) && !Smoke.Enabled && !Trunk.Inst.disableParticles)
            {
                Smoke.Enabled = true;
            }
        }

        /// <summary>
        /// The looping 100 ms timer adds an explosion each tick, about fifteen in all, until the
        /// 1500 ms timer stops it and calls Destroy.
        /// </summary>
        public virtual void Death()
        {
            Trunk.Inst.MGC.AddBigExplosion(new Vector3(Position.X, .1f, Position.Y));
            this._DeathTimer = new Timer();
            this._DeathTimer.MillisecondsUntilExpire = 1500f;
            this._DeathTimer.Loop = false;
            this._DeathTimer.ExpiredEvent += new TimerExpiredHandler(this.t_ExpiredEvent);
            this._DeathTimer.Start();

            this.SplodeTimer = new Timer();
            this.SplodeTimer.Loop = true;
            this.SplodeTimer.MillisecondsUntilExpire = 100f;
            this.SplodeTimer.ExpiredEvent += new TimerExpiredHandler(this.SplodeTimer_ExpiredEvent);
            this.SplodeTimer.Start();
            dying = true;
        }

        /// <summary>
        /// Unlike Death, the 1500 ms timer here is held only in a local and leaves dying and
        /// destroyed unchanged; on expiry it turns smoke on and stops the burst.
        /// </summary>
        public void Explode()
        {
            // A new SplodeTimer replaces any earlier one without stopping it first.
            Timer t = null;
            Trunk.Inst.MGC.AddBigExplosion(new Vector3(Position.X, .1f, Position.Y));
            t = new Timer();
            t.MillisecondsUntilExpire = 1500f;
            t.Loop = false;
            t.ExpiredEvent += new TimerExpiredHandler(this.smokeTimer_ExpiredEvent);
            t.Start();

            this.SplodeTimer = new Timer();
            this.SplodeTimer.Loop = true;
            this.SplodeTimer.MillisecondsUntilExpire = 100f;
            this.SplodeTimer.ExpiredEvent += new TimerExpiredHandler(this.SplodeTimer_ExpiredEvent);
            this.SplodeTimer.Start();
        }

        private void SplodeTimer_ExpiredEvent(Timer timer)
        {
            Trunk.Inst.MGC.AddBigExplosion(new Vector3(Position.X, .1f, Position.Y));
        }
        private void smokeTimer_ExpiredEvent(Timer timer)
        {
            if (this.Smoke != null)
            {
                this.Smoke.Enabled = true;
            }
            if (this.SplodeTimer != null)
            {
                this.SplodeTimer.Stop();
            }
        }
        /// <summary>
        /// Stops the burst before Destroy so no explosion fires at a removed tower's position.
        /// </summary>
        private void t_ExpiredEvent(Timer timer)
        {
            if (this.SplodeTimer != null)
            {
                this.SplodeTimer.Stop();
            }
            Destroy();
        }
        /// <summary>
        /// Guarded by destroyed, so later calls, such as the death timer firing after an earlier
        /// Destroy, do nothing.
        /// </summary>
        public virtual void Destroy()
        {
            if (!destroyed)
            {
                Trunk.Inst.MGC.emitterList.QueueRemove(Smoke);
                Trunk.Inst.PhysWorld.RemoveBody(this.PhysBody);
                Trunk.Inst.MGC.Towers.Remove(this);

                if (this.SplodeTimer != null)
                    if (this.SplodeTimer.Running)
                    {
                        this.SplodeTimer.Stop();
                    }
                this.SplodeTimer = null;
                if (this._DeathTimer != null)
                {
                    if (this._DeathTimer.Running)
                    {
                        this._DeathTimer.Stop();
                    }
                }
                this._DeathTimer = null;
                // The radius is read before the old changer is destroyed so the snowing
                // replacement covers the same area; the started replacement is not kept
                // afterwards.
                float rad = Melter.Radius;
                Melter.Destroy();
                Melter = new SnowChanger(Position, ChangeMethod.Snowing, rad, 3000f);
                Melter.Start();
                Melter = null;
                destroyed = true;
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it for per-frame behaviour.
        /// </summary>
        public virtual void Update(GameTime gametime)
        {

        }
        protected virtual float GetFacingAngle
        {
            get
            {
                // Always zero here; subclasses can override it to supply a facing angle.
                return 0;
            }
        }
    }
}
