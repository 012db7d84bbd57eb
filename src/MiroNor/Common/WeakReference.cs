/*
 * A typed wrapper over System.WeakReference that casts the target to T. TryGet and GetOrSet read
 * Target before checking IsAlive, so a target they hand back is held in a local during the check.
 * GetOrSet builds and stores a new target when the old one has been collected.
 */
using System;

namespace MiroNor.Common
{
    public sealed class WeakReference<T> where T : class
    {
        private readonly System.WeakReference _innerReference;

        public WeakReference()
        {
            _innerReference = new System.WeakReference(null);
        }

        public WeakReference(T target)
        {
            _innerReference = new System.WeakReference(target);
        }

        public T Target
        {
            get { return _innerReference.Target as T; }
            set { _innerReference.Target = value; }
        }

        public bool TryGet(out T target)
        {
            target = Target;
            return IsAlive;
        }

        public T GetOrSet(Func<T> creator)
        {
            var target = Target;
            if (IsAlive)
                return target;

            target = creator();
            Target = target;
            return target;
        }

        public bool IsAlive { get { return _innerReference.IsAlive; } }
    }
}
