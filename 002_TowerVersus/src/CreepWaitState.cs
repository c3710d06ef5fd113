/*
 * Two states for a queue-driven creep AI player. One waits until money nears its limit. The other
 * cycles the build type until it matches a target. Each reports completion through ShouldPop.
 */
using Microsoft.Xna.Framework;
using TowerCore.Runtime;

namespace TowerVersus
{
    class CreepWaitState : CreepPlayerState
    {
        bool doneWaiting;
        AICreepPlayer AIPlayer;

        public CreepWaitState(AICreepPlayer player)
        {
            AIPlayer = player;
            doneWaiting = false;
        }

        public override void Update(GameTime gametime)
        {
            // For example, with MoneyLimit 100, waiting ends once Money exceeds 85.
            if (AIPlayer.Money > AIPlayer.MoneyLimit - 15)  //We only want to select when in direct preperation for Buy Request
            {
                doneWaiting = true;
            }
        }

        public override bool ShouldPop()
        {
            return doneWaiting;
        }
    }


    class CreepEnemySelectState : CreepPlayerState
    {
        AICreepPlayer AIPlayer;
        EnemyBasis targetCreepType;

        public CreepEnemySelectState(AICreepPlayer player, EnemyBasis targetType)
        {
            AIPlayer = player;
            targetCreepType = targetType;
        }

        public override void Update(GameTime gametime)
        {
            // Steps the creep type once per update. ShouldPop compares again afterwards, so the
            // state pops in the frame the types match.
            if (targetCreepType != AIPlayer.CurBuildType)
            {
                AIPlayer.IncrementCreepType();
            }
        }

        public override bool ShouldPop()
        {
            if (targetCreepType == AIPlayer.CurBuildType) return true;
            else return false;
        }
    }
}
