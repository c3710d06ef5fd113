using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TowerVersus.Particles;

namespace TowerVersus.DrawThread
{
    /// <summary>
    /// The draw engine of a match. Everything on the field is a DrawInstruction: the update thread adds,
    /// changes and removes them while the UI thread draws. Those calls only queue up; the draw side takes
    /// the queue at its next draw call, so the instructions it draws are its own and never half written.
    /// An instruction's index is given out at once and stays its own until it is removed; 0 is never
    /// given, it marks an instruction that was never added.
    /// </summary>
    public class DrawList
    {
        #region Queue (update side)

        private enum Change { Add, Change, Remove, Flash }

        private struct QueuedInstruction
        {
            public Change change;
            public DrawInstruction instruction;

            public QueuedInstruction(Change c, DrawInstruction di)
            {
                change = c;
                instruction = di;
            }
        }

        private readonly object queueLock = new object();
        /// <summary>
        /// The two lists are traded under the lock each draw call, so queuing never waits on
        /// drawing and no list is allocated per frame.
        /// </summary>
        private List<QueuedInstruction> queued = new List<QueuedInstruction>(1024);
        private List<QueuedInstruction> taken = new List<QueuedInstruction>(1024);

        //Indices handed out and not removed yet, and removed ones to give again, oldest first
        private bool[] allocated = new bool[1024];
        /// <summary>
        /// A removed index is given again only after every index removed before it.
        /// </summary>
        private readonly Queue<int> freeIndices = new Queue<int>(256);
        /// <summary>
        /// Starts at 1 so index 0 is never given.
        /// </summary>
        private int nextIndex = 1;

        #endregion

        #region Instructions (draw side)

        private readonly GraphicsDevice device;
        /// <summary>
        /// This is the draw side's own copy. Which slots it draws is decided by live, not
        /// allocated.
        /// </summary>
        private DrawInstruction[] instructions = new DrawInstruction[1024];
        private bool[] live = new bool[1024];
        /// <summary>
        /// The highest index ever added. It is never lowered, and removed slots are skipped through
        /// live.
        /// </summary>
        private int lastIndex;

        /// <summary>
        /// The creeps of each type, by the model they are drawn with: enemyDrawIndices[type][j] is the
        /// model in MainGameComponent.AnimationCollection, enemyDrawInstructions[type][j] the creeps
        /// drawn with it (run takes first, then the idle take, then the death takes).
        /// </summary>
        public List<DrawInstruction>[][] enemyDrawInstructions;
        public int[][] enemyDrawIndices;

        //For each model of the collection, the creep type and slot it has above (-1: no creep's)
        private readonly int[] modelType;
        private readonly int[] modelSlot;

        //Draw order: lowest first, so in /2D units stand on fences and effects
        private static readonly DrawType[] order3D = { DrawType.Prop, DrawType.TowerFence, DrawType.MainTower, DrawType.Tower,
            DrawType.Bullet, DrawType.Laser, DrawType.Propaganda };
        private static readonly DrawType[] order2D = { DrawType.Prop, DrawType.Propaganda, DrawType.TowerFence, DrawType.MainTower,
            DrawType.Tower, DrawType.Creep, DrawType.Bullet, DrawType.Laser };

        //Per-object lighting: the key light shines out from above the rocket
        private static readonly Vector3 lightPosition = new Vector3(0f, 0.5f, 0f);
        private static readonly Vector3 ambientColor = new Vector3(0.3f, 0.3f, 0.3f);

        #endregion

        /// <summary>
        /// The draw list of a match. The muzzle flashes it places join the match's particles
        /// (emitters) through MainGameComponent.AddMuzzleFlash.
        /// </summary>
        public DrawList(GraphicsDevice gd, MultiThreadList emitters)
        {
            device = gd;

            // Layout per creep type i: run models from AnimIndex_CreepRun + i * runs, one idle at
            // AnimIndex_CreepIdle + i, and death models from AnimIndex_CreepDeath + i * deaths.
            // With runs 2 and deaths 3, each type gets six slots: 0-1 run, 2 idle, 3-5 death.
            int runs = MainGameComponent.AnimIndex_CreepRunSize;
            int deaths = MainGameComponent.AnimIndex_CreepDeathSize;
            // Room up to the last death model of type 3, which must be the highest creep model
            // index.
            int models = MainGameComponent.AnimIndex_CreepDeath + 4 * deaths;
            modelType = new int[models];
            modelSlot = new int[models];
            for (int m = 0; m < models; m++)
            {
                modelType[m] = -1;
            }

            enemyDrawIndices = new int[4][];
            enemyDrawInstructions = new List<DrawInstruction>[4][];
            for (int i = 0; i < 4; i++)
            {
                enemyDrawIndices[i] = new int[runs + 1 + deaths];
                enemyDrawInstructions[i] = new List<DrawInstruction>[runs + 1 + deaths];
                for (int j = 0; j < runs; j++)
                {
                    enemyDrawIndices[i][j] = MainGameComponent.AnimIndex_CreepRun + i * runs + j;
                }
                enemyDrawIndices[i][runs] = MainGameComponent.AnimIndex_CreepIdle + i;
                for (int j = 0; j < deaths; j++)
                {
                    enemyDrawIndices[i][runs + 1 + j] = MainGameComponent.AnimIndex_CreepDeath + i * deaths + j;
                }
                for (int j = 0; j < enemyDrawIndices[i].Length; j++)
                {
                    enemyDrawInstructions[i][j] = new List<DrawInstruction>(32);
                    modelType[enemyDrawIndices[i][j]] = i;
                    modelSlot[enemyDrawIndices[i][j]] = j;
                }
            }
        }

        #region Update side

        /// <summary>
        /// Adds an instruction to be drawn from the next frame on.
        /// </summary>
        /// <returns>The index the instruction is changed and removed by</returns>
        public int AddInstruction(DrawInstruction di)
        {
            lock (queueLock)
            {
                int i = (freeIndices.Count > 0) ? freeIndices.Dequeue() : nextIndex++;
                // i is never more than allocated.Length, since nextIndex grows by one and freed
                // indices are in range, so one doubling suffices.
                if (i >= allocated.Length)
                {
                    Array.Resize(ref allocated, allocated.Length * 2);
                }
                allocated[i] = true;
                di.index = i;
                // The queue is applied in order. A removal and a reuse of the same index in one
                // frame still end with the new instruction live.
                queued.Add(new QueuedInstruction(Change.Add, di));
                return i;
            }
        }

        /// <summary>
        /// Replaces the instruction at di.index with di. Ignored once that index is removed.
        /// </summary>
        public void AddChangeInstruction(DrawInstruction di)
        {
            lock (queueLock)
            {
                // Checked at queue time: a change queued after removal is dropped before the draw
                // side has applied the removal.
                if (IsAllocated(di.index))
                {
                    queued.Add(new QueuedInstruction(Change.Change, di));
                }
            }
        }

        public void RemoveInstruction(int index)
        {
            lock (queueLock)
            {
                if (IsAllocated(index))
                {
                    // Cleared at once so later changes and flashes for this index are dropped.
                    allocated[index] = false;
                    freeIndices.Enqueue(index);
                    DrawInstruction di = new DrawInstruction();
                    di.index = index;
                    queued.Add(new QueuedInstruction(Change.Remove, di));
                }
            }
        }

        /// <summary>
        /// A muzzle flash where the creep of this instruction fires, placed once the draw side has it.
        /// </summary>
        public void AddFlashInstruction(int index)
        {
            lock (queueLock)
            {
                if (IsAllocated(index))
                {
                    DrawInstruction di = new DrawInstruction();
                    di.index = index;
                    queued.Add(new QueuedInstruction(Change.Flash, di));
                }
            }
        }

        private bool IsAllocated(int index)
        {
            // Index 0 and indices past the array are never allocated.
            return index > 0 && index < allocated.Length && allocated[index];
        }

        #endregion

        #region Draw side

        /// <summary>
        /// Takes what the update side queued since the last call and sorts the creeps by model.
        /// </summary>
        private void TakeQueued()
        {
            List<QueuedInstruction> swap;
            lock (queueLock)
            {
                swap = queued;
                queued = taken;
                taken = swap;
            }
            // With nothing queued, the creep buckets from the last call still hold.
            if (taken.Count == 0)
            {
                return;
            }

            for (int q = 0; q < taken.Count; q++)
            {
                DrawInstruction di = taken[q].instruction;
                int i = di.index;
                switch (taken[q].change)
                {
                    case Change.Add:
                        if (i >= instructions.Length)
                        {
                            // Grows to at least i + 1, with live kept at the same length.
                            int size = Math.Max(instructions.Length * 2, i + 1);
                            Array.Resize(ref instructions, size);
                            Array.Resize(ref live, size);
                        }
                        instructions[i] = di;
                        live[i] = true;
                        lastIndex = Math.Max(lastIndex, i);
                        break;
                    case Change.Change:
                        if (i < live.Length && live[i])
                        {
                            instructions[i] = di;
                        }
                        break;
                    case Change.Remove:
                        // The old instruction stays in its slot; only live is cleared.
                        if (i < live.Length)
                        {
                            live[i] = false;
                        }
                        break;
                    case Change.Flash:
                        if (i < live.Length && live[i])
                        {
                            // Uses the draw side's copy as it stands after earlier changes in this
                            // batch.
                            AddFlash(instructions[i]);
                        }
                        break;
                }
            }
            taken.Clear();

            for (int t = 0; t < enemyDrawInstructions.Length; t++)
            {
                for (int j = 0; j < enemyDrawInstructions[t].Length; j++)
                {
                    enemyDrawInstructions[t][j].Clear();
                }
            }
            // Buckets are rebuilt from scratch. A creep whose miscData is not a creep model in the
            // layout lands in no bucket and isn't drawn in 3D.
            for (int i = 1; i <= lastIndex; i++)
            {
                if (live[i] && instructions[i].active && instructions[i].objectType == DrawType.Creep)
                {
                    int m = instructions[i].miscData;
                    if (m >= 0 && m < modelType.Length && modelType[m] >= 0)
                    {
                        enemyDrawInstructions[modelType[m]][modelSlot[m]].Add(instructions[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Draws every live instruction: in 3D the models (creeps model by model), in /2D the
        /// match seen from above as sprites.
        /// </summary>
        /// <param name="elapsed">Seconds since the last frame</param>
        public void Draw(float elapsed)
        {
            // Every public draw entry takes the queue first. Whichever runs first in a frame
            // applies it, and later ones find it empty or newer.
            TakeQueued();

            if (Trunk.Inst.G.Draw2D)
            {
                Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Trunk.Inst.View2D);
                for (int o = 0; o < order2D.Length; o++)
                {
                    DrawAll(order2D[o], elapsed);
                }
                Trunk.Inst.SpriteBatch.End();
                return;
            }

            // In 3D, creeps are drawn here model by model. order3D leaves them out so each is
            // drawn once.
            for (int t = 0; t < enemyDrawInstructions.Length; t++)
            {
                for (int j = 0; j < enemyDrawInstructions[t].Length; j++)
                {
                    ModelDetails md = Trunk.Inst.MGC.AnimationCollection.models[enemyDrawIndices[t][j]];
                    if (md == null)
                    {
                        continue;
                    }
                    for (int k = 0; k < enemyDrawInstructions[t][j].Count; k++)
                    {
                        DrawModel(md, enemyDrawInstructions[t][j][k], false, true);
                    }
                }
            }
            for (int o = 0; o < order3D.Length; o++)
            {
                DrawAll(order3D[o], elapsed);
            }
            // Leaves the device opaque for what draws next.
            device.BlendState = BlendState.Opaque;
        }

        private void DrawAll(DrawType type, float elapsed)
        {
            for (int i = 1; i <= lastIndex; i++)
            {
                if (live[i] && instructions[i].active && instructions[i].objectType == type)
                {
                    DrawItem(instructions[i], elapsed);
                }
            }
        }

        /// <summary>
        /// The light circles of the towers, into the lighting target (in a begun SpriteBatch).
        /// </summary>
        public void TowerLightingDraw()
        {
            TakeQueued();
            for (int i = 1; i <= lastIndex; i++)
            {
                if (live[i] && instructions[i].active && instructions[i].objectType == DrawType.Tower)
                {
                    Tower.LightingDraw(instructions[i]);
                }
            }
        }

        /// <summary>
        /// The glow of the lasers, into the lighting target (in a begun SpriteBatch).
        /// </summary>
        public void LaserLightingDraw()
        {
            TakeQueued();
            for (int i = 1; i <= lastIndex; i++)
            {
                if (live[i] && instructions[i].active && instructions[i].objectType == DrawType.Laser)
                {
                    Laser.DrawLight(instructions[i]);
                }
            }
        }

        /// <summary>
        /// Crepes mode: a beret on every creep (in a begun SpriteBatch).
        /// </summary>
        public void CrepeSpriteDraw()
        {
            TakeQueued();
            for (int i = 1; i <= lastIndex; i++)
            {
                if (live[i] && instructions[i].active && instructions[i].objectType == DrawType.Creep)
                {
                    DrawCrepeSprite(instructions[i].drawPosition, -instructions[i].rotation, instructions[i].typeIndex,
                        Trunk.Inst.View, Trunk.Inst.Projection, 1f);
                }
            }
        }

        #endregion

        #region Drawing one instruction

        /// <summary>
        /// Draws one instruction by its type. In /2D it draws sprites, so a SpriteBatch must be begun.
        /// </summary>
        /// <param name="elapsed">Seconds since the last frame</param>
        public static void DrawItem(DrawInstruction di, float elapsed)
        {
            bool flat = Trunk.Inst.G.Draw2D;
            ModelDetailCollection collection = Trunk.Inst.MGC.AnimationCollection;
            switch (di.objectType)
            {
                case DrawType.Creep:
                    if (flat)
                    {
                        DrawSprite(Trunk.Inst.G.EnemyTypes[di.typeIndex].RenderSprite, di.position, di.rotation, di.scale, di.tint);
                    }
                    else if (collection.models[di.miscData] != null)
                    {
                        DrawModel(collection.models[di.miscData], di, false, true);
                    }
                    break;
                case DrawType.Tower:
                    //The base stays when the tower on it is gone
                    if (flat)
                    {
                        // miscData is the tower's model index, so subtracting AnimIndex_Tower
                        // gives the type: AnimIndex_Tower + 2 draws TowerTypes[2].
                        DrawSprite(Trunk.Inst.G.TowerTypes[di.miscData - MainGameComponent.AnimIndex_Tower].RenderSprite,
                            di.position, 0f, Tower.basicSize, di.healthPercent > 0f ? di.tint : Color.Gray);
                    }
                    else
                    {
                        DrawModel(collection.models[collection.Zones[(int)Zones.TowerDead].index], di, true, true);
                        // A tower at zero health or less shows only its base, or a grey sprite in
                        // /2D.
                        if (di.healthPercent > 0f)
                        {
                            DrawModel(collection.models[di.miscData], di, false, true);
                        }
                    }
                    break;
                case DrawType.MainTower:
                    if (flat)
                    {
                        DrawSprite(TowerBase.launchTex, di.position, 0f, MainTower.basicSize, di.tint);
                    }
                    else
                    {
                        // The pad is drawn at the root, unturned, and neither model is lit per
                        // object.
                        DrawModel(TowerBase.LaunchPad, di, true, false);
                        DrawModel(TowerBase.RocketModel, di, false, false);
                    }
                    break;
                case DrawType.TowerFence:
                    if (flat)
                    {
                        DrawFenceSprite(di);
                    }
                    else
                    {
                        TowerFence.DrawItem(di);
                    }
                    break;
                case DrawType.Bullet:
                    Bullet.DrawItem(di);
                    break;
                case DrawType.Laser:
                    Laser.DrawItem(di);
                    break;
                case DrawType.Propaganda:
                    //The repel push spreading out: scale is its radius
                    if (flat)
                    {
                        DrawSprite(Trunk.Inst.MGC.RepelTex, di.position, di.rotation, di.scale, di.tint);
                    }
                    else
                    {
                        Trunk.Inst.MGC.DrawSprite3D(Trunk.Inst.MGC.RepelTex, di.drawPosition, new Vector2(di.scale, di.scale));
                    }
                    break;
                case DrawType.Prop:
                    if (!flat)
                    {
                        Prop.DrawItem(di);
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws a model at an instruction: at its rootPosition unturned (a tower's base, the launch
        /// pad) or at its drawPosition turned by its rotation, tinted by its tint.
        /// </summary>
        private static void DrawModel(ModelDetails md, DrawInstruction di, bool atRoot, bool lightObject)
        {
            GraphicsDevice gd = Trunk.Inst.GraphicsDevice;
            Vector3 eye = Trunk.Inst.MGC.Camera.Eye;
            for (int i = 0; i < md.Model.Meshes.Count; i++)
            {
                ModelMesh mesh = md.Model.Meshes[i];
                for (int j = 0; j < mesh.MeshParts.Count; j++)
                {
                    IEffectNormal effect = md.SkinEffect[i][j];
                    if (md.UseAnimation)
                    {
                        ((SkinnedEffectNorm)effect).SetBoneTransforms(md.transforms);
                    }
                    effect.View = Trunk.Inst.View;
                    effect.Projection = Trunk.Inst.Projection;
                    effect.AmbientLightColor = ambientColor;
                    effect.EmissiveColor = Vector3.Zero;
                    effect.Alpha = 1f;
                    // The effects are shared by every instruction using this model, so the tint is
                    // set per part and reset to zero after it.
                    effect.Tint = di.tint.ToVector3();
                    if (lightObject)
                    {
                        effect.SetLightingAngles(effect.DirectionalLight0, effect.DirectionalLight1, effect.DirectionalLight2,
                            atRoot ? di.rootPosition : di.drawPosition, eye, lightPosition, false);
                    }
                    EffectHelpers.SetupMeshPartOnlyBuffers(mesh.MeshParts[j], gd);
                    if (atRoot)
                    {
                        md.DrawMeshPartTowerBase(di, mesh.MeshParts[j], gd, effect, i, !md.UseAnimation);
                    }
                    else
                    {
                        md.DrawMeshPart(di, mesh.MeshParts[j], gd, effect, false, i, !md.UseAnimation);
                    }
                    effect.Tint = Vector3.Zero;
                }
            }
        }

        /// <summary>
        /// /2D: a sprite centred on a field position, radius in field units.
        /// </summary>
        private static void DrawSprite(Texture2D tex, Vector2 position, float rotation, float radius, Color tint)
        {
            Trunk.Inst.SpriteBatch.Draw(tex, Trunk.GetTruePosition2D(position), null, tint, rotation,
                new Vector2(tex.Width, tex.Height) / 2f, Trunk.GetTrueSize(radius, tex.Width), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// /2D: a fence piece, the fence texture stretched along the piece's length.
        /// </summary>
        private static void DrawFenceSprite(DrawInstruction di)
        {
            Texture2D tex = Trunk.Inst.MGC.FenceTex;
            ModelDetails wall = TowerFence.WallModel;
            // The wall model's X extent in field units, halved below because GetTrueSize takes a
            // radius. An extent of 2 with ModelScale 0.05 and scale 1 is 0.1 long, radius 0.05.
            float length = (wall.Bounds.Max.X - wall.Bounds.Min.X) * wall.ModelScale * di.scale;
            Trunk.Inst.SpriteBatch.Draw(tex, Trunk.GetTruePosition2D(new Vector2(di.rootPosition.X, di.rootPosition.Z)), null, Color.White,
                di.rotation, new Vector2(tex.Width, tex.Height) / 2f,
                new Vector2(Trunk.GetTrueSize(length / 2f, tex.Width), Trunk.GetTrueSize(Tower.basicSize / 4f, tex.Height)),
                SpriteEffects.None, 0f);
        }

        /// <summary>
        /// A muzzle flash in front of a creep, at half its height.
        /// </summary>
        private static void AddFlash(DrawInstruction di)
        {
            //Enemy turns the spy's instruction a quarter round for its model
            float facing = di.rotation - (di.typeIndex == 3 ? MathHelper.PiOver2 : 0f);
            // Facing 0 points along -Z. The flash sits one scale ahead of the creep and half a
            // scale up.
            Vector3 forward = new Vector3((float)Math.Sin(facing), 0f, -(float)Math.Cos(facing));
            Trunk.Inst.MGC.AddMuzzleFlash(di.drawPosition + (forward + 0.5f * Vector3.Up) * di.scale);
        }

        /// <summary>
        /// Crepes mode: the beret of a creep drawn at position, turned by rotation as its model is.
        /// In a begun SpriteBatch.
        /// </summary>
        /// <param name="creepType">Creep type, 0 to 3, for Trunk.beretOffset and Trunk.beretScale</param>
        /// <param name="scale">How much bigger than in the match the creep is seen</param>
        public static void DrawCrepeSprite(Vector3 position, float rotation, int creepType, Matrix view, Matrix projection, float scale)
        {
            Texture2D beret = Trunk.Inst.G.Beret;
            // The beret offset turns with the creep before the head is projected to screen pixels.
            Vector3 head = position + Vector3.Transform(Trunk.beretOffset[creepType], Matrix.CreateRotationY(rotation));
            Vector3 screen = Trunk.Inst.GraphicsDevice.Viewport.Project(head, projection, view, Matrix.Identity);
            Trunk.Inst.SpriteBatch.Draw(beret, new Vector2(screen.X, screen.Y), null, Color.White, 0f,
                new Vector2(beret.Width, beret.Height) / 2f, Trunk.beretScale[creepType] * scale, SpriteEffects.None, 0f);
        }

        #endregion
    }
}
