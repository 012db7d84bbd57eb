// Stand-in for Android.Runtime (Mono.Android): the JNI ownership flag the generated constructors take, the attributes
// the binding generator reads, the unhandled-exception hook of the main thread, and the resource id updater.
using System;

namespace Android.Runtime
{
    /// <summary>How a JNI handle passed to a constructor is owned.</summary>
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    /// <summary>Registers a .NET type or member under a Java name.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Constructor)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;

        public string Name { get; }

        public bool DoNotGenerateAcw { get; set; }
    }

    /// <summary>Marks a parameter or return value whose int type was turned into an enum by the binding.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>The arguments of <see cref="AndroidEnvironment.UnhandledExceptionRaiser"/>.</summary>
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) => Exception = exception;

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    /// <summary>The environment of the Android runtime.</summary>
    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception that escaped a message of the main thread.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Raises <see cref="UnhandledExceptionRaiser"/>; true if a handler marked it handled.</summary>
        internal static bool Raise(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }

        /// <summary>A new process: the handlers of the last one are gone.</summary>
        internal static void Reset() => UnhandledExceptionRaiser = null;
    }

    /// <summary>Updates the values of the Resource designers; the ids here are final when compiled.</summary>
    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing here. In Mono.Android it calls the app's resource designer to update the
        /// ids.
        /// </summary>
        public static void UpdateIdValues() { }
    }
}
