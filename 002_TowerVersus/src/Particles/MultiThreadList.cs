/*
 * Holds the game's particle emitters and particle systems, and lets callers request emitter
 * additions and removals without touching the live list. Requests go into two locked queues.
 * Update, run by the thread that owns the list, advances every emitter, updates the particle
 * systems under their own lock, then drains the add queue and after it the remove queue.
 * Registering, updating and drawing particle systems all take psManLock, so Draw on one thread and
 * Update or Add/RemoveParticleSystem on another never use the manager at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DPSF;

namespace TowerVersus.Particles
{
    public class MultiThreadList
    {

        private readonly Queue<BasicParticleEmitter> toAdd;
        private readonly Queue<BasicParticleEmitter> toRemove;
        private readonly Camera gameCamera;

        private object toAddLock;
        private object toRemoveLock;

        /// <summary>
        /// These flags mirror whether each queue is empty and are read and written only under that
        /// queue's lock, so callers can test them without dequeuing.
        /// </summary>
        private bool emptyAdd;
        private bool emptyRemove;

        private object psManLock;

        public List<BasicParticleEmitter> ParticleEmitters { get; set; }
        public ParticleSystemManager ParticleSystemsManager { get; set; }

        public MultiThreadList(Camera cam)
        {
            ParticleEmitters = new List<BasicParticleEmitter>(250);
            toAdd = new Queue<BasicParticleEmitter>(25);
            toAddLock = new object();
            toRemove = new Queue<BasicParticleEmitter>(25);
            toRemoveLock = new object();
            psManLock = new object();
            emptyAdd = true;
            emptyRemove = true;
            ParticleSystemsManager = new ParticleSystemManager();  // Create our Particle System Manager class
            gameCamera = cam;
        }

        public bool EmptyAdd
        {
            get
            {
                lock (toAddLock)
                {
                    return emptyAdd;
                }
            }
        }

        public bool EmptyRemove
        {
            get
            {
                lock (toRemoveLock)
                {
                    return emptyRemove;
                }
            }
        }


        public void AddParticleSystem(IDPSFParticleSystem ps){
            lock (psManLock)
            {
                ParticleSystemsManager.AddParticleSystem(ps);
            }
        }

        public void RemoveParticleSystem(IDPSFParticleSystem system)
        {
            lock (psManLock)
            {
                ParticleSystemsManager.RemoveParticleSystem(system);
            }
        }
        

        //preps emitters to be added later
        //primary thread only
        public void QueueAdd(BasicParticleEmitter nextPart)
        {
            lock(toAddLock){
                toAdd.Enqueue(nextPart);
                emptyAdd = false;
            }
        }

        /// <summary>
        /// Queue.Dequeue throws on an empty queue, so callers check EmptyAdd first, as Update does.
        /// </summary>
        public BasicParticleEmitter GetNextAdd(){
            BasicParticleEmitter toRet;
            lock(toAddLock)
            {
                toRet = toAdd.Dequeue();
                if (toAdd.Count == 0)
                {
                    emptyAdd = true;
                }
            }
            return toRet;
        }

        //preps emitters to be removed later
        //primary thread only
        public void QueueRemove(BasicParticleEmitter removePart)
        {
            lock (toRemoveLock)
            {
                toRemove.Enqueue(removePart);
                emptyRemove = false;
            }
        }


        public BasicParticleEmitter GetNextRemove()
        {
            BasicParticleEmitter toRet;
            lock (toRemoveLock)
            {
                toRet = toRemove.Dequeue();
                if (toRemove.Count == 0)
                {
                    emptyRemove = true;
                }
            }
            return toRet;
        }


        public void Update(float elapsedGameTime)
        {
            //Update all emitters
            foreach (BasicParticleEmitter emit in ParticleEmitters)
            {
                emit.Update(elapsedGameTime);
            }

            //Update particle systems
            lock (psManLock)
            {
                //to prevent streak on startup
                if (Trunk.Inst.G == null)
                {
                    // This early return also skips draining both queues, so queued requests wait
                    // until G is set.
                    return;
                }
                // Every system gets an identity world matrix, the shared view and projection, and
                // the camera eye before it updates, so all of them render from the same camera.
                ParticleSystemsManager.SetWorldViewProjectionMatricesForAllParticleSystems(Microsoft.Xna.Framework.Matrix.Identity, Trunk.Inst.View, Trunk.Inst.Projection);
                ParticleSystemsManager.SetCameraPositionForAllParticleSystems(gameCamera.Eye);
                ParticleSystemsManager.UpdateAllParticleSystems(elapsedGameTime);
            }

            //add all toAdds we have now
            while (!EmptyAdd)
            {
                // Adds run before removes, so an emitter queued for both in the same interval is
                // added and then removed in one Update.
                ParticleEmitters.Add(GetNextAdd());
            }

            //remove all toRemoves that we have now
            //so that later updates in toAdds can take its place
            while (!EmptyRemove)
            {
                BasicParticleEmitter temp = GetNextRemove();
                // Emitters not in the list are ignored. List.Remove drops only the first match, so
                // an emitter queued for adding twice keeps one copy.
                if (ParticleEmitters.Contains(temp))
                {
                    ParticleEmitters.Remove(temp);
                }
            }
        }


        public void Draw()
        {
            lock (psManLock)
            {
                ParticleSystemsManager.DrawAllParticleSystems();
            }
        }
    }
}
