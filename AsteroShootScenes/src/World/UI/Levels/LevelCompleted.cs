/*
 * Shows the end-of-level screen. After the fade-in animations it counts the bonus coins into the
 * level earnings, one coin per timer tick. It offers a rewarded ad for a random extra coin reward,
 * then saves scores and reloads the scene. The animation_finished chain drives the count, the
 * rewarded signal adds the reward, and both buttons end in GoToNextLevel.
 */
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World.Utils;
using Godot;

namespace AsteroShoot.Scenes.World.UI.Levels
{
	public class LevelCompleted : CanvasLayer
	{
		private Label BonusCoinLabel;
		private Label LevelEarningsLabel;
		private Label BonusRewarded;
		private Label ContinueLbl;
		private int RewardValue;
		private Button RewardedOrContinue;
		private Button NoThanks;
		/// <summary>
		/// Both counters are copied from Globals when the node is constructed, so the count-up
		/// below changes only these copies.
		/// </summary>
		private int LevelCoinEarnings = Globals.PlayerLevelCoinsScore;
		private int LevelBonusCoin = Globals.PlayerLevelBonusCoins;
		private SqueezeAnimation SqueezeAnimation;
		private TalreTra.Utils.GodotTimer Timer;
		private AnimationPlayer Animation;

		public override void _Ready()
		{
			GetNodes();
			ValuesInit();

			Ads.AdmobAds.Connect("rewarded", this, nameof(OnRewardedCompleted));
			Ads.IsRewardedRedeemed = false;
		}

		private void GetNodes()
		{
			BonusCoinLabel = GetNode<Label>("ShadowBg/MoneyIcon/Value");
			LevelEarningsLabel = GetNode<Label>("ShadowBg/CompleteBack/VertBox/EarnedValue/Control/Value");
			BonusRewarded = GetNode<Label>("ShadowBg/BonusRewarded/Button/Control/Value");
			ContinueLbl = GetNode<Label>("ShadowBg/BonusRewarded/Button/Continue");
			ContinueLbl.Visible = false;
			RewardedOrContinue = GetNode<Button>("ShadowBg/BonusRewarded/Button");
			NoThanks = GetNode<Button>("ShadowBg/NoThanks/NoThanks");
			Animation = GetNode<AnimationPlayer>("AnimationPlayer");

			RewardedOrContinue.Connect("pressed", this, nameof(OnButtonPressed));
			NoThanks.Connect("pressed", this, "NoThanksTap");
			Animation.Connect("animation_finished", this, nameof(OnAnimationFinished));
		}

		private void ValuesInit()
		{
			BonusCoinLabel.Text = string.Format("+ {0}", LevelBonusCoin);
			LevelEarningsLabel.Text = string.Format("+ {0}", LevelCoinEarnings);

			if (Ads.IsRewardedLoaded())
			{
				// Next's upper bound is exclusive, so the reward lies between 150 and 701.
				RewardValue = new System.Random().Next(150, 702);
				BonusRewarded.Text = string.Format("+{0}", RewardValue);
			}
			else ShowContinue();

			RewardedSqueezeAnimation();
		}

		private void OnAnimationFinished(string animationName)
		{
			switch (animationName)
			{
				case "level_completed_fadein_anim":
					Animation.Play("bonus_coin_fadein_anim");
					break;
				case "bonus_coin_fadein_anim":
					CalculateEarnings();
					break;
			}
		}

		private void CalculateEarnings()
		{
			// Each tick moves one coin from bonus to earnings, so their sum stays fixed. For
			// example, bonus 3 and earnings 10 become 2/11, then 1/12, then 0/13, and the next
			// tick stops and disposes the timer and plays the fade-out.
			TalreTra.Utils.GodotTimer timer = new TalreTra.Utils.GodotTimer(10, this)
			{
				AutoReset = true
			};

			timer.Elapsed += () =>
			{
				if (LevelBonusCoin == 0)
				{
					timer.Stop();
					timer.Dispose();
					Animation.Play("bonus_coin_fadeout_anim");
				}
				else
				{
					LevelBonusCoin--;
					BonusCoinLabel.Text = string.Format("+ {0}", LevelBonusCoin);
					LevelCoinEarnings++;
					LevelEarningsLabel.Text = string.Format("+ {0}", LevelCoinEarnings);
				}
			};

			timer.Start();
		}

		private void RewardedSqueezeAnimation()
		{
			SqueezeAnimation = new SqueezeAnimation();

			Timer = new TalreTra.Utils.GodotTimer(this)
			{
				Interval = 1000,
				AutoReset = true,
			};

			// Squeezes the ad-or-continue button on every tick until GoToNextLevel stops the
			// timer.
			Timer.Elapsed += () => SqueezeAnimation.Squeeze(RewardedOrContinue, 0.2f);
			Timer.Start();
		}

		private void ShowContinue()
		{
			ContinueLbl.Visible = true;
			BonusRewarded.Visible = false;
			NoThanks.Disabled = true;
			NoThanks.Visible = false;
		}

		private void OnRewardedCompleted(string _currency, int _amount)
		{
			ShowContinue();
			// The reward is added to the global coin total, while the label shows the reward plus
			// the counted level earnings; the ad's own currency and amount arguments are not used.
			Globals.PlayerCoinsScore += RewardValue;
			LevelEarningsLabel.Text = $"+{RewardValue + LevelCoinEarnings}";

			// The Coin score type lets the scores panel refresh its coin text without the score
			// bounce.
			GetNode("/root/Globals").EmitSignal("ScoreChanged", ScoresTypes.Coin, 0);
		}

		private void OnButtonPressed()
		{
			Sounds.PlayTapSound();

			// Once the reward is redeemed or no ad is loaded, the same button acts as Continue.
			if (Ads.IsRewardedRedeemed || !Ads.IsRewardedLoaded())
				GoToNextLevel();
			else
				Ads.ShowRewarded();
		}

		private void NoThanksTap()
		{
			Sounds.PlayTapSound();

			Ads.ShowInterstitial();
			GoToNextLevel();
		}

		private void GoToNextLevel()
		{
			// Scores are saved before the reload because reloading the scene rebuilds this screen
			// and its counters from Globals.
			Timer?.Stop();
			SqueezeAnimation?.QueueFree();
			Game.ResetRoundValues();
			Globals.SavePlayerScores(Globals.PlayerHighScore, Globals.PlayerCoinsScore, Globals.PlayerLevel);

			GetTree().ReloadCurrentScene();
		}
	}
}
