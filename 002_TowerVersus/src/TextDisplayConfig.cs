/*
 * Captures a string's font, position, scale, tint and depth, with an origin derived from the
 * measured text and alignment flags. It draws at the stored or a given position and reports the
 * on-screen bounds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus
{
    public class TextDisplayConfig
    {
        private string strText;
        public Vector2 position {get; private set;}
        private Vector2 origin; 
        private float scale;
        private SpriteFont spFont;
        private Color tint;
        private float layerDepth;

        public TextDisplayConfig(SpriteFont _f, string _text, Vector2 pos, TextAlignment align, float sca, Color _tint, float _depth)
        {
            this.spFont = _f;
            this.strText = _text;
            this.position = pos;
            // The origin is computed once here, so it reflects the text given at construction.
            this.origin = GetOrigin(_f, _text, align);
            this.scale = sca;
            this.tint = _tint;
            this.layerDepth = _depth;
        }

        public void Draw(SpriteBatch sb)
        {
            sb.DrawString(spFont, strText, position, tint, 0f, origin, scale, SpriteEffects.None, layerDepth);
        }

        public void Draw(SpriteBatch sb, Vector2 newPos)
        {
            // Draws at newPos without changing the stored position.
            sb.DrawString(spFont, strText, newPos, tint, 0f, origin, scale, SpriteEffects.None, layerDepth);
        }

        public static Vector2 GetOrigin(SpriteFont sf, string strText, TextAlignment _align)
        {
            Vector2 _origin = Vector2.Zero;
            Vector2 _texDimensions = sf.MeasureString(strText);

            // Same precedence as the sprite version: Center over Right, then VertCenter over
            // Bottom. The measured string size replaces the texture size.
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

        public Rectangle GetDisplayRect()
        {
            // The top-left is position - origin * scale. For example, position (400, 300), origin
            // (50, 10) and scale 2 give (300, 280), and the width and height are the measured size
            // times 2.
            Vector2 displayPosition = Vector2.Zero - this.origin;
            displayPosition *= this.scale;
            displayPosition = this.position + displayPosition;

            Vector2 displayEnd = spFont.MeasureString(strText) * scale;


            return new Rectangle((int)displayPosition.X, (int)displayPosition.Y, (int)displayEnd.X, (int)displayEnd.Y);
        }

        public static bool TestAlignmentExist(TextAlignment source, TextAlignment toTest)
        {
            return (source & toTest) == toTest;
        }
    }
}
