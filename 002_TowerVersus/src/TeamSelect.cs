/*
 * A game component for the team-select screen. It keeps a Players list for connected gamepads and
 * a _disconnectPlayers list of free slots, and each Update moves indices between them as pads
 * connect or disconnect. TeamSelectPlayer objects drive the playerCount and playerLocked counters
 * through Activate/Deactivate and Lock/Unlock, and the game counts as ready when every active
 * player is locked. Draw paints the background, players, join prompts for free slots, a trial
 * notice and, when ready, a dimmed press-start overlay. TriggerGameStart hands the locked teams to
 * LoadMainGame, and TriggerMainMenu transitions back to the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using TowerCore.Runtime;


namespace TowerVersus
{
    public class TeamSelectComponent : DrawableGameComponent
    {
        /// <summary>
        /// These are the two text lines of the trial notice and their dark background boxes, built
        /// in LoadContent.
        /// </summary>
        SpriteDisplayConfig _SpriteConfig1, _SpriteConfig2;
        TextDisplayConfig _TextConfig1, _TextConfig2;
        Rectangle fullScreen;

        public TextDisplayConfig JoinTextConfig { get; set; }

        public SpriteDisplayConfig JoinSpriteConfig { get; set; }

        SpriteDisplayConfig _xButton;

        public GameMode MainGameMode { get; set; }
        Vector2 modePosition;

        float playerScale;
        public bool use3D = true;

        public List<Player> Players { get; set; }

        /// <summary>
        /// Indices with no player; each entry draws a join prompt and is polled for a connected
        /// pad.
        /// </summary>
        List<PlayerIndex> _disconnectPlayers;
        int playerCount, playerLocked;
        public bool loadingGame = false;
        SpriteDisplayConfig pressStartConfig;
        public TeamSelectComponent(Game game, GameMode gameMode)
            : base(game)
        {
            // BasicCreate must run first because it allocates both lists and sets the playerScale
            // that each TeamSelectPlayer receives.
            BasicCreate();
            MainGameMode = gameMode;
            foreach (var pi in InputState.Instance.Players.Keys)
            {
                AddDefaultPlayer(pi);
            }
        }

        void AddDefaultPlayer(PlayerIndex pi)
        {
            AddDefaultPlayer(pi, null);  
        }

        void AddDefaultPlayer(PlayerIndex pi, Dictionary<PlayerIndex, bool> template)
        {
            if (InputState.Instance.Players[pi].curPad.IsConnected)
            {
                // In trial mode only slots One and Two get a player. A connected Three or Four is
                // still dropped from _disconnectPlayers below, so it sits in neither list and is
                // not polled again.
                if (!Trunk.Inst.G.TrialMode || pi == PlayerIndex.One || pi == PlayerIndex.Two)
                {
                    if (template != null && template.ContainsKey(pi))
                    {
                        // The bool stored for this index in the template is handed to the
                        // TeamSelectPlayer. TriggerGameStart builds a dictionary of the same shape
                        // from creepTeam.
                        AddPlayer(new TeamSelectPlayer(pi, this, template[pi],playerScale));
                    }
                    else
                    {
                        AddPlayer(new TeamSelectPlayer(pi, this,playerScale));
                    }
                }
                if (_disconnectPlayers.Contains(pi))
                {
                    _disconnectPlayers.Remove(pi);
                }
            }
            else
            {
                // The Contains check keeps an index from being listed twice while its pad stays
                // disconnected.
                if (!_disconnectPlayers.Contains(pi))
                {
                    _disconnectPlayers.Add(pi);
                }
            }
        }


        /// <summary>
        /// This rebuilds the screen from a previous team dictionary. MainGameMode is not assigned
        /// here and keeps its default unless set through the property.
        /// </summary>
        public TeamSelectComponent(Game game, Dictionary<PlayerIndex, bool> template)
            : base(game)
        {
            BasicCreate();

            foreach (PlayerIndex pi in InputState.playerIndices)
            {
                if (template.ContainsKey(pi))
                {
                    AddDefaultPlayer(pi, template);
                }
                else
                {
                    AddDefaultPlayer(pi);
                }
            }
        }

        void BasicCreate()
        {
            playerScale = Trunk.GetTrueSize(.25f, Trunk.Inst.G.texNoChoice.Width);
            Players = new List<Player>(4);
            _disconnectPlayers = new List<PlayerIndex>(4);
            playerCount = playerLocked = 0;
            // All four slots start as disconnected. AddDefaultPlayer removes each one whose pad is
            // connected.
            _disconnectPlayers.Add(PlayerIndex.One);
            _disconnectPlayers.Add(PlayerIndex.Two);
            _disconnectPlayers.Add(PlayerIndex.Three);
            _disconnectPlayers.Add(PlayerIndex.Four);
        }

        public void AddPlayer(TeamSelectPlayer tsp)
        {
            Players.Add(tsp);
        }

        public void RemovePlayer(int index)
        {
            Players.RemoveAt(index);
        }

        /// <summary>
        /// The activate/deactivate and lock/unlock counters are plain increments with no bounds, so
        /// calls must stay paired.
        /// </summary>
        public void ActivatePlayer()
        {
            playerCount++;
        }

        public void DeactivatePlayer()
        {
            playerCount--;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            modePosition = new Vector2(.45f * Trunk.Inst.Width,.2f*Trunk.Inst.Height);
            fullScreen = new Rectangle(0,0,Trunk.Inst.Width,Trunk.Inst.Height);
            
            var position = new Vector2(.5f * Trunk.Inst.Width, .5f * Trunk.Inst.Height);
            // position and pressStartSize are computed here, but the overlay itself is placed by
            // GetExactRectangle at 50%/80% of the screen.
            Vector2 pressStartSize = new Vector2(Trunk.Inst.G.pressStart.Width, Trunk.Inst.G.pressStart.Height) * Trunk.GetTrueSize(.45f, Trunk.Inst.G.pressStart.Width);
            position -= pressStartSize / 2;
            pressStartConfig = new SpriteDisplayConfig(Trunk.Inst.G.pressStart, null,
                Trunk.GetExactRectangle(.5f,.8f,.35f,Trunk.Inst.G.pressStart.Width,Trunk.Inst.G.pressStart.Height), Color.White, 0, 0, TextAlignment.CenterCenter);

            // The trial notice lines sit at the heights of slots Three and Four, the slots that
            // are blocked in trial mode.
            float yPos1 = TeamSelectPlayer.GetHeight(PlayerIndex.Three, playerScale);
            float yPos2 = TeamSelectPlayer.GetHeight(PlayerIndex.Four, playerScale);
            _TextConfig1 = new TextDisplayConfig(Trunk.Inst.G.sfKremlin, "BUY GAME TO PLAY WITH 3 OR 4 PLAYERS", new Vector2(Trunk.Inst.Width*.5f,yPos1), TextAlignment.CenterCenter, (0.6f), Color.White, 0);
            Rectangle textArea = _TextConfig1.GetDisplayRect();
            // Inflate adds 20 pixels to each side and 10 to the top and bottom, so the box is 40
            // wider and 20 taller than the text.
            textArea.Inflate(20, 10);
            _SpriteConfig1 = new SpriteDisplayConfig(Trunk.Inst.G.DarkWindowTex, null, textArea, Color.White, 0, 0, TextAlignment.TopLeft);
            // The run of spaces leaves a gap where the _xButton icon is drawn over the text, at
            // the text's position.
            _TextConfig2 = new TextDisplayConfig(Trunk.Inst.G.sfKremlin, "PRESS         TO BUY", new Vector2(Trunk.Inst.Width * .5f, yPos2), TextAlignment.CenterCenter, (0.6f), Color.White, 0);
             textArea = _TextConfig2.GetDisplayRect();
            textArea.Inflate(20, 10);
            _SpriteConfig2 = new SpriteDisplayConfig(Trunk.Inst.G.DarkWindowTex, null, textArea,Color.White, 0, 0, TextAlignment.TopLeft);

            JoinTextConfig = new TextDisplayConfig(Trunk.Inst.G.sfKremlin, "PRESS        TO JOIN", 
                new Vector2(Trunk.Inst.Width * .5f, TeamSelectPlayer.GetHeight(PlayerIndex.One,playerScale)), TextAlignment.CenterCenter, (0.6f), Color.White, 0);
            textArea = JoinTextConfig.GetDisplayRect();
            textArea.Inflate(20, 10);
            JoinSpriteConfig = new SpriteDisplayConfig(Trunk.Inst.G.DarkWindowTex, null, textArea, Color.White, 0, 0, TextAlignment.TopLeft);
            // The button icon is a square whose side is the height of the second notice line.
            Vector2 size = new Vector2(_TextConfig2.GetDisplayRect().Height);
            size = new Vector2(size.X, size.X);
            _xButton = new SpriteDisplayConfig(Trunk.Inst.Content.Load<Texture2D>("ButtonImages/ButtonX"), null, new Rectangle((int)_TextConfig2.position.X, (int)_TextConfig2.position.Y, (int)size.X, (int)size.Y), Color.White, 0, 0, TextAlignment.CenterCenter);
            base.LoadContent();
            
        }

        public void LockPlayer()
        {
            playerLocked++;

        }

        public void UnlockPlayer()
        {
            playerLocked--;
        }

        public bool GameReady()
        {
            // For example, 2 active and 2 locked gives true. 0 and 0 gives false, so an empty
            // screen never starts.
            return playerCount == playerLocked && playerCount > 0;
        }

        public void AttemptCancel()
        {
            // Backing out goes to the main menu only when no player is active. Otherwise
            // cancelling is left to the individual players.
            if (playerCount == 0)
            {
                TriggerMainMenu();
            }
        }

        public override void Update(GameTime gameTime)
        {
            //updates the player
            foreach (Player player in Players)
            {
                    player.Update(gameTime);
            }
            //also checks if a new player is added
            for (int i = _disconnectPlayers.Count - 1; i >= 0; i--)
            {
                GamePadState pad = InputState.Instance.Players[_disconnectPlayers[i]].curPad;
                if (pad.IsConnected)
                {
                    AddDefaultPlayer(_disconnectPlayers[i]);
                }
            }
            // This also runs backwards so that RemovePlayer(i) does not shift players not yet
            // checked. The freed index returns to the disconnected list and is polled again next
            // frame.
            for (int i = Players.Count-1; i>=0; i--)
            {
                if (!InputState.Instance.Players[Players[i].PlayerIndex].curPad.IsConnected)
                {
                    _disconnectPlayers.Add(Players[i].PlayerIndex);
                    RemovePlayer(i);
                }
            }
            base.Update(gameTime);
        }


        public override void Draw(GameTime gameTime)
        {
            // Everything, including each player's Draw, happens inside this one SpriteBatch
            // Begin/End pair.
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.backgroundTeamSelect, fullScreen, Color.White);
            foreach (Player player in Players)
            {
                player.Draw(gameTime);
            }
            for (int i = 0; i < _disconnectPlayers.Count; i++)
            {
                // This matches AddDefaultPlayer: in trial mode, join prompts are drawn only for
                // slots One and Two.
                if (!Trunk.Inst.G.TrialMode || _disconnectPlayers[i] == PlayerIndex.One ||
                    _disconnectPlayers[i] == PlayerIndex.Two)
                {
                    TeamSelectPlayer.DrawAddPlayerNotification(Trunk.Inst.G.ButtonA, new Vector2(Trunk.Inst.Width *.5f,
                        TeamSelectPlayer.GetHeight(_disconnectPlayers[i],playerScale)), playerScale, JoinTextConfig,JoinSpriteConfig);
                }
            }
            if (Trunk.Inst.G.TrialMode)
            {
                DrawTrialNotice();
            }
            

            if (GameReady())
            {
                // A black overlay at 25% alpha over the whole screen sits behind the press-start
                // prompt.
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel, fullScreen, new Color(new Vector4(0, 0, 0, 0.25f)));
                pressStartConfig.Draw(Trunk.Inst.SpriteBatch);
            }
            Trunk.Inst.SpriteBatch.End();

           
        
            base.Draw(gameTime);
        }

        void DrawTrialNotice()
        {
            _SpriteConfig1.Draw(Trunk.Inst.SpriteBatch);
            _SpriteConfig2.Draw(Trunk.Inst.SpriteBatch);
            _TextConfig1.Draw(Trunk.Inst.SpriteBatch);
            _TextConfig2.Draw(Trunk.Inst.SpriteBatch);
            _xButton.Draw(Trunk.Inst.SpriteBatch);
        }

        public void TriggerMainMenu()
        {
            // The component is swapped through a ComponentTransition with the values .6f and .6f.
            Game.Components.Add(new ComponentTransition(Game, this, new MainMenuGameComponent(Game),.6f,.6f));
        }

        public void TriggerGameStart()
        {
            loadingGame = true;
            Dictionary<PlayerIndex, bool> TeamList = new Dictionary<PlayerIndex, bool>();
            foreach (Player player in Players)
            {
                // The cast throws if Players holds a Player that is not a TeamSelectPlayer. Only
                // players who are joined, have selected a team and are locked are sent.
                TeamSelectPlayer tsp = (TeamSelectPlayer)player;
                if (tsp.joined && tsp.teamSelected && tsp.selectLocked)
                {
                    // Dictionary.Add throws if the same PlayerIndex appears twice in Players.
                    TeamList.Add(player.PlayerIndex, tsp.creepTeam);
                }
            }
            Trunk.Inst.G.LoadMainGame(TeamList, this, MainGameMode);
        }


    }
}
