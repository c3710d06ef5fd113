/*
 * Holds states an AI tower player steps through; each is polled by Update and finishes when
 * ShouldPop returns true. GenerateTowerThreatList spreads a threat survey over several frames,
 * querying the shared quad tree one region at a time and summing four per-type threat values. It
 * then publishes the sorted results and a timestamp on the main game component. TowerWaitState
 * reads those results to decide when waiting ends.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

using DPSF.ParticleSystems;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Controllers;

namespace TowerVersus
{
    abstract class TowerPlayerState
    {
        public abstract void Update(GameTime gametime);
        public abstract bool ShouldPop();
    }

    class TowerWaitState : TowerPlayerState
    {
        AITowerPlayer AIPlayer;
        bool doneWaiting;
        List<ThreatRegion> sortedThreatLists;

        public TowerWaitState(AITowerPlayer player)
        {
            doneWaiting = false;
            AIPlayer = player;
            // Keeps the list published at construction, since a later survey assigns a new list;
            // it needs at least four entries.
            sortedThreatLists = Trunk.Inst.MGC.SortedThreatLists;
        }

        public override void Update(GameTime gametime)
        {
            // A survey older than 500 ms makes the player refresh it and ends the wait. Otherwise
            // the wait ends when any of the first four sorted regions falls below 300, 600, 900 or
            // 1200, or when money is within 15 of the limit, e.g. 86 against 100.
            if(Trunk.Inst.MGC.CurGameTime.TotalGameTime.TotalMilliseconds - Trunk.Inst.MGC.LastThreatUpdateTime > 500) 
            {
                AIPlayer.OrderUpdateAndWait();
                doneWaiting = true;
            }
            else if(sortedThreatLists[0].threatTotal < 300 || sortedThreatLists[1].threatTotal < 600 || sortedThreatLists[2].threatTotal < 900 || sortedThreatLists[3].threatTotal < 1200 || AIPlayer.Money > AIPlayer.MoneyLimit - 15)
            {
                doneWaiting = true;
            }
        }

        public override bool ShouldPop()
        {
            return doneWaiting;
        }
    }

    class GenerateTowerThreatList : TowerPlayerState
    {
        int curRegion = -1, cycleCount;
        AITowerPlayer AIPlayer;
        bool done;
        QuadTree<QTThreatNode> qtree;
        QTThreatNode curNode;
        List<AABB> regions;
        AABB bb;
        List<ThreatRegion> threatRegions;
        float[] threatCounts;

        public GenerateTowerThreatList(AITowerPlayer player)
        {
            AIPlayer = player;
            qtree = Trunk.Inst.MGC.ThreatQuadTree;
            regions = new List<AABB>(100);
            regions = Player.GenerateBoundingRegions(3, 2);
            // -4 marks the first Update, which starts on region 0 at once without recording
            // anything.
            cycleCount = -4;
            threatRegions = new List<ThreatRegion>(100);
        }

        public override void Update(GameTime gametime)
        {
            // After a query, three Updates count 0 to 3. On the next one the region's four totals
            // are stored, one ThreatRegion per type, and the next region is queried, so each
            // region takes four Updates.
            if (cycleCount > 2)
            {
                for (int i = 0; i < threatCounts.Length; i++)
                {
                    threatRegions.Add(new ThreatRegion(bb, threatCounts[i], i));
                }
                if (++curRegion < regions.Count)
                {
                    cycleCount = 0;
                    threatCounts = new float[4];
                    bb = regions[curRegion];
                    qtree.QueryAABB(ElementBack, ref bb);
                }
                else
                {
                    done = true;
                }
            }
            else if (cycleCount == -4)
            {
                if (++curRegion < regions.Count)
                {
                    cycleCount = 0;
                    threatCounts = new float[4];
                    bb = regions[curRegion];
                    qtree.QueryAABB(ElementBack, ref bb);
                }
                else
                {
                    done = true;
                }
            }
            else
            {
                cycleCount++;
            }
        }

        /// <summary>
        /// Query callback that adds each found node's threat for the four types; returning true
        /// keeps the query going.
        /// </summary>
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
            // Sorts and publishes only after every region is done, stamping the game time that
            // TowerWaitState compares against.
            if (done)
            {
                threatRegions.Sort(new threatSort());
                Trunk.Inst.MGC.SortedThreatLists = threatRegions;
                Trunk.Inst.MGC.LastThreatUpdateTime = Trunk.Inst.MGC.CurGameTime.TotalGameTime.TotalMilliseconds;
            }
            return done;
        }
    }
}
