using AsteroShoot.Scenes.Singletons;
using Godot;

namespace AsteroShoot.Scenes.World
{
    /// <summary>
    /// Shows how to play, added by Home on start. Play starts when its animation ends.
    /// </summary>
    public class GameGuide : CanvasLayer
    {
        public override void _Ready()
        {
            var animation = GetNode<AnimationPlayer>("AnimationPlayer");
            animation.Connect("animation_finished", this, nameof(OnAnimationFinished));
            animation.Play("game_guide");
        }

        private void OnAnimationFinished(string animationName)
        {
            Globals.IsGamePlaying = true;
            QueueFree();
        }
    }
}
