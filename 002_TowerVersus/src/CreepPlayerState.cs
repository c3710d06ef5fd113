/*
 * Contract for creep AI states: per-frame Update, plus ShouldPop to report completion.
 */
using Microsoft.Xna.Framework;

namespace TowerVersus
{
    abstract class CreepPlayerState
    {
        public abstract void Update(GameTime gametime);
        public abstract bool ShouldPop();
    }
}
