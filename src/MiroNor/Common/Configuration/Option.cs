/*
 * Immutable named value; the name must be non-blank, while the value may be anything, including
 * null.
 */
using System;

namespace MiroNor.Common.Configuration
{
    public class Option<TValue> : IOption<TValue>
    {
        public Option(string name, TValue value)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            Name = name;
            Value = value;
        }

        public string Name { get; }

        public TValue Value { get; }
    }
}
