/*
 * Attaches a ValueTypes value, held in the settable Type property, to methods, fields, properties,
 * parameters, return values and generic parameters.
 */
using System;

namespace MiroNor.Common.Parameters
{
    [AttributeUsage(AttributeTargets.ReturnValue | AttributeTargets.Method | AttributeTargets.Parameter |
                    AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.GenericParameter)]
    public class NbValueTypeAttribute : Attribute
    {
        public NbValueTypeAttribute(ValueTypes type)
        {
            Type = type;
        }

        public ValueTypes Type { get; set; }
    }
}
