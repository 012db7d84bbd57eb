using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MiroNor.Common.Reflection;
using static MiroNor.Common.Reflection.ObjectBuilder;

namespace MiroNor.Common.Net
{
  /// <summary>
  /// Valid shapes: EndpointConfigurationName alone, or Address with Binding and an optional
  /// BindingName.
  /// </summary>
  public class WcfEndpointConfig : IPostParseProcessing
  {
    public Maybe<string> EndpointConfigurationName { get; set; }
    public Maybe<string> Address { get; set; }
    public Maybe<string> Binding { get; set; }
    public Maybe<string> BindingName { get; set; }

    public void Validate()
    {
      if (EndpointConfigurationName.HasValue)
      {
        // Breaking either rule throws InvalidCastException.
        if (Binding.HasValue || BindingName.HasValue)
          throw new InvalidCastException("Not allowed to configure both EndpointConfigurationName and Binding/BindingName.");
      }
      else
      {
        // it's actually okay to completely skip the 'BindingName'
        // --> in that case, it will pick the default config of the given type
        // 'BindingName' is only meant for divergent configs of the same type

        if (!Address.HasValue || !Binding.HasValue)
          throw new InvalidCastException("Either EndpointConfigurationName, or Address + Binding is mandatory.");
      }
    }

    /// <summary>
    /// Runs right after parsing, so an invalid combination fails while the configuration is read.
    /// </summary>
    void IPostParseProcessing.OnAfterParse()
    {
      Validate();
    }
  }
}
