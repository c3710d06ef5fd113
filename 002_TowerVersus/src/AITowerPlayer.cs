/*
 * An AI tower player driven by a queue of state objects. Each Update runs only the state at the
 * front of the queue and dequeues it once its ShouldPop returns true. When the queue is empty, new
 * states are chosen by difficulty. OrderBuild queues a move, a type selection and a buy, which
 * then run in that order over later frames. The constructor preloads four builds at the ±0.17
 * corners for PRACTICE and NORMAL, and NORMAL also queues a threat-list generation.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TowerCore.Runtime;

namespace TowerVersus
{
    /// <summary>
    /// Retries AttemptBuy on every update and pops once a buy succeeds or no placement is possible.
    /// </summary>
    class TowerBuildState : TowerPlayerState
    {
        bool buildComplete;
        AITowerPlayer AIPlayer;


        public TowerBuildState(AITowerPlayer player)
        {
            buildComplete = false;
            AIPlayer = player;
        }

        public override void Update(GameTime gametime)
        {
            buildComplete = AIPlayer.AttemptBuy();
            // If CanPlace is false, the state pops even without a successful buy, so the queue
            // moves on.
            if (!AIPlayer.CanPlace())
            {
                buildComplete = true;
            }
        }

        public override bool ShouldPop()
        {
            return buildComplete;
        }
    }


    class AITowerPlayer : TowerPlayer
    {
        TowerDifficulties playerDifficulty;
        Queue<TowerPlayerState> playerStateQueue;
        TestTowerBody testBody;

        public AITowerPlayer(TowerBasis[] _towerList, int teamCount,TowerDifficulties difficulty) : base(_towerList,teamCount)
        {
            testBody = new TestTowerBody(this);
            playerDifficulty = difficulty;
            playerStateQueue = new Queue<TowerPlayerState>();

            // The four orders use the first tower type at mirrored positions (±0.17, ±0.17), one
            // per quadrant.
            if (playerDifficulty == TowerDifficulties.PRACTICE)
            {
                OrderBuild(new Vector2(0.17f, 0.17f), towerList[0]);
                OrderBuild(new Vector2(0.17f, -0.17f), towerList[0]);
                OrderBuild(new Vector2(-0.17f, -0.17f), towerList[0]);
                OrderBuild(new Vector2(-0.17f, 0.17f), towerList[0]);
            }

            if (playerDifficulty == TowerDifficulties.NORMAL)
            {
                OrderBuild(new Vector2(0.17f, 0.17f), towerList[0]);
                OrderBuild(new Vector2(0.17f, -0.17f), towerList[0]);
                OrderBuild(new Vector2(-0.17f, -0.17f), towerList[0]);
                OrderBuild(new Vector2(-0.17f, 0.17f), towerList[0]);
                playerStateQueue.Enqueue(new GenerateTowerThreatList(this));
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (playerStateQueue.Count > 0)
            {
                // The state is updated before ShouldPop is checked, so a state can finish and be
                // removed in the same frame.
                playerStateQueue.Peek().Update(gameTime);
                if (playerStateQueue.Peek().ShouldPop())
                {
                    playerStateQueue.Dequeue();
                }
            }
            else
            {
                // In PRACTICE, an empty queue is refilled with one TowerDumbDecisionState at a
                // time.
                if (playerDifficulty == TowerDifficulties.PRACTICE)
                {
                    playerStateQueue.Enqueue(new TowerDumbDecisionState(this, testBody));
                }
                if (playerDifficulty == TowerDifficulties.NORMAL)
                {
                    NormalDifficultyDecider(gameTime);
                }
            }
            // collideTower is cleared at the end of every update, after base.Update has run.
            collideTower = false;
        }

        public TowerDifficulties getDifficulty()
        {
            return playerDifficulty;
        }

        public void OrderBuild(Vector2 position, TowerBasis targetType)
        {
            playerStateQueue.Enqueue(new TowerMoveState(this, position));
            playerStateQueue.Enqueue(new TowerSelectState(this, targetType));
            playerStateQueue.Enqueue(new TowerBuildState(this));//build
        }

        public TowerBasis randomTowerType()
        {
            // Next(towerArrSize) returns an index from 0 to towerArrSize - 1.
            return towerList[Trunk.Inst.RandomGen.Next(towerArrSize)];
        }

        public TowerBasis indexedTowerType(int index)
        {
            return towerList[index];
        }

        public void OrderUpdateAndWait()
        {
            playerStateQueue.Enqueue(new GenerateTowerThreatList(this));
            playerStateQueue.Enqueue(new TowerWaitState(this));
        }

        void NormalDifficultyDecider(GameTime time)
        {
            // The branches are tried in order. A threat list older than 1000 ms is regenerated
            // first. Otherwise, a high total in SortedThreatLists[3] with spare room below the
            // money limit makes the player wait. Failing both, a decision state is queued.
            if (Trunk.Inst.MGC.CurGameTime.TotalGameTime.TotalMilliseconds - Trunk.Inst.MGC.LastThreatUpdateTime > 1000)
            {
                this.playerStateQueue.Enqueue(new GenerateTowerThreatList(this));
            }
            else if (Trunk.Inst.MGC.SortedThreatLists[3].threatTotal > 1500 && Money < MoneyLimit - 90f)
            {
                // For example, with MoneyLimit 500 the wait is queued only while Money is under
                // 410 and the threat total exceeds 1500.
                playerStateQueue.Enqueue(new TowerWaitState(this));
            }
            else
            {
                // Draws below 14 queue the threat-based decision state; any other draw queues
                // TowerDumbDecisionState.
                if (Trunk.Inst.GetNextInt(15) < 14)
                {
                    this.playerStateQueue.Enqueue(new TowerThreatBasedDecisionState(this, testBody));
                }
                else
                {
                    this.playerStateQueue.Enqueue(new TowerDumbDecisionState(this, testBody));
                }
            }
        }
    }
}
