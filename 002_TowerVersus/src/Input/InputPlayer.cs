using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace TowerVersus
{
    /// <summary>
    /// Class used for Input handling for a single player.  There should be an InputPlayer for every player on screen.
    /// In this game, each input player is slaved to a specific gamepad and does NOT work the player index.  In other words, regardless of using XBL or not, the
    /// two InputPlayers will run with gamepad 1 and gamepad 2 respectively.
    /// </summary>
    public class InputPlayer
    {
        //Whether or not to use Xbox Live Gamer services during gameplay.  If true, InputPlayer will check the guide to see if it is visible, which will disable input since the focus is elsewhere.
        bool usingGamerServices;

        //The state of the gamepad at the current and previous time.  One is continually updated, and the value is "shifted" to an older member before the update.
        GamePadState _curPad;
        /// <summary>
        /// Update copies _curPad here before reading the new state; Pressed and Released compare
        /// the two.
        /// </summary>
        GamePadState _oldPad;

        //The PlayerIndex that will ALWAYS be tied to this gamepad; used regardless of XBL memberships.
        public PlayerIndex playerIndex;

        public bool UsingGamerServices
        {
            get { return usingGamerServices; }
            set { usingGamerServices = value; }
        }

        //Accessors for _curPad and _oldPad.
        public GamePadState curPad
        {
            get { return _curPad; }
        }
        public GamePadState oldPad
        {
            get { return _oldPad; }
        }

        /// <summary>
        /// The constructor for InputPlayer.
        /// </summary>
        /// <param name="_usingGamerServices">Whether or not Xbox Live Gamer Services is being used in gameplay or not.</param>
        /// <param name="_player">The PlayerIndex that the will handle. Both players must have unique indicies.</param>
        public InputPlayer(bool _usingGamerServices, PlayerIndex _player)
        {
            playerIndex = _player; 
            usingGamerServices = _usingGamerServices;
        }

        /// <summary>
        /// Returns the player index that this gamepad is tied to.
        /// </summary>
        public PlayerIndex ActivePlayerIndex
        {
            get
            {
                return playerIndex;
            }
        }

        /// <summary>
        /// Called in main.  Required... or the InputPlayer won't get changes from the controller.
        /// Updates _oldPad and _curPad.
        /// </summary>
        /// <param name="gametime">Current game time.  Not used internally.</param>
        public void Update(GameTime gametime)
        {
            // Must come before the new read, or both fields would hold the same state and no press
            // or release would ever be seen.
            _oldPad = _curPad;
            _curPad = GamePad.GetState(playerIndex);
            //No controller for player one: the keyboard stands in for it
            if (!_curPad.IsConnected && playerIndex == PlayerIndex.One)
            {
                _curPad = KeyboardPad(Keyboard.GetState());
            }
        }

        /// <summary>
        /// Builds a gamepad state from the keyboard: arrows are the D-pad and the left stick, Space is A,
        /// Escape is B, X is X, Enter is Start, Q and E are the shoulders.
        /// </summary>
        private static GamePadState KeyboardPad(KeyboardState keys)
        {
            // Opposite keys cancel on the stick but both D-pad flags stay set; Up and Right
            // together give stick (1, 1), length about 1.41.
            Vector2 stick = Vector2.Zero;
            Buttons buttons = 0;
            if (keys.IsKeyDown(Keys.Up)) { stick.Y += 1; buttons |= Buttons.DPadUp; }
            if (keys.IsKeyDown(Keys.Down)) { stick.Y -= 1; buttons |= Buttons.DPadDown; }
            if (keys.IsKeyDown(Keys.Left)) { stick.X -= 1; buttons |= Buttons.DPadLeft; }
            if (keys.IsKeyDown(Keys.Right)) { stick.X += 1; buttons |= Buttons.DPadRight; }
            if (keys.IsKeyDown(Keys.Space)) buttons |= Buttons.A;
            if (keys.IsKeyDown(Keys.Escape)) buttons |= Buttons.B;
            if (keys.IsKeyDown(Keys.X)) buttons |= Buttons.X;
            if (keys.IsKeyDown(Keys.Enter)) buttons |= Buttons.Start;
            if (keys.IsKeyDown(Keys.Q)) buttons |= Buttons.LeftShoulder;
            if (keys.IsKeyDown(Keys.E)) buttons |= Buttons.RightShoulder;
            // Right stick and both triggers stay at zero, so trigger checks never fire from the
            // keyboard.
            return new GamePadState(stick, Vector2.Zero, 0, 0, buttons);
        }

        /// <summary>
        /// Based on whether or not we are using Xbox Live (and thus, if an onscreen GUI is active) returns true or false.
        /// All input checks should be made through this method.
        /// </summary>
        private bool HandleInput()
        {
            // Without gamer services input is always accepted; with them it is blocked while the
            // Guide is open.
            return (!usingGamerServices || !Guide.IsVisible);
        }

        //The following methods are for specific button presses and what happens when they are held.  They are grouped by name by semantic overlap.
        //Pressed and Released return true for only one frame and then not again; individual button presses are handled this way in the game.
        //Down continues to return true while the button is down; this is useful in cases where a value is changed continuously, like a slider.
        public bool PadPressed(Buttons button)
        {
            // Edges are seen only between consecutive Update calls, so a press and release that
            // both fall between two updates are missed.
            return (HandleInput() && !oldPad.IsButtonDown(button) && curPad.IsButtonDown(button));
        }
        public bool PadReleased(Buttons button)
        {
            return (HandleInput() && oldPad.IsButtonDown(button) && !curPad.IsButtonDown(button));
        }
        public bool PadDown(Buttons button)
        {
            return (HandleInput() && curPad.IsButtonDown(button));
        }

        public bool PressedUp()
        {
            // The D-pad, the left stick or the right stick all count.
            return (PadPressed(Buttons.DPadUp)|| PadPressed(Buttons.LeftThumbstickUp)|| PadPressed(Buttons.RightThumbstickUp));
        }
        public bool PressedLeft()
        {
            return (PadPressed(Buttons.DPadLeft)|| PadPressed(Buttons.LeftThumbstickLeft)|| PadPressed(Buttons.RightThumbstickLeft));
        }
        public bool PressedDown()
        {
            return (PadPressed(Buttons.DPadDown)|| PadPressed(Buttons.LeftThumbstickDown)|| PadPressed(Buttons.RightThumbstickDown));
        }
        public bool PressedRight()
        {
            return (PadPressed(Buttons.DPadRight)|| PadPressed(Buttons.LeftThumbstickRight)|| PadPressed(Buttons.RightThumbstickRight));
        }
        public bool PressedConfirm()
        {
            return PadPressed(Buttons.A);
        }
        public bool PressedCancel()
        {
            return PadPressed(Buttons.B);
        }
        /// <summary>
        /// Same check as PressedStartPause; a single Start press satisfies both.
        /// </summary>
        public bool PressedStartConfirm()
        {
            return PadPressed(Buttons.Start);
        }
        public bool PressedStartPause()
        {
            return PadPressed(Buttons.Start);  
        }
        public bool ChangeLeft()
        {
            // Shoulder or trigger counts.
            return (PadPressed(Buttons.LeftShoulder) || PadPressed(Buttons.LeftTrigger));
        }
        public bool ChangeRight()
        {
            return (PadPressed(Buttons.RightShoulder) || PadPressed(Buttons.RightTrigger));
        }
    }
}
