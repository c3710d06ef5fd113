/*
 * Scores a set of map regions one at a time by counting the threat-quadtree entries inside each.
 * Once all are scored, it orders a randomly chosen creep to attack the least crowded region.
 * Update spreads the queries across frames, ElementBack tallies each query's entries, and
 * ShouldPop issues the order once done.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using Microsoft.Xna.Framework;

namespace TowerVersus
{
    class CreepAttackWeakSpot : CreepPlayerState
    {
        private AICreepPlayer AIPlayer;
        private bool done;
        private QuadTree<QTThreatNode> qtree;
        private float threatCount;
        private QTThreatNode curNode;

        /// <summary>
        /// The value -4 marks the first Update, which queries region 0. After that it counts idle
        /// updates, so each region's count is compared seven updates after its query.
        /// </summary>
        private int cycleCount = -4;
        private float leastThreat = 1000.0f;
        private int leastThreatRegion = -1;

        private int curRegion = -1;
        private List<AABB> regions;
        private AABB bb;

        public CreepAttackWeakSpot(AICreepPlayer player)
        {
            AIPlayer = player;
            qtree = Trunk.Inst.MGC.ThreatQuadTree;
            regions = new List<AABB>(100);
            regions = Player.GenerateBoundingRegions(3, 2);
        }
        public override void Update(GameTime gametime)
        {
            if (cycleCount > 5)
            {
                // Only counts below 1000 can win. The strict comparison keeps the earlier region
                // on ties, so counts 3, 1, 1 pick region 1.
                if (threatCount < leastThreat)
                {
                    leastThreat = threatCount;
                    leastThreatRegion = curRegion;
                }

                if ((curRegion = curRegion + 1) >= regions.Count)
                {
                    done = true;
                }
                else
                {
                    cycleCount = 0;
                    threatCount = 0;
                    
                    bb = regions[curRegion];
                    // QueryAABB runs ElementBack for each overlapping entry before returning.
                    qtree.QueryAABB(ElementBack, ref bb);
                }
                return;
            }
            else if(cycleCount == -4)
            {
                if((curRegion = curRegion + 1) >= regions.Count)
                {
                    done = true;
                }
                else
                {
                    cycleCount = 0;
                    threatCount = 0;
                    bb = regions[curRegion];
                    qtree.QueryAABB(ElementBack, ref bb);
                }
                return;
            }
            cycleCount++;
            return;
        }
        private bool ElementBack(Element<QTThreatNode> element)
        {
            curNode = element.Value;
            threatCount++;
            // Returning true continues the query through every overlapping entry.
            return true;
        }

        public override bool ShouldPop()
        {
            if(done)
                AIPlayer.OrderAttack(AIPlayer.convertCreepVector(regions[this.leastThreatRegion]), AIPlayer.GetCreepList()[Trunk.Inst.GetNextInt(AIPlayer.getCreepArraySize())]);
            return done;
        }
    }
}
