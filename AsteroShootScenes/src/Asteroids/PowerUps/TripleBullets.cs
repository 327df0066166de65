/*
 * Pickup that turns on the global triple gun and plays its sound when collected, then turns it off
 * and frees itself when any animation finishes.
 */
using Godot;
using AsteroShoot.Scenes.Singletons;
namespace AsteroShoot.Scenes.Asteroids.PowerUps;

public class TripleBullets : PowerUp {
    protected override void PowerUpEffect() {
        Globals.TripleGun = true;
        Sounds.PlayTripleGunSound();
    }

    public override void OnAnimationCompleted(string animationName) {
        Globals.TripleGun = false;
        QueueFree();
    }
}
