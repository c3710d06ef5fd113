using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace TowerVersus
{
    /// <summary>
    /// Input tracking class that provides specific states of all players on
    /// the screen and supports the use of the keyboard and XBox controller input.
    /// </summary>
    public class InputState
    {
        /// <summary>
        /// false for the shared Instance, since it is built with false.
        /// </summary>
        public bool UsingGamerServices;

        /// <summary>
        /// Singleton instance of Input state
        /// </summary>
        static readonly InputState _instance = new InputState(false);

        /// <summary>
        /// Public means of accessing Input state
        /// </summary>
        public static InputState Instance
        {
            get { return _instance; }
        }

        Dictionary<PlayerIndex, InputPlayer> _players;
        public Dictionary<PlayerIndex, InputPlayer> Players
        {
            get { return _players; }
            set { _players = value; }
        }
        /// <summary>
        /// Holds the same four indices that the constructor registers.
        /// </summary>
        public static PlayerIndex[] playerIndices = new PlayerIndex[]
           { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };
        public InputState(bool _gamerServices)
        {
            UsingGamerServices = _gamerServices;
            _players = new Dictionary<PlayerIndex, InputPlayer>();

            // All four players are registered up front, so Players[index] lookups for these
            // indices find an entry unless the setter replaces the dictionary.
            _players.Add(PlayerIndex.One, new InputPlayer(UsingGamerServices, PlayerIndex.One));
            _players.Add(PlayerIndex.Two, new InputPlayer(UsingGamerServices, PlayerIndex.Two));
            _players.Add(PlayerIndex.Three, new InputPlayer(UsingGamerServices, PlayerIndex.Three));
            _players.Add(PlayerIndex.Four, new InputPlayer(UsingGamerServices, PlayerIndex.Four));
        }

        /// <summary>
        /// Runs itself and the input states of all players.
        /// </summary>
        /// <param name="gametime"></param>
        public void Update(GameTime gametime)
        {
            // Every player is updated, whether or not it is connected or in use.
            foreach (InputPlayer player in _players.Values)
            {
                player.Update(gametime);
            }
        }
    }
}
