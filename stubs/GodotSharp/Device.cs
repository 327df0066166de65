// Stands in for the device the game runs on: its input comes as typed commands, one a line, and
// node paths are from /root.
//   wait SECONDS      runs that many seconds of frames
//   press PATH        taps a button (nothing when it is disabled, or it or a parent is hidden)
//   toggle PATH       taps a toggle button: it flips, then reports the press
//   drag DX           drags a finger DX pixels sideways
//   touch PATH PATH   makes two areas meet
//   back, focus_out   the Android back button; the window loses focus
//   tree [PATH]       prints the nodes with what each shows
//   quit
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Godot
{
    public static class Device
    {
        /// <summary>
        /// Carries out one command; false once the game has quit.
        /// </summary>
        public static bool Input(string command)
        {
            var tree = SceneTree.Current;
            try
            {
                Carry(command, tree);
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
            {
                GD.Error($"Command missing a word or number: {command}");
            }

            return !tree.QuitRequested;
        }

        private static void Carry(string command, SceneTree tree)
        {
            var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case "wait":
                    var frames = Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / SceneTree.Delta);
                    for (var i = 0; i < frames && !tree.QuitRequested; i++)
                        tree.Frame();
                    break;
                case "press":
                case "toggle":
                    if (!(Find<BaseButton>(words[1]) is { Disabled: false } button) || !Shown(button))
                        break;
                    if (words[0] == "toggle")
                        button.Pressed = !button.Pressed;
                    button.EmitSignal("pressed");
                    break;
                case "drag":
                    var drag = new InputEventScreenDrag { Relative = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), 0) };
                    foreach (var node in tree.Root.Descendants().Where(n => n.CanProcess).ToList())
                        SceneTree.Guard(() => node._Input(drag));
                    break;
                case "touch":
                    var first = Find<Area2D>(words[1]);
                    var second = Find<Area2D>(words[2]);
                    if (!Touchable(first) || !Touchable(second))
                        break;
                    first.EmitSignal("area_entered", second);
                    second.EmitSignal("area_entered", first);
                    break;
                case "back":
                case "focus_out":
                    var what = words[0] == "back" ? MainLoop.NotificationWmGoBackRequest : MainLoop.NotificationWmFocusOut;
                    foreach (var node in tree.Root.Descendants().ToList())
                        SceneTree.Guard(() => node._Notification(what));
                    break;
                case "tree":
                    var top = Find<Node>(words.Length > 1 ? words[1] : "/root");
                    if (top != null)
                        Console.Out.Write(Describe(top, 0, new StringBuilder()));
                    break;
                case "quit":
                    tree.Quit();
                    break;
                case null:
                    break;
                default:
                    GD.Error($"Unknown command: {command}");
                    break;
            }
        }

        /// <summary>
        /// The node at an absolute path, creating nothing.
        /// </summary>
        public static T Find<T>(string path) where T : Node
        {
            var node = SceneTree.Current.Root.Find(path, null) as T;
            if (node == null)
                GD.Error($"No {typeof(T).Name} at {path}.");
            return node;
        }

        /// <summary>
        /// An area meets nothing once its collision shape is disabled or freed.
        /// </summary>
        private static bool Touchable(Area2D area)
        {
            return area != null && !area.ShapeFreed &&
                   !area.GetChildren().OfType<CollisionShape2D>().Any(s => s.Disabled || SceneTree.Current.Freeing(s));
        }

        /// <summary>
        /// A control can be tapped while neither it nor a canvas item above it, up to its canvas
        /// layer, is hidden.
        /// </summary>
        private static bool Shown(Node node)
        {
            return node == null || node is CanvasLayer || (!(node is CanvasItem { Visible: false }) && Shown(node.GetParent()));
        }

        private static StringBuilder Describe(Node node, int depth, StringBuilder text)
        {
            text.Append(' ', depth * 2).Append(node.Name).Append(" (").Append(node.GetType().Name).Append(')');
            if (node is CanvasItem { Visible: false })
                text.Append(" hidden");
            if (node is Label label)
                text.Append($" text=\"{label.Text}\"");
            if (node is BaseButton button)
                text.Append(button.Pressed ? " pressed" : "").Append(button.Disabled ? " disabled" : "");
            if (node is Range range)
                text.Append($" value={range.Value}/{range.MaxValue}");
            text.AppendLine();
            foreach (Node child in node.GetChildren())
                Describe(child, depth + 1, text);
            return text;
        }
    }
}
