/*
 * Base for bosses: life scales with the player level, and each area entering counts as a hit of
 * Globals.BulletPower. A tween moves the boss to random points, with a random pause between moves.
 * The move cycle runs from timer Elapsed to TweenMove, then tween_all_completed, then ResetTimer,
 * which restarts the one-shot timer. Dying spawns a tinted explosion, emits LevelCompleted on the
 * Globals node and frees the boss. Subclasses supply Attack and may extend GetNodes and Die.
 */
using Godot;
using TalreTra.Utils;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World;
using Object = Godot.Object;

namespace AsteroShoot.Scenes.Bosses
{
    public abstract class Boss : Area2D
    {
        [Export] protected Color BossBaseColor;
        private const Tween.TransitionType Transition = Tween.TransitionType.Back;

        /// <summary>
        /// Set at construction to 50 per player level, so level 0 gives 0. Subclasses may overwrite
        /// it before base._Ready, since GetNodes copies it into the health bar.
        /// </summary>
        protected int BossLife { get; set; } = 50 * Globals.PlayerLevel;
        protected ProgressBar HealthBar;
        protected AnimationTree AnimationTree;
        private Tween Tween;
        private readonly RandomNumberGenerator Random = new RandomNumberGenerator();
        private GodotTimer Timer;

        public override void _Ready()
        {
            Random.Randomize();
            // Must come before TweenMove, which uses the Tween fetched here.
            GetNodes();
            Connect("area_entered", this, nameof(OnHit));
            MovementTimer();
            TweenMove();
        }

        private void Hurt(int bulletPower)
        {
            // A hit equal to or above the remaining life kills: a life of 3 hit by 3 dies instead
            // of dropping to 0. The health bar is not lowered for the killing hit.
            if (BossLife > bulletPower)
            {
                BossLife -= bulletPower;
                UpdateHealthBar(bulletPower);
                return;
            }

            // Deferred because this runs inside the area_entered callback, where freeing the node
            // or adding nodes directly is not allowed. Disconnected so that a second bullet in the
            // same frame cannot queue it again.
            Disconnect("area_entered", this, nameof(OnHit));
            CallDeferred(nameof(Die));
        }

        private void UpdateHealthBar(int value)
        {
            // Subtracts the same damage as BossLife, so the bar mirrors the life it was
            // initialised with.
            HealthBar.Value -= value;
        }

        protected virtual void Die()
        {
            var explosion = (ExplosionParticle) Globals.ExplosionScene.Instance();
            explosion.Position = Position;
            // Larger and tinted with BossBaseColor, and added to the parent so it survives
            // QueueFree.
            explosion.Scale = new Vector2(1.8f, 1.8f);
            explosion.Modulate = BossBaseColor;
            GetParent().AddChild(explosion);
            Sounds.PlayPlayerExplosion();
            GetNode<Node>("/root/Globals").EmitSignal(nameof(Globals.LevelCompleted));
            QueueFree();
        }

        private void OnHit(Area2D area)
        {
            // No check on the entering area, so any area overlapping the boss deals damage and
            // plays the hurt animation.
            Hurt(Globals.BulletPower);
            AnimationTree.Set("parameters/boss_hurt/active", true);
        }

        private void MovementTimer()
        {
            Timer = new GodotTimer(this) {AutoReset = false};
            Timer.Elapsed += TweenMove;
            ResetTimer();
        }

        private void ResetTimer()
        {
            Timer.Interval = Random.RandiRange(1500, 4500);
            Timer.Start();
        }

        private void TweenMove()
        {
            Tween.InterpolateProperty(this, "position", Position, RandomPosition(), 2f, Transition, Tween.EaseType.InOut);
            // Guarded because TweenMove runs again on every timer cycle.
            if (!Tween.IsConnected("tween_all_completed", this, nameof(OnTweenComplete)))
            {
                Tween.Connect("tween_all_completed", this, nameof(OnTweenComplete));
            }

            Tween.Start();
        }

        private void OnTweenComplete()
        {
            ResetTimer();
        }

        private Vector2 RandomPosition()
        {
            // Example: a 1080-wide viewport and a 200 by 200 texture give x from 100 to 980 and y
            // from 400 to 900. A wider viewport extends the x range to the left by the extra
            // width. The texture size is used unscaled.
            var viewScreen = GetViewportRect().Size.x - 1080;
            var spriteSize = GetNode<Sprite>("Body").Texture.GetSize();

            var x = Random.RandfRange(
                (-viewScreen) + spriteSize.x / 2,
                1080 - spriteSize.x / 2);

            var y = Random.RandfRange(
                300 + spriteSize.y / 2,
                1000 - spriteSize.y / 2);

            return new Vector2(x, y);
        }

        protected abstract void Attack();

        protected virtual void GetNodes()
        {
            AnimationTree = GetNode<AnimationTree>("AnimationTree");
            Tween = GetNode<Tween>("Tween");
            HealthBar = GetNode<ProgressBar>("Body/HealthBar");
            HealthBar.MaxValue = BossLife;
            HealthBar.Value = BossLife;
        }
    }
}
