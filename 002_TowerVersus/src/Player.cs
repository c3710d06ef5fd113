/*
 * A base class for a player cursor. Position comes from a physics body, and a dirty flag is raised
 * when it moves. Money trickles in each Update and is capped at MoneyLimit. CanPlace(destination)
 * reads one pixel of the alpha-map texture on the graphics thread and refuses spots near the
 * screen edge or over dark pixels. Subclasses override Position, Update, the draw methods,
 * TrueCost and TrueSize, set the canPlace field and must allocate curPixel before calling
 * CanPlace(destination). GenerateBoundingRegions splits the play area into a grid of AABBs. A
 * single PlayerTypeDisplay can be attached at a time.
 */
using System.Collections.Generic;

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
    public class Player
    {
        public PlayerIndex PlayerIndex { get; set; }

        public Body PhysBody { get; set; }

        public virtual Vector2 Position 
        {
            get
            {
                return PhysBody.Position;
            }
            set
            {
                // Moves smaller than about 0.000316 units (squared length 0.0000001) are ignored,
                // so tiny corrections do not raise positionDirty and invalidate the cached
                // placement result.
                if ((PhysBody.Position - value).LengthSquared() > .0000001f)
                {
                    positionDirty = true;
                    PhysBody.Position = value;
                }
            } 
        }

        protected bool positionDirty = true;
        public static float cursorSpeed = .5f;
        public Vector2 TruePosition
        {
            get
            {
                return Trunk.GetTruePosition(Position);
            }
        }

        public Vector2 TruePosition2D
        {
            get
            {
                return Trunk.GetTruePosition2D(Position);
            }
        }

        public float Money { get; set; }

        public float MoneyLimit { get; set; }

        public float MoneyTrickle { get; set; }

        public float MoneyTrickleAcc { get; set; }

        public PlayerTypeDisplay TypeDisplay { get; set; }

        public static float towerInitialMoney = 200f;
        public static float creepInitialMoney = 0;
        public static float masterMoneyTrickle = 8f;
        public static float masterMoneyTrickleTic = 20;
        public static float masterMoneyAcc = 1.8f;

        public static float moneyLimit = 200;

        public InputPlayer PlayerInputState
        {
            get
            {
                return InputState.Instance.Players[PlayerIndex];
            }
        }

        #region update

        public virtual void Update(GameTime gameTime)
        {
            // Money grows linearly with frame time. For example, a trickle of 8 over a 0.5 s frame
            // adds 4, and then the total is clamped to MoneyLimit.
            Money += (float)(gameTime.ElapsedGameTime.TotalSeconds) * MoneyTrickle;
            if (Money > MoneyLimit)
            {
                Money = MoneyLimit;
            }
        }

        public virtual void Draw(GameTime gameTime)
        {

        }

        public virtual void CircleDraw(GameTime gameTime)
        {

        }

        public virtual float TrueCost
        {
            get { return 1; }
        }

        public virtual float TrueSize
        {
            get { return 1; }
        }

        /// <summary>
        /// Returns the value last stored by a subclass Update; it does not re-test the position.
        /// </summary>
        public bool CanPlace()
        {
            return canPlace;
        }

        public bool CanPlace(Vector2 destination)
        {
            bool canPlace = true;//test against alpha map
            Vector2 arrayPos = Trunk.GetTruePosition2D(destination);
            float unsafeZone = 20;
            // The destination must be more than 20 pixels inside every screen edge. Anything
            // closer is rejected without reading the texture.
            if (arrayPos.X > unsafeZone && arrayPos.X < Trunk.Inst.Width - unsafeZone
                && arrayPos.Y > unsafeZone && arrayPos.Y < Trunk.Inst.Height - unsafeZone)
            {
                // This reads one pixel into curPixel, so curPixel must already hold at least one
                // element.
                Trunk.Inst.OnGraphicsThread(() => Trunk.Inst.G.AlphaMapUpdate.GetData<Color>(0, GetArrayIndex(destination), curPixel, 0, 1));
                // The threshold is 178.5, so a red channel of 179 or more is needed for the spot
                // to count as placeable.
                if (curPixel[0].R < 0.7 * 255)
                {
                    canPlace = false;
                }

            }
            else
            {
                canPlace = false;
            }
            return canPlace;
        }

        public static Rectangle GetArrayIndex(Vector2 position)
        {
            // The position is scaled by 0.75 before conversion and then integer-divided by 4. For
            // example, converted coordinates (401, 243) select the 1×1 rectangle at (100, 60).
            var arrayPos = Trunk.GetTruePosition2D(position*(.75f));
            return new Rectangle((int)arrayPos.X / 4,(int)arrayPos.Y / 4,1,1);
        }

        protected Color[] curPixel;

        public static List<AABB> GenerateBoundingRegions(int numberOfRows, int numberOfColumns)
        {
            List<AABB> boundingRegions = new List<AABB>(numberOfRows * numberOfColumns);
            const float width = 2f;
            // Regions span X from -1 to 1 and Y over 99% of twice the vertical size, centred on 0.
            float height = Trunk.Inst.GetVertSize() * 2f * .99f;
            const float xOffset = 1;
            float yOffset = height / 2f;
            var widthPerRegion = width / numberOfColumns;
            var heightPerRegion = height / numberOfRows;
            // Columns form the outer loop, so region (column i, row k) sits at list index i *
            // numberOfRows + k. For example, 2 rows by 2 columns gives widths of 1, with X ranges
            // [-1,0] and [0,1]. Zero rows or columns return an empty list, while a negative
            // product makes the List capacity throw.
            for (int i = 0; i < numberOfColumns; i++)
            {
                for (int k = 0; k < numberOfRows; k++)
                {
                    Vector2 first = new Vector2(widthPerRegion * i - xOffset, heightPerRegion * k - yOffset);
                    var second = new Vector2(first.X + widthPerRegion, first.Y + heightPerRegion);
                    boundingRegions.Add(new AABB(first, second));
                }
            }
            return boundingRegions;
        }

        /// <summary>
        /// These two fields hold the cache that TowerPlayer.CanPlaceCached checks along with
        /// positionDirty.
        /// </summary>
        protected bool isPlaceResultCached = false;
        protected bool placeResultCached = false;

        protected bool canPlace;

        public void AddTypeDisplay(string unitName)
        {
            // Any existing display is stopped before it is replaced, so only one stays active.
            if (TypeDisplay != null)
            {
                RemoveTypeDisplay();
            }
            TypeDisplay = new PlayerTypeDisplay(unitName, this);
        }
        /// <summary>
        /// This assumes a display exists. Calling it when TypeDisplay is null throws.
        /// </summary>
        public void RemoveTypeDisplay()
        {
            TypeDisplay.Stop();
            TypeDisplay = null;
        }

        public void DrawTypeDisplay()
        {
            if (TypeDisplay != null)
            {
                TypeDisplay.Draw();
            }
        }

        #endregion

    }
}
