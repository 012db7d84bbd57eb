/*
 * Defines URI components and separators as single-bit flags in ascending order of where they
 * appear in a URI. The extension methods rely on that order to build masks with arithmetic, for
 * example all parts before, up to, or after a given part. They also find the first or last part
 * present in a combination.
 */
using System;
using System.Linq;

namespace MiroNor.Common.Text
{
    [Flags]
    public enum UriParts
    {
        None = 0,
        Scheme = 1,
        SchemeHostnameSeperatorStart = Scheme << 1,
        SchemeHostnameSeperator = SchemeHostnameSeperatorStart << 1,
        Hostname = SchemeHostnameSeperator << 1,
        HostnamePortSeperator = Hostname << 1,
        Port = HostnamePortSeperator << 1,
        PortPathSeperator = Port << 1,
        Path = PortPathSeperator << 1,
        PathQueryArgsSeperator = Path << 1,
        QueryArgs = PathQueryArgsSeperator << 1,
        QueryArgsFragmentSeperator = QueryArgs << 1,
        Fragment = QueryArgsFragmentSeperator << 1,
        /// <summary>
        /// Fragment is bit 11 (2048), so this sets every bit from Scheme to Fragment (4095).
        /// </summary>
        All = Fragment | Fragment - 1
    }

    static class UriPartExtensions
    {
        /// <summary>
        /// Expects a single flag and returns it together with every part before it.
        /// </summary>
        public static UriParts WithLowerParts(this UriParts untilPart)
        {
            if (untilPart == UriParts.None)
            {
                return UriParts.None;
            }

            if (untilPart == UriParts.All)
            {
                return UriParts.All;
            }

            // Doubling the bit and subtracting one sets all lower bits. For Port (32) this gives
            // 63, Scheme through Port. All is handled above because shifting it would set bits
            // beyond Fragment.
            return (UriParts)(((int)untilPart << 1) - 1);
        }

        public static UriParts LowerParts(this UriParts untilPart)
        {
            if (untilPart == UriParts.None)
            {
                return UriParts.None;
            }

            // Subtracting one clears the part's own bit and sets all lower bits. For Port (32)
            // this gives 31, Scheme through HostnamePortSeperator.
            return (UriParts)((int)untilPart - 1);
        }

        public static UriParts WithHigherParts(this UriParts fromPart)
        {
            return fromPart.HigherParts() | fromPart;
        }

        public static UriParts HigherParts(this UriParts fromPart)
        {
            // For Port this gives 4095 ^ 63 = 4032, PortPathSeperator through Fragment. None gives
            // All, and All gives None.
            return UriParts.All ^ fromPart.WithLowerParts();
        }

        // filters cannot occur multiple times - can only be assigned truth value in one place, because they have different truth values in different positions in the string!
        public static bool ManyOccurrencesAllowed(this UriParts part)
        {
            // Content parts may repeat, while the single separators may not. Fragment, None and
            // combined masks fall to the default.
            switch (part)
            {
                case UriParts.Scheme:
                case UriParts.Hostname:
                case UriParts.Port:
                case UriParts.Path:
                case UriParts.QueryArgs:
                    return true;
                case UriParts.SchemeHostnameSeperatorStart:
                case UriParts.SchemeHostnameSeperator:
                case UriParts.HostnamePortSeperator:
                case UriParts.PortPathSeperator:
                case UriParts.PathQueryArgsSeperator:
                case UriParts.QueryArgsFragmentSeperator:
                    return false;
                default:
                    // We can end up with masks applied (e.g. scheme seperator + QueryArgsFragmentSeperator)
                    return true;
            }
        }

        /// <summary>
        /// Ordered from the last URI part to the first, so Highest takes the first entry present
        /// and Lowest searches in reverse.
        /// </summary>
        static readonly UriParts[] OrderedParts =
            new[] {
                UriParts.Fragment,
                UriParts.QueryArgsFragmentSeperator,
                UriParts.QueryArgs,
                UriParts.PathQueryArgsSeperator,
                UriParts.Path,
                UriParts.PortPathSeperator,
                UriParts.Port,
                UriParts.HostnamePortSeperator,
                UriParts.Hostname,
                UriParts.SchemeHostnameSeperator,
                UriParts.SchemeHostnameSeperatorStart,
                UriParts.Scheme
            };

        public static UriParts Highest(this UriParts parts)
        {
            // For Hostname | Path this returns Path; for None no flag is present, so
            // FirstOrDefault returns None.
            return OrderedParts.FirstOrDefault(flag => parts.HasFlag(flag));
        }

        public static UriParts Lowest(this UriParts parts)
        {
            return OrderedParts.Reverse().FirstOrDefault(flag => parts.HasFlag(flag));
        }
    }
}
