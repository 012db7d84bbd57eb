/*
 * Registers custom value types and parses their text through caller-supplied functions. Register
 * keys each registration by the pair of declaring type and name, and gives a new pair the next id
 * from a shared counter. It stores one CustomValueTypeInfo per id, and For looks that info up
 * again by id. Registering the same pair again returns the info stored first.
 */
using System;
using System.Collections.Concurrent;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Parameters
{
	internal sealed class CustomValueTypeCollection
	{
		/// <summary>
		/// Interlocked.Increment returns the new value, so the first custom id is 0x10000, one
		/// above this start.
		/// </summary>
		private int _lastId = 0xFFFF;
		private readonly ConcurrentDictionary<Tuple<Type, string>, ValueTypes> _registeredTypes = new ConcurrentDictionary<Tuple<Type, string>, ValueTypes>();
		private readonly ConcurrentDictionary<ValueTypes, IValueTypeInfo> _typeInfos = new ConcurrentDictionary<ValueTypes, IValueTypeInfo>();

		public IValueTypeInfo Register<TStorage>(Type declarerType, string typeName, Func<string, Maybe<TStorage>> parseFunc = null, TStorage defaultValue = default(TStorage))
		{
			var keyValue = new Tuple<Type, string>(declarerType, typeName);
			var customType = _registeredTypes.GetOrAdd(keyValue, k => (ValueTypes)System.Threading.Interlocked.Increment(ref _lastId));
			var result = _typeInfos.GetOrAdd(customType, ct => new CustomValueTypeInfo<TStorage>(customType, defaultValue, parseFunc));

			// A repeated pair gets its earlier info, whose default and parse function win; if that
			// info was built with another TStorage, this throws.
			if (result.StorageType != typeof(TStorage))
				throw new InvalidOperationException("An earlier registration with a different storage type was found!");

			return result;
		}

		public IValueTypeInfo For(ValueTypes customType)
		{
			if (!_typeInfos.TryGetValue(customType, out var info))
				throw new System.Collections.Generic.KeyNotFoundException($"No custom type registration found with id {customType}");
			return info;
		}
	}

	internal sealed class CustomValueTypeInfo<TStorage> : IValueTypeInfo
	{
		private readonly Func<string, Maybe<TStorage>> _parseFunc;

		public CustomValueTypeInfo(ValueTypes customType, TStorage defaultValue = default(TStorage), Func<string, Maybe<TStorage>> parseFunc = null)
		{
			_parseFunc = parseFunc;

			Type = customType;
			StorageType = typeof(TStorage);
			Default = defaultValue;
		}

		public ValueTypes Type { get; }
		public Type StorageType { get; }
		public object Default { get; }

		public object Parse(string value)
		{
			if (!TryParse(value, out object result))
				throw new System.FormatException();
			return result;
		}

		public T Parse<T>(string value)
		{
			if (!TryParse(value, out T result))
				throw new FormatException();
			return result;
		}

		public bool TryParse(string value, out object result)
		{
			// Without a parse function this throws rather than returning false, so both Parse
			// overloads throw too.
			if (_parseFunc == null)
				throw new System.NotSupportedException();

			var maybe = _parseFunc(value);
			result = maybe.GetValueOrDefault();
			return maybe.HasValue;
		}

		public bool TryParse<T>(string value, out T result)
		{
			if (TryParse(value, out object obj))
			{
				// If T does not match TStorage, this cast throws InvalidCastException.
				result = (T)obj;
				return true;
			}

			result = default(T);
			return false;
		}

		/// <summary>
		/// Checking _parseFunc first makes IsValid return false instead of throwing
		/// NotSupportedException.
		/// </summary>
		public bool IsValid(string value) => _parseFunc != null && TryParse(value, out object obj);

		string IValueTypeInfo.ToString(object value) => throw new NotSupportedException();
	}
}
