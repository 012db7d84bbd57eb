/*
 * Describes one service operation mapped to HTTP: its method, URI template, reflected MethodInfo,
 * and how parameters and return value travel. TemplateParameters are bound into the URI, while the
 * others are unreferenced. Validate reports problems as a sequence of exceptions, and
 * GetParameters rebuilds call arguments from a template match.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http.Conversion;

namespace MiroNor.Common.Net.Http.Descriptors
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Reflection;

    public interface IOperationDescriptor
    {
        HttpMethod HttpMethod { get; }

        UriTemplate UriTemplate { get; }

        MethodInfo MethodInfo { get; }

        IReadOnlyList<ParameterInfo> TemplateParameters { get; }

        IReadOnlyList<ParameterInfo> UnreferencedParameters { get; }

        bool HasRequestBody { get; }

        bool HasResponseBody { get; }

        bool WrappedRequest { get; }

        bool WrappedResponse { get; }

        bool IsAsync { get; }

        bool SupportsCancellation { get; }

        Type ReturnType { get; }

        /// <summary>
        /// Null means no fixed format, and builders then fall back to the request's type or JSON.
        /// </summary>
        MediaType? RequestFormat { get; }

        MediaType? ResponseFormat { get; }

        IEnumerable<Exception> Validate(Func<Type, bool> supportedParameterType);

        object[] GetParameters(System.UriTemplateMatch match, ITypeConverter converter);
    }
}
