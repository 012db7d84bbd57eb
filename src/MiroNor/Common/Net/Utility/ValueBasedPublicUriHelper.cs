/*
 * Gives PublicUriHelper an external request URI fixed at creation, so repeated NeedsRewrite calls
 * all compare against the same value.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Utility
{
    public class ValueBasedPublicUriHelper : PublicUriHelper
    {
        private readonly Uri _externalRequestUri;

        private ValueBasedPublicUriHelper([NotNull] Uri externalRequestUri, [NotNull] Uri localRequestUri, [CanBeNull] string pathBase)
            : base(localRequestUri, pathBase)
        {
            _externalRequestUri = externalRequestUri ?? throw new ArgumentNullException(nameof(externalRequestUri));
        }

        /// <summary>
        /// The only way to create an instance. A null URI throws ArgumentNullException, and the
        /// local one is checked first because the base constructor runs first.
        /// </summary>
        public static ValueBasedPublicUriHelper For([NotNull] Uri externalRequestUri, [NotNull] Uri localRequestUri, [CanBeNull] string pathBase)
        {
            return new ValueBasedPublicUriHelper(externalRequestUri, localRequestUri, pathBase);
        }
        [NotNull]
        protected override Uri GetExternalRequestUri()
        {
            return _externalRequestUri;
        }
    }
}
