/*
 * Captures a tower for path planning by keeping the tower and copying its position at construction
 * time, and it holds the first physics fixture's shape cast to a CircleShape.
 */
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;

namespace TowerVersus.AI
{
    public class TowerPathMetadata
    {
        public TowerBase Tower { get; set; }
        public Vector2 Position;
        public CircleShape TowerShape;
        
        public TowerPathMetadata(TowerBase t)
        {
            Tower = t;
            Position = t.Position;
            TowerShape = (CircleShape)this.Tower.PhysBody.FixtureList[0].Shape;
        }
    }
}
