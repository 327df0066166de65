/*
 * Tests of single game rules: boss levels, the mystery count, power-up drops, round reset, shake
 * priority, asteroid life and scoring, coin values, prices, difficulty, reward reset and
 * interstitial timing. Several tests set static values on Globals, Game and Ads directly, then let
 * time pass with wait.
 */
using System.Linq;
using System.Text.RegularExpressions;
using AsteroShoot.Scenes.Asteroids;
using AsteroShoot.Scenes.Asteroids.PowerUps;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World;
using AsteroShoot.Scenes.World.UI;
using AsteroShoot.Scenes.World.Utils;
using Godot;
using Xunit;

namespace AsteroShoot.Tests
{
    public class RulesTests
    {
        [Fact]
        public void OnlyTheLastLevelOfEachGroupOfFiveIsABossLevel()
        {
            // A save of 4 plays level 5, a boss level; a save of 5 plays level 6, which is not.
            // Each Run is disposed before the next one opens.
            using (var run = new Run(Run.Saves(level: 4)))
            {
                run.Input("wait 0.05");
                Assert.True(Globals.IsBossFight);
            }

            using (var run = new Run(Run.Saves(level: 5)))
            {
                run.Input("wait 0.05");
                Assert.False(Globals.IsBossFight);
            }
        }

        [Fact]
        public void TheMysteryCountPausesWhileTheTripleGunIsOn()
        {
            using var run = new Run();
            run.Play();
            // No mystery asteroid comes in 13 s of triple gun; after it is switched off, 9.1 s
            // leaves room for seven spawns 1.3 s apart, and one does come.
            Globals.TripleGun = true;
            run.Input("wait 13");
            Assert.DoesNotContain(run.All<Asteroid>(), a => a.IsMysteryAsteroid);
            Globals.TripleGun = false;
            run.Input("wait 9.1");
            Assert.Contains(run.All<Asteroid>(), a => a.IsMysteryAsteroid);
        }

        [Fact]
        public void AMysteryAsteroidDropsAPowerUpAndOnlyTripleBulletsWhileAGiftIsHeld()
        {
            using var run = new Run(Run.Saves(power: 2));
            run.Play();
            // With the gift held and the asteroid forced to be a mystery one, it drops a
            // TripleBullets power-up and no coin.
            Globals.Gift = true;
            var asteroid = run.Asteroid();
            asteroid.IsMysteryAsteroid = true;
            run.Shoot(asteroid);
            run.Input("wait 0.05");
            Assert.IsType<TripleBullets>(run.All<PowerUp>("/root/Game/PowerUp").Single());
            Assert.Empty(run.All<Coin>());
        }

        [Fact]
        public void ResetRoundValuesClearsTheRoundAndKeepsCoinsAndLevel()
        {
            using var run = new Run();
            (Game.RoundScore, Game.BossFightIntroduced, Globals.PlayerLevelCoinsScore, Globals.PlayerLevelBonusCoins) = (15, true, 7, 30);
            (Globals.IsBossFight, Globals.TripleGun, Globals.PlayerCoinsScore, Globals.PlayerLevel) = (true, true, 123, 3);
            // Round values go back to zero or false, while the 123 coins and level 3 stay.
            Game.ResetRoundValues();
            Assert.Equal((0, false, 0, 0), (Game.RoundScore, Game.BossFightIntroduced, Globals.PlayerLevelCoinsScore, Globals.PlayerLevelBonusCoins));
            Assert.Equal((false, false, 123, 3), (Globals.IsBossFight, Globals.TripleGun, Globals.PlayerCoinsScore, Globals.PlayerLevel));
        }

        [Fact]
        public void AWeakerShakeCannotInterruptAStrongerOneStillRunning()
        {
            using var run = new Run();
            var globals = run.Node<Node>("/root/Globals");
            var game = run.Node<Game>("/root/Game");
            // The second argument acts as the priority: a shake of 1 cannot replace one of 2, but
            // one of 3 can. After 0.25 s the shake has ended, Game is back at the origin, and a
            // priority 1 shake is taken again.
            globals.EmitSignal("ScreenShake", 40, 2);
            globals.EmitSignal("ScreenShake", 15, 1);
            Assert.Equal(2, game.Get("ShakePriority"));
            globals.EmitSignal("ScreenShake", 15, 3);
            Assert.Equal(3, game.Get("ShakePriority"));
            run.Input("wait 0.25");
            Assert.Equal(new Vector2(), game.Position);
            globals.EmitSignal("ScreenShake", 15, 1);
            Assert.Equal(1, game.Get("ShakePriority"));
        }

        [Fact]
        public void AsteroidLifeSpansFiveBelowItsMaximumAndAHitScoresNoMoreThanTheLifeLeft()
        {
            using var run = new Run(Run.Saves(power: 4));
            var asteroid = run.Play().Asteroid();
            // Power 4 against life 2 adds 2 to the main score but 4 to the round score.
            Assert.Equal(2, asteroid.Get("AsteroidLife"));
            run.Shoot(asteroid);
            Assert.Equal((2, 4), (Globals.PlayerMainScore, Game.RoundScore));

            // With a maximum of 8, the 4 or 5 asteroids spawned in 6.5 s all get a life from 3 to
            // 8, from five below the maximum up to it.
            Globals.AsteroidMaxLife = 8;
            var earlier = run.All<Asteroid>();
            run.Input("wait 6.5");
            var lives = run.All<Asteroid>().Except(earlier).Select(a => (int) a.Get("AsteroidLife")).ToList();
            Assert.InRange(lives.Count, 4, 5);
            Assert.All(lives, life => Assert.InRange(life, 3, 8));
        }

        [Fact]
        public void CoinsAreWorthOneToCoinMaxValue()
        {
            using var run = new Run();
            var coins = run.Play().Node<Node>("/root/Game").GetNode("Coins");
            var values = Enumerable.Range(0, 200).Select(_ =>
            {
                var coin = Globals.CoinScene.Instance();
                coins.AddChild(coin);
                var before = Globals.PlayerLevelCoinsScore;
                run.Input($"touch {coin.GetPath()} /root/Game/Player/ShipArea");
                return Globals.PlayerLevelCoinsScore - before;
            }).ToList();
            // Over 200 pickups both ends of the range are expected to show up.
            Assert.Equal(1, values.Min());
            Assert.Equal(Globals.CoinMaxValue, values.Max());
        }

        [Fact]
        public void PricesAndSkillEffectsFollowTheLevels()
        {
            using var run = new Run(Run.Saves(coins: 10000));
            run.Input("wait 0.05");
            // Each upgrade pays the price shown before it: Power 410, 820 and 1230, with
            // BulletPower 2 after the first two and 4 after the third; Speed 90 then 180, with
            // bullet time at 0.56 after both; CoinsDrop 46, lifting CoinMaxValue to 14. The total
            // paid is 2776, leaving 7224.
            Globals.UpgradeSkill(SkillsTypes.Power);
            Assert.Equal((820, 2), (Globals.PowerLevelPrice, Globals.BulletPower));
            Globals.UpgradeSkill(SkillsTypes.Power);
            Assert.Equal((1230, 2), (Globals.PowerLevelPrice, Globals.BulletPower));
            Globals.UpgradeSkill(SkillsTypes.Power);
            Assert.Equal((1640, 4), (Globals.PowerLevelPrice, Globals.BulletPower));
            Globals.UpgradeSkill(SkillsTypes.Speed);
            Assert.Equal(180, Globals.SpeedLevelPrice);
            Assert.Equal(.56, Globals.BulletTimeSeconds, 3);
            Globals.UpgradeSkill(SkillsTypes.Speed);
            Assert.Equal(.56, Globals.BulletTimeSeconds, 3);
            Globals.UpgradeSkill(SkillsTypes.CoinsDrop);
            Assert.Equal((92, 14), (Globals.CoinsDropLevelPrice, Globals.CoinMaxValue));
            Assert.Equal(10000 - 410 - 820 - 1230 - 90 - 180 - 46, Globals.PlayerCoinsScore);
        }

        [Fact]
        public void TheGameGetsHarderAtEachScoreStepAndAStoredHighScoreCounts()
        {
            using (var run = new Run())
            {
                // Setting the score and letting a step pass updates AsteroidMaxLife: 10 gives 3
                // and 11 gives 4.
                Globals.PlayerMainScore = 10;
                run.Input("wait 0.1");
                Assert.Equal(3, Globals.AsteroidMaxLife);
                Globals.PlayerMainScore = 11;
                run.Input("wait 0.1");
                Assert.Equal(4, Globals.AsteroidMaxLife);
            }

            // A stored high score of 40 gives 6 with no play at all, so the saved high score also
            // sets the difficulty.
            using (var run = new Run(Run.Saves(highScore: 40)))
            {
                run.Input("wait 0.2");
                Assert.Equal(6, Globals.AsteroidMaxLife);
            }
        }

        [Fact]
        public void RedeemedRewardsResetOnRetrySoContinueIsOfferedAgain()
        {
            using var run = new Run();
            run.Play();
            // A redeemed reward hides Continue on the next game over; Retry clears it, and after a
            // fresh start the next game over offers Continue again.
            Ads.IsRewardedRedeemed = true;
            var over = EndTests.GameOver(run);
            Assert.False(run.Node<Button>(over + "/ContinueCenter/ContinueContainer/Continue").Visible);
            run.Input("press " + over + "/RetryCenter/RetryContainer/Retry", "wait 0.5");
            Assert.False(Ads.IsRewardedRedeemed);
            run.Input("press " + Run.Start, "wait 2.1");
            Assert.True(run.Node<Button>(EndTests.GameOver(run) + "/ContinueCenter/ContinueContainer/Continue").Visible);
        }

        [Fact]
        public void NoThanksShowsAnInterstitialUnlessOneClosedWithinTheTimeCap()
        {
            using var run = new Run(Run.Saves(power: 20));
            run.Play().Input("wait 18");
            var gift = Globals.PowerUps[1].Instance();
            run.Node<Node>("/root/Game").GetNode("PowerUp").AddChild(gift);
            run.Input($"touch {gift.GetPath()} /root/Game/Player/ShipArea");
            LevelTests.CompleteLevel(run);
            Ads.IsRewardedRedeemed = true;

            // One interstitial was already shown earlier; the 18 s wait plus finishing the level
            // put this No thanks past the 20 s cap, so it shows a second one and clears the
            // redeemed flag, while the LevelCompleted No thanks right after falls inside the cap
            // and shows none before going Home.
            run.Input("press /root/Game/SurpriseBox/DarkBg/NoThanks/Button", "wait 0.05");
            Assert.Equal(2, Regex.Matches(run.Output, "interstitial shown").Count);
            Assert.False(Ads.IsRewardedRedeemed);
            run.Input("press /root/Game/LevelCompleted/ShadowBg/NoThanks/NoThanks", "wait 0.05");
            Assert.Equal(2, Regex.Matches(run.Output, "interstitial shown").Count);
            Assert.Single(run.All<Home>());
        }
    }
}
