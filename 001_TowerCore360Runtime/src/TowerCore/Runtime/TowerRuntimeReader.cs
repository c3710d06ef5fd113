/*
 * Loads tower type definitions from compiled content and provides the sprite measurement that both
 * the tower and enemy readers use for radius. TowerTypeReader fills a new TowerBasis from the
 * content stream in its own fixed order, which differs from the enemy reader's order; here Name is
 * read third. It derives Radius from the loaded render sprite before it reads the three behavior
 * values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TowerCore.Runtime
{
    public class TowerBasis
    {
        private Texture2D sprite;
        private Texture2D icon;
        private string _name;
        private float _range;
        private float _rangeInc;
        private int _attack;
        private int _atkInc;
        private float _atkDelay;
        private float _health;
        private int _cost;
        private int _touchAttack;
        /// <summary>
        /// Holds the relative width returned by GetSpriteWidth, not a stored value.
        /// </summary>
        private float _radius;
        private TowerAttackBehavior _attackBehavior;
        private TowerDeathBehavior _deathBehavior;
        private TowerInteractionBehavior _interactionBehavior;

        public Texture2D RenderSprite { get { return sprite; } set { sprite = value; } }
        public Texture2D IconSprite { get { return icon; } set { icon = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public float Range { get { return _range; } set { _range = value; } }
        public float RangeInc { get { return _rangeInc; } set { _rangeInc = value; } }
        public int AttackPower { get { return _attack; } set { _attack = value; } }
        public int AttackInc { get { return _atkInc; } set { _atkInc = value; } }
        public float AttackDelay { get { return _atkDelay; } set { _atkDelay = value; } }
        public float Health { get { return _health; } set { _health = value; } }
        public int Cost { get { return _cost; } set { _cost = value; } }
        public int TouchAttack { get { return _touchAttack; } set { _touchAttack = value; } }
        public float Radius { get { return _radius; } set { _radius = value; } }
        public TowerAttackBehavior AttackBehavior { get { return _attackBehavior; } set { _attackBehavior = value; } }
        public TowerDeathBehavior DeathBehavior { get { return _deathBehavior; } set { _deathBehavior = value; } }
        public TowerInteractionBehavior InteractionBehavior { get { return _interactionBehavior; } set { _interactionBehavior = value; } }
    }

    public class TowerTypeReader : ContentTypeReader<TowerBasis>
    {
        /// <summary>
        /// Each ReadObject call takes the next stored value, so this order must match how the
        /// content was written. The existing argument is unused.
        /// </summary>
        protected override TowerBasis Read(ContentReader input, TowerBasis existing)
        {
            TowerBasis read = new TowerBasis();
            read.RenderSprite = input.ReadObject<Texture2D>();
            read.IconSprite = input.ReadObject<Texture2D>();
            read.Name = input.ReadObject<string>();
            read.AttackPower = input.ReadObject<int>();
            read.AttackInc = input.ReadObject<int>();
            read.AttackDelay = input.ReadObject<float>();
            read.TouchAttack = input.ReadObject<int>();
            read.Range = input.ReadObject<float>();
            read.RangeInc = input.ReadObject<float>();
            read.Health = input.ReadObject<float>();
            read.Cost = input.ReadObject<int>();
            // Computed without reading the stream, so the three behavior ints are the values
            // stored right after Cost.
            read.Radius = GetSpriteWidth(read.RenderSprite);
            // Each behavior is stored as an int and cast without a range check.
            read.AttackBehavior = (TowerAttackBehavior)input.ReadObject<int>();
            read.DeathBehavior = (TowerDeathBehavior)input.ReadObject<int>();
            read.InteractionBehavior = (TowerInteractionBehavior)input.ReadObject<int>();
            return read;
        }

        /// <summary>
        /// Estimates how much of the sprite's width is visible by sampling only its middle row. It
        /// scans inward from both edges at once and stops as soon as either side finds a pixel with
        /// nonzero alpha. It returns 1 minus twice that margin divided by the width. Example: a
        /// 64-pixel-wide sprite whose row first turns opaque 8 pixels in gives x = 8 and 1 - 16/64
        /// = 0.75. A row that is opaque at its edge gives 1.
        /// </summary>
        public static float GetSpriteWidth(Texture2D tex)
        {
            Color[] pix = new Color[tex.Width];
            // Copies only row Height/2 of mip level 0 into pix, one Color per column.
            tex.GetData(0, new Rectangle(0, tex.Height/2, tex.Width, 1), pix, 0, tex.Width);
            int x = 0;
            int i = 0;
            // The index runs up to and including Width/2, so the left index and its mirrored right
            // index meet at the centre. x counts the column pairs where both pixels are fully
            // transparent.
            for (; i <= tex.Width/2; i++)
            {
                if (pix[i].A > 0 || pix[tex.Width-1-i].A > 0)
                {
                    break;
                }

                x++;
            }

            return 1.0f - (x * 2.0f/tex.Width);
        }
    }
}
