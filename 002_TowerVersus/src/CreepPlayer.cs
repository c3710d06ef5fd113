using System;
using System.Linq;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using TowerCore.Runtime;

namespace TowerVersus
{
    /// <summary>
    /// This class contains all the necessary components to represent a Creep Player.
    /// </summary>
    public class CreepPlayer : Player
    {
        /// <summary>
        /// The EnemyBasis array that stores all the Creep Types for use.
        /// </summary>
        protected EnemyBasis[] creepList;
        /// <summary>
        /// An integer value that decides what type of unit the Creep Player is currently building.  Points to an item in the creepList array.
        /// </summary>
        protected int _curBuildType; //things start at index 0
        /// <summary>
        /// Our array size for the creeps.
        /// </summary>
        protected int creepArrSize;
        /// <summary>
        /// We collided a tower.  Can't place a creep now.
        /// </summary>
        protected bool collideTower;
        /// <summary>
        /// Player is in Tutorial, and they're most likely the default creepplayer, we basically just want them to be bumble bee.
        /// </summary>
        protected bool DemoPlayer;
        private Timer t;

        /// <summary>
        /// A propety that actually returns the EnemyBasis of our selected _currBuildType.
        /// </summary>
        public EnemyBasis CurBuildType
        {
            get
            {
                return creepList[_curBuildType];
            }
        }

        /// <summary>
        /// Simple Get method to allow an outsider to get our creepList.
        /// </summary>
        /// <returns>The current EnemyTypes array.</returns>
        public EnemyBasis[] GetCreepList() { return creepList; }

        /// <summary>
        /// The current sprite we are drawing.
        /// </summary>
        public Texture2D CursorRenderSprite
        {
            get
            {
                return CurBuildType.RenderSprite;
            }
        }

        /// <summary>
        /// The Player's true cost of placement.  Certain enemies are worth more.
        /// </summary>
        public override float TrueCost
        {
            get
            {
                // Five creeps spawn per buy in AttemptCreepBuy, so the price covers five units: a
                // type with Cost 2 costs 10 * Enemy.basicCost.
                return CurBuildType.Cost * 5 * Enemy.basicCost;
            }
        }

        /// <summary>
        /// The CreepPlayer's true size when we draw them.  Certain units are larger.
        /// </summary>
        public override float TrueSize
        {
            get { return Trunk.GetTrueSize(Enemy.basicSize, CursorRenderSprite.Width); }
        }

        /// <summary>
        /// Returns true if we can buy the currently selected creep and spawns our creep.
        /// </summary>
        /// <returns>True if buy was successful, false otherwise.  The reason why we don't just call Player.cs's version of the AttemptBuy is
        /// because we want to spawn multiple creeps depending on the cost.</returns>
        public bool AttemptCreepBuy()
        {
            if (Money >= TrueCost && canPlace)
            {
                float size = 0.045f;
                // i takes -0.09, -0.045, 0, 0.045 and 0.09, which places five creeps in a column.
                // The bound is 2.1 * size so the last step isn't lost when the float sum lands
                // just above 0.09.
                for (float i = -2 * size; i < 2.1f * size; i += size)
                {
                    // Each creep is jittered by up to 0.045 across and 0.01125 along the column,
                    // so the five don't spawn stacked.
                    Vector2 targPos = Position + new Vector2(0f, i) + new Vector2(MathHelper.Lerp(-size, size, (float)Trunk.Inst.RandomGen.NextDouble()),
                        MathHelper.Lerp(-size / 4f, size / 4f, (float)Trunk.Inst.RandomGen.NextDouble()));
                    // A defaultCreep of 0 or more overrides the selection, and all five are that
                    // type.
                    if (Trunk.Inst.G.defaultCreep >= 0)
                    {
                        Trunk.Inst.MGC.Enemies.Add(new Enemy(Trunk.Inst.G.EnemyTypes[Trunk.Inst.G.defaultCreep], Trunk.Inst.G.defaultCreep, targPos));
                    }
                    else
                    {
                        Trunk.Inst.MGC.Enemies.Add(new Enemy(CurBuildType, _curBuildType, targPos));
                    }
                }
                Money -= TrueCost;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns creepArrSize
        /// </summary>
        /// <returns>The integer value we stored when the class was constructed of how large the creepList length is</returns>
        public int getCreepArraySize(){ return creepArrSize; }

        /// <summary>
        /// Constructor for parent class CreepPlayer.  Sets default values for the player.  For Human Players only
        /// </summary>
        /// <param name="_enemyList">EnemyBasis array that defines which units are in the array.</param>
        /// <param name="teamCount">How many creeps are we sharing the moneypool with as a team</param>
        public CreepPlayer(EnemyBasis[] _enemyList, int teamCount)
            : this(_enemyList, teamCount, false)
        { }

        /// <summary>
        /// Constructor for parent class CreepPlayer.  Sets default values for the player.  AI Players only
        /// </summary>
        /// <param name="_enemyList"></param>
        /// <param name="teamCount"></param>
        public CreepPlayer(EnemyBasis[] _enemyList, int teamCount, bool demoPlayer)
        {
            creepList = _enemyList;
            _curBuildType = 0;
            // The list may be padded with nulls. Only entries before the first null count as
            // types, and type cycling wraps on this count.
            creepArrSize = creepList.Length;
            for(int i = 0; i < creepList.Length; i++)
            {
                if(creepList[i] == null)
                {
                    creepArrSize = i;
                    break;
                }
            }
            DemoPlayer = demoPlayer;
            // A demo player gets no physics body, money or timer.
            if (!demoPlayer)
            {
                PhysBody = BodyFactory.CreateCircle(Trunk.Inst.PhysWorld, Tower.basicSize, 1);
                PhysBody.BodyType = BodyType.Dynamic;
                PhysBody.UserData = this;
                // This body is in category 31 and only meets categories 15 and 16.
                PhysBody.FixtureList[0].CollisionGroup = 3;
                PhysBody.FixtureList[0].CollisionCategories = FarseerPhysics.Dynamics.Category.Cat31;
                PhysBody.FixtureList[0].CollidesWith = FarseerPhysics.Dynamics.Category.Cat15 | FarseerPhysics.Dynamics.Category.Cat16;
                // OnCollide returns false, so the contact is ignored by the solver. The cursor is
                // never pushed; it only raises collideTower.
                PhysBody.FixtureList[0].OnCollision += new OnCollisionEventHandler(OnCollide);
                Position = new Vector2(-0.9f, 0.0f);
                // The creep side starts with half the initial money, split over the team. With two
                // players each gets a quarter.
                Money = Player.creepInitialMoney / 2.0f / teamCount;
                MoneyTrickle = Player.masterMoneyTrickle / teamCount;
                MoneyTrickleAcc = Player.masterMoneyAcc / teamCount;
                MoneyLimit = Player.moneyLimit;
                // The limit is only split over teamCount - 1 when there is more than one player,
                // since one player would divide by zero. With three players each gets half the
                // limit.
                if (teamCount > 1)
                    MoneyLimit /= (teamCount - 1);
                // Each expiry raises the trickle by MoneyTrickleAcc, so income keeps growing over
                // the match.
                t = new Timer();
                t.SecondsUntilExpire = Player.masterMoneyTrickleTic;
                t.Loop = true;
                t.ExpiredEvent += new TimerExpiredHandler(t_ExpiredEvent);
            }
        }

        /// <summary>
        /// Only valid for non-demo players, since t is created only when demoPlayer is false.
        /// </summary>
        public void StartTimers()
        {
            t.Start();
        }

        private void t_ExpiredEvent(Timer timer)
        {
            MoneyTrickle += MoneyTrickleAcc;
        }

        public bool OnCollide(Fixture from, Fixture to, Contact contactType)
        {
            collideTower = true;

            return false;
        }

        public override void Update(GameTime gameTime)
        {
            // base.Update runs first so the collision check below has the last word on canPlace.
            base.Update(gameTime);

            if (collideTower)
            {
                canPlace = false;
                return;
            }
            else
                canPlace = true;
        }

        public override void Draw(GameTime gameTime)
        {
            float creepCursorWidth = Enemy.basicSize;
            float halfScreenWidth = Trunk.Inst.Width;
            Trunk.Inst.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            Vector3 scale = Vector3.One;
            // Tint by selected type: 0 green, 1 white, 2 blue, and 3 or more orange-brown.
            Vector3 teamColor = _curBuildType == 0 ? new Vector3(0.2f, 1f, 0.2f) : _curBuildType == 1 ? Vector3.One : _curBuildType == 2 ? new Vector3(0.2f, 0.2f, 1f) : new Vector3(.7f, .5f, .1f);
            Trunk.Inst.MGC.AnimationCollection.models[Trunk.Inst.MGC.AnimationCollection.Zones[_curBuildType].index].Draw(new Vector3(Position.X, _curBuildType == 3 ? Enemy.spyOffset + .05f : Enemy.enemyOffset, Position.Y),
                Position.X < 0 ? MathHelper.ToRadians(-90) : MathHelper.ToRadians(90),
                true, _curBuildType == 3 ? true : false, 0.6f, scale, false, false, teamColor);

            // These effects belong to the shared model, so settings carry to its next draw. They
            // are left with light map on, full alpha and lighting on.
            for (int i = 0; i < Trunk.Inst.MGC.AnimationCollection.models[Trunk.Inst.MGC.AnimationCollection.Zones[_curBuildType].index].SkinEffect.Length; i++)
            {
                for (int j = 0; j < Trunk.Inst.MGC.AnimationCollection.models[Trunk.Inst.MGC.AnimationCollection.Zones[_curBuildType].index].SkinEffect[i].Count; j++)
                {
                    IEffectNormal effect = Trunk.Inst.MGC.AnimationCollection.models[Trunk.Inst.MGC.AnimationCollection.Zones[_curBuildType].index].SkinEffect[i][j];
                    effect.LightMapEnabled = true;
                    effect.Alpha = 1f;
                    ((IEffectLights)effect).LightingEnabled = true;
                }
            }
        }

        public override void CircleDraw(GameTime gameTime)
        {
            float normalizedTime = Money / TrueCost;
            Trunk.Inst.MGC.AlphaEffect.Parameters["normalizedTime"].SetValue(normalizedTime);
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.AnisotropicClamp, DepthStencilState.None, RasterizerState.CullNone, Trunk.Inst.MGC.AlphaEffect);
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.MGC.PlaceCircle, TruePosition, null,
                 (Money >= TrueCost) ? new Color(0.5f, 1f, 0.5f, 1f) : new Color(1f, 0.3f, 0.3f, 1f), 0f, new Vector2(Trunk.Inst.MGC.PlaceCircle.Width, Trunk.Inst.MGC.PlaceCircle.Height) / 2f, Trunk.GetTrueSize(Tower.basicSize * 1.4f, Trunk.Inst.MGC.PlaceCircle.Width), SpriteEffects.None, 0f);
            Trunk.Inst.SpriteBatch.End();
            
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            // One pip per buy the money limit holds: a limit of 100 and a cost of 30 give 3 pips,
            // and a pip turns green once Money covers that many buys. Both values are truncated to
            // int, so TrueCost must be at least 1.
            for (int i = 0; i < (int)MoneyLimit / (int)TrueCost; i++)
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.MGC.ExtraUnit, TruePosition + new Vector2((Position.X < 0 ? 1 : -1) * Tower.basicSize, (-Tower.basicSize * 0.5f) + (i * Tower.basicSize * 0.25f)) * Trunk.Inst.Width, null,
                    ((int)Money < (i + 1) * (int)TrueCost) ? new Color(0.7f, 0.7f, 0.7f, 1f) : new Color(0.5f, 1f, 0.5f, 1f), 0f, new Vector2(Trunk.Inst.MGC.ExtraUnit.Width / 2f, Trunk.Inst.MGC.ExtraUnit.Height / 2f), Trunk.GetTrueSize(Tower.basicSize * .5f, Trunk.Inst.MGC.ExtraUnit.Width), SpriteEffects.None, 0f);
            Trunk.Inst.SpriteBatch.End();
        }

        /// <summary>
        /// Overloaded function to handle the transformation of human playerInput into a position to build the CreepPlayer.
        /// </summary>
        /// <param name="input">Human's Input Position</param>
        /// <param name="existingPos">The player's original position</param>
        /// <param name="gametime">The game time of the app</param>
        /// <returns>The Player's Position after Input Transformation</returns>

        public static Vector2 TransformInput(Vector2 input, Vector2 existingPos, GameTime gametime)
        {
            Vector2 trans = Vector2.Zero;

            //If our input does not have a value in the y portion, default to 0.  Otherwise Bad Values.
            if (float.IsNaN(input.Y))
                input.Y = 0;
            //The HalfScreen
            Vector2 playScreen = new Vector2(1, Trunk.Inst.GetVertSize());

            //Normalize our input direction
            input = Vector2.Normalize(input);
            //Flip y's position because we are on a y-axis with values increasing UNLESS it is normalized.
            input.Y = -input.Y;
            // A zero input normalizes to NaN. Y is zeroed here, and the NaN X fails the test below
            // and becomes 0, so no input leaves the cursor in place.
            if (float.IsNaN(input.Y)) input.Y = 0;
            // This scales by the half screen's diagonal. With GetVertSize 0.75 that is 1.25, so X
            // passes 1 only when the input points more than 0.8 sideways.
            input *= playScreen.Length();
            if (float.IsNaN(input.Y)) input.Y = 0;
            //If we are greater than 1 above, force our x to increase at a speed above 0.9.
            if (Math.Abs(input.X) > 1f)
            {
                // Mostly sideways input snaps X to ±0.9, jumping to that side; otherwise the
                // current X is kept.
                input.X = input.X / Math.Abs(input.X);
                input.X = input.X * 0.9f;
            }
            else
                input.X = 0;
            //Trust me, useful for the final if statement.

            if (Math.Abs(input.X) > 0)
                trans.X = input.X;
            else
                trans.X = existingPos.X;
            // Y moves at 0.9 * input.Y field units per second.
            trans.Y = existingPos.Y + (float)gametime.ElapsedGameTime.TotalSeconds * 0.9f * input.Y;
            //bounds checking to ensure creeps only spawn on their side
            trans.Y = Math.Max(-0.9f * playScreen.Y, Math.Min(0.9f * playScreen.Y, trans.Y));

            return trans;
        }

        /// <summary>
        /// Our incrementation function which handles the changing and decisional making of what unit type we are gonna build
        /// Now accessible for an outsider.
        /// </summary>
        public void IncrementCreepType()
        {
            // Wrapping at creepArrSize keeps null padding from ever being selected. creepName
            // needs an entry for each index.
            _curBuildType = (_curBuildType + 1) % creepArrSize;
            AddTypeDisplay(Trunk.Inst.G.creepName[_curBuildType]);
        }

        /// <summary>
        /// Our Decrementation function which handles the changing and decisional making of what unit type we are gonna build now accessible for an outsider.
        /// </summary>
        public void DecrementCreepType()
        {
            // C# % keeps the dividend's sign, so creepArrSize is added first. From 0 with four
            // types, (-1 + 4) % 4 gives 3.
            _curBuildType = ((_curBuildType - 1) + creepArrSize) % creepArrSize;
            AddTypeDisplay(Trunk.Inst.G.creepName[_curBuildType]);
        }
    } //End Class
} //End Namespace
