/*
 * Tests for the end of a round: game over on a collision, Continue after a rewarded video, the
 * shop and Retry on the game over and pause screens, and the pacing of both ad back ends. Each
 * test opens its own Run inside using, drives it with text commands such as touch, press, wait and
 * focus_out, then checks static values on Globals, Game and Ads, labels found by node path, and
 * the printed output. GameOver is internal static so other test classes can reuse it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World;
using AsteroShoot.Scenes.World.UI;
using Godot;
using Godot.Plugins;
using Xunit;
using Player = AsteroShoot.Scenes.Player.Player;

namespace AsteroShoot.Tests
{
    public class EndTests
    {
        /// <summary>
        /// Path of the upgrade shop, appended to the path of either the game over screen or the
        /// pause screen, since both hold the same panel.
        /// </summary>
        private const string Panel = "/DarkBackground/CenterContainer/UpgradePanel/";

        /// <summary>
        /// An asteroid reaches the ship; returns the game over screen's path.
        /// </summary>
        internal static string GameOver(Run run)
        {
            // The touch puts an asteroid against the ship's area, and the 0.05 s wait lets the
            // game react before the screen is looked up; Single throws unless exactly one GameOver
            // exists.
            run.Input($"touch {run.Asteroid().GetPath()} /root/Game/Player/ShipArea", "wait 0.05");
            return run.All<GameOver>().Single().GetPath();
        }

        [Fact]
        public void AnAsteroidBlowsTheShipUpAndContinueAfterARewardedVideoGoesOnWithTheRound()
        {
            using var run = new Run();
            // One asteroid shot before the crash gives the score of 1 that the high score and its
            // label are checked against.
            run.Play().Shoot(run.Asteroid());
            var over = GameOver(run);
            Assert.False(Globals.IsGamePlaying);
            Assert.Empty(run.All<Player>());
            Assert.Single(run.All<ExplosionParticle>());
            Assert.Equal(1, Globals.PlayerHighScore);
            Assert.Equal("1", run.Node<Label>(over + "/HighScoreNumberCenter/HighScore").Text);
            Assert.True(((AdMob) Ads.AdmobAds).BannerShown);

            // Continue plays a rewarded video and keeps the round: the score still reads 1 and no
            // Home screen appears.
            run.Input("press " + over + "/ContinueCenter/ContinueContainer/Continue", "wait 0.5");
            Assert.Contains("rewarded video played", run.Output);
            Assert.False(((AdMob) Ads.AdmobAds).BannerShown);
            Assert.True(Globals.IsGamePlaying);
            Assert.Empty(run.All<GameOver>());
            Assert.Empty(run.All<Home>());
            Assert.Single(run.All<Player>());
            Assert.Equal("1", run.Node<Label>("/root/Game/ScoresPanel/Panel/ScoreNumber").Text);
        }

        [Fact]
        public void GameOverShopBuysAndRetryStartsANewRoundFromHome()
        {
            // Power at level 1 costs 410, so 500 coins leave 90; the next price, 820, is above 90,
            // which is why the button ends up disabled.
            using var run = new Run(Run.Saves(coins: 500));
            run.Play().Shoot(run.Asteroid());
            var over = GameOver(run);
            run.Input("press " + over + Panel + "UpgradeButtons/Power");
            Assert.Equal(90, Globals.PlayerCoinsScore);
            Assert.Equal(("2", "820"), (run.Node<Label>(over + Panel + "NumbersGrid/PowerLevelNumber").Text,
                run.Node<Label>(over + Panel + "NumbersGrid/PowerPriceNumber").Text));
            Assert.True(run.Node<Button>(over + Panel + "UpgradeButtons/Power").Disabled);

            // Retry here goes back to Home, not into play; Scores.json keeps the high score 1, the
            // 90 coins and level 0, while Settings.json holds Power 2.
            run.Input("wait 0.35", "press " + over + "/RetryCenter/RetryContainer/Retry", "wait 0.5");
            Assert.Single(run.All<Home>());
            Assert.False(Globals.IsGamePlaying);
            Assert.Equal((0, 0, false), (Globals.PlayerMainScore, Game.RoundScore, Ads.IsRewardedRedeemed));
            Assert.False(((AdMob) Ads.AdmobAds).BannerShown);
            Assert.Equal("{\"PlayerScore\":1,\"CoinsScore\":90,\"Level\":0}", run.Saved("Scores.json"));
            Assert.Contains("\"Power\":2", run.Saved("Settings.json"));
        }

        [Fact]
        public void LosingFocusInPlayPausesBehindThePauseScreenWhoseRetryGoesOn()
        {
            using var run = new Run(Run.Saves(coins: 1000));
            var tree = run.Node<Node>("/root").GetTree();
            run.Play().Input("focus_out");
            Assert.True(tree.Paused);
            var paused = run.All<GamePaused>().Single().GetPath();

            // 1000 coins less the 410 Power price leave 590.
            run.Input("wait 1.1", "press " + paused + Panel + "UpgradeButtons/Power", "wait 0.35");
            Assert.Equal(590, Globals.PlayerCoinsScore);
            Assert.Equal("2", run.Node<Label>(paused + Panel + "NumbersGrid/PowerLevelNumber").Text);

            // On the pause screen Retry unpauses at once and animates its button with a Tween;
            // half a second later a rewarded video plays and the same round goes on.
            run.Input("press " + paused + "/RetryCenter/RetryContainer/Retry");
            Assert.False(tree.Paused);
            Assert.Single(run.All<Tween>(paused + "/RetryCenter/RetryContainer/Retry"));
            run.Input("wait 0.5");
            Assert.Contains("rewarded video played", run.Output);
            Assert.Empty(run.All<GamePaused>());
            Assert.True(Globals.IsGamePlaying);
        }

        [Fact]
        public void AdsShowOnlyOnceLoadedAndInterstitialsWaitOutTheTimeCap()
        {
            using var run = new Run();
            // Before Consent nothing is loaded, so neither call prints anything from AdMob and the
            // reward stays unredeemed.
            Ads.ShowRewarded();
            Ads.ShowInterstitial();
            Assert.DoesNotContain("AdMob", run.Output);
            Assert.False(Ads.IsRewardedRedeemed);

            run.Consent();
            // The cap counts from the first interstitial shown: a call at 19.9 s is refused, one
            // at 20.1 s goes through.
            Ads.ShowInterstitial();
            run.Input("wait 19.9");
            Ads.ShowInterstitial();
            Assert.Single(Regex.Matches(run.Output, "interstitial shown"));
            run.Input("wait 0.2");
            Ads.ShowInterstitial();
            Assert.Equal(2, Regex.Matches(run.Output, "interstitial shown").Count);

            // A rewarded video marks the reward redeemed, and a rewarded ad is still reported
            // loaded afterwards.
            Ads.ShowRewarded();
            Assert.True(Ads.IsRewardedRedeemed);
            Assert.True(Ads.IsRewardedLoaded());
        }

        [Fact]
        public void UnityAdsLikewiseCapsInterstitialsAndMarksRewards()
        {
            using var run = new Run();
            // UnityAds follows the same rules: nothing before consent, one interstitial for two
            // back-to-back calls, another only after 20.1 s.
            UnityAds.ShowInterstitial();
            run.Consent();
            UnityAds.ShowInterstitial();
            UnityAds.ShowInterstitial();
            Assert.Single(Regex.Matches(run.Output, "Unity Ads stand-in: interstitial"));
            run.Input("wait 20.1");
            UnityAds.ShowInterstitial();
            Assert.Equal(2, Regex.Matches(run.Output, "Unity Ads stand-in: interstitial").Count);

            UnityAds.ShowRewarded();
            UnityAds.LoadBanner();
            Assert.True(UnityAds.IsRewardedRedeemed);
            Assert.True(((UnityAdsPlugin) UnityAds.UnityApi).BannerShown);
            UnityAds.HideBanner();
            Assert.False(((UnityAdsPlugin) UnityAds.UnityApi).BannerShown);
        }
    }
}
