/*
 * The tower-building player's cursor. It cycles through a tower list that may be null-terminated.
 * It moves by setting a physics body's velocity from the gamepad, or a plain velocity field when
 * in demo mode. A Farseer collision callback raises a flag that Update combines with a cached
 * alpha-map test to set canPlace. AttemptBuy spends money to add a Tower to the main game when
 * canPlace holds, and nothing in Update lowers the collision flag, so ClearCollideTower must be
 * called to reset it. Draw renders the cursor models, and CircleDraw shows an affordability circle
 * plus one pip per tower the money limit can buy.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using TowerCore;
using TowerCore.Runtime;

namespace TowerVersus
{
    public class TowerPlayer : Player
    {

        protected TowerBasis[] towerList;
        public TowerBasis CurBuildType { get { return towerList[_curBuildType]; } }
        public TowerBasis[] GetTowerList()
        {
            return towerList;
        }
        public Texture2D CursorRenderSprite { get { return CurBuildType.RenderSprite; } }
        /// <summary>
        /// This is the index into towerList of the selected tower type. Cycling keeps it in [0,
        /// towerArrSize).
        /// </summary>
        protected int _curBuildType;

        protected Vector2 _demoVelocity;

        public override float TrueCost
        {
            get { return CurBuildType.Cost; }
        }

        public override float TrueSize
        {
            get { return Trunk.GetTrueSize(Tower.basicSize,CursorRenderSprite.Width); }
        }
        /// <summary>
        /// This counts the entries before the first null in towerList. For example, [A, B, null, C]
        /// gives 2, so C is never selected.
        /// </summary>
        protected int towerArrSize;
        protected Vector2 CursorVelocity
        {
            // In demo mode there is no PhysBody, so velocity is kept in _demoVelocity instead.
            get { if (DemoPlayer) return _demoVelocity;
            return PhysBody.LinearVelocity; }
            set
            {
                if (DemoPlayer)
                {
                    _demoVelocity = value;
                }
                else
                {
                    PhysBody.LinearVelocity = value;
                    // Setting the velocity on the body marks the position dirty so the cached
                    // placement result is recomputed.
                    positionDirty = true;
                }
            }
            }

        protected bool DemoPlayer;

        public float HeightOffset { get; set; }
        protected bool collideTower = true;
        public TowerPlayer(TowerBasis[] _towerList, int teamCount, bool demoPlayer)
        {
            towerList = _towerList;
            _curBuildType = 0;
            curPixel = new Color[1];
            DemoPlayer = demoPlayer;
            towerArrSize = towerList.Length;
            for (int i = 0; i < towerList.Length; i++)
            {
                if (towerList[i] == null)
                {
                    towerArrSize = i;
                    break;
                }
            }
            if (!demoPlayer)
            {
                // The circle's radius is Tower.basicSize times the first tower type's Radius, so
                // towerList[0] must be non-null for a non-demo player.
                PhysBody = BodyFactory.CreateCircle(Trunk.Inst.PhysWorld, Tower.basicSize * _towerList[0].Radius, 1);
                PhysBody.BodyType = BodyType.Dynamic;
                PhysBody.UserData = this;

                // The fixture is in category 31 and collides only with categories 15 and 16, and
                // the callback only records the hit.
                PhysBody.FixtureList[0].CollisionGroup = 3;
                PhysBody.FixtureList[0].CollisionCategories = Category.Cat31;
                PhysBody.FixtureList[0].CollidesWith = Category.Cat15 | Category.Cat16;
                PhysBody.FixtureList[0].OnCollision += OnCollide;
                // Starting money, trickle and cap are split by team count. For example, with 2
                // players this gives 100 money, a trickle of 4.6 per second and a limit of 200.
                // With one player the limit is the full 200.
                Money = Player.towerInitialMoney / teamCount;
                MoneyTrickle = Player.masterMoneyTrickle * 1.15f / teamCount;
                MoneyTrickleAcc = 0;
                if (teamCount > 1)
                {
                    MoneyLimit = Player.moneyLimit / (teamCount - 1);
                }
                else
                {
                    MoneyLimit = Player.moneyLimit;
                }
            }
            // This goes through the virtual Position setter, which for a non-demo player writes to
            // the PhysBody created above.
            Position = Vector2.Zero;

        }

        public TowerPlayer(TowerBasis[] _towerList, int teamCount)
            : this(_towerList, teamCount, false)
        {
        }

        public bool OnCollide(Fixture from, Fixture to, FarseerPhysics.Dynamics.Contacts.Contact contactType)
        {
            collideTower = true;
            // Returning false from a Farseer OnCollision handler disables that contact, so towers
            // never physically push the cursor.
            return false;
        }

        public bool CanPlaceCached()
        {
            bool result;
            // The stored result is reused only when a value exists, the cursor has not moved, and
            // the main game's height map is not dirty.
            if (isPlaceResultCached && !positionDirty && !Trunk.Inst.MGC.IsHeightMapDirty)
            {
                result = placeResultCached;
            }
            else
            {
                result = CanPlace(Position);
                isPlaceResultCached = true;
                placeResultCached = result;
                positionDirty = false;
            }
            return result;
        }


        public override void Update(GameTime gameTime)
        {

            // After any contact the cursor stays blocked until ClearCollideTower is called.
            if (collideTower)
            {
                canPlace = false;
            }
            else
            {
                canPlace = true;
            }
            canPlace = canPlace && CanPlaceCached();
            base.Update(gameTime);
            if (CurBuildType.AttackBehavior == TowerAttackBehavior.Beam)
            {
                // Beam towers are drawn 0.11 units lower.
                HeightOffset = -.11f;
            }
            else
            {
                HeightOffset = 0;
            }
            // While the cursor is in the central band |X| < 0.35 and above TowerPlayerOffsetBase,
            // TowerCursorOffset is raised to its Y. This code only ever raises it.
            if (Position.Y > MainGameComponent.TowerPlayerOffsetBase && Position.X > -.35f && Position.X <.35f && Position.Y > Trunk.Inst.MGC.TowerCursorOffset)
            {
                Trunk.Inst.MGC.TowerCursorOffset = Position.Y;
            }
        }

        public void ClearCollideTower()
        {
            collideTower = false;
        }

        public void MoveGamePad(Vector2 direction)
        {
            // The dead zone is a squared length of 0.01, which is a stick deflection of 0.1.
            // Inside it the cursor stops.
            if (direction.LengthSquared() > .01f)
            {
                float vertSize = Trunk.Inst.GetVertSize();
                Vector2 newVelocity = direction * cursorSpeed;
                // The stick's Y is negated to get world Y.
                newVelocity.Y = -newVelocity.Y;
                bool changePosition = false;
                Vector2 newPosition = Position;
                // Past ±0.91 the cursor snaps back to ±0.9 and that axis's velocity is zeroed for
                // this frame. For example, X at 0.95 with the stick pushed right ends at X 0.9
                // with no X velocity. The vertical limits scale with vertSize.
                if (Position.X > .91f)
                {
                    newPosition.X = .9f;
                    newVelocity.X = 0;
                    changePosition = true;
                }
                else if (Position.X < -.91f)
                {
                    newPosition.X = -.9f;
                    newVelocity.X = 0;
                    changePosition = true;
                }
                if (Position.Y > .91f * vertSize)
                {
                    newPosition.Y = .9f * vertSize;
                    newVelocity.Y = 0;
                    changePosition = true;
                }
                else if (Position.Y < -.91f * vertSize)
                {
                    newPosition.Y = -.9f * vertSize;
                    newVelocity.Y = 0;
                    changePosition = true;
                }
                CursorVelocity = newVelocity;
                if (changePosition)
                {
                    Position = newPosition;
                }
            }
            else
            {
                CursorVelocity = Vector2.Zero;
            }
        }

        /// <summary>
        /// The return value is whether or not the user 
        /// is actually able to buy a tower.
        /// </summary>
        /// <returns>True if purchased.</returns>
        public bool AttemptBuy()
        {
            if (Money >= TrueCost && canPlace)
            {
                // A non-negative defaultTower builds that type instead of the selected one, but
                // the money deducted is still the selected type's TrueCost.
                if (Trunk.Inst.G.defaultTower >= 0)
                {
                    Trunk.Inst.MGC.Towers.Add(new Tower(Trunk.Inst.G.TowerTypes
                        [Trunk.Inst.G.defaultTower], Trunk.Inst.G.defaultTower, Position));
                }
                else
                {
                    Trunk.Inst.MGC.Towers.Add(new Tower(CurBuildType, _curBuildType, Position));
                }
                // canPlace stays false until the next Update re-evaluates it.
                canPlace = false;
                Money -= TrueCost;
                return true;
            }
            return false;
        }

        public void IncrementTowerType()
        {
            // The index wraps with modulo. For example, with 3 types, 2 becomes 0. A towerArrSize
            // of 0 would throw DivideByZeroException.
            _curBuildType = (_curBuildType + 1) % towerArrSize;
            AddTypeDisplay(Trunk.Inst.G.towerName[_curBuildType]);
        }

        public void DecrementTowerType()
        {
            // Adding towerArrSize before the modulo keeps the result non-negative. For example, 0
            // becomes (0 - 1 + 3) % 3 = 2.
            _curBuildType = (_curBuildType - 1 + towerArrSize) % towerArrSize;
            AddTypeDisplay(Trunk.Inst.G.towerName[_curBuildType]);
        }

        public override void Draw(GameTime gameTime)
        {
            Trunk.Inst.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            Vector3 drawColor = Vector3.One;
            Vector3 tint = canPlace ? new Vector3(.2f, 1f, .2f) : new Vector3(1f, .1f, .1f);
            Trunk.Inst.MGC.AnimationCollection.models[Trunk.Inst.MGC.AnimationCollection.Zones[(int)Zones.TowerDead].index].Draw(new Vector3(Position.X, HeightOffset, Position.Y), 0f,
                    false, false, 0.6f, drawColor, true, false, tint);
            Trunk.Inst.MGC.AnimationCollection.models[Trunk.Inst.MGC.AnimationCollection.Zones[5+_curBuildType].index].Draw(
                    new Vector3(Position.X, Tower.basicHeight + HeightOffset, Position.Y), 0f,
                    false, false, 0.6f, drawColor, true, false,
                    tint);
        }
        public override void CircleDraw(GameTime gameTime)
        {
            // This is the fraction of the current tower's cost already owned, fed to the alpha
            // effect. For example, 50 money against a cost of 100 gives 0.5.
            float normTime = Money / TrueCost;
            Trunk.Inst.MGC.AlphaEffect.Parameters["normalizedTime"].SetValue(normTime);
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.AnisotropicClamp, DepthStencilState.None, RasterizerState.CullNone, Trunk.Inst.MGC.AlphaEffect);
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.MGC.PlaceCircle, TruePosition, null,
               Money >= TrueCost ? new Color(.5f, 1f, .5f, 1f) : new Color(1, .3f, .3f, 1), 0, new Vector2(Trunk.Inst.MGC.PlaceCircle.Width, Trunk.Inst.MGC.PlaceCircle.Height) / 2, 
                Trunk.GetTrueSize(Tower.basicSize * 1.4f, Trunk.Inst.MGC.PlaceCircle.Width), 
                SpriteEffects.None, 0);
            Trunk.Inst.SpriteBatch.End();
            // The first batch uses the custom effect for the circle. The batch is then restarted
            // with plain alpha blending for the pips.
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // There is one pip per whole tower the limit can buy, and pip i is lit when money
            // covers i + 1 towers. For example, a limit of 200 and cost of 60 draws 3 pips, and
            // 130 money lights two of them. A TrueCost below 1 makes the integer division throw.
            for (int i = 0; i < (int)MoneyLimit / (int)TrueCost; i++)
            {
                // The pips sit basicSize screen-widths to the right of the cursor and stack
                // downward by a quarter of basicSize each.
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.MGC.ExtraUnit, TruePosition + new Vector2(Tower.basicSize, -Tower.basicSize * .5f + i * Tower.basicSize * 0.25f) * Trunk.Inst.Width, null,
                    (int)Money >= (i + 1) * (int)TrueCost ? new Color(.5f, 1f, .5f, 1f) : new Color(.7f, .7f, .7f, 1), 0, 
                    new Vector2(Trunk.Inst.MGC.ExtraUnit.Width, Trunk.Inst.MGC.ExtraUnit.Height) / 2,
                    Trunk.GetTrueSize(Tower.basicSize*.5f, Trunk.Inst.MGC.ExtraUnit.Width),
                    SpriteEffects.None, 0);
            }
            Trunk.Inst.SpriteBatch.End();
        }
    }
}
