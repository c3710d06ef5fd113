using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus
{
    /// <summary>
    /// Helper functions for setting up effect parameters and drawing models.
    /// (It is based on xna SkinnedEffect source)
    /// </summary>
    internal static class EffectHelpers
    {
		#region Methods

		/// <summary>
		/// Sets up the standard key/fill/back lighting rig.
		/// </summary>
		internal static Vector3 EnableDefaultLighting(DirectionalLight light0,
														   DirectionalLight light1,
														   DirectionalLight light2)
		{
			// Fills the three lights as a key, fill and back rig. Only the key and back lights get
			// a specular colour. The fill light's specular is zeroed so it adds no highlight.
			light0.Direction = new Vector3(-0.5265408f, -0.5735765f, -0.6275069f);
			light0.DiffuseColor = new Vector3(1f, 0.9607844f, 0.8078432f);
			light0.SpecularColor = new Vector3(1, 0.9607844f, 0.8078432f);
			light0.Enabled = true;

			light1.Direction = new Vector3(0.7198464f, 0.3420201f, 0.6040227f);
			light1.DiffuseColor = new Vector3(.9647059f, 0.7607844f, 0.4078432f);
			light1.SpecularColor = Vector3.Zero;
			light1.Enabled = true;

			light2.Direction = new Vector3(0.4545195f, -0.7660444f, 0.4545195f);
			light2.DiffuseColor = new Vector3(.3231373f, .3607844f, .3937255f);
			light2.SpecularColor = new Vector3(.3231373f, .3607844f, .3937255f);
			light2.Enabled = true;

			// The ambient colour is returned, not set, because this method has no effect to set it
			// on. The caller must apply it.
			return new Vector3(0.05333332f, 0.09882354f, 0.1819608f);
		}
		/// <summary>
		/// Sets up the directional lights to shine in the way needed
		/// for per-object lighting
		/// </summary>
		public static void SetLightingAngles(this IEffectNormal e,
											DirectionalLight d0,
											DirectionalLight d1,
											DirectionalLight d2,
											Vector3 objectPos,
											Vector3 cameraPos,
											Vector3 lightPos,
											bool applyEffect)
		{
			// d0 points from the light toward the object. If two of the positions are equal, the
			// difference is a zero vector and Normalize yields NaN components.
			d0.Direction = Vector3.Normalize(objectPos - lightPos);
			d2.Direction = Vector3.Normalize(cameraPos - objectPos);
			// This reads d2 after it is set, so it must stay below that line. d1 points from the
			// camera toward the object.
			d1.Direction = -d2.Direction;
			// When false, the caller must apply the pass itself before the new directions reach
			// the shader.
			if (applyEffect)
				e.CurrentTechnique.Passes[0].Apply();
		}


		/// <summary>
		/// Returns the flags with only WorldViewProj cleared. worldView is written only when that
		/// flag is set, so otherwise it keeps its earlier value.
		/// </summary>
		internal static EffectDirtyFlags SetWorldViewProj(EffectDirtyFlags dirtyFlags,
													ref Matrix world,
													ref Matrix view,
													ref Matrix projection,
													ref Matrix worldView,
													EffectParameter worldViewProjParam)
		{
			// Recompute the world+view+projection matrix or fog vector?
			if ((dirtyFlags & EffectDirtyFlags.WorldViewProj) != 0)
			{
				// Matrices multiply in world, view, projection order. The partial product goes out
				// through worldView so the caller can reuse it.
				Matrix.Multiply(ref world, ref view, out worldView);
				Matrix worldViewProj;

				Matrix.Multiply(ref worldView, ref projection, out worldViewProj);

                worldViewProjParam.SetValue(worldViewProj);

				// Only this bit is cleared. The other dirty bits are left for the other helpers.
				dirtyFlags &= ~EffectDirtyFlags.WorldViewProj;
			}

			return dirtyFlags;
		}

		internal static EffectDirtyFlags SetLightingMatrices(	EffectDirtyFlags dirtyFlags,
																ref Matrix world,
																ref Matrix view,
																EffectParameter worldParam,
																EffectParameter worldInverseTransposeParam,
																EffectParameter eyePositionParam)
		{
			// Recompute the world inverse transpose and eye position?
			if ((dirtyFlags & EffectDirtyFlags.World) != 0)
			{
				Matrix worldInverse, worldInverseTranspose;

				// Normals need the inverse transpose to stay perpendicular under non-uniform
				// scale. A world matrix with zero scale has no usable inverse.
				Matrix.Invert(ref world, out worldInverse);
				Matrix.Transpose(ref worldInverse, out worldInverseTranspose);
				
				worldParam.SetValue(world);
				worldInverseTransposeParam.SetValue(worldInverseTranspose);

				dirtyFlags &= ~EffectDirtyFlags.World;
			}

			// Recompute the eye position?
			if ((dirtyFlags & EffectDirtyFlags.EyePosition) != 0)
			{
				Matrix viewInverse;
				// The camera's world position is the translation of the inverse view matrix.
				Matrix.Invert(ref view, out viewInverse);

                eyePositionParam.SetValue(viewInverse.Translation);

				dirtyFlags &= ~EffectDirtyFlags.EyePosition;
			}

			return dirtyFlags;
		}

		internal static void SetMaterialColor(	bool lightingEnabled, 
												float alpha,
												ref Vector3 diffuseColor,
												ref Vector3 emissiveColor,
												ref Vector3 ambientLightColor,
												EffectParameter diffuseColorParam,
												EffectParameter emissiveColorParam)
		{
			// The shader has no separate ambient term here, so ambient times diffuse is folded
			// into emissive. Every term is premultiplied by alpha. For example, diffuse (1,0.5,0),
			// emissive 0, ambient 0.2 and alpha 0.5 give diffuse (0.5,0.25,0,0.5) and emissive
			// (0.1,0.05,0).
			if (lightingEnabled)
			{
				// Multiply the diffuse, emissive, and ambient parameters by the material alpha.
				Vector4 diffuse = new Vector4();
                diffuse.X = diffuseColor.X * alpha;
                diffuse.Y = diffuseColor.Y * alpha;
                diffuse.Z = diffuseColor.Z * alpha;
                diffuse.W = alpha;
				Vector3 emissive = new Vector3();

                emissive.X = (emissiveColor.X + ambientLightColor.X * diffuseColor.X) * alpha;
                emissive.Y = (emissiveColor.Y + ambientLightColor.Y * diffuseColor.Y) * alpha;
                emissive.Z = (emissiveColor.Z + ambientLightColor.Z * diffuseColor.Z) * alpha;

                diffuseColorParam.SetValue(diffuse);
                emissiveColorParam.SetValue(emissive);
			}
			else
			{
                // Without lighting, diffuse plus emissive is the whole colour. Ambient is ignored
                // and emissiveColorParam is left unchanged.
                Vector4 diffuse = new Vector4();
                diffuse.X = (diffuseColor.X + emissiveColor.X) * alpha;
                diffuse.Y = (diffuseColor.Y + emissiveColor.Y) * alpha;
                diffuse.Z = (diffuseColor.Z + emissiveColor.Z) * alpha;
                diffuse.W = alpha;

                diffuseColorParam.SetValue(diffuse);
			}
		}

		/// <summary>
		/// Helper function to draw a model with a given effect, or the model's current effect if none is provided. 
		/// Used elsewhere, this only allows for the Tint, Light Map, and Specular components of Interpolated Effect.
		/// </summary>
		public static void DrawModel(Model toDraw, GraphicsDevice gd, List<IEffectNormal>[] e, Matrix world, Matrix[] transforms,
										float alpha, Vector3 ambColor,
										bool useLocalTransforms, bool lightMapEnabled, bool useSpec, Vector3 tint)
		{
			// e is indexed by mesh index, then by mesh part index, so it must match the model's
			// layout exactly.
			foreach (ModelMesh mesh in toDraw.Meshes)
			{
				// transforms needs an entry for every bone index a mesh's ParentBone can have.
				Matrix local = useLocalTransforms ? transforms[mesh.ParentBone.Index] : Matrix.Identity;
				for (int i = 0; i < mesh.MeshParts.Count; i++)
				{
					SetupMeshPartOnlyBuffers(mesh.MeshParts[i], gd);
					e[toDraw.Meshes.IndexOf(mesh)][i].World = local * world;
					e[toDraw.Meshes.IndexOf(mesh)][i].Alpha = alpha;
					// ambColor goes to both the emissive colour and the ambient light.
					e[toDraw.Meshes.IndexOf(mesh)][i].EmissiveColor = ambColor;
					e[toDraw.Meshes.IndexOf(mesh)][i].Tint = tint;
					e[toDraw.Meshes.IndexOf(mesh)][i].AmbientLightColor = ambColor;
					e[toDraw.Meshes.IndexOf(mesh)][i].LightMapEnabled = lightMapEnabled;
					e[toDraw.Meshes.IndexOf(mesh)][i].UseSpec = useSpec;
					// Every property must be set before this Apply, or it won't reach the GPU for
					// this draw.
					e[toDraw.Meshes.IndexOf(mesh)][i].CurrentTechnique.Passes[0].Apply();
					DrawMeshPart(mesh.MeshParts[i], gd);
					// Tint is cleared so the shared effect carries no tint into later draws. The
					// cleared value only takes effect at the next Apply.
					e[toDraw.Meshes.IndexOf(mesh)][i].Tint = Vector3.Zero;
				}
			}
		}

		/// <summary>
		/// Helper function to draw a model with a Model (bone hierarchy information and mesh information), 
		/// a rotation, position, alpha, ambient color, and whether to do local transformations in lieu of world parameter. 
		/// Used by map to draw the map files.
		/// </summary>
		public static void DrawModel(ModelDetails toDraw,
										float rotate,
										Vector3 position, float alpha,
										Vector3 ambColor,
										bool useLocalTransform)
		{
			foreach (ModelMesh mesh in toDraw.Model.Meshes)
			{
				for (int i = 0; i < mesh.MeshParts.Count; i++)
				{
					toDraw.SkinEffect[toDraw.Model.Meshes.IndexOf(mesh)][i].AmbientLightColor = ambColor;
					toDraw.SkinEffect[toDraw.Model.Meshes.IndexOf(mesh)][i].Alpha = alpha;
					SetupMeshPartOnlyBuffers(mesh.MeshParts[i], Trunk.Inst.GraphicsDevice);
					ModelDetails.DrawMeshPart(toDraw.GetWorldMatrix(position, rotate, false, toDraw.Model.Meshes.IndexOf(mesh), useLocalTransform), mesh.MeshParts[i], Trunk.Inst.GraphicsDevice, toDraw.SkinEffect[toDraw.Model.Meshes.IndexOf(mesh)][i]);
				}
			}
        }

		/// <summary>
		/// Modifies the shading of theeffect based on the given boolean. If useSpec is true, there is specular shading.
		/// </summary>
		/// <param name="baseEffect">Effect to modify</param>
		/// <param name="useSpec">Use specular shading</param>
		public static void SetupMesh(IEffectNormal baseEffect, bool useSpec)
		{
			baseEffect.UseSpec = useSpec;
			baseEffect.CurrentTechnique.Passes[0].Apply();
		}
		/// <summary>
		/// Sets up the given effect using the current projection and view matrices
		/// </summary>
		/// <param name="baseEffect">Effect to modify</param>
		public static void SetBaseEffectParams(IEffectMatrices baseEffect)
		{
			// This copies the current view and projection, so it must be called again whenever the
			// camera changes.
			baseEffect.View = Trunk.Inst.View;
			baseEffect.Projection = Trunk.Inst.Projection;
		}

		/// <summary>
		/// Copies the lighting information from one effect to another. Modifies shading of effect based on useSpec boolean,
		/// if useSpec is false, shading will be absent, but if it is true, shading will exist.
		/// </summary>
		public static void SetupMeshByCopy(IEffectNormal baseEffect, IEffectNormal toCopy, bool useSpec)
		{
			// Copies the textures and all three lights field by field, then the rim settings. The
			// lights are not shared objects, so later changes to toCopy don't follow.
			baseEffect.UseSpec = useSpec;
            baseEffect.NormTexture = toCopy.NormTexture;
			baseEffect.Texture = toCopy.Texture;
			// Key Light
			baseEffect.DirectionalLight0.DiffuseColor = toCopy.DirectionalLight0.DiffuseColor;
			baseEffect.DirectionalLight0.Direction = toCopy.DirectionalLight0.Direction;
			baseEffect.DirectionalLight0.Enabled = toCopy.DirectionalLight0.Enabled;
			baseEffect.DirectionalLight0.SpecularColor = toCopy.DirectionalLight0.SpecularColor;
            // Fill Light
            baseEffect.DirectionalLight1.DiffuseColor = toCopy.DirectionalLight1.DiffuseColor;
			baseEffect.DirectionalLight1.Direction = toCopy.DirectionalLight1.Direction;
			baseEffect.DirectionalLight1.Enabled = toCopy.DirectionalLight1.Enabled;
			baseEffect.DirectionalLight1.SpecularColor = toCopy.DirectionalLight1.SpecularColor;
            // Back Light
            baseEffect.DirectionalLight2.DiffuseColor = toCopy.DirectionalLight2.DiffuseColor;
			baseEffect.DirectionalLight2.Direction = toCopy.DirectionalLight2.Direction;
			baseEffect.DirectionalLight2.Enabled = toCopy.DirectionalLight2.Enabled;
			baseEffect.DirectionalLight2.SpecularColor = toCopy.DirectionalLight2.SpecularColor;

			SetupRimLighting(baseEffect, toCopy);
		}
		public static void SetupRimLighting(IEffectNormal baseEffect, IEffectNormal toCopy)
		{
			baseEffect.UseRim = toCopy.UseRim;
			baseEffect.RimColor = toCopy.RimColor;
			baseEffect.RimIntensity = toCopy.RimIntensity;
		}

		public static void SetupMeshPartModelDraw(ModelMeshPart mmp, GraphicsDevice gd, IEffectNormal baseEffect, bool useAnim, bool applyEffect)
		{
            // mmp.Effect must implement IEffectLights. It must be a SkinnedEffect when useAnim is
            // true and a BasicEffect otherwise. If not, the cast gives null and this throws.
            // Ambient is boosted by 1.5.
            baseEffect.AmbientLightColor = (mmp.Effect as IEffectLights).AmbientLightColor * 1.5f;
			if (useAnim)
				baseEffect.SpecularColor = (mmp.Effect as SkinnedEffect).SpecularColor;
			else
				baseEffect.SpecularColor = (mmp.Effect as BasicEffect).SpecularColor;
			if (applyEffect)
				baseEffect.CurrentTechnique.Passes[0].Apply();
			gd.SetVertexBuffer(mmp.VertexBuffer, mmp.VertexOffset);
			gd.Indices = mmp.IndexBuffer;
		}
		/// <summary>
		/// Takes mesh parts and sets the appropiate buffers to the given effect
		/// </summary>
		/// <param name="mmp">Mesh to set buffers of</param>
		/// <param name="gd">Graphics Device</param>
		/// <param name="baseEffect">Effect to apply</param>
		public static void SetupMeshPart(ModelMeshPart mmp,
			GraphicsDevice gd,
			IEffectNormal baseEffect, bool useAnim, bool applyEffect)
		{
			baseEffect.AmbientLightColor = (mmp.Effect as IEffectLights).AmbientLightColor * 1.5f;
			if (useAnim)
			{
				baseEffect.DiffuseColor = (mmp.Effect as SkinnedEffect).DiffuseColor;
				baseEffect.SpecularColor = (mmp.Effect as SkinnedEffect).SpecularColor;
			}
			else
			{
				baseEffect.DiffuseColor = (mmp.Effect as BasicEffect).DiffuseColor;
				baseEffect.SpecularColor = (mmp.Effect as BasicEffect).SpecularColor;
			}
			if (applyEffect)
				baseEffect.CurrentTechnique.Passes[0].Apply();
			gd.SetVertexBuffer(mmp.VertexBuffer, mmp.VertexOffset);
			gd.Indices = mmp.IndexBuffer;
		}
		public static void SetupMeshPartOnlyBuffers(ModelMeshPart mmp, GraphicsDevice gd)
		{
            gd.SetVertexBuffer(mmp.VertexBuffer, mmp.VertexOffset);
			gd.Indices = mmp.IndexBuffer;
		}
		/// <summary>
		/// Simple draw indexed primitive call for the Model
		/// </summary>
		/// <param name="mmp">Model mesh part to draw</param>
		/// <param name="gd">Graphics Device</param>
		public static void DrawMeshPart(ModelMeshPart mmp, GraphicsDevice gd)
		{
			// Base vertex and min vertex are 0 because the vertex offset was already given to
			// SetVertexBuffer. One of the SetupMeshPart methods must run first.
			gd.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mmp.NumVertices, mmp.StartIndex, mmp.PrimitiveCount);
		}

		#endregion
	}
}
