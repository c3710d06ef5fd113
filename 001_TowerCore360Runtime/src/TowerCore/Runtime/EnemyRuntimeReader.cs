/*
 * Loads enemy type definitions from compiled content. EnemyTypeReader takes each value from the
 * content stream in a fixed sequence and puts it into a new EnemyBasis, which is only a holder of
 * properties. Radius is not stored in the stream. It is measured from the loaded sprite with
 * TowerTypeReader.GetSpriteWidth, so enemies and towers get their radius the same way.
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
    public class EnemyBasis
    {
        private Texture2D sprite;
        private Texture2D icon;
        private string _name;
        private float _speed;
        private float _speedInc;
        private int _attack;
        private int _atkInc;
        private float _health;
        private float _repelResist;
        private float _pullResist;
        private int _cost;
        /// <summary>
        /// A fraction of the sprite's width, set from the loaded sprite rather than read from
        /// content.
        /// </summary>
        private float _radius;
        private float _range;
        private EnemyBasicBehavior _behavior;

        public Texture2D RenderSprite { get { return sprite; } set { sprite = value; } }
        public Texture2D IconSprite { get { return icon; } set { icon = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public float Speed { get { return _speed; } set { _speed = value; } }
        public float SpeedInc { get { return _speedInc; } set { _speedInc = value; } }
        public int AttackPower { get { return _attack; } set { _attack = value; } }
        public int AttackInc { get { return _atkInc; } set { _atkInc = value; } }
        public float Health { get { return _health; } set { _health = value; } }
        public float RepelResist { get { return _repelResist; } set { _repelResist = value; } }
        public float PullResist { get { return _pullResist; } set { _pullResist = value; } }
        public int Cost { get { return _cost; } set { _cost = value; } }
        public float Radius { get { return _radius; } set { _radius = value; } }
        public float Range { get { return _range; } set { _range = value; } }
        public EnemyBasicBehavior BasicBehavior { get { return _behavior; } set { _behavior = value; } }
    }

    public class EnemyTypeReader : ContentTypeReader<EnemyBasis>
    {
        /// <summary>
        /// The existing argument is ignored and a new object is always returned. Each ReadObject
        /// call takes the next stored value, so this sequence must match the order the content was
        /// written in. Swapping two reads of the same type would load the wrong values without any
        /// error.
        /// </summary>
        protected override EnemyBasis Read(ContentReader input, EnemyBasis existing)
        {
            EnemyBasis read = new EnemyBasis();
            read.RenderSprite = input.ReadObject<Texture2D>();
            read.IconSprite = input.ReadObject<Texture2D>();
            read.AttackPower = input.ReadObject<int>();
            read.AttackInc = input.ReadObject<int>();
            // The behavior is stored as an int and cast directly, so any integer is accepted, even
            // one with no named member.
            read.BasicBehavior = (EnemyBasicBehavior)input.ReadObject<int>();
            read.Name = input.ReadObject<string>();
            read.Speed = input.ReadObject<float>();
            read.SpeedInc = input.ReadObject<float>();
            read.Health = input.ReadObject<float>();
            read.RepelResist = input.ReadObject<float>();
            read.PullResist = input.ReadObject<float>();
            read.Cost = input.ReadObject<int>();
            // This line consumes nothing from the stream, so the Range read below is the value
            // stored right after Cost.
            read.Radius = TowerTypeReader.GetSpriteWidth(read.RenderSprite);
            read.Range = input.ReadObject<float>();
            return read;
        }
    }
}
