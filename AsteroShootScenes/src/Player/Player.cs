using AsteroShoot.Scenes.Player.Guns;
using AsteroShoot.Scenes.Singletons;
using Godot;

namespace AsteroShoot.Scenes.Player
{
    /// <summary>
    /// The ship. It fires while a round is played, follows a sideways drag and blows up when an
    /// asteroid reaches it.
    /// </summary>
    public class Player : Node2D
    {
        private static readonly Vector2[] SingleGun = { new Vector2() };
        /// <summary>
        /// Sideways drift of the three triple-gun bullets.
        /// </summary>
        private static readonly Vector2[] TripleGun = { new Vector2(-200, 0), new Vector2(), new Vector2(200, 0) };

        private Timer ShootTimer;

        public override void _Ready()
        {
            // Asteroids and coins meet the ship through this area, as its parent.
            GetNode<Area2D>("ShipArea");

            ShootTimer = GetNode<Timer>("ShootTimer");
            ShootTimer.WaitTime = Globals.BulletTimeSeconds;
            ShootTimer.Connect("timeout", this, nameof(OnShootTimer));
            ShootTimer.Start();
        }

        public override void _Input(InputEvent @event)
        {
            if (@event is InputEventScreenDrag drag)
                Position += new Vector2(drag.Relative.x, 0);
        }

        private void OnShootTimer()
        {
            // Re-read on every shot, so a Speed upgrade applies to the next one.
            ShootTimer.WaitTime = Globals.BulletTimeSeconds;
            if (!Globals.IsGamePlaying) return;

            foreach (var direction in Globals.TripleGun ? TripleGun : SingleGun)
            {
                var bullet = (Bullet1) Globals.BulletScene1.Instance();
                bullet.Position = Position;
                bullet.Direction = direction;
                GetTree().CurrentScene.AddChild(bullet);
            }

            Sounds.PlayShootingSound();
        }

        public void ExplosionAnimation()
        {
            Globals.IsGamePlaying = false;
            var explosion = (CPUParticles2D) Globals.ExplosionScene.Instance();
            explosion.Position = Position;
            GetParent().AddChild(explosion);
            Sounds.PlayPlayerExplosion();
            QueueFree();
        }
    }
}
