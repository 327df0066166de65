using Godot;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AsteroShoot.Scenes.Bosses
{
    public class BossesController : Node
    {
        private static readonly Dictionary<string, PackedScene> BossesScenes = new Dictionary<string, PackedScene>();

        public BossesController()
        {
            // Runs on a thread-pool thread; lookups made before it finishes may not find a boss.
            _ = Task.Run(async () => await LoadBossesScenes());
        }

        private static Task LoadBossesScenes()
        {
            // Loads Boss1, Boss2, ... and stops at the first missing index, so numbering must have
            // no gaps.
            for (var i = 1; ResourceLoader.Exists($"res://Scenes/Bosses/Boss{i}.tscn"); i++)
            {
                BossesScenes.Add(
                    $"Boss{i}",
                    ResourceLoader.Load<PackedScene>($"res://Scenes/Bosses/Boss{i}.tscn")
                );
            }

            return Task.CompletedTask;
        }

        public static PackedScene GetBossByName(string name)
        {
            // Throws KeyNotFoundException for a name that is not loaded.
            return BossesScenes[name];
        }
    }
}
