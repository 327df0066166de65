/*
 * Tests of the home screen: the Start button's way through the guide into play, the upgrade shop,
 * the sound and music switches, and the rewarded bonus button. Each test builds a Run, optionally
 * from saved values, presses nodes by path and checks Globals and the labels.
 */
using System.Text.RegularExpressions;
using AsteroShoot.Scenes.Asteroids;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World;
using AsteroShoot.Scenes.World.UI;
using Godot;
using Xunit;

namespace AsteroShoot.Tests
{
    public class HomeTests
    {
        private const string Bonus = "/root/Game/Home/SettingsCL/ColorRect/CC/VB/BonusRewarded";

        [Fact]
        public void StartLeadsThroughTheGuideIntoPlay()
        {
            using var run = new Run();
            // Through the first Start, Accept and second Start the home screen stays and no
            // interstitial is printed; the third Start below is the one that shows an interstitial
            // and leaves Home.
            run.Input("wait 1.1", "press " + Run.Start, "press " + Run.Accept, "wait 0.5", "press " + Run.Start, "wait 1.1");
            Assert.Single(run.All<Home>());
            Assert.DoesNotContain("interstitial", run.Output);

            run.Input("press " + Run.Start);
            Assert.Contains("interstitial shown", run.Output);
            run.Input("wait 1.1");
            Assert.Empty(run.All<Home>());
            Assert.Single(run.All<GameGuide>());
            Assert.False(Globals.IsGamePlaying);
            // The guide holds play back: after 1.1 s it shows and play is still off, one second
            // later play is on and an asteroid exists.
            run.Input("wait 1");
            Assert.True(Globals.IsGamePlaying);
            Assert.NotNull(run.Asteroid());
        }

        [Fact]
        public void ShopUpgradesTakeThePriceAndDisableWhatIsUnaffordable()
        {
            using var run = new Run(Run.Saves(coins: 3100, speed: 29));
            string Label(string name) => run.Node<Label>(Run.Panel + "NumbersGrid/" + name).Text;
            Button Upgrade(string name) => run.Node<Button>(Run.Panel + "UpgradeButtons/" + name);

            // Power costs 410, so Speed at level 29 takes 3100 − 410 − 80 = 2610; with 80 left
            // both buttons are disabled.
            run.Consent().Input("press " + Run.Panel + "UpgradeButtons/Power", "press " + Run.Panel + "UpgradeButtons/Speed");
            Assert.Equal(80, Globals.PlayerCoinsScore);
            Assert.Equal(("2", "820", "30"), (Label("PowerLevelNumber"), Label("PowerPriceNumber"), Label("SpeedLevelNumber")));
            Assert.True(Upgrade("Power").Disabled);
            Assert.True(Upgrade("Speed").Disabled);

            // The first Money press costs 46 and raises the price to 92; at 34 coins the second
            // press changes nothing.
            run.Input("press " + Run.Panel + "UpgradeButtons/Money", "press " + Run.Panel + "UpgradeButtons/Money");
            Assert.Equal(34, Globals.PlayerCoinsScore);
            Assert.Equal(("2", "92"), (Label("MoneyLevelNumber"), Label("MoneyPriceNumber")));
            Assert.True(Upgrade("Money").Disabled);
        }

        [Fact]
        public void SoundAndMusicTogglesSwitchEffectsAndFadeTheMusic()
        {
            using var run = new Run(Run.Saves());
            var music = (AudioStreamPlayer) run.Node<Node>("/root/Sounds").Get("BackgroundMusic");
            const string panelMusic = "/root/Game/ScoresPanel/PauseFull/PauseColor/CC/VBC/Sound/Music";
            // back opens the pause panel that holds the Music switch; muting reaches −80 dB within
            // 1.1 s, while turning music back on is checked after 2.1 s.
            run.Consent().Input("back", "toggle " + panelMusic, "back", "wait 1.1");
            Assert.Equal((-80, false), (music.VolumeDb, Globals.Music));

            run.Input("back", "toggle " + panelMusic, "back", "wait 2.1");
            Assert.Equal((0, true), (music.VolumeDb, Globals.Music));

            run.Input("toggle " + Run.Panel + "Sound");
            Sounds.PlayCoinSound();
            Assert.False(Globals.Sound);
            Assert.False(((AudioStreamPlayer) run.Node<Node>("/root/Sounds").Get("CoinSound")).Playing);
        }

        [Fact]
        public void BonusButtonShowsARewardedVideoAndAddsTheShownCoinsOnce()
        {
            using var run = new Run();
            run.Consent();
            // The bonus shows as "+N" with N from 150 to 701; 400 is the coin count these runs
            // start with.
            var shown = int.Parse(run.Node<Label>(Bonus + "/Button/Control/Value").Text.TrimStart('+'));
            Assert.InRange(shown, 150, 701);

            // A second press 0.1 s later adds nothing: the coins rise once, the bonus hides and
            // the video plays once.
            run.Input("press " + Bonus + "/Button", "wait 0.1", "press " + Bonus + "/Button");
            Assert.Equal(400 + shown, Globals.PlayerCoinsScore);
            Assert.Equal(400 + shown + "", run.Node<Label>("/root/Game/ScoresPanel/Panel/MoneyScoreHolder/CoinsScoreNumber").Text);
            Assert.False(run.Node<CenterContainer>(Bonus).Visible);
            Assert.Single(Regex.Matches(run.Output, "rewarded video played"));
        }
    }
}
