/*
 * Shows a loading screen that previews one creep or tower model with its name, description and
 * strong/weak matchups while the game loads. The constructor blocks until loading passes 6
 * percent, then picks a random model among those whose threshold in loadPercents has been reached.
 * A looping 225 ms timer polls the game's ready flag and latches prepareReady. Draw paints a
 * coloured backdrop, the lit 3D model, the text and four logo icons that fill as the load
 * percentage rises. Once ready, Update lets player one browse models with left and right, and a
 * start press hands off through StartTransition to the main game, or to a control screen on the
 * first run.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DPSF;

namespace TowerVersus
{
    public class LoadMainGameComponent : DrawableGameComponent
    {
        /// <summary>
        /// Left arrow and its horizontally mirrored twin, drawn only once loading is done, when
        /// left and right browsing is read in Update.
        /// </summary>
        SpriteDisplayConfig _Arrow, _ArrowRight;
        /// <summary>
        /// Description of the shown creep or tower; SetModel passes it to a new DescConfig, so
        /// setting desc alone does not change what is drawn.
        /// </summary>
        string desc;
        TextDisplayConfig DescConfig;
        /// <summary>
        /// Main game component, used only when StartTransition builds the transition.
        /// </summary>
        private readonly MainGameComponent mgc;

        protected Rectangle fullscreen;
        private Vector3 offset;
        protected Rectangle readyRect;
        protected Rectangle[] logoRect;
        protected Texture2D logo;
        protected Matrix view, proj;
        /// <summary>
        /// Model being previewed; Update animates it and Draw renders every mesh part with its skin
        /// effect, so SetModel must have run before either.
        /// </summary>
        protected ModelDetails example;
        /// <summary>
        /// True for tower choices 4 to 7; it selects the red backdrop, the hammer logo and the
        /// brighter ambient light.
        /// </summary>
        protected bool drawTower;
        /// <summary>
        /// Yaw of the model, set in degrees by SetModel and converted to radians there before Draw
        /// uses it.
        /// </summary>
        protected float rotate;
        protected Vector3 cameraPos, objectPos;
        protected int progress;
        protected string title, strong, weak, strongSection, weakSection;
        /// <summary>
        /// Index of the previewed model: 0 to 3 creeps, 4 to 7 towers, 8 to 10 other models; Draw
        /// also uses it to gate the crepe sprite.
        /// </summary>
        private int choices;
        /// <summary>
        /// Set by the timer callback once the game reports ready, and it stays true because the
        /// timer is stopped at the same time.
        /// </summary>
        private bool prepareReady;

        private readonly Timer checkTimer;

        public LoadMainGameComponent(Game g, MainGameComponent _mgc) : base(g)
        {
            // Polls readiness every 225 ms and repeats until the callback stops the timer.
            checkTimer = new Timer();
            checkTimer.Loop = true;
            checkTimer.MillisecondsUntilExpire = 225;
            checkTimer.ExpiredEvent += checkTimer_ExpiredEvent;
            checkTimer.Start();

            mgc = _mgc;
            fullscreen = new Rectangle(0, 0, Trunk.Inst.Width, Trunk.Inst.Height);
            readyRect = Trunk.GetExactRectangleSquare(.52f, .7f, 0.38f, .1f);
            // Blocks the constructor until the load percentage reaches 6, waiting on
            // WaitGraphics(100) on each pass; the textures below are read only after this.
            while (Trunk.Inst.LoadPercent < 6)
            {
                Trunk.Inst.WaitGraphics(100);
            }
            // drawTower still holds its default false here, so this picks creepStar; SetModel at
            // the end of the constructor sets logo again for the chosen model.
            logo = drawTower ? Trunk.Inst.G.towerHammer : Trunk.Inst.G.creepStar;
            logoRect = new Rectangle[4];
            // Four icons side by side, 0.1 apart from x 0.1 to 0.4 at y 0.7; in Draw each stands
            // for a quarter of the load progress.
            for (int i = 0; i < 4; i++)
            {
                logoRect[i] = Trunk.GetExactRectangleSquare(.1f + .1f * i, .7f, .1f, .1f);
            }
            cameraPos = new Vector3(0.085f, 0.135f, -0.17f);
            objectPos = new Vector3(-0.1f, -0.02f, 0);
            view = Matrix.CreateLookAt(cameraPos, objectPos, Vector3.Up);
            proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.Pi / 4, (float)Trunk.Inst.Width / (float)Trunk.Inst.Height, 0.01f, 5f);
            strongSection = "Strong against:";
            weakSection = "Weak against:";

            _Arrow = new SpriteDisplayConfig(Trunk.Inst.G.arrow, null, Trunk.GetExactRectangle(.12f, .55f, .056f, .08f), Color.White, 0, 0, TextAlignment.Center, SpriteEffects.None);
            _ArrowRight = new SpriteDisplayConfig(Trunk.Inst.G.arrow, null, Trunk.GetExactRectangle(.48f, .55f, .056f, .08f), Color.White, 0, 0, TextAlignment.Center, SpriteEffects.FlipHorizontally);
            // Picks the first preview and fills the title, the strings and the logo for it.
            GetExampleModel(Trunk.Inst.LoadPercent);
        }

        /// <summary>
        /// Runs each time the timer expires. Once the game is ready it latches prepareReady, stops
        /// polling and pins progress at 100; until then progress mirrors LoadPercent.
        /// </summary>
        void checkTimer_ExpiredEvent(Timer timer)
        {
            if (Trunk.Inst.GameReadyStatus)
            {
                prepareReady = true;
                checkTimer.Stop();
                progress = 100;
            }
            else
            {
                progress = Trunk.Inst.LoadPercent;
            }
        }

        /// <summary>
        /// The loop stops at the first threshold above percentLoaded, leaving choices at the last
        /// index passed. Clamping to 7 and adding one gives an exclusive bound of 1 to 8 for Next,
        /// so only indices 0 to 7 come out of this method. Example: thresholds 0, 1 and 2 reached
        /// but not 3 gives choices 2, then 3, and Next(3) yields 0, 1 or 2. If no threshold is
        /// reached, the bound is 1 and index 0 is chosen.
        /// </summary>
        public void GetExampleModel(int percentLoaded)
        {
            choices = 0;
            for (int i = 0; i < Trunk.Inst.loadPercents.Length && Trunk.Inst.loadPercents[i] <= percentLoaded; i++)
            {
                choices = i;
            }
            choices = Math.Min(choices, 7);
            choices++;
            choices = Trunk.Inst.RandomGen.Next(choices);
            SetModel(choices);
        }

        /// <summary>
        /// Indices 0 to 3 load creeps, 4 to 7 load towers with drawTower set and a -60 degree turn,
        /// and 8 to 10 load other models; any other value falls back to the model of index 0.
        /// </summary>
        public void SetModel(int choice)
        {
            // Reset the pose first so the rotation, offset and tower flag of the previous model
            // don't carry over.
            drawTower = false;
            rotate = 0;
            offset = Vector3.Zero;
            switch (choice)
            {
                case 0:
                    example = ModelLoader.LoadPigGruntModel("pig_grunt_run");
                    break;
                case 1:
                    example = ModelLoader.LoadAirPigModel("AirPig_Rig");
                    break;
                case 2:
                    example = ModelLoader.LoadPigHeavyModel("pig_grunt_run");
                    break;
                case 3:
                    example = ModelLoader.LoadVarkModel("ardvark_digging");
                    // Turned -90 degrees and raised 0.04 on y through offset, which Draw applies
                    // after the world matrix.
                    rotate = -90;
                    offset = new Vector3(0, 0.04f, 0);
                    break;
                case 4:
                    example = ModelLoader.LoadSingleshotModel();
                    rotate = -60;
                    drawTower = true;
                    break;
                case 5:
                    example = ModelLoader.LoadMultishotModel();
                    rotate = -60;
                    drawTower = true;
                    break;
                case 6:
                    example = ModelLoader.LoadPropogandaModel();
                    rotate = -60;
                    drawTower = true;
                    break;
                case 7:
                    example = ModelLoader.LoadLaserModel();
                    rotate = -60;
                    drawTower = true;
                    break;
                case 8:
                    example = ModelLoader.LoadPigHeavyModelNoRot("pig_grunt_idle");
                    break;
                case 9:
                    example = Prop.props[1];
                    break;
                case 10:
                    example = Prop.props[2];
                    break;
                default:
                    example = ModelLoader.LoadPigGruntModel("pig_grunt_run");
                    break;
            }
            // Each case sets degrees, so the conversion is done once here.
            rotate = MathHelper.ToRadians(rotate);
            logo = drawTower ? Trunk.Inst.G.towerHammer : Trunk.Inst.G.creepStar;
            // Whitens directional light 0 and aims the lights relative to the camera on every
            // effect of every mesh.
            for (int i = 0; i < example.SkinEffect.Length; i++)
            {
                foreach (IEffectNormal e in example.SkinEffect[i])
                {
                    e.DirectionalLight0.DiffuseColor = new Vector3(1, 1, 1);
                    e.DirectionalLight0.SpecularColor = new Vector3(1, 1, 1);
                    EffectHelpers.SetLightingAngles(e, e.DirectionalLight0, e.DirectionalLight1, e.DirectionalLight2, Vector3.Zero, cameraPos, new Vector3(0.5f, 0.5f, 0f), false);
                }
            }
            // Only creeps and towers have matchup data; for 8 and above, title, desc, strong and
            // weak keep the text of the previously shown choice.
            if (choice < 4)
            {
                FillCreepStrings(choice);
            }
            else if (choice < 8)
            {
                FillTowerStrings(choice - 4);
            }
            // Rebuilt after the strings are filled so it receives the new desc.
            DescConfig = new TextDisplayConfig(Trunk.Inst.G.sfKremlin, desc, Trunk.GetExactPosition(.45f, .245f), TextAlignment.TopLeft, 0.5f, Color.White, 0f);
        }

        /// <summary>
        /// Each creep's array holds four values, one per tower, and for each creep the loop finds
        /// the index of the smallest and the largest value, keeping the first on ties. If tower i
        /// holds the smallest, that creep becomes strongChoice; otherwise, if it holds the largest,
        /// it becomes weakChoice. Later creeps overwrite earlier ones, and an unmatched side
        /// defaults to creep 0.
        /// </summary>
        public void FillTowerStrings(int i)
        {
            int min, max, strongChoice, weakChoice;
            float max2;
            min = max = -1;
            strongChoice = weakChoice = -1;
            max2 = 0;
            float[] arr;
            float min2 = 5000;
            for (int j = 0; j < 4; j++)
            {
                // Starting bounds of 5000 and 0 mean a value is picked as minimum only below 5000
                // and as maximum only above 0.
                min2 = 5000;
                max2 = 0;
                switch (j)
                {
                    case 0:
                        arr = Trunk.creepZero;
                        break;
                    case 1:
                        arr = Trunk.creepOne;
                        break;
                    case 2:
                        arr = Trunk.creepTwo;
                        break;
                    default:
                        arr = Trunk.creepThree;
                        break;
                }
                // Example: a creep with values {1.0, 0.5, 1.5, 1.0} gives min 1 and max 2, so
                // tower 1 records that creep as strongChoice and tower 2 as weakChoice.
                for (int k = 0; k < 4; k++)
                {
                    if (arr[k] < min2)
                    {
                        min = k;
                        min2 = arr[k];
                    }
                    if (arr[k] > max2)
                    {
                        max = k;
                        max2 = arr[k];
                    }
                }
                if (min == i)
                {
                    strongChoice = j;
                }
                else if (max == i)
                {
                    weakChoice = j;
                }
            }
            if (weakChoice < 0)
            {
                weakChoice = 0;
            }
            if (strongChoice < 0)
            {
                strongChoice = 0;
            }
            title = Trunk.Inst.G.towerName[i];
            desc = Trunk.Inst.G.towerDesc[i];
            // The names cross over: the creep where this tower has the highest value appears under
            // strong against, and the one with the lowest under weak against, mirroring
            // FillCreepStrings.
            strong = Trunk.Inst.G.creepName[weakChoice];
            weak = Trunk.Inst.G.creepName[strongChoice];
        }

        /// <summary>
        /// Fills the texts for creep i from its own four-entry array, one value per tower. The
        /// tower with the lowest value is listed as strong and the one with the highest as weak,
        /// with ties keeping the lower index; for example {2, 1, 3, 1} gives min 1 and max 2. An
        /// entry becomes max only if it is above 0, so the array needs a positive value for
        /// towerName[max] to be in range.
        /// </summary>
        public void FillCreepStrings(int i)
        {
            int min, max;
            float max2;
            max2 = 0;
            float[] arr;
            switch (i)
            {
                case 0:
                    arr = Trunk.creepZero;
                    break;
                case 1:
                    arr = Trunk.creepOne;
                    break;
                case 2:
                    arr = Trunk.creepTwo;
                    break;
                default:
                    arr = Trunk.creepThree;
                    break;
            }
            min = max = -1;
            float min2 = 5000;
            for (int j = 0; j < 4; j++)
            {
                if (arr[j] < min2)
                {
                    min = j;
                    min2 = arr[j];
                }
                if (arr[j] > max2)
                {
                    max = j;
                    max2 = arr[j];
                }
            }
            title = Trunk.Inst.G.creepName[i];
            desc = Trunk.Inst.G.creepDesc[i];
            strong = Trunk.Inst.G.towerName[min];
            weak = Trunk.Inst.G.towerName[max];
        }

        /// <summary>
        /// In CleanBrowser mode the screen is cleared to purple and only the 3D model is drawn,
        /// with no backdrop or overlays.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Trunk.Inst.G.CleanBrowser)
            {
                Trunk.Inst.GraphicsDevice.Clear(Color.Purple);
            }
            else
            {
                Trunk.Inst.GraphicsDevice.Clear(Color.Black);
                Trunk.Inst.SpriteBatch.Begin();
                // Towers get a red backdrop and creeps a green one, each darkened by the mask
                // texture drawn over a full-screen pixel.
                if (drawTower)
                {
                    Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel, fullscreen, Color.Red);
                    Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.mask, fullscreen, Color.DarkRed);
                }
                else
                {
                    Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel, fullscreen, Color.Green);
                    Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.mask, fullscreen, new Color(new Vector4(0, 0.25f, 0, 1)));
                }
                Trunk.Inst.SpriteBatch.End();
            }

            // SpriteBatch leaves its own blend and depth states in place after End, so opaque
            // blending and depth testing are restored before the model is drawn.
            Trunk.Inst.GraphicsDevice.BlendState = BlendState.Opaque;
            Trunk.Inst.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            ModelMesh mesh;
            for (int i = 0; i < example.Model.Meshes.Count; i++)
            {
                mesh = example.Model.Meshes[i];
                for (int j = 0; j < mesh.MeshParts.Count; j++)
                {
                    // Each part binds its own buffers and gets the shared camera; towers get
                    // brighter ambient light than creeps.
                    EffectHelpers.SetupMeshPartOnlyBuffers(mesh.MeshParts[j], Trunk.Inst.GraphicsDevice);
                    example.SkinEffect[i][j].View = view;
                    example.SkinEffect[i][j].Projection = proj;
                    example.SkinEffect[i][j].Alpha = 1f;
                    if (drawTower)
                    {
                        example.SkinEffect[i][j].AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                    }
                    else
                    {
                        example.SkinEffect[i][j].AmbientLightColor = new Vector3(.5f, 0.5f, .5f);
                    }
                    // The rotation comes from GetWorldMatrix at the origin, and offset is
                    // multiplied on last as a world-space shift.
                    ModelDetails.DrawMeshPart(example.GetWorldMatrix(Vector3.Zero, rotate, false, i, !example.UseAnimation) * Matrix.CreateTranslation(offset),
                                              mesh.MeshParts[j],
                                              Trunk.Inst.GraphicsDevice,
                                              example.SkinEffect[i][j]);
                }
            }

            if (!Trunk.Inst.G.CleanBrowser)
            {
                Trunk.Inst.SpriteBatch.Begin();

                if (prepareReady)
                {
                    _Arrow.Draw(Trunk.Inst.SpriteBatch);
                    _ArrowRight.Draw(Trunk.Inst.SpriteBatch);
                }

                // Each label is drawn in black, then in white 5 pixels right and down, which gives
                // a drop shadow.
                Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, title, Trunk.GetExactPosition(0.4f, 0.12f), Color.Black, 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0f);
                Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, title, Trunk.GetExactPosition(0.4f, 0.12f) + new Vector2(5, 5), Color.White, 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0f);

                DescConfig.Draw(Trunk.Inst.SpriteBatch);

                Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, strongSection, Trunk.GetExactPosition(.51f, .335f), Color.Black, 0, Vector2.Zero, .6f, SpriteEffects.None, 0f);
                Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, strongSection, Trunk.GetExactPosition(.51f, .335f) + new Vector2(5, 5), Color.White, 0, Vector2.Zero, .6f, SpriteEffects.None, 0f);
                Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, strong, Trunk.GetExactPosition(0.55f, 0.4f), Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0f);

                Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, weakSection, Trunk.GetExactPosition(.51f, .535f), Color.Black, 0, Vector2.Zero, .6f, SpriteEffects.None, 0f);
                Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, weakSection, Trunk.GetExactPosition(.51f, .535f) + new Vector2(5, 5), Color.White, 0, Vector2.Zero, .6f, SpriteEffects.None, 0f);
                Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, weak, Trunk.GetExactPosition(0.55f, 0.6f), Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0f);

                if (!prepareReady)
                {
                    Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, "LOADING...", new Vector2(readyRect.X, readyRect.Y) + new Vector2(20, 20), Color.Black, 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0f);
                    Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, "LOADING...", new Vector2(readyRect.X, readyRect.Y) + new Vector2(25, 25), Color.White, 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0f);
                }
                else
                {
                    // After loading, the press-start image replaces the LOADING text in the same
                    // area.
                    Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.pressStart, readyRect, Color.White);
                }
                float multi;
                // Icon i covers LoadPercent from i * 25 to i * 25 + 25. A started icon gets a
                // black silhouette plus a white copy cropped to fraction multi of its width.
                // Example at 60 percent: icons 0 and 1 are full, icon 2 has multi (60 - 50) / 25 =
                // 0.4, and icon 3 stays black.
                for (int i = 0; i < logoRect.Length; i++)
                {
                    if (((float)i / logoRect.Length) * 100 < Trunk.Inst.LoadPercent)
                    {
                        multi = Math.Min((Trunk.Inst.LoadPercent - ((float)i / logoRect.Length) * 100) / 25, 1);
                        Trunk.Inst.SpriteBatch.Draw(logo, logoRect[i], Color.Black);
                        // Destination and source widths both scale by multi, so the left part of
                        // the logo shows without stretching.
                        Trunk.Inst.SpriteBatch.Draw(logo, new Rectangle(logoRect[i].X, logoRect[i].Y, (int)(logoRect[i].Width * multi), logoRect[i].Height), new Rectangle(0, 0, (int)(logo.Width * multi), logo.Height), Color.White);
                    }
                    else
                    {
                        Trunk.Inst.SpriteBatch.Draw(logo, logoRect[i], Color.Black);
                    }
                }

                // This extra sprite is drawn only for the creep indices 0 to 3, using the same
                // pose and camera as the model.
                if (Trunk.Inst.G.CrepesMode && choices < 4)
                {
                    DrawThread.DrawList.DrawCrepeSprite(offset, rotate, choices, view, proj, 5);
                }

                // Drawn last so the filter lies over everything else in the batch.
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.DirtyFilter, fullscreen, Color.White);
                Trunk.Inst.SpriteBatch.End();
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// The model animates every frame, but input and the hand-off are handled only after
        /// prepareReady.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            example.Update(gameTime, view, proj, true, true);
            if (prepareReady)
            {
                // Test and AI-war modes skip the prompt and start as soon as loading ends.
                if (Trunk.Inst.G.TestGame || Trunk.Inst.G.AIWar)
                {
                    StartTransition();
                }
                else
                {
                    // Any player can confirm, but left and right are read from player one on every
                    // pass, so whichever check matches first wins and the break limits the frame
                    // to one action.
                    foreach (PlayerIndex i in InputState.playerIndices)
                    {
                        if (InputState.Instance.Players[i].PressedStartConfirm())
                        {
                            StartTransition();
                            break;
                        }
                        else if (InputState.Instance.Players[PlayerIndex.One].PressedLeft())
                        {
                            if (Trunk.Inst.G.CleanBrowser)
                            {
                                // Steps back with wrap-around; CleanBrowser cycles 0 to 8,
                                // otherwise 0 to 7, e.g. (0 + 7) % 8 = 7, so index 8 is reachable
                                // only in CleanBrowser.
                                choices = (choices + 8) % 9;
                            }
                            else
                            {
                                choices = (choices + 7) % 8;
                            }
                            SetModel(choices);
                            break;
                        }
                        else if (InputState.Instance.Players[PlayerIndex.One].PressedRight())
                        {
                            if (Trunk.Inst.G.CleanBrowser)
                            {
                                // Steps forward with the same wrap, e.g. (7 + 1) % 8 = 0.
                                choices = (choices + 1) % 9;
                            }
                            else
                            {
                                choices = (choices + 1) % 8;
                            }
                            SetModel(choices);
                            break;
                        }
                    }
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// On the first run, FirstRun is cleared and the transition leads to a ControlComponent
        /// built around the main game. Later runs go straight to the main game and set
        /// GameStartSignal, which the first-run path doesn't set here.
        /// </summary>
        public void StartTransition()
        {
            if (Trunk.Inst.G.FirstRun)
            {
                Trunk.Inst.G.FirstRun = false;
                Game.Components.Add(new ComponentTransition(Game, this, new ControlComponent(Game, mgc), 0.8f, 0.6f));
            }
            else
            {
                Game.Components.Add(new ComponentTransition(Game, this, mgc, 0.8f, 0.6f));
                Trunk.Inst.GameStartSignal.Set();
            }
        }
    }
}
