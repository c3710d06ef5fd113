/*
 * Captures a sprite's texture, rectangles, tint, rotation, depth and effects once, then replays
 * them through SpriteBatch.Draw, optionally shifted by an offset. The origin comes from alignment
 * flags measured against the full texture and is rescaled when a source rectangle is given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus
{
    public class SpriteDisplayConfig
    {
        private Texture2D tex;
        private Rectangle sourceRect;
        public Rectangle displayRect;
        private Color tint;
        private float layerDepth;
        private float rotation;
        public Vector2 origin;
        private SpriteEffects drawEffect;

        public SpriteDisplayConfig(Texture2D _tex, Rectangle? _source, Rectangle _display,
                                    Color _tint, float _rot, float _depth, TextAlignment align)
            : this(_tex, _source, _display,
                                    _tint, _rot, _depth, align, SpriteEffects.None)
        { }

        public SpriteDisplayConfig(Texture2D _tex, Rectangle? _source, Rectangle _display,
                                    Color _tint, float _rot, float _depth, TextAlignment align, SpriteEffects sEffect)
        {
            tex = _tex;
            // Without a source, sourceRect keeps its default of all zeros, which equals
            // Rectangle.Empty. Draw then passes null and the whole texture is used.
            if (_source != null)
            {
                sourceRect = (Rectangle)_source;
            }

            displayRect = _display;
            tint = _tint;
            layerDepth = _depth;
            rotation = _rot;
            origin = SpriteDisplayConfig.GetOrigin(tex, align);
            if (_source != null)
            {
                // This rescales the origin to the source size. For example, a centred 256x128
                // texture gives (128, 64), and a 64x64 source turns that into (32, 32).
                origin *= new Vector2(sourceRect.Width / (float)tex.Width, sourceRect.Height / (float)tex.Height);
            }
            
            this.drawEffect = sEffect;
        }

        public void Draw(SpriteBatch sb)
        {
            if (sourceRect == Rectangle.Empty)
            {
                sb.Draw(tex, displayRect, null, tint, rotation, origin, drawEffect, layerDepth);
            }
            else
            {
                sb.Draw(tex, displayRect, sourceRect, tint, rotation, origin, drawEffect, layerDepth);
            }
        }

        public void Draw(SpriteBatch sb, Vector2 offset)
        {
            // Rectangle is a struct, so offsetting the copy leaves displayRect unchanged.
            Rectangle offsetRect = displayRect;
            offsetRect.Offset((int)offset.X, (int)offset.Y);

            if (sourceRect == Rectangle.Empty)
            {
                sb.Draw(tex, offsetRect, null, tint, rotation, origin, drawEffect, layerDepth);
            }
            else
            {
                sb.Draw(tex, offsetRect, sourceRect, tint, rotation, origin, drawEffect, layerDepth);
            }
        }

        public static Vector2 GetOrigin(Texture2D _tex, TextAlignment _align)
        {
            Vector2 _origin = Vector2.Zero;
            Vector2 _texDimensions = new Vector2((float)_tex.Width, (float)_tex.Height);

            // Center is tested before Right, so it wins if both flags are set. VertCenter likewise
            // wins over Bottom. With neither flag on an axis, the origin stays 0 on that axis,
            // which is left or top.
            if (TestAlignmentExist(_align, TextAlignment.Center))
            {
                _origin.X = _texDimensions.X / 2;
            }
            else if (TestAlignmentExist(_align, TextAlignment.Right))
            {
                _origin.X = _texDimensions.X;
            }

            if (TestAlignmentExist(_align, TextAlignment.VertCenter))
            {
                _origin.Y = _texDimensions.Y / 2;
            }
            else if (TestAlignmentExist(_align, TextAlignment.Bottom))
            {
                _origin.Y = _texDimensions.Y;
            }

            return _origin;
        }

        public static bool TestAlignmentExist(TextAlignment source, TextAlignment toTest)
        {
            // True only when every bit of toTest is also set in source.
            return (source & toTest) == toTest;
        }
    }
}
