using Godot;
using TalreTra.Utils;

namespace AsteroShoot.Scenes.World
{
    /// <summary>
    /// One burst of particles, freed once its lifetime is over.
    /// </summary>
    public class ExplosionParticle : CPUParticles2D
    {
        public override void _Ready()
        {
            OneShot = true;
            Emitting = true;
            var timer = new GodotTimer((int) (Lifetime * 1000), this);
            timer.Elapsed += QueueFree;
            timer.Start();
        }
    }
}
