/*
 * Drives the pause overlay: it fills an upgrade panel from Globals, lets the player buy upgrades,
 * toggle sound and music, or retry, which unpauses the scene tree. Its intro is a chain of
 * AnimationPlayer clips run by OnAnimationFinished, which ends with an interstitial ad and a hand
 * guide. Purchases and closing emit a coin ScoreChanged on /root/Globals, and that comes back
 * through OnScoresChanged to refresh labels and buy buttons. A rewarded ad signal resets round
 * flags and reloads the scene. A timer keeps squeezing the Continue button until Retry disposes
 * it.
 */
using Godot;
using System;
using TalreTra.Utils;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World.Utils;
using Ads = AsteroShoot.Scenes.Singletons.Ads;

namespace AsteroShoot.Scenes.World.UI
{
    public class GamePaused : CanvasLayer
    {

        /// <summary>
        /// These fields are assigned in Buttons and Labels, so every handler expects _Ready to have
        /// completed.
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
        /// Target for connecting to and emitting ScoreChanged; emitting on it refreshes this same
        /// overlay.
        /// </summary>
        private Node GlobalSingleton;
        /// <summary>
        /// The timer drives only ContinueSqueezeAnimation, so Retry can free it while
        /// SqueezeAnimation keeps serving button presses.
        /// </summary>
        private readonly SqueezeAnimation SqueezeAnimation = new SqueezeAnimation();
        private readonly SqueezeAnimation ContinueSqueezeAnimation = new SqueezeAnimation();
        private GodotTimer ContinueSqueezeTimer;

 
        /// <summary>
        /// One-shot guards: the first press sets them and later presses return early.
        /// </summary>
        private bool RetryClicked;
        private bool ContinueClicked;

        public override void _Ready()
        {
            GlobalSingleton = GetNode<Node>("/root/Globals");
            GuideAnimation = GetNode<AnimationPlayer>("DarkBackground/CenterContainer/UpgradePanel/Hand/AnimationPlayer");
            Animation = GetNode<AnimationPlayer>("AnimationPlayer");

            // The handler is hooked up before the first clip plays, so that clip's end starts the
            // chain.
            Animation.Connect("animation_finished", this, nameof(OnAnimationFinished));
            Animation.Play("upgrade_panel_appear");
            // The helpers join the tree before anything squeezes through them.
            AddChild(SqueezeAnimation, false);
            AddChild(ContinueSqueezeAnimation, false);
            // Buttons comes first because SetSoundSettings, CheckBuyAvailability and
            // SetContinueAnimation read its fields. Labels must precede the high-score update,
            // which writes to the label it assigns.
            Buttons();
            Labels();
            SetSoundSettings();
            CheckBuyAvailability();
            SetContinueAnimation();
            GlobalSingleton.Connect("ScoreChanged", this, nameof(OnScoresChanged));
            Ads.AdmobAds.Connect("rewarded", this, nameof(OnRewardedCompleted));
            // A score of 1500 over a stored 1000 makes 1500 the new best, and the label is
            // rewritten after Labels showed 1000.
            if (Globals.PlayerMainScore > Globals.PlayerHighScore)
                Globals.PlayerHighScore = Globals.PlayerMainScore;
            HighScore.Text = Globals.PlayerHighScore.ToString();
            Ads.LoadBanner();
        }

        /// <summary>
        /// Resets boss-fight and triple-gun flags, sets the game as playing and reloads the scene;
        /// currency and amount go unused.
        /// </summary>
        private async void OnRewardedCompleted(string currency, int amount)
        {
            Game.BossFightIntroduced = false;
            Globals.IsBossFight = false;
            Globals.TripleGun = false;
            Globals.IsGamePlaying = true;
            // Deferring by one idle frame makes the reload run outside the signal call that
            // invoked this handler.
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
            // Continue is hidden on this screen whatever the ad state.
            Continues.Visible = false;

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
        /// Also run on every coin change through OnScoresChanged, so it fetches the labels again
        /// and copies the current Globals values.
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
        /// The end of the panel clip squeezes the panel and starts the Continue/Retry clip, and the
        /// end of that clip shows an interstitial and the hand guide. Names not listed fall through
        /// with no effect.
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
        /// With 30 coins and a speed price of 45, Speed is disabled. Speed is also disabled at a
        /// level that prints as exactly 30, whatever the coins.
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
        /// Main score changes are ignored. Coin changes refresh the labels and buy buttons.
        /// </summary>
        private void OnScoresChanged(ScoresTypes type, int value)
        {
            if (type == ScoresTypes.Score)
                return;
            // The value argument is ignored, so emitters send 0 only to get this rebuild.
            Labels();
            CheckBuyAvailability();
        }

        /// <summary>
        /// Waits for any running panel clip to end before squeezing Close, so the two animations
        /// don't overlap.
        /// </summary>
        private async void OnClosePressed()
        {

            Sounds.PlayTapSound();
            if (Animation.IsPlaying())
                await ToSignal(Animation, "animation_finished");
            SqueezeAnimation.Squeeze(Close, 0.2f, "close");
            // Triggers OnScoresChanged so labels and buy buttons are rebuilt.
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
            // Plays the guide's disappear clip only while the Hand node that holds the guide
            // player still exists.
            if (HasNode("DarkBackground/CenterContainer/UpgradePanel/Hand"))
                GuideAnimation.Play("upgrade_guide_disappear");
        }

        /// <summary>
        /// Each upgrade handler squeezes its button, upgrades the skill through Globals and emits a
        /// zero coin change so the panel shows the new values.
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
            // Saves the toggled state in Globals, then writes the stored settings back to both
            // buttons.
            Globals.Sound = Sound.Pressed;
            SetSoundSettings();
        }

        private void OnMusicPressed()
        {
            // Music is switched on the new state before the tap sound and the stored setting.
            Sounds.SwitchBackgroundMusic(Music.Pressed);
            Sounds.PlayTapSound();
            Globals.Music = Music.Pressed;
            SetSoundSettings();
        }

        /// <summary>
        /// The guard lets only the first press squeeze the button and clear the triple gun.
        /// </summary>
        private void OnContinuePressed()
        {
            if (ContinueClicked)
                return;
            ContinueClicked = true;
            Sounds.PlayTapSound();
            SqueezeAnimation.Squeeze(Continues, 0.2f, "continue");
            Globals.TripleGun = false;

        }

        private void OnRetryPressed()
        {
            if (RetryClicked)
                return;
            RetryClicked = true;
            // Stops the repeating Continue squeeze by disposing the timer and freeing its node.
            ContinueSqueezeTimer.Dispose();
            ContinueSqueezeAnimation.QueueFree();
            Sounds.PlayTapSound();

            // Cleared here so a rewarded ad counts as unredeemed again.
            Ads.IsRewardedRedeemed = false;

            SqueezeAnimation.Squeeze(Retry, 0.2f, "continue");
            // Unpauses the scene tree as the last step of Retry.
            this.GetTree().Paused = false;
        }

        private void SetSoundSettings()
        {
            Sound.Pressed = Globals.Sound;
            Music.Pressed = Globals.Music;
        }
        /// <summary>
        /// The timer belongs to this node and uses an interval of 1500. Each Elapsed squeezes
        /// Continue through ContinueSqueezeAnimation until Retry disposes the timer.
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
