// Stand-in for java.lang (Mono.Android's Java.Lang): Object (the base of every Android object, with the string and
// primitive conversions the preference values use), Class (Java class names of .NET types: [Register] or a component
// attribute's Name, otherwise the lower-cased namespace plus the type name), Runnable, ICharSequence and exceptions.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>The base of all Java objects.</summary>
    public class Object : IDisposable
    {
        private readonly object _value;

        public Object() { }

        /// <summary>
        /// Ignores the handle and the ownership, unlike Mono.Android, which binds the instance to
        /// that JNI reference.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) { }

        private Object(object value) => _value = value;

        /// <summary>The JNI handle; there is no Java VM here, so it is always zero.</summary>
        public IntPtr Handle => IntPtr.Zero;

        /// <summary>
        /// These wrap the .NET value in a plain Object, where Mono.Android creates a
        /// Java.Lang.String, Boolean, Integer, Long or Double.
        /// </summary>
        public static implicit operator Object(string value) => value == null ? null : new Object(value);
        public static implicit operator Object(bool value) => new Object(value);
        public static implicit operator Object(int value) => new Object(value);
        public static implicit operator Object(long value) => new Object(value);
        public static implicit operator Object(double value) => new Object(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator bool(Object value) => Convert.ToBoolean(value._value);
        public static explicit operator int(Object value) => Convert.ToInt32(value._value);
        public static explicit operator long(Object value) => Convert.ToInt64(value._value);
        public static explicit operator double(Object value) => Convert.ToDouble(value._value);

        public Class Class => Class.FromType(GetType());

        public override string ToString() => _value != null ? Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture) : base.ToString();

        public override bool Equals(object obj) => _value != null && obj is Object other ? Equals(_value, other._value) : base.Equals(obj);

        public override int GetHashCode() => _value?.GetHashCode() ?? base.GetHashCode();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>A readable sequence of characters.</summary>
    public interface ICharSequence
    {
        /// <summary>
        /// Only ToString is declared here; the Mono.Android interface also has Length, CharAt and
        /// SubSequence.
        /// </summary>
        string ToString();
    }

    /// <summary>An immutable Java string.</summary>
    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value) => _value = value ?? string.Empty;

        public override string ToString() => _value;
    }

    /// <summary>A unit of work.</summary>
    public interface IRunnable
    {
        void Run();
    }

    /// <summary>A runnable that calls a delegate.</summary>
    public class Runnable : Object, IRunnable
    {
        private readonly Action _action;

        public Runnable(Action action) => _action = action;

        public virtual void Run() => _action?.Invoke();
    }

    /// <summary>A Java class, mapped to the .NET type it stands for.</summary>
    public sealed class Class : Object
    {
        private static readonly ConcurrentDictionary<Type, Class> ByType = new ConcurrentDictionary<Type, Class>();
        private static readonly ConcurrentDictionary<string, Class> ByName = new ConcurrentDictionary<string, Class>();

        private Class(Type type, string name)
        {
            Type = type;
            Name = name;
        }

        /// <summary>The fully qualified Java name.</summary>
        public string Name { get; }

        public string SimpleName => Name.Substring(Name.LastIndexOf('.') + 1);

        /// <summary>The .NET type behind the Java class (stand-in only).</summary>
        internal Type Type { get; }

        public static Class FromType(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return ByType.GetOrAdd(type, t =>
            {
                var c = new Class(t, JavaName(t));
                ByName.TryAdd(c.Name, c);
                return c;
            });
        }

        public static Class ForName(string className)
        {
            if (string.IsNullOrWhiteSpace(className)) throw new ArgumentNullException(nameof(className));
            if (ByName.TryGetValue(className, out var known)) return known;

            // Searches the loaded .NET assemblies and also accepts a .NET full type name, which
            // Java's Class.forName would not resolve.
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(LoadableTypes)
                .FirstOrDefault(t => JavaName(t) == className || t.FullName == className);

            return type == null ? throw new ClassNotFoundException(className) : FromType(type);
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        private static string JavaName(Type type)
        {
            var registered = type.GetCustomAttribute<RegisterAttribute>(false)?.Name
                             ?? type.GetCustomAttributes(false).Select(ComponentName).FirstOrDefault(n => !string.IsNullOrEmpty(n));
            if (!string.IsNullOrEmpty(registered)) return registered;

            var simple = type.Name;
            for (var outer = type.DeclaringType; outer != null; outer = outer.DeclaringType)
            {
                simple = outer.Name + "_" + simple;
            }

            // With no naming attribute, the name is the lower-cased namespace plus the type name,
            // whereas a Xamarin.Android build by default derives the package from a hash.
            return string.IsNullOrEmpty(type.Namespace) ? simple : type.Namespace.ToLowerInvariant() + "." + simple;
        }

        private static string ComponentName(object attribute) => attribute switch
        {
            Android.App.ActivityAttribute a => a.Name,
            Android.App.ServiceAttribute s => s.Name,
            Android.App.BroadcastReceiverAttribute r => r.Name,
            Android.App.ApplicationAttribute p => p.Name,
            _ => null,
        };
    }

    /// <summary>The base of Java throwables.</summary>
    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string className) : base(className) { }
    }
}
