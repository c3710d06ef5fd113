using FarseerPhysics.Collision;

namespace TowerVersus
{
    /// <summary>
    /// The summed threat values of one creep type over one region of the field: what the towers there
    /// hold against that creep type, less what the creeps there bring.
    /// </summary>
    public class ThreatRegion
    {
        public AABB regionBox;
        public float threatTotal;
        public int CreepType;

        public ThreatRegion(AABB box, float total, int creepType)
        {
            regionBox = box;
            threatTotal = total;
            CreepType = creepType;
        }
    }
}
