// Stand-in for AnimationClip of XNA's skinned-model sample library (namespace SkinnedModel), which
// no registry serves. Written from its callers: ModelDetails (Clone), ModelDetailCollection and
// Enemy (Duration), AnimationPlayer (the keyframes).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// One named animation of a skinned model: its length and its keyframes, sorted by time.
    /// </summary>
    public class AnimationClip
    {
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }

        public TimeSpan Duration { get; private set; }
        public List<Keyframe> Keyframes { get; private set; }

        /// <summary>
        /// A clip of its own for another model instance; keyframes never change, so they are shared.
        /// </summary>
        public AnimationClip Clone()
        {
            return new AnimationClip(Duration, Keyframes);
        }
    }

    /// <summary>
    /// Reads an AnimationClip: duration (ticks, long), keyframe count (int), then each Keyframe object.
    /// </summary>
    public class AnimationClipReader : ContentTypeReader<AnimationClip>
    {
        protected override AnimationClip Read(ContentReader input, AnimationClip existingInstance)
        {
            TimeSpan duration = new TimeSpan(input.ReadInt64());
            int count = input.ReadInt32();
            List<Keyframe> keyframes = new List<Keyframe>(count);
            for (int i = 0; i < count; i++)
            {
                keyframes.Add(input.ReadObject<Keyframe>());
            }
            keyframes.Sort((a, b) => a.Time.CompareTo(b.Time));
            return new AnimationClip(duration, keyframes);
        }
    }
}
