#region Usings

using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;

#endregion

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Expression that represents a parameter by its name. The
    /// value of the parameter can be a any object, but must be
    /// observable
    /// </summary>
    public sealed class ParameterExpression : VariableExpression
    {
        #region Static and Constants

        /// <summary>
        /// Regex to validate parameter expression names to follow common identifier rules
        /// </summary>
        public static readonly Regex NameValidation = new Regex(@"^[a-zA-Z_$][a-zA-Z_$0-9]*$");


        /// <summary>
        /// Kept as the interface so ParameterValue can read it directly and write it through
        /// reflection.
        /// </summary>
        private readonly IObservableValue _parameterValue;
        private PropertyInfo _parameterValueProperty;

        #endregion

        ///<summary>
        /// Constructs the parameter expression
        ///</summary>
        ///<param name="value">Value to pass on to the parameter</param>
        ///<param name="parameterName">Name of the parameter</param>
        ///<param name="type">The type of the parameter</param>.
        public ParameterExpression([NotNull] IObservableValue value, [NotNull] ValueTypes type, [NotNull] string parameterName)
            : base(value, type)
        {
            // For example, "_x1" and "$a" pass, while "1x" and "a-b" throw.
            if(!NameValidation.IsMatch(parameterName))
            {
                throw new ArgumentException($"Parameter name '{parameterName}' is not valid according to the " +
                                            $"pattern: {NameValidation}.");
            }
            _parameterValue = value;
            ParameterName = parameterName;
        }


        ///<summary>
        /// Constructs the parameter expression
        ///</summary>
        ///<param name="value">Value to pass on to the parameter</param>
        ///<param name="parameterName">Name of the parameter</param>
        public ParameterExpression([NotNull] IObservableValue value, [NotNull] string parameterName)
            : this(value, ValueTypeInfo.TypeFor((value.Value)?.GetType() ?? typeof(object)), parameterName)
        {
        }


        /// <summary>
        /// Creates the new untyped parameter
        /// </summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="type">type of the parameter</param>
        /// <returns>The new parameter expression</returns>
        public static ParameterExpression New(string name, ValueTypes type)
        {
            // The value is whatever TypedValue.New(type) starts with, wrapped as observable.
            return new ParameterExpression(TypedValue.New(type).AsObservable(), type, name);
        }


        /// <summary>
        /// Creates the new typed parameter
        /// </summary>
        /// <typeparam name="TStorage">the C# storage type of the value</typeparam>
        /// <param name="name">name of the parameter</param>
        /// <param name="type">type of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>The new parameter expression</returns>
        public static ParameterExpression New<TStorage>(string name, ValueTypes type, TStorage value)
        {
            // Picks how the raw value is wrapped. The checks run in this order, and an existing
            // observable value always takes priority.
            IObservableValue CreateObservableValue()
            {
                // ReSharper disable once ConvertIfStatementToReturnStatement
                if(typeof(TStorage).IsA<IObservableValue>())
                {
                    // An observable value passed in is used as is, not wrapped a second time.
                    return (IObservableValue)(object)value;
                }

                if(type == ValueTypes.Undefined)
                {
                    // With no known type, the value is stored as object.
                    return TypedValue.New<object>(type, value).AsObservable();
                }

                if(typeof(TStorage) != typeof(object))
                {
                    return TypedValue.New(type, value).AsObservable();
                }
                // When TStorage is object, as through New(name, object), the value is created for
                // the given type and assigned through its Value setter rather than through the
                // generic factory.
                var val = TypedValue.New(type);
                val.Value = value;
                return val.AsObservable();
            }
            return new ParameterExpression(CreateObservableValue(), type, name);
        }


        /// <summary>
        /// Creates the new typed parameter
        /// </summary>
        /// <typeparam name="TStorage">the C# storage type of the value</typeparam>
        /// <param name="name">name of the parameter</param>
        /// <param name="type">type of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>The new parameter expression</returns>
        public static ParameterExpression New<TStorage>(string name, ValueTypes type, IObservableValue<TStorage> value)
        {
            return new ParameterExpression(value, type, name);
        }


        /// <summary>
        /// Creates the new typed parameter
        /// </summary>
        /// <typeparam name="TStorage">the C# storage type of the value</typeparam>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>The new parameter expression</returns>
        public static ParameterExpression New<TStorage>(string name, TStorage value)
        {
            // The value type comes from the static TStorage, not from the runtime type of the
            // value.
            return New(name, ValueTypeInfo.TypeFor(typeof(TStorage)), value);
        }


        /// <summary>
        /// Creates the new parameter which tries to determine the type
        /// from the value
        /// </summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>The new parameter expression</returns>
        public static ParameterExpression New(string name, object value)
        {
            // The value type comes from the runtime type, and a null value maps to the type for
            // object. The overload this calls uses object as TStorage.
            return New(name, ValueTypeInfo.TypeFor((value)?.GetType() ?? typeof(object)), value);
        }


        /// <summary>
        /// Creates the new typed parameter
        /// </summary>
        /// <typeparam name="TStorage">the C# storage type of the value</typeparam>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        /// <returns>The new parameter expression</returns>
        public static ParameterExpression New<TStorage>(string name, IObservable<TStorage> value)
        {
            // The observable itself becomes the value, while the value type comes from its element
            // type TStorage.
            return New<IObservable<TStorage>>(name, ValueTypeInfo.TypeFor(typeof(TStorage)), value);
        }


        /// <summary>
        /// The name of parameter
        /// </summary>
        [NotNull]
        public string ParameterName { get; }


        /// <summary>
        /// Value of the parameter
        /// </summary>
        [NotNull]
        public object ParameterValue
        {
            get => _parameterValue.Value;
            set
            {
                // The writable "Value" property is looked up once on the runtime type and cached.
                // If several properties match, the first writable one returned is used.
                if(_parameterValueProperty == null)
                {
                    _parameterValueProperty = _parameterValue.GetType().GetProperties()
                                                             .FirstOrDefault(p => p.Name == "Value"
                                                                                  && p.CanWrite);
                    if(_parameterValueProperty == null)
                    {
                        // Read-only observable values can still be read through the getter but
                        // reject assignment here.
                        throw new MemberAccessException(
                            "The underlying value is not writable!");
                    }
                }
                _parameterValueProperty.SetValue(_parameterValue, value);
            }
        }


        /// <summary>
        /// Formats as the value type followed by the parameter name in parentheses.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(ValueType);
            sb.Append('(');
            sb.Append(ParameterName);
            sb.Append(')');
            return sb.ToString();
        }
    }
}
