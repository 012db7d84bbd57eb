/*
 * Rewrites URIs built from the service's own, local view of a request so that they fit the request
 * as an outside caller made it, for example through a proxy that adds a path prefix or changes the
 * host, scheme or port. A subclass supplies the external request URI. NeedsRewrite compares that
 * URI with LocalRequestUri and derives the external path prefix. It then lets ShouldRewrite strip
 * the local or external prefix and decide, and finally rebuilds the target on the external scheme,
 * host and port. PathBase is the local prefix that WithoutBasePath removes before the external
 * prefix is added.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Utility
{
    public abstract class PublicUriHelper
    {
        /// <summary>
        /// True only for a non-blank PathBase, so an empty or whitespace base never strips
        /// anything.
        /// </summary>
        private readonly bool _hasPathBase;

        [NotNull]
        protected abstract Uri GetExternalRequestUri();


        [NotNull]
        public Uri LocalRequestUri { get; }

        [NotNull]
        public string PathBase { get; }

        protected PublicUriHelper([NotNull] Uri localRequestUri, [CanBeNull] string pathBase)
        {
            LocalRequestUri = localRequestUri ?? throw new ArgumentNullException(nameof(localRequestUri));
            PathBase = pathBase ?? "";
            _hasPathBase = !string.IsNullOrWhiteSpace(pathBase);
        }



        /// <summary>
        /// Returns false, leaving newTargetUri as targetUri, when nothing needs to change. Example:
        /// local path "/api/orders" with PathBase "/api", external path "/svc/orders" and target
        /// "/api/orders/5". The prefix is "/svc", the local prefix is stripped to give "/orders/5",
        /// and the result is "/svc/orders/5" on the external host.
        /// </summary>
        public bool NeedsRewrite([NotNull] Uri targetUri, [NotNull] out Uri newTargetUri)
        {
            newTargetUri = targetUri;

            var externalRequestUri = GetExternalRequestUri();

            // When both URIs are equal, only "~"-relative targets still need the external prefix
            // applied.
            if (LocalRequestUri.ToString().Equals(externalRequestUri.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                if (targetUri.IsAbsoluteUri || !targetUri.OriginalString.StartsWith("~"))
                {
                    return false;
                }
            }

            // If no prefix can be derived from the external path, the target is left alone.
            if (!TryDetermineExternalPathBase(externalRequestUri, out var externalPrefix))
            {
                return false;
            }

            string targetPath;
            string query;

            if (!ShouldRewrite(LocalRequestUri, PathBase, externalRequestUri, externalPrefix, targetUri, out targetPath, out query))
            {
                return false;
            }

            if (targetPath.Length > 0)
            {
                switch (targetPath[0])
                {
                    case '~':
                        // For example, prefix "/svc" and "~/x" give "/svc/x".
                        targetPath = externalPrefix.PathSafeAppend(targetPath.Substring(1)); // remove '~'
                        break;

                    case '/':
                        // Paths already under the external prefix are kept as they are.
                        if (!targetPath.StartsWith(externalPrefix + "/", StringComparison.InvariantCultureIgnoreCase) &&
                            !targetPath.Equals(externalPrefix, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // targetPath is something like "/controller/action"
                            targetPath = externalPrefix.PathSafeAppend(WithoutBasePath(targetPath));
                        }

                        break;

                    default:
                        // targetPath is something like "controller/action"
                        var combinedUri = new Uri(LocalRequestUri, targetPath);

                        targetPath = externalPrefix.PathSafeAppend(WithoutBasePath(combinedUri.AbsolutePath));
                        break;
                }
            }
            else
            {
                targetPath = externalPrefix;
            }

            string fragment;
            // Splits only when exactly one '#' is present. This also catches a "%23" that
            // ShouldRewrite turned back into '#'.
            var parts = targetPath.Split('#');
            if (parts.Length == 2)
            {
                targetPath = parts[0];
                fragment = parts[1];
            }
            else
            {
                fragment = "";
            }

            // query comes from GetPath and is either empty or starts with '?', a form UriBuilder
            // accepts here.
            var ub = new UriBuilder(externalRequestUri.Scheme, externalRequestUri.Host, externalRequestUri.Port, targetPath, query);
            if (fragment.Length > 0)
            {
                ub.Fragment = fragment;
            }

            newTargetUri = ub.Uri;
            return true;
        }

        private string UnEscapeFragmentChar(string pathPart)
        {
            return pathPart.Replace("%23", "#");
        }

        private bool ShouldRewrite(Uri localUri, string localPrefix, Uri externalRequestUri, string externalPrefix, Uri targetUri, out string targetPath, out string queryString)
        {
            // For a relative target the path still contains any fragment, because GetPath splits
            // only at '?'.
            targetPath = targetUri.GetPath(out queryString);
            targetPath = UnEscapeFragmentChar(targetPath);

            if (targetUri.IsAbsoluteUri == false)
            {
                // Relative targets are always rewritten. The local prefix is stripped if the path
                // starts with it, otherwise the external prefix, and each only when it is longer
                // than one character.
                if (localPrefix.Length > 1 && targetPath.StartsWith(localPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    targetPath = targetPath.Remove(0, localPrefix.Length);                        
                }
                else
                {
                    if (externalPrefix.Length > 1 && targetPath.StartsWith(externalPrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        targetPath = targetPath.Remove(0, externalPrefix.Length);
                    }
                }

                return true;
            }

            // An absolute target counts as local when its host matches the local request host or
            // is localhost or 127.0.0.1. An empty local prefix matches every path on such a host.
            var isLocalhost = targetUri.Host.Equals("localhost", StringComparison.InvariantCultureIgnoreCase) || targetUri.Host == "127.0.0.1";

            // target Uri local level 
            var targetIsLocalHost = targetUri.Host.Equals(LocalRequestUri.Host, StringComparison.InvariantCultureIgnoreCase) | isLocalhost;

            // target Uri external host level
            var targetIsInternalHost = targetUri.Host.Equals(externalRequestUri.Host, StringComparison.InvariantCultureIgnoreCase);

            // If targetpath starts with /ServicePrefix/Controller/Action, it needs to be
            // rewritten before going into the remote system.

            if (targetIsLocalHost)
            {
                if (targetPath.StartsWith(localPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    targetPath = targetPath.Remove(0, localPrefix.Length);
                    return true;
                }
            }
            else if (targetIsInternalHost)
            {
                // A target already on the external host is rewritten only when it lies under the
                // external prefix and its scheme or port differs from the external request's.
                if (targetPath.StartsWith(externalPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    targetPath = targetPath.Remove(0, externalPrefix.Length);
                    return targetUri.Scheme != externalRequestUri.Scheme || targetUri.Port != externalRequestUri.Port;
                }
            }

            // Absolute targets on any other host, or outside the expected prefix, are not
            // rewritten.
            return false;
        }

        /// <summary>
        /// The external prefix is whatever comes before the local path (minus PathBase) at the end
        /// of the external path. For example, "/svc/orders" ending in "/orders" gives "/svc", and
        /// equal paths give "".
        /// </summary>
        private bool TryDetermineExternalPathBase(Uri externalRequestUri, out string baseUri)
        {
            var externalPath = externalRequestUri.GetPath();
            var localPathWithoutBase = WithoutBasePath(LocalRequestUri.GetPath());

            if (externalPath.EndsWith(localPathWithoutBase, StringComparison.InvariantCultureIgnoreCase))
            {
                externalPath = externalPath.Substring(0, externalPath.Length - localPathWithoutBase.Length);
                baseUri = externalPath;
                return true;
            }

            baseUri = null;
            return false;
        }

        private string WithoutBasePath(string pathAndQuery)
        {
            if (_hasPathBase && pathAndQuery.StartsWith(PathBase, StringComparison.InvariantCultureIgnoreCase))
            {
                return pathAndQuery.Substring(PathBase.Length);
            }

            return pathAndQuery;
        }
    }
}
