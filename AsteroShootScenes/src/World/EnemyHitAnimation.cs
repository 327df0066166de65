using Godot;

namespace AsteroShoot.Scenes.World
{
    /// <summary>
    /// Flashes its parent red when a bullet hits it.
    /// </summary>
    public class EnemyHitAnimation : Tween
    {
        private readonly Color HitColor = new Color(1, 0.3f, 0.3f);

        public void HitAnimation()
        {
            InterpolateProperty(GetParent(), "modulate", HitColor, new Color(1, 1, 1), 0.2f,
                TransitionType.Linear, EaseType.Out);
            Start();
        }
    }
}
