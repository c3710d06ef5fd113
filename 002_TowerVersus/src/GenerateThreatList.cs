/*
 * Surveys threat over a grid of bounding regions and spreads the work across frames. It runs one
 * quad-tree query per region, then waits several frames before storing the sums and querying the
 * next region. The ElementBack callback adds each threat node's four threat values into
 * threatCounts for the region in progress. Once the last region is recorded, ShouldPop sorts the
 * collected ThreatRegion entries and publishes them with a timestamp on the main game component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;

namespace TowerVersus
{
    class GenerateThreatList : CreepPlayerState
    {

        private int curRegion = -1;
        private int cycleCount;
        private AICreepPlayer AIPlayer;
        private bool done;
        private QuadTree<QTThreatNode> qtree;
        private QTThreatNode curNode;
        private List<AABB> regions;
        private AABB bb;
        private List<ThreatRegion> threatRegions;
        private float[] threatCounts;

        public GenerateThreatList(AICreepPlayer player)
            : base()
        {
            AIPlayer = player;
            qtree = Trunk.Inst.MGC.ThreatQuadTree;
            regions = new List<AABB>(100);
            regions = Player.GenerateBoundingRegions(3, 2);
            // Starting at -4 makes the first Update take the start branch, which queries region 0
            // without recording anything.
            cycleCount = -4;
            threatRegions = new List<ThreatRegion>(100);
        }

        public override void Update(GameTime gametime)
        {
            // After a query, cycleCount runs from 0 to 5 over five calls. The next call stores
            // four entries for the finished region, one per threat index, and then queries the
            // next region, so each region costs six Updates.
            if (cycleCount > 4)
            {
                for (int i = 0; i < threatCounts.Length; i++)
                {
                    threatRegions.Add(new ThreatRegion(bb, threatCounts[i],i));
                }

                //end of the line
                curRegion++;
                if (curRegion >= regions.Count)
                {
                    done = true;
                    return;
                }

                cycleCount = 0;
                threatCounts = new float[4] { 0, 0, 0, 0 };
                bb = regions[curRegion];
                qtree.QueryAABB(this.ElementBack, ref bb);
                return;
            }

            //covers the initial 4
            if (cycleCount == -4)
            {

                //end of the line
                curRegion++;
                // With no regions at all, the first call ends the survey here and nothing is
                // recorded.
                if (curRegion >= regions.Count)
                {
                    done = true;
                    return;
                }

                cycleCount = 0;
                threatCounts = new float[4] { 0, 0, 0, 0 };
                bb = regions[curRegion];
                qtree.QueryAABB(this.ElementBack, ref bb);
                return;
            }

            cycleCount++;
        }

        private bool ElementBack(Element<QTThreatNode> element)
        {
            curNode = element.Value;
            for (int i = 0; i < threatCounts.Length; i++)
            {
                threatCounts[i] += element.Value.getThreat(i);
            }
            return true;
        }

        public override bool ShouldPop()
        {
            if (done)
            {
                //sort now... cheap won't happen every frame.
                threatRegions.Sort(new threatSort());
                // threatSort orders by threatTotal ascending, so index 0 of the published list
                // holds the lowest total.
                Trunk.Inst.MGC.SortedThreatLists = threatRegions;

                Trunk.Inst.MGC.LastThreatUpdateTime = Trunk.Inst.MGC.CurGameTime.TotalGameTime.TotalMilliseconds;
                
            }
            return done;
        }
    }
}
