/*
 * Builds a fixed pool of disabled circular dynamic bodies in the shared physics world and hands
 * out their array indices through a queue of free slots. Call Initialize once after construction
 * to create every body and queue all indices. GetBody then takes the oldest free index and
 * RemoveBody puts one back, with both guarded by listLock. Callers reach the body itself through
 * bodyBuffer.
 */
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using FarseerPhysics.Factories;

namespace TowerVersus
{
    public class BodyRecycler
    {
        /// <summary>
        /// Default pool size used by the parameterless constructor.
        /// </summary>
        private static readonly int bufferSize = 500;
        public Body[] bodyBuffer;
        private object listLock;
        private readonly Queue<int> bodyPrepList;

        #region head
        public BodyRecycler()
            : this(bufferSize)
        {

        }

        public BodyRecycler(int bufSize)
        {
            bodyBuffer = new Body[bufSize];
            listLock = new object();
            bodyPrepList = new Queue<int>();
        }

        public void Initialize()
        {
            for (int i = 0; i < bodyBuffer.Length; i++)
            {
                CreateBody(i);
                bodyPrepList.Enqueue(i);
            }
        }
        #endregion

        public void CreateBody(int index)
        {
            Body body = BodyFactory.CreateCircle(Trunk.Inst.PhysWorld, Enemy.basicSize, 1f);
            body.BodyType = BodyType.Dynamic;
            body.FixtureList[0].CollisionGroup = (short)collisionGroups.Units;
            body.FixtureList[0].CollisionCategories = FarseerPhysics.Dynamics.Category.Cat2;
            body.FixtureList[0].CollidesWith = FarseerPhysics.Dynamics.Category.Cat15 | FarseerPhysics.Dynamics.Category.Cat16 | FarseerPhysics.Dynamics.Category.Cat17 | FarseerPhysics.Dynamics.Category.Cat18 | FarseerPhysics.Dynamics.Category.Cat19 | FarseerPhysics.Dynamics.Category.Cat20;
            body.FixedRotation = true;
            body.Position = new Vector2(0, -3f);
            // Bodies start disabled and parked at (0, -3), so pooled ones take no part in the
            // simulation until a caller enables them.
            body.Enabled = false;
            bodyBuffer[index] = body;
        }

        public int GetBody()
        {
            int rindex;
            lock (listLock)
            {
                // Queue.Dequeue throws InvalidOperationException once every index is handed out,
                // so callers must return indices with RemoveBody.
                rindex = bodyPrepList.Dequeue();
            }
            return rindex;
        }

        public void RemoveBody(int index)
        {
            lock (listLock)
            {
                // Only the index is requeued; the body keeps whatever state the caller left on it.
                bodyPrepList.Enqueue(index);
            }
        }

    }
}
