/*
 * Wraps a ThreatTable and scales each lookup by threatMod, which is private and set only in the
 * constructor, to 1, so getThreat returns the table's value.
 */
using Microsoft.Xna.Framework;
using DPSF;
using TowerVersus.Particles;

namespace TowerVersus
{
    public class QTThreatNode
    {
        private ThreatTable threatTable;
        private float threatMod;

        public QTThreatNode(ThreatTable threatT)
        {
            this.threatTable = threatT;

            this.threatMod = 1.0f;
        }

        public float getThreat(int type)
        {
            return this.threatTable.getThreat(type)*threatMod;
        }

    }
}
