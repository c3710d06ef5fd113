// Stand-in for Farseer Physics 3 (see World.cs): the shapes BodyFactory gives fixtures, circles and
// boxes, placed at their body's Position and turned by its Rotation.
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Collision.Shapes
{
    public abstract class Shape
    {
        internal abstract float Area { get; }

        // Radius of a circle about the body's position that holds the whole shape.
        internal abstract float BoundingRadius { get; }

        /// <summary>
        /// Where the segment p1-p2 enters the shape, as a fraction of its length, with the outward
        /// normal there. A segment that starts inside does not enter.
        /// </summary>
        internal abstract bool RayCast(Body body, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal);
    }

    public class CircleShape : Shape
    {
        internal readonly float Radius;

        internal CircleShape(float radius)
        {
            Radius = radius;
        }

        internal override float Area
        {
            get { return MathHelper.Pi * Radius * Radius; }
        }

        internal override float BoundingRadius
        {
            get { return Radius; }
        }

        internal override bool RayCast(Body body, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal)
        {
            fraction = 0f;
            normal = Vector2.Zero;
            Vector2 d = p2 - p1;
            Vector2 f = p1 - body.Position;
            float a = Vector2.Dot(d, d);
            float b = Vector2.Dot(f, d);
            float c = Vector2.Dot(f, f) - Radius * Radius;
            float discriminant = b * b - a * c;
            if (c < 0f || a == 0f || discriminant < 0f)
            {
                return false;
            }
            fraction = (-b - (float)Math.Sqrt(discriminant)) / a;
            if (fraction < 0f || fraction > 1f)
            {
                return false;
            }
            normal = Vector2.Normalize(f + fraction * d);
            return true;
        }
    }

    /// <summary>
    /// A width by height box centred on the body, its width along the body's turned x axis.
    /// </summary>
    internal class BoxShape : Shape
    {
        internal readonly Vector2 HalfSize;

        internal BoxShape(float width, float height)
        {
            HalfSize = new Vector2(width, height) / 2f;
        }

        internal override float Area
        {
            get { return 4f * HalfSize.X * HalfSize.Y; }
        }

        internal override float BoundingRadius
        {
            get { return HalfSize.Length(); }
        }

        internal static Vector2 AxisX(Body body)
        {
            return new Vector2((float)Math.Cos(body.Rotation), (float)Math.Sin(body.Rotation));
        }

        internal static Vector2 AxisY(Body body)
        {
            return new Vector2(-(float)Math.Sin(body.Rotation), (float)Math.Cos(body.Rotation));
        }

        internal override bool RayCast(Body body, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal)
        {
            Vector2 axisX = AxisX(body), axisY = AxisY(body);
            Vector2 start = new Vector2(Vector2.Dot(p1 - body.Position, axisX), Vector2.Dot(p1 - body.Position, axisY));
            Vector2 d = new Vector2(Vector2.Dot(p2 - p1, axisX), Vector2.Dot(p2 - p1, axisY));

            // Slabs: the ray is inside the box between the latest entry and the earliest exit.
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            Vector2 localNormal = Vector2.Zero;
            float[] s = { start.X, start.Y }, dir = { d.X, d.Y }, half = { HalfSize.X, HalfSize.Y };
            for (int k = 0; k < 2; k++)
            {
                if (dir[k] == 0f)
                {
                    if (Math.Abs(s[k]) > half[k])
                    {
                        exit = float.NegativeInfinity;
                    }
                    continue;
                }
                float t1 = (-half[k] - s[k]) / dir[k];
                float t2 = (half[k] - s[k]) / dir[k];
                if (Math.Min(t1, t2) > enter)
                {
                    enter = Math.Min(t1, t2);
                    localNormal = k == 0 ? new Vector2(-Math.Sign(dir[k]), 0f) : new Vector2(0f, -Math.Sign(dir[k]));
                }
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            fraction = enter;
            normal = localNormal.X * axisX + localNormal.Y * axisY;
            return enter <= exit && enter >= 0f && enter <= 1f;
        }
    }
}
