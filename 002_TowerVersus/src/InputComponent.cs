using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace TowerVersus
{
    /// <summary>
    /// Contains the input state of for use only in the game world.
    /// </summary>
    public class InputComponent : GameComponent
    {
        public InputComponent(Game g)
            : base(g) { }

        public override void Update(GameTime gameTime)
        {
            // Advances the shared singleton that Pressed checks in other components read.
            TowerVersus.InputState.Instance.Update(gameTime);

            base.Update(gameTime);
        }
    }
}
