/*
 * Drives a creep player from one gamepad. After the base update, each update moves the player with
 * the left stick and, on button presses, buys a creep, cycles the creep type or signals pause.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace TowerVersus
{
    class HumanCreepPlayer : CreepPlayer
    {
        public HumanCreepPlayer(PlayerIndex pIndex, TowerCore.Runtime.EnemyBasis[] _enemyList, int teamCount)
            : base(_enemyList, teamCount) {
            PlayerIndex = pIndex;
        }
        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            Vector2 leftStick = PlayerInputState.curPad.ThumbSticks.Left;
            // Dead zone: a stick deflection shorter than about 0.32 (squared length 0.1) is
            // ignored.
            if (leftStick.LengthSquared() > 0.1f) {
                Position = TransformInput(leftStick, Position, gameTime);
            }
            if (PlayerInputState.PadPressed(Buttons.A)) {
                AttemptCreepBuy();
            }
            if (PlayerInputState.ChangeLeft()) {
                DecrementCreepType();
            }
            if (PlayerInputState.ChangeRight()) {
                IncrementCreepType();
            }
            if (PlayerInputState.PressedStartPause()) {
                Trunk.Inst.MGC.PauseSignal(PlayerIndex);
            }
            // collideTower is cleared at the end of every update.
            collideTower = false;
        }
    }
}
