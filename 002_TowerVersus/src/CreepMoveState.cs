/*
 * Moves an AI creep player toward a fixed point in steps of the same size every frame, and reports
 * arrival through ShouldPop. Each Update builds a step from the side of the destination on each
 * axis, and CreepPlayer.TransformInput turns that step into the new position.
 */
using System;
using Microsoft.Xna.Framework;


namespace TowerVersus
{
    class CreepMoveState : CreepPlayerState
    {
        private AICreepPlayer AIPlayer;
        private Vector2 AIdestination;

        public CreepMoveState(AICreepPlayer player, Vector2 destination)
            : base()
        {
            AIPlayer = player;
            AIdestination = destination;
        }

        public override void Update(GameTime gameTime)
        {
            // Each axis gets plus or minus 0.8 or nothing. The Y step has the sign opposite to the
            // Y gap, and Y is left alone once the gap is under 0.05.
            Vector2 deltaMove = Vector2.Zero;
            if (AIdestination.X > AIPlayer.Position.X)
            {
                deltaMove.X += .8f;
            }
            else if (AIdestination.X < AIPlayer.Position.X)
            {
                deltaMove.X -= .8f;
            }

            if (AIdestination.Y > AIPlayer.Position.Y)
            {
                if (Math.Abs(AIdestination.Y - AIPlayer.Position.Y) >= .05f)
                {
                    deltaMove.Y -= .8f;
                }
            }
            else if (AIdestination.Y < AIPlayer.Position.Y)
            {
                if (Math.Abs(AIdestination.Y - AIPlayer.Position.Y) >= .05f)
                {
                    deltaMove.Y += .8f;
                }
            }
            // A step on one axis has a squared length of 0.64, so this check only filters out the
            // all-zero step.
            if (deltaMove.LengthSquared() > .1f)
            {
                AIPlayer.Position = CreepPlayer.TransformInput(deltaMove, AIPlayer.Position, gameTime);
            }
        }

        public override bool ShouldPop()
        {
            if ((AIPlayer.Position.X == AIdestination.X)&&(Math.Abs(AIPlayer.Position.Y - AIdestination.Y) < .05f))
            {
                return true;
            }
            return false;
        }
    }
}
