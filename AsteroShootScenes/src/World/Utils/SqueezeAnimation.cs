/*
 * Plays a two-step squash on a `Control` and then runs an optional follow-up action. `Squeeze`
 * tweens `rect_scale` to (1.1, 0.85), and when that ends `OnSqueezeTweenEnd` re-targets the same
 * tween back to (1, 1). After the second step, `CleanNode` frees the tween and clears the busy
 * flag before `OnMessage` runs the action named by `message`. Calls made while a squeeze is
 * running are dropped.
 */
using AsteroShoot.Scenes.Singletons;
using Godot;

namespace AsteroShoot.Scenes.World.Utils
{
    public class SqueezeAnimation : Node
    {
        private Tween SqueezeTween;
        private readonly Tween.TransitionType SqueezeTransitionType = Tween.TransitionType.Elastic;
        private readonly Vector2 SqueezeTo = new Vector2(1.1f, 0.85f);
        private const Tween.EaseType EaseInType = Tween.EaseType.In;
        private const Tween.EaseType EaseOutType = Tween.EaseType.Out;
        /// <summary>
        /// True from the start of `Squeeze` until `CleanNode`, which blocks overlapping squeezes on
        /// this instance.
        /// </summary>
        private bool IsAnimation;

        private Control Target;
        private float Duration;
        private string Message;

        public void Squeeze(Control target, float duration, string message = null)
        {
            if (IsAnimation)
                return;

            // A fresh tween is made on each call because `CleanNode` frees the previous one.
            SqueezeTween = new Tween();
            Target = target;
            Duration = duration;
            Message = message;

            SqueezeTween.InterpolateProperty(Target, "rect_scale", Target.RectScale, SqueezeTo, Duration,
                SqueezeTransitionType, EaseInType);
            // The handler is swapped after the first step; without the `Disconnect` below, the
            // return step would trigger `OnSqueezeTweenEnd` again and loop.
            SqueezeTween.Connect("tween_all_completed", this, nameof(OnSqueezeTweenEnd));
            Target.AddChild(SqueezeTween);
            SqueezeTween.Start();
            
            IsAnimation = true;
        }

        private void OnSqueezeTweenEnd()
        {
            // Starts from the current scale rather than the squeeze goal, so the return begins
            // wherever the elastic step stopped.
            SqueezeTween.InterpolateProperty(Target, "rect_scale", Target.RectScale, new Vector2(1, 1), Duration,
                SqueezeTransitionType, EaseOutType);
            SqueezeTween.Disconnect("tween_all_completed", this, nameof(OnSqueezeTweenEnd));
            SqueezeTween.Connect("tween_all_completed", this, nameof(CleanNode));

            SqueezeTween.Start();
        }

        private void CleanNode()
        {
            // The tween is detached and freed, and the flag is reset, before the follow-up action
            // runs, so a scene reload in "retry" happens after cleanup.
            Target.RemoveChild(SqueezeTween);
            SqueezeTween.StopAll();
            SqueezeTween.QueueFree();
            IsAnimation = false;

            OnMessage();
        }
        private void OnMessage()
        {
            // A null or unknown message matches no case, so the squeeze ends with no further
            // action.
            switch (Message)
            {
                case "close":
                    Globals.SaveSettings();
                    Globals.SavePlayerScores(Globals.PlayerHighScore, Globals.PlayerCoinsScore, Globals.PlayerLevel);
                    
                    // The screen that owns the "Animation" player sits four levels above the
                    // target; Home's settings panel has none there, and is hidden by Home itself.
                    var animation = Target.GetParent().GetParent().GetParent().GetParent().Get("Animation") as AnimationPlayer;
                    animation?.Play("upgrade_panel_disappear");
                    break;
                case "retry":
                    Globals.SaveSettings();
                    Globals.SavePlayerScores(Globals.PlayerHighScore, Globals.PlayerCoinsScore, Globals.PlayerLevel);
                    // Only the current run's score is cleared; the high score, coins and level
                    // were saved just above.
                    Globals.PlayerMainScore = 0;

                    Ads.HideBanner();
                    Ads.ShowInterstitial();

                    // Reloading the scene rebuilds the level, which starts the new run.
                    GetTree().ReloadCurrentScene();
                    break;
                case "continue":
                    Globals.SaveSettings();
                    Globals.SavePlayerScores(Globals.PlayerHighScore, Globals.PlayerCoinsScore, Globals.PlayerLevel);

                    Ads.HideBanner();
                    // Unlike "retry", this neither reloads nor resets the score, so play can
                    // resume from the current state.
                    Ads.ShowRewarded();
                    break;
            }
        }
    }
}
