using AsteroShoot.Scenes.Singletons;
using Godot;

namespace AsteroShoot.Scenes.World.UI.Levels
{
    /// <summary>
    /// Announces the boss; the fight starts through the Globals BossFight signal when the intro
    /// ends.
    /// </summary>
    public class BossFightIntro : CanvasLayer
    {
        public override void _Ready()
        {
            var animation = GetNode<AnimationPlayer>("AnimationPlayer");
            animation.Connect("animation_finished", this, nameof(OnAnimationFinished));
            animation.Play("boss_fight_intro");
        }

        private void OnAnimationFinished(string animationName)
        {
            GetNode("/root/Globals").EmitSignal(nameof(Globals.BossFight));
            QueueFree();
        }
    }
}
