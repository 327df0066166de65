using System;
using AsteroShoot.Scenes.Singletons;
using AsteroShoot.Scenes.World.Utils;
using Godot;

namespace AsteroShoot.Scenes.World
{
    /// <summary>
    /// Dropped by a destroyed asteroid. It drifts down until the player's area picks it up.
    /// </summary>
    public class Coin : Area2D
    {
        private readonly Vector2 Velocity = new Vector2(0, 3);

        public override void _Ready()
        {
            Connect("area_entered", this, nameof(OnAreaEntered));
        }

        public override void _PhysicsProcess(float delta)
        {
            Position += Velocity;
        }

        private void OnAreaEntered(Area2D area)
        {
            if (!(area.GetParent() is Player.Player)) return;

            // Next has an exclusive upper bound, so the value is 1 to CoinMaxValue.
            var value = new Random().Next(1, Globals.CoinMaxValue + 1);
            Globals.PlayerCoinsScore += value;
            Globals.PlayerLevelCoinsScore += value;
            GetNode("/root/Globals").EmitSignal(nameof(Globals.ScoreChanged), ScoresTypes.Coin, value);
            Sounds.PlayCoinSound();

            var pickedValue = (CoinPickedValue) Globals.CoinValueScene.Instance();
            pickedValue.Value = value;
            pickedValue.Position = Position;
            GetParent().AddChild(pickedValue);
            QueueFree();
        }
    }
}
