/*
 * Drives the level strip and progress bar from signals on the Globals node. UpdateLevel reads
 * Globals.PlayerLevel, labels five slots with the levels of the current group of five, and colours
 * the slots reached so far. OnScoreChanged adds non-coin scores to Game.RoundScore and tweens the
 * bar toward that total. A score change that arrives while the bar already sits at its maximum
 * during play emits LevelCompleted instead, and the handler for that signal stops the tween and
 * plays the finish animation. The fifth level of each group counts as a boss fight, which hides
 * the bar and stops score counting.
 */
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World.Utils;
using Godot;
using Godot.Collections;

namespace AsteroShoot.Scenes.World.UI.Levels
{
    public class LevelsStatusBar : CanvasLayer
    {
        private readonly Color GreenColor = new Color(0.55f, 0.78f, 0.25f, 1);
        private readonly Texture GreenStatus = (Texture) GD.Load("res://Assets/World/Levels/current_level.png");

        private AnimationPlayer Animation;

        private int PlayerCurrentLevel;

        private Array<CenterContainer> CContainer;
        private Label CurrentLevel;

        private Node GlobalSingleton;
        private ProgressBar LevelProgress;
        private Tween Tween;

        public override void _Ready()
        {
            this.LevelsContainersNodes();
        }

        private void LevelsContainersNodes()
        {
            var containerHBox = this.GetNode("CContainer/HBox");

            // The five slot containers are taken in child order, so index 0 is the leftmost slot
            // that the loops below fill.
            this.CContainer = new Array<CenterContainer>(containerHBox.GetChildren());
            this.CurrentLevel = this.GetNode<Label>("CContainer/LevelProgress/LevelNmbr");
            this.LevelProgress = this.GetNode<ProgressBar>("CContainer/LevelProgress/LevelProgress");
            this.Tween = this.GetNode<Tween>("Tween");
            this.Animation = this.GetNode<AnimationPlayer>("AnimationPlayer");
            this.GlobalSingleton = this.GetNode<Node>("/root/Globals");

            this.GlobalSingleton.Connect("ScoreChanged", this, nameof(this.OnScoreChanged));
            this.GlobalSingleton.Connect("LevelCompleted", this, nameof(this.OnLevelCompleted));
        }

        private async void LevelProgressValues(int currentLevel)
        {
            // This is the position inside the group of five; for example, level index 7 gives 2,
            // the third slot.
            var currentProgress = currentLevel % 5;

            // Position 4 is the group's boss level. Awaiting animation_finished returns control to
            // the caller, so the labels below are written only after the current animation ends
            // and the boss icon has started.
            if (currentProgress == 4)
            {
                Globals.IsBossFight = true;
                this.GetNode<Control>("CContainer/LevelProgress").Visible = false;
                await this.ToSignal(this.Animation, "animation_finished");
                this.GetNode<AnimationPlayer>("AnimationPlayer").Play("boss_icon");
            }

            // Labels are 1-based and run from the group start: for level index 7 (position 2), the
            // slots read 6, 7, 8, 9 and 10.
            for (var i = 0; i < 5; i++)
            {
                this.CContainer[i].GetNode<Label>("Img/LevelNum").Text = (currentLevel - currentProgress + 1).ToString();
                currentProgress -= 1;
            }

            this.CurrentLevel.Text = $"LEVEL {currentLevel + 1}";
            // The bar target grows by 20 per level; level index 7 shows LEVEL 8 with a maximum of
            // 160.
            this.LevelProgress.MaxValue = (currentLevel + 1) * 20;
        }

        private void LevelProgressColor(int maxLevel)
        {
            var progress = maxLevel % 5;

            // Greens the slots from 0 up to the current position but stops before slot 4, so the
            // boss slot is never greened; level index 7 greens slots 0 to 2.
            for (var i = 0; i < progress + 1; i++)
            {
                if (i == 4)
                    break;

                this.CContainer[i].GetNode<TextureRect>("Img").Texture = this.GreenStatus;
                this.CContainer[i].GetNode<TextureRect>("Img/Link").Modulate = this.GreenColor;
            }
        }

        private void OnScoreChanged(ScoresTypes type, int value)
        {
            // Coins and boss fights never move level progress.
            if (type == ScoresTypes.Coin || Globals.IsBossFight) return;

            Game.RoundScore += value;

            // The score is still added while a tween runs, and the next change tweens toward the
            // full total.
            if (this.Tween.IsActive()) return;

            // The bar clamps at MaxValue, so completion fires on the first score change after the
            // bar is full. For example, with a maximum of 160, going from 150 to 170 only fills
            // the bar, and the next hit emits LevelCompleted.
            if ((int) this.LevelProgress.Value == (int) this.LevelProgress.MaxValue && Globals.IsGamePlaying)
                this.GlobalSingleton.EmitSignal("LevelCompleted");
            else
            {
                this.Tween.InterpolateProperty(this.LevelProgress, "value",
                    this.LevelProgress.Value, Game.RoundScore, 0.5f, Tween.TransitionType.Linear,
                    Tween.EaseType.InOut);
                this.Tween.Start();
            }
        }

        private void OnLevelCompleted()
        {
            // Stops any bar tween so it does not keep animating during the finish animation.
            this.Tween.StopAll();
            this.Animation.Play("level_finish_particles");
        }
        
        public void UpdateLevel()
        {
            this.PlayerCurrentLevel = Globals.PlayerLevel;

            this.LevelProgressValues(this.PlayerCurrentLevel);
            this.LevelProgressColor(this.PlayerCurrentLevel);
        }
    }
}
