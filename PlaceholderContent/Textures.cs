using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace PlaceholderContent
{
    enum Shape
    {
        Solid,  // the whole texture in one colour
        Disc,   // a disc touching the edges, transparent outside
        Glow,   // a disc fading from opaque at the centre to clear at its rim (light masks)
        Melt,   // a disc opaque over its inner two thirds, fading to clear at its rim (the melt mask)
        Sweep   // a disc whose grey level runs 0..1 clockwise from the top (the order RenderSwipe reveals it in)
    }

    /// <summary>
    /// The textures: every name the game loads, blank, one plain colour each; discs where the code reads
    /// the shape. Colours are given straight (not premultiplied) as R, G, B, A.
    /// </summary>
    static class Textures
    {
        /// <summary>
        /// Names must match the asset names the game asks the content manager for. The colours here
        /// are straight; Pixels premultiplies them.
        /// </summary>
        static readonly Tex[] All =
        {
            // Game.cs: screens, menus and the HUD
            new Tex("Pixel", 1, 1, Shape.Solid, 255, 255, 255),
            new Tex("Bullet", 16, 16, Shape.Disc, 255, 230, 120),
            new Tex("SnowGround", 1280, 720, Shape.Solid, 235, 240, 250),
            new Tex("FrozenGround", 1280, 720, Shape.Solid, 120, 105, 95),
            new Tex("Window", 64, 64, Shape.Solid, 70, 80, 100),
            new Tex("DarkWindow", 64, 64, Shape.Solid, 20, 24, 32, 220),
            new Tex("Lock", 64, 64, Shape.Solid, 210, 170, 60),
            new Tex("DirtyFilter", 64, 64, Shape.Solid, 60, 50, 40, 48),
            new Tex("Selector", 256, 32, Shape.Solid, 255, 255, 255, 96),
            new Tex("Beret", 64, 64, Shape.Disc, 170, 20, 20),
            new Tex("ScreenMask", 64, 36, Shape.Solid, 255, 255, 255, 128),
            new Tex("CrepesOverlay", 64, 36, Shape.Solid, 250, 210, 150, 40),
            new Tex("creepStar", 64, 64, Shape.Disc, 60, 170, 60),
            new Tex("towerHammerSickle", 64, 64, Shape.Disc, 200, 40, 40),
            new Tex("arrow", 64, 64, Shape.Solid, 230, 230, 230),
            new Tex("UI/LogoCompositeSized", 64, 36, Shape.Solid, 110, 20, 20),
            new Tex("UI/titleScreen", 64, 36, Shape.Solid, 90, 10, 10),
            new Tex("UI/titleScreenButton", 256, 64, Shape.Solid, 230, 200, 60),
            new Tex("UI/TeamSelect", 64, 36, Shape.Solid, 40, 40, 48),
            new Tex("UI/TeamSelectPlayerChoose", 256, 64, Shape.Disc, 200, 200, 200),
            new Tex("UI/TeamSelectPlayerRed", 256, 64, Shape.Disc, 200, 40, 40),
            new Tex("UI/TeamSelectPlayerGreen", 256, 64, Shape.Disc, 60, 170, 60),
            new Tex("UI/TeamSelectReady", 128, 64, Shape.Solid, 230, 200, 60),
            new Tex("ButtonImages/ButtonA", 64, 64, Shape.Disc, 90, 180, 60),
            new Tex("ButtonImages/ButtonX", 64, 64, Shape.Disc, 60, 110, 210),
            new Tex("ButtonImages/LeftThumbstick", 64, 64, Shape.Disc, 150, 150, 150),
            new Tex("ButtonImages/LeftTrigger", 32, 64, Shape.Solid, 150, 150, 150),
            new Tex("ButtonImages/LeftShoulder", 64, 32, Shape.Solid, 150, 150, 150),

            // The match (MainGameComponent, TowerBase, ControlComponent, CountdownTimer)
            new Tex("Fence", 64, 16, Shape.Solid, 140, 140, 150),
            new Tex("RepelEffect", 64, 64, Shape.Glow, 120, 180, 255),
            new Tex("PullEffect", 64, 64, Shape.Glow, 200, 120, 255),
            new Tex("terrainAlphaMap", 64, 64, Shape.Melt, 255, 255, 255),
            new Tex("lightingCircle", 64, 64, Shape.Glow, 255, 255, 255),
            new Tex("alphaCircle", 64, 64, Shape.Glow, 255, 255, 255),
            new Tex("PlaceCircle", 64, 64, Shape.Disc, 255, 255, 255),
            new Tex("PlaceCircleMask", 64, 64, Shape.Sweep, 255, 255, 255),
            new Tex("ExtraUnit", 32, 32, Shape.Disc, 255, 255, 255),
            new Tex("Laser", 64, 8, Shape.Solid, 255, 60, 60),
            new Tex("LaserLight", 64, 32, Shape.Glow, 255, 80, 80),
            new Tex("Lux", 64, 64, Shape.Disc, 255, 240, 200),
            new Tex("launch_control", 256, 128, Shape.Solid, 50, 60, 55, 64),
            new Tex("launch_control_lit", 256, 128, Shape.Solid, 90, 200, 110, 64),

            // Particle systems (MovingParticleSystem.LoadLook): white, tinted by the particles' colours
            new Tex("Particles/Smoke", 64, 64, Shape.Glow, 255, 255, 255),
            new Tex("Particles/Fire", 64, 64, Shape.Glow, 255, 255, 255),
            new Tex("Particles/Snowflake", 16, 16, Shape.Disc, 255, 255, 255),

            // Model skins and normal maps (Trunk.LoadContent, ModelDetails users); a flat normal is (128, 128, 255).
            // Models/White is the skin of the models whose skin the game never names (see Models).
            new Tex("Models/White", 4, 4, Shape.Solid, 255, 255, 255),
            new Tex("Models/Creeps/PigGruntTex", 16, 16, Shape.Solid, 240, 170, 180),
            new Tex("Models/Creeps/PigGruntNormal", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Creeps/AirPigTex", 16, 16, Shape.Solid, 230, 150, 200),
            new Tex("Models/Creeps/AirPigNormal", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Creeps/VarkNormal", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Towers/TowerTex", 16, 16, Shape.Solid, 150, 150, 160),
            new Tex("Models/Towers/TowerNormal", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Towers/SingleShotNormal", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Towers/MultiShotTex", 16, 16, Shape.Solid, 170, 60, 50),
            new Tex("Models/Towers/MultiShotNormal", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Towers/PropogandaTex", 16, 16, Shape.Solid, 180, 40, 40),
            new Tex("Models/Towers/PropogandaNormal", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Towers/RocketNormal", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Towers/LaunchPadTex", 16, 16, Shape.Solid, 100, 100, 105),
            new Tex("Models/Towers/LaunchPadNormal", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Towers/WallTex", 16, 16, Shape.Solid, 130, 130, 140),
            new Tex("Models/Towers/WallNormal", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Props/RockNormals", 16, 16, Shape.Solid, 128, 128, 255),
            new Tex("Models/Props/CrateNormals", 16, 16, Shape.Solid, 128, 128, 255),
        };

        /// <summary>
        /// Builds and saves one Xnb per entry under its Name.
        /// </summary>
        public static void WriteAll(string folder)
        {
            foreach (Tex tex in All)
            {
                Xnb xnb = new Xnb();
                WriteObject(xnb, xnb.Body, tex.Width, tex.Height, Pixels(tex));
                xnb.Save(folder, tex.Name);
            }
        }

        /// <summary>A Texture2D object (its reader's index, then the data): Color format, one mip level.</summary>
        public static void WriteObject(Xnb xnb, BinaryWriter w, int width, int height, byte[] rgba)
        {
            xnb.Object(w, Xnb.Texture2DReader);
            // The fields follow the Texture2D reader's order: format, width, height, mip count,
            // then a byte count and the data.
            w.Write(0); // SurfaceFormat.Color
            w.Write(width);
            w.Write(height);
            // One mip level, so the data holds exactly that level.
            w.Write(1);
            // Width * Height * 4 bytes.
            w.Write(rgba.Length);
            w.Write(rgba);
        }

        /// <summary>RGBA bytes, premultiplied by alpha as XNA's content pipeline leaves them.</summary>
        public static byte[] Pixels(Tex tex)
        {
            // Four bytes per pixel, in rows, top row first.
            byte[] rgba = new byte[tex.Width * tex.Height * 4];
            // Premultiplies RGB by alpha. (20, 24, 32, 220) becomes about (17, 21, 28, 220).
            Color colour = Color.FromNonPremultiplied(tex.R, tex.G, tex.B, tex.A);
            float cx = tex.Width / 2f, cy = tex.Height / 2f;
            for (int y = 0; y < tex.Height; y++)
            {
                for (int x = 0; x < tex.Width; x++)
                {
                    // distance from the centre, 1 at the rim of the largest disc that fits
                    float dx = (x + 0.5f - cx) / cx, dy = (y + 0.5f - cy) / cy;
                    float r = (float)Math.Sqrt(dx * dx + dy * dy);
                    // The edge is softened over about one pixel of the shorter half-size. At 64x64
                    // a pixel is fully inside once 1 - r >= 1/32, and it is 0 beyond the rim (r >
                    // 1).
                    float inside = MathHelper.Clamp((1f - r) * Math.Min(cx, cy), 0f, 1f);
                    Color c;
                    switch (tex.Shape)
                    {
                        case Shape.Disc:
                            c = colour * inside;
                            break;
                        case Shape.Glow:
                            // Linear falloff: full at the centre, half at half the radius, clear
                            // at the rim.
                            c = colour * MathHelper.Clamp(1f - r, 0f, 1f);
                            break;
                        case Shape.Melt:
                            // 3 * (1 - r) reaches 1 at r = 2/3, so the inner two thirds of the
                            // radius are opaque.
                            c = colour * MathHelper.Clamp(3f * (1f - r), 0f, 1f);
                            break;
                        case Shape.Sweep:
                            // Since y grows downward, Atan2(dx, -dy) is 0 at the top and grows
                            // clockwise. Adding 1 and taking mod 1 maps it to 0..1: right 0.25,
                            // bottom 0.5, left 0.75.
                            float turn = (float)((Math.Atan2(dx, -dy) / MathHelper.TwoPi + 1.0) % 1.0);
                            // Sweep ignores the entry's colour. The grey level carries the angle,
                            // and the alpha carries the disc edge.
                            c = new Color(turn, turn, turn, 1f) * inside;
                            break;
                        default:
                            c = colour;
                            break;
                    }
                    int i = (y * tex.Width + x) * 4;
                    rgba[i] = c.R;
                    rgba[i + 1] = c.G;
                    rgba[i + 2] = c.B;
                    rgba[i + 3] = c.A;
                }
            }
            return rgba;
        }
    }

    class Tex
    {
        /// <summary>
        /// Alpha defaults to 255, which is opaque.
        /// </summary>
        public Tex(string name, int width, int height, Shape shape, int r, int g, int b, int a = 255)
        {
            Name = name;
            Width = width;
            Height = height;
            Shape = shape;
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public string Name;
        public int Width, Height, R, G, B, A;
        public Shape Shape;
    }
}
