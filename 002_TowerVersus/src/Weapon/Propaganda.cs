/*
 * Grows a ring from a tower's position out to the tower's range over half a second, pushing each
 * living creep it touches once, straight away from the centre. Each Update advances the radius,
 * queries the enemy quad tree around the ring and resizes the draw instruction registered in the
 * constructor. After the wave time it removes that instruction and drops itself from the main
 * component's propaganda list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using TowerVersus.DrawThread;

namespace TowerVersus
{
    /// <summary>
    /// The repel tower's speaker blast: a ring that spreads from the tower to the end of its range
    /// and pushes every creep it reaches away from the tower.
    /// </summary>
    public class Propaganda
    {
        private const float waveTime = 0.5f;
        private const float pushForce = 8f;

        private readonly Vector2 center;
        private readonly float range;
        private readonly List<Enemy> reached;
        private float time;
        private float radius;
        private DrawInstruction toDraw;

        public Propaganda(Tower src)
        {
            center = src.Position;
            range = src.Template.Range;
            reached = new List<Enemy>(20);

            toDraw = new DrawInstruction(0, DrawType.Propaganda, center, 0f, Color.White);
            toDraw.drawPosition = new Vector3(center.X, 0.01f, center.Y);
            toDraw.scale = 0f;
            toDraw.index = Trunk.Inst.MGC.drawEngine.AddInstruction(toDraw);
        }

        public void Update(GameTime gameTime)
        {
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // At 0.25 s the ring covers half the range; the clamp holds it at the full range on
            // the last frame.
            radius = range * MathHelper.Clamp(time / waveTime, 0f, 1f);

            AABB box = new AABB(center, 2f * radius + 4f * Enemy.basicSize, 2f * radius + 4f * Enemy.basicSize);
            Trunk.Inst.MGC.EnemyQuadTree.QueryAABB(Reach, ref box);

            toDraw.scale = radius;
            Trunk.Inst.MGC.drawEngine.AddChangeInstruction(toDraw);
            if (time >= waveTime)
            {
                Trunk.Inst.MGC.drawEngine.RemoveInstruction(toDraw.index);
                Trunk.Inst.MGC.PropList.Remove(this);
            }
        }

        private bool Reach(Element<Enemy> element)
        {
            Enemy e = element.Value;
            // The reached list keeps a creep from being pushed again on later frames while the
            // ring still covers it.
            if (e.Alive && !reached.Contains(e)
                && Vector2.Distance(e.Position, center) <= radius + Enemy.basicSize * e.Template.Radius)
            {
                reached.Add(e);
                Vector2 away = e.Position - center;
                // A creep exactly at the centre has no direction, so it is pushed along +X rather
                // than normalizing a zero vector.
                e.Push((away == Vector2.Zero ? Vector2.UnitX : Vector2.Normalize(away)) * pushForce);
            }
            return true;
        }
    }
}
