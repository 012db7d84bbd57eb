/*
 * A marker attribute with no data, placed on settings properties such as those of BaseSettings.
 */
using System;

namespace MiroNor.Common.Configuration
{
    public class ExternalConfigurationAttribute : Attribute
    {
        public ExternalConfigurationAttribute()
        {
        }
    }
}
