using System;

namespace TowerCore
{
    public static class PhysicsManager
    {
        /// <summary>
        /// Collision categories, with the same bits as the Farseer categories the game gives its bodies.
        /// </summary>
        [Flags]
        public enum Categories
        {
            Creep = 1 << 1,      // Category.Cat2
            TowerNorm = 1 << 14, // Category.Cat15
            TowerPoor = 1 << 15, // Category.Cat16
            Obs = 1 << 18        // Category.Cat19, fences
        }
    }
}
