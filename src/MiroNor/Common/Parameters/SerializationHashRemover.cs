using System;
using System.Collections.Generic;

namespace MiroNor.Common.Parameters
{
	/// <summary>
	/// Maps the data contract names that older serializers generated for generic types
	/// (e.g. <c>TypedValueOfLocationInfoq2Xy_S9Ab</c>: base name, "Of", argument names, a namespace hash)
	/// to the explicit names used now (e.g. <c>GenericTypedValueOfLocationInfo</c>).
	/// </summary>
	internal sealed class SerializationHashRemover
	{
		// DataContract appends 6 bytes of an MD5 hash in base64, where '/' is written "_S" and '+' "_P"
		private const int HashLength = 8;

		private readonly KeyValuePair<string, string>[] _mappings;

		/// <param name="mappings">Old generic base name (e.g. "TypedValue") to new name prefix (e.g. "GenericTypedValueOf").</param>
		public SerializationHashRemover(params KeyValuePair<string, string>[] mappings)
		{
			_mappings = mappings ?? throw new ArgumentNullException(nameof(mappings));
		}

		/// <summary>
		/// Returns the current name for a serialized type name; names that need no mapping are returned as they are.
		/// A JSON type hint ("name:#namespace") keeps its namespace part.
		/// </summary>
		public string ProcessType(string typeName)
		{
			if (string.IsNullOrEmpty(typeName))
				return typeName;

			// E.g. "TypedValueOfGuidq2Xy_S9Ab:#Some.Namespace" maps only the part before ":#" and
			// appends the rest unchanged.
			var nsIndex = typeName.IndexOf(":#", StringComparison.Ordinal);
			if (nsIndex >= 0)
				return ProcessType(typeName.Substring(0, nsIndex)) + typeName.Substring(nsIndex);

			// The first mapping whose prefix matches wins, in the order the mappings were given.
			foreach (var mapping in _mappings)
			{
				var prefix = mapping.Key + "Of";
				// A bare "TypedValueOf" has no arguments and stays unchanged; this check also
				// keeps arguments[0] in range.
				if (!typeName.StartsWith(prefix, StringComparison.Ordinal) || typeName.Length == prefix.Length)
					continue;

				var arguments = typeName.Substring(prefix.Length);
				// arguments from the built-in XML schema namespaces (string, int, dateTime...) are lower case and carry no hash
				if (char.IsUpper(arguments[0]))
					arguments = RemoveHash(arguments);
				return mapping.Value + arguments;
			}

			return typeName;
		}

		private static string RemoveHash(string arguments)
		{
			// Walks back 8 hash characters, counting "_S" or "_P" as one. "LocationInfoq2Xy_S9Ab"
			// drops 9 characters and leaves "LocationInfo". A string too short to hold the hash is
			// returned unchanged.
			var index = arguments.Length;
			for (var count = 0; count < HashLength; count++)
			{
				if (index >= 2 && arguments[index - 2] == '_' && (arguments[index - 1] == 'S' || arguments[index - 1] == 'P'))
					index -= 2;
				else
					index--;
				if (index <= 0)
					return arguments;
			}

			return arguments.Substring(0, index);
		}
	}
}
