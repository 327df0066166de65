// Stand-in for GodotSharp (Godot 3.5's C# API), written from the game's own calls: Object, the root
// of the engine's classes, with signals, calls and properties reached by name through reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Delegate)]
    public class SignalAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
    }

    public enum Error
    {
        Ok,
        Failed,
        FileNotFound = 7,
        InvalidParameter = 31
    }

    public class Object : IDisposable
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                              BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly List<Connection> Connections = new List<Connection>();
        private readonly Dictionary<string, object> Unknown = new Dictionary<string, object>();

        internal bool Freed { get; private set; }

        public virtual void _Notification(int what)
        {
        }

        /// <summary>
        /// The body is empty, unlike GodotSharp, where Dispose releases the wrapper's hold on the
        /// engine object.
        /// </summary>
        public void Dispose()
        {
        }

        public Error Connect(string signal, Object target, string method)
        {
            if (IsConnected(signal, target, method))
            {
                GD.Error($"Signal '{signal}' is already connected to given method '{method}' in that object.");
                return Error.InvalidParameter;
            }

            Connections.Add(new Connection { Signal = signal, Target = target, Method = method });
            return Error.Ok;
        }

        public void Disconnect(string signal, Object target, string method)
        {
            if (Connections.RemoveAll(c => c.Is(signal, target, method)) == 0)
                GD.Error($"Disconnecting nonexistent signal '{signal}', slot: {method}.");
        }

        public bool IsConnected(string signal, Object target, string method)
        {
            return Connections.Any(c => c.Is(signal, target, method));
        }

        /// <summary>
        /// No check is made that the signal exists, unlike Godot, which reports an error when a
        /// name that is not a signal is emitted.
        /// </summary>
        public void EmitSignal(string signal, params object[] args)
        {
            foreach (var connection in Connections.Where(c => c.Signal == signal).ToList())
            {
                if (connection.Awaiter != null || connection.Target.Freed)
                    Connections.Remove(connection);
                if (connection.Awaiter != null)
                    SceneTree.Guard(() => connection.Awaiter.Complete(args));
                else if (!connection.Target.Freed)
                    connection.Target.Invoke(connection.Method, args, signal);
            }
        }

        public object Call(string method, params object[] args)
        {
            return Invoke(method, args, null);
        }

        public void CallDeferred(string method, params object[] args)
        {
            SceneTree.Current.Defer(() =>
            {
                if (!Freed)
                    Invoke(method, args, null);
            });
        }

        /// <summary>
        /// A name that matches no field or property is stored and handed back by Get, unlike Godot,
        /// whose set ignores an unknown property. The "property:field" form is also split here,
        /// which in Godot only set_indexed does.
        /// </summary>
        public void Set(string property, object value)
        {
            var parts = property.Split(':');
            var member = Member(parts[0]);
            if (member == null)
            {
                SetUnknown(property, value);
                return;
            }

            if (parts.Length > 1)
            {
                // A sub-property such as position:y changes one field of the struct and writes it
                // back.
                var whole = member.Value.Get();
                var field = whole.GetType().GetField(parts[1]);
                field.SetValue(whole, Variant(value, field.FieldType));
                value = whole;
            }

            member.Value.Set(Variant(value, member.Value.Type));
        }

        public object Get(string property)
        {
            var member = Member(property);
            if (member != null)
                return member.Value.Get();
            return Unknown.TryGetValue(property, out var value) ? value : null;
        }

        public SignalAwaiter ToSignal(Object source, string signal)
        {
            var awaiter = new SignalAwaiter();
            source.Connections.Add(new Connection { Signal = signal, Awaiter = awaiter });
            return awaiter;
        }

        internal virtual void SetUnknown(string property, object value)
        {
            Unknown[property] = value;
        }

        internal void Release()
        {
            Freed = true;
            Connections.Clear();
        }

        /// <summary>
        /// Calls a method by its name (or its snake_case name) as Godot does, printing an error for an
        /// argument count that does not fit and for an exception the method throws.
        /// </summary>
        internal object Invoke(string method, object[] args, string signal)
        {
            var candidates = Types().SelectMany(t => t.GetMethods(Declared))
                .Where(m => m.Name == method || m.Name == Pascal(method)).ToList();
            var match = candidates.FirstOrDefault(m => m.GetParameters().Length == args.Length);
            if (match == null)
            {
                var expected = candidates.FirstOrDefault()?.GetParameters().Length;
                GD.Error(expected == null
                    ? $"Invalid call. Nonexistent function '{method}' in base '{GetType().Name}'."
                    : signal == null
                        ? $"Invalid call to function '{method}' in base '{GetType().Name}'. Expected {expected} arguments."
                        : $"Error calling method from signal '{signal}': '{GetType().Name}::{method}': Method expected {expected} arguments, but called with {args.Length}.");
                return null;
            }

            var parameters = match.GetParameters();
            object result = null;
            SceneTree.Guard(() => result = match.Invoke(match.IsStatic ? null : this,
                args.Select((arg, i) => Variant(arg, parameters[i].ParameterType)).ToArray()));
            return result;
        }

        /// <summary>
        /// Converts a value the way a Variant reaches a C# parameter or property: numbers and enums
        /// convert, and a node created untyped becomes the subtype asked for.
        /// </summary>
        internal static object Variant(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (value is Node node && type.IsSubclassOf(node.GetType()))
                return node.Become(type);
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type);
            return value;
        }

        private (Type Type, Func<object> Get, Action<object> Set)? Member(string name)
        {
            foreach (var type in Types())
            foreach (var candidate in new[] { name, Pascal(name) })
            {
                var field = type.GetField(candidate, Declared);
                if (field != null)
                    return (field.FieldType, () => field.GetValue(this), v => field.SetValue(this, v));
                var property = type.GetProperty(candidate, Declared);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return (property.PropertyType, () => property.GetValue(this), v => property.SetValue(this, v));
            }

            return null;
        }

        private IEnumerable<Type> Types()
        {
            for (var type = GetType(); type != null; type = type.BaseType)
                yield return type;
        }

        private static string Pascal(string name)
        {
            return string.Concat(name.Split('_').Where(p => p.Length > 0).Select(p => char.ToUpper(p[0]) + p.Substring(1)));
        }

        private class Connection
        {
            public string Signal;
            public Object Target;
            public string Method;
            public SignalAwaiter Awaiter;

            public bool Is(string signal, Object target, string method)
            {
                return Signal == signal && Target == target && Method == method;
            }
        }
    }

    public class SignalAwaiter : INotifyCompletion
    {
        private Action Continuation;
        private object[] Result;

        public bool IsCompleted => Result != null;

        public SignalAwaiter GetAwaiter()
        {
            return this;
        }

        public object[] GetResult()
        {
            return Result;
        }

        public void OnCompleted(Action continuation)
        {
            Continuation = continuation;
        }

        internal void Complete(object[] args)
        {
            Result = args;
            Continuation?.Invoke();
        }
    }
}
