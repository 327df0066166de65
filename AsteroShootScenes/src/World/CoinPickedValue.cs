using Godot;

namespace AsteroShoot.Scenes.World
{
    /// <summary>
    /// Shows the value of a picked coin where it was picked, until its animation ends.
    /// </summary>
    public class CoinPickedValue : Node2D
    {
        public int Value;

        public override void _Ready()
        {
            GetNode<Label>("Value").Text = $"+{Value}";
            var animation = GetNode<AnimationPlayer>("AnimationPlayer");
            animation.Connect("animation_finished", this, nameof(OnAnimationFinished));
            animation.Play("coin_value");
        }

        private void OnAnimationFinished(string animationName)
        {
            QueueFree();
        }
    }
}
