using Microsoft.Xna.Framework;

namespace TowerVersus
{
    /// <summary>
    /// Advances every timer of the TimerManager once a frame.
    /// </summary>
    public class TimerManagerComponent : GameComponent
    {
        public TimerManagerComponent(Game g)
            : base(g) { }

        public override void Update(GameTime gameTime)
        {
            TimerManager.Instance.Update(gameTime);

            base.Update(gameTime);
        }
    }
}
