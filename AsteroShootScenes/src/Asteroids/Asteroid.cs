/*
 * Moves a falling, spinning asteroid that takes hits, adds them to the score, and explodes into a
 * coin or power-up once its life runs out. _EnterTree sets up the random generator and the scale.
 * _Ready relies on RandomXVelocity and IsMysteryAsteroid being set before the node enters the
 * tree: it draws the velocity, wires the signals, starts the sprite jitter and rolls the life.
 * Hits arrive through ReduceLife, while contact with the player's area ends the game. On
 * LevelCompleted the asteroid stops, drifts down on the shared Tween and explodes after a random
 * delay.
 */
using Godot;
using System;
using AsteroShoot.Scenes.Asteroids.PowerUps;
using AsteroShoot.Scenes.Player;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World.Utils;
using TalreTra.Utils;
using Object = Godot.Object;

namespace AsteroShoot.Scenes.Asteroids
{
    public class Asteroid : Area2D
    {
        private const int VibrationStrength = 5;
        private const Tween.TransitionType TransitionType = Tween.TransitionType.Quint;

        public Vector2 Velocity;
        private float RandomRotation;
        private RandomNumberGenerator RandomGenerator;
        private Timer VibrationFrequency;
        private Tween Tween;
        private Sprite Sprite;
        private Label AsteroidLifeNumber;
        private int AsteroidLife;

        public override void _EnterTree()
        {
            // Created here rather than in _Ready because RandomScale, called next, already draws
            // from it.
            RandomGenerator = new RandomNumberGenerator();
            RandomGenerator.Randomize();
            RandomScale();
        }

        public override void _Ready()
        {
            // The x speed is drawn from RandomXVelocity, which the spawner narrows per spawn
            // point. The y speed is an integer from 3 to 7, since Next excludes its upper bound.
            // Both are pixels per physics frame, as _PhysicsProcess adds Velocity without delta.
            Velocity = new Vector2(
                RandomGenerator.RandfRange(RandomXVelocity[0], RandomXVelocity[1]),
                new Random().Next(3, 8)
            );
            RandomRotation = RandomGenerator.RandfRange(-2f, 2f);

            // Guarded so the same signal is never connected twice to this handler.
            if (!IsConnected("area_entered", this, nameof(OnAreaEntered)))
            {
                Connect("area_entered", this, nameof(OnAreaEntered));
            }

            Tween = GetNode<Tween>("Tween");
            VibrationFrequency = GetNode<Timer>("Frequency");
            if (!VibrationFrequency.IsConnected("timeout", this, nameof(OnVibrationTimer)))
            {
                VibrationFrequency.Connect("timeout", this, nameof(OnVibrationTimer));
            }

            Sprite = GetNode<Sprite>("enemy_sprite");
            AsteroidLifeNumber = Sprite.GetNode<Label>("NumberContainer/Number");
            Vibrate();
            // Runs after the spawner has set IsMysteryAsteroid, so mystery asteroids show "??"
            // instead of their life.
            SetAsteroidLife();

            if (!GetNode("/root/Globals").IsConnected(nameof(Globals.LevelCompleted), this, nameof(OnLevelCompleted)))
            {
                GetNode("/root/Globals")
                    .Connect(nameof(Globals.LevelCompleted), this, nameof(OnLevelCompleted));
            }
        }

        public int[] RandomXVelocity = {-1, 1};
        public bool IsMysteryAsteroid;

        public override void _PhysicsProcess(float delta)
        {
            Rotation += delta * RandomRotation;
            Position += Velocity;

            if (Position.y >= 2500)
            {
                // Deferred so the node is freed outside the physics step.
                CallDeferred(nameof(DeferredQueueFree));
            }
        }

        private void RandomScale()
        {
            var newScale = RandomGenerator.RandfRange(0.6f, 1f);
            Scale = new Vector2(newScale, newScale);
        }

        private void SetAsteroidLife()
        {
            // The life range reaches five points below the current maximum. With AsteroidMaxLife 8
            // the roll is 3 to 8 inclusive. At 5 or less the minimum equals the maximum, so every
            // asteroid gets exactly that life, 2 at the start.
            var minAsteroidLife = Globals.AsteroidMaxLife > 5 ? Globals.AsteroidMaxLife - 5 : Globals.AsteroidMaxLife;
            AsteroidLife = RandomGenerator.RandiRange(minAsteroidLife, Globals.AsteroidMaxLife);
            AsteroidLifeNumber.Text = IsMysteryAsteroid ? "??" : AsteroidLife.ToString();
        }

        public void ReduceLife(int amount)
        {
            // A hit after the life ran out, before the deferred explosion, takes nothing more.
            if (AsteroidLife <= 0)
            {
                return;
            }

            // Only the life actually removed counts toward the score: a life of 2 hit for 5 adds
            // 2, although the ScoreChanged signal still carries the full 5.
            Globals.PlayerMainScore += amount > AsteroidLife ? AsteroidLife : amount;
            GetNode("/root/Globals").EmitSignal(nameof(Globals.ScoreChanged), ScoresTypes.Score, amount);
            Sounds.PlayHitSound();
            AsteroidLife -= amount;

            if (AsteroidLife <= 0)
            {
                // Deferred so the explosion, which adds nodes and frees this one, runs after the
                // current hit has been handled.
                CallDeferred(nameof(ExplosionAnimation));
            }

            AsteroidLifeNumber.Text = IsMysteryAsteroid ? "??" : AsteroidLife.ToString();
        }

        private void ExplosionAnimation()
        {
            // The explosion is added to the asteroid's parent so it keeps playing after QueueFree
            // removes the asteroid; it copies position and scale to match.
            var explosion = (CPUParticles2D) Globals.ExplosionScene.Instance();
            explosion.Position = Position;
            explosion.Scale = Scale;
            GetParent().AddChild(explosion);
            DropIcon();
            Sounds.PlayAsteroidExplosionSound();
            QueueFree();
        }

        private void DropIcon()
        {
            if (IsMysteryAsteroid)
            {
                var randomPowerUp = RandomGenerator.RandiRange(0, Globals.PowerUps.Length - 1);
                // Index 0 of Globals.PowerUps is forced while Gift is set or no rewarded ad is
                // loaded; otherwise any entry, including 0, can be picked.
                var powerUp = Globals.Gift || !Ads.IsRewardedLoaded()
                    ? (PowerUp) Globals.PowerUps[0].Instance()
                    : (PowerUp) Globals.PowerUps[randomPowerUp].Instance();
                powerUp.GlobalPosition = GlobalPosition;
                GetTree().CurrentScene.GetNode("PowerUp").AddChild(powerUp);
                return;
            }

            var coin = (Area2D) Globals.CoinScene.Instance();
            coin.GlobalPosition = GlobalPosition;
            GetTree().CurrentScene.GetNode<Node2D>("Coins").AddChild(coin);
        }

        private void Vibrate()
        {
            // Each 0.005 second timeout picks a new offset, so the sprite jitters continuously
            // while the asteroid node follows its own path.
            VibrationFrequency.WaitTime = .005f;
            VibrationFrequency.Start();
            VibrationAnimation();
        }

        private void VibrationAnimation()
        {
            // Offsets are whole pixels from -5 to 5 on each axis, relative to the asteroid's
            // origin.
            var positionTo = new Vector2(
                RandomGenerator.RandiRange(-VibrationStrength, VibrationStrength),
                RandomGenerator.RandiRange(-VibrationStrength, VibrationStrength)
            );

            Tween.InterpolateProperty(Sprite, "position", Sprite.Position, positionTo,
                VibrationFrequency.WaitTime, TransitionType, Tween.EaseType.InOut);
            Tween.Start();
        }

        private void ResetVibration()
        {
            // Brings the sprite back to its centre. OnVibrationTimer follows it at once with a new
            // offset, while OnLevelCompleted uses it alone to settle the sprite.
            Tween.InterpolateProperty(Sprite, "position", Sprite.Position, new Vector2(),
                VibrationFrequency.WaitTime, TransitionType, Tween.EaseType.InOut);
            Tween.Start();
        }

        private void OnVibrationTimer()
        {
            ResetVibration();
            VibrationAnimation();
        }

        private void OnAreaEntered(Area2D body)
        {
            // Exact type match: only areas whose parent is exactly a Player end the game, not
            // subclasses.
            if (body.GetParent().GetType() != typeof(Player.Player))
            {
                return;
            }

            // Called by name, so the player node must have an ExplosionAnimation method. The
            // game-over scene is added next to the asteroid.
            body.GetParent().Call("ExplosionAnimation");
            var gameOverScene = Globals.GameOverScene.Instance();
            GetParent().AddChild(gameOverScene);
        }

        private async void OnLevelCompleted()
        {
            // Deferred so the shape is switched off outside the signal callback; a frozen asteroid
            // then reports no more area contacts.
            CallDeferred(nameof(DeferredDisableCollision));
            VibrationFrequency.Stop();
            ResetVibration();
            // Zeroing velocity and spin stops the _PhysicsProcess movement, leaving the tween
            // below as the only motion.
            Velocity = new Vector2();
            RandomRotation = 0f;

            // Each asteroid drifts a random 50 to 99 pixels downward over one second, easing out.
            var randomDrift = new Random().Next(50, 100);
            Tween.InterpolateProperty(
                this,
                "position:y",
                Position.y,
                Position.y + randomDrift,
                1.0f,
                Tween.TransitionType.Quad,
                Tween.EaseType.Out);
            Tween.Start();
            // The same Tween also runs the sprite reset started above, so this waits for both to
            // finish.
            await ToSignal(Tween, "tween_all_completed");
            TimedExplosion();
        }

        private void TimedExplosion()
        {
            // Each asteroid draws its own delay between 500 and 1500, which spreads the explosions
            // out. The Elapsed handler defers the explosion back onto the main loop.
            var timer = new GodotTimer(this) {Interval = RandomGenerator.RandfRange(500, 1500)};
            timer.Elapsed += () => CallDeferred(nameof(ExplosionAnimation));
            timer.Start();
        }

        private void DeferredDisableCollision()
        {
            GetNode<CollisionShape2D>("CollisionShape2D").Disabled = true;
        }

        private void DeferredQueueFree()
        {
            QueueFree();
        }
    }
}
