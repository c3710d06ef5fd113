/*
 * Match rules are checked by driving real matches on the host thread. StartMatch ends any running
 * match, turns input off and waits until Trunk reports the new one ready. A shared static clock
 * feeds Tick, so game times keep rising across every match in the class. Play steps frames in a
 * fixed order: timers, then CoreUpdate, then an optional Draw. Build, Walk and AssertClearOf place
 * towers directly, follow the targeting engine's path tiles as a creep would, and check that a
 * walked path keeps off the towers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TowerCore.Runtime;
using TowerVersus.AI;
using Xunit;

namespace TowerVersus.Tests
{
    /// <summary>
    /// The rules a match rests on, in matches that Shun starts (LoadMainGame) on the game's thread. Its
    /// players sit out (DisableInput): the tests act for them and step the match as the game's frames do.
    /// </summary>
    [Collection(GraphicsHost.Collection)]
    public class MatchTests
    {
        private readonly GraphicsHost host;
        /// <summary>
        /// Never reset, so a later match starts at whatever total the earlier tests reached; tests
        /// in the collection run one after another, so it is not shared concurrently.
        /// </summary>
        private static TimeSpan clock;

        public MatchTests(GraphicsHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Called only inside host.Run. The wait on GameReadyStatus has no timeout.
        /// </summary>
        static MainGameComponent StartMatch(GameMode mode, bool human = true)
        {
            // Only one match runs at a time; the previous one is exited before the next loads.
            if (Trunk.Inst.MGC != null)
            {
                Trunk.Inst.MGC.Exit();
            }
            // Both flags are set before LoadMainGame, so the new match starts with them.
            Trunk.Inst.G.Human = human;
            Trunk.Inst.G.DisableInput = true;
            Trunk.Inst.G.LoadMainGame(null, null, mode);
            while (!Trunk.Inst.GameReadyStatus)
            {
                Trunk.Inst.WaitGraphics(10);
            }
            return Trunk.Inst.MGC;
        }

        /// <summary>
        /// Builds a GameTime whose total is the advanced clock and whose elapsed is the step: at 10
        /// s, Tick(0.05f) gives total 10.05 s, elapsed 0.05 s. Tick(0f) gives the current total
        /// with zero elapsed.
        /// </summary>
        static GameTime Tick(float seconds)
        {
            clock += TimeSpan.FromSeconds(seconds);
            return new GameTime(clock, TimeSpan.FromSeconds(seconds));
        }

        // Frames of the match for so long: timers, update, and a draw when asked (it renders the
        // melted ground and ends the match on a win)
        static void Play(MainGameComponent mgc, float seconds, float frame, bool draw)
        {
            // The 0.0001 slack absorbs float drift when summing frame: Play(1f, 0.1f) runs frames
            // at s = 0, 0.1, ... 0.9, exactly 10, instead of an 11th when the sum lands just under
            // 1. Play(0.05f, 0.05f) runs one frame.
            for (float s = 0f; s < seconds - 0.0001f; s += frame)
            {
                GameTime t = Tick(frame);
                // Timers fire before the match update of the same frame.
                TimerManager.Instance.Update(t);
                mgc.CoreUpdate(t);
                if (draw)
                {
                    mgc.Draw(t);
                }
            }
        }

        // As TowerPlayer.AttemptBuy puts a tower up
        static Tower Build(MainGameComponent mgc, int type, float x, float y)
        {
            // No money is spent and no placement check runs; the tower is added to Towers as it
            // stands.
            Tower t = new Tower(Trunk.Inst.G.TowerTypes[type], type, new Vector2(x, y));
            mgc.Towers.Add(t);
            return t;
        }

        // A creep following its path tiles as Enemy does, until it stands at the rocket
        static List<Vector2> Walk(TargetEngine engine, Vector2 p)
        {
            // Each step moves 0.005 along the current tile's direction, re-querying GetSpeedPath
            // only after leaving that tile; 1500 steps cap the walk at 7.5 units, and every
            // position is kept for AssertClearOf.
            List<Vector2> path = new List<Vector2> { p };
            AStarTile tile = engine.GetSpeedPath(p);
            for (int i = 0; i < 1500 && p.Length() > MainTower.basicSize; i++)
            {
                if (!tile.InTile(p))
                {
                    tile = engine.GetSpeedPath(p);
                }
                p += 0.005f * tile.GetDirection(p);
                path.Add(p);
            }
            // The walk must end within MainTower.basicSize of the origin.
            Assert.True(p.Length() <= MainTower.basicSize, "the creep reaches the rocket");
            return path;
        }

        static void AssertClearOf(List<Vector2> path, List<Tower> towers)
        {
            foreach (Vector2 p in path)
            {
                foreach (Tower t in towers)
                {
                    // Every walked point must stay at least half a tower's radius from each listed
                    // tower's centre.
                    Assert.True(Vector2.Distance(p, t.Position) >= t.Radius / 2f, "the path runs through a tower at " + p);
                }
            }
        }

        [Fact]
        public void TowerPlayerBuysWithItsMoneyOnMeltedGroundClearOfTowers()
        {
            host.Run(() =>
            {
                MainGameComponent mgc = StartMatch(GameMode.Normal);
                // With human true, the match has a TowerPlayer that the test drives.
                TowerPlayer player = (TowerPlayer)mgc.Players.Find(p => p is TowerPlayer);
                Assert.Equal(Player.towerInitialMoney, player.Money);
                // Drawing during this second renders the melted ground that CanPlace checks.
                Play(mgc, 1f, 0.1f, true);
                float cost = player.TrueCost;
                int towers = mgc.Towers.Count;

                // Moves the cursor, steps one 0.05 s frame, updates the player with zero elapsed
                // time so no money trickles in, then tries to buy.
                Func<float, float, bool> buyAt = (x, y) =>
                {
                    player.Position = new Vector2(x, y);
                    Play(mgc, 0.05f, 0.05f, false);
                    player.Update(new GameTime(clock, TimeSpan.Zero));
                    return player.AttemptBuy();
                };
                Assert.False(buyAt(0.8f, 0.4f), "towers cannot spawn on snow");
                Assert.False(buyAt(0f, 0f), "nor on the rocket");
                Assert.True(buyAt(0.3f, 0.1f));
                Assert.Equal(towers + 1, mgc.Towers.Count);
                // The bought tower costs TrueCost as read before the first purchase, compared to 3
                // decimals.
                Assert.Equal(Player.towerInitialMoney - cost, player.Money, 3);
                Tower bought = (Tower)mgc.Towers[towers];
                Assert.Same(player.CurBuildType, bought.Template);
                Assert.Equal(new Vector2(0.3f, 0.1f), bought.Position);
                Assert.False(buyAt(0.3f, 0.1f), "nor on a tower");

                // One short of the cost, so the next buy must fail on money alone.
                player.Money = cost - 1f;
                Assert.False(buyAt(-0.3f, 0.1f), "nor short of its cost");
                player.Update(Tick(5f));
                // Five seconds at masterMoneyTrickle with the 1.15 factor: cost - 1 + 5 *
                // masterMoneyTrickle * 1.15.
                Assert.Equal(cost - 1f + 5f * Player.masterMoneyTrickle * 1.15f, player.Money, 3);
                player.Update(Tick(60f));
                // Another 60 s saturates at moneyLimit instead of growing past it.
                Assert.Equal(Player.moneyLimit, player.Money);
                Assert.True(buyAt(-0.3f, 0.1f));

                // Ground only partly melted is still snow
                Vector2 spot = new Vector2(0.2f, -0.15f);
                Assert.True(player.CanPlace(spot));
                // Writes (100, 100, 100) into the alpha map at the spot's index; that partial
                // value turns a placeable spot into one CanPlace refuses.
                Trunk.Inst.G.AlphaMapUpdate.SetData(0, Player.GetArrayIndex(spot), new[] { new Color(100, 100, 100) }, 0, 1);
                Assert.False(player.CanPlace(spot));

                // Every slot of the type list filled: the types still cycle round
                TowerBasis[] towerTypes = Array.FindAll(Trunk.Inst.G.TowerTypes, t => t != null);
                HumanTowerPlayer full = new HumanTowerPlayer(PlayerIndex.Three, towerTypes, 1);
                // Stepping back from the start wraps to the last type.
                full.DecrementTowerType();
                Assert.Same(towerTypes[towerTypes.Length - 1], full.CurBuildType);
                EnemyBasis[] creepTypes = Array.FindAll(Trunk.Inst.G.EnemyTypes, t => t != null);
                HumanCreepPlayer fullCreeps = new HumanCreepPlayer(PlayerIndex.Four, creepTypes, 1);
                fullCreeps.IncrementCreepType();
                Assert.Same(creepTypes[1], fullCreeps.CurBuildType);
                return 0;
            });
        }

        [Fact]
        public void TowerAIMovesToItsBuildSpotStoppingAtTheEdgeAndPicksOneWithNoTowerNearAThreat()
        {
            host.Run(() =>
            {
                // With human false, the match has an AITowerPlayer instead.
                MainGameComponent mgc = StartMatch(GameMode.Normal, false);
                AITowerPlayer ai = (AITowerPlayer)mgc.Players.Find(p => p is AITowerPlayer);
                float vertSize = Trunk.Inst.GetVertSize();
                // Two targets are inside the field; the others lie beyond its left, right, top and
                // bottom edges using vertSize.
                foreach (Vector2 target in new[] { new Vector2(0.3f, -0.2f), new Vector2(1.1f, 0.2f), new Vector2(-1.1f, 0f),
                    new Vector2(0f, 1.2f * vertSize), new Vector2(0.2f, -1.2f * vertSize) })
                {
                    ai.Position = Vector2.Zero;
                    TowerMoveState move = new TowerMoveState(ai, target);
                    int frames = 0;
                    // Each target starts from the origin; up to 200 frames, 10 s of game time, for
                    // the move state to report it should pop, each frame advancing the move state
                    // and then one match frame.
                    for (; frames < 200 && !move.ShouldPop(); frames++)
                    {
                        move.Update(Tick(0.05f));
                        Play(mgc, 0.05f, 0.05f, false);
                    }
                    Assert.True(frames < 200, "the cursor stops on its way to " + target + " at " + ai.Position);
                }

                // With no tower left on the field the decision still comes back
                mgc.CurGameTime = Tick(0f);
                GenerateTowerThreatList generate = new GenerateTowerThreatList(null);
                for (int i = 0; i < 100 && !generate.ShouldPop(); i++)
                {
                    generate.Update(mgc.CurGameTime);
                }
                mgc.Towers.Clear();
                // Run on a pool thread with a 10 s limit, so a hang fails the test instead of
                // blocking the host thread for good; a hung task is left running.
                System.Threading.Tasks.Task decide = System.Threading.Tasks.Task.Run(() => new TowerThreatBasedDecisionState(ai, new TestTowerBody(ai)));
                Assert.True(decide.Wait(10000), "the decision hangs");
                return 0;
            });
        }

        [Fact]
        public void AnimatedUnitCopiesStartSpreadThroughTheirClipAndSwitchClips()
        {
            host.Run(() =>
            {
                MainGameComponent mgc = StartMatch(GameMode.Normal);
                // The creep-death model must be animated for its copies to have a clip position.
                ModelDetails template = mgc.AnimationCollection.models[MainGameComponent.AnimIndex_CreepDeath];
                Assert.True(template.UseAnimation);
                ModelDetailCollection copies = new ModelDetailCollection(5, new Random(1));
                // Copies land at models[1 + k]; with a 1000 ms clip the checks expect 250, 500 and
                // 750 ms for k = 1, 2, 3, give or take 1.5 ms.
                copies.AllocateDetails(template, 1, 4);
                double duration = template.CurrentClip.Duration.TotalMilliseconds;
                for (int k = 1; k < 4; k++)
                {
                    Assert.InRange(copies.models[1 + k].AnimationPlayer.CurrentTime.TotalMilliseconds, duration * k / 4 - 1.5, duration * k / 4 + 1.5);
                }

                // A clone can switch to the last clip by name; its CurrentClip is the template's
                // own clip instance.
                ModelDetails copy = template.Clone();
                string clip = System.Linq.Enumerable.Last(template.AnimationSkinningData.AnimationClips.Keys);
                copy.SetClip(clip);
                Assert.Same(template.AnimationSkinningData.AnimationClips[clip], copy.CurrentClip);
                return 0;
            });
        }

        [Fact]
        public void CreepPathsLeadAroundWallsTillATowerOfTheirRingFalls()
        {
            host.Run(() =>
            {
                MainGameComponent mgc = StartMatch(GameMode.Normal);
                TargetEngine engine = mgc.Targeting;
                // With no towers the walk from the left only has to reach the rocket.
                AssertClearOf(Walk(engine, new Vector2(-0.9f, 0.3f)), new List<Tower>());

                // Wall towers in range of each other raise fences between them: a wall from the bottom
                // edge across the left side, open at the top
                List<Tower> wall = new List<Tower>();
                // Five wall towers at x = -0.4, y from -0.6 to 0.2 in steps of 0.2.
                for (int i = 0; i < 5; i++)
                {
                    wall.Add(Build(mgc, 0, -0.4f, -0.6f + 0.2f * i));
                }
                // The end tower has one fence and the next has two, to both neighbours.
                Assert.Equal(1, wall[0].Fences.Count);
                Assert.Equal(2, wall[1].Fences.Count);
                List<Vector2> path = Walk(engine, new Vector2(-0.9f, -0.3f));
                AssertClearOf(path, wall);
                // The first point right of the wall line must lie above its top tower, y 0.2, plus
                // Tower.basicSize.
                Vector2 crossing = path.Find(p => p.X > -0.4f);
                Assert.True(crossing.Y > 0.2f + Tower.basicSize, "the creep goes through the opening, not the fence: " + crossing);

                // A fenced ring round the rocket leaves the creeps no way in, until one of its towers falls
                List<Tower> ring = new List<Tower>();
                // Eight towers 45 degrees apart on a circle of radius 0.3 round the rocket; once
                // all are fenced no path remains.
                for (int i = 0; i < 8; i++)
                {
                    float a = MathHelper.TwoPi * i / 8;
                    ring.Add(Build(mgc, 0, 0.3f * (float)Math.Cos(a), 0.3f * (float)Math.Sin(a)));
                }
                Assert.False(engine.StarEngine.pathExists);

                // Killing ring[0], at angle 0 on +X, drops its fences, leaves its neighbours
                // ring[1] and ring[7] one each, and opens a path again.
                ring[0].TakeDamage(ring[0].Health + 1f, null);
                Assert.True(ring[0].Dead);
                Assert.Empty(ring[0].Fences);
                Assert.Single(ring[1].Fences);
                Assert.Single(ring[7].Fences);
                Assert.True(engine.StarEngine.pathExists);
                // The dead tower is left out of the clearance check; the wall towers are added to
                // it.
                ring.RemoveAt(0);
                ring.AddRange(wall);
                path = Walk(engine, new Vector2(0.9f, 0.4f));
                AssertClearOf(path, ring);
                crossing = path.Find(p => p.Length() < 0.3f);
                // The first point inside radius 0.3 must be within 45 degrees of the +X axis,
                // where ring[0] stood.
                Assert.True(Math.Abs(Math.Atan2(crossing.Y, crossing.X)) < MathHelper.PiOver4, "into the ring where its tower stood: " + crossing);
                return 0;
            });
        }

        [Fact]
        public void TowersShootCreepsInRangeAndDieUnderFire()
        {
            host.Run(() =>
            {
                MainGameComponent mgc = StartMatch(GameMode.Normal);
                // Laser at (0.3, 0) with the grunt 0.25 to its right; six seconds at 0.05 s is 120
                // frames to kill it.
                Tower laser = Build(mgc, 3, 0.3f, 0f);
                Enemy grunt = new Enemy(Trunk.Inst.G.EnemyTypes[0], 0, new Vector2(0.55f, 0.02f));
                mgc.Enemies.Add(grunt);
                Play(mgc, 6f, 0.05f, false);
                Assert.False(grunt.Alive, "the laser shoots the grunt down");

                // A tower falls when its health is gone, and leaves the match once its explosion is over
                laser.TakeDamage(laser.Health - 0.5f, null);
                Assert.False(laser.Dead);
                laser.TakeDamage(1f, null);
                Assert.True(laser.Dead);
                // A dead tower stays in Towers until two seconds of frames have passed.
                Assert.Contains(laser, mgc.Towers);
                Play(mgc, 2f, 0.05f, false);
                Assert.DoesNotContain(laser, mgc.Towers);

                // The rocket tower self-destructs: its rockets fly out all round
                Tower rockets = Build(mgc, 1, -0.3f, 0f);
                // Its death queues one entry in Suicide; the next frame empties it and adds more
                // than five bullets.
                rockets.TakeDamage(rockets.Health + 1f, null);
                Assert.Single(mgc.Suicide);
                int bullets = mgc.Bullets.Count;
                Play(mgc, 0.05f, 0.05f, false);
                Assert.Empty(mgc.Suicide);
                Assert.True(mgc.Bullets.Count > bullets + 5);
                return 0;
            });
        }

        [Fact]
        public void CreepsTargetTheFrontTowerAtTheirHeightAndThreatListsPutCreepHeldGroundFirst()
        {
            host.Run(() =>
            {
                MainGameComponent mgc = StartMatch(GameMode.Normal);
                TowerBase rocket = mgc.MainTowers[0];
                // With no towers built, a creep on the left targets the rocket.
                Assert.Same(rocket, mgc.Targeting.GetTarget(new Vector2(-0.9f, 0.4f)));
                Tower left = Build(mgc, 3, -0.5f, 0.3f);
                Tower leftLow = Build(mgc, 3, -0.3f, -0.4f);
                Tower right = Build(mgc, 3, 0.5f, -0.3f);
                // Targets chosen from each starting point follow the towers' positions, as the
                // asserts list.
                Assert.Same(left, mgc.Targeting.GetTarget(new Vector2(-0.9f, 0.5f)));
                Assert.Same(left, mgc.Targeting.GetTarget(new Vector2(-0.8f, 0.05f)));
                Assert.Same(leftLow, mgc.Targeting.GetTarget(new Vector2(-0.9f, -0.2f)));
                // From the right the left towers are far; the rocket is nearer above, the right tower below
                Assert.Same(rocket, mgc.Targeting.GetTarget(new Vector2(0.9f, 0.4f)));
                Assert.Same(right, mgc.Targeting.GetTarget(new Vector2(0.9f, -0.2f)));

                // Ten grunts share one point so one region holds all the creep weight.
                Vector2 creeps = new Vector2(0.8f, 0.45f);
                for (int i = 0; i < 10; i++)
                {
                    mgc.Enemies.Add(new Enemy(Trunk.Inst.G.EnemyTypes[0], 0, creeps));
                }
                mgc.CurGameTime = Tick(0f);
                GenerateTowerThreatList generate = new GenerateTowerThreatList(null);
                for (int i = 0; i < 100 && !generate.ShouldPop(); i++)
                {
                    generate.Update(mgc.CurGameTime);
                }
                List<ThreatRegion> sorted = mgc.SortedThreatLists;
                // 3 * 2 * 4 = 24 regions, sorted by threatTotal ascending.
                Assert.Equal(3 * 2 * 4, sorted.Count);
                for (int i = 1; i < sorted.Count; i++)
                {
                    Assert.True(sorted[i - 1].threatTotal <= sorted[i].threatTotal);
                }
                // The first, weakest region must have negative threat and contain the creeps'
                // point.
                Assert.True(sorted[0].threatTotal < 0 && sorted[0].regionBox.Contains(ref creeps), "the creeps' ground is the weakest");
                Assert.Equal(3, sorted[sorted.Count - 1].CreepType);

                left.TakeDamage(left.Health + 1f, null);
                // Once left is dead, the creep it drew falls back to the rocket.
                Assert.Same(rocket, mgc.Targeting.GetTarget(new Vector2(-0.9f, 0.5f)));
                return 0;
            });
        }

        [Fact]
        public void RocketLaunchesAfterFiveMinutesUnlessEndlessAndItsFallLosesTheMatch()
        {
            host.Run(() =>
            {
                MainGameComponent mgc = StartMatch(GameMode.Normal);
                MainTower rocket = mgc.MainTowers[0];
                // A new Normal match starts with 30000 on the rocket's clock.
                Assert.Equal(30000f, rocket.GetRemainingTime());

                // Hit, it waits, then repairs
                rocket.TakeDamage(30f, null);
                // Three seconds after a 30-point hit the rocket is still under attack and not
                // repairing; five more seconds start the repair.
                Play(mgc, 3f, 0.5f, false);
                Assert.True(mgc.MainTowerUnderAttack);
                Assert.False(rocket.Repairing);
                Assert.Equal(rocket.MaxHealth - 30f, rocket.Health);
                Play(mgc, 5f, 0.5f, false);
                Assert.True(rocket.Repairing);
                Assert.False(mgc.MainTowerUnderAttack);
                Assert.True(rocket.Health > rocket.MaxHealth - 30f);

                // After 3 + 5 + 290 = 298 s the towers have not won and between 100 and 300
                // remain; three more seconds pass 300 s and they win.
                Play(mgc, 290f, 1f, false);
                Assert.False(mgc.towersWin);
                Assert.InRange(rocket.GetRemainingTime(), 100f, 300f);
                Play(mgc, 3f, 1f, false);
                Assert.True(mgc.towersWin);
                // One drawn frame is what moves a won match into its ending state.
                Play(mgc, 0.1f, 0.1f, true);
                Assert.True(mgc.GameEndingState);
                Play(mgc, 1f, 0.1f, false);
                Assert.True(rocket.LaunchFire.Position.Y > 0.1f, "the rocket lifts off");

                // The end screen's battle length: minutes and seconds, two digits each
                EndGameComponent end = new EndGameComponent(Trunk.Inst.G, mgc, false);
                // 300 s gives "05:00" and 7 s gives "00:07".
                Assert.Equal("05:00", end.GetDisplayText(300));
                Assert.Equal("00:07", end.GetDisplayText(7));

                mgc = StartMatch(GameMode.Endless);
                rocket = mgc.MainTowers[0];
                // In Endless, 400 s brings no win and the clock reads 40000 to the nearest unit.
                Play(mgc, 400f, 2f, false);
                Assert.False(mgc.towersWin);
                Assert.Equal(40000f, rocket.GetRemainingTime(), 0);

                // Destroying the rocket sets creepsWin; a drawn frame then ends the match.
                rocket.TakeDamage(rocket.Health + 1f, null);
                Assert.True(mgc.creepsWin);
                Play(mgc, 0.1f, 0.1f, true);
                Assert.True(mgc.GameEndingState);
                return 0;
            });
        }
    }
}
