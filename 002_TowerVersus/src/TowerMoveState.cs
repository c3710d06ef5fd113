/*
 * Steers an AI tower player toward a fixed destination. Each Update pushes a constant 0.7 on each
 * axis that is still at least 0.01 away, and Y destinations above the current position give a
 * negative stick value. The state pops once both axes are within 0.01, snapping Position onto the
 * destination, or once the destination lies past the 0.9 edge and the player is close to that
 * edge.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TowerCore.Runtime;

namespace TowerVersus {
    class TowerMoveState : TowerPlayerState {
       private AITowerPlayer AIPlayer;
        private Vector2 AIdestination;

        public TowerMoveState(AITowerPlayer player, Vector2 destination) {
            AIPlayer = player;
            AIdestination = destination;
        }

        public override void Update(GameTime gameTime) {
            Vector2 movVector = Vector2.Zero;
            Vector2 curPos = AIPlayer.Position;

            if (AIdestination.X > curPos.X) {
                if (Math.Abs(AIdestination.X - curPos.X) >= 0.01f)
                    movVector.X += 0.7f;
            } else if (AIdestination.X < curPos.X && (Math.Abs(AIdestination.X - curPos.X) >= 0.01f)) {
                movVector.X -= 0.7f;
            }
            // The Y sign is opposite to X: a destination with larger Y gives movVector.Y = -0.7.
            if (AIdestination.Y > curPos.Y) {
                if (Math.Abs(AIdestination.Y - curPos.Y) >= 0.01f)
                    movVector.Y -= 0.7f;
            } else if (AIdestination.Y < curPos.Y && Math.Abs(AIdestination.Y - curPos.Y) >= 0.01f) {
                movVector.Y += 0.7f;
            }
            
            AIPlayer.MoveGamePad(movVector);
        }

        public override bool ShouldPop() {
            if (Math.Abs(AIPlayer.Position.X - AIdestination.X) < 0.01f &&
                                Math.Abs(AIPlayer.Position.Y - AIdestination.Y) < 0.01f) {
                AIPlayer.Position = AIdestination;
                return true;
            } else if (Math.Abs(AIdestination.X) > .9f && Math.Abs(Math.Abs(AIPlayer.Position.X) - .9f) < 0.03f) {
                return true;
            } else if (Math.Abs(AIdestination.Y) > .9f * Trunk.Inst.GetVertSize() && Math.Abs(Math.Abs(AIPlayer.Position.Y) - .9f * Trunk.Inst.GetVertSize()) < 0.05f) {
                return true;
            }
            return false;
        }
    }
}
