using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TowerCore.Runtime;

namespace TowerVersus
{
    /// <summary>
    /// This class represents the very basics of the AI Creep Player that everyone uses.  It will read an input array and attempt to send out creeps to create pressure on the tower player's defenses.
    /// </summary>
    class AICreepPlayer : CreepPlayer
    {
        /// <summary>
        /// This queue allows the AI Player to use a state system in accord with various decision making tools.  I attempted a heirarchical FSM for modular reasons.
        /// Each Class has its own task.  For Example, There's a CreepWaitState that waits a given amount of time and then succeeds, which allows the AICreepPlayer to wait.
        /// </summary>
        Queue<CreepPlayerState> playerStateQueue;
        CreepDifficulties playerDifficulty;

        /// <summary>
        /// Constructor For the AIPlayer.
        /// </summary>
        /// <param name="_enemyList">EnemyBasis list of all the possible enemy types.</param>
        /// <param name="difficulty">AI Difficulty</param>
        public AICreepPlayer(EnemyBasis[] _enemyList, int teamCount, CreepDifficulties difficulty)
            : base(_enemyList, teamCount)
        {
            playerStateQueue = new Queue<CreepPlayerState>();
            // Every game opens by generating threat lists. On NORMAL there is a 1 in 2 chance of a
            // wait after that.
            playerStateQueue.Enqueue(new GenerateThreatList(this));
            playerDifficulty = difficulty;
            switch (playerDifficulty)
            {
                case CreepDifficulties.NORMAL:
                    if (Trunk.Inst.RandomGen.Next(2) == 0)
                        playerStateQueue.Enqueue(new CreepWaitState(this));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Our AI function.  Sorta.
        /// </summary>
        /// <param name="gameTime">The gameTime</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // New orders are chosen only when the queue is empty. Otherwise only the front state
            // runs.
            if (playerStateQueue.Count <= 0)
            {
                switch (playerDifficulty)
                {
                    case CreepDifficulties.PRACTICE:
                        OrderAttack(new Vector2(getRandomCreepX(), getRandomCreepY()), creepList[Trunk.Inst.GetNextInt(creepArrSize)]);
                        break;
                    case CreepDifficulties.NORMAL:
                        NormalDifficultyDecider(gameTime);
                        break;
                }
            }
            else
            {
                // The state does work and informs us if the state has finished
                playerStateQueue.Peek().Update(gameTime);

                // Check to see if the state is done
                if (playerStateQueue.Peek().ShouldPop())
                {
                    // A state stays at the front across frames until it reports done.
                    playerStateQueue.Dequeue();
                }
            }
            collideTower = false;
        }

        public void OrderAttack(Vector2 position, EnemyBasis targetType)
        {
            // Move, select and attack are queued in this order because only the front state is
            // updated.
            playerStateQueue.Enqueue(new CreepMoveState(this, position));
            playerStateQueue.Enqueue(new CreepEnemySelectState(this, targetType));
            playerStateQueue.Enqueue(new CreepAttackState(this));
        }

        /// <summary>
        /// Generates a random y-side for the creepsto spawn on.  Accounts for top and bottom of tower sides
        /// </summary>
        /// <returns>RandomCreepY</returns>
        private float getRandomCreepY()
        {
            float vertSize = Trunk.Inst.GetVertSize();

            // For a non-negative random value the result lies in [-0.95v, v). Example: v = 0.6
            // gives -0.57 up to 0.6.
            return (-.95f * vertSize) + ((float)Trunk.Inst.GetNextRandom() % (vertSize * 1.95f));
        }

        /// <summary>
        /// Generates a random X side for the creeps to spawn on.  Since it's 2 outcomes, left or right.
        /// </summary>
        /// <returns>rand val : creep left or creep right</returns>
        private float getRandomCreepX()
        {
            // Spawn point is near the left or right edge.
            if (Trunk.Inst.GetNextInt(2) == 0)
                return -0.9f;
            else
                return 0.9f;
        }

        public CreepDifficulties getDifficulty()
        {
            return playerDifficulty;
        }

        private void NormalDifficultyDecider(GameTime time)
        {
            // Threat data older than a second is regenerated first. The decision waits for a later
            // frame that has fresh lists.
            if (Trunk.Inst.MGC.CurGameTime.TotalGameTime.TotalMilliseconds - Trunk.Inst.MGC.LastThreatUpdateTime > 1000)
            {
                playerStateQueue.Enqueue(new GenerateThreatList(this));
                return;
            }
            if (Money >= (Player.moneyLimit - 20))
            {
                ThreatRegion tr = Trunk.Inst.MGC.SortedThreatLists[Trunk.Inst.GetNextInt(5)];
                // Random.Next's upper bound is exclusive, so this sends 1 to 5 attacks at the same
                // region.
                int randLoop = Trunk.Inst.RandomGen.Next(1, 6);
                for (int i = 0; i < randLoop; i++)
                {
                    OrderAttack(convertCreepVector(tr.regionBox), creepList[tr.CreepType]);
                }
            }
            else if ((Trunk.Inst.MGC.SortedThreatLists[0].threatTotal > 4000f) || (Trunk.Inst.RandomGen.Next(10) > 8))
                playerStateQueue.Enqueue(new CreepWaitState(this));
            else
            {
                ThreatRegion tr = Trunk.Inst.MGC.SortedThreatLists[Trunk.Inst.GetNextInt(5)];
                OrderAttack(convertCreepVector(tr.regionBox), creepList[tr.CreepType]);
            }
        }

        /// <summary>
        /// Quick function to generate creepPosition since it's needed in 2 places.
        /// </summary>
        /// <param name="bbox">The creep's ideal position region.</param>
        /// <returns>A Vector2 Position for the Region.</returns>
        public Vector2 convertCreepVector(FarseerPhysics.Collision.AABB bbox)
        {
            Vector2 retVal = bbox.Center;
            // X snaps to the edge on the region's side, and a centre at exactly 0 goes right. Y
            // gets a uniform jitter in [-0.1, 0.1).
            if (retVal.X < 0)
                retVal.X = -0.9F;
            else
                retVal.X = 0.9f;
            retVal.Y += ((float)Trunk.Inst.RandomGen.NextDouble() * 0.2f - 0.1f);
            return retVal;
        }
    }
} //End namespace
