/*
 * Tests of level progress: the level bar, finishing a level, the level completed screen and its
 * reward, the surprise box a held gift brings, and boss fights. CompleteLevel, shared with other
 * test classes, shoots asteroids until play stops and then waits for whichever end screen appears.
 */
using System.Linq;
using AsteroShoot.Scenes.Asteroids;
using AsteroShoot.Scenes.Bosses;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World;
using AsteroShoot.Scenes.World.UI;
using AsteroShoot.Scenes.World.UI.Levels;
using Godot;
using Xunit;

namespace AsteroShoot.Tests
{
    public class LevelTests
    {
        private const string Bar = "/root/Game/LevelsStatusBar/CContainer/";
        private const string Screen = "/root/Game/LevelCompleted/ShadowBg/";

        /// <summary>
        /// Shoots asteroids until the level is completed, then waits for its end screen.
        /// </summary>
        internal static void CompleteLevel(Run run)
        {
            while (Globals.IsGamePlaying)
                run.Shoot(run.Asteroid());
            // Polls at most 300 steps of 0.05 s, 15 s in all; if neither screen appears the loop
            // just ends and the caller's asserts fail.
            for (var i = 0; i < 300 && run.All<LevelCompleted>().Length + run.All<SurpriseBox>().Length == 0; i++)
                run.Input("wait 0.05");
        }

        [Fact]
        public void TheBarShowsTheGroupFillsWithTheScoreAndAFullBarCompletesTheLevel()
        {
            using var run = new Run(Run.Saves(level: 5, power: 120));
            var music = (AudioStreamPlayer) run.Node<Node>("/root/Sounds").Get("BackgroundMusic");
            run.Play();
            // The saved level counts finished levels, so a save of 5 plays LEVEL 6 and the bar
            // lists the group 6 to 10.
            Assert.Equal("LEVEL 6", run.Node<Label>(Bar + "LevelProgress/LevelNmbr").Text);
            Assert.Equal(new[] { "6", "7", "8", "9", "10" },
                Enumerable.Range(1, 5).Select(i => run.Node<Label>(Bar + $"HBox/Level{i}/Img/LevelNum").Text));

            // With power 120 one hit fills the bar to its maximum of 120, yet play goes on until
            // the next asteroid is hit.
            run.Shoot(run.Asteroid());
            run.Input("wait 0.6");
            var progress = run.Node<ProgressBar>(Bar + "LevelProgress/LevelProgress");
            Assert.Equal((120, 120), (progress.Value, progress.MaxValue));
            Assert.True(Globals.IsGamePlaying);

            while (run.All<Asteroid>().Length < 2)
                run.Input("wait 0.05");
            var survivor = run.All<Asteroid>()[0];
            run.Shoot(run.All<Asteroid>()[1]);
            Assert.False(Globals.IsGamePlaying);
            // The finished level 6 gives 180 bonus coins on top of the 400 starting coins: 580.
            Assert.Equal((6, 180, 580), (Globals.PlayerLevel, Globals.PlayerLevelBonusCoins, Globals.PlayerCoinsScore));
            // The music is muted after 1.1 s, but asteroids left on screen go only after another
            // 1.5 s, when LevelCompleted shows.
            run.Input("wait 1.1");
            Assert.Equal(-80, music.VolumeDb);
            Assert.Contains(survivor, run.All<Asteroid>());
            run.Input("wait 1.5");
            Assert.DoesNotContain(survivor, run.All<Asteroid>());
            Assert.Single(run.All<LevelCompleted>());
        }

        [Fact]
        public void LevelCompletedCountsTheBonusOffersARewardAndStartsTheNextLevelFromHome()
        {
            using var run = new Run(Run.Saves(power: 20));
            run.Play();
            CompleteLevel(run);
            // Level 1 gives a bonus of 30, already counted into the coins: 400 + 30 = 430.
            Assert.Equal("430", run.Node<Label>("/root/Game/ScoresPanel/Panel/MoneyScoreHolder/CoinsScoreNumber").Text);
            Assert.Equal("+ 30", run.Node<Label>(Screen + "MoneyIcon/Value").Text);
            // Over 2.6 s the icon value counts down to "+ 0" while the earned value keeps "+ 30";
            // after the reward the earned label shows the sum with no space.
            run.Input("wait 2.6");
            Assert.Equal("+ 0", run.Node<Label>(Screen + "MoneyIcon/Value").Text);
            Assert.Equal("+ 30", run.Node<Label>(Screen + "CompleteBack/VertBox/EarnedValue/Control/Value").Text);

            var reward = int.Parse(run.Node<Label>(Screen + "BonusRewarded/Button/Control/Value").Text.TrimStart('+'));
            run.Input("press " + Screen + "BonusRewarded/Button");
            Assert.Equal(430 + reward, Globals.PlayerCoinsScore);
            Assert.Equal($"+{reward + 30}", run.Node<Label>(Screen + "CompleteBack/VertBox/EarnedValue/Control/Value").Text);

            // Once the reward is taken the same button leads Home: level 1, cleared round values,
            // and Scores.json stores them.
            run.Input("press " + Screen + "BonusRewarded/Button", "wait 0.05");
            Assert.Single(run.All<Home>());
            Assert.Empty(run.All<LevelCompleted>());
            Assert.Equal((1, 0, 0), (Globals.PlayerLevel, Globals.PlayerLevelBonusCoins, Game.RoundScore));
            Assert.Equal($"{{\"PlayerScore\":0,\"CoinsScore\":{430 + reward},\"Level\":1}}", run.Saved("Scores.json"));
        }

        [Fact]
        public void AfterAGiftTheSurpriseBoxOpensWithARewardedVideoBeforeLevelCompleted()
        {
            using var run = new Run(Run.Saves(power: 20));
            run.Play();
            // PowerUps[1] is the gift; holding it at the level's end brings the SurpriseBox
            // instead of LevelCompleted and clears Globals.Gift.
            var gift = Globals.PowerUps[1].Instance();
            run.Node<Node>("/root/Game").GetNode("PowerUp").AddChild(gift);
            run.Input($"touch {gift.GetPath()} /root/Game/Player/ShipArea");
            CompleteLevel(run);
            Assert.Empty(run.All<LevelCompleted>());
            Assert.False(Globals.Gift);

            const string box = "/root/Game/SurpriseBox/DarkBg/";
            var value = int.Parse(run.Node<Label>(box + "EarnedValue/Control/Value").Text.TrimStart('+'));
            Assert.InRange(value, 500, 1000);
            // The first press opens the box with a rewarded video and adds its 500 to 1000 coins
            // to 430; the second press closes it and shows LevelCompleted.
            run.Input("press " + box + "OpenBtnC/OpenBtn", "wait 1.1");
            Assert.Equal(430 + value, Globals.PlayerCoinsScore);
            run.Input("press " + box + "OpenBtnC/OpenBtn", "wait 0.05");
            Assert.Empty(run.All<SurpriseBox>());
            Assert.Single(run.All<LevelCompleted>());
        }

        [Fact]
        public void EveryFifthLevelBringsTheBossWhoAttacksIsHurtAndEndsTheLevelWhenDead()
        {
            // A save of 9 plays level 10, the last of its group, so a boss intro replaces the
            // asteroids.
            using var run = new Run(Run.Saves(level: 9, power: 30));
            run.Play();
            Assert.True(Globals.IsBossFight);
            Assert.Single(run.All<BossFightIntro>());
            Assert.Empty(run.All<Asteroid>());

            run.Input("wait 1.1");
            var boss = run.All<Boss1>().Single();
            var from = boss.Position;
            run.Input("wait 0.5");
            Assert.NotEqual(from, boss.Position);
            // Waits up to 200 frames of 0.016 s for the boss's attack, an asteroid that is a
            // direct child of Game and not of AsteroidSpawn; it must lie within 10 px sideways and
            // up to 60 px below the boss, y growing downward.
            for (var i = 0; i < 200 && run.All<Asteroid>().Length == 0; i++)
                run.Input("wait 0.016");
            var attack = Assert.Single(run.All<Asteroid>(), a => a.GetParent() == run.Node<Node>("/root/Game"));
            Assert.Empty(run.All<Asteroid>("/root/Game/AsteroidSpawn"));
            // Spat from the boss's mouth in the last frame.
            var drift = attack.Position - boss.Position;
            Assert.InRange(drift.x, -10, 10);
            Assert.InRange(drift.y, 0, 60);

            run.Shoot(boss);
            // One bullet of power 30 leaves the health bar at 20.
            Assert.Equal(20, run.Node<ProgressBar>(boss.GetPath() + "/Body/HealthBar").Value);
            run.Shoot(boss);
            // A second bullet in the same frame finds the boss already dying.
            var second = Globals.BulletScene1.Instance();
            run.Node<Node>("/root/Game").AddChild(second);
            run.Input($"touch {second.GetPath()}/BulletArea {boss.GetPath()}", "wait 0.05");
            // Both hits together still give one explosion and level 10.
            Assert.Empty(run.All<Boss1>());
            Assert.Single(run.All<ExplosionParticle>());
            Assert.Equal(10, Globals.PlayerLevel);
            Assert.False(Globals.IsGamePlaying);
        }
    }
}
