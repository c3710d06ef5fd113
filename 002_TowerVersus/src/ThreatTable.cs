/*
 * Holds threat values indexed by creep type. The constructor keeps the caller's array reference
 * and getTable returns that same array, so changes through either are shared.
 */
namespace TowerVersus
{
    public class ThreatTable
    {
        private float[] threatTable;

        public ThreatTable(float[] table)
        {
            threatTable = table;
        }

        public float getThreat(int creep)
        {
            return threatTable[creep];
        }

        public float[] getTable()
        {
            return threatTable;
        }
    }
}
