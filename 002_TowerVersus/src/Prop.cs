/*
 * Keeps one static table of prop models indexed by PropType and draws props from instructions that
 * name a slot by that index. LoadModels must run first, because it creates the table, loads the
 * rock and crate, and lights each of their effects. Update then passes the view and projection
 * matrices to each loaded model.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using TowerVersus.DrawThread;

namespace TowerVersus
{
    public class Prop
    {
        public static float crateSize = 0.012f;

        public static ModelDetails[] props;

        public static void LoadModels()
        {
            // Only the rock and crate slots are filled. The loops and Update skip null slots, but
            // DrawItem does not check for them.
            props = new ModelDetails[10];
            lock (Trunk.Inst.GraphicsLock)
            {
                props[(int)PropType.Rock] = new ModelDetails("Models/Props/Rock", "Models/Props/RockNormals", 0.008f, "", false, true, 128);
            }
            lock (Trunk.Inst.GraphicsLock)
            {
                // crateSize is read only here, so a later change to it does not resize the loaded
                // crate.
                props[(int)PropType.Crate] = new ModelDetails("Models/Props/Crate", "Models/Props/CrateNormals", Prop.crateSize, "", false, true, 128);
            }

            for (int i = 0; i < props.Length; i++)
            {
                if (props[i] != null)
                    for (int j = 0; j < props[i].SkinEffect.Length; j++)
                        for (int k = 0; k < props[i].SkinEffect[j].Count; k++)
                        {
                            // The graphics lock is taken once per effect, not around the whole
                            // loop.
                            lock (Trunk.Inst.GraphicsLock)
                            {
                                props[i].SkinEffect[j][k].DirectionalLight0.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
                                props[i].SkinEffect[j][k].DirectionalLight0.SpecularColor = new Vector3(1.0f, 1.0f, 1.0f);
                                // Reads the camera eye at load time, so the main game component
                                // and its camera must already exist.
                                EffectHelpers.SetLightingAngles(props[i].SkinEffect[j][k], props[i].SkinEffect[j][k].DirectionalLight0, props[i].SkinEffect[j][k].DirectionalLight1, props[i].SkinEffect[j][k].DirectionalLight2, new Vector3(0.25f, 0.0f, -0.4f), Trunk.Inst.MGC.Camera.Eye, new Vector3(0.0f, 0.5f, 0.0f), false);
                                props[i].SkinEffect[j][k].Alpha = 1.0f;
                            }
                        }
            }
        }

        public static void Update(GameTime gametime, Matrix view, Matrix proj, bool viewReplace, bool projReplace)
        {
            for (int i = 0; i < props.Length; i++)
            {
                if (props[i] != null)
                    props[i].Update(gametime, view, proj, viewReplace, projReplace);
            }
        }

        public static DrawInstruction GetDrawInstruction(PropType pt, Vector2 pos, float rotation)
        {
            return GetDrawInstruction(pt, pos, rotation, 0.005f);
        }

        public static DrawInstruction GetDrawInstruction(PropType pt, Vector2 pos, float rotation, float height)
        {
            return new DrawInstruction(0, DrawType.Prop, pos, rotation, Color.White)
            {
                //positions are vector3.
                drawPosition = new Vector3(pos.X, height, pos.Y),
                typeIndex = (int)pt,
            };
        }

        public static void DrawItem(DrawInstruction di)
        {
            props[di.typeIndex].Draw(di.drawPosition, di.rotation, true, false, di.scale, new Vector3(0.1f, 0.1f, 0.1f), true, true);
        }
    }
}
