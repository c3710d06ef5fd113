using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Graphics;
using TowerCore;
using TowerCore.Runtime;
using TowerVersus.DrawThread;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Collision;
using TowerVersus.AI;
using TowerVersus.Particles;

namespace TowerVersus
{
    /// <summary>
    /// Enemy is a class that builds off of the EnemyBasis class from TowerCore.  The EnemyBasis is used to store the runtime values of an enemy from where they are generated to where they will be used.
    /// The Enemy holds the AI, physicsbody, etc.  These are managed by the overall class StandardGameController, which is what holds, draws, and runs all of the enemies.  All of the enemies are stored in the
    /// Enemies List in Standard Game Controller.
    /// There is also a subsidiary class, SuicideInfo, which is used to store how many bullets to spawn, how much damage the child bullets should do, and a position.
    /// </summary>

    public class Enemy
    {
        /// <summary>
        /// Velocity is measured in units of Speed * speedMult, so a Velocity of length 1 means the
        /// body moves at Speed * 0.05. For Speed 4 that is 0.2.
        /// </summary>
        public static float speedMult = 0.05f;
        /// <summary>
        /// Shared scale for the physics radius (times template Radius), the quad-tree box half-size
        /// and the draw scale.
        /// </summary>
        public static float basicSize = 0.03f;

        /// <summary>
        /// Template values are scaled into game units: Range times 0.06, Health times 0.1, and
        /// bullet damage Attack times 0.111.
        /// </summary>
        public static float basicCost = 0.1f;
        public static float rangeMult = 0.06f;
        public static float attackMult = 0.111f;
        public static float healthMult = 0.1f;

        /// <summary>
        /// Height above the ground plane at which the model is drawn: spyOffset for template index
        /// 3, enemyOffset for all others.
        /// </summary>
        public static float spyOffset = 0.03f;
        public static float enemyOffset = 0.01f;

        /// <summary>
        /// This is a draw instruction used to draw the enemy's current state in the 3D space.
        /// </summary>
        DrawInstruction toDraw;

        Element<Enemy> _enemyNode;
        /// <summary>
        /// Each unit has a node that is stored its QuadTree in the MGC.
        /// </summary>
        public Element<Enemy> GenerateEnemyNode()
        {
            // GetAABB reads Position from the physics body, so the body must already exist.
            _enemyNode = new Element<Enemy>(this, GetAABB());
            return _enemyNode;
        }

        //Tells you the concrete level for the enemy.
        public int Level { get; set; }

        /// <summary>
        /// Tells you the integer attack power of this unit at your level.
        /// </summary>
        public int Attack { get; set; }

        /// <summary>
        /// Tells you the current speed of this unit.
        /// </summary>
        public float Speed { get; set; }

        /// <summary>
        /// The range from which the tank can attack towers.  NOTE:  is offset from the actual tank's CENTROID
        /// and is rather from our code's listing of the tank's CENTER POINT.
        /// </summary>
        public float Range
        {
            // Recomputed from the template on each call; a template Range of 3 gives 0.18.
            get { return _template.Range * rangeMult; }
        }

        //Position in the game's abstract space. From -0.5 to 0.5 in x and y.
        /// <summary>
        /// Tells you the location of the tank in the arena.  Provides a GETTER and a SETTER
        /// </summary>
        public Vector2 Position
        {
            // Position lives on the physics body, so nothing may read or set it before
            // GetEnemyBody has run.
            get { return PhysBody.Position; }
            set { PhysBody.Position = value; }
        }

        /// <summary>
        /// Stores the enemy's current target.  NULL if it does not have one.
        /// </summary>
        public TowerBase CurTarget { get; set; }

        public Vector2 TruePosition
        { get { return Trunk.GetTruePosition(Position); } }

        private readonly int _templateIndex;
        /// <summary>
        /// Tells you the health (called from basis) but stores the actual unit's health, which can be different from the basis.
        /// </summary>
        public float Health { get; set; }

        /// <summary>
        /// Tells you the r-dimensional vector of the physBody, such that {1,0} = the tank is moving UP.
        /// </summary>
        public Vector2 Velocity
        {
            // Scaled by Speed * speedMult both ways; with Speed 4, a physics velocity of (0.1, 0)
            // reads as (0.5, 0).
            get { return _physBody.LinearVelocity / (Speed*speedMult); }
            set { _physBody.LinearVelocity = value*Speed*speedMult; }
        }
        /// <summary>
        /// Raw physics velocity, without the Speed scaling that Velocity applies.
        /// </summary>
        public Vector2 TrueVelocity
        { get{ return _physBody.LinearVelocity; } }

        /// <summary>
        /// Tells you if the tank is even able to attack right now, providing not-YET-TARGETED functionality.
        /// </summary>
        public bool CanAttack { get; set; }
        private readonly EnemyBasis _template;
        public EnemyBasis Template
        {
            get { return _template; }
        }

        private readonly Element<QTThreatNode> _threatNode;

        public static Model EnemyModel { get; set; }

        private readonly Vector2 origin;

        private Timer attackTimer;

        protected bool useMiscTarget;
        protected bool useSpeedTarget;

        protected bool finalTarget;

        protected Vector2 miscTarget;

        protected Timer smokeTimer;

        protected Timer threatUpdateTimer;

        private bool dying;
        public bool Alive { get { return !dying; } }

        public Body PhysBody
        {
            get { return _physBody; }
        }

        private Body _physBody;

        private AStarTile pathTile;

        /// <summary>
        /// Constructor for Enemy called when the enemy starts at a given place.
        /// </summary>
        /// <param name="template">The template for enemy type that we are using.</param>
        /// <param name="typeIndex">The type index relative to StandardGameController's ?EnemyType array.</param>
        /// <param name="_startPos">The place where the tank starts, in abstract game space (-0.5,+0.5) units.</param>
        public Enemy(EnemyBasis template, int typeIndex, Vector2 _startPos)
            : this(template, typeIndex, _startPos, Vector2.Zero)
        {
        }

        public Enemy(EnemyBasis template, int typeIndex, Vector2 _startPos, Vector2 vel)
        {
            _template = template;
            _templateIndex = typeIndex;
            Speed = _template.Speed;
            Attack = template.AttackPower;
            // Must come before anything touches Position, which is stored on this body.
            GetEnemyBody();
            finalTarget = false;
            if (template.BasicBehavior == EnemyBasicBehavior.Mini)
            {
                CanAttack = true;
                useMiscTarget = false;
                useSpeedTarget = true;
            }
            else
            {
                CanAttack = true;
                useMiscTarget = false;
                useSpeedTarget = false;
            }

            miscTarget = Vector2.Zero;
            Position = _startPos;
            origin = _startPos;
            Health = template.Health * healthMult;

            // GetTargetTower clears the misc target for every behavior but Swarm, so the launch
            // waypoint below must be set after this call or it would be wiped.
            SetTarget(GetTargetTower());

            if (_template.BasicBehavior != EnemyBasicBehavior.Mini)
            {
                if (vel != Vector2.Zero)
                {
                    useMiscTarget = true;
                    // With the 0.06 launch velocity from SpawnMore this puts the first waypoint
                    // 0.12 away.
                    miscTarget = Position + vel * 2;
                }
            }
            else
            {
                Vector2 v = Direction;
            }

            attackTimer = new Timer();
            attackTimer.Loop = false;
            // Minimum time between shots; ActivateAttack starts it and the handler re-enables
            // attacking.
            attackTimer.MillisecondsUntilExpire = 2000f;
            attackTimer.ExpiredEvent += new TimerExpiredHandler(attackTimer_ExpiredEvent);

            threatUpdateTimer = new Timer();
            threatUpdateTimer.Loop = true;
            // The threat node only follows the enemy once a second, so the threat tree can lag by
            // up to that long.
            threatUpdateTimer.MillisecondsUntilExpire = 1000f;
            threatUpdateTimer.ExpiredEvent += new TimerExpiredHandler(threatTimer_ExpiredEvent);
            threatUpdateTimer.Start();

            // Must follow the Attack assignment, since the bullet damage is computed from Attack.
            CreateBullet();

            toDraw = new DrawInstruction(0, DrawType.Creep, Position, GetFacingAngle, Color.White);
            toDraw.scale = basicSize;
            toDraw.typeIndex = typeIndex;
            toDraw.drawPosition = new Vector3(Position.X, 0.01f, Position.Y);
            toDraw.miscData = Trunk.Inst.MGC.AnimationCollection.GetInstance(typeIndex);
            // This index is what ExternalDestroy, the muzzle flash and the death timer use to find
            // the instruction.
            toDraw.index = Trunk.Inst.MGC.drawEngine.AddInstruction(toDraw);

            // The threat box uses the template Radius directly, not scaled by basicSize like the
            // physics body.
            _threatNode = new Element<QTThreatNode>(new QTThreatNode(Trunk.creepActiveThreats[typeIndex]), new AABB(Position, template.Radius, template.Radius));
            Trunk.Inst.MGC.ThreatQuadTree.AddNode(_threatNode);

            GenerateEnemyNode();
            Trunk.Inst.MGC.EnemyQuadTree.AddNode(_enemyNode);

            if (_templateIndex == 1)
            {
                smokeTimer = new Timer();
                smokeTimer.Loop = true;
                smokeTimer.MillisecondsUntilExpire = 850f;
                smokeTimer.ExpiredEvent += new TimerExpiredHandler(smokeTimer_ExpiredEvent);
                smokeTimer.Start();
                // Advances the fresh timer by a random part of its 850 ms period so enemies
                // created together do not puff smoke in step.
                smokeTimer.Update(new GameTime(new TimeSpan(0, 0, 0, 0, 0), new TimeSpan(0, 0, 0, 0, (int)((float)Trunk.Inst.RandomGen.NextDouble() * smokeTimer.MillisecondsUntilExpire))));
            }
        }

        /// <summary>
        /// Fixed half-size basicSize whatever the template Radius; at position (0.1, 0.2) the box
        /// runs from (0.07, 0.17) to (0.13, 0.23).
        /// </summary>
        private AABB GetAABB()
        {
            Vector2 a, offset;
            a = Position;
            offset = new Vector2(basicSize, basicSize);
            return new AABB(a - offset, a + offset);
        }

        private void smokeTimer_ExpiredEvent(Timer timer)
        {
            Trunk.Inst.MGC.AddJetpackSmoke(toDraw.drawPosition);
        }

        /// <summary>
        /// Build the physics body.
        /// </summary>
        public void GetEnemyBody()
        {
            // Density is 1 over the circle's area, so every body has mass 1 whatever its radius
            // and a given force gives the same acceleration. With Radius 1 the radius is 0.03,
            // area about 0.00283, density about 354.
            _physBody = FarseerPhysics.Factories.BodyFactory.CreateCircle(Trunk.Inst.PhysWorld,
                basicSize*(_template.Radius), (1 / (_template.Radius * _template.Radius * basicSize * basicSize * (float)Math.PI)));

            _physBody.BodyType = BodyType.Dynamic;
            _physBody.FixtureList[0].CollisionGroup = (short)collisionGroups.Units;
            _physBody.FixtureList[0].Restitution = 0f;
            _physBody.FixtureList[0].CollisionCategories = Category.Cat2;
            // Cat15 and Cat16 are treated as towers in OnCollide; only these categories reach the
            // collision handler.
            _physBody.FixtureList[0].CollidesWith = Category.Cat15 | Category.Cat16 | Category.Cat17 | Category.Cat18 | Category.Cat19 | Category.Cat20;
            _physBody.FixtureList[0].OnCollision += new OnCollisionEventHandler(OnCollide);
            if (_template.BasicBehavior == EnemyBasicBehavior.Mini)
            {
                // Minis pass through Cat19 fixtures, although Cat19 still blocks the line-of-sight
                // ray in RCCallback.
                _physBody.FixtureList[0].CollidesWith &= ~Category.Cat19;
            }
            // Lets collision and ray-cast handlers get back from a fixture to this Enemy.
            _physBody.UserData = this;
            // Facing comes from Direction, so the body itself is kept from spinning.
            _physBody.FixedRotation = true;
        }

        /// <summary>
        /// Attempt to remove the physics body from the StandardGameController's PhysWorld.
        /// </summary>
        public void DestroyEnemyBody()
        {
            Trunk.Inst.PhysWorld.RemoveBody(_physBody);
        }

        /// <summary>
        /// Passive and Mini with a path get the nearest main tower by straight distance and switch
        /// path following on, or null if there is no main tower. Aggressive, Swarm, and Passive or
        /// Mini without a path ask the targeting system. Any other behavior gets null.
        /// </summary>
        protected TowerBase GetTargetTower()
        {
            // Swarm keeps its weave waypoint across retargeting.
            if (_template.BasicBehavior != EnemyBasicBehavior.Swarm)
            {
                useMiscTarget = false;
                miscTarget = Vector2.Zero;
            }
            if (_template.BasicBehavior == EnemyBasicBehavior.Passive || _template.BasicBehavior == EnemyBasicBehavior.Mini)
            {
                if (Trunk.Inst.MGC.Targeting.StarEngine.pathExists)
                {
                    List<TowerBase> mt = new List<TowerBase>(5);
                    foreach (TowerBase t in Trunk.Inst.MGC.Towers)
                    {
                        if (t is MainTower)
                        {
                            mt.Add(t);
                        }
                    }


                    // Sorted nearest first, so index 0 is the closest main tower.
                    mt.Sort(CompareTo);

                    pathTile = Trunk.Inst.MGC.Targeting.GetSpeedPath(Position);
                    
                    useSpeedTarget = true;


                    if (mt.Count > 0)
                    {
                        return mt[0];
                    }
                    return null;
                }
            }
            if (_template.BasicBehavior == EnemyBasicBehavior.Aggressive || _template.BasicBehavior == EnemyBasicBehavior.Swarm || ((_template.BasicBehavior == EnemyBasicBehavior.Passive || _template.BasicBehavior == EnemyBasicBehavior.Mini) && !Trunk.Inst.MGC.Targeting.StarEngine.pathExists))
            {
                return Trunk.Inst.MGC.Targeting.GetTarget(Position);
            }
            return null;
        }

        /// <summary>
        /// Orders towers by distance from this enemy's current position; used as the sort
        /// comparison above.
        /// </summary>
        public int CompareTo(TowerBase a, TowerBase b)
        {
            return Vector2.Distance(a.Position, Position).CompareTo(Vector2.Distance(b.Position, Position));
        }

        protected bool OnCollide(Fixture from, Fixture to, FarseerPhysics.Dynamics.Contacts.Contact contactType)
        {
            if (to.IsInCollisionCategory(Category.Cat15) || to.IsInCollisionCategory(Category.Cat16))
            {//if collide with Towers
                // Assumes every Cat15 or Cat16 fixture's body carries its TowerBase as UserData.
                TowerBase t = (TowerBase)(to.Body.UserData);
                if (_template.BasicBehavior == EnemyBasicBehavior.Swarm)
                {//suicide tank
                    t.TakeDamage(Attack * attackMult, this);
                    // Keeps a second contact in the same step from running Death twice.
                    if (!dying)
                    {
                        Death();
                    }
                }
                else//slide along the side of it, setting their miscTarget to just brushing along.
                {
                    useMiscTarget = true;
                    if (pathTile != null)
                    {
                        // Direction prefers the path tile over the misc target, so the tile has to
                        // be dropped for the sliding waypoint to take effect.
                        pathTile = null;
                    }
                    
                    Vector2 norm = Vector2.Normalize(Position - t.Position);
                    // Waypoint on the line from the tower center through the enemy, at the
                    // distance where the two touch.
                    miscTarget = norm * (Tower.basicSize + basicSize) + t.Position;
                    CurTarget = t;

                }
            }
            // Returning false cancels the physical contact, so enemies never bounce off these
            // fixtures; the reactions above are the only effect.
            return false;
        }

        public void attackTimer_ExpiredEvent(Timer timer)
        {
            CanAttack = true;
            // Reset so ActivateAttack can start the timer again.
            timer.Reset();
        }

        public void threatTimer_ExpiredEvent(Timer timer)
        {
            _threatNode.Span = new AABB(Position, _template.Radius, _template.Radius);
            timer.Reset();
        }

        /// <summary>
        /// Called by the parent StandardGameController's object when some of the enemy types change.
        /// </summary>
        public void RecalcLevel()
        {
            // Level 1 gives the template values; Level 3 with AttackPower 10 and AttackInc 2 gives
            // 14. Level starts at 0, one increment below the base, until it is set. Health is not
            // recalculated.
            Attack = _template.AttackPower + (Level - 1) * _template.AttackInc;
            Speed = _template.Speed + (Level - 1) * _template.SpeedInc;
        }

        /// <summary>
        /// Priority: path tile, then misc waypoint, then a live target, then the arena center.
        /// Standing exactly on the point aimed at makes Normalize yield NaN, which GetFacingAngle
        /// ignores.
        /// </summary>
        public Vector2 Direction //Normalized direction vector that the tank wants to go
        {
            get
            {
                Vector2 dir = Vector2.Zero;
                if (useSpeedTarget && pathTile != null)
                {
                    dir = pathTile.GetDirection(Position);
                }
                else if (useMiscTarget)
                {
                    dir = Vector2.Normalize(miscTarget - Position);
                }
                else if (CurTarget != null && !CurTarget.Dead)
                {
                    dir = Vector2.Normalize(CurTarget.Position - Position);
                }
                else
                {
                    // Position ranges over -0.5 to 0.5, so this heads for the middle of the arena.
                    dir = Vector2.Normalize(-Position);
                }
                return dir;
            }
        }

        /// <summary>
        /// The update method OVERRIDES the default parameters of the tank and allows you to control it however you want.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // A stunned enemy does not steer or attack, but its drawing and quad-tree entry are
            // still refreshed below.
            if (!dying && !Stunned)
            {
                if (useSpeedTarget && (!Trunk.Inst.MGC.Targeting.StarEngine.pathExists))
                {
                    useSpeedTarget = false;
                    CurTarget = null;
                }

                // Once finalTarget is set, a Mini stays on its tower even when a path exists
                // again.
                if (Trunk.Inst.MGC.Targeting.StarEngine.pathExists && !useSpeedTarget && _template.BasicBehavior == EnemyBasicBehavior.Mini && !finalTarget)
                {
                    useSpeedTarget = true;
                    CurTarget = null;
                }

                if (CurTarget == null || CurTarget.Dead)
                {
                    SetTarget(GetTargetTower());
                }

                if (useMiscTarget)
                {
                    // Within 0.005 counts as reached.
                    if (Vector2.Distance(Position, miscTarget) < 0.005f)
                    {
                        useMiscTarget = false;
                        miscTarget = Vector2.Zero;

                        if (CurTarget == null)
                        {
                            SetTarget(GetTargetTower());
                        }

                        if (CurTarget != null)
                        {
                            if (_template.BasicBehavior == EnemyBasicBehavior.Swarm)
                            {
                                // Swarm enemies go on to the next weave leg instead of firing.
                                SetWeaveTarget();
                            }
                            else
                            {
                                UpdateAttack(gameTime);
                            }
                        }
                    }
                    else
                    {
                        UpdateSeek(gameTime);
                    }
                }
                else if (useSpeedTarget)
                {
                    // Gap between the two edges: distance minus tower radius minus basicSize. At
                    // distance 0.2 with tower radius 0.05 the gap is 0.12, so a template Range of
                    // 3 (0.18) is in range.
                    if (CurTarget != null && Vector2.Distance(Position, CurTarget.Position) - CurTarget.Radius - basicSize < Range)
                    {
                        // Ends path following so the check near the top of Update does not switch
                        // it back on.
                        finalTarget = true;
                        useSpeedTarget = false;
                        UpdateAttack(gameTime);
                    }
                    else if (pathTile != null && !pathTile.InTile(Position))
                    {
                        // A new path tile is fetched only when the enemy has left the current one.
                        pathTile = Trunk.Inst.MGC.Targeting.GetSpeedPath(Position);
                        if (CurTarget == null)
                        {
                            SetTarget(GetTargetTower());
                        }
                        UpdateSeek(gameTime);
                    }
                    else
                    {
                        UpdateSeek(gameTime);
                    }
                }
                else if (CurTarget != null)
                {
                    if (Vector2.Distance(Position, CurTarget.Position) - CurTarget.Radius - basicSize < Range)
                    {//attack only when in radius
                        UpdateAttack(gameTime);
                    }
                    else
                    {//far from tower, seek it
                        UpdateSeek(gameTime);
                    }
                }
                else
                {//if curTarget is null, just go forwards.
                    UpdateSeek(gameTime);
                }
            }
            else if (dying)
            {
                // Destroy runs on the first update after Death and leaves the draw instruction for
                // the death timer to remove.
                Destroy();
            }


            // Skipped while dying so the death animation stays where the enemy died.
            if (!dying)
            {
                UpdateDrawInstructions();
                UpdateQuadTree();
                Trunk.Inst.MGC.drawEngine.AddChangeInstruction(toDraw);
            }
        }

        public void ExternalDestroy()
        {
            // Only positive indices are removed from the draw engine.
            if (toDraw.index > 0)
            {
                Trunk.Inst.MGC.drawEngine.RemoveInstruction(toDraw.index);
            }
            Destroy();
        }

        private void UpdateQuadTree()
        {
            _enemyNode.Span = GetAABB();
            Trunk.Inst.MGC.ReinsertEnemyNode(_enemyNode);
        }

        private void UpdateDrawInstructions()
        {
            toDraw.position = Position;
            if (_templateIndex == 3)
            {
                toDraw.drawPosition = new Vector3(Position.X, spyOffset, Position.Y);
                toDraw.rotation = GetFacingAngle + MathHelper.ToRadians(90f);
            }
            else
            {
                toDraw.drawPosition = new Vector3(Position.X, enemyOffset, Position.Y);
                toDraw.rotation = GetFacingAngle;
            }
            // Template indices 0 and 2 switch to their idle animation when Velocity length is
            // below about 0.003.
            if ((_templateIndex == 0 || _templateIndex == 2) && Velocity.LengthSquared() < 0.00001f) //Anims, TM
            {
                toDraw.miscData = MainGameComponent.AnimIndex_CreepIdle + _templateIndex;
            }
            else if (toDraw.miscData > 48 && !dying)
            {
                toDraw.miscData = Trunk.Inst.MGC.AnimationCollection.GetInstance(_templateIndex);
            }
            toDraw.scale = basicSize;
        }

        public void Idle()
        {
            if (_templateIndex == 0 || _templateIndex == 2) //Anims, TM (Run)
            {
                toDraw.miscData = MainGameComponent.AnimIndex_CreepIdle + _templateIndex;                
            }
            else
            {
                toDraw.miscData = Trunk.Inst.MGC.AnimationCollection.GetInstance(_templateIndex);
            }
        }

        /// <summary>
        /// Beyond 0.2 from the tower's edge, the next waypoint lies 0.2 * (0.75 + 0.5r) ahead,
        /// turned 90r - 45 degrees off the line to the target; for r from 0 to 1 that is 0.15 to
        /// 0.25 and up to 45 degrees either side. Closer in, it heads straight for the tower center
        /// so the collision fires.
        /// </summary>
        private void SetWeaveTarget()
        {
            float minDistance, dist;
            minDistance = 0.2f;
            dist = Vector2.Distance(Position, CurTarget.Position) - CurTarget.Radius;
            useMiscTarget = true;
            if (dist > minDistance)
            {
                miscTarget = Position + minDistance * (0.75f + 0.5f * (float)Trunk.Inst.GetNextRandom()) * Vector2.Transform(Vector2.Normalize(CurTarget.Position - Position), Matrix.CreateRotationZ(MathHelper.ToRadians(90f * (float)Trunk.Inst.GetNextRandom() - 45)));
            }
            else
            {
                miscTarget = CurTarget.Position;
            }
        }

        private void SetTarget(TowerBase target)
        {
            CurTarget = target;
            if (_template.BasicBehavior == EnemyBasicBehavior.Swarm)
            {
                if (CurTarget != null)
                {
                    // Every target change gives a Swarm enemy a fresh weave leg.
                    SetWeaveTarget();
                }
            }
        }

        /// <summary>
        /// Called from within the game, and happens separately from the ordinary update.
        /// The main purpose of the destroy method is to remove the tank from the game and trigger animations.
        /// </summary>
        protected void Destroy()
        {
            if (EnemyBullet != null)
            {
                if (EnemyBullet.Active)
                    EnemyBullet.FullDestroy();
                // Clears the bullet's link back so it no longer refers to this enemy.
                EnemyBullet.EnemySource = null;
                EnemyBullet = null;
            }
            if (smokeTimer != null)
            {
                smokeTimer.Stop();
                smokeTimer = null;
            }

            // Quad-tree nodes are not removed here; Death does that.
            Trunk.Inst.MGC.Enemies.Remove(this);

            DestroyEnemyBody();
            CurTarget = null;
            attackTimer.Stop();
            attackTimer = null;
            threatUpdateTimer.Stop();

        }

        /// <summary>
        /// The method that is called when the enemyBasis is a swarm type, which "detonates" it to protect the towers during an attack.
        /// </summary>
        /// <param name="t">The tower whose position to return the swarming units to.</param>
        public void SpawnMore(TowerBase t)
        {
            // Six copies of this enemy, 60 degrees apart starting from the current Direction,
            // placed just outside tower t at its radius plus the body radius plus 0.005. Each
            // starts with velocity length 0.06, which its constructor turns into a waypoint 0.12
            // out. Types other than Swarm spawn nothing.
            if (_template.BasicBehavior == EnemyBasicBehavior.Swarm)
            {
                float jitterAngle = MathHelper.ToRadians(60);
                Matrix jr = Matrix.CreateRotationZ(jitterAngle);
                Vector2 newVelocity = Direction * 0.06f;

                for (int i = 0; i < 6; ++i)
                {
                    Trunk.Inst.MGC.Enemies.Add(new Enemy(_template, _templateIndex, t.Position + Vector2.Normalize(newVelocity) * (t.Radius + basicSize * _template.Radius + 0.005f), newVelocity));
                    newVelocity = Vector2.Transform(newVelocity, jr);
                }
                
            }
        }

       


        public void UpdateAttack(GameTime gameTime)
        {
            // Stops the body before firing so the enemy stands still while attacking.
            if (Velocity.LengthSquared() > 0.00001f)
            {
                PhysBody.ResetDynamics();
            }
            if (CanAttack && CurTarget != null)
            {
                ActivateAttack();
            }

        }


        /// <summary>
        /// Called whenever a player's tower attacks the tank from outside of its own weapons.
        /// </summary>
        /// <param name="amt">Int value of the amount of damage that the player's weapon deals to the tank.</param>
        public void TakeDamage(float amt, Tower src)
        {
            // Health may go below zero; Death runs only on the first crossing.
            Health -= amt;
            if (Health <= 0 && !dying)
            {
                Death();
            }
            //if we didn't die, check for Tower Targets Outside of Range
            if (!dying && (src != CurTarget) && src != null)
            {
                // Mini and Aggressive enemies turn on a tower that hits them while targeting
                // another, but only if the ray from here reaches that tower first.
                if (_template.BasicBehavior == EnemyBasicBehavior.Mini || _template.BasicBehavior == EnemyBasicBehavior.Aggressive )
                {
                    checkTower = src;
                    targetTower = false;
                    // The result comes back through checkTower and targetTower, since the callback
                    // signature is fixed.
                    Trunk.Inst.PhysWorld.RayCast(new RayCastCallback(RCCallback), Position, src.Position);
                    if (targetTower)
                    {
                        SetTarget(src);
                    }
                }
            }
        }


        private TowerBase checkTower;
        private bool targetTower;

        /// <summary>
        /// Fixtures outside these categories return -1 and are ignored. The first reported blocking
        /// fixture returns 0, which ends the ray cast, and counts only if it is the checked tower.
        /// </summary>
        public float RCCallback(Fixture f, Vector2 v1, Vector2 v2, float num)
        {
            if (f.IsInCollisionCategory(Category.Cat15 | Category.Cat16 | Category.Cat17 | Category.Cat19))
            {
                if (f.IsInCollisionCategory(Category.Cat15 | Category.Cat16))
                {
                    if ((TowerBase)(f.Body.UserData) == checkTower)
                    {
                        targetTower = true;
                    }
                    else
                    {
                        targetTower = false;
                    }
                }
                else
                {
                    targetTower = false;
                }
                return 0f;
            }
            else
            {
                return -1f;
            }
        }

        public void Death()
        {
            // The draw instruction outlives the enemy: it switches to the death animation now and
            // is removed by the timer below.
            toDraw.miscData = Trunk.Inst.MGC.AnimationCollection.GetInstance(11 + _templateIndex);
            Trunk.Inst.MGC.drawEngine.AddChangeInstruction(toDraw);
            Timer t = new Timer();
            // Removal happens at 75% of the clip; a 1200 ms clip gives 900 ms.
            t.MillisecondsUntilExpire = (float)(Trunk.Inst.MGC.AnimationCollection.models[toDraw.miscData].AnimationPlayer.CurrentClip.Duration.TotalMilliseconds) * 0.75f;
            t.Loop = false;
            t.ExpiredEvent += new TimerExpiredHandler(deathTimer_ExpiredEvent);
            // The index is kept on the timer so the handler can remove the instruction after
            // Destroy.
            t.Tag = toDraw.index;
            t.Start();
            Trunk.Inst.G.SoundLibrary.PlayCue("Explosion",0.25f,0);
            // Removing both nodes now stops towers from finding a dying enemy.
            Trunk.Inst.MGC.ThreatQuadTree.RemoveNode(_threatNode);
            Trunk.Inst.MGC.EnemyQuadTree.RemoveNode(_enemyNode);
            dying = true;
        }

        private void deathTimer_ExpiredEvent(Timer timer)
        {
            Trunk.Inst.MGC.drawEngine.RemoveInstruction((int)timer.Tag);
            if(!Trunk.Inst.disableParticles)
                Trunk.Inst.MGC.AddExplosion(new Vector3(Position.X, 0.02f, Position.Y));
        }

        public static void RemoveDrawInstruction(int i)
        {
            Trunk.Inst.MGC.drawEngine.RemoveInstruction(i);
        }

        public Bullet EnemyBullet { get; set; }

        public void CreateBullet()
        {
            // Each enemy owns one bullet for its lifetime, reset on every shot and torn down in
            // Destroy.
            EnemyBullet = Bullet.MakeEnemyBullet(Attack*attackMult, 0.75f, 1f, 1f, this);
        }
        //called when the AI wants to attack; activates the bullet and prepares it to be drawn.
        public void ActivateBullet()
        {
            Trunk.Inst.G.SoundLibrary.PlayCue("GunBurst");

            Vector2 fireDirection = Direction;
            // Normalize of a zero vector gives NaN, so a zero direction is left as is and the shot
            // starts at the enemy's center.
            if (fireDirection != Vector2.Zero)
                fireDirection = Vector2.Normalize(fireDirection);
            // CurTarget must not be null here; UpdateAttack checks it.
            EnemyBullet.EnemyBulletReset(Position + basicSize * fireDirection, CurTarget.Position);
            Trunk.Inst.MGC.AddMuzzleFlashRequest(toDraw.index);
        }

        /// <summary>
        /// Called when the enemy is attacking... 
        /// </summary>
        public void ActivateAttack()
        {
            ActivateBullet();
            // No further shot until attackTimer expires 2000 ms later.
            CanAttack = false;
            attackTimer.Start();
        }
        

        /// <summary>
        /// Mechanism called to return the facing angle of the enemy, based on its velocity
        /// </summary>
        private float _angle;

        public void UpdateSeek(GameTime gametime)
        {
            if (Template.BasicBehavior != EnemyBasicBehavior.Mini)
            {
                // A zero Velocity normalizes to NaN, making the angle NaN and skipping the damping
                // below.
                double angle = Math.Acos(Vector2.Dot(Direction, Vector2.Normalize(Velocity)));
                if (angle > MathHelper.ToRadians(3f))
                {
                    // Going more than 3 degrees off course cuts speed to a quarter so the enemy
                    // turns sharply instead of drifting.
                    Velocity = Velocity * 0.25f;
                }
                // 0.81 is 0.9 squared: force is applied only below 90% of full speed.
                if (Velocity.LengthSquared() < 0.8100)
                    PhysBody.ApplyForce(Direction);
                if (Velocity.LengthSquared() > 1f)
                {
                    // Caps speed at Speed * speedMult.
                    Velocity = Vector2.Normalize(Velocity);
                }
            }
            else
            {
                // Minis take full speed in the new direction at once.
                Velocity = Direction;
            }
        }

        private bool _pushStun;

        public bool Stunned;

        ~Enemy()
        {
        }

        /// <summary>
        /// DRAW METHOD:  Always called when this enemy should be drawn; is called by the enemy draw handler AUTOMATICALLY.
        /// </summary> 
        public static void DrawItem(DrawInstruction toDraw)
        {
        }

        /// <summary>
        /// Provides a calculation based upon the Enemy's direction of where it should face.
        /// </summary>
        public float GetFacingAngle
        {
            get
            {
                // Angle from the -Y axis, negated toward negative X, so (1, 0) gives pi/2, (-1, 0)
                // gives -pi/2 and (0, -1) gives 0. NaN from a zero direction keeps the previous
                // angle.
                float angle = (float)Math.Acos(Vector2.Dot(-Vector2.UnitY, Vector2.Normalize(Direction)));

                if (Direction.X < 0)
                {
                    angle *= -1;
                }
                if (!Single.IsNaN(angle))
                {
                    _angle = angle;
                }
                return _angle;
            }
        }

        public void Stun(float p)
        {
            // Stuns do not stack or extend; a new one while stunned is ignored.
            if (!Stunned)
            {
                Timer t = new Timer();
                t.Loop = false;
                t.SecondsUntilExpire = p;
                t.ExpiredEvent += new TimerExpiredHandler(t_ExpiredEvent);
                t.Start();
                Stunned = true;
            }
        }

        public void PushStun(float p)
        {
            if (!_pushStun)
            {
                Timer t = new Timer();
                t.Loop = false;
                t.SecondsUntilExpire = p;
                t.ExpiredEvent += new TimerExpiredHandler(t_unPushStun);
                t.Start();
                _pushStun = true;
            }
        }

        public void t_ExpiredEvent(Timer timer)
        {
            Stunned = false;
        }

        public void t_unPushStun(Timer timer)
        {
            _pushStun = false;
        }

        public void Push(Vector2 force)
        {
            if (!_pushStun)
            {
                // RepelResist 0.6 gives 40% of the force and a 0.1 s stun. Further pushes of
                // either kind are ignored for 0.2 s.
                PhysBody.ApplyForce((1f - _template.RepelResist) * force);
                Stun(0.25f*(1f-_template.RepelResist));
                PushStun(0.2f);
            }
        }

        public void Push_NoResist(Vector2 force)
        {
            if (!_pushStun)
            {
                // Full force and no stun; further pushes are blocked for 0.1 s.
                PhysBody.ApplyForce(force);
                PushStun(0.1f);
            }
        }
    }

    /// <summary>
    /// Basic class used for communication between spawned suicide bullets (bullet.cs) and tank's suicide effects.
    /// </summary>
    public class SuicideInfo
    {
        public Vector2 pos;
        public float damage;
        public int numberBullets;

        public SuicideInfo(Vector2 _pos, float _dam, int _num)
        {
            pos = _pos;
            this.damage = _dam;
            this.numberBullets = _num;
        }

    }
}
