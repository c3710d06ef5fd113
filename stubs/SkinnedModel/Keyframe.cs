// Stand-in for Keyframe of XNA's skinned-model sample library (namespace SkinnedModel), which no
// registry serves. Written from what the game and AnimationPlayer need: one bone's pose at one time.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// The pose of one bone, relative to its parent, at one moment of a clip.
    /// </summary>
    public class Keyframe
    {
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        public int Bone { get; private set; }
        public TimeSpan Time { get; private set; }
        public Matrix Transform { get; private set; }
    }

    /// <summary>
    /// Reads a Keyframe: bone index (int), time (ticks, long), transform (matrix).
    /// </summary>
    public class KeyframeReader : ContentTypeReader<Keyframe>
    {
        protected override Keyframe Read(ContentReader input, Keyframe existingInstance)
        {
            int bone = input.ReadInt32();
            TimeSpan time = new TimeSpan(input.ReadInt64());
            Matrix transform = input.ReadMatrix();
            return new Keyframe(bone, time, transform);
        }
    }
}
