/*
 * Holds one process-wide ILogService and hands it out to new root contexts. TrySet stores it only
 * when none is currently held, and Create returns it wrapped by DontClose, or the Null service
 * when nothing is held. Combine merges several services into one, and TryCreate builds a service
 * from a type name. Load failures and fallbacks are reported through Trace, because no log service
 * may exist yet.
 */
namespace MiroNor.Common.Log
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Annotations;
  using Extensions;

  using Reflection;

  /// <summary>
  /// Static class that handles the instances of log services
  /// </summary>
  public static class LogService
  {
    public static readonly ILogService Null = new NullLogService();

    public static void LogNow(
        [NotNull] this ILogService service,
        Guid context,
        [NotNull] IMessage message,
        [NotNull] IDictionary<string, object> parameters)
    {
      // Stamps the message with local time at the moment of the call.
      service.Log(context, message, parameters, DateTime.Now);
    }

    [NotNull]
    public static ILogService Combine([NotNull] params ILogService[] logServices)
    {
      if (logServices == null)
      {
        throw new ArgumentNullException(nameof(logServices));
      }

      return Combine((IEnumerable<ILogService>)logServices);
    }

    [NotNull]
    public static ILogService Combine([NotNull] [InstantHandle] IEnumerable<ILogService> logServices)
    {
      if (logServices == null)
      {
        throw new ArgumentNullException(nameof(logServices));
      }

      // The hash set drops duplicate services. Removing Null works because every NullLogService
      // equals every other and shares one hash code. Example: (Null, a, a) leaves {a}, so a itself
      // is returned rather than a composite.
      var services = EnumerableExtensions.ToHashSet(logServices);
      services.Remove(Null);

      switch (services.Count)
      {
        case 0:
          return Null;
        case 1:
          return services.Single();
        default:
          return new CompositeLogService(services);
      }
    }

    [NotNull]
    public static ILogService Create()
    {
      // First check is lock-free; the second, under the lock, sees a value stored by a concurrent
      // TrySet.
      if (Instance.TryGet(out var value))
      {
        return value.DontClose();
      }

      lock (Instance)
      {
        if (Instance.TryGet(out value))
        {
          return value.DontClose();
        }
      }

      Trace("Falling back to NullLog");

      return Null;
    }

    /// <summary>
    /// Returns false while a service is held, so only the first successful registration wins. The
    /// check is repeated under the lock to close the race between two setters.
    /// </summary>
    public static bool TrySet(ILogService logService)
    {
      if (Instance.TryGet(out var old))
      {
        return false;
      }

      lock (Instance)
      {
        if (Instance.TryGet(out old))
        {
          return false;
        }

        Instance.Target = logService;
        return true;
      }
    }

    /// <summary>
    /// Returns null instead of throwing in three cases: the name does not resolve, the type is not
    /// an ILogService, or construction fails. Each case is traced. Activator needs a public
    /// parameterless constructor.
    /// </summary>
    [CanBeNull]
    public static ILogService TryCreate([NotNull] string typeName)
    {
      if (typeName == null)
      {
        throw new ArgumentNullException(nameof(typeName));
      }

      var type = TypeHelper.TryGetType(typeName);
      if (type == null)
      {
        Trace("Loading failed for " + typeName + ". Tried: " + string.Join(";", TypeHelper.GetVariants(typeName)));
        return null;
      }

      if (!typeof(ILogService).IsAssignableFrom(type))
      {
        Trace("Loading failed for " + typeName + ". Type does not derive from ILogService");
        return null;
      }

      try
      {
        return (ILogService)Activator.CreateInstance(type);
      }
      catch (Exception ex)
      {
        Trace("Loading failed for " + typeName + ". Exception: " + ex.GetDescriptiveMessage());
      }

      return null;
    }

    private static void Trace([NotNull] string message)
    {
      Console.WriteLine(message);

      System.Diagnostics.Trace.TraceWarning(message);
    }

    private static readonly Common.WeakReference<ILogService> Instance = new Common.WeakReference<ILogService>();

    private sealed class NullLogService : ILogService
    {
      public void ContextRootRegister(
          Guid context,
          string appId,
          string module,
          string title,
          string host) { }

      public void ContextRegister(Guid context, string appId, string module, string title, Guid parentContext) { }

      public void ContextDeregister(Guid context) { }

      public void ContextLink(Guid contextFrom, Guid contextTo) { }

      public void Log(Guid context, IMessage message, IDictionary<string, object> parameters, DateTime timestamp) { }

      public override bool Equals([CanBeNull] object obj)
      {
        return obj is NullLogService;
      }

      public override int GetHashCode()
      {
        return 76912852;
      }
    }

    [CanBeNull]
    [ContractAnnotation("null=>null; notnull=>notnull")]
    public static ILogService DontClose([CanBeNull] this ILogService logService)
    {
      // Only closable services are wrapped, so callers of Create get the wrapper, not the stored
      // closable instance. Any other service, or null, comes back unchanged.
      return logService is IClosableLogService ? (ILogService)new DontCloseLogService(logService) : logService;
    }
  }
}
