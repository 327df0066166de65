/*
 * Tests of play itself: asteroid spawns and mystery asteroids, firing and hits, coin pickup,
 * power-ups, the score panel and pausing. Each test starts a round with Play and follows it by
 * letting time pass in wait steps.
 */
using System.Collections.Generic;
using System.Linq;
using AsteroShoot.Scenes.Asteroids;
using AsteroShoot.Scenes.Asteroids.PowerUps;
using AsteroShoot.Scenes.Player.Guns;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World;
using Godot;
using Xunit;
using Player = AsteroShoot.Scenes.Player.Player;

namespace AsteroShoot.Tests
{
    public class PlayTests
    {
        private const string Ship = "/root/Game/Player/ShipArea";

        [Fact]
        public void AsteroidsComeEvery1Point3SecondsEverySeventhAMysteryAndGoBelowTheScreen()
        {
            using var run = new Run();
            run.Play();
            var seen = new List<Asteroid>();
            // 130 steps of 0.1 s make 13 s, room for 9 or 10 asteroids 1.3 s apart; only the
            // seventh, index 6, is a mystery and shows "??".
            for (var i = 0; i < 130; i++)
            {
                run.Input("wait 0.1");
                seen.AddRange(run.All<Asteroid>().Except(seen));
            }

            Assert.InRange(seen.Count, 9, 10);
            Assert.Equal(new[] { 6 }, seen.Select((a, i) => (a, i)).Where(s => s.a.IsMysteryAsteroid).Select(s => s.i));
            Assert.Equal("??", run.Node<Label>(seen[6].GetPath() + "/enemy_sprite/NumberContainer/Number").Text);

            // Placed far below the screen, the asteroid is gone one 0.05 s step later.
            seen[6].Position = new Vector2(0, 2500);
            run.Input("wait 0.05");
            Assert.DoesNotContain(seen[6], run.All<Asteroid>());
        }

        [Fact]
        public void ShipFiresAtItsRateAndAHitTakesLifeScoresShakesAndDropsACoin()
        {
            using var run = new Run(Run.Saves(power: 2));
            run.Play();
            var fired = new HashSet<Bullet1>();
            // Over 3 s the ship fires 5 or 6 bullets; the set counts a bullet seen in several
            // samples only once.
            for (var i = 0; i < 30; i++)
            {
                run.Input("wait 0.1");
                fired.UnionWith(run.All<Bullet1>());
            }

            Assert.InRange(fired.Count, 5, 6);
            var asteroid = run.Asteroid();
            // Power 2 against a starting life of 2 leaves the label at 0 and scores 2.
            run.Shoot(asteroid);
            Assert.Equal("0", run.Node<Label>(asteroid.GetPath() + "/enemy_sprite/NumberContainer/Number").Text);
            Assert.Equal(2, Globals.PlayerMainScore);
            Assert.True(run.Node<EnemyHitAnimation>(asteroid.GetPath() + "/EnemyHitAnimation").IsActive());
            Assert.True(run.Node<Tween>("/root/Game/ShakeTween").IsActive());

            // One step later the asteroid is gone with one explosion and one coin; a drag with
            // relative 120 leaves the ship at x 120.
            run.Input("wait 0.05", "drag 120");
            Assert.DoesNotContain(asteroid, run.All<Asteroid>());
            Assert.Single(run.All<ExplosionParticle>());
            Assert.Single(run.All<Coin>());
            Assert.Equal(120, run.Node<Player>("/root/Game/Player").Position.x);
        }

        [Fact]
        public void TwoBulletsInOneFrameScoreAnAsteroidsLifeAndBlowItUpOnce()
        {
            using var run = new Run(Run.Saves(power: 4));
            var asteroid = run.Play().Asteroid();
            var volley = new[] { Globals.BulletScene1.Instance(), Globals.BulletScene1.Instance() };
            foreach (var bullet in volley)
                run.Node<Node>("/root/Game").AddChild(bullet);
            // Two touches land in the same frame: with power 4 against life 2 the score rises by
            // only 2, and the single explosion and coin show the asteroid is destroyed once.
            run.Input(volley.Select(b => $"touch {b.GetPath()}/BulletArea {asteroid.GetPath()}").Append("wait 0.05").ToArray());

            Assert.Equal(2, Globals.PlayerMainScore);
            Assert.Single(run.All<ExplosionParticle>());
            Assert.Single(run.All<Coin>());
        }

        [Fact]
        public void PickingACoinAddsItsValueWithSoundAndShowsIt()
        {
            using var run = new Run(Run.Saves(power: 2, coinsDrop: 3));
            run.Play().Shoot(run.Asteroid());
            run.Input("wait 0.05");
            // The coin's value, from 1 to 16 at this coins-drop level, adds to the 400 starting
            // coins and shows as "+value" until both nodes are gone 1.1 s later.
            run.Input($"touch {run.All<Coin>().Single().GetPath()} {Ship}");

            var value = Globals.PlayerLevelCoinsScore;
            Assert.InRange(value, 1, 16);
            Assert.Equal(400 + value, Globals.PlayerCoinsScore);
            Assert.True(((AudioStreamPlayer) run.Node<Node>("/root/Sounds").Get("CoinSound")).Playing);
            Assert.Equal("+" + value, run.Node<Label>(run.All<CoinPickedValue>().Single().GetPath() + "/Value").Text);
            run.Input("wait 1.1");
            Assert.Empty(run.All<Coin>());
            Assert.Empty(run.All<CoinPickedValue>());
        }

        [Fact]
        public void TripleBulletsLastWhileTheirPickupPlaysAndAGiftIsKept()
        {
            using var run = new Run();
            run.Play();
            var game = run.Node<Node>("/root/Game");
            // PowerUps[0] gives the triple gun and PowerUps[1] the gift.
            var triple = Globals.PowerUps[0].Instance();
            var gift = Globals.PowerUps[1].Instance();
            game.GetNode("PowerUp").AddChild(triple);
            game.GetNode("PowerUp").AddChild(gift);

            run.Input($"touch {triple.GetPath()} {Ship}", $"touch {gift.GetPath()} {Ship}", "wait 0.35");
            Assert.True(Globals.TripleGun);
            Assert.True(Globals.Gift);
            // The last three bullets spread with x directions of −200, 0 and 200.
            var volley = run.All<Bullet1>().TakeLast(3).Select(b => b.Direction.x);
            Assert.Equal(new[] { -200f, 0, 200 }, volley);

            // 0.7 s later the triple gun is off, the gift is kept and both pickups are gone.
            run.Input("wait 0.7");
            Assert.False(Globals.TripleGun);
            Assert.True(Globals.Gift);
            Assert.Empty(run.All<PowerUp>());
        }

        [Fact]
        public void ScorePanelCountsAndPausesAndTheBackButtonTogglesThePause()
        {
            using var run = new Run();
            const string panel = "/root/Game/ScoresPanel/";
            var tree = run.Node<Node>("/root").GetTree();
            var asteroid = run.Play().Asteroid();
            run.Shoot(asteroid);
            run.Input("wait 0.05");
            Assert.Equal("1", run.Node<Label>(panel + "Panel/ScoreNumber").Text);
            // After a hit the score label pops, scaled above 1.
            Assert.True(run.Node<Label>(panel + "Panel/ScoreNumber").RectScale.x > 1);

            // The pause button is hidden in the first round; the back button pauses, and Resume
            // shows it.
            Assert.False(run.Node<TextureButton>(panel + "Panel/MoneyScoreHolder/PauseButton").Visible);
            run.Input("back");
            Assert.True(tree.Paused);
            run.Input("press " + panel + "PauseFull/PauseColor/CC/VBC/ResumeBtn");
            Assert.False(tree.Paused);

            // The pause takes effect by the 0.5 s wait, and the asteroid's y, read right after the
            // press, has not moved since.
            run.Input("press " + panel + "Panel/MoneyScoreHolder/PauseButton");
            var y = asteroid.Position.y;
            run.Input("wait 0.5");
            Assert.True(tree.Paused);
            Assert.True(run.Node<ColorRect>(panel + "PauseFull/PauseColor").Visible);
            Assert.Equal(y, asteroid.Position.y);

            // back closes the pause screen, a second back opens it again, and pressing Quit makes
            // Device.Input return false, which ends the runner's input loop.
            run.Input("back");
            Assert.False(tree.Paused);
            run.Input("back");
            Assert.False(Device.Input("press " + panel + "PauseFull/PauseColor/CC/VBC/QuitBtn"));
        }
    }
}
