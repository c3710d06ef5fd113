// Stand-in for DPSF (Dynamic Particle System Framework), which no package registry serves: the
// manager that holds a game's particle systems, hands them the camera, and updates and draws them all.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DPSF
{
    //What the manager needs of a particle system
    public interface IDPSFParticleSystem
    {
        void SetWorldViewProjectionMatrices(Matrix world, Matrix view, Matrix projection);
        void SetCameraPosition(Vector3 cameraPosition);
        void Update(float elapsedSeconds);
        void Draw();
    }

    public class ParticleSystemManager
    {
        private readonly List<IDPSFParticleSystem> particleSystems = new List<IDPSFParticleSystem>();

        public void AddParticleSystem(IDPSFParticleSystem particleSystem)
        {
            if (!particleSystems.Contains(particleSystem))
            {
                particleSystems.Add(particleSystem);
            }
        }

        public void RemoveParticleSystem(IDPSFParticleSystem particleSystem)
        {
            particleSystems.Remove(particleSystem);
        }

        public void SetWorldViewProjectionMatricesForAllParticleSystems(Matrix world, Matrix view, Matrix projection)
        {
            foreach (IDPSFParticleSystem particleSystem in particleSystems)
            {
                particleSystem.SetWorldViewProjectionMatrices(world, view, projection);
            }
        }

        public void SetCameraPositionForAllParticleSystems(Vector3 cameraPosition)
        {
            foreach (IDPSFParticleSystem particleSystem in particleSystems)
            {
                particleSystem.SetCameraPosition(cameraPosition);
            }
        }

        public void UpdateAllParticleSystems(float elapsedSeconds)
        {
            foreach (IDPSFParticleSystem particleSystem in particleSystems)
            {
                particleSystem.Update(elapsedSeconds);
            }
        }

        public void DrawAllParticleSystems()
        {
            foreach (IDPSFParticleSystem particleSystem in particleSystems)
            {
                particleSystem.Draw();
            }
        }
    }
}
