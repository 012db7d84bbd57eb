/*
 * Atomic read, write and compare-and-swap helpers built on Interlocked, for references and ints.
 * Reads use a compare-exchange that swaps a value for itself, CompareReplace reports whether its
 * swap happened, and Update retries a change until it lands.
 */
using System;
using System.Threading;

namespace MiroNor.Common
{
    public static class Volatile
    {
        public static T Read<T>(ref T location) where T : class
        {
            return Interlocked.CompareExchange(ref location, null, null);
        }

        public static int Read(ref int location)
        {
            return Interlocked.CompareExchange(ref location, 0, 0);
        }

        public static void Write<T>(ref T location, T value) where T : class
        {
            Interlocked.Exchange(ref location, value);
        }

        public static void Write(ref int location, int value)
        {
            Interlocked.Exchange(ref location, value);
        }

        public static bool CompareReplace<T>(ref T location, T value, T comparand) where T : class
        {
            // Compares by reference: success means the field still held comparand, for example
            // null when claiming an empty slot.
            return ReferenceEquals(Interlocked.CompareExchange(ref location, value, comparand), comparand);
        }

        public static bool CompareReplace(ref int location, int value, int comparand)
        {
            return Interlocked.CompareExchange(ref location, value, comparand) == comparand;
        }

        public static Tuple<T, T> Update<T>(ref T location, Func<T, T> change) where T : class
        {
            if (change == null) throw new ArgumentNullException("change");

            Thread.MemoryBarrier();
            T oldValue;
            T newValue;
            // Under contention the change delegate may run several times, once per failed round;
            // the returned tuple holds the old and new values of the round that won.
            do
            {
                oldValue = location;
                newValue = change(oldValue);
            } while (!CompareReplace(ref location, newValue, oldValue));

            return Tuple.Create(oldValue, newValue);
        }
    }
}
