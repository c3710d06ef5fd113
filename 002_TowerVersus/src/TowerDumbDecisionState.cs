/*
 * Finds a free spot next to a random existing tower for the AI tower player, then orders a build
 * there. Update moves a physics test body to a candidate spot and waits two more updates before
 * reading its canPlace result. If the spot is blocked, a new candidate is picked. ShouldPop orders
 * the build with a random tower type once a free spot is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;

namespace TowerVersus
{
    class TowerDumbDecisionState : TowerPlayerState
    {
        private AITowerPlayer AIPlayer;
        List<TowerBase> allTowers;
        bool canPlace;
        Vector2 targetPosition;
        TestTowerBody testBody;

        private int testCycle = 1000;

        /// <summary>
        /// The X and Y offsets are drawn from this table separately, so a candidate lies at most
        /// 0.13 from the tower on each axis. Zero appears twice, making no offset on an axis twice
        /// as likely as any other single value.
        /// </summary>
        float[] randSelect = new float[]{0.1f,-0.1f, 0.07f, -0.07f, 0, 0, 0.08f, -0.08f, 0.12f, -0.12f, 0.13f, -0.13f};
        public TowerDumbDecisionState(AITowerPlayer player, TestTowerBody testbody)
        {
            AIPlayer = player;
            allTowers = Trunk.Inst.MGC.Towers;
            canPlace = false;
            testBody = testbody;
        }

        public override void Update(GameTime gameTime)
        {
            // testCycle starts at 1000, so the first update picks a candidate. After a pick it is
            // 0; the next update raises it to 1 and only clears the flag. The update after that
            // raises it to 2 and reads the result.
            if (testCycle < 2)
            {
                testCycle++;
                if (testBody.canPlace() && testCycle > 1)
                {
                    canPlace = true;
                    //Off screen to avoid a non render bug with TestTowerBody.
                    testBody.setPosition(new Vector2(2f, 2f));
                    return;
                }
                testBody.collided = false;
                return;
            }
            testBody.collided = false;
            Random rand = Trunk.Inst.RandomGen;
            // Needs at least one tower to exist; with an empty list the index lookup throws.
            TowerBase rTower = allTowers[rand.Next(allTowers.Count)];
            targetPosition = rTower.Position + new Vector2(randSelect[rand.Next(12)], randSelect[rand.Next(12)]);
            testBody.setPosition(targetPosition); //Invokes the Farseer collision system to check if we CAN place a tower here.
            testCycle = 0;
        }

        /// <summary>
        /// The build is ordered here rather than in Update. canPlace stays true afterwards, so each
        /// further call would order another build until the state is removed.
        /// </summary>
        public override bool ShouldPop()
        {
            if (canPlace)
            {
                AIPlayer.OrderBuild(targetPosition, AIPlayer.randomTowerType());
                return true;
            }
            return false;
        }
    }
}
