/*
 * Wraps a non-null script string as an immutable value with string-based equality and hashing. It
 * converts to and from string and into a Parameter<JScript> of the Script value type.
 */
using System;
using MiroNor.Common.Annotations;
using MiroNor.Common.Location;
using MiroNor.Common.Media;
using Newtonsoft.Json;

namespace MiroNor.Common.Parameters
{
    [Obsolete("See ParameterTypes.Script and use Parameter<T> instead")]
    public sealed class JScript : IEquatable<JScript>
    {
        public const ValueTypes ParameterType = ValueTypes.Script;

        private readonly string _script;

        public JScript(string script)
        {
            _script = script ?? throw new ArgumentNullException(nameof(script));
        }

        public string Script => _script;

        public Parameter<JScript> ToParameter(string parameterName, bool isReadonly = false)
        {
            return new Parameter<JScript>(ValueTypeInfo.For(ValueTypes.Script), parameterName)
            {
                Value = this,
                IsReadOnly = isReadonly
            };
        }

        public override string ToString() => _script;

        public override int GetHashCode()
        {
            return _script.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as JScript);
        }

        public bool Equals(JScript jScript)
        {
            if (ReferenceEquals(this, jScript))
                return true;
            if (jScript == null)
                return false;
            return _script.Equals(jScript._script);
        }

        /// <summary>
        /// Implicit because every script is a string. A null JScript gives null instead of
        /// throwing.
        /// </summary>
        public static implicit operator string(JScript jScript)
        {
            return jScript?.Script;
        }

        /// <summary>
        /// Explicit and null-preserving: null yields null, and any other string yields a new
        /// JScript.
        /// </summary>
        public static explicit operator JScript(string jScript)
        {
            return jScript != null ? new JScript(jScript) : null;
        }
    }
}
