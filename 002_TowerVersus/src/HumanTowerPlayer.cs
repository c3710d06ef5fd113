/*
 * A tower player driven by one gamepad. Each update runs the base update first, then moves with
 * the left stick, buys with A, steps the tower type left or right, sends a pause request on start,
 * and finally clears the collision flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TowerVersus
{
    class HumanTowerPlayer : TowerPlayer
    {
        public HumanTowerPlayer(PlayerIndex pIndex, TowerCore.Runtime.TowerBasis[] _towerList, int teamCount)
            : base(_towerList, teamCount)
        {
            PlayerIndex = pIndex;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            MoveGamePad(PlayerInputState.curPad.ThumbSticks.Left);
            if (PlayerInputState.PadPressed(Buttons.A))
            {
                AttemptBuy();
            }
            if (PlayerInputState.ChangeLeft())
            {
                DecrementTowerType();
            }
            if (PlayerInputState.ChangeRight())
            {
                IncrementTowerType();
            }
            if (PlayerInputState.PressedStartPause())
            {
                Trunk.Inst.MGC.PauseSignal(PlayerIndex);
            }
            // This is cleared last in every update, so a collision recorded since the previous
            // update counts for this frame's buy attempt only.
            collideTower = false;
        }
    }
}
