// Stand-in for AnimationPlayer of XNA's skinned-model sample library (namespace SkinnedModel), which
// no registry serves. Written from its callers: ModelDetails (StartClip, Update, GetSkinTransforms,
// GetBoneTransforms, Clone), ModelDetailCollection (Update, CurrentTime) and Enemy (CurrentClip).
// The clip's keyframes drive the bones; the skeleton turns them into skin transforms.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Plays one clip of a skinned model at a time, looping, and keeps three sets of matrices:
    /// bone transforms (each bone relative to its parent, from the keyframes), world transforms
    /// (each bone in model space, after the root transform) and skin transforms (inverse bind pose
    /// times world, what SkinnedEffect takes).
    /// </summary>
    public class AnimationPlayer
    {
        private SkinningData skinningData;
        private AnimationClip currentClip;
        private TimeSpan currentTime;

        // The current clip's keyframes by bone, each list in time order; null for a bone the clip never moves.
        private List<Keyframe>[] keysByBone;

        private Matrix[] boneTransforms;
        private Matrix[] worldTransforms;
        private Matrix[] skinTransforms;

        public AnimationPlayer(SkinningData skinningData)
        {
            this.skinningData = skinningData;
            int boneCount = skinningData.BindPose.Count;
            boneTransforms = new Matrix[boneCount];
            worldTransforms = new Matrix[boneCount];
            skinTransforms = new Matrix[boneCount];
            keysByBone = new List<Keyframe>[boneCount];

            skinningData.BindPose.CopyTo(boneTransforms);
            UpdateWorldTransforms(Matrix.Identity);
            UpdateSkinTransforms();
        }

        public AnimationClip CurrentClip
        {
            get { return currentClip; }
        }

        public TimeSpan CurrentTime
        {
            get { return currentTime; }
        }

        /// <summary>
        /// Starts a clip from its beginning; bones the clip doesn't move keep their bind pose.
        /// </summary>
        public void StartClip(AnimationClip clip)
        {
            currentClip = clip;
            currentTime = TimeSpan.Zero;

            keysByBone = new List<Keyframe>[boneTransforms.Length];
            foreach (Keyframe key in clip.Keyframes)
            {
                if (keysByBone[key.Bone] == null)
                {
                    keysByBone[key.Bone] = new List<Keyframe>();
                }
                keysByBone[key.Bone].Add(key);
            }

            skinningData.BindPose.CopyTo(boneTransforms);
            PoseBones();
        }

        /// <summary>
        /// Moves the clip to a time (or on by a time, when relative), wrapping at its end, and
        /// recomputes every bone with rootTransform under the skeleton's root.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            if (relativeToCurrentTime)
            {
                time += currentTime;
            }

            long duration = currentClip.Duration.Ticks;
            if (duration > 0)
            {
                long ticks = time.Ticks % duration;
                currentTime = new TimeSpan(ticks < 0 ? ticks + duration : ticks);
            }
            else
            {
                currentTime = TimeSpan.Zero;
            }

            PoseBones();
            UpdateWorldTransforms(rootTransform);
            UpdateSkinTransforms();
        }

        public Matrix[] GetBoneTransforms()
        {
            return boneTransforms;
        }

        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }

        /// <summary>
        /// A player of its own on the same model, at the same clip and time.
        /// </summary>
        public AnimationPlayer Clone()
        {
            AnimationPlayer copy = new AnimationPlayer(skinningData);
            copy.currentClip = currentClip;
            copy.currentTime = currentTime;
            copy.keysByBone = keysByBone;
            copy.boneTransforms = (Matrix[])boneTransforms.Clone();
            copy.worldTransforms = (Matrix[])worldTransforms.Clone();
            copy.skinTransforms = (Matrix[])skinTransforms.Clone();
            return copy;
        }

        // Each keyed bone takes its pose at currentTime, blended between the keyframes on either side.
        private void PoseBones()
        {
            for (int bone = 0; bone < keysByBone.Length; bone++)
            {
                List<Keyframe> keys = keysByBone[bone];
                if (keys == null)
                {
                    continue;
                }

                int next = 0;
                while (next < keys.Count && keys[next].Time <= currentTime)
                {
                    next++;
                }

                if (next == 0)
                {
                    boneTransforms[bone] = keys[0].Transform;
                }
                else if (next == keys.Count)
                {
                    boneTransforms[bone] = keys[next - 1].Transform;
                }
                else
                {
                    Keyframe from = keys[next - 1];
                    Keyframe to = keys[next];
                    float amount = (float)((currentTime - from.Time).Ticks / (double)(to.Time - from.Time).Ticks);
                    boneTransforms[bone] = Blend(from.Transform, to.Transform, amount);
                }
            }
        }

        private static Matrix Blend(Matrix from, Matrix to, float amount)
        {
            Vector3 scaleFrom, scaleTo, translationFrom, translationTo;
            Quaternion rotationFrom, rotationTo;
            if (!from.Decompose(out scaleFrom, out rotationFrom, out translationFrom) ||
                !to.Decompose(out scaleTo, out rotationTo, out translationTo))
            {
                return Matrix.Lerp(from, to, amount);
            }

            return Matrix.CreateScale(Vector3.Lerp(scaleFrom, scaleTo, amount)) *
                   Matrix.CreateFromQuaternion(Quaternion.Slerp(rotationFrom, rotationTo, amount)) *
                   Matrix.CreateTranslation(Vector3.Lerp(translationFrom, translationTo, amount));
        }

        private void UpdateWorldTransforms(Matrix rootTransform)
        {
            for (int bone = 0; bone < worldTransforms.Length; bone++)
            {
                int parent = skinningData.SkeletonHierarchy[bone];
                worldTransforms[bone] = boneTransforms[bone] * (parent < 0 ? rootTransform : worldTransforms[parent]);
            }
        }

        private void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < skinTransforms.Length; bone++)
            {
                skinTransforms[bone] = skinningData.InverseBindPose[bone] * worldTransforms[bone];
            }
        }
    }
}
