/*
 * Combines a property's left-hand and right-hand values into one merged value.
 */
using System.Reflection;

namespace MiroNor.Common.Configuration {
  public interface IMergePolicy {
    object GetMergedValue(PropertyInfo property, object leftHandValue, object rightHandValue);
  }
}
