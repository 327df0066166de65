/*
 * Keeps the in-game score and coin labels in step with Globals and bounces the score on score
 * changes. It also runs a pause overlay opened by the pause button or the device back request.
 * Pausing and resuming flip the overlay, the pause button and the scene tree's paused flag
 * together, and the overlay's sound and music toggles mirror the global settings. A delayed
 * squeeze on the overlay's Paused label is set up once the panel is ready.
 */
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World.Utils;
using Godot;

namespace AsteroShoot.Scenes.World.UI
{
	public class ScoresPanel : CanvasLayer
	{
		private AnimationPlayer Animation;
		private Label PlayerScore;
		private Label CoinsScore;
		private Tween Tween;
		private Node GlobalSingleton;
		private const Tween.TransitionType transition = Tween.TransitionType.Back;
		private readonly SqueezeAnimation SqueezeAnimation = new SqueezeAnimation();
		private readonly SqueezeAnimation LogoSqueeze = new SqueezeAnimation();
		private TextureButton Pause;
		private TextureButton Resume;
		private TextureButton Quit;
		private ColorRect PauseFull;
		private TalreTra.Utils.GodotTimer Stimer;
		private Button Sound;
		private Button Music;

		public override void _Ready()
		{
			SetNodes();
			// SetNodes must run first because ChangeScores and the ScoreChanged connection below
			// use the nodes it fetches.
			ChangeScores();

			GlobalSingleton.Connect("ScoreChanged", this, nameof(OnScoreChanged));
			PauseFull = GetNode<ColorRect>("PauseFull/PauseColor");
			
			Pause = GetNode<TextureButton>("Panel/MoneyScoreHolder/PauseButton");
			Pause.Connect("pressed", this, nameof(OnPause));
			Resume = GetNode<TextureButton>("PauseFull/PauseColor/CC/VBC/ResumeBtn");
			Resume.Connect("pressed", this, nameof(OnResume));
			Quit = GetNode<TextureButton>("PauseFull/PauseColor/CC/VBC/QuitBtn");
			Quit.Connect("pressed", this, nameof(OnQuit));
			Sound = GetNode<Button>("PauseFull/PauseColor/CC/VBC/Sound/Sound");
			Music = GetNode<Button>("PauseFull/PauseColor/CC/VBC/Sound/Music");

			Sound.Connect("pressed", this, nameof(OnSoundPressed));
			Music.Connect("pressed", this, nameof(OnMusicPressed));

			PauseFull.Visible = false;
			// The pause button's visibility comes from the global flag, while the overlay always
			// starts hidden.
			Pause.Visible = Globals.IsVisible;

			SetSoundSettings();
			SetStartAnimation();
		}

		private void OnScoreChanged(ScoresTypes type, int value)
		{
			ChangeScores();

			// Coin changes update the text without the bounce.
			if (type == ScoresTypes.Coin)
				return;

			ScoreBounce();
		}

		private void OnPause()
		{
			// The guard keeps a repeated tap from pausing again; OnResume keeps the matching
			// guard.
			if (GetTree().Paused)
				return;

			PauseFull.Visible = true;
			Pause.Visible = false;
			GetTree().Paused = true;
		}

		private void OnResume()
		{
			if (!GetTree().Paused)
				return;

			PauseFull.Visible = false;
			Pause.Visible = true;
			GetTree().Paused = false;
		}

		private void OnQuit()
		{
			GetTree().Quit();
		}

		private void OnSoundPressed()
		{
			Sounds.PlayTapSound();
			Globals.Sound = Sound.Pressed;

			SetSoundSettings();
		}

		private void OnMusicPressed()
		{
			Sounds.SwitchBackgroundMusic(Music.Pressed);
			Sounds.PlayTapSound();
			Globals.Music = Music.Pressed;

			SetSoundSettings();
		}

		private void SetSoundSettings()
		{
			Sound.Pressed = Globals.Sound;
			Music.Pressed = Globals.Music;
		}

		private void ScoreBounce()
		{
			// A bounce that is already running is not restarted, so rapid score changes give one
			// bounce at a time.
			if (Tween.IsActive())
				return;
			
			Tween.InterpolateProperty(PlayerScore, "rect_scale", PlayerScore.RectScale, new Vector2(2.0f, 2.0f), 0.1f, Tween.TransitionType.Back, Tween.EaseType.In, 0);
			// The completion handler is connected for each bounce and disconnects itself, so only
			// the grow tween triggers the shrink back to scale 1 and the shrink does not loop.
			Tween.Connect("tween_all_completed", this, nameof(OnTweenComplete));
			Tween.Start();
		}

		private void OnTweenComplete()
		{
			Tween.InterpolateProperty(
				PlayerScore, "rect_scale",
				PlayerScore.RectScale, new Vector2(1.0f, 1.0f),
				0.1f, transition, Tween.EaseType.Out
			);
			Tween.Start();

			Tween.Disconnect("tween_all_completed", this, nameof(OnTweenComplete));
		}

		private void ChangeScores()
		{
			PlayerScore.Text = Globals.PlayerMainScore.ToString();
			CoinsScore.Text = Globals.PlayerCoinsScore.ToString();
		}

		private void SetNodes()
		{
			GlobalSingleton = GetNode<Node>("/root/Globals");
			PlayerScore = GetNode<Label>("Panel/ScoreNumber");
			CoinsScore = GetNode<Label>("Panel/MoneyScoreHolder/CoinsScoreNumber");
			Tween = GetNode<Tween>("Tween");
		}


		public override void _Notification(int what)
		{
			// The back request toggles the same state as OnPause and OnResume, but without their
			// tree-paused guards.
			if (what == MainLoop.NotificationWmGoBackRequest)
			{
				if (PauseFull.Visible)
				{
					PauseFull.Visible = false;
					Pause.Visible = true;
					GetTree().Paused = false;
				}
				else
				{
					PauseFull.Visible = true;
					Pause.Visible = false;
					GetTree().Paused = true;
				}
			}
		}

		private void SetStartAnimation()
		{
			AddChild(LogoSqueeze, false);
			TalreTra.Utils.GodotTimer timer = new TalreTra.Utils.GodotTimer(2000, this);
			// Squeeze is reached through Call by name, with 1f and the tag none, on the overlay's
			// Paused label.
			timer.Elapsed += () => LogoSqueeze.Call("Squeeze", GetNode("PauseFull/PauseColor/CC/VBC/Paused"), 1f, "none");
            timer.Start();
		}
	}
}
