/*
 * A tower-placement cursor used without physics: it passes true as the demo flag to the
 * TowerPlayer constructor, so no body is created and Position lives in a plain field. View looks
 * straight down the Y axis onto the origin and Proj is orthographic, 2 units wide by twice the
 * vertical size, so world X/Z fill the view. Each Update runs the cached base checks and then
 * re-tests the alpha map directly at the current position. Draw shows the base and tower models
 * tinted green or red by that result.
 */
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
using TowerCore.Runtime;

namespace TowerVersus
{
    public class DemoTowerPlayer : TowerPlayer
    {
        Vector2 _pos;
        /// <summary>
        /// This setter never sets positionDirty, so CanPlaceCached alone would keep its first
        /// result after a move; Update therefore also calls CanPlace(Position) directly.
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return _pos;
            }
            set
            {
                _pos = value;
            }
        }

        public Matrix View { get; private set; }
        public Matrix Proj { get; private set; }

        public DemoTowerPlayer(TowerBasis[] towerList)
            : base(towerList, 0, true)
        {
            // With no physics body, OnCollide never fires, so this starts the cursor as placeable
            // with the collision flag cleared.
            ClearCanPlace();
            View = Matrix.CreateLookAt(new Vector3(0, 1, 0), Vector3.Zero, Vector3.Forward);
            Proj = Matrix.CreateOrthographic(2, 2*Trunk.Inst.GetVertSize(), 0.1f, 10f);
        }

        public void ClearCanPlace()
        {
            canPlace = true;
            collideTower = false;
        }

        public int BuildTowerIndex
        {
            get { return _curBuildType; }
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The uncached test means a moved cursor re-reads the alpha-map pixel on every frame.
            canPlace = canPlace && CanPlace(Position);
        }

        public override void Draw(GameTime gameTime)
        {
            Trunk.Inst.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            Vector3 drawColor = Vector3.One;
            Vector3 tint = canPlace ? new Vector3(.2f, 1f, .2f) : new Vector3(1f, .1f, .1f);
            // The 2D Y position becomes the 3D Z coordinate. The zone index 5 + _curBuildType
            // picks the model for the selected type, drawn Tower.basicHeight above the base.
            Trunk.Inst.MGC.AnimationCollection.models[Trunk.Inst.MGC.AnimationCollection.Zones[(int)Zones.TowerDead].index].Draw(new Vector3(Position.X, HeightOffset, Position.Y), 0f,
                    false, false, 0.6f, drawColor, true, false, tint);
            Trunk.Inst.MGC.AnimationCollection.models[Trunk.Inst.MGC.AnimationCollection.Zones[5 + _curBuildType].index].Draw(
                new Vector3(Position.X, Tower.basicHeight + HeightOffset, Position.Y), 0f,
                    false, false, 0.6f, drawColor, true, false,
                    tint);
        }


    }
}
