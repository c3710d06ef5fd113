using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Collision;
using TowerCore;
using TowerCore.Runtime;
using TowerVersus.DrawThread;

namespace TowerVersus
{
    /// <summary>
    /// A tower that the tower players build. Its unit data (Template) decides how it attacks: walls
    /// (single shots, and fences to the nearest wall towers), spread-shot rockets, the repel wave or the
    /// piercing laser; and what it does when it dies. It melts the snow around it, registers with the
    /// targeting engine, the threat quad trees and the draw list, and leaves them all when it dies.
    /// </summary>
    public class Tower : TowerBase
    {
        public static float basicSize = 0.04f;
        public static float basicHeight = 0.08f;
        public static float basicAttack = 0.25f;

        //How many fences a new wall tower raises at most
        private const int fenceCount = 2;
        //Revenge rockets of a self-destructing tower
        private const int selfDestructBullets = 10;
        private const float bulletSpeed = 0.75f;

        private readonly TowerBasis _template;
        private DrawInstruction toDraw;
        private readonly Element<QTThreatNode> _threatNode;
        private readonly Element<QTThreatNode> _towerNode;
        private readonly Bullet[] _bullets;
        private Bullet[] _spread;
        private readonly Laser _laser;
        private float _reload;
        private float _angle;
        private Enemy _nearest;
        private float _nearestDistance;

        public TowerBasis Template
        {
            get { return _template; }
        }

        public List<TowerFence> Fences { get; private set; }

        private float Range
        {
            get { return _template.Range; }
        }

        private float Damage
        {
            get { return _template.AttackPower * basicAttack; }
        }

        public Tower(TowerBasis template, int typeIndex, Vector2 pos)
            : base(basicSize * template.Radius, basicSize * template.Radius, template.RenderSprite, pos)
        {
            _template = template;
            MaxHealth = template.Health;
            Health = MaxHealth;
            Fences = new List<TowerFence>(4);
            _reload = template.AttackDelay * (float)Trunk.Inst.GetNextRandom();

            switch (template.AttackBehavior)
            {
                case TowerAttackBehavior.Wall:
                    _bullets = new Bullet[3];
                    for (int i = 0; i < _bullets.Length; i++)
                    {
                        _bullets[i] = Bullet.MakeTowerBullet(Damage, bulletSpeed, Range * 1.5f, 1f, this);
                    }
                    break;
                case TowerAttackBehavior.Spread:
                    _spread = Bullet.MakeSpreadshotBullet(Damage, bulletSpeed, Range * 1.5f, this);
                    break;
                case TowerAttackBehavior.Beam:
                    _laser = new Laser(Position, Position + Vector2.UnitX, Damage, this);
                    break;
            }

            toDraw = new DrawInstruction(0, DrawType.Tower, Position, GetFacingAngle, tintColor);
            toDraw.typeIndex = 5 + typeIndex;
            toDraw.miscData = Trunk.Inst.MGC.AnimationCollection.GetInstance(toDraw.typeIndex);
            toDraw.rootPosition = new Vector3(Position.X, vertOffset, Position.Y);
            toDraw.drawPosition = new Vector3(Position.X, basicHeight + vertOffset, Position.Y);
            toDraw.index = Trunk.Inst.MGC.drawEngine.AddInstruction(toDraw);

            Melter = new SnowChanger(Position, ChangeMethod.Melting, basicSize * 4.5f);
            Melter.Start();

            _threatNode = new Element<QTThreatNode>(new QTThreatNode(Trunk.towerThreats[typeIndex]), new AABB(Position, template.Radius, template.Radius));
            Trunk.Inst.MGC.ThreatQuadTree.AddNode(_threatNode);
            _towerNode = new Element<QTThreatNode>(_threatNode.Value, new AABB(Position, template.Radius, template.Radius));
            Trunk.Inst.MGC.TowerQuadTree.AddNode(_towerNode);

            if (template.AttackBehavior == TowerAttackBehavior.Wall)
            {
                //it joins the targeting there, between the fences that fall and those that rise
                BuildFences();
            }
            else
            {
                Trunk.Inst.MGC.Targeting.AddTower(this);
            }
        }

        #region Fences

        /// <summary>
        /// Raises fences to the two nearest wall towers in range that no other tower stands between.
        /// A new tower standing between two towers fenced together bends their fence to itself.
        /// </summary>
        private void BuildFences()
        {
            List<Tower> near = new List<Tower>(fenceCount + 1);
            foreach (TowerBase tb in Trunk.Inst.MGC.Towers)
            {
                Tower t = tb as Tower;
                if (t == null || t == this || t.Dead || t.Template.AttackBehavior != TowerAttackBehavior.Wall
                    || Vector2.Distance(t.Position, Position) > Range || !FenceClear(t))
                {
                    continue;
                }
                near.Add(t);
                near.Sort((a, b) => Vector2.DistanceSquared(a.Position, Position).CompareTo(Vector2.DistanceSquared(b.Position, Position)));
                if (near.Count > fenceCount)
                {
                    near.RemoveAt(fenceCount);
                }
            }

            TowerFence old = (near.Count == 2) ? near[0].FenceTo(near[1]) : null;
            bool bend = old != null && Vector2.Dot(near[0].Position - Position, near[1].Position - Position) <= 0f;
            if (bend)
            {
                old.Death();
            }
            //The path field marks tiles once: the tower takes its own before the fences take theirs,
            //so a falling fence frees no tile of a tower
            Trunk.Inst.MGC.Targeting.AddTower(this);
            if (bend)
            {
                AddFence(new TowerFence(this, near[0], near[1], TowerFenceOptions.ReplaceOne), near[0]);
                AddFence(new TowerFence(this, near[1], near[0], TowerFenceOptions.ReplaceOne), near[1]);
            }
            else
            {
                foreach (Tower t in near)
                {
                    AddFence(new TowerFence(this, t, null, TowerFenceOptions.NoReplace), t);
                }
            }
            if (near.Count > 0)
            {
                //new paths round the new fences
                Trunk.Inst.MGC.Targeting.StarEngine.CheckGoalTowers();
                Trunk.Inst.MGC.Targeting.FinishGenerations();
            }
        }

        /// <summary>
        /// Whether a fence from here to the other tower would pass through no third tower.
        /// </summary>
        private bool FenceClear(Tower other)
        {
            Vector2 line = other.Position - Position;
            foreach (TowerBase tb in Trunk.Inst.MGC.Towers)
            {
                if (tb == this || tb == other)
                {
                    continue;
                }
                float along = MathHelper.Clamp(Vector2.Dot(tb.Position - Position, line) / line.LengthSquared(), 0f, 1f);
                if (Vector2.Distance(Position + along * line, tb.Position) < tb.Radius)
                {
                    return false;
                }
            }
            return true;
        }

        private void AddFence(TowerFence fence, Tower other)
        {
            Fences.Add(fence);
            other.Fences.Add(fence);
            Trunk.Inst.MGC.Targeting.AddFence(this, other, fence);
        }

        private TowerFence FenceTo(Tower other)
        {
            return Fences.Find(f => f.GetOppositeTower(this) == other);
        }

        #endregion

        #region Attack

        public override void Update(GameTime gametime)
        {
            if (dying)
            {
                return;
            }
            _reload -= (float)gametime.ElapsedGameTime.TotalSeconds;
            if (_reload > 0f)
            {
                return;
            }
            Enemy target = GetTarget();
            if (target != null && Attack(target))
            {
                _reload = _template.AttackDelay;
            }
        }

        /// <summary>
        /// The nearest living creep in range, or null.
        /// </summary>
        private Enemy GetTarget()
        {
            _nearest = null;
            _nearestDistance = float.MaxValue;
            AABB box = new AABB(Position, 2f * Range + Enemy.basicSize * 4f, 2f * Range + Enemy.basicSize * 4f);
            Trunk.Inst.MGC.EnemyQuadTree.QueryAABB(NearestEnemy, ref box);
            return _nearest;
        }

        private bool NearestEnemy(Element<Enemy> element)
        {
            Enemy e = element.Value;
            float distance = Vector2.Distance(e.Position, Position) - Enemy.basicSize * e.Template.Radius;
            if (e.Alive && distance <= Range && distance < _nearestDistance)
            {
                _nearest = e;
                _nearestDistance = distance;
            }
            return true;
        }

        /// <summary>
        /// Fires at the creep. False when the weapon is still busy with its last shot.
        /// </summary>
        private bool Attack(Enemy target)
        {
            bool fired = false;
            switch (_template.AttackBehavior)
            {
                case TowerAttackBehavior.Wall:
                    foreach (Bullet b in _bullets)
                    {
                        if (!b.Active)
                        {
                            b.TowerBulletReset(Position, target.Position);
                            fired = true;
                            break;
                        }
                    }
                    break;
                case TowerAttackBehavior.Spread:
                    fired = !Array.Exists(_spread, b => b.Active);
                    if (fired)
                    {
                        Bullet.SpreadshotBulletReset(ref _spread, Position, target.Position);
                    }
                    break;
                case TowerAttackBehavior.Repel:
                    Trunk.Inst.MGC.PropList.Add(new Propaganda(this));
                    fired = true;
                    break;
                case TowerAttackBehavior.Beam:
                    fired = !Trunk.Inst.MGC.Lasers.Contains(_laser);
                    if (fired)
                    {
                        _laser.ResetLaser(Position, target.Position);
                    }
                    break;
            }
            if (fired)
            {
                Face(target.Position);
            }
            return fired;
        }

        private void Face(Vector2 target)
        {
            Vector2 dir = Vector2.Normalize(target - Position);
            float angle = (float)Math.Acos(Vector2.Dot(-Vector2.UnitY, dir));
            if (dir.X < 0)
            {
                angle *= -1;
            }
            if (!float.IsNaN(angle))
            {
                _angle = angle;
                toDraw.rotation = _angle;
                Trunk.Inst.MGC.drawEngine.AddChangeInstruction(toDraw);
            }
        }

        protected override float GetFacingAngle
        {
            get { return _angle; }
        }

        #endregion

        #region Death

        public override void Death()
        {
            if (_template.DeathBehavior == TowerDeathBehavior.SelfDestruct)
            {
                Trunk.Inst.MGC.Suicide.Add(new SuicideInfo(Position, Damage, selfDestructBullets));
            }
            base.Death();
            LeaveMatch();
            //the tower falls, its base stays until it is destroyed
            toDraw.healthPercent = 0f;
            Trunk.Inst.MGC.drawEngine.AddChangeInstruction(toDraw);
        }

        /// <summary>
        /// Takes the tower out of the creeps' sight and paths: its fences fall, its threat goes.
        /// </summary>
        private void LeaveMatch()
        {
            for (int i = Fences.Count - 1; i >= 0; i--)
            {
                Fences[i].Death();
            }
            Trunk.Inst.MGC.ThreatQuadTree.RemoveNode(_threatNode);
            Trunk.Inst.MGC.TowerQuadTree.RemoveNode(_towerNode);
            Trunk.Inst.MGC.Targeting.RemoveTower(this);
        }

        public override void Destroy()
        {
            if (!destroyed)
            {
                if (!dying)
                {
                    LeaveMatch();
                }
                Trunk.Inst.MGC.drawEngine.RemoveInstruction(toDraw.index);
                Bullet[] bullets = _bullets ?? _spread;
                if (bullets != null)
                {
                    foreach (Bullet b in bullets)
                    {
                        if (!b.Active)
                        {
                            b.FullDestroy();
                        }
                    }
                }
                if (_laser != null)
                {
                    _laser.FullDestroy();
                }
                base.Destroy();
            }
        }

        #endregion

        /// <summary>
        /// Lights the ground around a tower; called inside the lighting map's sprite batch.
        /// </summary>
        public static void LightingDraw(DrawInstruction di)
        {
            Texture2D light = Trunk.Inst.MGC.LightingMask;
            Trunk.Inst.SpriteBatch.Draw(light, Trunk.GetTruePosition2D(di.position), null, Color.White, 0f,
                new Vector2(light.Width, light.Height) / 2f, Trunk.GetTrueSize(basicSize * 3f, light.Width), SpriteEffects.None, 0f);
        }
    }
}
