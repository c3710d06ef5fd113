using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TowerVersus.DrawThread;
using TowerVersus.Effects;
using TowerVersus.Particles;

namespace TowerVersus
{
    /// <summary>
    /// The rocket on its launch pad at the centre of the field, the creeps' goal. In the normal mode it
    /// launches five minutes into the match and the towers win; in the endless mode it never launches and
    /// its clock counts the time held. When it falls, the creeps win. Left alone for a while, it repairs.
    /// </summary>
    public class MainTower : TowerBase
    {
        public static float basicSize = 0.15f;

        private const float launchSeconds = 5f * 60f;
        private const float startHealth = 100f;
        //Seconds without damage before repairs start, and the share of health repaired per second
        private const float repairDelay = 5f;
        private const float repairRate = 0.02f;
        private const float launchAcceleration = 0.4f;

        public CountdownTimer countdown;

        public BasicParticleEmitter LaunchSmoke { get; private set; }
        public BasicParticleEmitter LaunchFire { get; private set; }
        public bool Repairing { get; private set; }

        private DrawInstruction toDraw;
        private float elapsed;
        private float sinceDamage;
        private float launchSpeed;

        public MainTower(Texture2D renderSprite, Vector2 pos)
            : base(basicSize * .65f, basicSize * .65f, renderSprite, pos)
        {
            MaxHealth = startHealth;
            Health = MaxHealth;
            sinceDamage = repairDelay;

            Melter = new SnowChanger(Position, ChangeMethod.Melting, basicSize * 3.5f);
            Melter.Start();

            LaunchSmoke = Trunk.Inst.MGC.AddLaunchSmoke(new Vector3(Position.X, 0f, Position.Y));
            LaunchFire = Trunk.Inst.MGC.AddLaunchFire(new Vector3(Position.X, 0f, Position.Y));
            countdown = new CountdownTimer(this);

            toDraw = new DrawInstruction(0, DrawType.MainTower, Position, 0f, tintColor);
            toDraw.rootPosition = new Vector3(Position.X, 0f, Position.Y);
            toDraw.drawPosition = toDraw.rootPosition;
            toDraw.index = Trunk.Inst.MGC.drawEngine.AddInstruction(toDraw);

            Trunk.Inst.MGC.MainTowers.Add(this);
        }

        /// <summary>
        /// In hundredths of a second: the time left to the launch, or in the endless mode the time held.
        /// </summary>
        public float GetRemainingTime()
        {
            if (Trunk.Inst.MGC.GameMode == GameMode.Endless)
            {
                return elapsed * 100f;
            }
            return Math.Max(0f, launchSeconds - elapsed) * 100f;
        }

        public override void Update(GameTime gametime)
        {
            float dt = (float)gametime.ElapsedGameTime.TotalSeconds;
            elapsed += dt;
            sinceDamage += dt;

            Repairing = !dying && sinceDamage > repairDelay && Health < MaxHealth;
            if (Repairing)
            {
                Health = Math.Min(MaxHealth, Health + repairRate * MaxHealth * dt);
            }
            Trunk.Inst.MGC.MainTowerUnderAttack = sinceDamage < repairDelay;

            countdown.Update();

            if (Trunk.Inst.MGC.GameMode == GameMode.Normal && elapsed >= launchSeconds && !dying)
            {
                Trunk.Inst.MGC.towersWin = true;
            }
        }

        public override void TakeDamage(float amt, Enemy source)
        {
            sinceDamage = 0f;
            base.TakeDamage(amt, source);
        }

        /// <summary>
        /// The rocket falls: the match ends with the creeps' win, which blows up every tower.
        /// </summary>
        public override void Death()
        {
            dying = true;
            Trunk.Inst.MGC.creepsWin = true;
        }

        /// <summary>
        /// The launch once the towers have won: the rocket climbs on its flame and smoke.
        /// </summary>
        public void UpdateTowerWin(GameTime gametime)
        {
            float dt = (float)gametime.ElapsedGameTime.TotalSeconds;
            launchSpeed += launchAcceleration * dt;
            toDraw.drawPosition += Vector3.Up * launchSpeed * dt;
            Trunk.Inst.MGC.drawEngine.AddChangeInstruction(toDraw);

            LaunchFire.Position = toDraw.drawPosition;
            LaunchSmoke.Position = toDraw.drawPosition;
            LaunchFire.Enabled = true;
            LaunchSmoke.Enabled = true;
        }

        public void HUDDraw(GameTime gametime)
        {
            countdown.Draw();
        }

        public override void Destroy()
        {
            if (!destroyed)
            {
                countdown.Destroy();
                Trunk.Inst.MGC.emitterList.QueueRemove(LaunchSmoke);
                Trunk.Inst.MGC.emitterList.QueueRemove(LaunchFire);
                Trunk.Inst.MGC.drawEngine.RemoveInstruction(toDraw.index);
                base.Destroy();
            }
        }
    }
}
