/*
 * Reads and writes values, request bodies and response bodies as XML through
 * DataContractSerializer. A bare request carries its single parameter as the document root. A
 * wrapped request nests every parameter under an element named after the method and is read back
 * by looking those children up by parameter name. Before serializing, a value whose type is
 * generic and implements IEnumerable<T> is replaced by a DelegatingEnumerable<T> around it;
 * GetOrAddDelegatingType fills both static caches together, and GetTypeRemappingConstructor reads
 * the constructor back. The response methods reuse the value-level serializer and deserialize into
 * the operation's return type.
 */
namespace MiroNor.Common.Net.Http.Formatting
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Linq;
    using Annotations;
    using Descriptors;
    using MiroNor.Common.Extensions;
    using MiroNor.Common;

    /// <summary>
    ///     An <see cref="IMessageFormatter" /> for formatting XML contents.
    /// </summary>
    public sealed class XmlFormatter : IMessageFormatter
    {
        /// <summary>
        ///     A cache for delegating enumerable types that translates
        ///     <see cref="IEnumerable{T}" /> declarations to <see cref="System.Net.Http.Formatting.DelegatingEnumerable{T}" />
        ///     declarations.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Type> DelegatingEnumerableCache
            = new ConcurrentDictionary<Type, Type>();

        /// <summary>
        ///     A cache for constructors that allow creating new
        ///     <see cref="DelegatingEnumerable{TSourceElementType}" />
        ///     instances.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ConstructorInfo> DelegatingEnumerableConstructorCache
            = new ConcurrentDictionary<Type, ConstructorInfo>();

        public Task<Stream> SerializeAsync(object data)
        {
            // A null value yields a null stream, which the response overload checks so it leaves
            // the content unset.
            if (data == null)
            {
                return Task.FromResult((Stream)null);
            }


            var stream = new MemoryStream();
            var type = data.GetType();

            // For example a List<int> becomes DelegatingEnumerable<int> and a
            // Dictionary<string,int> becomes DelegatingEnumerable<KeyValuePair<string,int>>;
            // arrays and string are not generic types, so they pass through unchanged.
            if (TryGetDelegatingTypeForIEnumerableGenericOrSame(ref type))
            {
                // The constructor comes from the cache filled by the call just above; it takes an
                // IEnumerable<T>, so the original value is passed in as the wrapped sequence.
                data = GetTypeRemappingConstructor(type).Invoke(new[] { data });
            }

            using (var writer = XmlWriter.Create(stream))
            {
                // The serializer is built from the runtime type after remapping, not from any
                // declared type.
                new DataContractSerializer(data.GetType()).WriteObject(writer, data);
                writer.Flush();

                // Rewound only after Flush has pushed the writer's buffered output into the
                // MemoryStream.
                stream.Seek(0, SeekOrigin.Begin);
            }

            return Task.FromResult((Stream)stream);
        }

        public Task<object> DeserializeAsync(Stream data, Type targetType)
        {
            using (var reader = XmlReader.Create(data))
            {
                // Read positions the reader on the first node before ReadObject takes over.
                reader.Read();
                return Task.FromResult(new DataContractSerializer(targetType).ReadObject(reader));
            }
        }

        public Task SerializeAsync(HttpRequestMessage request, IOperationDescriptor operation, object[] parameters)
        {
            var stream = new MemoryStream();
            var writer = XmlWriter.Create(stream);

            // Bare body: Single requires exactly one unreferenced parameter, which is written as
            // the root under its data contract name.
            if (!operation.WrappedRequest)
            {
                var parameter = operation.UnreferencedParameters.Single();
                new DataContractSerializer(parameter.ParameterType).WriteObject(writer, parameters[parameter.Position]);
            }
            else
            {
                // Wrapped body: for a method Add(int a, int b) this writes an Add element holding
                // children a and b, each root named after its parameter with an empty namespace so
                // the request reader can find it by name.
                writer.WriteStartElement(operation.MethodInfo.Name);

                foreach (var parameter in operation.UnreferencedParameters)
                {
                    new DataContractSerializer(parameter.ParameterType, parameter.Name, string.Empty)
                        .WriteObject(writer, parameters[parameter.Position]);
                }

                writer.WriteEndElement();
            }

            writer.Flush();

            stream.Seek(0, SeekOrigin.Begin);

            request.Content = new StreamContent(stream);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(MediaType.ApplicationXml.AsMediaTypeString());

            return TaskEx.Completed;
        }

        public async Task DeserializeAsync(HttpRequestMessage request, IOperationDescriptor operation, object[] parameters)
        {
            var stream = await request.Content.ReadAsStreamAsync();

            // Rewound when possible so reading starts at the beginning even if the content stream
            // was read before.
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }

            if (!operation.WrappedRequest)
            {
                using (var reader = XmlReader.Create(stream))
                {
                    reader.Read();

                    var operationParameter = operation.UnreferencedParameters.Single();
                    parameters[operationParameter.Position] =
                        new DataContractSerializer(operationParameter.ParameterType).ReadObject(reader);
                }
            }
            else
            {
                // The whole wrapped body is loaded into a DOM so parameters can be picked out by
                // name in any order.
                var root = new XmlDocument();
                using (var reader = XmlReader.Create(stream))
                {
                    root.Load(reader);
                }

                foreach (var parameter in operation.UnreferencedParameters)
                {
                    // The indexer returns the first child element with that name, or null; a
                    // missing child leaves the parameter's slot as it was.
                    var xml = root.DocumentElement?[parameter.Name];

                    if (xml != null)
                    {
                        // The child is copied into its own stream so the serializer reads it as a
                        // standalone document whose root is the parameter element.
                        var xelement = XElement.Parse(xml.OuterXml);

                        using (var stream2 = new MemoryStream())
                        {
                            xelement.Save(stream2);
                            stream2.Seek(0, SeekOrigin.Begin);

                            using (var reader = XmlReader.Create(stream2))
                            {
                                reader.Read();

                                parameters[parameter.Position] =
                                    new DataContractSerializer(parameter.ParameterType, parameter.Name, string.Empty)
                                        .ReadObject(reader);
                            }
                        }
                    }
                }
            }
        }

        public async Task SerializeAsync(HttpResponseMessage response, IOperationDescriptor operation, object result)
        {
            // Reuses the value-level serializer, including the enumerable remapping; a null result
            // leaves the response content untouched.
            var stream = await SerializeAsync(result);

            if (stream == null)
            {
                return;
            }

            response.Content = new StreamContent(stream);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue(MediaType.ApplicationXml.AsMediaTypeString());
        }

        public async Task<object> DeserializeAsync(HttpResponseMessage response, IOperationDescriptor operation)
        {
            // The method's declared return type is used as the target type.
            return await DeserializeAsync(response, operation.MethodInfo.ReturnType);
        }

        public async Task<object> DeserializeAsync(HttpResponseMessage response, Type targetType)
        {
            // A 204 response and an empty body both yield targetType.DefaultValue() instead of
            // being parsed.
            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                return targetType.DefaultValue();
            }

            var stream = await response.Content.ReadAsStreamAsync();
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }

            if (stream.Length == 0)
            {
                return targetType.DefaultValue();
            }

            using (var reader = XmlReader.Create(stream))
            {
                reader.Read();

                return new DataContractSerializer(targetType).ReadObject(reader);
            }
        }

        /// <summary>
        ///     Tries to return a delegating type for <see cref="IEnumerable{T}" /> and replace type variable to delegating type.
        /// </summary>
        /// <param name="type">
        ///     If the type is <see cref="IEnumerable{T}" /> or has interface type
        ///     <see cref="IEnumerable{T}" />, this will contain the delegating type after the call.
        /// </param>
        /// <returns>
        ///     <c>true</c> if type be replaced with delegating type, <c>false</c> otherwise.
        /// </returns>
        private static bool TryGetDelegatingTypeForIEnumerableGenericOrSame(ref Type type)
        {
            return TryGetDelegatingType(typeof(IEnumerable<>), ref type);
        }

        /// <summary>
        ///     Try to determine a delegating type for given type in known interface types.
        /// </summary>
        private static bool TryGetDelegatingType(Type interfaceType, ref Type type)
        {
            // Non-generic types, and null, are never remapped, and the ref argument is left alone.
            if (type != null && type.IsGenericType)
            {
                var t = ExtractGenericInterface(type, interfaceType);
                if (t != null)
                {
                    // Replaces the caller's type with the delegating type, which is why type is
                    // passed by ref.
                    type = GetOrAddDelegatingType(type, t);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Gets or adds a delegating enumerable type.
        /// </summary>
        /// <param name="type">The original type.</param>
        /// <param name="genericType">The type arguments for generic type.</param>
        /// <returns>The delegating type.</returns>
        private static Type GetOrAddDelegatingType(Type type, Type genericType)
        {
            // Keyed by the original type: List<int> and HashSet<int> both map to
            // DelegatingEnumerable<int>, and TryAdd keeps the first constructor stored under that
            // shared key. GetOrAdd may run the factory more than once under contention, which only
            // repeats the same reflection.
            return DelegatingEnumerableCache.GetOrAdd(
                type,
                typeToRemap =>
                {
                    var argumentType = genericType.GetGenericArguments()[0];
                    var delegateType = typeof(DelegatingEnumerable<>).MakeGenericType(argumentType);
                    var constructor = delegateType.GetConstructor(new[]
                    {
                        typeof(IEnumerable<>).MakeGenericType(argumentType)
                    });
                    DelegatingEnumerableConstructorCache.TryAdd(delegateType, constructor);
                    return delegateType;
                });
        }

        /// <summary>
        ///     Extracts the generic interface if the given type has a specific generic interface.
        /// </summary>
        /// <param name="queryType">The type to query.</param>
        /// <param name="interfaceType">The generic type definition to look for in the type.</param>
        /// <returns>The found type; otherwise, null.</returns>
        private static Type ExtractGenericInterface(Type queryType, Type interfaceType)
        {
            Func<Type, bool> matchesInterface = t =>
                t.IsGenericType && t.GetGenericTypeDefinition() == interfaceType;
            // The queried type itself wins if it is already the interface; otherwise the first
            // match from GetInterfaces is taken, so a type implementing IEnumerable<T> for several
            // T gets whichever the runtime lists first.
            return matchesInterface(queryType)
                ? queryType
                : queryType.GetInterfaces().FirstOrDefault(matchesInterface);
        }

        private static ConstructorInfo GetTypeRemappingConstructor(Type type)
        {
            // Returns null when the type was never added to the cache.
            DelegatingEnumerableConstructorCache.TryGetValue(type, out var constructor);
            return constructor;
        }
    }
}
