// Stand-in for Farseer Physics 3 (see World.cs): the axis-aligned box AABB.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    public struct AABB
    {
        /// <summary>
        /// Internal in this stub, unlike Farseer, where LowerBound and UpperBound are public fields
        /// that game code can read and set.
        /// </summary>
        internal Vector2 LowerBound;
        internal Vector2 UpperBound;

        public AABB(Vector2 min, Vector2 max)
        {
            LowerBound = min;
            UpperBound = max;
        }

        public AABB(Vector2 center, float width, float height)
            : this(center - new Vector2(width, height) / 2f, center + new Vector2(width, height) / 2f)
        {
        }

        public Vector2 Center
        {
            get { return (LowerBound + UpperBound) / 2f; }
        }

        /// <summary>
        /// Half the width and half the height.
        /// </summary>
        public Vector2 Extents
        {
            get { return (UpperBound - LowerBound) / 2f; }
        }

        public bool Contains(ref Vector2 point)
        {
            return point.X >= LowerBound.X && point.X <= UpperBound.X
                && point.Y >= LowerBound.Y && point.Y <= UpperBound.Y;
        }

        internal bool Overlaps(ref AABB other)
        {
            return LowerBound.X <= other.UpperBound.X && other.LowerBound.X <= UpperBound.X
                && LowerBound.Y <= other.UpperBound.Y && other.LowerBound.Y <= UpperBound.Y;
        }

        internal bool Holds(ref AABB other)
        {
            return LowerBound.X <= other.LowerBound.X && other.UpperBound.X <= UpperBound.X
                && LowerBound.Y <= other.LowerBound.Y && other.UpperBound.Y <= UpperBound.Y;
        }
    }
}
