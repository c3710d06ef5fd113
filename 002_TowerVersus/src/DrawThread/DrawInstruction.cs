/*
 * A value record describing one object to draw: position, motion, rotation, scale, health
 * fraction, tint and type data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace TowerVersus.DrawThread
{
    public struct DrawInstruction
    {
        public bool active;
        public int index;
        public Vector2 position;
        public Vector2 velocity;
        public Vector3 drawPosition;
        public float rotation;
        public float scale;
        public float healthPercent;
        public Color tint;
        public int typeIndex;
        public DrawType objectType;
        public int miscData;

        public Vector3 rootPosition;
        /// <summary>
        /// As a struct constructor, it must assign every field. Scale and healthPercent start at 1,
        /// the vectors at zero, and typeIndex and miscData at 0.
        /// </summary>
        public DrawInstruction(int i, DrawType _oType, Vector2 pos, float rot, Color tintColor)
        {
            this.active = true;
            this.index = i;
            this.objectType = _oType;
            this.position = pos;
            this.rotation = rot;
            this.scale = 1;
            this.healthPercent = 1;
            this.tint = tintColor;
            this.velocity = Vector2.Zero;
            this.typeIndex = 0;
            this.drawPosition = Vector3.Zero;
            this.miscData = 0;
            this.rootPosition = Vector3.Zero;
        }
    }
}
