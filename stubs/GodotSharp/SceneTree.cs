// Stand-in for GodotSharp: the SceneTree and its frames. A frame is 1/60 s of simulated time: nodes
// step and run _PhysicsProcess, then deferred calls run, then queued frees happen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Godot
{
    public class SceneTree : MainLoop
    {
        internal const float Delta = 1f / 60;

        private readonly Queue<Action> Deferred = new Queue<Action>();
        private readonly List<Node> Deleted = new List<Node>();
        private readonly string MainScene;

        internal SceneTree(string mainScene)
        {
            MainScene = mainScene;
            Root = new Viewport { Name = "root", InsideTree = true };
            Current = this;
            SynchronizationContext.SetSynchronizationContext(new Context());
        }

        internal static SceneTree Current { get; private set; }

        public Viewport Root { get; }

        public Node CurrentScene { get; private set; }

        public bool Paused { get; set; }

        internal bool QuitRequested { get; private set; }

        public void Quit()
        {
            QuitRequested = true;
        }

        /// <summary>
        /// The main scene is opened again, unlike Godot, which reloads the file that the current
        /// scene came from.
        /// </summary>
        public Error ReloadCurrentScene()
        {
            Defer(() =>
            {
                CurrentScene?.Free();
                OpenMainScene();
            });
            return Error.Ok;
        }

        public Collections.Array GetNodesInGroup(string group)
        {
            return new Collections.Array(Root.Descendants().Where(n => n.IsInGroup(group)));
        }

        internal void OpenMainScene()
        {
            CurrentScene = ResourceLoader.Load<PackedScene>(MainScene).Instance();
            Root.AddChild(CurrentScene);
        }

        /// <summary>
        /// Nodes get no _Process call here, unlike Godot, which calls it on each idle frame
        /// alongside _PhysicsProcess.
        /// </summary>
        internal void Frame()
        {
            EmitSignal("idle_frame");
            foreach (var node in Root.Descendants().ToList())
            {
                if (!node.InsideTree || !node.CanProcess)
                    continue;
                node.Step(Delta);
                Guard(() => node._PhysicsProcess(Delta));
            }

            while (Deferred.Count > 0)
                Guard(Deferred.Dequeue());
            while (Deleted.Count > 0)
            {
                var node = Deleted[0];
                Deleted.RemoveAt(0);
                node.Free();
            }
        }

        internal void Defer(Action action)
        {
            Deferred.Enqueue(action);
        }

        internal void Delete(Node node)
        {
            Deleted.Add(node);
        }

        internal bool Freeing(Node node)
        {
            return Deleted.Contains(node);
        }

        /// <summary>
        /// Runs game code; an exception it throws is printed and the game goes on, as in Godot.
        /// </summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                GD.Error((e is TargetInvocationException { InnerException: { } inner } ? inner : e).ToString());
            }
        }

        /// <summary>
        /// Runs the continuations of async methods, and their exceptions, on the game's frames.
        /// </summary>
        private class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                SceneTree.Current.Defer(() => callback(state));
            }
        }
    }
}
