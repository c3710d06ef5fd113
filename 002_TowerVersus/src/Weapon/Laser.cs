/*
 * A tower's laser beam as a reusable object: a kinematic rectangle in the physics world that
 * damages creep bodies it touches, plus a draw instruction registered with the draw engine. A new
 * laser is built, parked and immediately marked out of the world. ResetLaser aims it from a start
 * point toward a target, lays the body along the beam and adds it to MGC.Lasers and the draw
 * engine. Update counts down its lifetime and takes it out again, while a hit parks and disables
 * the body. DrawItem and DrawLight are static and work only from a DrawInstruction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using TowerVersus.DrawThread;

namespace TowerVersus
{
    public class Laser
    {
        public static float laserWidth = 0.007f;
        public static float laserTime = .3f;
        /// <summary>
        /// Sprite X scale for the 2D beam. Every constructor recomputes it from laserLength and the
        /// light texture width, and all lasers share it.
        /// </summary>
        public static float laserLength2D;
        public static float laserLength = 2.0f;
        private Body _physBody; //2D body for this laser.         

        //model
        private static Model _laserModel;

        /// The body of this laser in the phyiscal world.
        public Body PhysBody
        {
            get
            {
                return _physBody;
            }
            set
            {
                _physBody = value;
            }
        }

        //This is the true position in the XNA world, not the physical
        //world.  Primarily used for drawing.  For physical position and
        //movement use PhysBody.
        public Vector2 TruePosition
        {
            get
            {
                return Trunk.GetTruePosition(_physBody.Position);
            }
        }

        public static Model LaserModel
        {
            get { return _laserModel; }
            set { _laserModel = value; }
        }

        //helpers
        private bool dying;
        private float damagePower;
        private Tower towerSrc;
        private Vector2 towerStart;
        private Vector2 aimEnd;
        /// <summary>
        /// Length of the cached model along X after LoadLaserModel's scale; DrawItem divides by it
        /// to stretch the model to the wanted length.
        /// </summary>
        private static float baseLaserLength;
        private float aimAngle;

        //flow control
        private float _remainTime;
        private bool deactivate;
        /// <summary>
        /// True while the laser is in MGC.Lasers; AddToWorld and Destroy check it so neither acts
        /// twice.
        /// </summary>
        private bool inWorld;

        //draw helper
        DrawThread.DrawInstruction toDraw;

        public float RemainTime
        {
            get { return _remainTime; }
            set { _remainTime = value; }
        }


        public Laser(Vector2 start, Vector2 target, float damage, Tower _towerSrc)
        {
            damagePower = damage;
            towerSrc = _towerSrc;
            towerStart = start;
            Vector2 dir = Vector2.Normalize(target - start);
            // The beam always runs laserLength from the start toward the target, however far away
            // the target is.
            aimEnd = start + dir * laserLength;

            // GetFacingAngle measures from -Y, so subtracting 90 degrees lays the body's long X
            // axis along the beam. Aiming along +X gives acos(0) = 90 degrees, so aimAngle is 0;
            // aiming along -X gives -90 and then -180.
            aimAngle = GetFacingAngle() - MathHelper.ToRadians(90);
            _remainTime = Laser.laserTime;
            laserLength2D = Trunk.GetTrueSize(laserLength, Trunk.Inst.MGC.LaserLightTex.Width);
            deactivate = false;

            _physBody = BodyFactory.CreateRectangle(Trunk.Inst.PhysWorld, laserLength, laserWidth, 1.0f);
            _physBody.BodyType = BodyType.Kinematic;
            _physBody.LinearVelocity = Vector2.Zero;
            _physBody.Position = new Vector2(0f, 2f); 
            _physBody.FixedRotation = true;
            _physBody.UserData = this;
            // Category 19 colliding only with category 2 limits contacts to creep bodies.
            _physBody.FixtureList[0].CollisionGroup = 1;
            _physBody.FixtureList[0].CollisionCategories = Category.Cat19;
            _physBody.FixtureList[0].CollidesWith = Category.Cat2;
            _physBody.FixtureList[0].OnCollision += CreepCollHandler;
            inWorld = true;
            if (LaserModel == null)
            {
                LoadLaserModel();
            }
            // Calling Destroy right after setting inWorld leaves a new laser marked dying and out
            // of MGC.Lasers, with its body parked at (0, 2), until ResetLaser brings it in.
            Destroy();
        }

        //caching the base laser model
        public static void LoadLaserModel()
        {
            LaserModel = Trunk.Inst.Content.Load<Model>("Models/Laser");
            MainGameComponent.EnableDefaultLighting(LaserModel);
            
            //this transform matrix will proportionally scale the height and width to some base size
            //currently uses laser width at LaserWidth already defined above.
            float scale;
            // The model's Tag must hold its BoundingBox. scale maps half the model's Z depth to
            // laserWidth: a depth of 2 gives a scale of 0.007, and an X length of 100 then gives a
            // baseLaserLength of 0.7.
            BoundingBox temp = (BoundingBox)LaserModel.Tag;
            scale = laserWidth/((temp.Max.Z - temp.Min.Z)/2.0f);
            baseLaserLength = scale * (temp.Max.X - temp.Min.X);
            
            // Each call multiplies the root bone by scale again, so the constructor loads the
            // model only while LaserModel is null.
            LaserModel.Bones[0].Transform =  LaserModel.Bones[0].Transform * (Matrix.CreateScale(scale));
        }

        /// <summary>
        /// Reset Laser power and position
        /// </summary>
        /// <param name="start"></param>
        /// <param name="target"></param>
        public void ResetLaser(Vector2 start, Vector2 target)
        {
            towerStart = start;
            Vector2 dir = Vector2.Normalize(target - start);
            aimEnd = start + dir * laserLength;
            aimAngle = GetFacingAngle() - MathHelper.ToRadians(90);
            _remainTime = Laser.laserTime;
            deactivate = false;
            _physBody.Rotation = aimAngle;
            // Centering the body on the beam's midpoint makes the rectangle span from start to
            // aimEnd.
            _physBody.Position = (towerStart + aimEnd) / 2.0f;

            // 2D drawing uses the start point with a left-middle sprite origin. 3D drawing uses
            // the midpoint at height 0.08, with physics Y mapped to Z.
            toDraw = new DrawThread.DrawInstruction(0, DrawType.Laser, towerStart, aimAngle, Color.White);
            
            if(Trunk.Inst.G.Draw2D){
                toDraw.scale = laserLength2D;
            }
            else
            {
                toDraw.scale = laserLength;
            }

            toDraw.drawPosition = new Vector3(_physBody.Position.X, .08f, _physBody.Position.Y);
            AddToWorld();
        }

        private void AddToWorld()
        {
            if (!inWorld)
            {
                dying = false;
                _physBody.Enabled = true;
                Trunk.Inst.MGC.Lasers.Add(this);
                inWorld = true;
                toDraw.index = Trunk.Inst.MGC.drawEngine.AddInstruction(toDraw);
            }
        }

        //to destroy laser on hit or after time limit
        private void Destroy()
        {
            if (inWorld)
            {
                dying = true;
                Trunk.Inst.MGC.Lasers.Remove(this);
                inWorld = false;
                if (toDraw.index > 0)
                {
                    Trunk.Inst.MGC.drawEngine.RemoveInstruction(toDraw.index);
                }
            }
        }

        private void Disable()
        {
            _physBody.Enabled = false;
            _physBody.Position = new Vector2(0, 2f);
        }



        protected float GetFacingAngle()
        {
            float theta = (float)Math.Acos(Vector2.Dot(-Vector2.UnitY, Direction));
            if (Direction.X < 0)
                theta *= -1;
            return theta;
        }

        protected Vector2 Direction
        {
            get
            {
                return Vector2.Normalize(aimEnd - towerStart);
            }
        }

        /// <summary>
        /// Handles damage delivery and laser lifetime after collision detection
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="contactType"></param>
        /// <returns></returns>
        public bool CreepCollHandler(Fixture from, Fixture to, Contact contactType)
        {
            // Damage is skipped once the laser is dying. A category-2 fixture's body must hold an
            // Enemy in UserData for this cast.
            if (!dying)
            {
                if (to.CollisionCategories == Category.Cat2) //creep body
                {
                    ((Enemy)to.Body.UserData).TakeDamage(damagePower, towerSrc);
                }
            }
            // Every contact sets deactivate, so the next Update parks the body while the drawn
            // beam stays until its time runs out. Returning false makes Farseer ignore the
            // contact, so the beam never pushes creeps.
            deactivate = true;
            return false;
        }

        public void FullDestroy()
        {
            // Only this removes the body from the physics world; Destroy and Disable leave it
            // there.
            if (Trunk.Inst.PhysWorld.BodyList.Contains(_physBody))
            {
                Trunk.Inst.PhysWorld.RemoveBody(_physBody);
            }
        }

        /// <summary>
        /// Update flow, collison detection and shooting.
        /// </summary>
        /// <param name="gametime"></param>
        public void Update(GameTime gametime)
        {
            if (!dying)
            {
                //switch to middle of physics world for future deployment
                if (deactivate)
                {
                    Disable();
                    deactivate = false;
                }

                _remainTime -= (float)gametime.ElapsedGameTime.TotalSeconds;
                // laserTime is 0.3 s, so at 60 updates per second the laser is taken out after
                // about 19 updates.
                if (_remainTime < 0)
                {
                    Destroy();
                }
            }
            else
            {
                Destroy();
            }
        }


        /// <summary>
        /// Draws itself
        /// </summary>
        public static void DrawItem(DrawInstruction toDraw)
        {
            if (Trunk.Inst.G.Draw2D)
            {
                // The origin (0, height/2) pivots the sprite at the middle of its left edge, so
                // the sprite extends from the start point in the rotation's direction.
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.MGC.LaserTex, Trunk.GetTruePosition(toDraw.position), null, Color.White, toDraw.rotation,
                                    new Vector2(0, Trunk.Inst.MGC.LaserTex.Height) / 2.0f, 
                                    new Vector2(toDraw.scale, Trunk.GetTrueSize(Laser.laserWidth, Trunk.Inst.MGC.LaserTex.Height)), SpriteEffects.None, 0);
            }
            else
            {
                Matrix worldMatrix = Matrix.CreateScale(toDraw.scale / baseLaserLength, 1f, 1f) * Matrix.CreateRotationY(-toDraw.rotation) * Matrix.CreateTranslation(toDraw.drawPosition);
                LaserModel.Draw(worldMatrix, Trunk.Inst.View, Trunk.Inst.Projection);
            }
        }

        /// <summary>
        /// Draws light for the laser
        /// </summary>
        /// <param name="toDraw"></param>
        public static void DrawLight(DrawInstruction toDraw)
        {
            // The glow is 4.5 times the beam's width and always takes its length from
            // laserLength2D.
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.MGC.LaserLightTex, Trunk.GetTruePosition(toDraw.position), null, Color.White, toDraw.rotation,
                                        new Vector2(0, Trunk.Inst.MGC.LaserLightTex.Height) / 2.0f,
                                        new Vector2(Laser.laserLength2D, Trunk.GetTrueSize(Laser.laserWidth * 4.5f, Trunk.Inst.MGC.LaserLightTex.Height)), SpriteEffects.None, 0);
            
        }

        ~Laser() { 
        }

    }
}
