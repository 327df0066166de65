/*
 * Drives the opening screen: it wires the start and settings buttons, the upgrade shop, the sound
 * and music toggles and a rewarded-ad coin bonus, all backed by static state in Globals. Shop and
 * coin changes go out as a "ScoreChanged" signal on the Globals node, and OnScoresChanged answers
 * it by refreshing the level and price labels and re-enabling or disabling the upgrade buttons.
 * Pressing start plays the "home_ui_disappear" animation. When that animation finishes, the game
 * guide scene is added to the parent and this screen frees itself.
 */
using Godot;
using System;
using TalreTra.Utils;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World.Utils;

namespace AsteroShoot.Scenes.World.UI
{
    /// <summary>
    /// Logic of Home screen. The first screen in game.
    /// </summary>
    public class Home : CanvasLayer
    {
        Button Start, Settings, Close, PowerUpgrade,
         SpeedUpgrade, CoinsUpgrade, Sound, Music, RewardedOrContinue, NoThanks;
        Label BonusCoinLabel, LevelEarningsLabel, BonusRewarded,
        ContinueLbl, PowerLevel, SpeedLevel, CoinsLevel, PowerPrice, SpeedPrice, CoinsPrice;
        readonly SqueezeAnimation SqueezeAnimation = new SqueezeAnimation();
        readonly SqueezeAnimation SettingsSqueeze = new SqueezeAnimation();
        /// <summary>
        /// Created in RewardedSqueezeAnimation rather than at declaration, and squeezes the reward
        /// button on each tick of Timer.
        /// </summary>
        SqueezeAnimation RewardedSqueeze;
        readonly SqueezeAnimation SqueezeAnimation4 = new SqueezeAnimation();
        readonly SqueezeAnimation LogoSqueeze = new SqueezeAnimation();
        GodotTimer Timer;
        AnimationPlayer Animation;
        CenterContainer CCRewarded;
        /// <summary>
        /// These initializers read Globals once, when the node is constructed, so later changes in
        /// Globals are not reflected here.
        /// </summary>
        int LevelCoinEarnings = Globals.PlayerLevelCoinsScore;
        int LevelBonusCoin = Globals.PlayerLevelBonusCoins;
        int PlayerLev = Globals.PlayerLevel, RewardValue;
        ColorRect SettingsRect;

        Node GlobalSingleton;

        public override void _Ready()
        {
            // QueueFree only defers deletion to the end of the frame, so the setup below still
            // runs for this frame.
            if (Globals.IsGamePlaying)
            {
                QueueFree();
            }

            GlobalSingleton = GetNode<Node>("/root/Globals");
            AddChild(SqueezeAnimation, false);
            AddChild(SettingsSqueeze, false);

            AddChild(LogoSqueeze, false);
            // Buttons must run before Labels, SetSoundSettings, CheckBuyAvailability and
            // ValuesInit, because those read the button and label fields it assigns.
            Buttons();
            Labels();
            SetSoundSettings();
            // The ad plugin's "rewarded" signal credits the bonus; the redeemed flag is reset so
            // that the offer is live for this visit to the screen.
            Ads.AdmobAds.Connect("rewarded", this, nameof(OnRewardedCompleted));
            Ads.IsRewardedRedeemed = false;
            CheckBuyAvailability();
            GlobalSingleton.Connect("ScoreChanged", this, nameof(OnScoresChanged));

            Animation = GetNode<AnimationPlayer>("AnimationPlayer");
            SettingsRect = GetNode<ColorRect>("SettingsCL/ColorRect");
            Animation.Connect("animation_finished", this, nameof(OnAnimationFinished));
            GetNode("/root/Globals").Connect("ConsentResult", this, nameof(OnConsent));
            // Start and Settings are looked up here, before SetStartAnimation, whose timers
            // squeeze these two buttons.
            Start = GetNode<Button>("StartCenter/Start");
            Settings = GetNode<Button>("SettingsCenter/Settings");
            Start.Connect("pressed", this, nameof(OnStart));
            Settings.Connect("pressed", this, nameof(OnSettings));
            ValuesInit();
            SetStartAnimation();
        }

        void Buttons()
        {
            Close = GetNode<Button>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/Close");

            PowerUpgrade = GetNode<Button>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/UpgradeButtons/Power");
            SpeedUpgrade = GetNode<Button>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/UpgradeButtons/Speed");
            CoinsUpgrade = GetNode<Button>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/UpgradeButtons/Money");

            Sound = GetNode<Button>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/Sound");
            Music = GetNode<Button>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/Music");
            BonusRewarded = GetNode<Label>("SettingsCL/ColorRect/CC/VB/BonusRewarded/Button/Control/Value");
            ContinueLbl = GetNode<Label>("SettingsCL/ColorRect/CC/VB/BonusRewarded/Button/Continue");
            ContinueLbl.Visible = false;
            RewardedOrContinue = GetNode<Button>("SettingsCL/ColorRect/CC/VB/BonusRewarded/Button");
            CCRewarded = GetNode<CenterContainer>("SettingsCL/ColorRect/CC/VB/BonusRewarded");

            RewardedOrContinue.Connect("pressed", this, nameof(OnButtonPressed));
            Close.Connect("pressed", this, nameof(OnClosePressed));

            PowerUpgrade.Connect("pressed", this, nameof(OnPowerPressed));
            SpeedUpgrade.Connect("pressed", this, nameof(OnSpeedPressed));
            CoinsUpgrade.Connect("pressed", this, nameof(OnMoneyPressed));

            Sound.Connect("pressed", this, nameof(OnSoundPressed));
            Music.Connect("pressed", this, nameof(OnMusicPressed));
        }

        void ValuesInit()
        {

            if (Ads.IsRewardedLoaded())
            {
                // Random.Next excludes its upper bound, so the bonus ranges from 150 to 701
                // inclusive, for example "+523".
                RewardValue = new Random().Next(150, 702);
                BonusRewarded.Text = $"+{RewardValue}";
            }
            else
            {
                RewardValue = new Random().Next(150, 702);
                BonusRewarded.Text = $"+{RewardValue}";
            }

            RewardedSqueezeAnimation();
        }

        void RewardedSqueezeAnimation()
        {
            RewardedSqueeze = new SqueezeAnimation();
            AddChild(RewardedSqueeze, false);

            // AutoReset makes this a repeating timer. Passing this ties the timer to the Home
            // node.
            Timer = new GodotTimer(this)
            {
                Interval = 1000,
                AutoReset = true
            };

            Timer.Elapsed += () =>
            {
                RewardedSqueeze.Squeeze(RewardedOrContinue, 0.2f);
            };

            Timer.Start();
        }

        void ShowContinue()
        {
            ContinueLbl.Visible = false;
            BonusRewarded.Visible = true;
        }

        /// <summary>
        /// The currency and amount from the ad are ignored. The credited value is the RewardValue
        /// rolled in ValuesInit.
        /// </summary>
        void OnRewardedCompleted(string _currency, int _amount)
        {
            CCRewarded.Visible = false;
            Globals.PlayerCoinsScore += RewardValue;

            // Emitting ScoreChanged lets other listeners, including OnScoresChanged here, refresh
            // their coin displays.
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);

            CheckBuyAvailability();
        }

        /// <summary>
        /// If the bonus was already redeemed or no ad is loaded, the offer is hidden instead of
        /// showing an ad.
        /// </summary>
        void OnButtonPressed()
        {
            Sounds.PlayTapSound();

            if (Ads.IsRewardedRedeemed || !Ads.IsRewardedLoaded())
            {
                CCRewarded.Visible = false;
                return;
            }

            Ads.ShowRewarded();
        }

        void OnScoresChanged(ScoresTypes type, int value)
        {
            // Events whose type is the enum's zero value are ignored. Any other type refreshes the
            // labels and the buy buttons.
            if (type == default(ScoresTypes)) { return; }
            Labels();
            CheckBuyAvailability();
        }

        /// <summary>
        /// Re-fetches the label nodes on every call and writes the current levels and prices from
        /// Globals.
        /// </summary>
        void Labels()
        {
            PowerLevel = GetNode<Label>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/NumbersGrid/PowerLevelNumber");
            SpeedLevel = GetNode<Label>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/NumbersGrid/SpeedLevelNumber");
            CoinsLevel = GetNode<Label>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/NumbersGrid/MoneyLevelNumber");
            PowerPrice = GetNode<Label>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/NumbersGrid/PowerPriceNumber");
            SpeedPrice = GetNode<Label>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/NumbersGrid/SpeedPriceNumber");
            CoinsPrice = GetNode<Label>("SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/NumbersGrid/MoneyPriceNumber");

            PowerLevel.Text = Globals.PowerLevel.ToString();
            SpeedLevel.Text = Globals.SpeedLevel.ToString();
            CoinsLevel.Text = Globals.CoinsDropLevel.ToString();
            PowerPrice.Text = Globals.PowerLevelPrice.ToString();
            SpeedPrice.Text = Globals.SpeedLevelPrice.ToString();
            CoinsPrice.Text = Globals.CoinsDropLevelPrice.ToString();
        }

        /// <summary>
        /// Each upgrade button is enabled only when the coins cover its price. For example, with
        /// 300 coins and a power price of 400, Power is disabled.
        /// </summary>
        void CheckBuyAvailability()
        {
            if (Globals.PlayerCoinsScore < Globals.PowerLevelPrice)
            {
                PowerUpgrade.Disabled = true;
            }
            else PowerUpgrade.Disabled = false;

            if (Globals.PlayerCoinsScore < Globals.SpeedLevelPrice)
            {
                SpeedUpgrade.Disabled = true;
            }
            else SpeedUpgrade.Disabled = false;

            // This cap check comes after the affordability check so that it overrides it. Speed
            // level 30 disables the button even when coins suffice.
            if (Globals.SpeedLevel.ToString() == "30")
            {
                SpeedUpgrade.Disabled = true;
            }

            if (Globals.PlayerCoinsScore < Globals.CoinsDropLevelPrice)
            {
                CoinsUpgrade.Disabled = true;
            }
            else CoinsUpgrade.Disabled = false;
        }

        async void OnClosePressed()
        {
            Sounds.PlayTapSound();
            // Progress is saved before the panel hides, so the coins spent on upgrades persist.
            Globals.SavePlayerScores(Globals.PlayerHighScore, Globals.PlayerCoinsScore, Globals.PlayerLevel);
            SqueezeAnimation.Squeeze(SettingsRect, 0.2f, "close");
            // The panel is hidden right after the squeeze starts, without waiting for the
            // animation.
            SettingsRect.Visible = false;
        }

        void OnPowerPressed()
        {
            Sounds.PlayTripleGunSound();
            SqueezeAnimation.Squeeze(PowerUpgrade, 0.15f, "power");
            // The ScoreChanged emit below routes through OnScoresChanged, which refreshes the
            // labels and the buttons after the upgrade.
            Globals.UpgradeSkill(SkillsTypes.Power);
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
        }

        void OnSpeedPressed()
        {
            Sounds.PlayTripleGunSound();
            SqueezeAnimation.Squeeze(SpeedUpgrade, 0.15f, "speed");
            Globals.UpgradeSkill(SkillsTypes.Speed);
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
        }

        void OnMoneyPressed()
        {
            Sounds.PlayTripleGunSound();
            SqueezeAnimation.Squeeze(CoinsUpgrade, 0.15f, "money");
            Globals.UpgradeSkill(SkillsTypes.CoinsDrop);
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
        }

        void OnSoundPressed()
        {
            Sounds.PlayTapSound();
            // Stores the toggle's new state in Globals, then SetSoundSettings writes it back to
            // the buttons so that the UI and Globals agree.
            Globals.Sound = Sound.Pressed;
            SetSoundSettings();
        }

        void OnMusicPressed()
        {
            // The background music is switched from the toggle's new state before that state is
            // stored in Globals.
            Sounds.SwitchBackgroundMusic(Music.Pressed);
            Sounds.PlayTapSound();
            Globals.Music = Music.Pressed;
            SetSoundSettings();
        }

        void SetSoundSettings()
        {
            Sound.Pressed = Globals.Sound;
            Music.Pressed = Globals.Music;
        }

        /// <summary>
        /// Plays the asteroid intro whenever Globals reports a consent result, whatever its value.
        /// </summary>
        void OnConsent(bool result)
        {
            GetNode<AnimationPlayer>("Asteroid/AnimationPlayer").Play("home_animation");
        }

        void OnStart()
        {
            // Presses are ignored while Globals.CanInput is false. Otherwise an interstitial is
            // requested and the exit animation starts, whose finish is handled in
            // OnAnimationFinished.
            if (!Globals.CanInput) return;
            Globals.IsVisible = true;
            Sounds.PlayTapSound();
            Ads.ShowInterstitial();
            Animation.Play("home_ui_disappear");
        }

        void OnSettings()
        {
            SettingsRect.Visible = true;
            // Opening settings emits ScoreChanged so that the panel's labels and buy buttons show
            // current values.
            GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
        }

        void SetStartAnimation()
        {
            // Three one-shot timers squeeze the start button, the settings button and the logo.
            // The first two share a delay, and the logo's is longer. They go through Godot's
            // dynamic Call rather than direct method calls.
            new GodotTimer(600, this)
            {
                Elapsed = () =>
                {
                    SqueezeAnimation.Call("Squeeze", Start, 0.5f, "none");
                }
            }.Start();

            new GodotTimer(600, this)
            {
                Elapsed = () =>
                {
                    SettingsSqueeze.Call("Squeeze", Settings, 0.6f, "none");
                }
            }.Start();

            new GodotTimer(2000, this)
            {
                Elapsed = () =>
                {
                    LogoSqueeze.Call("Squeeze", GetNode("LogoCenter/Logo"), 1f, "none");
                }
            }.Start();
        }

        void OnAnimationFinished(string animationName)
        {
            // Only the exit animation started by OnStart hands over to the game guide. Any other
            // animation finishing is ignored.
            if (animationName != "home_ui_disappear") return;
            GetParent().AddChild(Globals.GameGuide.Instance());
            QueueFree();
        }
    }
}
