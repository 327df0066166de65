/*
 * Runs the game-over upgrade screen. It plays a chain of panel animations, lets the player spend
 * coins on power, speed and coin-drop upgrades, and toggles sound and music. It also offers retry,
 * continue and a rewarded ad that restarts the round. Upgrades change Globals and then emit
 * ScoreChanged with the Coin type, which comes back into OnScoresChanged to rewrite the labels and
 * button states. The shared SqueezeAnimation child plays the press effects, and Continue has its
 * own squeeze driven by a timer.
 */
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World.Utils;
using Godot;

namespace AsteroShoot.Scenes.World.UI
{
	public class Pause : CanvasLayer
	{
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
		private Node GlobalSingleton;
		private readonly SqueezeAnimation SqueezeAnimation = new SqueezeAnimation();
		private readonly SqueezeAnimation ContinueSqueezeAnimation = new SqueezeAnimation();
		private TalreTra.Utils.GodotTimer ContinueSqueezeTimer;
		/// <summary>
		/// Set on the first tap and never cleared in this class, so repeated taps on Retry or
		/// Continue do nothing.
		/// </summary>
		private bool RetryClicked;
		private bool ContinueClicked;

		public override void _Ready()
		{
			GlobalSingleton = GetNode<Node>("/root/Globals");
			GuideAnimation = GetNode<AnimationPlayer>("DarkBackground/CenterContainer/UpgradePanel/Hand/AnimationPlayer");
			Animation = GetNode<AnimationPlayer>("AnimationPlayer");
			Animation.Connect("animation_finished", this, nameof(OnAnimationFinished));
			Animation.Play("upgrade_panel_appear");

			// Both squeeze helpers are added as children before any button handler, animation
			// callback or timer can call them.
			AddChild(SqueezeAnimation);
			AddChild(ContinueSqueezeAnimation);

			Buttons();
			Labels();
			SetSoundSettings();
			CheckBuyAvailability();
			SetContinueAnimation();

			// Connected after the buttons and labels are fetched, since OnScoresChanged writes to
			// them.
			GlobalSingleton.Connect("ScoreChanged", this, nameof(OnScoresChanged));

			Ads.AdmobAds.Connect("rewarded", this, nameof(OnRewardedCompleted));

			// The high score is raised after Labels has run, so its label is set again here.
			if (Globals.PlayerMainScore > Globals.PlayerHighScore)
				Globals.PlayerHighScore = Globals.PlayerMainScore;
			HighScore.Text = Globals.PlayerHighScore.ToString();

			Ads.LoadBanner();
		}

		private async void OnRewardedCompleted(string currency, int amount)
		{
			// A completed rewarded ad restarts the round in play: boss state and the triple gun
			// are cleared before the reload.
			Game.BossFightIntroduced = false;
			Globals.IsBossFight = false;
			Globals.TripleGun = false;
			Globals.IsGamePlaying = true;

			// The reload is deferred to the next idle frame, so it happens after this signal
			// handler has returned.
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
			// Continue starts hidden; the timed squeeze set up in SetContinueAnimation still
			// targets it.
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
		/// Also called again on every coin change, so it re-fetches the nodes each time before
		/// rewriting all six upgrade texts and the high score.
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

		private void OnAnimationFinished(string animationName)
		{
			// Animations chain here: panel appear squeezes the panel and brings in Continue/Retry,
			// whose appear animation in turn shows an interstitial and starts the hand guide;
			// panel disappear moves Continue/Retry up.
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
		/// Only ever sets buttons to disabled, so a button disabled here is not re-enabled by this
		/// class when coins later rise. A speed level of 30 also disables the speed button whatever
		/// the coins.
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

		private void OnScoresChanged(ScoresTypes type, int value)
		{
			// Score changes are ignored; only coin changes affect levels, prices and what can be
			// bought.
			if (type == ScoresTypes.Score)
				return;

			Labels();
			CheckBuyAvailability();
		}

		private async void OnClosePressed()
		{
			Sounds.PlayTapSound();

			// Waits for any running panel animation so that the close squeeze does not start in
			// the middle of it.
			if (Animation.IsPlaying())
				await ToSignal(Animation, "animation_finished");
			
			SqueezeAnimation.Squeeze(Close, 0.2f, "close");
			// Emitting Coin here makes both this node and the scores panel re-read Globals.
			GlobalSingleton.EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);

			// The guide's hand sits under the upgrade panel.
			if (HasNode("DarkBackground/CenterContainer/UpgradePanel/Hand"))
				GuideAnimation.Play("upgrade_guide_disappear");
		}

		private void OnPowerPressed()
		{
			Sounds.PlayTripleGunSound();
			SqueezeAnimation.Squeeze(PowerUpgrade, 0.15f, "power");
			// The emitted Coin change that follows refreshes levels, prices and which upgrade
			// buttons stay enabled.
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
			// The toggle's new pressed state becomes the global setting, and SetSoundSettings then
			// writes Globals back to both toggles.
			Globals.Sound = Sound.Pressed;

			SetSoundSettings();
		}

		private void OnMusicPressed()
		{
			// Music is switched from the new toggle state before the tap sound plays.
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
			Globals.TripleGun = false;
		}

		private void OnRetryPressed()
		{
			if (RetryClicked)
				return;

			RetryClicked = true;

			Sounds.PlayTapSound();
			// Retry uses the same squeeze tag as Continue.
			SqueezeAnimation.Squeeze(Retry, 0.2f, "continue");
			Globals.TripleGun = false;
		}

		private void SetSoundSettings()
		{
			Sound.Pressed = Globals.Sound;
			Music.Pressed = Globals.Music;
		}

		private void SetContinueAnimation()
		{
			ContinueSqueezeTimer = new TalreTra.Utils.GodotTimer(this)
			{
				Interval = 1500
			};

			// Uses ContinueSqueezeAnimation rather than the shared helper, so the press squeezes
			// and this timed one run on separate nodes.
			ContinueSqueezeTimer.Elapsed += () => ContinueSqueezeAnimation.Squeeze(Continues, 0.2f);
			ContinueSqueezeTimer.Start();
		}
	}
}
