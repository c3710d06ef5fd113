/*
 * Picks a build spot near a threat region for the AI tower player and orders a build once a test
 * body finds the spot free. The constructor chooses the region and the candidate towers near it.
 * Update moves the shared test body to random offsets from a candidate and gives physics two
 * frames to report collisions. ShouldPop then chooses a tower type from the creep type's threat
 * table. SortedThreatLists must not be empty when this state is created.
 */
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TowerVersus
{
    class TowerThreatBasedDecisionState : TowerPlayerState
    {

        private AITowerPlayer AIPlayer;
        private List<TowerBase> allTowers;
        private List<TowerBase> culledTowers;
        private bool canPlace;
        private Vector2 targetPosition;
        private TestTowerBody testBody;
        private float[] randSelect = new float[] { .1f, -.1f, .07f, -.07f, 0, 0, .08f, -.08f,.12f,-.12f, .13f , -.13f };
        private int testCycle = 1000;
        private ThreatRegion threatRegion;

        public TowerThreatBasedDecisionState(AITowerPlayer player, TestTowerBody testbody)
        {

            //index orders list of largest threats of each type.
            int choiceIndexThreatList = 2;

            MainGameComponent gc = Trunk.Inst.MGC;

            AIPlayer = player;
            allTowers = gc.Towers;
            canPlace = false;
            testBody = testbody;

            //determines which list to use
            //defend tower always goes first
            if (gc.MainTowerUnderAttack)
            {
                // With the main tower under attack, the only candidate is the first main tower, or
                // none if that list is empty, and the region is entry 0.
                culledTowers = new List<TowerBase>(1);
                if (gc.MainTowers.Count > 0)
                {
                    culledTowers.Add(gc.MainTowers[0]);
                }
                threatRegion = gc.SortedThreatLists[0];
            }
            else
            {

                //repeatedly select list until at least one culled tower remains, while any tower stands
                do
                {
                    threatRegion = gc.SortedThreatLists[Trunk.Inst.GetNextInt(choiceIndexThreatList)];
                    AABB box = threatRegion.regionBox;

                    //copy list of towers and keep only the ones within threat neighborhood of next threat
                    culledTowers = new List<TowerBase>(75);
                    foreach (TowerBase t in allTowers)
                    {
                        Vector2 temp = t.Position;
                        AABB temp2 = new AABB(box.Center, box.Extents.X * 2.2f, box.Extents.Y * 2.2f);
                        // keep within 2x neighborhood
                        if (temp2.Contains(ref temp))
                        {
                            culledTowers.Add(t);
                        }
                    }
                    choiceIndexThreatList++;
                    if (choiceIndexThreatList >= gc.SortedThreatLists.Count)
                    {
                        choiceIndexThreatList = gc.SortedThreatLists.Count;
                    }
                } while (culledTowers.Count < 1 && allTowers.Count > 0);
            }
        }

        public override void Update(GameTime gameTime)
        {
            
            //wait for the fixture to be added to the physicsworld
            if (testCycle < 2)
            {
                testCycle++;
                if (testBody.canPlace()&&testCycle>1)
                {
                    // After a spot passes, the test body is moved to (2, 2), off the build
                    // position.
                    canPlace = true;
                    //move test position away
                    testBody.setPosition(new Vector2(2, 2));
                }
                else
                {
                    testBody.collided = false;
                }
                return;
            }
            testBody.collided = false;

            Random r = Trunk.Inst.RandomGen;
            if (culledTowers.Count > 0)
            {
                //pick a random tower near the threat and offset from it
                TowerBase followTower = culledTowers[r.Next(culledTowers.Count)];
                // Each axis draws one of 12 offsets independently, up to 0.13 either way. Zero
                // appears twice, so an axis stays unshifted 2 times in 12.
                targetPosition = followTower.Position + new Vector2(randSelect[r.Next(12)], randSelect[r.Next(12)]);
                //increase distance for main towers
                if (followTower is MainTower)
                {
                    // This scales the whole position about the world origin, not about the tower:
                    // (0.5, -0.2) becomes (0.7, -0.28).
                    targetPosition = targetPosition * 1.4f;
                }
            }
            else
            {
                targetPosition = Vector2.Zero;
            }
            testBody.setPosition(targetPosition);
            testCycle = 0;
        }

        public override bool ShouldPop()
        {
            //check for pop and proceed with build
            if (canPlace)
            {
                float[] threatTable = Trunk.creepThreats[threatRegion.CreepType].getTable();
                float maxVal = 0;
                float secondVal = 0;
                int maxValIndex = -1;
                int secondIndex = -1;
                // One pass finds the two largest entries. For example, {0.2, 0.5, 0.3} leaves
                // maxValIndex 1 and secondIndex 2, and a value equal to the maximum falls to the
                // second-place check.
                for (int i = 0; i < threatTable.Length; i++)
                {
                    if (threatTable[i] > maxVal)
                    {
                        secondIndex = maxValIndex;
                        secondVal = maxVal;
                        maxVal = threatTable[i];
                        maxValIndex = i;
                    }
                    else if (threatTable[i] > secondVal)
                    {
                        secondVal = threatTable[i];
                        secondIndex = i;
                    }
                }

                int decSelect = Trunk.Inst.GetNextInt(10);
                if (decSelect < 5)//50% percent to build best defense
                {
                    AIPlayer.OrderBuild(targetPosition, AIPlayer.indexedTowerType(maxValIndex));
                }
                else if (decSelect < 8 && secondIndex > -1)//30% build second best defense
                {
                    AIPlayer.OrderBuild(targetPosition, AIPlayer.indexedTowerType(secondIndex));
                }
                else
                {
                    // Draws of 5 to 7 also land here when there is no second entry, so they build
                    // a random type.
                    AIPlayer.OrderBuild(targetPosition, AIPlayer.randomTowerType());
                }
                return true;
            }
            return false;
        }
    }
}
