using Microsoft.Xna.Framework;

namespace TowerVersus
{
    /// <summary>
    /// Builds the ModelDetails every unit is drawn with: its model, skin, normal map, size, take and
    /// orientation. Trunk.LoadContent loads these assets ahead, so most loads here are quick.
    /// Creeps are sized on Enemy.basicSize and towers on Tower.basicSize, and stand on the ground;
    /// models face Forward, as the draw list turns them by their facing angle.
    /// </summary>
    public static class ModelLoader
    {
        #region Creeps

        //The pig's takes that don't face Forward are turned half round
        private const float PigTurn = MathHelper.Pi;

        public static ModelDetails LoadPigGruntModel(string takeName)
        {
            return LoadPig(takeName, Enemy.basicSize, PigTurn);
        }

        public static ModelDetails LoadPigGruntModelNoRot(string takeName)
        {
            return LoadPig(takeName, Enemy.basicSize, 0f);
        }

        //The boar is the grunt half as big again
        public static ModelDetails LoadPigHeavyModel(string takeName)
        {
            return LoadPig(takeName, Enemy.basicSize * 1.5f, PigTurn);
        }

        public static ModelDetails LoadPigHeavyModelNoRot(string takeName)
        {
            return LoadPig(takeName, Enemy.basicSize * 1.5f, 0f);
        }

        public static ModelDetails LoadAirPigModel(string takeName)
        {
            ModelDetails md = new ModelDetails("Models/Creeps/AirPig", "Models/Creeps/AirPigTex", "Models/Creeps/AirPigNormal",
                Enemy.basicSize, takeName, false, true, 20f, 0f, PigTurn, 0f);
            md.SetGroundLevel();
            return md;
        }

        /// <summary>
        /// The spy runs along its model's X axis (Enemy turns it a quarter round), so it is
        /// measured across Z and centred along X. It digs, so it isn't lifted to the ground.
        /// </summary>
        public static ModelDetails LoadVarkModel(string takeName)
        {
            ModelDetails md = new ModelDetails("Models/Creeps/Vark", "Models/Creeps/VarkNormal",
                Enemy.basicSize, takeName, true, true, 20f);
            md.CenterAlongXAxis();
            return md;
        }

        private static ModelDetails LoadPig(string takeName, float size, float turn)
        {
            ModelDetails md = new ModelDetails("Models/Creeps/PigGrunt", "Models/Creeps/PigGruntTex", "Models/Creeps/PigGruntNormal",
                size, takeName, false, true, 20f, 0f, turn, 0f);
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

        private static ModelDetails LoadTower(string modelSource, string altSkin, string normTexSource, float size)
        {
            ModelDetails md = new ModelDetails(modelSource, altSkin, normTexSource, size, "", true, true, 35f);
            md.SetGroundLevel();
            return md;
        }

        #endregion
    }
}
