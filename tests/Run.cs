using System;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Reflection;
using AsteroShoot.Scenes.Asteroids;
using AsteroShoot.Scenes.Player.Guns;
using AsteroShoot.Scenes.Singletons;
using Godot;
using TalreTra.Utils;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AsteroShoot.Tests
{
    /// <summary>
    /// One run of the game, started the way the runner starts it, in its own user:// folder, with
    /// what it prints kept.
    /// </summary>
    public sealed class Run : IDisposable
    {
        public const string Accept = "/root/Game/SplashScreen/Gdpr/Container/VBoxContainer/Panel/Accept";
        public const string Start = "/root/Game/Home/StartCenter/Start";
        public const string Panel = "/root/Game/Home/SettingsCL/ColorRect/CC/VB/CC/UpgradePanel/";

        private static System.Collections.Generic.Dictionary<FieldInfo, object> FirstValues;

        public readonly string UserDir;
        private readonly StringWriter Out = new StringWriter(), Err = new StringWriter();
        private readonly TextWriter StdOut = Console.Out, StdErr = Console.Error;

        public Run(string userDir = null)
        {
            UserDir = userDir ?? Directory.CreateTempSubdirectory().FullName;
            Console.SetOut(Out);
            Console.SetError(Err);
            var project = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(project, "AsteroShootScenes", "project.godot")))
                project = Path.GetDirectoryName(project);
            Launcher.Open(Path.Combine(project, "AsteroShootScenes"), UserDir);
            // Every run starts from the game's first static values, as a new process does.
            FirstValues ??= typeof(Globals).Assembly.GetTypes().Concat(typeof(GodotTimer).Assembly.GetTypes())
                .Where(t => !t.IsGenericTypeDefinition)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly)
                .ToDictionary(f => f, f => f.GetValue(null));
            foreach (var first in FirstValues)
                first.Key.SetValue(null, first.Value);
            Launcher.Start();
        }

        public string Output => Out.ToString();
        public string Errors => Err.ToString();

        public void Input(params string[] commands)
        {
            foreach (var command in commands)
                Device.Input(command);
        }

        public T Node<T>(string path) where T : Node
        {
            return Device.Find<T>(path);
        }

        /// <summary>
        /// Past the splash and the consent prompt, with input unlocked on Home.
        /// </summary>
        public Run Consent()
        {
            Input("wait 1.1");
            if (All<Button>().Any(b => b.GetPath() == Accept))
                Input("press " + Accept);
            Input("wait 1.1");
            return this;
        }

        /// <summary>
        /// Past Home's Start and the guide, in play.
        /// </summary>
        public Run Play()
        {
            Consent().Input("press " + Start, "wait 2.1");
            return this;
        }

        /// <summary>
        /// Waits for an asteroid, up to two spawns.
        /// </summary>
        public Asteroid Asteroid()
        {
            for (var i = 0; i < 60 && All<Asteroid>().Length == 0; i++)
                Input("wait 0.05");
            return All<Asteroid>().Last();
        }

        /// <summary>
        /// A live bullet meets the target, as a shot that reaches it.
        /// </summary>
        public void Shoot(Area2D target)
        {
            bool Live(Bullet1 b) => (bool) b.Get("IsExist");
            for (var i = 0; i < 40 && !All<Bullet1>().Any(Live); i++)
                Input("wait 0.05");
            Input($"touch {All<Bullet1>().Last(Live).GetPath()}/BulletArea {target.GetPath()}");
        }

        /// <summary>
        /// The nodes of a type in the tree, in tree order.
        /// </summary>
        public T[] All<T>(string path = "/root") where T : Node
        {
            return Descendants(Node<Node>(path)).OfType<T>().ToArray();
        }

        public string Saved(string file)
        {
            return File.ReadAllText(Path.Combine(UserDir, file));
        }

        /// <summary>
        /// A user:// folder that holds these saves from an earlier run.
        /// </summary>
        public static string Saves(int coins = 400, int level = 0, int highScore = 0, int power = 1, int speed = 1,
            int coinsDrop = 1, bool sound = true, bool music = true)
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "Scores.json"), $"{{\"PlayerScore\":{highScore},\"CoinsScore\":{coins},\"Level\":{level}}}");
            File.WriteAllText(Path.Combine(dir, "Settings.json"),
                $"{{\"Skills\":{{\"Power\":{power},\"Speed\":{speed},\"CoinsDrop\":{coinsDrop}}},\"SoundFx\":{{\"Sound\":{sound.ToString().ToLower()},\"Music\":{music.ToString().ToLower()}}}}}");
            File.WriteAllText(Path.Combine(dir, "gdpr_consent.json"), "{\"Signed\":true}");
            return dir;
        }

        private static System.Collections.Generic.IEnumerable<Node> Descendants(Node node)
        {
            return new[] { node }.Concat(node.GetChildren().Cast<Node>().SelectMany(Descendants));
        }

        public void Dispose()
        {
            Console.SetOut(StdOut);
            Console.SetError(StdErr);
        }
    }
}
