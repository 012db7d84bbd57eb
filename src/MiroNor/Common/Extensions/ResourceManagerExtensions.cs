/*
 * Builds multilingual texts from a ResourceManager by checking a configurable list of cultures for
 * resource sets of their own. FindAvailableCultures yields each listed culture, except the
 * invariant one, that has its own resource set. GetAvailableCultures stores that list per manager
 * in a shared dictionary under a lock. MakeMultiLingualText starts from an invariant-culture base
 * string and adds one entry for each available culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using MiroNor.Common.Text;

namespace MiroNor.Common.Extensions
{
    public static class ResourceManagerExtensions
    {
        private static IEnumerable<CultureInfo>? _restrictToCultures;
        public static IEnumerable<CultureInfo> RestrictToCultures
        {
            // The default is five English and Dutch cultures, set on first read; assigning null
            // restores that default on the next read.
            get { return _restrictToCultures ??= new[] {CultureInfo.GetCultureInfo("en-US"), CultureInfo.GetCultureInfo("en-GB"), CultureInfo.GetCultureInfo("en"), CultureInfo.GetCultureInfo("nl-NL"), CultureInfo.GetCultureInfo("nl")}; }
            set { _restrictToCultures = value; }
        }
        
        public static IEnumerable<CultureInfo> GetAvailableCultures(this ResourceManager @this)
        {
            // ToList runs the lazy search fully while the lock is held, so the stored list is
            // complete before other threads can see it.
            lock (AvailableCultures)
                return AvailableCultures.GetOrAdd(@this, rm => FindAvailableCultures(rm).ToList());
        }
        
        public static Lazy<MultiLingualText> MakeLazyMultiLingualText(this ResourceManager @this, string key, string? defaultValue = null)
        {
            return new Lazy<MultiLingualText>(() => @this.MakeMultiLingualText(key, defaultValue));
        }

        public static MultiLingualText MakeMultiLingualText(this ResourceManager @this, string key, string? defaultValue = null)
        {
            // A missing default falls back to the key itself, so a key absent from every resource
            // set yields the key text.
            defaultValue = defaultValue ?? key;
            var mlt = new MultiLingualText(@this.GetString(key, CultureInfo.InvariantCulture) ?? defaultValue);
            
            foreach (var culture in @this.GetAvailableCultures())
                mlt[culture] = @this.GetString(key, culture) ?? defaultValue;

            return mlt;
        }

        public static bool HasResourcesFor(this ResourceManager rm, CultureInfo culture)
        {
            try
            {
                if (culture.Equals(CultureInfo.InvariantCulture))
                    return true;
                // tryParents is false, so only a resource set for exactly this culture counts:
                // en-GB without its own set returns false even if en has one.
                if (rm.GetResourceSet(culture, true, false) == null)
                    return false;
            }
            catch (CultureNotFoundException)
            {
                return false;
            }

            return true;
        }

        private static readonly Dictionary<ResourceManager, List<CultureInfo>> AvailableCultures = new();

        private static IEnumerable<CultureInfo> FindAvailableCultures(ResourceManager rm)
        {
            foreach (var culture in RestrictToCultures)
            {
                try
                {
                    if (culture.Equals(CultureInfo.InvariantCulture))
                        continue;
                    if (rm.GetResourceSet(culture, true, false) == null)
                        continue;
                }
                catch (CultureNotFoundException)
                {
                    continue;
                }

                yield return culture;
            }
        }
    }
}
