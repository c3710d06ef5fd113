/*
 * Builds one asset file per creep and per tower. Each file holds a single EnemyTypeReader or
 * TowerTypeReader object, and that object's values follow it in the body, each as its own typed
 * object: two textures, then ints, floats and a string. Nothing in the stream names a value, so
 * the call order in WriteAll alone decides which field each one lands in. Sprites, Int, Float and
 * Text each emit one such object, while Creep and Tower only carry the table rows.
 */
using System.IO;
using TowerCore;
using TowerCore.Runtime;

namespace PlaceholderContent
{
    /// <summary>
    /// The unit data, in the order EnemyTypeReader and TowerTypeReader read it, every value behind its
    /// reader's index. Sprites are opaque squares (green creeps, red towers), so GetSpriteWidth gives a
    /// radius of 1. How the values were chosen is in the README ("Placeholder content").
    /// </summary>
    static class Units
    {
        //  asset        Name      Attack  +/lvl  Behaviour                      Speed  +/lvl  Health  Repel  Pull  Cost  Range   sprite colour
        static readonly Creep[] Creeps =
        {
            new Creep("Creep",    "Grunt",  3, 1, EnemyBasicBehavior.Aggressive, 1.0f, .10f, 10,  .2f,  .2f, 100, 1.0f,  70, 170,  70),
            new Creep("Creeper",  "Jetpig", 2, 1, EnemyBasicBehavior.Mini,       1.6f, .15f,  8,  .5f,  .5f, 150, 0.8f, 120, 200,  90),
            new Creep("Creepest", "Boar",   6, 2, EnemyBasicBehavior.Passive,    0.7f, .05f, 40,  .1f,  .6f, 250, 1.5f,  40, 120,  40),
            new Creep("Spy",      "Spy",   10, 2, EnemyBasicBehavior.Swarm,      1.3f, .10f,  6,  .3f,  .3f, 200, 0.0f,  90, 140, 110),
        };

        //  asset           Name       Attack  +/lvl  Delay  Touch  Range  +/lvl  Health  Cost  Attack behaviour             Death behaviour                  sprite colour
        static readonly Tower[] Towers =
        {
            new Tower("Tower",        "Wall",    2, 1, 3.0f, 1, .30f, .01f, 12, 40, TowerAttackBehavior.Wall,   TowerDeathBehavior.Normal,       180,  60,  60),
            new Tower("TowerSpread",  "Rockets", 3, 1, 1.5f, 0, .30f, .01f,  8, 70, TowerAttackBehavior.Spread, TowerDeathBehavior.SelfDestruct, 200,  90,  50),
            new Tower("TowerSpeaker", "Repel",   1, 1, 2.0f, 0, .20f, .01f, 10, 60, TowerAttackBehavior.Repel,  TowerDeathBehavior.Normal,       160,  40,  90),
            new Tower("TowerLaser",   "Laser",   1, 1, 1.0f, 0, .35f, .01f,  8, 90, TowerAttackBehavior.Beam,   TowerDeathBehavior.Normal,       220,  40,  40),
        };

        /// <summary>
        /// Writes every creep, then every tower, each into a new Xnb saved under the row's Asset
        /// name, so Grunt is stored as "Creep" and Wall as "Tower".
        /// </summary>
        public static void WriteAll(string folder)
        {
            foreach (Creep c in Creeps)
            {
                Xnb xnb = new Xnb();
                BinaryWriter w = xnb.Body;
                // The type object is written first, and the values below come after it as its
                // contents.
                xnb.Object(w, Xnb.ReaderOf<EnemyTypeReader>());
                Sprites(xnb, w, c.Colour);
                Int(xnb, w, c.Attack);
                Int(xnb, w, c.AttackInc);
                // The enum goes out as a plain Int32, so the reader receives its numeric value.
                Int(xnb, w, (int)c.Behavior);
                // For creeps the name comes after Behavior, but towers write it straight after the
                // sprites; each order has to follow its own reader.
                Text(xnb, w, c.Name);
                Float(xnb, w, c.Speed);
                Float(xnb, w, c.SpeedInc);
                Float(xnb, w, c.Health);
                Float(xnb, w, c.RepelResist);
                Float(xnb, w, c.PullResist);
                Int(xnb, w, c.Cost);
                Float(xnb, w, c.Range);
                xnb.Save(folder, c.Asset);
            }

            foreach (Tower t in Towers)
            {
                Xnb xnb = new Xnb();
                BinaryWriter w = xnb.Body;
                xnb.Object(w, Xnb.ReaderOf<TowerTypeReader>());
                // Unlike the creep branch, the tower's Name is the first value after the two
                // sprites.
                Sprites(xnb, w, t.Colour);
                Text(xnb, w, t.Name);
                Int(xnb, w, t.Attack);
                Int(xnb, w, t.AttackInc);
                Float(xnb, w, t.AttackDelay);
                Int(xnb, w, t.TouchAttack);
                Float(xnb, w, t.Range);
                Float(xnb, w, t.RangeInc);
                Float(xnb, w, t.Health);
                Int(xnb, w, t.Cost);
                // Both behaviour enums are cast to int and go through Int32Reader, just like
                // Behavior for creeps.
                Int(xnb, w, (int)t.Attacks);
                Int(xnb, w, (int)t.Dies);
                Int(xnb, w, 0); // TowerInteractionBehavior has no values yet
                xnb.Save(folder, t.Asset);
            }
        }

        // RenderSprite (64 x 64) and IconSprite (32 x 32), opaque
        static void Sprites(Xnb xnb, BinaryWriter w, int[] colour)
        {
            // Both textures are solid squares in the row's colour, and only colour[0] to colour[2]
            // are read, so a row with fewer than three colour numbers throws here. The empty name
            // is not used anywhere in this class.
            Tex sprite = new Tex("", 64, 64, Shape.Solid, colour[0], colour[1], colour[2]);
            Tex icon = new Tex("", 32, 32, Shape.Solid, colour[0], colour[1], colour[2]);
            // Each texture is written as an object inside the unit's asset rather than as a file
            // of its own.
            Textures.WriteObject(xnb, w, sprite.Width, sprite.Height, Textures.Pixels(sprite));
            Textures.WriteObject(xnb, w, icon.Width, icon.Height, Textures.Pixels(icon));
        }

        /// <summary>
        /// Int, Float and Text all follow one pattern: the reader tag through xnb.Object, then the
        /// raw value through the same BinaryWriter. An int or float takes four bytes, and
        /// BinaryWriter prefixes a string with its length.
        /// </summary>
        static void Int(Xnb xnb, BinaryWriter w, int value)
        {
            xnb.Object(w, Xnb.Int32Reader);
            w.Write(value);
        }

        static void Float(Xnb xnb, BinaryWriter w, float value)
        {
            xnb.Object(w, Xnb.SingleReader);
            w.Write(value);
        }

        static void Text(Xnb xnb, BinaryWriter w, string value)
        {
            xnb.Object(w, Xnb.StringReader);
            w.Write(value);
        }

        class Creep
        {
            /// <summary>
            /// Colour is a params array, so each table row ends with its three colour numbers
            /// written inline.
            /// </summary>
            public Creep(string asset, string name, int attack, int attackInc, EnemyBasicBehavior behavior, float speed, float speedInc,
                         float health, float repelResist, float pullResist, int cost, float range, params int[] colour)
            {
                Asset = asset; Name = name; Attack = attack; AttackInc = attackInc; Behavior = behavior; Speed = speed;
                SpeedInc = speedInc; Health = health; RepelResist = repelResist; PullResist = pullResist; Cost = cost;
                Range = range; Colour = colour;
            }

            /// <summary>
            /// The fields hold a row exactly as given, and their int or float types match the Int
            /// or Float call WriteAll uses for each one.
            /// </summary>
            public string Asset, Name;
            public int Attack, AttackInc, Cost;
            public EnemyBasicBehavior Behavior;
            public float Speed, SpeedInc, Health, RepelResist, PullResist, Range;
            public int[] Colour;
        }

        class Tower
        {
            /// <summary>
            /// Tower mirrors Creep, with TouchAttack an int (0 or 1 in the table) and both
            /// behaviours kept as enums until WriteAll casts them.
            /// </summary>
            public Tower(string asset, string name, int attack, int attackInc, float attackDelay, int touchAttack, float range, float rangeInc,
                         float health, int cost, TowerAttackBehavior attacks, TowerDeathBehavior dies, params int[] colour)
            {
                Asset = asset; Name = name; Attack = attack; AttackInc = attackInc; AttackDelay = attackDelay; TouchAttack = touchAttack;
                Range = range; RangeInc = rangeInc; Health = health; Cost = cost; Attacks = attacks; Dies = dies; Colour = colour;
            }

            public string Asset, Name;
            public int Attack, AttackInc, TouchAttack, Cost;
            public float AttackDelay, Range, RangeInc, Health;
            public TowerAttackBehavior Attacks;
            public TowerDeathBehavior Dies;
            public int[] Colour;
        }
    }
}
