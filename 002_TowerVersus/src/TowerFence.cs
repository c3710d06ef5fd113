/*
 * Builds a fence between two towers. The fence has two parts: a static Farseer rectangle that
 * stuns enemies and nudges them sideways when they touch it, and a row of stretched wall-model
 * segments sent to the draw engine. The constructor creates the body, loads the wall model once,
 * splits the tower-to-tower distance into segments and registers one draw instruction per segment.
 * It then starts a one-second timer whose ticks call UpdateFencePosition, animating the fence into
 * place. Wall model metrics are static and shared by every fence. Death undoes each registration
 * in turn.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;

using TowerVersus.AI;

namespace TowerVersus
{
    public class TowerFence
    {
        #region TPL Members
        // Instance Members
        private Tower _srcTower;
        private Tower _destTower;

        private Body _physBody;

        // Static Members
        private static ModelDetails _wallModel;

        //Targeting
        public List<AStarCoord> blockedNodes;
        #endregion

        #region TPL Properties
        // Instance Properties
        public Tower SourceTower { set { this._srcTower = value; } get { return this._srcTower; } }
        public Tower DestTower { set { this._destTower = value; } get { return this._destTower; } }

        public Body PhysBody { set { this._physBody = value; } get { return this._physBody; } }

        public Timer RiseTimer { get; private set; }

        // Static Properties
        public static ModelDetails WallModel { set { _wallModel = value; } get { return _wallModel; } }
        #endregion

        /// <summary>
        /// True unless the fence was built with TowerFenceOptions.NoReplace. When true,
        /// UpdateFencePosition slides the fence's start point instead of raising the fence
        /// vertically.
        /// </summary>
        private readonly bool ShiftFence;
        private readonly Vector2 ShiftFenceEnd;
        /// <summary>
        /// Start point the sliding fence begins from. The end point is always the destination
        /// tower, so only the start point moves during the animation.
        /// </summary>
        private readonly Vector2 ShiftFenceStart;

        private static float wallSegmentScale;
        /// <summary>
        /// Number of wall pieces. This is the distance divided by normalWallLength, truncated, plus
        /// one, so there is always at least one piece.
        /// </summary>
        private int wallSegmentCount;
        private float wallSegmentStretch;
        private static float normalWallLength;
        private static float wallOffset;
        private static float wallSink;
        /// <summary>
        /// One draw instruction per wall segment. Each stores the index returned by AddInstruction,
        /// which later change and remove calls use.
        /// </summary>
        private DrawThread.DrawInstruction[] toDraw;
        /// <summary>
        /// Last valid facing angle. It is reused when the two end points coincide and the computed
        /// angle is NaN; it starts at 0.
        /// </summary>
        private float _angle;
        private bool dying;

        public TowerFence(Tower _src, Tower _dest, Tower otherTower, TowerFenceOptions towerFenceOptions)
        {
            this._srcTower = _src;
            this._destTower = _dest;

            // If shift fence is set to true, then move the fence from its current starting and ending position to another position.
            if (towerFenceOptions != TowerFenceOptions.NoReplace)
            {
                this.ShiftFence = true;

                // Set the starting position of the fence. That is where the fence will retract from.
                if (towerFenceOptions == TowerFenceOptions.ReplaceOne)
                {
                    // ReplaceOne starts the slide from the midpoint between the other tower and
                    // the destination, for example (0,0) and (10,0) give (5,0).
                    this.ShiftFenceStart = (otherTower.Position + _dest.Position) / 2;
                }

                else if (towerFenceOptions == TowerFenceOptions.ForwardReplace)
                {
                    this.ShiftFenceStart = otherTower.Position;
                }

                // Set the ending position of the fence. That is where that fence will rise to.
                this.ShiftFenceEnd = _dest.Position;

                // Front and end of fence are properly set now above.
            }

            this.dying = false;

            // The rectangle is as long as the tower gap, basicSize/2 thick and centered between
            // the towers. It lies along X until the rotation below is applied.
            this._physBody = BodyFactory.CreateRectangle(
                Trunk.Inst.PhysWorld,
                Vector2.Distance(this._srcTower.Position, this._destTower.Position),
                Tower.basicSize / 2,
                1f,
                (this._destTower.Position + this._srcTower.Position) / 2);
            Fixture srcFix = this._physBody.FixtureList[0];

            this._physBody.BodyType = BodyType.Static;
            this._physBody.FixtureList[0].CollisionGroup = 1;
            this._physBody.FixtureList[0].CollisionCategories = Category.Cat19;
            // The fence only reports contacts with categories 2 and 4. OnCollide reacts only to
            // category 2.
            this._physBody.FixtureList[0].CollidesWith = Category.Cat2 | Category.Cat4;
            this._physBody.FixedRotation = true;

            this._physBody.FixtureList[0].OnCollision += new OnCollisionEventHandler(OnCollide);
            this._physBody.UserData = this;
            // The facing angle is measured from -Y, so subtracting 90° aligns the rectangle's
            // X-length with the tower line. For example, a direction of (1,0) gives π/2 − π/2 = 0.
            this._physBody.Rotation = this.GetFacingAngle - MathHelper.ToRadians(90);

            this.blockedNodes = new List<AStarCoord>(20);
            // The model must be loaded before normalWallLength is used on the next lines. The
            // first fence built loads it for all fences.
            if (TowerFence.WallModel == null)
            {
                TowerFence.LoadTowerFenceModel();
            }

            float length = Vector2.Distance(_src.Position, _dest.Position);
            this.wallSegmentCount = (int)(length / normalWallLength);
            ++this.wallSegmentCount;

            // Shrinks the pieces so they exactly fill the gap. For example, a length of 100 with
            // normalWallLength 30 gives 4 pieces, each stretched to 100/4/30 ≈ 0.83.
            this.wallSegmentStretch = length / this.wallSegmentCount / normalWallLength;

            // The draw instructions must exist before UpdateFencePosition runs, because that
            // method indexes toDraw.
            this.CreateFenceEffect();

            this.UpdateFencePosition(0.0f);

            // Rise the fence up.
            this.RiseTimer = new Timer();
            this.RiseTimer.Loop = false;
            this.RiseTimer.MillisecondsUntilExpire = (float)TimeSpan.FromSeconds(1.0).TotalMilliseconds;
            this.RiseTimer.UpdateEvent += new TimerUpdateHandler(this.RiseTimer_UpdateEvent);
            this.RiseTimer.ExpiredEvent += new TimerExpiredHandler(this.RiseTimer_ExpiredEvent);
            this.RiseTimer.Start();
        }

        #region Public member methods
        #region Timer event handlers.
        private void RiseTimer_UpdateEvent(Timer timer)
        {
            // The offset goes from 1 toward 0 as the timer progresses, assuming Delta grows from 0
            // to 1. An offset of 1 means fully sunk or fully shifted; 0 means in place.
            this.UpdateFencePosition(1.0f - timer.Delta);
        }

        private void RiseTimer_ExpiredEvent(Timer timer)
        {
            // Snaps the fence to its final resting position when the timer expires.
            this.UpdateFencePosition(0.0f);
        }
        #endregion

        /// <summary>
        /// offset is the remaining fraction of the animation. A sliding fence interpolates its end
        /// points; a fixed fence keeps its layout and only lowers each segment by offset × 2 ×
        /// basicHeight.
        /// </summary>
        public void UpdateFencePosition(float offset)
        {
            if (this.ShiftFence)
            {
                // Fences are not fixed. They are moving.
                Vector2 pos = Vector2.Lerp(this.ShiftFenceStart, this.SourceTower.Position, 1.0f - offset);
                Vector2 point = Vector2.Lerp(this.ShiftFenceEnd, this.DestTower.Position, 1.0f - offset);
                Vector3 newPos = new Vector3(pos.X, TowerFence.wallSink, pos.Y);
                Vector3 newPoint = new Vector3(point.X, TowerFence.wallSink, point.Y);
                Vector3 dir = Vector3.Normalize(newPoint - newPos);
                // Segments are re-stretched every tick so the same piece count always spans the
                // current length exactly.
                float modSegmentLength = Vector3.Distance(newPos, newPoint) / this.wallSegmentCount;
                float modStretch = modSegmentLength / normalWallLength;
                Vector3 pieceSpacing = dir * normalWallLength * modStretch;
                // The same signed angle from -Y as GetFacingAngle, but computed from the
                // interpolated points.
                float angle = (float)Math.Acos(Vector2.Dot(-Vector2.UnitY, Vector2.Normalize(point - pos)));
                if (Vector2.Normalize(point - pos).X < 0.0f)
                {
                    angle *= -1.0f;
                }

                // If angle isn't NaN, update angle. NaN can be caused if the 2 points are equal.
                if (!float.IsNaN(angle))
                {
                    this._angle = angle;
                }
 
                for (int i = 0; i < this.toDraw.Length; i++)
                {
                    // Each piece starts i spacings along the line, plus wallOffset scaled by the
                    // stretch, so the model's minimum X edge sits on the piece start.
                    this.toDraw[i].rootPosition = newPos + (i * pieceSpacing) + dir * TowerFence.wallOffset * modStretch;
                    this.toDraw[i].drawPosition = this.toDraw[i].rootPosition;
                    this.toDraw[i].scale = modStretch;
                    this.toDraw[i].rotation = angle - MathHelper.ToRadians(90);
                    Trunk.Inst.MGC.drawEngine.AddChangeInstruction(this.toDraw[i]);
                }
            }

            else  // Fences are fixed.
            {
                for (int i = 0; i < this.toDraw.Length; i++)
                {
                    // The root position stays unchanged, so the sinking offset never accumulates
                    // between ticks.
                    this.toDraw[i].drawPosition = this.toDraw[i].rootPosition + (offset * 2.0f * Tower.basicHeight) * (Vector3.Down);
                    Trunk.Inst.MGC.drawEngine.AddChangeInstruction(this.toDraw[i]);
                }
            }
        }

        public static void LoadTowerFenceModel()
        {
            TowerFence.WallModel = new ModelDetails(
                "Models/Towers/Wall",
                "Models/Towers/WallTex",
                "Models/Towers/WallNormal",
                Tower.basicSize / 4,
                "", true, false, 20f);

            BoundingBox modelBox = (BoundingBox)TowerFence.WallModel.Model.Tag;
            TowerFence.wallSegmentScale = TowerFence.WallModel.ModelScale;
            // Pieces are spaced at 95% of the model's scaled X extent, so neighbouring pieces
            // overlap slightly.
            TowerFence.normalWallLength = (modelBox.Max.X - modelBox.Min.X) * 0.95f * TowerFence.wallSegmentScale;
            // Raises each piece by its scaled minimum Y so the model's bottom sits at height 0.
            TowerFence.wallSink = -modelBox.Min.Y * TowerFence.wallSegmentScale;
            // Shift along the fence that moves the model's minimum X edge to the piece's anchor
            // point.
            TowerFence.wallOffset = -modelBox.Min.X * TowerFence.wallSegmentScale;
        }

        private void CreateFenceEffect()
        {
            // This uses the static metrics set by LoadTowerFenceModel and wallSegmentStretch set
            // in the constructor, so it must run after both.
            this.toDraw = new DrawThread.DrawInstruction[this.wallSegmentCount];

            Vector3 newPos = new Vector3(SourceTower.Position.X, TowerFence.wallSink, SourceTower.Position.Y);
            Vector3 newPoint = new Vector3(DestTower.Position.X, TowerFence.wallSink, DestTower.Position.Y);
            Vector3 dir = Vector3.Normalize(newPoint - newPos);

            Vector3 pieceSpacing = dir * TowerFence.normalWallLength * this.wallSegmentStretch;

            for (int i = 0; i < this.wallSegmentCount; ++i)
            {
                this.toDraw[i] = new DrawThread.DrawInstruction(
                    0,
                    DrawThread.DrawType.TowerFence,
                    Vector2.Zero,
                    this.GetFacingAngle - MathHelper.ToRadians(90),
                    Color.White);

                this.toDraw[i].rootPosition = newPos + (i * pieceSpacing) + dir * TowerFence.wallOffset * this.wallSegmentStretch;

                this.toDraw[i].drawPosition = this.toDraw[i].rootPosition;

                this.toDraw[i].scale = this.wallSegmentStretch;

                // The returned index is kept so UpdateFencePosition can change the instruction and
                // Death can remove it.
                this.toDraw[i].index = Trunk.Inst.MGC.drawEngine.AddInstruction(this.toDraw[i]);
            }
        }

        /// <summary>
        /// Handles only category 2 fixtures, whose body UserData is cast to Enemy. Returning false
        /// tells Farseer to ignore the contact, so the fence never blocks bodies physically and
        /// only applies the stun and push.
        /// </summary>
        public bool OnCollide(Fixture from, Fixture to, Contact contact)
        {
            if ((to.CollisionCategories & Category.Cat2) != 0)
            {
                Enemy enemy = (Enemy)to.Body.UserData;
                enemy.Stun(0.5f);
                Vector2 dir = this.Direction;
                // A quarter turn of the source-to-destination direction. Enemies are always pushed
                // to the same side of the fence, whichever side they hit from.
                dir = new Vector2(dir.Y, -dir.X);
                enemy.Push_NoResist(Vector2.Normalize(dir) * 0.1f);
            }
            return false;
        }

        public bool IsSource(Tower testTower)
        {
            bool result = false;
            // Compares against the source tower only, so the destination tower gives false.
            if (this._srcTower == testTower)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Removes the timer, the physics body, the fence's entry in both towers' fence lists, the
        /// pathfinding entry and every draw instruction. RiseTimer is set to null afterwards, so a
        /// second call would throw.
        /// </summary>
        public void Death()
        {
            this.dying = true;
            // Stopped before the draw instructions are removed, so no timer tick can change a
            // removed index.
            this.RiseTimer.Stop();
            this.RiseTimer = null;
 
            Trunk.Inst.PhysWorld.RemoveBody(this._physBody);

            this._srcTower.Fences.Remove(this);
            this._destTower.Fences.Remove(this);

            Trunk.Inst.MGC.Targeting.StarEngine.RemoveFence(this);

            for (int i = 0; i < this.toDraw.Length; i++)
            {
                Trunk.Inst.MGC.drawEngine.RemoveInstruction(this.toDraw[i].index);
            }
        }

        public void Update(GameTime gametime)
        {
        }

        public static void DrawItem(DrawThread.DrawInstruction toDraw)
        {
            // The rotation is negated for the model's frame, and only X is scaled, by the segment
            // stretch, so pieces lengthen along the fence.
            TowerFence.WallModel.Draw(toDraw.drawPosition, -toDraw.rotation, true, false, Matrix.CreateScale(toDraw.scale, 1.0f, 1.0f), 1.0f, Vector3.Zero, true, true);
        }

        /// <summary>
        /// Returns the source when given the destination. Any other tower, including one not on
        /// this fence, yields the destination.
        /// </summary>
        public Tower GetOppositeTower(Tower t)
        {
            if (this.DestTower == t)
            {
                return this.SourceTower;
            }

            return this.DestTower;
        }
        #endregion

        #region Protected Properties
        protected Vector2 Direction
        {
            get
            {
                // If both towers share a position, normalizing the zero vector yields NaN
                // components.
                return Vector2.Normalize(this._destTower.Position - this._srcTower.Position);
            }
        }

        /// <summary>
        /// Signed angle between -Y and the fence direction, positive when X ≥ 0. For example,
        /// (0,-1) gives 0 and (-1,0) gives −π/2. The getter also stores a valid result in _angle.
        /// </summary>
        protected float GetFacingAngle
        {
            get
            {
                float angle = (float)Math.Acos(Vector2.Dot(-Vector2.UnitY, this.Direction));
                if (this.Direction.X < 0.0f)
                {
                    angle *= -1.0f;
                }

                // If angle isn't NaN, update angle. NaN can be caused if the 2 points are equal.
                if (!float.IsNaN(angle))
                {
                    this._angle = angle;
                }

                return this._angle;
            }
        }
        #endregion
    }
}
