/*
 * Makes a `Control` jitter around its starting position. `NewShake` parents a repeating `Timer`
 * and a `Tween` to the target, and each timeout eases the target back toward its start before
 * picking a new random offset.
 */
using Godot;

namespace AsteroShoot.Scenes.World.Utils
{
    public class ShakeAnimation : Node
    {
        /// <summary>
        /// Both nodes only run after `NewShake` adds them under the target, since timers and tweens
        /// need to be in the scene tree.
        /// </summary>
        private readonly Timer ShakeFrequency = new Timer();
        private readonly Tween ShakeTween = new Tween();
        private const Tween.TransitionType TransitionType = Tween.TransitionType.Back;
        /// <summary>
        /// Each axis gets a random whole offset in [-30, 30]. For example, a start of (100, 50)
        /// with rolls of -12 and 30 gives a goal of (88, 80).
        /// </summary>
        private const int ShakeStrength = 30;
        private Vector2 TargetInitialPos;
        private Control Target;

        public void NewShake(Node target, float shakeEvery)
        {
            Target = (Control) target;
            // The start is captured once, so offsets are always measured from it and don't drift.
            TargetInitialPos = Target.RectPosition;

            Target.AddChild(ShakeFrequency);
            Target.AddChild(ShakeTween);

            ShakeFrequency.WaitTime = shakeEvery;
            // A Godot `Timer` repeats by default, so this fires every `shakeEvery` seconds until
            // the node is freed.
            ShakeFrequency.Connect("timeout", this, nameof(OnVibrationTimer));
            ShakeFrequency.Start();

            Shake();
        }

        private void Shake()
        {
            var rand = new RandomNumberGenerator();
            rand.Randomize();

            var deviationPos = new Vector2(rand.RandiRange(-1 * ShakeStrength, ShakeStrength),
                rand.RandiRange(-1 * ShakeStrength, ShakeStrength)) + TargetInitialPos;

            ShakeTween.InterpolateProperty(Target, "rect_position", Target.RectPosition, deviationPos,
                ShakeFrequency.WaitTime, TransitionType);
            ShakeTween.Start();
        }

        private void ResetAnimation()
        {
            ShakeTween.InterpolateProperty(Target, "rect_position", Target.RectPosition, TargetInitialPos,
                ShakeFrequency.WaitTime, TransitionType);
            ShakeTween.Start();
        }

        private void OnVibrationTimer()
        {
            ResetAnimation();
            Shake();
        }
    }
}
