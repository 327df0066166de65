/*
 * Tests of shared helpers: GodotTimer, the squeeze on the shop's Close button, and ShakeAnimation.
 */
using System.Linq;
using AsteroShoot.Scenes.World.Utils;
using Godot;
using TalreTra.Utils;
using Xunit;

namespace AsteroShoot.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void GodotTimerCountsMillisecondsRepeatsAndAutoResetStartsItOnEnteringTheTree()
        {
            using var run = new Run();
            var game = run.Node<Node>("/root/Game");
            var ticks = 0;
            // The interval is in milliseconds, so 1500 gives WaitTime 1.5; ticks stay 0 at 1.45 s,
            // reach 1 at 1.55 s and 2 at 3.05 s, so the timer repeats.
            var timer = new GodotTimer(1500, game);
            timer.Elapsed += () => ticks++;
            timer.Start();
            Assert.Equal(1.5f, timer.WaitTime);
            run.Input("wait 1.45");
            Assert.Equal(0, ticks);
            run.Input("wait 0.1");
            Assert.Equal(1, ticks);
            run.Input("wait 1.5");
            Assert.Equal(2, ticks);

            var holder = new Node();
            // This timer is never started by hand: AutoReset starts it when holder enters the
            // tree, and its 100 ms interval fires within the 0.15 s wait.
            var auto = new GodotTimer(holder) { Interval = 100, AutoReset = true };
            auto.Elapsed += () => ticks = 100;
            game.AddChild(holder);
            run.Input("wait 0.15");
            Assert.Equal(100, ticks);
        }

        [Fact]
        public void SqueezeSpringsBackThenItsCloseMessageSavesAndPlaysThePanelAway()
        {
            using var run = new Run();
            run.Play().Shoot(run.Asteroid());
            var over = EndTests.GameOver(run);
            var close = run.Node<Button>(over + "/DarkBackground/CenterContainer/UpgradePanel/Close");
            // After 0.2 s the button is still squeezed to 1.1 by 0.85 and nothing is saved; 0.2 s
            // later it is back to 1 by 1, Settings.json exists and the panel's animation plays.
            run.Input("wait 2.1", "press " + close.GetPath(), "wait 0.2");
            Assert.Equal(1.1f, close.RectScale.x, 2);
            Assert.Equal(0.85f, close.RectScale.y, 2);
            Assert.Throws<System.IO.FileNotFoundException>(() => run.Saved("Settings.json"));

            run.Input("wait 0.2");
            Assert.Equal(new Vector2(1, 1), close.RectScale);
            Assert.Contains("\"Power\":1", run.Saved("Settings.json"));
            Assert.True(run.Node<AnimationPlayer>(over + "/AnimationPlayer").IsPlaying());
        }

        [Fact]
        public void ShakeMovesAControlAroundItsStartWithinThirtyPixels()
        {
            using var run = new Run();
            var label = run.Node<Label>("/root/Game/ScoresPanel/Panel/ScoreNumber");
            label.RectPosition = new Vector2(100, 50);
            new ShakeAnimation().NewShake(label, 0.1f);
            // 30 samples 0.02 s apart cover 0.6 s; every offset stays within 30 px of the start
            // and at least one is not zero.
            var seen = Enumerable.Range(0, 30).Select(_ =>
            {
                run.Input("wait 0.02");
                return label.RectPosition - new Vector2(100, 50);
            }).ToList();
            Assert.All(seen, offset => Assert.True(System.Math.Abs(offset.x) <= 30 && System.Math.Abs(offset.y) <= 30));
            Assert.Contains(seen, offset => offset.x != 0 || offset.y != 0);
        }
    }
}
