/*
 * Moves a bullet upward after a short pop-in scale tween. On its first contact with an area, it
 * shakes the screen, damages asteroids, hides its sprite and plays explosion particles. A hit or
 * leaving the viewport starts the timer, whose elapsed handler frees the bullet through a deferred
 * call. IsExist both stops movement and ignores later contacts once a hit is handled.
 */
using Godot;

using AsteroShoot.Scenes.World;
using AsteroShoot.Scenes.Singletons;
using TalreTra.Utils;

namespace AsteroShoot.Scenes.Player.Guns;

public class Bullet1 : KinematicBody2D
{
    public Vector2 Direction;
    [Export] private int Speed = 250;
    private bool IsExist = true;
    private Vector2 Velocity;
    private VisibilityNotifier2D VisibilityNotifier;
    private Tween Tween;
    private Area2D BulletArea;
    private Sprite BulletSprite;
    private CPUParticles2D ExplosionParticle;
    private CPUParticles2D SmokeParticle;

    private GodotTimer HitTimer;

    public override void _Ready()
    {
        Tween = GetNode<Tween>("Tween");
        Tween.InterpolateProperty(this, "scale", new Vector2(0f, 0f), new Vector2(1f, 1f), 0.1f, Tween.TransitionType.Elastic, Tween.EaseType.InOut);
        Tween.Start();

        VisibilityNotifier = GetNode<VisibilityNotifier2D>("VisibilityNotifier2D");
        VisibilityNotifier.Connect("viewport_exited", this, nameof(OnViewPortExited));

        BulletArea = GetNode<Area2D>("BulletArea");
        BulletArea.Connect("area_entered", this, nameof(OnBulletHit));

        BulletSprite = GetNode<Sprite>("Sprite");

        ExplosionParticle = GetNode<CPUParticles2D>("ExplosionParticle");
        SmokeParticle = GetNode<CPUParticles2D>("ExplosionParticle/SmokeParticle");

        HitTimer = new GodotTimer(this)
        {
            Interval = 500,
            AutoReset = false
        };

        HitTimer.Elapsed += () => CallDeferred(nameof(DeferredFree));

        // Without the triple gun, each bullet gets a random sideways offset between -100 and 100;
        // otherwise Direction keeps whatever its creator assigned.
        if (!Globals.TripleGun)
        {
            var rng = new RandomNumberGenerator();
            rng.Randomize();
            Direction = new Vector2(rng.RandfRange(-100f, 100f), 0f);
        }
    }

    public override void _PhysicsProcess(float delta)
    {
        if (!IsExist)
        {
            return;
        }
        
        // Velocity grows by Speed every physics frame, so with the default 250 the third frame
        // moves at 750 upward plus Direction.
        Velocity += Speed * Vector2.Up;
        MoveAndSlide(Velocity + Direction);
    }

    private void OnViewPortExited(Viewport viewPort)
    {
        if (HitTimer.IsInsideTree())
        {
            HitTimer.Start();
        }
    }

    private void OnBulletHit(Area2D area)
    {
        if (IsExist is false)
        {
            return;
        }
        IsExist = false;

        GetNode("/root/Globals").EmitSignal("ScreenShake", 15, 1);
        if (area.IsInGroup("asteroid") == true)
        {
            area.GetNode<EnemyHitAnimation>("EnemyHitAnimation").HitAnimation();
            area.Call("ReduceLife", Globals.BulletPower);
        }

        // Removing the shape stops further contacts while the particles finish playing before the
        // timer frees the bullet.
        BulletArea.GetNode<CollisionShape2D>("bullet_collision").QueueFree();
        BulletSprite.Visible = false;

        ExplosionParticle.Emitting = true;
        SmokeParticle.Emitting = true;

        HitTimer.Start();
    }

    private void DeferredFree()
    {
        QueueFree();
    }

    public override void _ExitTree()
    {
        // The timer was created in code, so it is freed together with the bullet.
        HitTimer.QueueFree();
    }
}
