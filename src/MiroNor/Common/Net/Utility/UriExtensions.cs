/*
 * Path helpers for the URI rewriting: one joins path segments, and GetPath splits an absolute or
 * relative Uri into path and query.
 */
using System;

namespace MiroNor.Common.Net.Utility
{
    public static class UriExtensions
    {
        /// <summary>
        /// Joins with exactly one '/', trimming every slash at the seam, so "/svc/" and "/x" give
        /// "/svc/x". An empty side returns the other side unchanged.
        /// </summary>
        public static string PathSafeAppend(this string @this, string toAdd)
        {
            if (@this.Length == 0)
            {
                return toAdd;
            }

            if (toAdd.Length == 0)
            {
                return @this;
            }

            var leftEndsWithSeparator = @this[@this.Length - 1] == '/';
            var rightStartsWithSeparator = toAdd[0] == '/';

            if (leftEndsWithSeparator)
            {
                @this = @this.TrimEnd('/');
            }

            if (rightStartsWithSeparator)
            {
                toAdd = toAdd.TrimStart('/');
            }

            return @this + '/' + toAdd;
        }


        public static string GetPath(this Uri @this)
        {
            return GetPath(@this, out var query);
        }
        /// <summary>
        /// Relative URIs have no AbsolutePath, so the original string is cut at the first '?'. For
        /// example, "orders/5?x=1" gives "orders/5" and "?x=1". In both branches the query is
        /// either empty or keeps its leading '?'.
        /// </summary>
        public static string GetPath(this Uri @this, out string query)
        {
                        
            if (@this.IsAbsoluteUri)
            {
                query = @this.Query;
                return @this.AbsolutePath;
            }

            var idxQuestionMark = @this.OriginalString.IndexOf('?');
            if(idxQuestionMark < 0)
            {
                query = "";
                return @this.OriginalString;
            }

            query = @this.OriginalString.Substring(idxQuestionMark);

            return @this.OriginalString.Substring(0, idxQuestionMark);

        }
    }
}
