/*
 * Wraps a Godot Timer that attaches itself to a target node when constructed and relays its
 * timeout signal to the Elapsed callback. Interval is taken in milliseconds and converted to
 * seconds for WaitTime, while AutoReset drives Autostart so the timer can start by itself once in
 * the tree.
 */
using Godot;
using System;
using Timer = Godot.Timer;

namespace TalreTra.Utils
{
    public class GodotTimer : Timer
    {
        #region Attributes
        public float Interval
        {
            get => TimeInterval;
            set
            {
                // Converts milliseconds to seconds, so 1500 becomes a WaitTime of 1.5.
                WaitTime = value / 1000f;
                TimeInterval = value;
            }
        }

        public bool AutoReset
        {
            get => IsAutoReset;
            set
            {
                Autostart = value;
                IsAutoReset = value;
            }
        }

        public Action Elapsed { get; set; }
        #endregion

        #region Private Members
        private bool IsAutoReset;
        private float TimeInterval;
        private Node Target;
        #endregion

        #region Overrides
        public override void _EnterTree()
        {
            base._EnterTree();
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            try
            {
                Stop();
                QueueFree();
            }
            catch (Exception)
            {
                GD.PrintErr("Timer Error");
            }
        }

        public GodotTimer(Node target)
        {
            Init(target);
        }

        public GodotTimer(int interval, Node target)
        {
            // Set before Init adds the node to the tree, so WaitTime is ready before any
            // autostart.
            Interval = interval;
            Init(target);
        }

        private void OnTimerElapsed()
        {
            // Does nothing when no handler is assigned.
            Elapsed?.Invoke();
        }

        private void Init(Node target)
        {
            Target = target;
            Target.AddChild(this);
            Connect("timeout", this, nameof(OnTimerElapsed));
        }
        #endregion
    }
}
