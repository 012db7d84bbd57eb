/*
 * Extends NormalPermission with two delegates supplied at construction: one builds an Intent for a
 * given Context and one reports whether the permission is granted. GetIntent and IsGranted simply
 * invoke them. The internal constructor rejects null delegates, so both calls can rely on them
 * being set.
 */
using System;
using Android.Content;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Droid.Application.Permissions
{
    public class SpecialPermission : NormalPermission
    {
        private readonly Func<Context, Intent> _getIntent;
        private readonly Func<Context, bool> _isGranted;

        internal SpecialPermission([NotNull] string id, [NotNull] string name, [NotNull] Func<Context, Intent> getIntent, [NotNull] Func<Context, bool> isGranted) : base(id, name)
        {
            _getIntent = getIntent ?? throw new ArgumentNullException(nameof(getIntent));
            _isGranted = isGranted ?? throw new ArgumentNullException(nameof(isGranted));
        }

        public Intent GetIntent(Context context)
        {
            return _getIntent(context);
        }

        public bool IsGranted(Context context)
        {
            return _isGranted(context);
        }
    }
}
