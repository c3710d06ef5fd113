/*
 * Builds placeholder models out of boxes in code and writes each as an XNB model asset. Write
 * turns every box into six quads, filling one vertex stream and one index stream shared by all
 * parts while recording each part's vertex and index range, then writes the bone tree, the
 * buffers, one mesh with an effect per part, and a tag. Static models get a lone Root bone,
 * BasicEffect and their bounds as tag. Creeps pass a skeleton, which switches on blend data in the
 * vertices, SkinnedEffect, and a tag of clips sampled into keyframes plus bind poses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace PlaceholderContent
{
    /// <summary>
    /// The models: boxes, Y up, each model one mesh whose parts are groups of boxes with an effect of
    /// their own. Animated creeps face -Z (Vector3.Forward), use SkinnedEffect and carry SkinningData
    /// (skeleton Root, Body, Head; every clip the game asks for) as Tag; the others use BasicEffect and
    /// carry their BoundingBox as Tag.
    /// </summary>
    static class Models
    {
        /// <summary>
        /// A box from its two opposite corners in model space; the bone defaults to 0 (Root) and
        /// matters only for skinned models.
        /// </summary>
        static Box B(float x0, float y0, float z0, float x1, float y1, float z1, int bone = 0)
        {
            return new Box(new Vector3(x0, y0, z0), new Vector3(x1, y1, z1), bone);
        }

        /// <summary>
        /// Colour channels given as 0 to 255 are turned into a 0..1 vector, e.g. 255, 220, 90
        /// becomes about (1, 0.86, 0.35).
        /// </summary>
        static Part P(int r, int g, int b, params Box[] boxes)
        {
            return new Part(new Color(r, g, b).ToVector3(), boxes);
        }

        static void WriteStatic(string folder)
        {
            Write(folder, "Models/Test_bullet", White, null, P(255, 220, 90, B(-.5f, -.5f, -.5f, .5f, .5f, .5f)));
            // the beam: long along X, its width across Z (Laser.LoadLaserModel)
            Write(folder, "Models/Laser", White, null, P(255, 60, 60, B(-1, -.1f, -.1f, 1, .1f, .1f)));
            // A named skin is a texture looked up beside the model, here Models/Towers/TowerTex.
            Write(folder, "Models/Towers/TowerMat", "TowerTex", null, P(255, 255, 255, B(-1, 0, -1, 1, .3f, 1)));
            // A body from 0 to 1 high topped by a slightly wider cap from 1 to 1.2, each part with
            // its own colour.
            Write(folder, "Models/Towers/SingleShot", White, null,
                  P(150, 150, 160, B(-.6f, 0, -.6f, .6f, 1, .6f)),
                  P(110, 110, 120, B(-.7f, 1, -.7f, .7f, 1.2f, .7f)));
            Write(folder, "Models/Towers/MultiShot", "MultiShotTex", null,
                  P(255, 255, 255, B(-.6f, 0, -.6f, .6f, .8f, .6f)),
                  P(120, 120, 120, B(-.5f, .8f, -.15f, -.2f, 1.1f, .15f), B(-.15f, .8f, -.15f, .15f, 1.2f, .15f), B(.2f, .8f, -.15f, .5f, 1.1f, .15f)));
            Write(folder, "Models/Towers/Propoganda", "PropogandaTex", null,
                  P(255, 255, 255, B(-.15f, 0, -.15f, .15f, 1, .15f)),
                  P(90, 90, 90, B(-.5f, .9f, -.3f, .5f, 1.4f, .3f)));
            // three parts: MainGameComponent colours the third (the lens) red
            Write(folder, "Models/Towers/Laser", White, null,
                  P(150, 150, 160, B(-.5f, 0, -.5f, .5f, .6f, .5f)),
                  P(90, 90, 100, B(-.15f, .6f, -.15f, .15f, 1.4f, .15f)),
                  P(255, 255, 255, B(-.2f, 1.4f, -.2f, .2f, 1.6f, .2f)));
            // A six-unit column: a white body five units high and a red tip above it.
            Write(folder, "Models/Towers/Rocket", White, null,
                  P(230, 230, 230, B(-.5f, 0, -.5f, .5f, 5, .5f)),
                  P(200, 40, 40, B(-.3f, 5, -.3f, .3f, 6, .3f)));
            Write(folder, "Models/Towers/LaunchPad", "LaunchPadTex", null, P(255, 255, 255, B(-1, 0, -1, 1, .2f, 1)));
            // a wall segment: its length along X, its thickness across Z (TowerFence.LoadTowerFenceModel)
            Write(folder, "Models/Towers/Wall", "WallTex", null, P(255, 255, 255, B(-1, 0, -.2f, 1, 1, .2f)));
            Write(folder, "Models/Props/Rock", White, null, P(120, 115, 110, B(-1, 0, -.8f, 1, .7f, .8f), B(-.5f, .7f, -.4f, .4f, 1, .5f)));
            Write(folder, "Models/Props/Crate", White, null, P(160, 120, 70, B(-1, 0, -1, 1, 2, 1)));
        }

        /// <summary>
        /// A creep's skeleton: Root (0) at the model's origin, Body (1) at its middle, Head (2) at the
        /// front of the body. Clips move Body and Head, each as (phase 0..1) -> transform relative to its parent.
        /// </summary>
        static void WriteAnimated(string folder)
        {
            // Height of the Body bone above the origin in the pig's bind pose.
            const float pig = .35f;
            // Head bone offset from Body: 0.15 up and 0.45 forward along -Z; the same offset
            // serves the air pig.
            Vector3 pigHead = new Vector3(0, .15f, -.45f);
            // In each clip function the rotation comes before the translation, so the bone turns
            // about its own pivot and is then lifted to its place; in the run clip the body rises
            // by up to 0.05 twice per cycle through the absolute sine.
            Skeleton pigSkeleton = new Skeleton(pig, pigHead,
                new Clip("pig_grunt_run", .6f,
                         s => Matrix.CreateRotationX(.08f * Wave(s)) * Up(pig + .05f * Math.Abs(Wave(s))),
                         s => Matrix.CreateRotationX(.15f * Wave(2 * s)) * Matrix.CreateTranslation(pigHead)),
                new Clip("pig_grunt_idle", 2f,
                         s => Matrix.CreateScale(1, 1 + .03f * Wave(s), 1) * Up(pig),
                         s => Matrix.CreateRotationY(.3f * Wave(s)) * Matrix.CreateTranslation(pigHead)),
                new Clip("pig_grunt_death", 1.2f,
                         s => Matrix.CreateRotationZ(MathHelper.PiOver2 * Fall(s)) * Up(pig - .1f * Fall(s)),
                         s => Matrix.CreateRotationX(.4f * Fall(s)) * Matrix.CreateTranslation(pigHead)));
            // The body box and four leg boxes follow Body (bone 1) and the snout box follows Head
            // (bone 2); the head pivot sits at absolute (0, 0.5, -0.45), the back face of the head
            // box, so head rotations swing it about its neck.
            Write(folder, "Models/Creeps/PigGrunt", "PigGruntTex", pigSkeleton,
                  P(255, 255, 255, B(-.3f, .1f, -.45f, .3f, .6f, .45f, 1),
                    B(-.25f, 0, -.35f, -.1f, .15f, -.2f, 1), B(.1f, 0, -.35f, .25f, .15f, -.2f, 1),
                    B(-.25f, 0, .2f, -.1f, .15f, .35f, 1), B(.1f, 0, .2f, .25f, .15f, .35f, 1)),
                  P(230, 210, 210, B(-.2f, .3f, -.75f, .2f, .7f, -.45f, 2)));

            // The air pig floats higher, its body pivot 0.45 above the origin, and its boxes are
            // raised to match.
            const float air = .45f;
            Skeleton airSkeleton = new Skeleton(air, pigHead,
                new Clip("AirPig_Rig", .8f,
                         s => Matrix.CreateRotationZ(.1f * Wave(s)) * Up(air + .06f * Wave(s)),
                         s => Matrix.CreateRotationX(.1f * Wave(2 * s)) * Matrix.CreateTranslation(pigHead)),
                new Clip("AirPig_Death", 1.2f,
                         s => Matrix.CreateRotationZ(MathHelper.PiOver2 * Fall(s)) * Up(MathHelper.Lerp(air, .15f, Fall(s))),
                         s => Matrix.CreateRotationX(.4f * Fall(s)) * Matrix.CreateTranslation(pigHead)));
            // The third, dark part hangs behind the body (z 0.45 to 0.65) and follows Body.
            Write(folder, "Models/Creeps/AirPig", "AirPigTex", airSkeleton,
                  P(255, 255, 255, B(-.3f, .2f, -.45f, .3f, .7f, .45f, 1)),
                  P(230, 210, 210, B(-.2f, .4f, -.75f, .2f, .8f, -.45f, 2)),
                  P(70, 70, 80, B(-.2f, .35f, .45f, .2f, .75f, .65f, 1)));

            const float vark = .22f;
            Vector3 varkHead = new Vector3(0, .03f, -.5f);
            // Digging uses Dip, so the tilt starts and ends at rest and peaks mid-clip; dying
            // rolls the body a full half turn about Z, upside down, while raising it 0.1.
            Skeleton varkSkeleton = new Skeleton(vark, varkHead,
                new Clip("ardvark_digging", .8f,
                         s => Matrix.CreateRotationX(-.1f * Dip(s)) * Up(vark),
                         s => Matrix.CreateRotationX(-.4f * Dip(s)) * Matrix.CreateTranslation(varkHead)),
                new Clip("vark_dying", 1.2f,
                         s => Matrix.CreateRotationZ(MathHelper.Pi * Fall(s)) * Up(vark + .1f * Fall(s)),
                         s => Matrix.CreateTranslation(varkHead)));
            // No texture of its own, so the White skin and the part colours give the vark its
            // look.
            Write(folder, "Models/Creeps/Vark", White, varkSkeleton,
                  P(150, 120, 100, B(-.2f, .05f, -.5f, .2f, .4f, .5f, 1)),
                  P(170, 140, 120, B(-.1f, .12f, -.95f, .1f, .32f, -.5f, 2)));
        }

        /// <summary>
        /// One sine cycle over the clip: 0 at phase 0 and 1, so looping clips start and end on the
        /// same pose; Wave(2 * s) runs two cycles.
        /// </summary>
        static float Wave(float s)
        {
            return (float)Math.Sin(MathHelper.TwoPi * s);
        }

        /// <summary>
        /// Rises from 0 at phase 0 to 1 at phase 0.5 and back to 0 at phase 1.
        /// </summary>
        static float Dip(float s)
        {
            return .5f - .5f * (float)Math.Cos(MathHelper.TwoPi * s);
        }

        // falls over during the first 60 % of the clip and stays down
        static float Fall(float s)
        {
            // At phase 0.3 the input is 0.5 and the result 0.5; from phase 0.6 on it stays at 1.
            return MathHelper.SmoothStep(0, 1, Math.Min(s / .6f, 1));
        }

        static Matrix Up(float y)
        {
            return Matrix.CreateTranslation(0, y, 0);
        }

        public static void WriteAll(string folder)
        {
            WriteStatic(folder);
            WriteAnimated(folder);
        }

        /// <summary>
        /// Position and normal take 12 bytes each and the texture coordinate 8, giving 32; skinned
        /// vertices add 4 bytes of bone indices and 16 of weights, giving 52.
        /// </summary>
        const int StaticStride = 32, SkinnedStride = 52;

        // the skin of models whose skin the game never names; their parts' colours colour them
        const string White = "Models/White";

        /// <summary>
        /// One model; every part's effect takes the skin (a texture beside the model, or White) times the
        /// part's colour, since SkinnedEffect always samples its texture.
        /// </summary>
        static void Write(string folder, string asset, string skin, Skeleton skeleton, params Part[] parts)
        {
            // A null skeleton selects the static layout, BasicEffect and a bounding box tag.
            bool skinned = skeleton != null;
            MemoryStream vertices = new MemoryStream();
            MemoryStream indices = new MemoryStream();
            BinaryWriter vw = new BinaryWriter(vertices), iw = new BinaryWriter(indices);
            // The bounds start inverted so that the first merge yields exactly the first box.
            BoundingBox bounds = new BoundingBox(new Vector3(float.MaxValue), new Vector3(float.MinValue));
            int vertexCount = 0, indexCount = 0;
            List<int[]> ranges = new List<int[]>(); // vertexOffset, numVertices, startIndex, primitiveCount

            foreach (Part part in parts)
            {
                // Each part's range starts where the previous part ended in the shared streams.
                int firstVertex = vertexCount, firstIndex = indexCount;
                foreach (Box box in part.Boxes)
                {
                    bounds = BoundingBox.CreateMerged(bounds, new BoundingBox(box.Min, box.Max));
                    // One quad per face, four vertices and six indices each, so a box gives 24
                    // vertices and 36 indices.
                    foreach (Vector3 normal in new[] { Vector3.Right, Vector3.Left, Vector3.Up, Vector3.Down, Vector3.Backward, Vector3.Forward })
                    {
                        // Corners clockwise as seen from outside (XNA culls counter-clockwise faces).
                        Vector3 up = (normal.Y != 0) ? Vector3.Forward : Vector3.Up;
                        // For the +X face, up is +Y and right is -Z, which is the right-hand side
                        // for a viewer outside the face looking back towards -X.
                        Vector3 right = Vector3.Cross(up, normal);
                        Vector3 centre = (box.Min + box.Max) / 2, half = (box.Max - box.Min) / 2;
                        // Each vector reaches from the box centre to a face edge, e.g. for a box
                        // from (-1, 0, -1) to (1, 0.3, 1) the half extent is (1, 0.15, 1) and the
                        // top face's n is (0, 0.15, 0).
                        Vector3 n = normal * Math.Abs(Vector3.Dot(half, normal));
                        Vector3 r = right * Math.Abs(Vector3.Dot(half, right));
                        Vector3 u = up * Math.Abs(Vector3.Dot(half, up));
                        // Corners go top-left, top-right, bottom-right, bottom-left as seen from
                        // outside.
                        Vector3[] corners = { centre + n - r + u, centre + n + r + u, centre + n + r - u, centre + n - r - u };
                        // The texture coordinates follow the corners so the skin spans each face
                        // once.
                        Vector2[] uv = { Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY };
                        // Indices are counted from the part's first vertex because the part's
                        // vertex offset is added when it is drawn.
                        int start = vertexCount - firstVertex;
                        for (int i = 0; i < 4; i++)
                        {
                            Xnb.Write(vw, corners[i]);
                            Xnb.Write(vw, normal);
                            vw.Write(uv[i].X);
                            vw.Write(uv[i].Y);
                            if (skinned)
                            {
                                // Bone indices with the box's bone first, and weights 1, 0, 0, 0,
                                // so each vertex follows exactly one bone.
                                vw.Write(new byte[] { (byte)box.Bone, 0, 0, 0 });
                                vw.Write(1f);
                                vw.Write(0f);
                                vw.Write(0f);
                                vw.Write(0f);
                            }
                        }
                        // Two triangles, 0-1-2 and 0-2-3, keeping the clockwise order of the
                        // corners.
                        foreach (int i in new[] { 0, 1, 2, 0, 2, 3 })
                        {
                            iw.Write((ushort)(start + i));
                        }
                        vertexCount += 4;
                        indexCount += 6;
                    }
                }
                // Primitive count is the part's indices over three, e.g. one box gives 36 / 3 = 12
                // triangles.
                ranges.Add(new[] { firstVertex, vertexCount - firstVertex, firstIndex, (indexCount - firstIndex) / 3 });
            }

            Xnb xnb = new Xnb();
            BinaryWriter w = xnb.Body;
            // Static models get a single Root bone with no parent.
            string[] boneNames = skinned ? Skeleton.Names : new[] { "Root" };
            int[] parents = skinned ? Skeleton.Parents : new[] { -1 };
            xnb.Object(w, Xnb.ModelReader);
            w.Write((uint)boneNames.Length);
            for (int i = 0; i < boneNames.Length; i++)
            {
                xnb.Object(w, Xnb.StringReader);
                w.Write(boneNames[i]);
                // Skinned bones are written with their bind pose relative to their parent; the
                // lone static Root uses identity.
                Xnb.Write(w, skinned ? skeleton.BindPose[i] : Matrix.Identity);
            }
            // bone references are 1-based bytes, 0 for none
            for (int i = 0; i < boneNames.Length; i++)
            {
                // Children are found by scanning the parent table; Body (index 1) writes parent
                // byte 1 for Root and one child, byte 3 for Head.
                w.Write((byte)(parents[i] + 1));
                List<int> children = new List<int>();
                for (int j = 0; j < parents.Length; j++)
                {
                    if (parents[j] == i)
                    {
                        children.Add(j);
                    }
                }
                w.Write((uint)children.Count);
                foreach (int child in children)
                {
                    w.Write((byte)(child + 1));
                }
            }

            int vertexBuffer, indexBuffer;
            // The vertex and index buffers are shared resources, so their numbers are kept for
            // every part to refer to.
            WriteVertexBuffer(xnb, skinned, vertexCount, vertices.ToArray(), out vertexBuffer);
            BinaryWriter ib = xnb.Shared(Xnb.IndexBufferReader, out indexBuffer);
            // True marks 16-bit indices, matching the ushort values written above, followed by the
            // data's length in bytes.
            ib.Write(true);
            ib.Write((int)indices.Length);
            ib.Write(indices.ToArray());

            w.Write(1); // meshes
            xnb.Object(w, Xnb.StringReader);
            // The mesh takes the last path segment as its name, e.g. Models/Towers/Laser becomes
            // Laser.
            w.Write(asset.Substring(asset.LastIndexOf('/') + 1));
            w.Write((byte)1); // parent bone: Root
            // A bounding sphere around the box's centre with half its diagonal as radius, e.g. a
            // box from (-1, 0, -1) to (1, 2, 1) gives centre (0, 1, 0) and radius about 1.73.
            Xnb.Write(w, (bounds.Min + bounds.Max) / 2);
            w.Write((bounds.Max - bounds.Min).Length() / 2);
            w.Write7BitEncodedInt(0); // mesh tag
            w.Write(parts.Length);
            // Every part points into the same two buffers, told apart only by its four range
            // values, and gets an effect of its own carrying its colour.
            for (int p = 0; p < parts.Length; p++)
            {
                foreach (int value in ranges[p])
                {
                    w.Write(value);
                }
                w.Write7BitEncodedInt(0); // part tag
                int effect;
                // The White skin is made relative to the asset's folder; a skin name like TowerTex
                // is left as is and so is found beside the model.
                WriteEffect(xnb, skinned, skin == White ? RelativeTo(asset, White) : skin, parts[p].Colour, out effect);
                w.Write7BitEncodedInt(vertexBuffer);
                w.Write7BitEncodedInt(indexBuffer);
                w.Write7BitEncodedInt(effect);
            }
            w.Write((byte)1); // root bone

            // The model's tag: skinning data for creeps, the bounding box for everything else.
            if (skinned)
            {
                skeleton.Write(xnb, w, bounds);
            }
            else
            {
                xnb.Object(w, Xnb.BoundingBoxReader);
                Xnb.Write(w, bounds.Min);
                Xnb.Write(w, bounds.Max);
            }
            xnb.Save(folder, asset);
        }

        static void WriteVertexBuffer(Xnb xnb, bool skinned, int count, byte[] data, out int number)
        {
            xnb.Reader(Xnb.VertexDeclarationReader); // VertexBufferReader reads the declaration raw, through this reader
            // The buffer starts with its declaration: stride, element count, then each element's
            // four values.
            BinaryWriter w = xnb.Shared(Xnb.VertexBufferReader, out number);
            // offset, VertexElementFormat, VertexElementUsage, usage index
            List<int[]> elements = new List<int[]>
            {
                new[] { 0, 2, 0, 0 },   // Vector3 Position
                new[] { 12, 2, 3, 0 },  // Vector3 Normal
                new[] { 24, 1, 2, 0 },  // Vector2 TextureCoordinate
            };
            if (skinned)
            {
                // Bone indices at byte 32 take four bytes and the weights at 36 take sixteen,
                // ending at 52, the skinned stride.
                elements.Add(new[] { 32, 5, 6, 0 });  // Byte4 BlendIndices
                elements.Add(new[] { 36, 3, 7, 0 });  // Vector4 BlendWeight
            }
            w.Write(skinned ? SkinnedStride : StaticStride);
            w.Write(elements.Count);
            foreach (int[] element in elements)
            {
                foreach (int value in element)
                {
                    w.Write(value);
                }
            }
            // Vertex count, then the raw vertex bytes built in Write.
            w.Write((uint)count);
            w.Write(data);
        }

        // an external reference is resolved against the folder of the asset that holds it
        static string RelativeTo(string asset, string target)
        {
            // Models/Towers/Laser splits into three segments, so depth is 2 and the result is
            // ../../Models/White, which resolves from Models/Towers back to Models/White.
            int depth = asset.Split('/').Length - 1;
            return string.Concat(Enumerable.Repeat("../", depth)) + target;
        }

        static void WriteEffect(Xnb xnb, bool skinned, string skin, Vector3 colour, out int number)
        {
            // Each call adds a new shared effect, so no two parts share one.
            BinaryWriter w = xnb.Shared(skinned ? Xnb.SkinnedEffectReader : Xnb.BasicEffectReader, out number);
            w.Write(skin);
            if (skinned)
            {
                // Four weights per vertex are declared, although only the first carries any
                // weight.
                w.Write(4); // weights per vertex
            }
            Xnb.Write(w, colour);
            Xnb.Write(w, Vector3.Zero); // emissive
            Xnb.Write(w, new Vector3(.2f)); // specular
            w.Write(16f); // specular power
            w.Write(1f); // alpha
            // Only BasicEffect carries the vertex colour switch; part colours come through the
            // diffuse colour instead.
            if (!skinned)
            {
                w.Write(false); // vertex colours
            }
        }

        /// <summary>
        /// An axis-aligned box and the bone its vertices follow when the model is skinned.
        /// </summary>
        class Box
        {
            public Box(Vector3 min, Vector3 max, int bone)
            {
                Min = min;
                Max = max;
                Bone = bone;
            }

            public Vector3 Min, Max;
            public int Bone;
        }

        /// <summary>
        /// A group of boxes drawn as one mesh part with one colour and one effect.
        /// </summary>
        class Part
        {
            public Part(Vector3 colour, Box[] boxes)
            {
                Colour = colour;
                Boxes = boxes;
            }

            public Vector3 Colour;
            public Box[] Boxes;
        }

        /// <summary>
        /// An animation clip: its length and, for Body and Head, a function from phase 0..1 to the
        /// bone's transform relative to its parent.
        /// </summary>
        class Clip
        {
            public Clip(string name, float seconds, Func<float, Matrix> body, Func<float, Matrix> head)
            {
                Name = name;
                Seconds = seconds;
                Body = body;
                Head = head;
            }

            public string Name;
            public float Seconds;
            public Func<float, Matrix> Body, Head;
        }

        /// <summary>A creep skeleton and its clips, written as SkinningDataReader reads them.</summary>
        class Skeleton
        {
            /// <summary>
            /// A chain Root, Body, Head, each bone the child of the one before it.
            /// </summary>
            public static readonly string[] Names = { "Root", "Body", "Head" };
            public static readonly int[] Parents = { -1, 0, 1 };
            /// <summary>
            /// With Steps of 12 each animated bone gets 13 keyframes, at phases 0, 1/12, ... up to
            /// 1.
            /// </summary>
            const int Steps = 12; // keyframes per clip, plus one at its end

            public Skeleton(float bodyHeight, Vector3 head, params Clip[] clips)
            {
                // Root stays at the origin, Body is lifted to its height, and Head is offset from
                // Body.
                BindPose = new[] { Matrix.Identity, Up(bodyHeight), Matrix.CreateTranslation(head) };
                Clips = clips;
            }

            public Matrix[] BindPose;
            public Clip[] Clips;

            public void Write(Xnb xnb, BinaryWriter w, BoundingBox limits)
            {
                xnb.Object(w, Xnb.ReaderOf<SkinningDataReader>());
                w.Write(Clips.Length);
                foreach (Clip clip in Clips)
                {
                    w.Write(clip.Name);
                    xnb.Object(w, Xnb.ReaderOf<AnimationClipReader>());
                    // The clip duration in ticks, 100 nanoseconds each.
                    w.Write(TimeSpan.FromSeconds(clip.Seconds).Ticks);
                    // Two animated bones times 13 keyframes gives 26; Root gets no keyframes.
                    w.Write(2 * (Steps + 1));
                    for (int i = 0; i <= Steps; i++)
                    {
                        float s = i / (float)Steps;
                        // For a 0.6 s clip at i = 6, the phase is 0.5 and the key time 0.3 s, or
                        // 3,000,000 ticks.
                        long ticks = TimeSpan.FromSeconds(clip.Seconds * s).Ticks;
                        WriteKeyframe(xnb, w, 1, ticks, clip.Body(s));
                        WriteKeyframe(xnb, w, 2, ticks, clip.Head(s));
                    }
                }

                w.Write(BindPose.Length);
                Matrix[] absolute = new Matrix[BindPose.Length];
                for (int i = 0; i < BindPose.Length; i++)
                {
                    // Absolute bind transforms are built parent first, child times parent; for the
                    // pig the head becomes (0, 0.15, -0.45) plus (0, 0.35, 0), i.e. (0, 0.5,
                    // -0.45).
                    absolute[i] = Parents[i] < 0 ? BindPose[i] : BindPose[i] * absolute[Parents[i]];
                    Xnb.Write(w, BindPose[i]);
                    // The inverse absolute bind pose carries model-space vertices into the bone's
                    // own space before the animated transforms move them.
                    Xnb.Write(w, Matrix.Invert(absolute[i]));
                    w.Write(Parents[i]);
                }
                // The model's box bounds close the skinning data.
                Xnb.Write(w, limits.Min);
                Xnb.Write(w, limits.Max);
            }

            /// <summary>
            /// One keyframe: bone index, time in ticks and the bone's transform relative to its
            /// parent.
            /// </summary>
            static void WriteKeyframe(Xnb xnb, BinaryWriter w, int bone, long ticks, Matrix transform)
            {
                xnb.Object(w, Xnb.ReaderOf<KeyframeReader>());
                w.Write(bone);
                w.Write(ticks);
                Xnb.Write(w, transform);
            }
        }
    }
}
