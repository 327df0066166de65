/*
 * Drives the game-over overlay: it fills an upgrade panel from Globals, lets the player buy
 * upgrades, toggle sound and music, retry, or continue after a rewarded ad. The intro is a chain
 * of AnimationPlayer clips run by OnAnimationFinished, which ends with an interstitial ad and a
 * hand guide animation. Each purchase or close emits ScoreChanged with a coin type on the
 * /root/Globals node, and that loops back to OnScoresChanged to rebuild the labels and buy
 * buttons. The rewarded signal from AdmobAds resets round flags and reloads the scene. A repeating
 * timer keeps squeezing the Continue button until Retry stops it.
 */
using Godot;
using System;
using AsteroShoot.Scenes.World.Utils;
using AsteroShoot.Scenes.Singletons;
using TalreTra.Utils;
using Ads = AsteroShoot.Scenes.Singletons.Ads;

namespace AsteroShoot.Scenes.World.UI
{
    public class GameOver : CanvasLayer
    {

        /// <summary>
        /// Filled by Buttons and Labels during _Ready and null before that, so every handler
        /// depends on _Ready having run.
        /// </summary>
        private Button Close;
        private Button PowerUpgrade;
        private Button SpeedUpgrade;
        private Button CoinsUpgrade;
        private Button Sound;
        private Button Music;
        private Button Continues;
        private Button Retry;

        private Label PowerLevel;
        private Label SpeedLevel;
        private Label CoinsLevel;

        private Label PowerPrice;
        private Label SpeedPrice;
        private Label CoinsPrice;

        private Label HighScore;

        private AnimationPlayer Animation;
        private AnimationPlayer GuideAnimation;

        /// <summary>
        /// This node carries the ScoreChanged signal, which this class both listens to and emits to
        /// trigger its own refresh.
        /// </summary>
        private Node GlobalSingleton;

        /// <summary>
        /// One-off presses use this helper, while ContinueSqueezeAnimation is driven only by the
        /// timer, so Retry can free that one and leave this one working.
        /// </summary>
        private readonly SqueezeAnimation SqueezeAnimation = new SqueezeAnimation();
        private readonly SqueezeAnimation ContinueSqueezeAnimation = new SqueezeAnimation();

        private GodotTimer ContinueSqueezeTimer;

      

        /// <summary>
        /// Set on the first press so that any later press of Retry or Continue is ignored; nothing
        /// in this class clears them.
        /// </summary>
        private bool RetryClicked;
        private bool ContinueClicked;

        public override void _Ready()
        {
            GlobalSingleton = GetNode<Node>("/root/Globals");
            GuideAnimation = GetNode<AnimationPlayer>("DarkBackground/CenterContainer/UpgradePanel/Hand/AnimationPlayer");
            Animation = GetNode<AnimationPlayer>("AnimationPlayer");
            // Connected before Play so the end of the first clip reaches OnAnimationFinished and
            // the intro chain starts.
            Animation.Connect("animation_finished", this, nameof(OnAnimationFinished));
            Animation.Play("upgrade_panel_appear");

            // The helpers become children here, before any handler or the timer calls Squeeze on
            // them.
            AddChild(SqueezeAnimation, false);
            AddChild(ContinueSqueezeAnimation, false);
            // Order matters here: Buttons must run before SetSoundSettings, CheckBuyAvailability
            // and SetContinueAnimation, which use the button fields, and Labels must run before
            // the high-score line below, which writes to the HighScore label Labels fetches.
            Buttons();
            Labels();
            SetSoundSettings();
            CheckBuyAvailability();
            SetContinueAnimation();
            GlobalSingleton.Connect("ScoreChanged", this, nameof(OnScoresChanged));
            Ads.AdmobAds.Connect("rewarded", this, nameof(OnRewardedCompleted));
            // A round score of 1200 against a best of 900 raises the best to 1200, and the label
            // Labels filled with 900 is then rewritten.
            if (Globals.PlayerMainScore > Globals.PlayerHighScore)
                Globals.PlayerHighScore = Globals.PlayerMainScore;
            HighScore.Text = Globals.PlayerHighScore.ToString();
            Ads.LoadBanner();

        }

        /// <summary>
        /// Clears boss-fight and triple-gun state, marks the game as playing and reloads the scene
        /// so play resumes. The currency and amount arguments are not read.
        /// </summary>
        private async void OnRewardedCompleted(string currency, int amount)
        {
            Game.BossFightIntroduced = false;
            Globals.IsBossFight = false;
            Globals.TripleGun = false;
            Globals.IsGamePlaying = true;
            // Waits one idle frame, so the reload runs after the signal dispatch that called this
            // method has returned.
            await ToSignal(GetTree(), "idle_frame");
            GetTree().ReloadCurrentScene();
        }

        private void Buttons()
        {
            Close = GetNode<Button>("DarkBackground/CenterContainer/UpgradePanel/Close");
            PowerUpgrade = GetNode<Button>("DarkBackground/CenterContainer/UpgradePanel/UpgradeButtons/Power");
            SpeedUpgrade = GetNode<Button>("DarkBackground/CenterContainer/UpgradePanel/UpgradeButtons/Speed");
            CoinsUpgrade = GetNode<Button>("DarkBackground/CenterContainer/UpgradePanel/UpgradeButtons/Money");
            Sound = GetNode<Button>("DarkBackground/CenterContainer/UpgradePanel/Sound");
            Music = GetNode<Button>("DarkBackground/CenterContainer/UpgradePanel/Music");

            Continues = GetNode<Button>("ContinueCenter/ContinueContainer/Continue");
            Retry = GetNode<Button>("RetryCenter/RetryContainer/Retry");
            // Continue shows only when a rewarded ad is loaded and not yet redeemed; Retry clears
            // IsRewardedRedeemed so a later game over can offer it again.
            Continues.Visible = Ads.IsRewardedLoaded() && !Ads.IsRewardedRedeemed;
            Close.Connect("pressed", this, nameof(OnClosePressed));
            PowerUpgrade.Connect("pressed", this, nameof(OnPowerPressed));
            SpeedUpgrade.Connect("pressed", this, nameof(OnSpeedPressed));
            CoinsUpgrade.Connect("pressed", this, nameof(OnMoneyPressed));
            Sound.Connect("pressed", this, nameof(OnSoundPressed));
            Music.Connect("pressed", this, nameof(OnMusicPressed));
            Continues.Connect("pressed", this, nameof(OnContinuePressed));
            Retry.Connect("pressed", this, nameof(OnRetryPressed));
        }

        /// <summary>
        /// Called again from OnScoresChanged, so each refresh repeats the node lookups before
        /// copying levels, prices and high score from Globals.
        /// </summary>
        private void Labels()
        {
            PowerLevel = GetNode<Label>("DarkBackground/CenterContainer/UpgradePanel/NumbersGrid/PowerLevelNumber");
            SpeedLevel = GetNode<Label>("DarkBackground/CenterContainer/UpgradePanel/NumbersGrid/SpeedLevelNumber");
            CoinsLevel = GetNode<Label>("DarkBackground/CenterContainer/UpgradePanel/NumbersGrid/MoneyLevelNumber");

            PowerPrice = GetNode<Label>("DarkBackground/CenterContainer/UpgradePanel/NumbersGrid/PowerPriceNumber");
            SpeedPrice = GetNode<Label>("DarkBackground/CenterContainer/UpgradePanel/NumbersGrid/SpeedPriceNumber");
            CoinsPrice = GetNode<Label>("DarkBackground/CenterContainer/UpgradePanel/NumbersGrid/MoneyPriceNumber");

            HighScore = GetNode<Label>("HighScoreNumberCenter/HighScore");
            PowerLevel.Text = Globals.PowerLevel.ToString();
            SpeedLevel.Text = Globals.SpeedLevel.ToString();
            CoinsLevel.Text = Globals.CoinsDropLevel.ToString();
            PowerPrice.Text = Globals.PowerLevelPrice.ToString();
            SpeedPrice.Text = Globals.SpeedLevelPrice.ToString();
            CoinsPrice.Text = Globals.CoinsDropLevelPrice.ToString();
            HighScore.Text = Globals.PlayerHighScore.ToString();


        }

        /// <summary>
        /// Panel appear is followed by a squeeze of the panel and the Continue/Retry clip, and the
        /// end of that clip shows an interstitial and starts the guide; other clip names do
        /// nothing.
        /// </summary>
        private void OnAnimationFinished(string animationName)
        {
            switch (animationName)
            {
                case "upgrade_panel_appear":
                    SqueezeAnimation.Squeeze(GetNode<Control>("DarkBackground/CenterContainer"), 0.2f);
                    Animation.Play("continue_retry_appear");
                    break;
                case "upgrade_panel_disappear":
                    Animation.Play("continue_retry_up");
                    break;
                case "continue_retry_appear":
                    Ads.ShowInterstitial();
                    GuideAnimation.Play("upgrade_guide");
                    break;
            }
        }

        /// <summary>
        /// Disables each upgrade the player can't afford; for example, 40 coins against a power
        /// price of 50 disables Power. Speed is also disabled when its level prints as exactly 30.
        /// </summary>
        private void CheckBuyAvailability()
        {
            if (Globals.PlayerCoinsScore < Globals.PowerLevelPrice)
                PowerUpgrade.Disabled = true;
            if (Globals.PlayerCoinsScore < Globals.SpeedLevelPrice)
                SpeedUpgrade.Disabled = true;
            if (Globals.SpeedLevel.ToString() == "30")
                SpeedUpgrade.Disabled = true;
            if (Globals.PlayerCoinsScore < Globals.CoinsDropLevelPrice)
                CoinsUpgrade.Disabled = true;
        }

        /// <summary>
        /// Main score changes are ignored. Coin changes refresh the labels and the buy buttons.
        /// </summary>
        private void OnScoresChanged(ScoresTypes type, int value)
        {
            if (type == ScoresTypes.Score)
                return;
            // The value is not read, which is why the handlers below emit 0 just to trigger this
            // refresh.
            Labels();
            CheckBuyAvailability();
        }

        /// <summary>
        /// Declared async so it can wait for a running panel clip to finish before squeezing Close,
        /// which keeps the two animations from overlapping.
        /// </summary>
        private async void OnClosePressed()
        {

            Sounds.PlayTapSound();
            if (Animation.IsPlaying())
                await ToSignal(Animation, "animation_finished");
            SqueezeAnimation.Squeeze(Close, 0.2f, "close");
            // Routes back through OnScoresChanged to refresh labels and buy buttons.
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
            // The guide player sits under Hand, so its disappear clip plays only while that node
            // is still in the tree.
            if (HasNode("DarkBackground/CenterContainer/UpgradePanel/Hand"))
                GuideAnimation.Play("upgrade_guide_disappear");
        }

        /// <summary>
        /// Each upgrade handler squeezes its button with a tag and asks Globals to upgrade the
        /// skill, then emits a zero coin change so the new level, price and availability appear.
        /// </summary>
        private void OnPowerPressed()
        {
            Sounds.PlayTripleGunSound();
            SqueezeAnimation.Squeeze(PowerUpgrade, 0.15f, "power");
            Globals.UpgradeSkill(SkillsTypes.Power);
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
        }

        private void OnSpeedPressed()
        {
            Sounds.PlayTripleGunSound();
            SqueezeAnimation.Squeeze(SpeedUpgrade, 0.15f, "speed");
            Globals.UpgradeSkill(SkillsTypes.Speed);
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
        }

        private void OnMoneyPressed()
        {
            Sounds.PlayTripleGunSound();
            SqueezeAnimation.Squeeze(CoinsUpgrade, 0.15f, "money");
            Globals.UpgradeSkill(SkillsTypes.CoinsDrop);
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
        }

        private void OnSoundPressed()
        {
            Sounds.PlayTapSound();
            // Stores the toggle's new state, then writes the stored settings back to both buttons.
            Globals.Sound = Sound.Pressed;
            SetSoundSettings();
        }

        private void OnMusicPressed()
        {
            // Switches the music with the new state before the tap sound plays and the setting is
            // saved.
            Sounds.SwitchBackgroundMusic(Music.Pressed);
            Sounds.PlayTapSound();
            Globals.Music = Music.Pressed;
            SetSoundSettings();
        }

        private void OnContinuePressed()
        {
            if (ContinueClicked)
                return;
            ContinueClicked = true;
            Sounds.PlayTapSound();
            SqueezeAnimation.Squeeze(Continues, 0.2f, "continue");
            // Only the first press gets here: it squeezes the button and turns off the triple gun.
            Globals.TripleGun = false;

        }

        private void OnRetryPressed()
        {
            if (RetryClicked)
                return;
            RetryClicked = true;
            // Disposes the timer and frees the node it drives, which stops the repeating Continue
            // squeeze before round values are reset.
            ContinueSqueezeTimer.Dispose();
            ContinueSqueezeAnimation.QueueFree();
            Sounds.PlayTapSound();
            Game.ResetRoundValues();

            Ads.IsRewardedRedeemed = false;

            SqueezeAnimation.Squeeze(Retry, 0.2f, "retry");

        }

        private void SetSoundSettings()
        {
            Sound.Pressed = Globals.Sound;
            Music.Pressed = Globals.Music;
        }
        /// <summary>
        /// Builds a timer owned by this node with an interval of 1500. Each Elapsed squeezes
        /// Continue through ContinueSqueezeAnimation until OnRetryPressed disposes the timer.
        /// </summary>
        private void SetContinueAnimation()
        {
            ContinueSqueezeTimer = new GodotTimer(this)
            {
                Interval = 1500
            };
            ContinueSqueezeTimer.Elapsed += () => { ContinueSqueezeAnimation.Squeeze(Continues, 0.2f); };
            ContinueSqueezeTimer.Start();
        }

    }
}
