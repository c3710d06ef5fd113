using Microsoft.Xna.Framework;

namespace TowerVersus
{
    /// <summary>
    /// Builds the ModelDetails every unit is drawn with: its model, skin, normal map, size, take and
    /// orientation. Trunk.LoadContent loads these assets ahead, so most loads here are quick.
    /// Creeps are sized on Enemy.basicSize (their length across it, nose to tail, as the berets of
    /// crepes mode sit on their heads) and towers on Tower.basicSize; models face Forward, as the draw
    /// list turns them by their facing angle.
    /// </summary>
    public static class ModelLoader
    {
        #region Creeps

        /// <summary>
        /// The grunt is drawn at Enemy.basicSize itself; the heavy uses the same pig assets at a
        /// larger size.
        /// </summary>
        public static ModelDetails LoadPigGruntModel(string takeName)
        {
            return LoadPig(takeName, Enemy.basicSize);
        }

        /// <summary>
        /// For the idle and death takes. The pig's takes all face Forward, so they load as the run does.
        /// </summary>
        public static ModelDetails LoadPigGruntModelNoRot(string takeName)
        {
            return LoadPig(takeName, Enemy.basicSize);
        }

        //The boar is the grunt half as big again
        public static ModelDetails LoadPigHeavyModel(string takeName)
        {
            // Same model, skin and normal map as the grunt, and only the size changes: a basicSize
            // of 2 gives 3.
            return LoadPig(takeName, Enemy.basicSize * 1.5f);
        }

        public static ModelDetails LoadPigHeavyModelNoRot(string takeName)
        {
            return LoadPig(takeName, Enemy.basicSize * 1.5f);
        }

        public static ModelDetails LoadAirPigModel(string takeName)
        {
            ModelDetails md = new ModelDetails("Models/Creeps/AirPig", "Models/Creeps/AirPigTex", "Models/Creeps/AirPigNormal",
                Enemy.basicSize, takeName, true, true, 20f);
            // The air pig is lifted to the ground after construction, as the pigs are. The spy
            // below is left as built.
            md.SetGroundLevel();
            return md;
        }

        /// <summary>
        /// Enemy turns the spy a quarter round more than its facing; the model is turned a quarter
        /// back so it runs head first. It digs, so it isn't lifted to the ground.
        /// </summary>
        public static ModelDetails LoadVarkModel(string takeName)
        {
            // Only this creep passes the trailing three turns, and only the middle one is set, to
            // the quarter turn back.
            return new ModelDetails("Models/Creeps/Vark", "Models/Creeps/VarkNormal",
                Enemy.basicSize, takeName, true, true, 20f, 0f, MathHelper.PiOver2, 0f);
        }

        /// <summary>
        /// The grunt and the heavy share this, so both keep one set of pig assets. The caller's
        /// size is the only difference.
        /// </summary>
        private static ModelDetails LoadPig(string takeName, float size)
        {
            ModelDetails md = new ModelDetails("Models/Creeps/PigGrunt", "Models/Creeps/PigGruntTex", "Models/Creeps/PigGruntNormal",
                size, takeName, true, true, 20f);
            md.SetGroundLevel();
            return md;
        }

        #endregion

        #region Towers

        /// <summary>
        /// The base every tower stands on, and all that is left of a dead one. Measured across Z,
        /// as TowerBase reads its width.
        /// </summary>
        public static ModelDetails LoadTowerBaseModel()
        {
            return LoadTower("Models/Towers/TowerMat", "Models/Towers/TowerTex", "Models/Towers/TowerNormal", Tower.basicSize);
        }

        public static ModelDetails LoadSingleshotModel()
        {
            // Tower tops are drawn at 0.6 of Tower.basicSize, while the base they stand on takes
            // the full size.
            return LoadTower("Models/Towers/SingleShot", null, "Models/Towers/SingleShotNormal", Tower.basicSize * 0.6f);
        }

        public static ModelDetails LoadMultishotModel()
        {
            return LoadTower("Models/Towers/MultiShot", "Models/Towers/MultiShotTex", "Models/Towers/MultiShotNormal", Tower.basicSize * 0.6f);
        }

        public static ModelDetails LoadPropogandaModel()
        {
            return LoadTower("Models/Towers/Propoganda", "Models/Towers/PropogandaTex", "Models/Towers/PropogandaNormal", Tower.basicSize * 0.6f);
        }

        public static ModelDetails LoadLaserModel()
        {
            return LoadTower("Models/Towers/Laser", null, "", Tower.basicSize * 0.6f);
        }

        /// <summary>
        /// Every tower loads with the same flags and 35f, where creeps pass 20f, and is lifted to
        /// the ground after construction.
        /// </summary>
        private static ModelDetails LoadTower(string modelSource, string altSkin, string normTexSource, float size)
        {
            ModelDetails md = new ModelDetails(modelSource, altSkin, normTexSource, size, "", true, true, 35f);
            md.SetGroundLevel();
            return md;
        }

        #endregion
    }
}
