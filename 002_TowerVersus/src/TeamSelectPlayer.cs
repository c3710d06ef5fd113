/*
 * Drives one controller's cursor on the team select screen, through joining, picking the tower or
 * creep side, locking the pick and starting the game. Each player gets its own row with three
 * slots: tower on the left, undecided in the middle and creep on the right. A 250 ms timer slides
 * the cursor between slots. Update reads the controller and moves the player through not joined,
 * joined, side chosen and locked. Each of these changes is reported to the shared
 * TeamSelectComponent, which decides when the game is ready. Draw shows a join prompt until the
 * player joins, then the side sprite with a ready mark once locked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TowerVersus
{
    public class TeamSelectPlayer : TowerVersus.Player
    {
        public bool creepTeam;
        public bool joined;
        /// <summary>
        /// Stays false until left or right is pressed; while false the cursor sits in the middle
        /// slot and shows the no-choice sprite.
        /// </summary>
        public bool teamSelected;
        public bool selectLocked;
        public float playerScale;

        protected Vector2[] targetPos;
        protected TeamSelectComponent tsc;
        protected Timer moveTimer; //Let's make it slidey
        protected Vector2 origPos; //Where our X;Y are when starting a move switch.

        public override Vector2 Position { get; set; }
        public Texture2D CursorRenderSprite
        {
            get
            {
                // The order of checks matters: an unjoined player always shows the button prompt,
                // even if creepTeam is still set from an earlier choice.
                if (!joined) return Trunk.Inst.G.ButtonA;
                if (!teamSelected) return Trunk.Inst.G.texNoChoice;
                if (creepTeam) return Trunk.Inst.G.texCreep;
                return Trunk.Inst.G.texTower;
            }
        }
        public Vector2 GetTargetPos
        {
            get 
            {
                // Slot indices are 0 for tower (left), 1 for undecided (middle) and 2 for creep
                // (right).
                if (!teamSelected) return targetPos[1];
                if (creepTeam) return targetPos[2];
                return targetPos[0];
            }
        }
        public override float TrueSize
        {
            get
            {
                return Trunk.GetTrueSize(Enemy.basicSize, CursorRenderSprite.Width);
            }
        }
        

        public TeamSelectPlayer(PlayerIndex pIndex, TeamSelectComponent _tsc, float _playerScale)
        {
            PlayerIndex = pIndex;
            tsc = _tsc;
            playerScale = _playerScale;
            //Set Initial Target Position.
            float heightVal = GetHeight(pIndex, playerScale);
            targetPos = new Vector2[3];
            targetPos[0] = new Vector2(0.32f * Trunk.Inst.Width, heightVal);
            targetPos[1] = new Vector2(0.5f * Trunk.Inst.Width, heightVal);
            targetPos[2] = new Vector2(0.68f * Trunk.Inst.Width, heightVal);
            Position = targetPos[1];

            //new Lerp timer between each position.
            moveTimer = new Timer();
            moveTimer.Loop = false;
            // Runs once per choice rather than looping, and its update and expiry handlers below
            // do the sliding.
            moveTimer.MillisecondsUntilExpire = 250;
            moveTimer.UpdateEvent += new TimerUpdateHandler(moveTimer_UpdateEvent);
            moveTimer.ExpiredEvent += new TimerExpiredHandler(moveTimer_ExpiredEvent);
        }

        public TeamSelectPlayer(PlayerIndex pIndex, TeamSelectComponent _tsc, bool creepSide, float _playerScale)
            :this(pIndex, _tsc, _playerScale)
        {
            // Adds a player whose side is already known: the side is set with immediatePlace, so
            // there is no slide, and then the player joins.
            if (creepSide)
            {
                ChooseCreep(true);
            }
            else
                ChooseTower(true);

            JoinScreen();
        }

        void moveTimer_ExpiredEvent(Timer timer)
        {
            // Snaps exactly onto the target on expiry, so the last update of the slide cannot
            // leave the cursor short.
            Position = GetTargetPos;
        }

        protected void moveTimer_UpdateEvent(Timer timer)
        {
            // Uses the timer's Delta as the lerp amount from origPos. GetTargetPos is read fresh
            // on each tick, so it follows the current choice.
            Position = Vector2.Lerp(origPos, GetTargetPos, timer.Delta);
        }

        public static float GetHeight(PlayerIndex pIndex, float playerScale)
        {
            // Rows start at 40% of screen height, and each later player index moves down one
            // scaled sprite height. For example, with texNoChoice 100 pixels high and scale 0.5,
            // PlayerIndex.Three ends up at 0.4 × Height + 100 and PlayerIndex.Four at 0.4 × Height
            // + 150.
            float yPos = (.40f * Trunk.Inst.Height);
            float height = playerScale * Trunk.Inst.G.texNoChoice.Height;
            if (pIndex != PlayerIndex.One)
            {
                yPos += height;                
                if (pIndex != PlayerIndex.Two)
                {
                    yPos += height;
                    if (pIndex != PlayerIndex.Three)
                        yPos += height;
                }
            }
            return yPos;
        }

        public override void Update(GameTime gameTime)
        {
            if (joined)
            {
                // Once locked, only cancel is read here, and it unlocks the player rather than
                // removing them.
                if (!selectLocked)
                {
                    if (PlayerInputState.PressedLeft())
                        ChooseTower();
                    else if (PlayerInputState.PressedRight())
                        ChooseCreep();

                    // Cancel while joined clears the side choice too, and the cursor jumps
                    // straight back to the middle slot.
                    if (PlayerInputState.PressedCancel())
                    {
                        UnJoinScreen();
                        Position = targetPos[1];
                    }
                    // Locking needs a chosen side, so a player can never be ready while sitting in
                    // the middle slot.
                    if (teamSelected && PlayerInputState.PressedConfirm())
                        Lock();
                }
                else if (PlayerInputState.PressedCancel())
                    Unlock();
            }
            else
            {
                // Cancel from a player who has not joined is passed to the component, which
                // decides whether to leave the screen.
                if (PlayerInputState.PressedConfirm())
                    JoinScreen();
                else if (PlayerInputState.PressedCancel())
                    tsc.AttemptCancel();
            }

            //check for trial button has been pressed.
            
            if(Trunk.Inst.G.TrialMode && PlayerInputState.PadPressed(Buttons.X))
            {
                MainMenuGameComponent.TriggerGameBuy(PlayerIndex);
            }
            

            // Any player's start press launches the game once the component reports it is ready,
            // and not while a load is already under way.
            if (tsc.GameReady() && !tsc.loadingGame && PlayerInputState.PressedStartConfirm())
            {
                tsc.TriggerGameStart();
            }
        }

        private void JoinScreen()
        {
            joined = true;
            tsc.ActivatePlayer();
        }

        /// <summary>
        /// Only called while the player is unlocked, so selectLocked needs no reset here.
        /// </summary>
        private void UnJoinScreen()
        {
            joined = false;
            teamSelected = false;
            tsc.DeactivatePlayer();
        }

        private void ChooseCreep()
        {
            ChooseCreep(false);
        }

        private void ChooseCreep(bool immediatePlace)
        {
            teamSelected = true;
            creepTeam = true;
            if (immediatePlace)
            {
                Position = GetTargetPos;
            }
            else
            {
                // Records where the slide begins. Reset followed by Start restarts the full 250 ms
                // slide from the current spot, even in the middle of a slide.
                origPos = Position;
                moveTimer.Reset();
                moveTimer.Start();
            }
        }

        private void ChooseTower()
        {
            ChooseTower(false);
        }

        private void ChooseTower(bool immediatePlace)
        {
            teamSelected = true;
            creepTeam = false;
            if (immediatePlace)
            {
                Position = GetTargetPos;
            }
            else
            {
                origPos = Position;
                moveTimer.Reset();
                moveTimer.Start();
            }
        }

        public void Lock()
        {
            selectLocked = true;
            tsc.LockPlayer();
        }

        public void Unlock()
        {
            selectLocked = false;
            tsc.UnlockPlayer();
        }

        public override void Draw(GameTime gameTime)
        {
            if (joined)
            {
                // Both sprites are centred on Position by using half their size as the origin, and
                // both are scaled by playerScale.
                Trunk.Inst.SpriteBatch.Draw(CursorRenderSprite, Position, null, Color.White, 0f, new Vector2((float)CursorRenderSprite.Width, CursorRenderSprite.Height) / 2f, playerScale, SpriteEffects.None, 0f);
                if (selectLocked)
                {
                    Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.texReady, Position, null, Color.White, 0f, new Vector2((float)Trunk.Inst.G.texReady.Width, Trunk.Inst.G.texReady.Height) / 2f, playerScale, SpriteEffects.None, 0f);
                }
            }
            else
                DrawAddPlayerNotification(CursorRenderSprite, Position, playerScale, tsc.JoinTextConfig, tsc.JoinSpriteConfig);
        }

        public static void DrawAddPlayerNotification(Texture2D renderSprite, Vector2 pos, float textScale, TextDisplayConfig tdc, SpriteDisplayConfig sdc)
        {
            Rectangle textRect = tdc.GetDisplayRect();
            sdc.Draw(Trunk.Inst.SpriteBatch, new Vector2(0f, (float)((int)pos.Y - textRect.Y - textRect.Height / 2)));
            Trunk.Inst.SpriteBatch.Draw(renderSprite, pos - Trunk.GetExactPosition(0.0075f,0f), null, Color.White, 0f, new Vector2((float)renderSprite.Width, (float)renderSprite.Height) / 2f, textScale, SpriteEffects.None, 0f);
            tdc.Draw(Trunk.Inst.SpriteBatch, pos);
        }
    }
} //End Namespace
