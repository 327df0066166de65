/*
 * Shows a gift box offering a random 500 to 1000 coins for watching a rewarded ad. The first Open
 * press requests the ad. When the AdmobAds node emits rewarded, the button turns into Continue and
 * the opening animation plays, and the end of that animation credits the coins. A second Open
 * press, or No Thanks (which also requests an interstitial), frees the box. Leaving the tree
 * disposes the pulse timer and adds a level-completed scene to the parent.
 */
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World.Utils;
using TalreTra.Utils;
using Godot;

namespace AsteroShoot.Scenes.World.UI.Levels
{
    public class SurpriseBox : CanvasLayer
    {
        private AnimationPlayer Animation;
        private GodotTimer Timer;

        private Button Open;
        private Button NoThanks;
        private Label GiftValueLbl;

        private int GiftValue;

        /// <summary>
        /// Set by the first Open press; after that, Open only closes the box, whether or not the
        /// reward has arrived.
        /// </summary>
        private bool OpenPressed;

        public override void _Ready()
        {
            this.GetNodes();
            this.SetGiftValue();

            Ads.AdmobAds.Connect("rewarded", this, nameof(this.OnRewardedCompleted));

            Globals.Gift = false;
        }

        private void GetNodes()
        {
            this.Open = this.GetNode<Button>("DarkBg/OpenBtnC/OpenBtn");
            this.Open.Connect("pressed", this, nameof(this.OnOpenPressed));
            this.NoThanks = this.GetNode<Button>("DarkBg/NoThanks/Button");
            this.NoThanks.Connect("pressed", this, nameof(this.OnNoPressed));
            this.GiftValueLbl = this.GetNode<Label>("DarkBg/EarnedValue/Control/Value");
            this.Animation = this.GetNode<AnimationPlayer>("AnimationPlayer");
            this.Animation.Connect("animation_finished", this, nameof(OnAnimationFinished));

            var squeezeAnimation = new SqueezeAnimation();
            this.AddChild(squeezeAnimation, false);

            // Repeats automatically, so the Open button keeps squeezing until the timer is
            // disposed in _ExitTree.
            this.Timer = new GodotTimer(this)
            {
                Interval = 1200,
                AutoReset = true
            };

            this.Timer.Elapsed += () => { squeezeAnimation.Squeeze(this.Open, 0.2f); };

            this.Timer.Start();
        }

        private void SetGiftValue()
        {
            using (var randomGenerator = new RandomNumberGenerator())
            {
                randomGenerator.Randomize();
                // RandiRange includes both ends, so the gift is between 500 and 1000.
                this.GiftValue = randomGenerator.RandiRange(500, 1000);
                this.GiftValueLbl.Text = $"+{this.GiftValue}";
            }
        }

        private void ShowContinue()
        {
            var continueLbl = this.GetNode<Label>("DarkBg/OpenBtnC/OpenBtn/ContinueLbl");
            var openLbl = this.GetNode<Label>("DarkBg/OpenBtnC/OpenBtn/OpenLbl");
            var videoPic = this.GetNode<TextureRect>("DarkBg/OpenBtnC/OpenBtn/VideoPic");

            continueLbl.Visible = true;
            openLbl.Visible = false;
            videoPic.Visible = false;
            this.NoThanks.Visible = false;
        }

        private void OnAnimationFinished(string animationName)
        {
            if (animationName != "gift_box_open_anim") return;

            Globals.PlayerCoinsScore += this.GiftValue;
            // Coins were already added directly above, so the value 0 only notifies listeners;
            // LevelsStatusBar ignores Coin changes.
            this.GetNode<Node>("/root/Globals").EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
        }

        private void OnOpenPressed()
        {
            Sounds.PlayTapSound();

            if (this.OpenPressed)
            {
                this.QueueFree();
                return;
            }

            this.OpenPressed = true;
            Ads.ShowRewarded();
        }

        private void OnNoPressed()
        {
            Sounds.PlayTapSound();

            Ads.ShowInterstitial();
            this.QueueFree();
        }

        /// <summary>
        /// Connected to the AdmobAds rewarded signal in _Ready; the currency and amount are not
        /// used.
        /// </summary>
        private void OnRewardedCompleted(string currency, int amount)
        {
            this.ShowContinue();
            this.Animation.Play("gift_box_open_anim");
        }

        public override void _ExitTree()
        {
            this.Timer.Dispose();
            // Both close paths go through QueueFree, so the level-completed scene appears
            // whichever button was used.
            this.GetParent().AddChild(Globals.LevelCompletedScene.Instance());
        }
    }
}
