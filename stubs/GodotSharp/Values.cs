// Stand-in for GodotSharp: the value types, collections and input events that the game uses.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 Zero => new Vector2();
        public static Vector2 Up => new Vector2(0, -1);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 v, float s) => new Vector2(v.x * s, v.y * s);
        public static Vector2 operator *(float s, Vector2 v) => v * s;

        public override string ToString() => $"({x}, {y})";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect2
    {
        public Vector2 Position;
        public Vector2 Size;

        public Rect2(Vector2 position, Vector2 size)
        {
            Position = position;
            Size = size;
        }

        public bool HasPoint(Vector2 point)
        {
            return point.x >= Position.x && point.y >= Position.y &&
                   point.x < Position.x + Size.x && point.y < Position.y + Size.y;
        }
    }

    public class InputEvent : Resource
    {
    }

    public class InputEventScreenDrag : InputEvent
    {
        public Vector2 Relative { get; set; }
    }
}

namespace Godot.Collections
{
    /// <summary>
    /// Godot's Array can also be indexed, added to and cleared; this one only counts and enumerates
    /// the items it was built with.
    /// </summary>
    public class Array : IEnumerable<object>
    {
        private readonly List<object> Items;

        public Array(IEnumerable items)
        {
            Items = items.Cast<object>().ToList();
        }

        public int Count => Items.Count;

        public IEnumerator<object> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Array<T> : IEnumerable<T>
    {
        private readonly List<T> Items;

        public Array(Array array)
        {
            Items = array.Cast<T>().ToList();
        }

        /// <summary>
        /// The indexer here only reads, while Godot's typed Array also lets an element be set.
        /// </summary>
        public T this[int index] => Items[index];

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Dictionary : IEnumerable
    {
        private readonly System.Collections.Generic.Dictionary<object, object> Items =
            new System.Collections.Generic.Dictionary<object, object>();

        public void Add(object key, object value) => Items.Add(key, value);

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }
}
