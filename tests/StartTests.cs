using System.Linq;
using AsteroShoot.Scenes.Singletons;
using Godot;
using Xunit;

namespace AsteroShoot.Tests
{
    public class StartTests
    {
        private const string Deny = "/root/Game/SplashScreen/Gdpr/Container/VBoxContainer/Panel/Deny";

        [Fact]
        public void StartBringsUpTheAutoloadsAndAppliesTheSavedSettings()
        {
            // Saves writes the json files before the game opens, so this run starts as if they
            // came from an earlier one.
            using var run = new Run(Run.Saves(coins: 999, level: 2, power: 3, speed: 4, coinsDrop: 2));
            var music = (AudioStreamPlayer) run.Node<Node>("/root/Sounds").Get("BackgroundMusic");

            Assert.Equal(new[] { "GameSettings", "Globals", "Sounds", "Ads", "UnityAds", "OneSignal", "Game" },
                run.Node<Node>("/root").GetChildren().Cast<Node>().Select(n => n.Name));
            Assert.Contains("code \"PURCHASE_CODE_PLACEHOLDER\" with key \"VERIFICATION_KEY_PLACEHOLDER\" refused", run.Output);
            Assert.Contains("OneSignal stand-in: initialised", run.Output);
            Assert.False(Ads.AdmobAds.IsInsideTree());
            Assert.True(music.Playing);
            Assert.Equal(-80, music.VolumeDb);

            // Music already plays at -80 dB before this wait; after 2.1 s of game time the saved
            // skills are in Globals and the volume is back at 0 dB.
            run.Input("wait 2.1");
            Assert.Equal((999, 2, 2, 14), (Globals.PlayerCoinsScore, Globals.PlayerLevel, Globals.BulletPower, Globals.CoinMaxValue));
            Assert.Equal(.52, Globals.BulletTimeSeconds, 3);
            Assert.Equal(0, music.VolumeDb);
        }

        [Fact]
        public void ConsentIsAskedOfflineSavedAndNotAskedAgain()
        {
            string userDir;
            using (var run = new Run())
            {
                // Kept so the second run opens the same folder and finds the consent file this run
                // writes.
                userDir = run.UserDir;
                run.Input("wait 1.1");
                Assert.False(Ads.IsRewardedLoaded());
                run.Input("press " + Run.Start, "press " + Run.Accept);
                Assert.Equal("{\"Signed\":true}", run.Saved("gdpr_consent.json"));
                Assert.True(Ads.IsRewardedLoaded());
                // Input stays locked right after Accept and unlocks only after the following 1.1 s
                // wait.
                Assert.False(Globals.CanInput);
                run.Input("wait 1.1");
                Assert.True(Globals.CanInput);
                Assert.DoesNotContain("Exception", run.Errors);
            }

            using (var again = new Run(userDir))
            {
                again.Input("wait 2.1");
                Assert.True(Globals.CanInput);
                Assert.True(Ads.IsRewardedLoaded());
                // With consent already on disk, the second run prints nothing naming Signed.
                Assert.DoesNotContain("Signed", again.Output);
            }
        }

        [Fact]
        public void DeniedConsentIsSavedAndStillReachesTheAds()
        {
            using var run = new Run();
            // The 1.1 s wait first gets past the splash, so the Deny button is in the tree to
            // press.
            run.Input("wait 1.1", "press " + Deny);
            Assert.Equal("{\"Signed\":false}", run.Saved("gdpr_consent.json"));
            // Denying still sets up ads, only with is_personalized false.
            Assert.Equal(false, Ads.AdmobAds.Get("is_personalized"));
            Assert.True(Ads.IsRewardedLoaded());
        }

        [Fact]
        public void ScoresAndSettingsAreWrittenAndReadBack()
        {
            string userDir;
            using (var run = new Run(Run.Saves(coins: 1000, highScore: 40)))
            {
                userDir = run.UserDir;
                // Home's Start pulse keeps the panel's squeeze busy 1 s of every 1.2 s; 2.85 s after
                // the start it is free to run Close's message.
                run.Consent().Input("press " + Run.Panel + "UpgradeButtons/Speed", "toggle " + Run.Panel + "Sound",
                    "wait 0.65", "press " + Run.Panel + "Close", "wait 0.5");
                Assert.DoesNotContain("Exception", run.Errors);
                // One Speed upgrade costs 90 coins, so 1000 - 90 = 910, and Speed goes from 1 to
                // 2.
                Assert.Equal("{\"PlayerScore\":40,\"CoinsScore\":910,\"Level\":0}", run.Saved("Scores.json"));
                Assert.Equal("{\"Skills\":{\"Power\":1,\"Speed\":2,\"CoinsDrop\":1},\"SoundFx\":{\"Sound\":false,\"Music\":true}}",
                    run.Saved("Settings.json"));
            }

            using (var again = new Run(userDir))
            {
                again.Input("wait 0.1", "press /root/Game/Home/SettingsCenter/Settings");
                Assert.Equal((910, 40, 2, false), (Globals.PlayerCoinsScore, Globals.PlayerHighScore, Globals.SpeedLevel, Globals.Sound));
                Assert.Equal("2", again.Node<Label>(Run.Panel + "NumbersGrid/SpeedLevelNumber").Text);
                // At Speed level 2 the next upgrade is shown at 180, twice the 90 paid for the
                // first one.
                Assert.Equal("180", again.Node<Label>(Run.Panel + "NumbersGrid/SpeedPriceNumber").Text);
            }
        }
    }
}
