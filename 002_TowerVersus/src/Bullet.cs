/*
 * Pooled projectiles for enemies and towers, each backed by a Farseer circle body and a
 * draw-engine instruction. The factory methods build a bullet, set its collision filter and hit
 * handler, and, except for GetTowerBullet, leave it out of play. A reset call then enables the
 * body, aims it and registers its drawing. Each frame Update counts down the bullet's lifetime,
 * and the collision handlers deal damage once and mark it dying. Destroy then takes it out of
 * play: it parks the body for reuse while an owner lives or it is a revenge bullet, and otherwise
 * removes the body from the physics world.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using TowerVersus.Particles;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using TowerVersus.DrawThread;
using TowerCore;

namespace TowerVersus
{
    public class Bullet
    {
        /// <summary>
        /// Marks the bullet for removal: the next Update calls Destroy. It also stops a second
        /// contact from dealing damage again.
        /// </summary>
        bool dying;
        public float damagePower;
        public float BaseSpeed { get { return baseSpeed; } }
        /// <summary>
        /// Flight time in seconds, which each reset copies back into timeRemain.
        /// </summary>
        readonly float maxTimeRemain;
        protected readonly float baseSpeed;
        float timeRemain;
        readonly float sizeMod;
        /// <summary>
        /// True while the body is enabled and the bullet is in the game's Bullets list. The
        /// constructor starts it true, so AddToWorld only registers bullets that Destroy or
        /// MakeTowerBullet have already taken out.
        /// </summary>
        bool inWorld;
        /// <summary>
        /// Set once FullDestroy has removed the body, so the body is never removed twice.
        /// </summary>
        bool removing;
        /// <summary>
        /// A revenge bullet keeps its parked body in Destroy even when both owners are gone.
        /// </summary>
        public bool revengeBullet;
        private RocketSmokeEmitter missileSmoke;
        public RocketSmokeEmitter MissileSmoke { get { return missileSmoke; } set { missileSmoke = value; } }
        private RocketFireEmitter missileFire;
        public RocketFireEmitter MissileFire { get { return missileFire; } set { missileFire = value; } }
        private Tower towerSrc;
        private DrawInstruction toDraw;


        public Body PhysBody { get; set; }
        public static Model BulletModel { get; set; }
        public static Texture2D bulletTex;

        public Vector2 TruePosition { get { return Trunk.GetTruePosition(PhysBody.Position); } }

        public static float bulletSize = 0.005f;
        /// <summary>
        /// Converts bulletSize into a scale relative to the texture width; ResetBullet uses it as
        /// the 2D sprite scale.
        /// </summary>
        public static float TrueSize { get { return Trunk.GetTrueSize(Bullet.bulletSize, Bullet.bulletTex.Width); } }

        /// <summary>
        /// Clears only the dying flag; it neither re-enables the body nor re-registers the bullet.
        /// </summary>
        public void Revive()
        {
            dying = false;
        }

        public bool Active
        {
            get { return inWorld; }
        }

        public Enemy EnemySource { get; set; }

        public Tower TowerSource { get { return towerSrc; } set { towerSrc = value; } }

        protected Bullet(float damage, float speed, float range, float _sizeMod)
        {
            damagePower = damage;
            baseSpeed = speed;
            sizeMod = _sizeMod;
            // For example, range 1.5 and speed 3 give 0.5 s, which at constant speed covers
            // exactly the range.
            maxTimeRemain = range / speed;
            // Radius bulletSize*sizeMod with density 1/sizeMod² keeps the mass the same for any
            // size: sizeMod 2 gives radius 0.01 and density 0.25, and 0.25·π·0.01² equals
            // 1·π·0.005². The body starts at (0, 2), the same point where Destroy parks inactive
            // bullets.
            PhysBody = BodyFactory.CreateCircle(Trunk.Inst.PhysWorld, bulletSize * _sizeMod, 1f / (_sizeMod * _sizeMod), new Vector2(0, 2f));
            PhysBody.BodyType = BodyType.Dynamic;
            PhysBody.FixedRotation = true;
            PhysBody.UserData = this;
            PhysBody.IsBullet = true;
            PhysBody.FixtureList[0].Restitution = 0f;
            inWorld = true;

            // The model is shared and scaled in place, so only the first bullet built loads it.
            if (BulletModel == null)
            {
                LoadBulletModel();
            }
        }

        /// <summary>
        /// Puts the bullet in play at start, moving toward target at BaseSpeed. Only the direction
        /// of target minus start matters, and the two points must differ for Normalize to yield a
        /// direction.
        /// </summary>
        public void ResetBullet(Vector2 start, Vector2 target)
        {
            Vector2 vel = Vector2.Normalize(target - start)*BaseSpeed;
            timeRemain = maxTimeRemain;
            // AddToWorld comes first to enable the body and clear dying. ResetDynamics then drops
            // any velocity left from the last flight before the new velocity and position are set.
            AddToWorld();
            PhysBody.ResetDynamics();
            PhysBody.LinearVelocity = vel;
            PhysBody.Position = start;

            // Keeps the old draw index. Destroy sets it to 0, so a returning bullet registers a
            // new instruction, while one already registered sends a change.
            toDraw = new DrawInstruction(toDraw.index, DrawType.Bullet, start, 0f, Color.White);
            // Drawn 0.035 above the ground; the physics Y maps to world Z.
            toDraw.drawPosition = new Vector3(start.X, 0.035f, start.Y);
            // The 3D model is already scaled to bulletSize by LoadBulletModel, so only sizeMod is
            // applied. The 2D sprite needs the texture-relative TrueSize as well.
            toDraw.scale = Trunk.Inst.G.Draw2D ? TrueSize * sizeMod : sizeMod;
            if (toDraw.index > 0)
                Trunk.Inst.MGC.drawEngine.AddChangeInstruction(toDraw);
            else
                toDraw.index = Trunk.Inst.MGC.drawEngine.AddInstruction(toDraw);
        }

        public static void LoadBulletModel()
        {
            BulletModel = Trunk.Inst.Content.Load<Model>("Models/Test_bullet");
            MainGameComponent.EnableDefaultLighting(BulletModel);

            // The model's Tag must hold a BoundingBox, or this cast fails.
            BoundingBox bBox = (BoundingBox)BulletModel.Tag;

            // Scales the model so its half-width in X equals bulletSize: a model 2 units wide gets
            // 0.005 / 1 = 0.005.
            float scale = (Bullet.bulletSize/((bBox.Max.X-bBox.Min.X)/2));

            // Baked into the root bone so every draw carries it; DrawItem adds only the per-bullet
            // scale.
            BulletModel.Bones[0].Transform = BulletModel.Bones[0].Transform * Matrix.CreateScale(scale);
        }

        public static Bullet MakeEnemyBullet(float damage, float speed, float range, float sizeMod, Enemy src)
        {
            Bullet bullet = new Bullet(damage, speed, range, sizeMod);
            // Group 2 and category Cat4 mark an enemy bullet. It hits tower and obstacle fixtures
            // plus Cat18 and Cat30.
            bullet.PhysBody.FixtureList[0].CollisionGroup = 2;
            bullet.PhysBody.FixtureList[0].CollisionCategories = Category.Cat4;
            bullet.PhysBody.FixtureList[0].CollidesWith = (Category)(TowerCore.PhysicsManager.Categories.TowerNorm | TowerCore.PhysicsManager.Categories.TowerPoor | TowerCore.PhysicsManager.Categories.Obs) | Category.Cat18 | Category.Cat30;

            // Bullets from bombers pass over obstacles because the Obs bit is cleared.
            if (src.Template.BasicBehavior == TowerCore.EnemyBasicBehavior.Bomber)
                bullet.PhysBody.FixtureList[0].CollidesWith &= ~(Category)TowerCore.PhysicsManager.Categories.Obs;

            bullet.PhysBody.FixtureList[0].OnCollision += new OnCollisionEventHandler(bullet.TowerCollHandler);
            bullet.EnemySource = src;
            // Takes the new bullet out of play at once. While src is alive the body is only
            // parked, ready for EnemyBulletReset.
            bullet.Destroy();
            return bullet;
        }

        public void EnemyBulletReset(Vector2 start, Vector2 target)
        {
            ResetBullet(start, target);
        }

        public static Bullet MakeTowerBullet(float damage, float speed, float range, float sizeMod, Tower src)
        {
            Bullet bullet = GetTowerBullet(damage, speed, range, sizeMod, src);
            // Sets the out-of-play state directly instead of calling Destroy. The constructor has
            // already placed the body at the parking point.
            bullet.inWorld = false;
            bullet.dying = true;
            bullet.PhysBody.Enabled = false;

            return bullet;
        }

        /// <summary>
        /// Builds a creep-hitting bullet owned by src: group 1, category Cat17, colliding with
        /// Creep and Cat30.
        /// </summary>
        public static Bullet GetTowerBullet(float damage, float speed, float range, float sizeMod, Tower src)
        {
            Bullet bullet = new Bullet(damage, speed, range, sizeMod);
            bullet.PhysBody.FixtureList[0].CollisionGroup = 1;
            bullet.PhysBody.FixtureList[0].CollisionCategories = Category.Cat17;
            bullet.PhysBody.FixtureList[0].CollidesWith = (Category)(TowerCore.PhysicsManager.Categories.Creep) | Category.Cat30;
            bullet.PhysBody.FixtureList[0].OnCollision += new OnCollisionEventHandler(bullet.CreepCollHandler);
            bullet.towerSrc = src;

            return bullet;
        }

        public void TowerBulletReset(Vector2 start, Vector2 target)
        {
            ResetBullet(start, target);
        }

        /// <summary>
        /// Five tower bullets at double size, to be aimed as a fan by SpreadshotBulletReset.
        /// </summary>
        public static Bullet[] MakeSpreadshotBullet(float damage, float speed, float range, Tower src)
        {
            Bullet[] bullets = new Bullet[5];

            for (int a = 0; a < bullets.Length; a++)
                bullets[a] = MakeTowerBullet(damage, speed, range, 2, src);

            return bullets;
        }

        public static void SpreadshotBulletReset(ref Bullet[] bullets, Vector2 start, Vector2 target)
        {
            // The fan's half-angle shrinks from 45° for a target at the tower to 5° at the range
            // of bullets[0]'s tower, which must be set. At half range it is 25°.
            float maxAngle = MathHelper.ToRadians(MathHelper.Lerp(45, 5,
                Vector2.Distance(start, target) / bullets[0].towerSrc.Template.Range));
            float minAngle = 0 - maxAngle;

            Vector2 normVec = Vector2.Normalize(target - start);

            for (int a = 0; a < bullets.Length; a++)
            {
                // Bullet a turns by −max + a·max/2, so the five span −max, −max/2, 0, max/2 and
                // max; with 25° that gives −25, −12.5, 0, 12.5 and 25. The rotated unit vector
                // works as a target offset because ResetBullet keeps only the direction.
                Vector2 newTarget = Vector2.Transform(normVec, Matrix.CreateRotationZ(minAngle + (a * (maxAngle / 2.0f))));
                bullets[a].TowerBulletReset(start, start + newTarget);
                // Smoke at height 0.035 and fire at 0.060 move with the bullet: their velocity is
                // its direction laid in the XZ plane times BaseSpeed. Destroy releases both.
                bullets[a].MissileSmoke =
                    Trunk.Inst.MGC.AddRocketSmoke(new Vector3(start.X, 0.035f, start.Y),
                    new Vector3(newTarget.X, 0, newTarget.Y) * bullets[a].BaseSpeed);
                bullets[a].MissileFire =
                   Trunk.Inst.MGC.AddRocketFire(new Vector3(start.X, 0.060f, start.Y),
                   new Vector3(newTarget.X, 0, newTarget.Y) * bullets[a].BaseSpeed);
        }
        }

        /// <summary>
        /// Only the first contact counts. It deals damage, credited to EnemySource, when the other
        /// fixture has a TowerNorm or TowerPoor bit; any other fixture just ends the bullet.
        /// Returning false makes Farseer skip the contact response, so nothing is pushed, and
        /// removal waits for the next Update.
        /// </summary>
        public bool TowerCollHandler(Fixture from, Fixture to, FarseerPhysics.Dynamics.Contacts.Contact contactType)
        {
            if (!dying)
            {
                if ((to.CollisionCategories & (Category)(PhysicsManager.Categories.TowerNorm | PhysicsManager.Categories.TowerPoor)) != 0)
                    ((TowerBase)to.Body.UserData).TakeDamage(damagePower, EnemySource);
                dying = true;
           }
           return false;
        }

        public bool CreepCollHandler(Fixture from, Fixture to, FarseerPhysics.Dynamics.Contacts.Contact contactType)
        {
            if (!dying)
            {
                // This is an exact match, so a fixture with Creep plus other category bits takes
                // no damage, though it still stops the bullet.
                if ((to.CollisionCategories) == (Category)(PhysicsManager.Categories.Creep))
                    ((Enemy)to.Body.UserData).TakeDamage(damagePower, towerSrc);
                dying = true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing for a bullet already in the world.
        /// </summary>
        void AddToWorld()
        {
            if (!inWorld)
            {
                PhysBody.Enabled = true;
                Trunk.Inst.MGC.Bullets.Add(this);
                inWorld = true;
                dying = false;
            }
        }

        void Destroy()
        {
            if (inWorld)
            {
                // The body is kept while something can still fire it: a living enemy source, a
                // tower that is not dead, or the revenge flag. Otherwise the body goes for good.
                if ((EnemySource == null || !EnemySource.Alive)
                    && (towerSrc == null || towerSrc.Dead)
                    && !revengeBullet)
                {
                    FullDestroy();
                }
                else
                {
                    PhysBody.Enabled = false;
                    // Parked at the point where the constructor places new bodies.
                    PhysBody.Position = new Vector2(0, 2f);
                }

                // Both paths leave the update list and the draw engine. A zero index makes the
                // next ResetBullet add a fresh instruction.
                Trunk.Inst.MGC.Bullets.Remove(this);
                Trunk.Inst.MGC.drawEngine.RemoveInstruction(toDraw.index);
                toDraw.index = 0;
                inWorld = false;
                dying = true;

                // The emitters are queued for removal rather than dropped at once.
                if (MissileSmoke != null)
                {
                    Trunk.Inst.MGC.emitterList.QueueRemove(MissileSmoke);
                    MissileSmoke = null;
                }
                if (MissileFire != null)
                {
                    Trunk.Inst.MGC.emitterList.QueueRemove(MissileFire);
                    MissileFire = null;
                }
            }
        }

        /// <summary>
        /// Permanent removal: once the body leaves the physics world, the bullet cannot be reset.
        /// </summary>
        public void FullDestroy()
        {
            if (!removing)
            {
                Trunk.Inst.PhysWorld.RemoveBody(PhysBody);

                if (MissileSmoke != null)
                {
                    Trunk.Inst.MGC.emitterList.QueueRemove(MissileSmoke);
                    MissileSmoke = null;
                }
                if (MissileFire != null)
                {
                    Trunk.Inst.MGC.emitterList.QueueRemove(MissileFire);
                    MissileFire = null;
                }
                removing = true;
            }
        }

        public void Update(GameTime gametime)
        {
            if (!dying)
            {
                // Counts down in seconds of game time.
                timeRemain -= (float)gametime.ElapsedGameTime.TotalSeconds;
                if (timeRemain < 0)
                {
                    dying = true;
                    // Destroy runs right away when the lifetime runs out.
                    Destroy();
                }
                toDraw.position = PhysBody.Position;
                toDraw.drawPosition = new Vector3(toDraw.position.X, toDraw.drawPosition.Y, toDraw.position.Y);
                Trunk.Inst.MGC.drawEngine.AddChangeInstruction(toDraw);
            }
            else
            {
                // Bullets marked dying by a hit are taken out here. Destroy does nothing once
                // inWorld is false.
                Destroy();
            }
        }

        /// <summary>
        /// Static draw-engine callback that uses only the instruction. In 2D it draws the sprite
        /// centred on its texture at the given scale; in 3D it scales the shared model, then moves
        /// it to drawPosition.
        /// </summary>
        public static void DrawItem(DrawInstruction toDraw)
        {
            if (Trunk.Inst.G.Draw2D)
            {
                Trunk.Inst.SpriteBatch.Draw(
                    Bullet.bulletTex,
                    Trunk.GetTruePosition2D(toDraw.position),
                    null, Color.White, 0.0f,
                    new Vector2(Bullet.bulletTex.Width, Bullet.bulletTex.Height) / 2,
                    toDraw.scale,
                    SpriteEffects.None, 0f);
            }
            else
            {
                Matrix scaleM = Matrix.CreateScale(toDraw.scale) * Matrix.CreateTranslation(toDraw.drawPosition);
                Bullet.BulletModel.Draw(scaleM, Trunk.Inst.View, Trunk.Inst.Projection);
            }
        }

    }
}
