/*
 * Builds WCF bindings from the configuration element names listed in its table. Create checks the
 * name, then calls the matching binding type's parameterless constructor, or its constructor
 * taking a configuration name when one is given.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net
{
  public static class WcfBindingFactory
  {
    /// <summary>
    /// Keys use the default case-sensitive comparer, so "BasicHttpBinding" is not supported.
    /// </summary>
    private static readonly Dictionary<string, Type> BindingTypes = new Dictionary<string, Type>()
    {
      {"basicHttpBinding", typeof (BasicHttpBinding)},
      {"basicHttpsBinding", typeof (BasicHttpsBinding)},
      {"customBinding", typeof (CustomBinding)},
      {"netHttpBinding", typeof (NetHttpBinding)},
      {"netHttpsBinding", typeof (NetHttpsBinding)}
    };

    public static IEnumerable<string> SupportedTypes => BindingTypes.Keys;

    public static bool IsSupported([NotNull] string bindingType)
    {
      return BindingTypes.ContainsKey(bindingType);
    }

    [NotNull]
    public static Binding Create(
      [NotNull] string bindingType,
      [CanBeNull] string bindingConfigurationName = null)
    {
      if (!IsSupported(bindingType))
        throw new ArgumentOutOfRangeException(nameof(bindingType), bindingType, "Is not a supported binding type");

      // A null or whitespace configuration name means no constructor argument; for example
      // Create("netHttpBinding") calls new NetHttpBinding().
      var parameters = string.IsNullOrWhiteSpace(bindingConfigurationName)
        ? new object[0]
        : new object[] {bindingConfigurationName};

      return (Binding) Activator.CreateInstance(BindingTypes[bindingType], parameters);
    }
  }
}
