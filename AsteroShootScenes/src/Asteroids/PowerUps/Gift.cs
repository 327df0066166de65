/*
 * A power-up whose effect sets Globals.Gift, which makes mystery asteroids drop only the first
 * power-up; it frees itself when any animation finishes.
 */
using Godot;
using AsteroShoot.Scenes.Singletons;

namespace AsteroShoot.Scenes.Asteroids.PowerUps
{
    public class Gift : PowerUp
    {
        public override void OnAnimationCompleted(string animationName)
        {
            QueueFree();
        }

        protected override void PowerUpEffect()
        {
            Globals.Gift = true;
        }
    }
}
