/*
 * Drives an AI creep player through one attack step: each Update tries a creep purchase, and the
 * state asks to be popped once that call returns true or AIPlayer.CanPlace() reports false.
 */
using Microsoft.Xna.Framework.Input;
using TowerCore.Runtime;

namespace TowerVersus {
    class CreepAttackState : CreepPlayerState {
        private bool attackEngaged;
        private AICreepPlayer AIPlayer;

        public CreepAttackState(AICreepPlayer player) {
            attackEngaged = false;
            AIPlayer = player;
        }
        public override void Update(Microsoft.Xna.Framework.GameTime gametime) {
            attackEngaged = AIPlayer.AttemptCreepBuy();
            if (!AIPlayer.CanPlace()) {
                attackEngaged = true;
            }
        }
        public override bool ShouldPop() {
            return attackEngaged;
        }
    }
}
