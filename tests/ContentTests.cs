/*
 * GraphicsHost runs a single Shun game on a dedicated background thread and lets tests hand that
 * thread work through Run, which queues a closure, blocks until it finishes and rethrows any
 * exception on the caller. The constructor creates the game there, runs one frame and waits until
 * Trunk reports at least half its content loaded, so GraphicsDevice and Content can be used as
 * soon as xUnit has built the fixture. GraphicsCollection makes xUnit share one host across the
 * collection with parallel runs off. ContentTests loads textures, fonts, effects, models and unit
 * data through that host and checks their shape. For effects it renders into a 64x64 render target
 * and reads back alpha or colour at chosen pixels.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using TowerCore;
using TowerCore.Runtime;
using Xunit;

namespace TowerVersus.Tests
{
    /// <summary>
    /// The game (Shun), its window and GraphicsDevice, for tests that load content (from Content/ beside the
    /// tests, which the build fills with the placeholder content) or play a match. MonoGame does its GL work on the thread that
    /// started it, so every call runs on one thread of the host's own, and there is one host: test
    /// classes that need it join the collection GraphicsHost.Collection.
    /// </summary>
    public sealed class GraphicsHost : IDisposable
    {
        /// <summary>
        /// xUnit pairs CollectionDefinition and Collection attributes by this string, so both sides
        /// use the constant.
        /// </summary>
        public const string Collection = "Graphics";

        /// <summary>
        /// GetConsumingEnumerable blocks while this is empty and ends only after CompleteAdding in
        /// Dispose, which is what lets the host thread's loop finish.
        /// </summary>
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        /// <summary>
        /// Assigned by the constructor's first Run, which blocks, so it is set before the
        /// constructor returns.
        /// </summary>
        private Game game;

        public GraphicsHost()
        {
            // Actions run one at a time in the order they were queued, so calls from different
            // tests never overlap on the GL thread; Run wraps each one in a try/catch, so a
            // failing call does not end this loop.
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            // A background thread does not keep the test process alive if Dispose is never
            // reached.
            thread.IsBackground = true;
            thread.Start();
            Run(() =>
            {
                //The game itself: MonoGame keeps one game to a process, and matches need Shun
                game = new Shun();
                game.RunOneFrame();
                // No timeout: if LoadPercent never reaches 50 the constructor, and every test in
                // the collection, waits forever; WaitGraphics is polled in 10 ms steps.
                while (Trunk.Inst.LoadPercent < 50)
                {
                    Trunk.Inst.WaitGraphics(10);
                }
                // The value only satisfies Func<T> and is thrown away.
                return 0;
            });
        }

        /// <summary>
        /// The tests read this and Content only inside Run closures, so the device is touched on
        /// the host thread.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get { return game.GraphicsDevice; }
        }

        public ContentManager Content
        {
            get { return game.Content; }
        }

        /// <summary>
        /// Calling Run from inside another Run closure would deadlock: the new action queues behind
        /// the one still running, which is waiting for it. result and error are written on the host
        /// thread and read here only after done is set.
        /// </summary>
        public T Run<T>(Func<T> call)
        {
            T result = default(T);
            Exception error = null;
            // The event is disposed only after Wait returns, by which point the action has already
            // called Set.
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        result = call();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                // ExceptionDispatchInfo keeps the original stack trace, so a failed assertion
                // inside the closure reports where it failed on the host thread.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        public void Dispose()
        {
            // The game is disposed on the thread that created it, before the queue is closed.
            Run(() =>
            {
                game.Dispose();
                return 0;
            });
            // Ends the host thread's loop; after this, BlockingCollection.Add throws, so no Run
            // can follow.
            work.CompleteAdding();
        }
    }

    //Not beside the timer tests: they clear the one TimerManager that matches run on
    [CollectionDefinition(GraphicsHost.Collection, DisableParallelization = true)]
    public class GraphicsCollection : ICollectionFixture<GraphicsHost>
    {
    }

    /// <summary>Every kind of asset the game loads, loaded by MonoGame from the placeholder content.</summary>
    [Collection(GraphicsHost.Collection)]
    public class ContentTests
    {
        private readonly GraphicsHost host;

        public ContentTests(GraphicsHost host)
        {
            this.host = host;
        }

        [Fact]
        public void TextureLoadsWithItsShape()
        {
            // The pixel read happens inside the closure; only the copied Color array leaves the
            // host thread.
            Color[] pixels = host.Run(() =>
            {
                Texture2D disc = host.Content.Load<Texture2D>("PlaceCircle");
                Color[] data = new Color[disc.Width * disc.Height];
                disc.GetData(data);
                return data;
            });
            // Pixels are stored row by row, so index y * 64 + x; 32 * 64 + 32 = 2080 is the centre
            // of the 64x64 disc, which must be opaque, while index 0, the top-left corner, must be
            // transparent.
            Assert.Equal(64 * 64, pixels.Length);
            Assert.Equal(255, pixels[32 * 64 + 32].A);
            Assert.Equal(0, pixels[0].A);
        }

        [Fact]
        public void FontsMeasureText()
        {
            // Each font is loaded and measured in its own Run call.
            Vector2 size = host.Run(() => host.Content.Load<SpriteFont>("Kremlin").MeasureString("START"));
            Vector2 hud = host.Run(() => host.Content.Load<SpriteFont>("HUDFont").MeasureString("0:00"));
            Vector2 led = host.Run(() => host.Content.Load<SpriteFont>("LEDfontNumbers").MeasureString("0:00"));
            // "START" in Kremlin must measure between 96 and 240 pixels wide and between 48 and 64
            // high.
            Assert.InRange(size.X, 48 * 2, 48 * 5);
            Assert.InRange(size.Y, 48, 64);
            // The same "0:00" string must come out wider in the LED font than in the HUD font, and
            // the HUD width must be positive.
            Assert.True(led.X > hud.X && hud.X > 0);
        }

        [Fact]
        public void EffectsDoWhatTheirTechniquesSay()
        {
            // Everything here creates or reads GL resources, so the whole test body runs in one
            // closure on the host thread.
            host.Run(() =>
            {
                GraphicsDevice device = host.GraphicsDevice;
                Effect alpha = host.Content.Load<Effect>("AlphaBlend");
                Effect sprite = host.Content.Load<Effect>("SpriteEffect");
                Texture2D circle = host.Content.Load<Texture2D>("PlaceCircle");
                Texture2D white = host.Content.Load<Texture2D>("Pixel");
                SpriteBatch batch = new SpriteBatch(device);

                // RenderSwipe shows a quarter of the circle, clockwise from the top.
                alpha.CurrentTechnique = alpha.Techniques["RenderSwipe"];
                // The mask texture goes into AlphaTexture while the circle itself is drawn as the
                // sprite.
                alpha.Parameters["AlphaTexture"].SetValue(host.Content.Load<Texture2D>("PlaceCircleMask"));
                alpha.Parameters["normalizedTime"].SetValue(0.25f);
                Color[] swipe = Render(device, () =>
                {
                    // BlendState.Opaque writes the shader's output alpha straight into the target,
                    // so the asserts read the effect's own alpha rather than a blend with the
                    // transparent clear.
                    batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, alpha);
                    batch.Draw(circle, new Rectangle(0, 0, 64, 64), Color.White);
                    batch.End();
                });
                // With index y * 64 + x, (48, 16) lies in the upper-right quarter and must be
                // opaque at normalizedTime 0.25, while (16, 48) in the lower-left must stay at the
                // cleared alpha 0.
                Assert.Equal(255, swipe[16 * 64 + 48].A);
                Assert.Equal(0, swipe[48 * 64 + 16].A);

                // AlphaMapVS: the ground is solid; the snow layer clears where the alpha map says melted.
                alpha.CurrentTechnique = alpha.Techniques["AlphaMapVS"];
                // Identity World and ViewProj leave DrawQuad's corners at -1..1 in clip space, so
                // the quad covers the whole 64x64 target.
                alpha.Parameters["World"].SetValue(Matrix.Identity);
                alpha.Parameters["ViewProj"].SetValue(Matrix.Identity);
                // The same white texture fills all three slots, so between the two renders only
                // HeightMap changes.
                alpha.Parameters["Texture"].SetValue(white);
                alpha.Parameters["LightTexture"].SetValue(white);
                alpha.Parameters["AlphaTexture"].SetValue(white);
                alpha.Parameters["HeightMap"].SetValue(false);
                // Each Render call makes a fresh target cleared to transparent, so the two results
                // are independent.
                Color[] ground = Render(device, () => DrawQuad(device, alpha));
                alpha.Parameters["HeightMap"].SetValue(true);
                Color[] snow = Render(device, () => DrawQuad(device, alpha));
                // The centre pixel is opaque with HeightMap false and fully transparent with it
                // true.
                Assert.Equal(255, ground[32 * 64 + 32].A);
                Assert.Equal(0, snow[32 * 64 + 32].A);

                // SpriteBatch (SpriteEffect) draws its texture through MatrixTransform.
                sprite.CurrentTechnique = sprite.Techniques["SpriteBatch"];
                sprite.Parameters["MatrixTransform"].SetValue(Matrix.Identity);
                sprite.Parameters["Texture"].SetValue(white);
                Color[] quad = Render(device, () => DrawQuad(device, sprite));
                // White texture times white vertex colour gives exact Color.White at the centre.
                Assert.Equal(Color.White, quad[32 * 64 + 32]);
                return 0;
            });
        }

        /// <summary>
        /// Binds a new 64x64 target, clears it to Transparent so any non-zero alpha afterwards came
        /// from draw, runs draw, then unbinds and copies the pixels out before the using block
        /// disposes the target.
        /// </summary>
        private static Color[] Render(GraphicsDevice device, Action draw)
        {
            using (RenderTarget2D target = new RenderTarget2D(device, 64, 64))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                draw();
                // Rendering returns to the back buffer before the target's data is read.
                device.SetRenderTarget(null);
                Color[] pixels = new Color[64 * 64];
                target.GetData(pixels);
                return pixels;
            }
        }

        private static void DrawQuad(GraphicsDevice device, Effect effect)
        {
            // Four corners in triangle-strip order make two triangles covering clip space, with
            // texture coordinates running from (0,0) at the top-left to (1,1) at the bottom-right.
            VertexPositionColorTexture[] quad =
            {
                new VertexPositionColorTexture(new Vector3(-1, 1, 0), Color.White, new Vector2(0, 0)),
                new VertexPositionColorTexture(new Vector3(1, 1, 0), Color.White, new Vector2(1, 0)),
                new VertexPositionColorTexture(new Vector3(-1, -1, 0), Color.White, new Vector2(0, 1)),
                new VertexPositionColorTexture(new Vector3(1, -1, 0), Color.White, new Vector2(1, 1)),
            };
            device.BlendState = BlendState.Opaque;
            // CullNone keeps both strip triangles whatever their winding, and Opaque keeps the
            // effect's alpha unblended, as in the swipe draw.
            device.RasterizerState = RasterizerState.CullNone;
            // Only the first pass of the current technique is applied.
            effect.CurrentTechnique.Passes[0].Apply();
            // A strip of 4 vertices draws 4 - 2 = 2 triangles.
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, quad, 0, 2);
        }

        [Fact]
        public void AnimatedModelCarriesEveryClipAndKeyframesMoveItsBones()
        {
            // The models load on the host thread; the checks on their Tag and the animation player
            // below run on the test thread.
            Model pig = host.Run(() => host.Content.Load<Model>("Models/Creeps/PigGrunt"));
            Model airPig = host.Run(() => host.Content.Load<Model>("Models/Creeps/AirPig"));
            Model vark = host.Run(() => host.Content.Load<Model>("Models/Creeps/Vark"));
            Assert.IsType<SkinnedEffect>(pig.Meshes[0].Effects[0]);
            // Assert.Equal compares sequences in order, so the clip names must come back in
            // exactly this key order.
            Assert.Equal(new[] { "pig_grunt_run", "pig_grunt_idle", "pig_grunt_death" }, ((SkinningData)pig.Tag).AnimationClips.Keys);
            Assert.Equal(new[] { "AirPig_Rig", "AirPig_Death" }, ((SkinningData)airPig.Tag).AnimationClips.Keys);
            Assert.Equal(new[] { "ardvark_digging", "vark_dying" }, ((SkinningData)vark.Tag).AnimationClips.Keys);

            SkinningData data = (SkinningData)pig.Tag;
            Assert.True(data.Limits.Max.X > data.Limits.Min.X);
            AnimationPlayer player = new AnimationPlayer(data);
            player.StartClip(data.AnimationClips["pig_grunt_death"]);
            // Advances the death clip 0.9 s with an identity root transform before the skin
            // transforms are read.
            player.Update(TimeSpan.FromSeconds(0.9), true, Matrix.Identity);
            // A point at (0, 0.5, -0.6) is carried through skin transform 2; its Y must end below
            // 0.4.
            Vector3 head = Vector3.Transform(new Vector3(0, 0.5f, -0.6f), player.GetSkinTransforms()[2]);
            Assert.True(head.Y < 0.4f, "the dying pig's head has fallen");
        }

        [Fact]
        public void StaticModelCarriesItsBoundsAndParts()
        {
            Model laser = host.Run(() => host.Content.Load<Model>("Models/Towers/Laser"));
            Model wall = host.Run(() => host.Content.Load<Model>("Models/Towers/Wall"));
            // Part index 2 of the first mesh must exist and carry a BasicEffect.
            Assert.IsType<BasicEffect>(laser.Meshes[0].MeshParts[2].Effect);
            // A static model's Tag holds a BoundingBox, where the animated models above hold
            // SkinningData.
            BoundingBox bounds = (BoundingBox)wall.Tag;
            Assert.True(bounds.Max.X - bounds.Min.X > bounds.Max.Z - bounds.Min.Z, "a wall runs along X");
        }

        [Fact]
        public void UnitDataLoadsThroughTheRuntimeReaders()
        {
            // ToArray runs the lazy Select inside the closure, so every Content.Load happens on
            // the host thread; returning the bare query would run the loads on the test thread.
            EnemyBasis[] creeps = host.Run(() => new[] { "Creep", "Creeper", "Creepest", "Spy" }
                                                 .Select(n => host.Content.Load<EnemyBasis>(n)).ToArray());
            TowerBasis[] towers = host.Run(() => new[] { "Tower", "TowerSpread", "TowerSpeaker", "TowerLaser" }
                                                 .Select(n => host.Content.Load<TowerBasis>(n)).ToArray());
            // Names come back in the order the assets were listed, not the order of the asset
            // names.
            Assert.Equal(new[] { "Grunt", "Jetpig", "Boar", "Spy" }, creeps.Select(c => c.Name));
            Assert.Equal(new[] { "Wall", "Rockets", "Repel", "Laser" }, towers.Select(t => t.Name));
            Assert.All(creeps, c => Assert.Equal(1f, c.Radius));
            Assert.All(towers, t => Assert.Equal(1f, t.Radius));
            // Index 3 is the unit loaded from Spy.
            Assert.Equal(EnemyBasicBehavior.Swarm, creeps[3].BasicBehavior);
            Assert.Equal(new[] { TowerAttackBehavior.Wall, TowerAttackBehavior.Spread, TowerAttackBehavior.Repel, TowerAttackBehavior.Beam },
                         towers.Select(t => t.AttackBehavior));
            // Index 1 is the unit loaded from TowerSpread, named "Rockets".
            Assert.Equal(TowerDeathBehavior.SelfDestruct, towers[1].DeathBehavior);
        }

        [Fact]
        public void SoundManagerPlaysEveryCue()
        {
            // Built on the test thread, outside the host.
            SoundManager sounds = new SoundManager();
            // Both categories are set to 1.35 before any cue plays.
            sounds.AudioEngine.GetCategory("Music").SetVolume(1.35f);
            sounds.AudioEngine.GetCategory("Sfx").SetVolume(1.35f);
            sounds.GetCue("Gameplay").Play();
            sounds.PlayCue("Explosion", 0.25f, 0);
            foreach (string cue in new[] { "BigExplosion", "DigitFlip", "GunBurst", "launchAlarm", "rocketLaunch", "siren" })
            {
                sounds.PlayCue(cue);
            }
            sounds.AudioEngine.Update();
            // An unknown cue name surfaces as an ArgumentException from GetCue.
            Assert.Throws<ArgumentException>(() => sounds.GetCue("NoSuchCue"));
        }
    }
}
