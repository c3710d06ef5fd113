// Stand-in for SkinningData of XNA's skinned-model sample library (namespace SkinnedModel), which no
// registry serves. It is the Tag of an animated model; written from its callers: ModelDetails
// (AnimationClips, Limits) and AnimationPlayer (the skeleton).
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// What an animated model needs to move: its clips by name, its skeleton (bind pose, inverse bind
    /// pose, parent of each bone; a parent always comes before its children) and its bounds in the
    /// bind pose.
    /// </summary>
    public class SkinningData
    {
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
                            List<Matrix> inverseBindPose, List<int> skeletonHierarchy, BoundingBox limits)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
            Limits = limits;
        }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }
        public List<Matrix> BindPose { get; private set; }
        public List<Matrix> InverseBindPose { get; private set; }
        public List<int> SkeletonHierarchy { get; private set; }
        public BoundingBox Limits { get; private set; }
    }

    /// <summary>
    /// Reads SkinningData: clip count (int), then per clip its name (string) and AnimationClip object;
    /// bone count (int), then per bone bind pose (matrix), inverse bind pose (matrix) and parent index
    /// (int, -1 for the root); last the limits (min and max, two Vector3).
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            int clipCount = input.ReadInt32();
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>(clipCount);
            for (int i = 0; i < clipCount; i++)
            {
                string name = input.ReadString();
                clips.Add(name, input.ReadObject<AnimationClip>());
            }

            int boneCount = input.ReadInt32();
            List<Matrix> bindPose = new List<Matrix>(boneCount);
            List<Matrix> inverseBindPose = new List<Matrix>(boneCount);
            List<int> hierarchy = new List<int>(boneCount);
            for (int i = 0; i < boneCount; i++)
            {
                bindPose.Add(input.ReadMatrix());
                inverseBindPose.Add(input.ReadMatrix());
                hierarchy.Add(input.ReadInt32());
            }

            Vector3 min = input.ReadVector3();
            Vector3 max = input.ReadVector3();
            return new SkinningData(clips, bindPose, inverseBindPose, hierarchy, new BoundingBox(min, max));
        }
    }
}
