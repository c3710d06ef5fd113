/*
 * A menu window whose layout is given in fractions of the screen size. Draw opens one SpriteBatch
 * pass and renders an optional background fade and the window texture first. It then draws the
 * selector bar and every text line, and lays the filter texture over the window last. Selection
 * cycles only through indices 1 to capacity - 1, so index 0 is never highlighted. Draw reads every
 * text entry, so each index is set through SetMenuItem before the first draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TowerVersus
{
    public class Menu
    {
        private string[] displayText;
        
        public Vector2[] textPosition;
        public Vector2[] textOrigin;
        public Vector2 selectorScale;
        private Vector2 selectorOrigin;

        
        private SpriteFont sfKremlin;
        private Texture2D window;
        private Texture2D dirtyFilter;
        private GraphicsDevice gd;

        public Rectangle windowBox {get; private set;}
        private Rectangle dirtySource;

        public float[] textScale {get; set;}

        public int selectedItem {get; private set;}

        public Texture2D selector { get; set; }

        public bool FadeBackground { get; set; }

        public Menu(int capacity, SpriteFont sfMenuFont, Texture2D _window, Texture2D _dirtyFilter, Texture2D _selector, GraphicsDevice _gd,
                    Vector2 windowOrigin, Vector2 windowSize)
            : this(capacity, sfMenuFont, _window, _dirtyFilter, _selector, _gd, windowOrigin, windowSize, true)
        {
        }

        public Menu(int capacity, SpriteFont sfMenuFont, Texture2D _window, Texture2D _dirtyFilter, Texture2D _selector, GraphicsDevice _gd,
                    Vector2 windowOrigin, Vector2 windowSize, bool fadeBackground)
        {
            sfKremlin = sfMenuFont;
            window = _window;
            dirtyFilter = _dirtyFilter;
            this.selector = _selector;
            gd = _gd;
            this.FadeBackground = fadeBackground;


            displayText = new string[capacity];

            textPosition = new Vector2[capacity];
            textOrigin = new Vector2[capacity];
            textScale = new float[capacity];


            for (int i = 0; i < capacity; i++)
            {
                textScale[i] = 1f;
            }

            // windowOrigin and windowSize are fractions of the screen. For example, origin (0.25,
            // 0.2) and size (0.5, 0.6) on a 1280x720 screen give the rectangle (320, 144, 640,
            // 432).
            windowBox = new Rectangle((int)(windowOrigin.X * Trunk.Inst.Width), (int)(windowOrigin.Y * Trunk.Inst.Height), (int)(windowSize.X * Trunk.Inst.Width), (int)(windowSize.Y * Trunk.Inst.Height));
            // The filter's source rectangle is the window rectangle shifted 100 px right and down.
            // The overlay therefore samples a region of the filter texture offset from the
            // window's own coordinates.
            dirtySource = windowBox;
            dirtySource.X += 100;
            dirtySource.Y += 100;

            selectorScale = Vector2.Zero;
            // The selector is scaled uniformly to 86% of the window width. For example, a 640 px
            // window and a 256 px selector give a scale of 2.15.
            selectorScale.X = (float)windowBox.Width / selector.Width * 0.86f;
            selectorScale.Y = selectorScale.X;            
            // The top-centre origin centres the selector horizontally on a text position.
            selectorOrigin = new Vector2(selector.Width / 2f, 0);

            selectedItem = 1;
        }

        public void SetMenuItem(int index, float position, float scale, string text)
        {
            this.displayText[index] = text;
            // X is the window's horizontal centre. Y is the window top plus position times the
            // screen width, not the height. For example, position 0.1 on a 1280 px wide screen
            // sits 128 px below the window top.
            this.textPosition[index] = new Vector2(windowBox.X + windowBox.Width / 2f, windowBox.Y + position * Trunk.Inst.Width);
            this.textScale[index] = scale;
            // A half-width origin centres each string on its X position.
            this.textOrigin[index] = new Vector2(sfKremlin.MeasureString(displayText[index]).X / 2, 0);

            
        }

        public void MoveMenuDown()
        {
            // Cycles through 1 to Length - 1. With Length 4: 1→2, 2→3, 3→1.
            selectedItem = 1 + (selectedItem % (displayText.Length - 1));
        }

        public void MoveMenuUp()
        {
            // The reverse cycle. With Length 4: 1→3, 3→2, 2→1. Adding Length - 2 instead of
            // subtracting keeps the modulo operand non-negative.
            selectedItem = 1 + ((selectedItem - 1 + displayText.Length - 2) % (displayText.Length - 1));
        }

        public void Draw(GameTime gametime)
        {
            Draw(gametime, Vector2.Zero);
        }

        public void Draw(GameTime gametime, Vector2 offset)
        {
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // The window is drawn darkened with a grey tint.
            DrawWindow(gametime, new Color(100, 100, 100), offset);
            DrawText(gametime, Color.White, offset);
            DrawFilter(gametime, Color.White, offset);

            Trunk.Inst.SpriteBatch.End();
        }

        public void DrawWindow(object gametime, Color tint)
        {
            DrawWindow(gametime, tint, Vector2.Zero);
        }

        public void DrawWindow(object gametime, Color tint, Vector2 offset)
        {
            //semi-fade the background
            if (this.FadeBackground)
            {
                // A half-transparent dark rectangle over the whole screen dims whatever was drawn
                // before the menu.
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel, new Rectangle(0, 0, Trunk.Inst.Width, Trunk.Inst.Height), new Color(0.1f, 0.1f, 0.1f, 0.5f));
            }

            Rectangle rect = this.windowBox;
            rect.Offset((int)offset.X, (int)offset.Y);

            Trunk.Inst.SpriteBatch.Draw(window, rect, tint);
        }

        public void DrawText(GameTime gametime, Color tint)
        {
            DrawText(gametime, tint, Vector2.Zero);
        }

        public void DrawText(GameTime gametime, Color tint, Vector2 offset)
        {
            // Under Deferred sorting, layer depth does not change draw order. The selector is
            // drawn first and the text lands on top of it, with the selected line in black.
            Trunk.Inst.SpriteBatch.Draw(selector, textPosition[selectedItem] + offset, null, tint, 0, selectorOrigin, selectorScale, SpriteEffects.None, 0.5f);

            for (int i = 0; i < displayText.Length; i++)
            {
                Trunk.Inst.SpriteBatch.DrawString(sfKremlin, displayText[i], textPosition[i] + offset, ((selectedItem == i) ? Color.Black : tint), 0, textOrigin[i], textScale[i], SpriteEffects.None, 0);
            }
        }

        public void DrawFilter(GameTime gametime, Color tint)
        {
            DrawFilter(gametime, tint, Vector2.Zero);
        }

        public void DrawFilter(GameTime gametime, Color tint, Vector2 offset)
        {
            Rectangle rect = this.windowBox;
            rect.Offset((int)offset.X, (int)offset.Y);

            // Drawn last in the pass, so the filter overlays both the window and the text.
            Trunk.Inst.SpriteBatch.Draw(dirtyFilter, rect, dirtySource, tint);
        }
    }
}
