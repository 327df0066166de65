// Stands in for the start of the Godot executable: it reads project.godot, loads the project's
// assembly, adds the autoloads under /root in their order and opens the main scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public static class Launcher
    {
        private static string ResRoot, UserRoot;
        private static Assembly Project;
        private static List<KeyValuePair<string, string>> Autoloads;

        /// <summary>
        /// Reads the project in projectPath; user:// is userDir, by default Godot's own place for the
        /// project's user data.
        /// </summary>
        public static void Open(string projectPath, string userDir = null)
        {
            ResRoot = Path.GetFullPath(projectPath);
            var settings = new Dictionary<string, List<KeyValuePair<string, string>>>();
            var section = settings[""] = new List<KeyValuePair<string, string>>();
            foreach (var line in System.IO.File.ReadAllLines(Path.Combine(ResRoot, "project.godot")).Select(l => l.Trim()))
            {
                if (line.StartsWith("["))
                    section = settings[line.Trim('[', ']')] = new List<KeyValuePair<string, string>>();
                else if (line.Contains('=') && !line.StartsWith(";"))
                    section.Add(new KeyValuePair<string, string>(line.Split('=')[0], line.Substring(line.IndexOf('=') + 1).Trim('"')));
            }

            string Setting(string name, string key) => settings[name].First(s => s.Key == key).Value;
            Project = Assembly.Load(Setting("mono", "project/assembly_name"));
            Autoloads = settings["autoload"];
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME") ??
                           Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            UserRoot = Path.GetFullPath(userDir ?? Path.Combine(dataHome, "godot", "app_userdata", Setting("application", "config/name")));
            Directory.CreateDirectory(UserRoot);
            new SceneTree(Setting("application", "run/main_scene"));
        }

        /// <summary>
        /// Adds the autoloads (a C# script's class bears its file's name) and opens the main scene.
        /// </summary>
        public static void Start()
        {
            foreach (var autoload in Autoloads)
            {
                var path = autoload.Value.TrimStart('*');
                var node = path.EndsWith(".cs")
                    ? (Node) Activator.CreateInstance(SceneClass(path))
                    : ResourceLoader.Load<PackedScene>(path).Instance();
                node.Name = autoload.Key;
                SceneTree.Current.Root.AddChild(node);
            }

            SceneTree.Current.OpenMainScene();
        }

        internal static Type SceneClass(string path)
        {
            var name = Path.GetFileNameWithoutExtension(path);
            return Project.GetTypes().FirstOrDefault(t => t.Name == name && !t.IsAbstract && t.IsSubclassOf(typeof(Node)));
        }

        internal static string Globalize(string path)
        {
            if (path.StartsWith("res://"))
                return Path.Combine(ResRoot, path.Substring(6));
            return path.StartsWith("user://") ? Path.Combine(UserRoot, path.Substring(7)) : path;
        }
    }
}
