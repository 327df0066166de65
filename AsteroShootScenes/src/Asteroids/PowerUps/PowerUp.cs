/*
 * Base for a pickup that drifts down and spins; when another area enters it, it plays the
 * "take_power-up" animation and applies the subclass effect at once, and the subclass decides what
 * happens when that animation finishes.
 */
using Godot;
namespace AsteroShoot.Scenes.Asteroids.PowerUps;

public abstract class PowerUp : Area2D {
    private readonly Vector2 Velocity = new Vector2(0, 5);

    public override void _PhysicsProcess(float delta) {
        // Moves a fixed 5 pixels down each physics tick, not scaled by delta, while the rotation
        // below is.
        Position += Velocity;
        Rotation += delta * 1.5f;
    }

    public override void _Ready() {
        Connect("area_entered", this, nameof(OnAreaEntered));
    }

    public abstract void OnAnimationCompleted(string animationName);
    protected abstract void PowerUpEffect();

    private void OnAreaEntered(Area2D area) {
        AnimationPlayer animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
        animationPlayer.Connect("animation_finished", this, nameof(OnAnimationCompleted));
        animationPlayer.Play("take_power-up");
        PowerUpEffect();
    }

    private void DisableCoinCollision() {
        GetNode<CollisionShape2D>("CollisionShape2D").Disabled = true;
    }
}
