/*
 * A boss that plays its attack animation on a repeating timer and turns angry once below 30
 * percent health. When angry, the interval drops from 3000 to 1200 and an angry animation layer is
 * blended in, once. SpawnAsteroid creates an asteroid at the mouth's attack point in the current
 * scene.
 */
using Godot;
using AsteroShoot.Scenes.Asteroids;
using AsteroShoot.Scenes.Singletons;
using TalreTra.Utils;

namespace AsteroShoot.Scenes.Bosses
{
    public class Boss1 : Boss
    {
        private bool Angry;
        private const int AttackEveryMs = 3000;
        private GodotTimer AttackTimer;

        private Position2D AttackPosition;

        public override void _Ready()
        {
            // Set before base._Ready so the health bar is sized from it. Integer division makes
            // level 12 give 100, and any level below 6 gives 0, so the first hit kills.
            BossLife = 50 * (Globals.PlayerLevel / 6);
            base._Ready();
            AttackTimer = new GodotTimer(this)
            {
                Interval = AttackEveryMs,
                AutoReset = true
            };
            AttackTimer.Elapsed += OnAttackTimer;
            AttackTimer.Start();
        }

        public override void _PhysicsProcess(float delta)
        {
            // With a health bar maximum of 100, the boss turns angry once life drops under 30; the
            // Angry flag keeps the change from repeating.
            if (BossLife < HealthBar.MaxValue * 30 / 100)
            {
                if (Angry) return;
                Angry = true;
                AttackTimer.Interval /= 2.5f;
                AnimationTree.Set("parameters/add_angry/add_amount", 1);
            }
        }

        private void OnAttackTimer()
        {
            // Outside play the tick is skipped, but the timer keeps repeating.
            if (!Globals.IsGamePlaying) return;
            Attack();
        }

        protected override void Attack()
        {
            AnimationTree.Set("parameters/boss_attack/active", true);
        }

        public void SpawnAsteroid()
        {
            var asteroid = (Asteroid) Globals.AsteroidScene.Instance();
            asteroid.Position = AttackPosition.GlobalPosition;
            // Added to the current scene rather than the boss, so the asteroid does not follow the
            // boss's movement; hence the global position. Its horizontal speed keeps the
            // asteroid's default range.
            CallDeferred(nameof(AddChildDeferred), GetTree().CurrentScene, asteroid);
        }

        private void AddChildDeferred(Node parent, Node child)
        {
            parent.AddChild(child);
        }

        protected override void Die()
        {
            AttackTimer.Dispose();
            base.Die();
        }

        protected override void GetNodes()
        {
            base.GetNodes();
            AttackPosition = GetNode<Position2D>("Body/Mouth/AttackPosition");
        }

        public override void _ExitTree()
        {
            // Covers leaving the tree without dying; ?. skips the call if the timer was never
            // created.
            AttackTimer?.Dispose();
        }
    }
}
