/*
 * Keeps one AudioStreamPlayer per game sound in static fields, so any code can trigger an effect
 * through the static Play methods without holding a reference to this node. _Ready builds and
 * attaches the players, adds a shared Tween, and subscribes to the SettingsLoaded and
 * LevelCompleted signals on the Globals node. Each effect method checks the Globals.Sound setting
 * before it plays. Background music always plays, and SwitchBackgroundMusic fades its volume
 * between silent and full. The static players and tween are assigned only in _Ready, so the static
 * methods need this node to be ready before they are called.
 */
using Godot;

namespace AsteroShoot.Scenes.Singletons
{
    public class Sounds : Node
    {
        /// <summary>
        /// Streams are loaded once, when the class is first used, and are shared by every instance.
        /// </summary>
        private static readonly AudioStream BackgroundAudio =
            (AudioStream) GD.Load("res://Assets/Sounds/background_music.ogg");

        private static readonly AudioStream TapAudio = (AudioStream) GD.Load("res://Assets/Sounds/tap_sound.ogg");

        private static readonly AudioStream ShootingAudio = (AudioStream) GD.Load("res://Assets/Sounds/shooting.ogg");

        private static readonly AudioStream TripleGunAudio =
            (AudioStream) GD.Load("res://Assets/Sounds/guns_sound.ogg");

        private static readonly AudioStream UpgradeAudio = (AudioStream) GD.Load("res://Assets/Sounds/guns_sound.ogg");

        private static readonly AudioStream ExplosionAudio =
            (AudioStream) GD.Load("res://Assets/Sounds/player_explosion.ogg");

        private static readonly AudioStream HitAudio = (AudioStream) GD.Load("res://Assets/Sounds/bullet_hit.ogg");

        private static readonly AudioStream AsteroidExplosionAudio =
            (AudioStream) GD.Load("res://Assets/Sounds/asteroid_explosion.ogg");

        private static readonly AudioStream CoinAudio = (AudioStream) GD.Load("res://Assets/Sounds/coin_collect.ogg");

        /// <summary>
        /// Static so the static Play methods can reach them; SetAudioStreams assigns them.
        /// </summary>
        private static AudioStreamPlayer BackgroundMusic;
        private static AudioStreamPlayer TapSound;
        private static AudioStreamPlayer ShootingSound;
        private static AudioStreamPlayer TripleGunSound;
        private static AudioStreamPlayer UpgradeSound;
        private static AudioStreamPlayer ExplosionSound;
        private static AudioStreamPlayer HitSound;
        private static AudioStreamPlayer AsteroidExplosionSound;
        private static AudioStreamPlayer CoinSound;

        /// <summary>
        /// One tween handles all music fades, so that starting a new fade can cancel the one before
        /// it.
        /// </summary>
        private static Tween Tween;

        public override void _Ready()
        {
            // The players are built before the signal handlers are connected, so the handlers
            // always find BackgroundMusic in place.
            this.SetAudioStreams();

            this.GetNode("/root/Globals").Connect("SettingsLoaded", this, nameof(this.OnSettingsLoad));
            this.GetNode("/root/Globals").Connect("LevelCompleted", this, nameof(this.OnLevelCompleted));
            this.AddChild(Tween = new Tween());
        }

        private void SetAudioStreams()
        {
            // Music autoplays at -80 dB, which is effectively silent, so
            // SwitchBackgroundMusic(true) fades it up from silence instead of starting at full
            // volume.
            BackgroundMusic = new AudioStreamPlayer
            {
                Stream = BackgroundAudio,
                VolumeDb = -80,
                Autoplay = true
            };
            this.AddChild(BackgroundMusic);

            TapSound = new AudioStreamPlayer
            {
                Stream = TapAudio,
            };
            this.AddChild(TapSound);

            ShootingSound = new AudioStreamPlayer
            {
                Stream = ShootingAudio,
            };
            this.AddChild(ShootingSound);

            TripleGunSound = new AudioStreamPlayer
            {
                Stream = TripleGunAudio,
            };
            this.AddChild(TripleGunSound);

            UpgradeSound = new AudioStreamPlayer
            {
                Stream = UpgradeAudio,
            };
            this.AddChild(UpgradeSound);

            ExplosionSound = new AudioStreamPlayer
            {
                Stream = ExplosionAudio,
            };
            this.AddChild(ExplosionSound);

            HitSound = new AudioStreamPlayer
            {
                Stream = HitAudio,
            };
            this.AddChild(HitSound);

            AsteroidExplosionSound = new AudioStreamPlayer
            {
                Stream = AsteroidExplosionAudio,
            };
            this.AddChild(AsteroidExplosionSound);

            CoinSound = new AudioStreamPlayer
            {
                Stream = CoinAudio,
            };
            this.AddChild(CoinSound);
        }

        /// <summary>
        /// Returns early when the sound setting is off; while the setting is on, calling this again
        /// restarts the same player from the beginning.
        /// </summary>
        public static void PlayTapSound()
        {
            if (!Globals.Sound) return;
            TapSound.Play();
        }

        public static void PlayShootingSound()
        {
            if (!Globals.Sound) return;
            ShootingSound.Play();
        }

        public static void PlayTripleGunSound()
        {
            if (!Globals.Sound) return;
            TripleGunSound.Play();
        }

        public static void PlayPlayerExplosion()
        {
            if (!Globals.Sound) return;
            ExplosionSound.Play();
        }

        public static void PlayHitSound()
        {
            if (!Globals.Sound) return;
            HitSound.Play();
        }

        public static void PlayAsteroidExplosionSound()
        {
            if (!Globals.Sound) return;
            AsteroidExplosionSound.Play();
        }

        public static void PlayCoinSound()
        {
            if (!Globals.Sound) return;
            CoinSound.Play();
        }

        /// <summary>
        /// After settings load, the music fades in if Globals.Music is on; otherwise it fades
        /// toward -80 dB.
        /// </summary>
        private void OnSettingsLoad()
        {
            SwitchBackgroundMusic(Globals.Music);
        }

        /// <summary>
        /// Music fades out when a level completes and stays down until SwitchBackgroundMusic(true)
        /// is called again.
        /// </summary>
        private void OnLevelCompleted()
        {
            SwitchBackgroundMusic(false);
        }

        /// <summary>
        /// Fades volume_db linearly from its current value, to 0 dB over 2 s when enabling or to
        /// -80 dB over 1 s when disabling. Because the fade starts from the current value, an
        /// interrupted fade carries on smoothly: at -40 dB partway through a fade-in, disabling
        /// goes from -40 to -80 in 1 s. The player keeps running while it is silent.
        /// </summary>
        public static void SwitchBackgroundMusic(bool enable)
        {
            if (enable)
            {
                // StopAll first, so an opposite fade still in progress cannot keep writing the
                // volume alongside this one.
                Tween.StopAll();
                Tween.InterpolateProperty(BackgroundMusic, "volume_db",
                    BackgroundMusic.VolumeDb, 0, 2, Tween.TransitionType.Linear,
                    Tween.EaseType.InOut);
                Tween.Start();
            }
            else
            {
                Tween.StopAll();
                Tween.InterpolateProperty(BackgroundMusic, "volume_db",
                    BackgroundMusic.VolumeDb, -80, 1, Tween.TransitionType.Linear,
                    Tween.EaseType.InOut);
                Tween.Start();
            }
        }
    }
}
