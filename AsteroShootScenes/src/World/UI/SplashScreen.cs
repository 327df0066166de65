/*
 * Plays the logo intro, shows the consent dialog once the logos have appeared, and on the consent
 * result fades the logos out, enables input and removes itself.
 */
using AsteroShoot.Scenes.Singletons;
using Godot;

namespace AsteroShoot.Scenes.World.UI
{
	public class SplashScreen : CanvasLayer
	{
		private AnimationPlayer Animation;

		public override void _Ready()
		{
			if (Globals.CanInput)
				QueueFree();

			Animation = GetNode<AnimationPlayer>("AnimationPlayer");
			Animation.Play("logos_appear");
			Animation.Connect("animation_finished", this, nameof(OnAnimationFinished));
			GetNode("/root/Globals").Connect("ConsentResult", this, nameof(OnConsent));
		}

		private void OnAnimationFinished(string animationName)
		{
			switch (animationName)
			{
				case "logos_appear":
					AddChild(Globals.GdprConsent.Instance());
					break;
				case "logos_disappear":
					Globals.CanInput = true;
					QueueFree();
					break;
			}
		}

		private void OnConsent(bool result)
		{
			Animation.Play("logos_disappear");
		}
	}
}
