/*
 * Describes a tower relative to a vertical starting line: its absolute X distance from the line, a
 * squared length used to compare towers, and a three-point outline from the line at StartVert,
 * through the tower, to the line at EndVert.
 */
using System;
using Microsoft.Xna.Framework;

namespace TowerVersus.AI
{
    public class TowerMetadata
    {
        public TowerBase Tower { get; set; }
        public Vector2 Position;
        public Vector2[] verts;
        public float LengthSq;

        private float _startVert;
        public float StartVert { get { return _startVert; } set { _startVert = value; verts[0].Y = _startVert; } }

        private float _endVert;
        public float EndVert { get { return _endVert; } set { _endVert = value; verts[2].Y = _endVert; } }

        public TowerMetadata(TowerBase t, float startingLine)
        {
            Tower = t;
            Position = t.Position;
            Position.X -= startingLine;
            Position.X = Math.Abs(Position.X);
            // Only X is halved: a tower at (7, 3) with the line at X = 3 gives Position (4, 3) and
            // LengthSq 2² + 3² = 13.
            LengthSq = new Vector2(Position.X / 2, Position.Y).LengthSquared();
            verts = new Vector2[3];
            verts[0] = new Vector2(startingLine, 1);
            verts[1] = Tower.Position;
            verts[2] = new Vector2(startingLine, -1);
            StartVert = 1;
            EndVert = -1;
        }

        public bool SameHeight(TowerMetadata t)
        {
            return Position.Y.Equals(t.Position.Y);
        }

        public float GetPivot(TowerMetadata t)
        {
            // Divides by the Y difference, so two towers at the same height give an infinite or
            // NaN result; SameHeight tests for that case.
            return (t.LengthSq - LengthSq) / 2 / (t.Position.Y - Position.Y);
        }
    }
}
