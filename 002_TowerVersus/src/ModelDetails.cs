/*
 * Loads a model through the shared content manager and wraps every mesh part's effect in an
 * IEffectNormal, so textures, normal maps, colours and lighting can be set per part. It also
 * derives a uniform scale that makes the model's half-width equal a requested size. A local
 * transformation matrix starts as a rotation and gains translations from CenterAlongXAxis and
 * SetGroundLevel; those calls add up and depend on their order. Each frame Update advances any
 * animation and pushes bone matrices into the effects, and Draw or DrawMeshPart then build world
 * matrices from scale, optional flip, rotation and translation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace TowerVersus
{
    public class ModelDetails
    {
        public AnimationPlayer AnimationPlayer { get; private set; }
        public Model Model { get; private set; }
        /// <summary>
        /// One matrix per bone: absolute bone transforms for static models, replaced by the
        /// player's skin transforms on each Update for animated ones.
        /// </summary>
        public Matrix[] transforms { get; private set; }
        public List<IEffectNormal>[] SkinEffect { get; private set; }
        public float ModelScale { get; set; }
        public AnimationClip CurrentClip { get; private set; }
        public SkinningData AnimationSkinningData { get; private set; }
        public bool UseAnimation { get; private set; }
        public BoundingBox Bounds { get; private set; }
        public Matrix transformationMatrix { get; private set; }
        /// <summary>
        /// Set only by the five-argument Update and read by GetBoneMatrix, so it stays null until
        /// that overload has run on an animated model.
        /// </summary>
        private Matrix[] boneTransforms;


        public ModelDetails(string modelSource, string altSkin, string normTexSource, float finalSize, string takeName, bool useZForWidth, bool useSpec, float specPower) 
            : this(modelSource, altSkin, normTexSource, finalSize, takeName, useZForWidth, useSpec, specPower, 0.0f, 0.0f, 0.0f)
        {
        }

        public ModelDetails(string modelSource, string normTexSource, float finalSize, string takeName, bool useZForWidth, bool useSpec, float specPower) 
            : this(modelSource, normTexSource, finalSize, takeName, useZForWidth, useSpec, specPower, 0.0f, 0.0f, 0.0f)
        {
        }

        /// <summary>
        /// Runs the full constructor first, so the model and every wrapper exist before altSkin
        /// overwrites their textures.
        /// </summary>
        public ModelDetails(string modelSource, string altSkin, string normTexSource, float finalSize, string takeName, bool useZForWidth, bool useSpec, float specPower, float rX, float rY, float rZ)
            : this(modelSource, normTexSource, finalSize, takeName, useZForWidth, useSpec, specPower, rX, rY, rZ)
        {
            // A null or empty altSkin leaves the textures the wrappers already hold.
            if (altSkin != null && !altSkin.Equals(""))
            {
                for (int i = 0; i < SkinEffect.Length; i++)
                {
                    for (int j = 0; j < SkinEffect[i].Count; j++)
                    {
                        using (Trunk.Inst.LockGraphics())
                        {
                            SkinEffect[i][j].Texture = Trunk.Inst.Content.Load<Texture2D>(altSkin);
                        }
                    }
                }
            }
        }

        public ModelDetails(string modelSource, string normTexSource, float finalSize, string takeName, bool useZForWidth, bool useSpec, float specPower, float rX, float rY, float rZ)
        {
            // The using block releases the graphics lock even if Load throws.
            using (Trunk.Inst.LockGraphics())
            {
                Model = Trunk.Inst.Content.Load<Model>(modelSource);
            }

            // Only the first effect of the first mesh is inspected; every part's effect must be of
            // the same kind, since SetEffectParameters casts each one to that type.
            UseAnimation = (Model.Meshes[0].Effects[0] is SkinnedEffect);


            // Wrappers are indexed like the model, SkinEffect[i][j] matching
            // Model.Meshes[i].MeshParts[j].
            SkinEffect = new List<IEffectNormal>[Model.Meshes.Count];
            for (int i = 0; i < Model.Meshes.Count; i++)
            {
                SkinEffect[i] = new List<IEffectNormal>(Model.Meshes[i].MeshParts.Count);
            }
            for (int i = 0; i < Model.Meshes.Count; i++)
            {
                for (int j = 0; j < Model.Meshes[i].MeshParts.Count; j++)
                {
                    // The list starts empty and grows in order, so the wrapper just added sits at
                    // index j, which the normal-map step below relies on.
                    SkinEffect[i].Add(SetEffectParameters(Model.Meshes[i].MeshParts[j].Effect, useSpec, specPower, true));
                    if (!normTexSource.Equals(""))
                    {
                        using (Trunk.Inst.LockGraphics())
                        {
                            SkinEffect[i][j].NormTexture = Trunk.Inst.Content.Load<Texture2D>(normTexSource);
                        }
                    } 
                }
            }


            transforms = new Matrix[Model.Bones.Count];

            BoundingBox bb;
            // Animated models start with identity placeholders; the first Update replaces them
            // with skin transforms.
            if (UseAnimation)
            {
                for (int i = 0; i < transforms.Length; i++)
                {
                    transforms[i] = Matrix.Identity;
                }

                AnimationSkinningData = (SkinningData)Model.Tag;
                AnimationPlayer = new AnimationPlayer(AnimationSkinningData);
                if (takeName.Equals(""))
                {
                    // An empty take name picks the first key the clip collection enumerates.
                    SetClip(AnimationSkinningData.AnimationClips.Keys.First<string>());
                }
                else
                {
                    SetClip(takeName);
                }

                // The model's Tag holds SkinningData for animated models and a BoundingBox for
                // static ones, so the bounds come from different places.
                bb = AnimationSkinningData.Limits;
            }

            else
            {
                Model.CopyAbsoluteBoneTransformsTo(transforms);
                bb = (BoundingBox)Model.Tag;
            }
            Bounds = bb;

            float halfWidth;
            if(useZForWidth)
                halfWidth = (bb.Max.Z - bb.Min.Z) / 2;
            else
                halfWidth = (bb.Max.X - bb.Min.X) / 2;
            // With bounds X from -2 to 2 and finalSize 1, halfWidth is 2 and ModelScale 0.5; a box
            // of zero width makes the division yield infinity.
            ModelScale = finalSize / halfWidth;

            // With XNA's row vectors a vertex is rotated about Z first, then Y, then X.
            transformationMatrix = Matrix.CreateRotationZ(rZ) * Matrix.CreateRotationY(rY) * Matrix.CreateRotationX(rX);
        }

        public void CenterAlongXAxis()
        {
            CenterAlongXAxis(false);
        }

        /// <summary>
        /// Example without flip: X from 0 to 4 and Z from -1 to 3 give centerZ 1 and offsetX -2, so
        /// Z spans -2 to 2 and the minimum X lands at -2; with flip the maximum X lands at +2
        /// instead. Bounds are not updated, so a second call shifts the model again.
        /// </summary>
        public void CenterAlongXAxis(bool flip)
        {
            float centerZ, offsetX;
            if (!flip)
            {
                centerZ = (Bounds.Max.Z + Bounds.Min.Z) / 2;
                offsetX = -Bounds.Min.X - ((Bounds.Max.Z - Bounds.Min.Z) / 2);
                transformationMatrix = transformationMatrix * Matrix.CreateTranslation(new Vector3(offsetX, 0, -centerZ));
            }
            else
            {
                centerZ = (Bounds.Max.Z + Bounds.Min.Z) / 2;
                offsetX = -Bounds.Max.X + ((Bounds.Max.Z - Bounds.Min.Z) / 2);
                transformationMatrix = transformationMatrix * Matrix.CreateTranslation(new Vector3(offsetX, 0, -centerZ));
            }
        }

        public void SetGroundLevel()
        {
            // Moves the lowest point of the bounds to Y = 0; like centering, it is appended after
            // everything already in the matrix.
            transformationMatrix = transformationMatrix * Matrix.CreateTranslation(new Vector3(0, -Bounds.Min.Y, 0));
        }
        /// <summary>
        /// Covers every part of one mesh; a null name clears each texture instead of loading one.
        /// </summary>
        public void SetTexture(int meshIndex, string altSkin)
        {
            for (int i = 0; i < SkinEffect[meshIndex].Count; i++)
            {
                SetTexture(meshIndex, i, altSkin);
            }
        }

        public void SetTexture(int meshIndex, int effectIndex, string altSkin)
        {
            if (altSkin == null)
            {
                SkinEffect[meshIndex][effectIndex].Texture = null;
                return;
            }

            SkinEffect[meshIndex][effectIndex].Texture = Trunk.Inst.Content.Load<Texture2D>(altSkin);
        }

        public void SetNormalTexture(int meshIndex, string altSkin)
        {
            for (int i = 0; i < SkinEffect[meshIndex].Count; i++)
            {
                SetNormalTexture(meshIndex, i, altSkin);
            }
        }

        public void SetNormalTexture(int meshIndex, int effectIndex, string altSkin)
        {
            if (altSkin == null)
            {
                SkinEffect[meshIndex][effectIndex].NormTexture = null;
                return;
            }

            SkinEffect[meshIndex][effectIndex].NormTexture = Trunk.Inst.Content.Load<Texture2D>(altSkin);
        }

        public void SetDiffuseColor(int meshIndex, Vector3 v)
        {
            for (int i = 0; i < SkinEffect[meshIndex].Count; i++)
            {
                SetDiffuseColor(meshIndex, i, v);
            }
        }

        public void SetDiffuseColor(int meshIndex, int effectIndex, Vector3 v)
        {
            SkinEffect[meshIndex][effectIndex].DiffuseColor = v;
        }

        public void SetSpecularPower(int meshIndex, float spec)
        {
            for (int i = 0; i < SkinEffect[meshIndex].Count; i++)
            {
                SetSpecularPower(meshIndex, i, spec);
            }
        }

        public void SetSpecularPower(int meshIndex, int effectIndex, float spec)
        {
            SkinEffect[meshIndex][effectIndex].SpecularPower = spec;
        }

        /// <summary>
        /// Picks the wrapper to match UseAnimation, which must already be set, and copyTex is
        /// passed through to it.
        /// </summary>
        protected IEffectNormal SetEffectParameters(Effect e, bool useSpec, float specPower, bool copyTex)
        {
            IEffectNormal basicEffect;
            if (!UseAnimation)
            {
                basicEffect = new BasicEffectNorm(Trunk.Inst.GraphicsDevice, (BasicEffect)e, copyTex);
            }
            else
            {
                basicEffect = new SkinnedEffectNorm(Trunk.Inst.GraphicsDevice, (SkinnedEffect)e, copyTex);
                // The light matrix depends on the window's aspect: at 1280×720 the Z scale is 0.75
                // / (2 × 0.5625) ≈ 0.667, then X and Z are shifted by 0.5.
                basicEffect.LightMatrix = Matrix.CreateScale(0.375f, 1, .75f / (2f * (Trunk.Inst.Height / (float)Trunk.Inst.Width))) * Matrix.CreateTranslation(0.5f, 0, 0.5f);
            }

            basicEffect.EnableDefaultLighting();
            // Per-pixel lighting is turned off when the game runs as a test game.
            basicEffect.PreferPerPixelLighting = !Trunk.Inst.G.TestGame;
            basicEffect.SpecularPower = specPower;
            if (!copyTex)
                basicEffect.UseSpec = false;

            basicEffect.UseSpec = useSpec;
            return basicEffect;
        }

        /// <summary>
        /// Model, effect lists and transforms are shared by reference, so Set* calls on a copy
        /// change the original too. Only the animation player and clip are cloned, and the clip
        /// restarts from its beginning.
        /// </summary>
        private ModelDetails(ModelDetails other)
        {
            Model = other.Model;
            SkinEffect = other.SkinEffect;
            ModelScale = other.ModelScale;
            UseAnimation = other.UseAnimation;
            AnimationSkinningData = other.AnimationSkinningData;
            transforms = other.transforms;
            Bounds = other.Bounds;
            transformationMatrix = other.transformationMatrix;

            if (other.UseAnimation)
            {
                AnimationPlayer = other.AnimationPlayer.Clone();
                CurrentClip = other.CurrentClip.Clone();
                AnimationPlayer.StartClip(CurrentClip);
            }
        }

        public ModelDetails Clone()
        {
            return new ModelDetails(this);
        }

        /// <summary>
        /// Only for animated models; AnimationPlayer is null otherwise.
        /// </summary>
        public void SetClip(string clipName)
        {
            CurrentClip = AnimationSkinningData.AnimationClips[clipName];
            AnimationPlayer.StartClip(CurrentClip);
        }

        /// <summary>
        /// The effects are shared between clones, so they hold the bones of whichever copy updated
        /// last. View and projection change only when their flags are set, and alpha is reset to 1
        /// every call.
        /// </summary>
        public void Update(GameTime gametime, Matrix view, Matrix proj, bool viewReplace, bool projReplace)
        {
            if (UseAnimation)
            {
                AnimationPlayer.Update(gametime.ElapsedGameTime, true, transformationMatrix);
                transforms = AnimationPlayer.GetSkinTransforms();
                boneTransforms = AnimationPlayer.GetBoneTransforms();
                for (int i = 0; i < SkinEffect.Length; i++)
                {
                    for (int j = 0; j < SkinEffect[i].Count; j++)
                    {
                        ((SkinnedEffectNorm)SkinEffect[i][j]).SetBoneTransforms(transforms);
                    }
                }
            }
            for (int i = 0; i < SkinEffect.Length; i++)
            {
                for (int j = 0; j < SkinEffect[i].Count; j++)
                {
                    if (viewReplace)
                    {
                        SkinEffect[i][j].View = view;
                    }
                    if (projReplace)
                    {
                        SkinEffect[i][j].Projection = proj;
                    }
                    SkinEffect[i][j].Alpha = 1f;
                }
            }
        }

        /// <summary>
        /// Same animation step without view, projection or stored bone transforms, so GetBoneMatrix
        /// does not see its result.
        /// </summary>
        public void Update(GameTime gametime)
        {
            if (UseAnimation)
            {
                AnimationPlayer.Update(gametime.ElapsedGameTime, true, transformationMatrix);
                transforms = AnimationPlayer.GetSkinTransforms();
                for (int i = 0; i < SkinEffect.Length; i++)
                {
                    for (int j = 0; j < SkinEffect[i].Count; j++)
                    {
                        ((SkinnedEffectNorm)SkinEffect[i][j]).SetBoneTransforms(transforms);
                    }
                }
            }
            for (int i = 0; i < SkinEffect.Length; i++)
            {
                for (int j = 0; j < SkinEffect[i].Count; j++)
                {
                    SkinEffect[i][j].Alpha = 1f;
                }
            }
        }

        /// <summary>
        /// With useLocalTransform the mesh's parent-bone matrix and the local transformation come
        /// before the world placement; otherwise only the placement is used.
        /// </summary>
        public Matrix GetWorldMatrix(Vector3 pos, float rot, bool flip, int meshIndex, bool useLocalTransform)
        {
            return ((useLocalTransform ? (transforms[Model.Meshes[meshIndex].ParentBone.Index] * transformationMatrix) : Matrix.Identity)) * (GetWorldMatrixBase(pos, rot, flip));
        }

        public Matrix GetBoneMatrixNonSkinned(Vector3 pos, float rot, bool flip, string boneName)
        {
            return GetBoneMatrixNonSkinned(pos, rot, flip, boneName, 0);
        }
        /// <summary>
        /// boneOffset is added to the named bone's index, selecting a bone that many slots further
        /// on in the bone list.
        /// </summary>
        public Matrix GetBoneMatrixNonSkinned(Vector3 pos, float rot, bool flip, string boneName, int boneOffset)
        {
            return transforms[Model.Bones[boneName].Index + boneOffset] * transformationMatrix * (GetWorldMatrixBase(pos, rot, flip));
        }

        public Matrix GetBoneMatrix(Vector3 pos, float rot, bool flip, string boneName, int boneOffset)
        {
            return boneTransforms[Model.Bones[boneName].Index + boneOffset] * transformationMatrix * (GetWorldMatrixBase(pos, rot, flip));
        }

        /// <summary>
        /// Example: scale 0.5, no flip, rot 0 and pos (1, 0, 2) take a vertex at (2, 0, 0) to (1,
        /// 0, 0) and then to (2, 0, 2). A flip adds a -90° turn about Y before rot.
        /// </summary>
        public Matrix GetWorldMatrixBase(Vector3 pos, float rot, bool flip)
        {
            return Matrix.CreateScale(ModelScale) * (flip ? Matrix.CreateRotationY(MathHelper.ToRadians(-90)) : Matrix.Identity) * Matrix.CreateRotationY(rot) * Matrix.CreateTranslation(pos);
        }


        public void Draw(Vector3 position, float rotation, bool useSpec, bool flip, float alpha, Vector3 ambColor, bool useLocalTransforms, bool lightMapEnabled)
        {
            Draw(position, rotation, useSpec, flip, alpha, ambColor, useLocalTransforms, lightMapEnabled, Vector3.Zero);
        }

        public void Draw(Vector3 position, float rotation, bool useSpec, bool flip, float alpha, Vector3 ambColor, bool useLocalTransforms, bool lightMapEnabled, Vector3 diffuse)
        {
            Draw(position, rotation, useSpec, flip, Matrix.Identity, alpha, ambColor, useLocalTransforms, lightMapEnabled, diffuse);
        }
        public void Draw(Vector3 position, float rotation, bool useSpec, bool flip, Matrix scale, float alpha, Vector3 ambColor, bool useLocalTransforms, bool lightMapEnabled)
        {
            Draw(position, rotation, useSpec, flip, scale, alpha, ambColor, useLocalTransforms, lightMapEnabled, Vector3.Zero);
        }

        public void Draw(Vector3 position, float rotation, bool useSpec, bool flip, Matrix scale, float alpha, Vector3 ambColor, bool useLocalTransforms, bool lightMapEnabled, Vector3 diffuse)
        {
            // The extra scale matrix is applied before the base world matrix, and the local
            // transformation is used only with useLocalTransforms; the overloads without diffuse
            // pass Vector3.Zero.
            Matrix mat = scale * GetWorldMatrixBase(position, rotation, flip);
            EffectHelpers.DrawModel(Model, Trunk.Inst.GraphicsDevice, SkinEffect, (useLocalTransforms ? transformationMatrix : Matrix.Identity) * mat, transforms, alpha, ambColor, useLocalTransforms, lightMapEnabled, useSpec, diffuse);
        }

        public void DrawMeshPart(TowerVersus.DrawThread.DrawInstruction di, ModelMeshPart mmp, GraphicsDevice gd, IEffectNormal baseEffect, bool flip, int meshIndex, bool useLocalTransform)
        {
            // The instruction's rotation is negated before it is used.
            DrawMeshPart(GetWorldMatrix(di.drawPosition, -di.rotation, flip, meshIndex, useLocalTransform), mmp, gd, baseEffect);
        }

        public void DrawMeshPartTowerBase(TowerVersus.DrawThread.DrawInstruction di, ModelMeshPart mmp, GraphicsDevice gd, IEffectNormal baseEffect, int meshIndex, bool useLocalTransform)
        {
            // Tower bases use the root position with no rotation and no flip.
            DrawMeshPart(GetWorldMatrix(di.rootPosition, 0f, false, meshIndex, useLocalTransform), mmp, gd, baseEffect);
        }

        /// <summary>
        /// Sets the world matrix and applies only the first pass of the current technique before
        /// drawing the part.
        /// </summary>
        public static void DrawMeshPart(Matrix world, ModelMeshPart mmp, GraphicsDevice gd, IEffectNormal baseEffect)
        {
            baseEffect.World = world;
            baseEffect.CurrentTechnique.Passes[0].Apply();
            EffectHelpers.DrawMeshPart(mmp, gd);
        } 
    }
}
