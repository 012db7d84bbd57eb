/*
 * Builds and caches a descriptor for each service contract method, turning its WebInvoke or WebGet
 * attribute into an HTTP method, a URI template, optional formats and a body style.
 * GetOperationDescriptor normalises the attribute through GetWebInvokeAttribute and creates one
 * OperationDescriptor per MethodInfo in a concurrent cache. The descriptor splits parameters into
 * those named in the URI template and the remaining body parameters, records whether the method
 * returns Task or Task<T>, and prepares one converter callback per template parameter. Validate
 * reports unsupported signatures, and GetParameters builds an argument array from a template
 * match.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Extensions;
using MiroNor.Common.Net.Http.Conversion;

namespace MiroNor.Common.Net.Http.Descriptors
{
    /// <summary>
    /// Default implementation of <see cref="IOperationDescriptorFactory" />.
    /// </summary>
    public sealed class DefaultOperationDescriptorFactory : IOperationDescriptorFactory
    {
        /// <inheritdoc />
        public IOperationDescriptor GetOperationDescriptor(MethodInfo method) {
            if (method == null) {
                throw new ArgumentNullException("method");
            }

            // GetOrAdd stores null results too, so a method that is not an operation is remembered
            // as such; under concurrent first calls the lambda may run more than once, but only
            // one result is kept.
            return
                this._operationDescriptors.GetOrAdd(method, m =>
                                                            {
                                                                // The declaring type, not the method, must carry
                                                                // ServiceContractAttribute.
                                                                if (m.DeclaringType.TryGet<ServiceContractAttribute>() ==
                                                                    null) {
                                                                    return null;
                                                                }

                                                                WebInvokeAttribute wiaAttribute =
                                                                    this.GetWebInvokeAttribute(method);

                                                                if (wiaAttribute == null) {
                                                                    return null;
                                                                }

                                                                return new OperationDescriptor(method, wiaAttribute);
                                                            });
        }

        /// <summary>
        /// Reduces WebGet to an equivalent WebInvoke with Method GET, so the descriptor handles a
        /// single attribute type; when a method carries WebInvoke, WebGet is not consulted.
        /// </summary>
        private WebInvokeAttribute GetWebInvokeAttribute(MethodInfo method) {
            WebInvokeAttribute wiaAttribute = method.TryGet<WebInvokeAttribute>();

            if (wiaAttribute == null) {
                WebGetAttribute wgAttribute = method.TryGet<WebGetAttribute>();

                if (wgAttribute == null) {
                    return null;
                }

                // Only an explicitly set body style and response format are copied, so the new
                // attribute's explicit flags stay false otherwise and the descriptor falls back to
                // its own defaults.
                wiaAttribute = new WebInvokeAttribute() {
                                                            Method = "GET",
                                                            UriTemplate = wgAttribute.UriTemplate
                                                        };
                if (wgAttribute.IsBodyStyleSetExplicitly) {
                    wiaAttribute.BodyStyle = wgAttribute.BodyStyle;
                }

                if (wgAttribute.IsResponseFormatSetExplicitly) {
                    wiaAttribute.ResponseFormat = wgAttribute.ResponseFormat;
                }

                // A missing template defaults to the method name, so a method GetItems maps to the
                // relative path "GetItems".
                if (wiaAttribute.UriTemplate == null) {
                    wiaAttribute.UriTemplate = method.Name;
                }
            }
            else {
                if (wiaAttribute.UriTemplate == null) {
                    wiaAttribute.UriTemplate = method.Name;
                }
            }

            return wiaAttribute;
        }

        /// <summary>
        /// Keyed by MethodInfo; a value may be null for methods that are not operations.
        /// </summary>
        private readonly ConcurrentDictionary<MethodInfo, OperationDescriptor>
            _operationDescriptors =
                new ConcurrentDictionary<MethodInfo, OperationDescriptor>();

        /// <summary>
        /// Fixed after construction; holds everything needed to validate a method and to map
        /// template variables to its arguments.
        /// </summary>
        private sealed class OperationDescriptor : IOperationDescriptor
        {
            public OperationDescriptor(MethodInfo method, WebInvokeAttribute wiaAttribute) {
                this.HttpMethod = new HttpMethod(wiaAttribute.Method);
                this.UriTemplate = new UriTemplate(wiaAttribute.UriTemplate);
                // Each format stays null unless it was set explicitly on the attribute.
                if (wiaAttribute.IsRequestFormatSetExplicitly) {
                    this.RequestFormat = wiaAttribute.RequestFormat.AsMediaType();
                }
                if (wiaAttribute.IsResponseFormatSetExplicitly) {
                    this.ResponseFormat = wiaAttribute.ResponseFormat.AsMediaType();
                }
                this.MethodInfo = method;
                // Task maps to a void return and Task<T> to T; for example Task<int> gives IsAsync
                // true and ReturnType int, which makes HasResponseBody true.
                if (method.ReturnType == typeof(Task)) {
                    this.IsAsync = true;
                    this.ReturnType = typeof(void);
                }
                else if (method.ReturnType.IsGenericType &&
                         method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>)) {
                    this.IsAsync = true;
                    this.ReturnType = method.ReturnType.GenericTypeArguments[0];
                }
                else {
                    this.ReturnType = method.ReturnType;
                }

                // Path and query variable names are compared case-insensitively, so a parameter
                // named userId binds to {UserId}.
                HashSet<string> templateVariableNames =
                    new HashSet<string>(this.UriTemplate.PathSegmentVariableNames.Concat(
                                            this.UriTemplate.QueryValueVariableNames),
                                        StringComparer.InvariantCultureIgnoreCase);
                ParameterInfo[] parameters = method.GetParameters();
                int len = parameters.Length;

                if (len > 0) {
                    // Only a CancellationToken in the last position is recognised; decrementing
                    // len keeps it out of both the template and the body parameters.
                    if (parameters[len - 1].ParameterType == typeof(CancellationToken)) {
                        this.SupportsCancellation = true;
                        --len;
                    }

                    // Defaults span every parameter, the trailing token included, so the array can
                    // be indexed by ParameterInfo.Position; parameters without a default start as
                    // null.
                    this._parameterDefaults = parameters.Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray();
                    for (int i = 0; i < len; ++i) {
                        ParameterInfo parameter = parameters[i];
                        if (templateVariableNames.Contains(parameter.Name)) {
                            this._templateParameters.Add(parameter);
                            // Each callback captures its parameter and writes to its position: no
                            // values leave the default, one value uses the single-string Convert,
                            // and several values use the array overload.
                            this._templateParameterEvaluators[parameter.Name] =
                                (string[] values, object[] parameters1, ITypeConverter typeConverter) =>
                                {
                                    switch (values.Length) {
                                        case 0:
                                            break;
                                        case 1:
                                            parameters1[parameter.Position] =
                                                typeConverter.Convert(values[0], parameter.ParameterType);
                                            break;
                                        default:
                                            parameters1[parameter.Position] =
                                                typeConverter.Convert(values, parameter.ParameterType);
                                            break;
                                    }
                                };
                        }
                        else {
                            // Any parameter not named in the template is treated as part of the
                            // request body.
                            this._unreferencedParameters.Add(parameter);
                        }
                    }
                }
                else {
                    this._parameterDefaults = new object[0];
                }

                // Without an explicit style, exactly one body parameter gives a bare request and
                // any other count gives WrappedRequest; for example a template parameter id plus
                // body parameters a and b becomes WrappedRequest.
                WebMessageBodyStyle bodyStyle = wiaAttribute.BodyStyle;
                if (!wiaAttribute.IsBodyStyleSetExplicitly) {
                    if (this._unreferencedParameters.Count == 1) {
                        bodyStyle = WebMessageBodyStyle.Bare;
                    }
                    else {
                        bodyStyle = WebMessageBodyStyle.WrappedRequest;
                    }
                }

                // WrappedRequest and WrappedResponse start true and each style clears what it does
                // not wrap: Bare clears both, and Wrapped keeps both.
                switch (bodyStyle) {
                    case WebMessageBodyStyle.Bare:
                        this.WrappedRequest = false;
                        this.WrappedResponse = false;
                        break;
                    case WebMessageBodyStyle.WrappedRequest:
                        this.WrappedResponse = false;
                        break;
                    case WebMessageBodyStyle.WrappedResponse:
                        this.WrappedRequest = false;
                        break;
                    case WebMessageBodyStyle.Wrapped:
                        break;
                }
            }

            /// <summary>
            /// Serves as a template that GetParameters clones per call, so the callbacks never
            /// modify it.
            /// </summary>
            private readonly object[] _parameterDefaults;

            /// <summary>
            /// Case-insensitive like the template variable set, so bound variable names match
            /// parameters regardless of case.
            /// </summary>
            private readonly Dictionary<string, Action<string[], object[], ITypeConverter>>
                _templateParameterEvaluators =
                    new Dictionary<string, Action<string[], object[], ITypeConverter>>
                            (StringComparer.InvariantCultureIgnoreCase);

            private readonly List<ParameterInfo> _templateParameters = new List<ParameterInfo>();

            private readonly List<ParameterInfo> _unreferencedParameters = new List<ParameterInfo>();

            public bool WrappedRequest { get; } = true;

            public bool WrappedResponse { get; } = true;

            #region Implementation of IOperationDescriptor

            /// <inheritdoc />
            public HttpMethod HttpMethod { get; }

            /// <inheritdoc />
            public UriTemplate UriTemplate { get; }

            /// <inheritdoc />
            public MethodInfo MethodInfo { get; }

            /// <inheritdoc />
            public IReadOnlyList<ParameterInfo> TemplateParameters => this._templateParameters;

            /// <inheritdoc />
            public IReadOnlyList<ParameterInfo> UnreferencedParameters => this._unreferencedParameters;

            /// <inheritdoc />
            public bool HasRequestBody => this._unreferencedParameters.Count > 0;

            /// <inheritdoc />
            public bool HasResponseBody => this.ReturnType != typeof(void);

            /// <inheritdoc />
            public bool IsAsync { get; }

            /// <inheritdoc />
            public bool SupportsCancellation { get; }

            /// <inheritdoc />
            public Type ReturnType { get; }

            /// <inheritdoc />
            public MediaType? RequestFormat { get; }

            /// <inheritdoc />
            public MediaType? ResponseFormat { get; }

            /// <inheritdoc />
            public IEnumerable<Exception> Validate(Func<Type, bool> supportedParameterType) {
                // Yields one NotSupportedException per problem instead of throwing, so a caller
                // can collect every issue; nothing is checked until the sequence is enumerated.
                HashSet<string> argumentNames =
                    new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                foreach (ParameterInfo parameter in this.MethodInfo.GetParameters()) {
                    // Runs over all parameters, the cancellation token included; id and Id count
                    // as a collision.
                    if (!argumentNames.Add(parameter.Name)) {
                        yield return
                            new NotSupportedException(
                                $"Method has parameters with the same name (case-insensitive) '{parameter.Name}' ({this.MethodInfo.DeclaringType.Name}.{this.MethodInfo.Name})");
                    }
                }

                HashSet<string> templateVariableNames =
                    new HashSet<string>(this.UriTemplate.PathSegmentVariableNames.Concat(
                                            this.UriTemplate.QueryValueVariableNames),
                                        StringComparer.InvariantCultureIgnoreCase);
                HashSet<string> parameterNames =
                    new HashSet<string>(
                        this._templateParameters.Concat(this._unreferencedParameters).Select(p => p.Name),
                        StringComparer.InvariantCultureIgnoreCase);
                // A template variable such as {orderId} with no parameter of that name is
                // reported.
                foreach (string variableName in templateVariableNames) {
                    if (!parameterNames.Contains(variableName)) {
                        yield return
                            new NotSupportedException(
                                $"Template parameter '{variableName}' is not referencing an existing argument ({this.MethodInfo.DeclaringType.Name}.{this.MethodInfo.Name})");
                    }
                }

                foreach (ParameterInfo parameter in this._templateParameters.Concat(this._unreferencedParameters)) {
                    if (parameter.IsOut) {
                        yield return
                            new NotSupportedException(
                                $"Out parameter {parameter.Name} is not supported! ({this.MethodInfo.DeclaringType.Name}.{this.MethodInfo.Name})");
                    }
                }

                // The predicate decides convertibility, because template values arrive as strings.
                foreach (ParameterInfo parameter in this._templateParameters) {
                    if (!supportedParameterType(parameter.ParameterType)) {
                        yield return
                            new NotSupportedException(
                                $"Template parameter '{parameter.Name}' has a type " +
                                $"'{parameter.ParameterType}' that is not supported by the TypeConverter ({this.MethodInfo.DeclaringType.Name}.{this.MethodInfo.Name})");
                    }
                }

                // A wrapped request also requires each body parameter to be convertible; a
                // non-wrapped one instead allows at most one body parameter, and that can only
                // fail when the style was set explicitly, since the default picks Bare only for
                // exactly one.
                if (this.WrappedRequest) {
                    foreach (var parameter in this._unreferencedParameters) {
                        if (!supportedParameterType(parameter.ParameterType)) {
                            yield return
                                new NotSupportedException(
                                    $"Body parameter '{parameter.Name}' has a type " +
                                    $"'{parameter.ParameterType}' that is not supported by the TypeConverter ({this.MethodInfo.DeclaringType.Name}.{this.MethodInfo.Name})");
                        }
                    }
                }
                else if (this._unreferencedParameters.Count > 1) {
                    yield return
                        new NotSupportedException(
                            $"Methods with 'non-wrapped' request style are allowed to only have one unreferenced parameter ({string.Join(",", this._unreferencedParameters.Select(p => p.Name))})!" +
                            $" ({this.MethodInfo.DeclaringType.Name}.{this.MethodInfo.Name})");
                }
            }

            /// <inheritdoc />
            public object[] GetParameters(UriTemplateMatch match, ITypeConverter typeConverter) {
                // Works on a copy of the defaults, so each call gets its own array with the
                // method's full parameter count.
                object[] parameters = (object[])this._parameterDefaults.Clone();
                foreach (string paramName in match.BoundVariables.AllKeys) {
                    Action<string[], object[], ITypeConverter> evaluator;
                    // Bound variables with no matching template parameter are ignored, and a null
                    // result from GetValues skips the variable.
                    if (this._templateParameterEvaluators.TryGetValue(paramName, out evaluator)) {
                        var values = match.BoundVariables.GetValues(paramName);
                        if (values != null) {
                            evaluator(values, parameters, typeConverter);
                        }
                    }
                }

                return parameters;
            }

            #endregion
        }
    }
}
