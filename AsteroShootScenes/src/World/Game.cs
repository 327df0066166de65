using AsteroShoot.Scenes.Bosses;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World.UI.Levels;
using AsteroShoot.Scenes.World.Utils;
using Godot;

namespace AsteroShoot.Scenes.World
{
    /// <summary>
    /// Root of the main scene. It holds the round's state and starts what the parts only signal:
    /// the end of a level, the boss fight, screen shakes and the pause on focus loss.
    /// </summary>
    public class Game : Node2D
    {
        private static readonly string[] Parts =
        {
            "res://Scenes/World/UI/SplashScreen.tscn",
            "res://Scenes/World/UI/Home.tscn",
            "res://Scenes/World/UI/ScoresPanel.tscn",
            "res://Scenes/Asteroids/AsteroidSpawn.tscn",
            "res://Scenes/Player/Player.tscn"
        };

        public static bool BossFightIntroduced;
        public static int RoundScore;

        private Tween ShakeTween;
        private int ShakePriority;
        private bool IsLevelEnding;

        public override void _Ready()
        {
            foreach (var part in Parts)
                AddChild(ResourceLoader.Load<PackedScene>(part).Instance());

            var levelsStatus = Globals.LevelsStatus.Instance();
            AddChild(levelsStatus);
            // Deferred so the saved level is loaded first; Globals defers its loading the same way.
            levelsStatus.CallDeferred(nameof(LevelsStatusBar.UpdateLevel));

            ShakeTween = GetNode<Tween>("ShakeTween");
            var globalSingleton = GetNode<Node>("/root/Globals");
            globalSingleton.Connect(nameof(Globals.LevelCompleted), this, nameof(OnLevelCompleted));
            globalSingleton.Connect(nameof(Globals.BossFight), this, nameof(OnBossFight));
            globalSingleton.Connect(nameof(Globals.ScreenShake), this, nameof(OnScreenShake));
        }

        public override void _PhysicsProcess(float delta)
        {
            // A boss level is introduced once, when its play starts.
            if (Globals.IsGamePlaying && Globals.IsBossFight && !BossFightIntroduced)
            {
                BossFightIntroduced = true;
                AddChild(Globals.BossFightIntro.Instance());
            }

            // The end screen waits until every asteroid has blown up.
            if (IsLevelEnding && GetTree().GetNodesInGroup("asteroid").Count == 0)
            {
                IsLevelEnding = false;
                AddChild((Globals.Gift ? Globals.SurpriseBoxScene : Globals.LevelCompletedScene).Instance());
            }
        }

        /// <summary>
        /// Clears what one round gathered, before the scene reloads for the next one.
        /// </summary>
        public static void ResetRoundValues()
        {
            RoundScore = 0;
            Globals.PlayerLevelCoinsScore = 0;
            Globals.PlayerLevelBonusCoins = 0;
            BossFightIntroduced = false;
            Globals.IsBossFight = false;
            Globals.TripleGun = false;
        }

        private void OnLevelCompleted()
        {
            Globals.IsGamePlaying = false;
            Globals.PlayerLevel += 1;
            // The bonus grows with the level reached, and LevelCompleted counts it into the
            // earnings.
            Globals.PlayerLevelBonusCoins = Globals.ScoreValue * Globals.PlayerLevel;
            Globals.PlayerCoinsScore += Globals.PlayerLevelBonusCoins;
            GetNode("/root/Globals").EmitSignal(nameof(Globals.ScoreChanged), ScoresTypes.Coin, Globals.PlayerLevelBonusCoins);
            IsLevelEnding = true;
        }

        private void OnBossFight()
        {
            AddChild(BossesController.GetBossByName("Boss1").Instance());
        }

        private void OnScreenShake(int amplitude, int priority)
        {
            if (ShakeTween.IsActive() && priority < ShakePriority) return;
            ShakePriority = priority;

            var rand = new RandomNumberGenerator();
            rand.Randomize();
            var offset = new Vector2(rand.RandiRange(-amplitude, amplitude), rand.RandiRange(-amplitude, amplitude));

            ShakeTween.StopAll();
            ShakeTween.InterpolateProperty(this, "position", offset, new Vector2(), 0.2f,
                Tween.TransitionType.Elastic, Tween.EaseType.Out);
            ShakeTween.Start();
        }

        public override void _Notification(int what)
        {
            if (what != MainLoop.NotificationWmFocusOut || !Globals.IsGamePlaying || GetTree().Paused) return;
            GetTree().Paused = true;
            AddChild(Globals.GamePauseScene.Instance());
        }
    }
}
