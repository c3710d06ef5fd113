/*
 * Moves the AI tower player's build selection forward one type per update until it matches the
 * requested tower type. It then reports itself done, so the state queue can move on.
 */
using TowerCore.Runtime;

namespace TowerVersus
{
    class TowerSelectState : TowerPlayerState
    {
        private AITowerPlayer AIPlayer;
        private TowerBasis targetTowerType;

        public TowerSelectState(AITowerPlayer player, TowerBasis tower)
        {
            AIPlayer = player;
            targetTowerType = tower;
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gametime)
        {
            if (targetTowerType != AIPlayer.CurBuildType)
            {
                AIPlayer.IncrementTowerType();
            }
        }

        public override bool ShouldPop()
        {
            if (targetTowerType == AIPlayer.CurBuildType)
            {
                return true;
            }
            return false;
        }
    }
}
