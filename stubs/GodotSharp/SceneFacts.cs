// Part of the Godot stand-in: scenes are not written, and this one short table holds what the
// game's scripts rely on from their scenes without looking it up by path.
namespace Godot
{
    internal static class SceneFacts
    {
        internal static void Apply(Node root)
        {
            switch (root.GetType().Name)
            {
                case "Asteroid":
                    root.AddToGroup("asteroid");
                    break;
                case "LevelsStatusBar":
                    // Five slots, one a level of the group of five.
                    var slots = root.GetNode("CContainer/HBox");
                    for (var i = 1; i <= 5; i++)
                        slots.AddChild(new CenterContainer { Name = $"Level{i}" });
                    break;
                case "LevelCompleted":
                    // Its player starts the screen's chain of animations on its own.
                    root.GetNode<AnimationPlayer>("AnimationPlayer").Play("level_completed_fadein_anim");
                    break;
            }
        }

        internal static void Parameter(AnimationTree tree, string parameter, object value)
        {
            // Boss1's attack animation calls its SpawnAsteroid.
            if (parameter == "parameters/boss_attack/active" && value is true && tree.GetParent()?.GetType().Name == "Boss1")
                tree.GetParent().Call("SpawnAsteroid");
        }
    }
}
