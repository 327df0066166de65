// Stand-in for GodotSharp: Node and the scene tree's parent and child links. Scene files are not
// written, so a look-up below a scene instance creates the node it asks for.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class Node : Object
    {
        private static long Serial;
        private readonly List<Node> Children = new List<Node>();
        private readonly HashSet<string> Groups = new HashSet<string>();
        private Node Parent;
        private bool IsReady;

        /// <summary>
        /// Set on the root of a scene instance, and on nodes created because a look-up asked for them.
        /// </summary>
        internal bool IsScene, ByLookup;

        public string Name { get; set; } = "";

        internal bool InsideTree { get; set; }

        internal bool CanProcess => !GetTree().Paused || UnderCanvasLayer;

        private bool UnderCanvasLayer => this is CanvasLayer || (Parent != null && Parent.UnderCanvasLayer);

        private bool InScene => IsScene || (Parent != null && Parent.InScene);

        public virtual void _EnterTree()
        {
        }

        public virtual void _ExitTree()
        {
        }

        public virtual void _Ready()
        {
        }

        public virtual void _PhysicsProcess(float delta)
        {
        }

        public virtual void _Input(InputEvent @event)
        {
        }

        /// <summary>
        /// The engine's own part of entering the tree (autostart, autoplay).
        /// </summary>
        internal virtual void Entered()
        {
        }

        /// <summary>
        /// The engine's own part of a frame (timers, tweens, animations).
        /// </summary>
        internal virtual void Step(float delta)
        {
        }

        public SceneTree GetTree()
        {
            return SceneTree.Current;
        }

        public Viewport GetViewport()
        {
            return GetTree().Root;
        }

        public Node GetParent()
        {
            return Parent;
        }

        public bool IsInsideTree()
        {
            return InsideTree;
        }

        public Collections.Array GetChildren()
        {
            return new Collections.Array(Children);
        }

        public string GetPath()
        {
            return (Parent == null ? "" : Parent.GetPath()) + "/" + Name;
        }

        public void AddToGroup(string group)
        {
            Groups.Add(group);
        }

        public bool IsInGroup(string group)
        {
            return Groups.Contains(group);
        }

        public void AddChild(Node node, bool legibleUniqueName = false)
        {
            if (node.Parent != null)
            {
                GD.Error($"Can't add child '{node.Name}' to '{Name}', already has a parent '{node.Parent.Name}'.");
                return;
            }

            if (node.Name == "" || Children.Any(c => c.Name == node.Name))
                node.Name = $"@{(node.Name == "" ? node.GetType().Name : node.Name)}@{++Serial}";
            Children.Add(node);
            node.Parent = this;
            if (!InsideTree)
                return;
            node.EnterTree();
            node.ReadyTree();
        }

        public void RemoveChild(Node node)
        {
            if (node.InsideTree)
                node.ExitTree();
            Children.Remove(node);
            node.Parent = null;
        }

        public void QueueFree()
        {
            GetTree().Delete(this);
        }

        public T GetNode<T>(string path) where T : class
        {
            return (T) (object) Lookup(path, typeof(T));
        }

        public Node GetNode(string path)
        {
            return Lookup(path, typeof(Node));
        }

        public bool HasNode(string path)
        {
            return Find(path, null) != null;
        }

        /// <summary>
        /// Follows a path; with a type to create, a missing node below a scene instance is created
        /// (on the way, a Node2D below a Node2D, so that positions carry through, else a plain node;
        /// the type asked for at the end).
        /// </summary>
        internal Node Find(string path, Type create)
        {
            var names = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var node = this;
            var i = 0;
            if (path.StartsWith("/"))
            {
                node = GetTree().Root;
                if (names.FirstOrDefault() != node.Name)
                    return null;
                i = 1;
            }

            for (; i < names.Length && node != null; i++)
            {
                var next = names[i] == ".." ? node.Parent : node.Children.FirstOrDefault(c => c.Name == names[i]);
                if (next == null && create != null && node.InScene)
                {
                    next = (Node) Activator.CreateInstance(i == names.Length - 1 ? create : node is Node2D ? typeof(Node2D) : typeof(Node));
                    next.Name = names[i];
                    next.ByLookup = true;
                    node.AddChild(next);
                }

                node = next;
            }

            return node;
        }

        /// <summary>
        /// Puts an instance of a subtype in place of a node that a look-up created, children kept.
        /// </summary>
        internal Node Become(Type type)
        {
            if (!ByLookup || Parent == null)
                throw new InvalidCastException($"{GetPath()} is a {GetType().Name}, not a {type.Name}.");
            var node = (Node) Activator.CreateInstance(type);
            node.Name = Name;
            node.ByLookup = true;
            node.Parent = Parent;
            node.InsideTree = InsideTree;
            node.IsReady = IsReady;
            node.Children.AddRange(Children);
            Children.ForEach(c => c.Parent = node);
            Parent.Children[Parent.Children.IndexOf(this)] = node;
            Children.Clear();
            Parent = null;
            Release();
            if (node.InsideTree)
                node.Entered();
            return node;
        }

        internal IEnumerable<Node> Descendants()
        {
            return new[] { this }.Concat(Children.ToList().SelectMany(c => c.Descendants()));
        }

        internal void Free()
        {
            if (Freed)
                return;
            Parent?.RemoveChild(this);
            MarkFreed();
        }

        private Node Lookup(string path, Type type)
        {
            var node = Find(path, type);
            if (node == null)
                GD.Error($"Node not found: \"{path}\" (relative to \"{GetPath()}\").");
            return node == null || type.IsInstanceOfType(node) ? node : node.Become(type);
        }

        private void EnterTree()
        {
            InsideTree = true;
            Entered();
            SceneTree.Guard(_EnterTree);
            foreach (var child in Children.ToList())
                child.EnterTree();
        }

        private void ReadyTree()
        {
            foreach (var child in Children.ToList())
                child.ReadyTree();
            if (IsReady || Freed)
                return;
            IsReady = true;
            SceneTree.Guard(_Ready);
        }

        private void ExitTree()
        {
            // Children leave first; one added while they leave (by an _ExitTree) leaves as well.
            Node child;
            while ((child = Children.LastOrDefault(c => c.InsideTree)) != null)
                child.ExitTree();
            SceneTree.Guard(_ExitTree);
            InsideTree = false;
        }

        private void MarkFreed()
        {
            foreach (var child in Children.ToList())
                child.MarkFreed();
            Release();
        }
    }

    public class Viewport : Node
    {
        public Vector2 Size { get; set; } = new Vector2(1080, 1920);
    }

    public class CanvasLayer : Node
    {
    }

    public class MainLoop : Object
    {
        public const int NotificationWmFocusOut = 1005;
        public const int NotificationWmGoBackRequest = 1007;
    }
}
