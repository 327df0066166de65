using Godot;
using Newtonsoft.Json;
using AsteroShoot.Scenes.Bosses;
using AsteroShoot.Scenes.World.Utils;

namespace AsteroShoot.Scenes.Singletons
{
    public class Globals : Node
    {
        /// <summary>
        /// Constructing it starts loading the boss scenes as soon as Globals is created.
        /// </summary>
        private readonly BossesController BossesController = new BossesController();
        public static readonly PackedScene ExplosionScene = ResourceLoader.Load<PackedScene>("res://Scenes/World/ExplosionParticle.tscn");
        public static readonly PackedScene BulletScene = ResourceLoader.Load<PackedScene>("res://Scenes/Player/Guns/Bullet.tscn");
        public static readonly PackedScene BulletScene1 = ResourceLoader.Load<PackedScene>("res://Scenes/Player/Guns/Bullet1.tscn");
        public static readonly PackedScene AsteroidScene = ResourceLoader.Load<PackedScene>("res://Scenes/Asteroids/Asteroid.tscn");
        public static readonly PackedScene CoinScene = ResourceLoader.Load<PackedScene>("res://Scenes/World/Coin.tscn");
        public static readonly PackedScene CoinValueScene = ResourceLoader.Load<PackedScene>("res://Scenes/World/CoinPickedValue.tscn");
        /// <summary>
        /// Order matters: Asteroid.DropIcon falls back to index 0 when a gift is active or no
        /// rewarded ad is loaded.
        /// </summary>
        public static readonly PackedScene[] PowerUps = {
            ResourceLoader.Load<PackedScene>("res://Scenes/Asteroids/PowerUps/TripleBullets.tscn"),
            ResourceLoader.Load<PackedScene>("res://Scenes/Asteroids/PowerUps/Gift.tscn"),
        };
        public static readonly PackedScene GameOverScene = ResourceLoader.Load<PackedScene>("res://Scenes/World/UI/GameOver.tscn");
        public static readonly PackedScene GamePauseScene = ResourceLoader.Load<PackedScene>("res://Scenes/World/UI/GamePaused.tscn");
        public static readonly PackedScene GameGuide = ResourceLoader.Load<PackedScene>("res://Scenes/World/GameGuide.tscn");
        public static readonly PackedScene GdprConsent = ResourceLoader.Load<PackedScene>("res://Scenes/World/Utils/Gdpr/Gdpr.tscn");
        public static readonly PackedScene LevelsStatus = ResourceLoader.Load<PackedScene>("res://Scenes/World/UI/Levels/LevelsStatusBar.tscn");
        public static readonly PackedScene LevelCompletedScene = ResourceLoader.Load<PackedScene>("res://Scenes/World/UI/Levels/LevelCompleted.tscn");
        public static readonly PackedScene SurpriseBoxScene = ResourceLoader.Load<PackedScene>("res://Scenes/World/UI/Levels/SurpriseBox.tscn");
        public static readonly PackedScene BossFightIntro = ResourceLoader.Load<PackedScene>("res://Scenes/World/UI/Levels/BossFightIntro.tscn");
        public static readonly GDScript AdmobClass = ResourceLoader.Load<GDScript>("res://admob-lib/admob.gd");

        // Signals

        /// <param name="type">Score type to be changed</param>
        /// <param name="value">Value in which player score will be changed by</param>
        [Signal] public delegate void ScoreChanged(ScoresTypes type, int value = 0);
        /// <param name="amplitude">How hard the shake will be</param>
        /// <param name="priority">The priority of this shake, it cannot be triggered when another shake with higher priority exist</param>
        [Signal] public delegate void ScreenShake(int amplitude, int priority);
        [Signal] public delegate void SettingsLoaded();
        [Signal] public delegate void ConsentResult(bool result);
        /// <summary>
        /// Emitted by Boss.Die; each Asteroid listens for it to freeze and then explode.
        /// </summary>
        [Signal] public delegate void LevelCompleted();
        [Signal] public delegate void BossFight();

        /// <summary>
        /// Starting maximum asteroid life; MakeGameHarder raises it by one per difficulty step.
        /// </summary>
        public static int AsteroidMaxLife = 2;
        public static int BulletPower = 1;
        public static int CoinMaxValue = 10;
        /// <summary>
        /// Replaced once ApplySkills runs, which gives 0.6 at speed level 1.
        /// </summary>
        public static float BulletTimeSeconds = .3f;
        public const float AsteroidSpawnTimeSeconds = 1.3f;
        public static int PlayerLevel;
        public static int PlayerHighScore;
        public static string PlayerName;

        // Skills

        public static int PowerLevel = 1;
        public static int SpeedLevel = 1;
        public static int CoinsDropLevel = 1;

        public static int ScoreValue = 30;

        /// <summary>
        /// Initial prices. SetSkillsPrices replaces them with level-based values once settings load
        /// or a skill is upgraded; for example, power level 1 becomes 410.
        /// </summary>
        public static int PowerLevelPrice = 200;
        public static int SpeedLevelPrice = 100;
        public static int CoinsDropLevelPrice = 80;
        private static int ScoreOffset = 5;
        private static int HarderBy = 5;

        // Settings

        public static bool Sound = true;
        public static bool Music = true;

        // Bools

        public static bool IsGamePlaying = false;
        public static bool IsBossFight = false;
        public static bool CanInput = false;
        public static bool IsVisible = false;
        public static bool TripleGun = false;
        public static bool Gift = false;

        // Scores

        public static int PlayerCoinsScore = 400;
        public static int PlayerLevelCoinsScore = 0;
        public static int PlayerLevelBonusCoins = 0;
        public static int PlayerMainScore = 0;

        public override void _Ready()
        {
            OS.SetWindowAlwaysOnTop(true);
            CallDeferred(nameof(LoadPlayerScores));
            CallDeferred(nameof(LoadSettings));
            // Connected here while LoadSettings is still deferred, so the handler is in place
            // before the signal can fire.
            Connect(nameof(SettingsLoaded), this, nameof(OnSettingsLoaded));

            var godotAdConfig = new Godot.Collections.Dictionary
            {
                {"api_key", "YOUR_API_KEY"},
                {"game_id", "YOUR_GAME_ID"},
                {"game_version", "1.5.0"},
                {"log_level", 1}
            };
        }

        public override void _PhysicsProcess(float delta)
        {
            // The threshold rises by a growing step. It starts at 5, and scores above it move it
            // to 10, then 20, 35, 55 and 80, with asteroid max life up by one each time. Only one
            // step happens per frame, so a saved high score of 100 climbs six steps in six frames,
            // to a max life of 8.
            if (PlayerHighScore > ScoreOffset || PlayerMainScore > ScoreOffset)
            {
                ScoreOffset += HarderBy;
                HarderBy += 5;
                MakeGameHarder();
            }
        }

        private static void MakeGameHarder()
        {
            AsteroidMaxLife += 1;
        }

        /// <summary>
        /// Save the player scores into a json file
        /// </summary>
        /// <param name="playerScore"></param>
        /// <param name="coinsScore"></param>
        public static void SavePlayerScores(int playerScore, int coinsScore, int playerLevel)
        {
            var scores = new Scores
            {
                CoinsScore = coinsScore,
                PlayerScore = playerScore,
                Level = playerLevel
            };

            var json = JsonConvert.SerializeObject(scores);
            // Write mode replaces any earlier Scores.json; the fields of Scores decide the JSON
            // shape.
            using var file = new File();
            file.Open("user://Scores.json", File.ModeFlags.Write);
            file.StoreString(json);
            file.Close();
        }

        private void LoadPlayerScores()
        {
            using (var file = new File())
            {
                // Without a save file the defaults stay and no ScoreChanged signal is sent.
                if (!file.FileExists("user://Scores.json"))
                {
                    return;
                }

                file.Open("user://Scores.json", File.ModeFlags.Read);
                var json = file.GetAsText(true);

                var scores = JsonConvert.DeserializeObject<Scores>(json);
                file.Close();

                PlayerHighScore = scores.PlayerScore;
                PlayerCoinsScore = scores.CoinsScore;
                PlayerLevel = scores.Level;
            }

            // Sent with the Coin type and 0 so listeners pick up the freshly loaded values.
            EmitSignal(nameof(ScoreChanged), ScoresTypes.Coin, 0);
        }

        public static void SaveSettings()
        {
            var settings = new Settings
            {
                Skills = new Skills
                {
                    Power = PowerLevel,
                    Speed = SpeedLevel,
                    CoinsDrop = CoinsDropLevel
                },
                SoundFx = new SoundFx
                {
                    Sound = Sound,
                    Music = Music
                }
            };

            var json = JsonConvert.SerializeObject(settings);
            using var file = new File();
            file.Open("user://Settings.json", File.ModeFlags.Write);
            file.StoreString(json);
            file.Close();
        }

        private void LoadSettings()
        {
            using (var file = new File())
            {
                // Without a settings file SettingsLoaded is never emitted, so ApplySkills does not
                // run here and the field defaults stay in force.
                if (!file.FileExists("user://Settings.json"))
                {
                    return;
                }

                file.Open("user://Settings.json", File.ModeFlags.Read);
                var json = file.GetAsText(true);

                var settings = JsonConvert.DeserializeObject<Settings>(json);
                file.Close();

                PowerLevel = settings.Skills.Power;
                SpeedLevel = settings.Skills.Speed;
                CoinsDropLevel = settings.Skills.CoinsDrop;

                Sound = settings.SoundFx.Sound;
                Music = settings.SoundFx.Music;

                SetSkillsPrices();
            }

            EmitSignal(nameof(SettingsLoaded));
        }

        private static void SetSkillsPrices()
        {
            // Prices grow linearly with level: 410 per level for power, 90 for speed and 46 for
            // coins drop, so power level 3 costs 1230.
            PowerLevelPrice = PowerLevel * 205 * 2;
            SpeedLevelPrice = SpeedLevel * 45 * 2;
            CoinsDropLevelPrice = CoinsDropLevel * 23 * 2;
        }

        public static void UpgradeSkill(SkillsTypes skillType)
        {
            // There is no balance check here: the current price is deducted even if that leaves
            // PlayerCoinsScore negative, so callers must check first. Nothing is saved.
            switch (skillType)
            {
                case SkillsTypes.Power:
                    PlayerCoinsScore -= PowerLevelPrice;
                    PowerLevel += 1;
                    break;
                case SkillsTypes.Speed:
                    PlayerCoinsScore -= SpeedLevelPrice;
                    SpeedLevel += 1;
                    break;
                case SkillsTypes.CoinsDrop:
                    PlayerCoinsScore -= CoinsDropLevelPrice;
                    CoinsDropLevel += 1;
                    break;
            }

            SetSkillsPrices();
            ApplySkills();
        }

        private static void ApplySkills()
        {
            // Bullet power is the largest even number not above the level: levels 2 and 3 give 2,
            // and levels 4 and 5 give 4. Level 1 leaves BulletPower as it is.
            if (PowerLevel > 1)
            {
                var bulletPower = PowerLevel;
                if (PowerLevel % 2 != 0)
                {
                    bulletPower = PowerLevel - 1;
                }

                BulletPower = bulletPower;
            }

            // The same even rounding applies to speed: levels 2 and 3 give 0.56 seconds, and 4 and
            // 5 give 0.52, each two levels trimming 0.04.
            BulletTimeSeconds = SpeedLevel % 2 == 0 ? .6f - (SpeedLevel * .02f) : .6f - ((SpeedLevel - 1) * .02f);
            // Coins drop level 1 gives 12, and each level adds 2.
            CoinMaxValue = 10 + (CoinsDropLevel * 2);
        }

        private void OnSettingsLoaded()
        {
            ApplySkills();
        }
    }
}
