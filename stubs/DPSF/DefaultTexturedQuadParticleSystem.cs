// Stand-in for DPSF's textured-quad particle system (Dynamic Particle System Framework, not served by
// any registry). A particle is born at the emitter's position with values picked from
// InitialProperties (or by the system's own ParticleInitializationFunction); each update it ages,
// moves by its velocity and acceleration, and its colour and size go from start to end by age; past
// its lifetime it dies. Draw renders the living particles as textured quads facing the screen,
// tinted by their colour, farthest from the camera first.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DPSF.ParticleSystems
{
    public abstract class DefaultTexturedQuadParticleSystem : IDPSFParticleSystem
    {
        //Held while particles are added, updated or drawn: emitters add them from other threads
        protected readonly object ParticleLock = new object();
        private readonly Random random = new Random();

        //the first activeCount particles are alive, the rest wait to be born again
        private DefaultTexturedQuadParticle[] particles;
        private int activeCount;
        private float[] sortKeys;
        private VertexPositionColorTexture[] vertices;
        private short[] indices;

        private GraphicsDevice graphicsDevice;
        private BasicEffect effect;
        private Matrix world = Matrix.Identity, view = Matrix.Identity, projection = Matrix.Identity;
        private Vector3 cameraPosition;

        //The stand-in needs nothing from the game
        protected DefaultTexturedQuadParticleSystem(Game cGame)
        {
            Emitter = new ParticleEmitter();
            InitialProperties = new ParticleInitialProperties();
            ParticleInitializationFunction = InitializeParticleUsingInitialProperties;
            BlendState = BlendState.NonPremultiplied;
        }

        public ParticleEmitter Emitter { get; private set; }
        public ParticleInitialProperties InitialProperties { get; private set; }
        //Sets up each particle that is born
        public Action<DefaultTexturedQuadParticle> ParticleInitializationFunction { get; set; }
        public Texture2D Texture { get; private set; }
        //How particles blend with what is behind them: NonPremultiplied (alpha) or Additive (glow)
        public BlendState BlendState { get; set; }

        public virtual void UseInitializeParticleUsingInitialPropertiesFunction()
        {
            ParticleInitializationFunction = InitializeParticleUsingInitialProperties;
        }

        //Loads the texture and makes room for maxParticles living particles (at most 16383, the
        //quads are indexed with shorts)
        protected void InitializeTexturedQuadParticleSystem(GraphicsDevice cGraphicsDevice, ContentManager cContentManager,
            int maxParticles, string textureAssetName)
        {
            lock (ParticleLock)
            {
                graphicsDevice = cGraphicsDevice;
                Texture = cContentManager.Load<Texture2D>(textureAssetName);
                particles = new DefaultTexturedQuadParticle[maxParticles];
                sortKeys = new float[maxParticles];
                vertices = new VertexPositionColorTexture[maxParticles * 4];
                indices = new short[maxParticles * 6];
                activeCount = 0;
                for (int i = 0; i < maxParticles; i++)
                {
                    particles[i] = new DefaultTexturedQuadParticle();
                    vertices[i * 4].TextureCoordinate = new Vector2(0, 0);
                    vertices[i * 4 + 1].TextureCoordinate = new Vector2(1, 0);
                    vertices[i * 4 + 2].TextureCoordinate = new Vector2(1, 1);
                    vertices[i * 4 + 3].TextureCoordinate = new Vector2(0, 1);
                    indices[i * 6] = (short)(i * 4);
                    indices[i * 6 + 1] = (short)(i * 4 + 1);
                    indices[i * 6 + 2] = (short)(i * 4 + 2);
                    indices[i * 6 + 3] = (short)(i * 4);
                    indices[i * 6 + 4] = (short)(i * 4 + 2);
                    indices[i * 6 + 5] = (short)(i * 4 + 3);
                }
            }
        }

        //Born at the emitter; every other value picked at random between its min and max
        public void InitializeParticleUsingInitialProperties(DefaultTexturedQuadParticle particle)
        {
            ParticleInitialProperties props = InitialProperties;
            particle.ElapsedTime = 0f;
            particle.Lifetime = MathHelper.Lerp(props.LifetimeMin, props.LifetimeMax, NextFloat());
            particle.Position = Emitter.Position;
            particle.Velocity = RandomBetween(props.VelocityMin, props.VelocityMax);
            particle.Acceleration = RandomBetween(props.AccelerationMin, props.AccelerationMax);
            particle.StartSize = particle.Size = MathHelper.Lerp(props.StartSizeMin, props.StartSizeMax, NextFloat());
            particle.EndSize = MathHelper.Lerp(props.EndSizeMin, props.EndSizeMax, NextFloat());
            particle.StartColor = particle.Color = RandomBetween(props.StartColorMin, props.StartColorMax);
            particle.EndColor = RandomBetween(props.EndColorMin, props.EndColorMax);
        }

        //A new living particle, or null when the system is full
        protected DefaultTexturedQuadParticle AddParticle()
        {
            lock (ParticleLock)
            {
                if (particles == null || activeCount == particles.Length)
                {
                    return null;
                }
                DefaultTexturedQuadParticle particle = particles[activeCount];
                ParticleInitializationFunction(particle);
                activeCount++;
                return particle;
            }
        }

        public void SetWorldViewProjectionMatrices(Matrix world, Matrix view, Matrix projection)
        {
            lock (ParticleLock)
            {
                this.world = world;
                this.view = view;
                this.projection = projection;
            }
        }

        public void SetCameraPosition(Vector3 cameraPosition)
        {
            lock (ParticleLock)
            {
                this.cameraPosition = cameraPosition;
            }
        }

        public void Update(float elapsedSeconds)
        {
            if (elapsedSeconds <= 0f)
            {
                return;
            }
            lock (ParticleLock)
            {
                int i = 0;
                while (i < activeCount)
                {
                    DefaultTexturedQuadParticle particle = particles[i];
                    particle.ElapsedTime += elapsedSeconds;
                    if (particle.ElapsedTime >= particle.Lifetime)
                    {
                        //dead: swap it behind the living ones
                        activeCount--;
                        particles[i] = particles[activeCount];
                        particles[activeCount] = particle;
                        continue;
                    }
                    particle.Velocity += particle.Acceleration * elapsedSeconds;
                    particle.Position += particle.Velocity * elapsedSeconds;
                    float age = particle.ElapsedTime / particle.Lifetime;
                    particle.Color = Color.Lerp(particle.StartColor, particle.EndColor, age);
                    particle.Size = MathHelper.Lerp(particle.StartSize, particle.EndSize, age);
                    i++;
                }
            }
        }

        public void Draw()
        {
            lock (ParticleLock)
            {
                if (activeCount == 0)
                {
                    return;
                }
                if (effect == null)
                {
                    effect = new BasicEffect(graphicsDevice);
                    effect.TextureEnabled = true;
                    effect.VertexColorEnabled = true;
                }

                //farthest first, so that nearer particles blend over farther ones
                for (int i = 0; i < activeCount; i++)
                {
                    sortKeys[i] = -Vector3.DistanceSquared(particles[i].Position, cameraPosition);
                }
                Array.Sort(sortKeys, particles, 0, activeCount);

                //the screen's right and up in the world, from the view matrix
                Vector3 right = new Vector3(view.M11, view.M21, view.M31);
                Vector3 up = new Vector3(view.M12, view.M22, view.M32);
                for (int i = 0; i < activeCount; i++)
                {
                    DefaultTexturedQuadParticle particle = particles[i];
                    Vector3 r = right * (particle.Size / 2f);
                    Vector3 u = up * (particle.Size / 2f);
                    int v = i * 4;
                    vertices[v].Position = particle.Position - r + u;
                    vertices[v + 1].Position = particle.Position + r + u;
                    vertices[v + 2].Position = particle.Position + r - u;
                    vertices[v + 3].Position = particle.Position - r - u;
                    vertices[v].Color = vertices[v + 1].Color = vertices[v + 2].Color = vertices[v + 3].Color = particle.Color;
                }

                BlendState oldBlend = graphicsDevice.BlendState;
                DepthStencilState oldDepth = graphicsDevice.DepthStencilState;
                RasterizerState oldRasterizer = graphicsDevice.RasterizerState;
                graphicsDevice.BlendState = BlendState;
                graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                graphicsDevice.RasterizerState = RasterizerState.CullNone;

                effect.World = world;
                effect.View = view;
                effect.Projection = projection;
                effect.Texture = Texture;
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, activeCount * 4,
                        indices, 0, activeCount * 2);
                }

                graphicsDevice.BlendState = oldBlend;
                graphicsDevice.DepthStencilState = oldDepth;
                graphicsDevice.RasterizerState = oldRasterizer;
            }
        }

        private float NextFloat()
        {
            return (float)random.NextDouble();
        }

        private Vector3 RandomBetween(Vector3 min, Vector3 max)
        {
            return new Vector3(MathHelper.Lerp(min.X, max.X, NextFloat()),
                               MathHelper.Lerp(min.Y, max.Y, NextFloat()),
                               MathHelper.Lerp(min.Z, max.Z, NextFloat()));
        }

        private Color RandomBetween(Color min, Color max)
        {
            return new Color((int)MathHelper.Lerp(min.R, max.R, NextFloat()),
                             (int)MathHelper.Lerp(min.G, max.G, NextFloat()),
                             (int)MathHelper.Lerp(min.B, max.B, NextFloat()),
                             (int)MathHelper.Lerp(min.A, max.A, NextFloat()));
        }
    }
}
