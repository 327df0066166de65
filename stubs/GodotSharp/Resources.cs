// Stand-in for GodotSharp: resources, loading, files and the small static helpers the game calls.
// A scene is instanced from the project class that bears its name; an asset loads when its file
// exists under res://.
using System;
using System.Collections.Generic;
using System.IO;
using Godot.Plugins;

namespace Godot
{
    public class Reference : Object
    {
    }

    public class Resource : Reference
    {
        public string ResourcePath { get; internal set; }
    }

    /// <summary>
    /// A blank placeholder: the art is not in the project.
    /// </summary>
    public class Texture : Resource
    {
        /// <summary>
        /// Always gives a zero size, where Godot gives the image's width and height in pixels.
        /// </summary>
        public Vector2 GetSize()
        {
            return new Vector2();
        }
    }

    public class AudioStream : Resource
    {
    }

    public class PackedScene : Resource
    {
        internal Type Root;

        public Node Instance()
        {
            var node = (Node) Activator.CreateInstance(Root);
            node.Name = Root.Name;
            node.IsScene = true;
            SceneFacts.Apply(node);
            return node;
        }
    }

    public class GDScript : Resource
    {
        /// <summary>
        /// The plugins' scripts, each played by its stand-in.
        /// </summary>
        private static readonly Dictionary<string, Type> Plugins = new Dictionary<string, Type>
        {
            ["res://admob-lib/admob.gd"] = typeof(AdMob),
            ["res://unity-ads-lib/unity_ads.gd"] = typeof(UnityAdsPlugin),
            ["res://onesignal-lib/onesignal.gd"] = typeof(OneSignalPlugin),
            ["res://talretra-api/talretra_api.gd"] = typeof(PurchaseCheck)
        };

        private Type Plugin;

        public object New()
        {
            return Activator.CreateInstance(Plugin);
        }

        internal static GDScript Find(string path)
        {
            return Plugins.TryGetValue(path, out var plugin) ? new GDScript { Plugin = plugin } : null;
        }
    }

    public static class ResourceLoader
    {
        public static T Load<T>(string path) where T : class
        {
            return Load(path) as T;
        }

        public static bool Exists(string path)
        {
            return path.EndsWith(".tscn") ? Launcher.SceneClass(path) != null : System.IO.File.Exists(Launcher.Globalize(path));
        }

        internal static Resource Load(string path)
        {
            var exists = System.IO.File.Exists(Launcher.Globalize(path));
            var resource = Path.GetExtension(path) switch
            {
                ".tscn" => Launcher.SceneClass(path) is { } root ? new PackedScene { Root = root } : null,
                ".gd" => GDScript.Find(path),
                ".png" when exists => new Texture(),
                ".ogg" when exists => new AudioStream(),
                _ => (Resource) null
            };
            if (resource == null)
                GD.Error($"Failed loading resource: {path}.");
            else
                resource.ResourcePath = path;
            return resource;
        }
    }

    public static class GD
    {
        public static Resource Load(string path)
        {
            return ResourceLoader.Load(path);
        }

        public static void Print(params object[] what)
        {
            Console.Out.WriteLine(string.Concat(what));
        }

        public static void PrintErr(params object[] what)
        {
            Console.Error.WriteLine(string.Concat(what));
        }

        /// <summary>
        /// An engine error, printed as Godot prints it.
        /// </summary>
        internal static void Error(string message)
        {
            PrintErr("ERROR: ", message);
        }
    }

    public class File : Reference
    {
        public enum ModeFlags
        {
            Read = 1,
            Write = 2
        }

        private string OpenPath;

        public Error Open(string path, ModeFlags flags)
        {
            OpenPath = Launcher.Globalize(path);
            if (flags == ModeFlags.Read)
                return FileExists(path) ? Godot.Error.Ok : Godot.Error.FileNotFound;
            Directory.CreateDirectory(Path.GetDirectoryName(OpenPath));
            System.IO.File.WriteAllText(OpenPath, "");
            return Godot.Error.Ok;
        }

        public bool FileExists(string path)
        {
            return System.IO.File.Exists(Launcher.Globalize(path));
        }

        public string GetAsText(bool skipCr = false)
        {
            var text = System.IO.File.ReadAllText(OpenPath);
            return skipCr ? text.Replace("\r", "") : text;
        }

        public void StoreString(string @string)
        {
            System.IO.File.AppendAllText(OpenPath, @string);
        }

        public void Close()
        {
            OpenPath = null;
        }
    }

    public static class OS
    {
        /// <summary>
        /// The body is empty, so the window is left as it was, unlike Godot, which keeps it above
        /// other windows.
        /// </summary>
        public static void SetWindowAlwaysOnTop(bool enabled)
        {
        }
    }

    public static class ProjectSettings
    {
        public static bool LoadResourcePack(string pack)
        {
            return System.IO.File.Exists(Launcher.Globalize(pack));
        }
    }

    public static class Marshalls
    {
        /// <summary>
        /// Declared only: the stand-in decodes nothing.
        /// </summary>
        public static string Base64ToUtf8(string str)
        {
            throw new NotSupportedException("The Godot stand-in has no Base64 decoder.");
        }
    }

    public class RandomNumberGenerator : Reference
    {
        private Random Random = new Random();

        public void Randomize()
        {
            Random = new Random();
        }

        public int RandiRange(int from, int to)
        {
            return Random.Next(from, to + 1);
        }

        public float RandfRange(float from, float to)
        {
            return from + (float) Random.NextDouble() * (to - from);
        }
    }
}
