// Stand-in for GodotSharp: the 2D nodes, controls, timers, tweens, animation and audio players
// that the game uses. No physics, rendering or audio output: only the state the game reads back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;
        public Color Modulate { get; set; } = new Color(1, 1, 1);

        public Rect2 GetViewportRect()
        {
            return new Rect2(new Vector2(), GetViewport().Size);
        }
    }

    public class Node2D : CanvasItem
    {
        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 Scale { get; set; } = new Vector2(1, 1);

        public Vector2 GlobalPosition
        {
            // Only the ancestors' positions are summed, so a parent's rotation and scale are
            // ignored, unlike Godot, which applies the full global transform.
            get => GetParent() is Node2D parent ? parent.GlobalPosition + Position : Position;
            set => Position = GetParent() is Node2D parent ? value - parent.GlobalPosition : value;
        }
    }

    public class Area2D : Node2D
    {
        internal bool ShapeFreed;
    }

    public class KinematicBody2D : Node2D
    {
        /// <summary>
        /// Unlike Godot, no collision or sliding happens here: the body moves by velocity times one
        /// fixed frame delta, and the velocity comes back unchanged.
        /// </summary>
        public Vector2 MoveAndSlide(Vector2 linearVelocity)
        {
            Position += linearVelocity * SceneTree.Delta;
            return linearVelocity;
        }
    }

    public class CollisionShape2D : Node2D
    {
        public bool Disabled { get; set; }

        public override void _ExitTree()
        {
            // Its area keeps no shape to meet anything with.
            if (GetParent() is Area2D area)
                area.ShapeFreed = true;
        }
    }

    public class Position2D : Node2D
    {
    }

    public class Sprite : Node2D
    {
        public Texture Texture { get; set; } = new Texture();
    }

    public class CPUParticles2D : Node2D
    {
        public bool Emitting { get; set; }
        public bool OneShot { get; set; }
        public float Lifetime { get; set; } = 1;
    }

    public class VisibilityNotifier2D : Node2D
    {
        private bool OnScreen;

        internal override void Entered()
        {
            OnScreen = GetViewportRect().HasPoint(GlobalPosition);
        }

        internal override void Step(float delta)
        {
            var wasOnScreen = OnScreen;
            Entered();
            if (wasOnScreen && !OnScreen)
                EmitSignal("viewport_exited", GetViewport());
        }
    }

    public class Control : CanvasItem
    {
        public Vector2 RectPosition { get; set; }
        public Vector2 RectScale { get; set; } = new Vector2(1, 1);
    }

    public class Container : Control
    {
    }

    public class CenterContainer : Container
    {
    }

    public class ColorRect : Control
    {
    }

    public class TextureRect : Control
    {
        public Texture Texture { get; set; } = new Texture();
    }

    public class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public class BaseButton : Control
    {
        public bool Pressed { get; set; }
        public bool Disabled { get; set; }
    }

    public class Button : BaseButton
    {
    }

    public class TextureButton : BaseButton
    {
    }

    public class Range : Control
    {
        private float Current;

        public float MinValue { get; set; }
        public float MaxValue { get; set; } = 100;

        public float Value
        {
            get => Math.Max(MinValue, Math.Min(MaxValue, Current));
            set => Current = Math.Max(MinValue, Math.Min(MaxValue, value));
        }
    }

    public class ProgressBar : Range
    {
    }

    public class Timer : Node
    {
        private float TimeLeft;

        public float WaitTime { get; set; } = 1;
        public bool OneShot { get; set; }
        public bool Autostart { get; set; }

        /// <summary>
        /// A positive timeSec only sets this run's time left and leaves WaitTime as it was, unlike
        /// Godot 3, which also stores it as the new wait time, so a repeating timer here falls back
        /// to the old WaitTime after its first timeout.
        /// </summary>
        public void Start(float timeSec = -1)
        {
            if (!IsInsideTree())
            {
                GD.Error("Timer was not added to the SceneTree. Either add it or set autostart to true.");
                return;
            }

            TimeLeft = timeSec > 0 ? timeSec : WaitTime;
        }

        public void Stop()
        {
            TimeLeft = 0;
        }

        public bool IsStopped()
        {
            return TimeLeft <= 0;
        }

        internal override void Entered()
        {
            if (Autostart)
                Start();
        }

        internal override void Step(float delta)
        {
            if (TimeLeft <= 0 || (TimeLeft -= delta) > 1e-4f)
                return;
            TimeLeft = OneShot ? 0 : WaitTime;
            EmitSignal("timeout");
        }
    }

    public class Tween : Node
    {
        public enum TransitionType
        {
            Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back
        }

        public enum EaseType
        {
            In, Out, InOut, OutIn
        }

        private readonly List<Interpolation> Pending = new List<Interpolation>();
        private bool Active;

        /// <summary>
        /// Values change linearly; the transition and ease only shape the curve in Godot.
        /// </summary>
        public bool InterpolateProperty(Object @object, string property, object initialVal, object finalVal,
            float duration, TransitionType transType = TransitionType.Linear, EaseType easeType = EaseType.InOut,
            float delay = 0)
        {
            Pending.Add(new Interpolation
            {
                Target = @object, Property = property, From = initialVal, To = finalVal, Duration = duration,
                Elapsed = -delay
            });
            return true;
        }

        public bool Start()
        {
            Active = true;
            return true;
        }

        /// <summary>
        /// Unlike Godot 3, whose stop_all only deactivates, the queued interpolations are discarded
        /// here, so a later Start has nothing left to run.
        /// </summary>
        public bool StopAll()
        {
            Active = false;
            Pending.Clear();
            return true;
        }

        public bool IsActive()
        {
            return Active;
        }

        internal override void Step(float delta)
        {
            if (!Active)
                return;
            foreach (var step in Pending.ToList())
            {
                if ((step.Elapsed += delta) < 0)
                    continue;
                var weight = step.Duration <= 0 || step.Elapsed / step.Duration > 0.9999f ? 1 : step.Elapsed / step.Duration;
                if (!step.Target.Freed)
                    step.Target.Set(step.Property, Lerp(step.From, step.To, weight));
                if (weight >= 1 || step.Target.Freed)
                    Pending.Remove(step);
            }

            if (Pending.Count > 0 || !Active)
                return;
            Active = false;
            EmitSignal("tween_all_completed");
        }

        private static object Lerp(object from, object to, float weight)
        {
            switch (from)
            {
                case Vector2 a:
                    return a + ((Vector2) to - a) * weight;
                case Color a:
                    var b = (Color) to;
                    return new Color(a.r + (b.r - a.r) * weight, a.g + (b.g - a.g) * weight,
                        a.b + (b.b - a.b) * weight, a.a + (b.a - a.a) * weight);
                default:
                    var start = Convert.ToDouble(from);
                    return start + (Convert.ToDouble(to) - start) * weight;
            }
        }

        private class Interpolation
        {
            public Object Target;
            public string Property;
            public object From, To;
            public float Duration, Elapsed;
        }
    }

    public class AnimationPlayer : Node
    {
        /// <summary>
        /// Animations live in the scenes, which are not written, so each one plays for this long.
        /// </summary>
        internal const float StandInLength = 1;

        private string Current;
        private float Left;

        public void Play(string name = "")
        {
            Current = name;
            Left = StandInLength;
        }

        public bool IsPlaying()
        {
            return Current != null;
        }

        internal override void Step(float delta)
        {
            if (Current == null || (Left -= delta) > 1e-4f)
                return;
            var finished = Current;
            Current = null;
            EmitSignal("animation_finished", finished);
        }
    }

    public class AnimationTree : Node
    {
        internal override void SetUnknown(string property, object value)
        {
            base.SetUnknown(property, value);
            SceneFacts.Parameter(this, property, value);
        }
    }

    public class AudioStreamPlayer : Node
    {
        public AudioStream Stream { get; set; }
        public float VolumeDb { get; set; }
        public bool Autoplay { get; set; }
        public bool Playing { get; private set; }

        /// <summary>
        /// fromPosition is ignored, and Playing stays true from then on, where Godot clears it once
        /// the stream ends.
        /// </summary>
        public void Play(float fromPosition = 0)
        {
            Playing = Stream != null;
        }

        internal override void Entered()
        {
            if (Autoplay)
                Play();
        }
    }
}
