/*
 * Resolves time zone names to TimeZoneInfo objects and converts DateTime values between UTC and a
 * zone's wall-clock time. GetTimeZoneInfo checks the IANA-name table first, then a per-name cache
 * filled by system lookups. When a system lookup reports a name as unknown and the IANA table is
 * still empty, RegisterIanaMappings fills that table through AddMapping and the name is tried
 * there once more. Both tables are static, process-wide and case-insensitive, so a name resolved
 * for one caller is reused by every later caller. GetUtcDateTime and GetLocalDateTime shift values
 * by the zone's offset and use DateTime.Kind to decide whether a shift is needed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MiroNor.Common.Extensions
{
    /// <summary>
    /// Static extension holder with no instance state; everything it remembers lives in the two
    /// static dictionaries further down, shared by all threads and callers in the process.
    /// </summary>
    public static class TimeZoneExtensions
    {
        #region Static functions

        /// <summary>
        /// Resolution order is: blank name gives UTC, then an IANA alias from IanaMappings, then
        /// the TimeZones cache, whose factory asks the system and falls back to the IANA table on a
        /// miss. A null from the factory turns into KeyNotFoundException at the end. The two log
        /// callbacks take a composite format string and its arguments. functionalLog fires only
        /// while the factory runs, which means on a cache miss. verboseLog fires on every call that
        /// returns a zone.
        /// </summary>
        public static TimeZoneInfo GetTimeZoneInfo(this string timezone, Action<string, object[]> functionalLog = null, Action<string, object[]> verboseLog = null)
        {
            // Null, empty and whitespace-only names all resolve to UTC without touching either
            // dictionary, so a missing setting never throws here.
            if (string.IsNullOrWhiteSpace(timezone)) return TimeZoneInfo.Utc;

            // Aliases are consulted before the cache, so once the table is filled an IANA name
            // such as "europe/oslo" (the comparer ignores case) is answered here and never reaches
            // the system lookup.
            if (IanaMappings.TryGetValue(timezone, out var timeZoneInfo))
            {
                // nothing to do
            }
            else
            {
                // GetOrAdd runs the factory only when the name has no cached entry, and stores
                // whatever the factory returns, including null or UTC. If the factory throws,
                // nothing is stored and the next call tries again. Under concurrent first requests
                // for one name the factory may run more than once, but only one result is kept and
                // returned to all of them.
                timeZoneInfo = TimeZones.GetOrAdd(timezone, tz =>
                {
                    try
                    {
                        // Success here is cached under the exact requested key, so later calls
                        // with any casing of the same name skip the system lookup.
                        return TimeZoneInfo.FindSystemTimeZoneById(tz);
                    }
                    catch (TimeZoneNotFoundException)
                    {
                        // Registration is attempted only while the alias table is empty. After it
                        // has run once, an unknown name goes straight to the not-found path. If
                        // none of the Windows ids in the table resolve on this machine, the table
                        // stays empty and the next unknown name triggers registration again.
                        if (IanaMappings.Count == 0)
                        {
                            functionalLog?.Invoke("Timezone '{0}' was not found, build IANA mappings list!", new object[] { tz });
                            // This runs inside the GetOrAdd factory. The names registered here
                            // become visible at the check near the top of the method for every
                            // later call, not only for this one.
                            RegisterIanaMappings();

                            // Retries the requested name against the freshly built table. When it
                            // matches, the zone is stored both as an alias and as this name's
                            // cache entry.
                            if (IanaMappings.TryGetValue(timezone, out timeZoneInfo))
                            {
                                functionalLog?.Invoke("Timezone '{0}' found in IANA mappings", new object[] { tz });
                                return timeZoneInfo;
                            }
                        }

                        functionalLog?.Invoke("Timezone '{0}' was not found!", new object[] { tz });
                        // Returning null stores null in the cache for this name. A repeat request
                        // for the same name gets that null from the cache and throws
                        // KeyNotFoundException below without another system lookup or a new log
                        // line.
                        return null;
                    }
                    catch (InvalidTimeZoneException)
                    {
                        functionalLog?.Invoke("Timezone '{0}' is invalid!", new object[] { tz });
                        // Because this throws instead of returning, GetOrAdd caches nothing, so a
                        // later request for the same name repeats the lookup and throws again.
                        throw new ArgumentException("Timezone was invalid! " + tz + "!");
                    }
                    catch
                    {
                        functionalLog?.Invoke("Timezone '{0}' did not yield info, using UTC!", new object[] { tz });
                        // Any other failure is logged and resolved as UTC, and that UTC result is
                        // cached, so later requests for this name return UTC silently.
                        return TimeZoneInfo.Utc;
                    }
                });
            }

            // Converts the cached or freshly returned null into an exception, so callers receive
            // either a zone or an exception, never null.
            if (timeZoneInfo == null) throw new KeyNotFoundException("Timezone " + timezone + " was not found!");
            // DisplayName is read only after the null check above, so this line never dereferences
            // null.
            verboseLog?.Invoke("Timezone '{0}' requested , returning '{1}'", new object[] { timezone, timeZoneInfo.DisplayName });
            return timeZoneInfo;
        }

        /// <summary>
        /// Turns a value into UTC by treating anything not already UTC as wall-clock time in this
        /// zone. For example, with a value of 10:00 and GetUtcOffset yielding +02:00, the result is
        /// 08:00 labelled Utc. A Utc value passes through unchanged, so calling this twice is
        /// harmless.
        /// </summary>
        public static DateTime GetUtcDateTime(this TimeZoneInfo @this, DateTime datetime)
        {
            switch (datetime.Kind)
            {
                // An unlabelled value is assumed to be this zone's local time. It is relabelled
                // Local and then handled exactly like the Local case through the jump.
                case DateTimeKind.Unspecified:
                    datetime = DateTime.SpecifyKind(datetime, DateTimeKind.Local);
                    goto case DateTimeKind.Local;
                case DateTimeKind.Utc:
                    return datetime;
                case DateTimeKind.Local:
                    // Adding the negated offset subtracts it: with an offset of -05:00, 10:00
                    // becomes 15:00 UTC. The sum is relabelled Utc so a later call takes the
                    // pass-through branch.
                    return DateTime.SpecifyKind(datetime.Add(@this.GetUtcOffset(datetime).Negate()), DateTimeKind.Utc);
                default:
                    // DateTimeKind defines only three values, so this is reached only by a value
                    // cast from an undefined number.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Produces this zone's wall-clock time, always labelled Unspecified. That label makes the
        /// result fit GetUtcDateTime, which treats Unspecified as this zone's local time, so the
        /// two methods invert each other for a value that starts as Utc.
        /// </summary>
        public static DateTime GetLocalDateTime(this TimeZoneInfo @this, DateTime datetime)
        {
            switch (datetime.Kind)
            {
                case DateTimeKind.Unspecified:
                    // Unspecified input is taken to be local to this zone already and is returned
                    // unchanged, without a shift.
                    return datetime;
                case DateTimeKind.Utc:
                    // The offset is taken for the UTC instant and added: 08:00 UTC with an offset
                    // of +02:00 gives 10:00 Unspecified.
                    return DateTime.SpecifyKind(datetime.Add(@this.GetUtcOffset(datetime)), DateTimeKind.Unspecified);
                case DateTimeKind.Local:
                    // A Local value keeps its clock reading and only loses the Local label; no
                    // offset is applied in this branch.
                    return DateTime.SpecifyKind(datetime, DateTimeKind.Unspecified);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion Static functions

        #region Static Properties 

        /// <summary>
        /// Cache of factory results keyed by the requested name, as given by callers, ignoring
        /// case. Values can be a system zone, UTC from the catch-all fallback, an IANA-resolved
        /// zone, or null for a name that was not found. Entries are never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TimeZoneInfo> TimeZones = new ConcurrentDictionary<string, TimeZoneInfo>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// IANA alias table mapping a tz database name to a system zone. It is filled once by
        /// RegisterIanaMappings and only ever added to. The comparer ignores case, so "Asia/Tokyo"
        /// and "asia/tokyo" share an entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TimeZoneInfo> IanaMappings = new ConcurrentDictionary<string, TimeZoneInfo>(StringComparer.InvariantCultureIgnoreCase);

        #endregion Static Properties

        #region Static Methods

        /// <summary>
        /// Resolves the Windows-style id once, reusing a cached zone from TimeZones when one
        /// exists, and binds every given alias to it. If the id cannot be resolved for any reason,
        /// the whole call is skipped and its aliases stay unmapped. The resolved zone is not
        /// written back into TimeZones.
        /// </summary>
        private static void AddMapping(string tz, params string[] mappings)
        {
            if (!TimeZones.TryGetValue(tz, out var tzInfo))
            {
                try
                {
                    tzInfo = TimeZoneInfo.FindSystemTimeZoneById(tz);
                }
                catch
                {
                    // ignored
                    return;
                }
            }

            // TryAdd keeps the first zone bound to an alias, so a later call naming the same alias
            // has no effect. The order of calls in RegisterIanaMappings therefore decides which
            // zone wins when an alias appears under two ids.
            foreach (var mapping in mappings) IanaMappings.TryAdd(mapping, tzInfo);
        }

        /// <summary>
        /// Fills the alias table with one call per Windows-style id and its IANA names. Repeated
        /// lines are harmless because only the first binding of an alias is kept. An id missing on
        /// this machine leaves its aliases free for any later line that names them.
        /// </summary>
        private static void RegisterIanaMappings()
        {
            // Guards against refilling a table that already has entries. Two threads can still
            // pass this check together, but TryAdd makes the second pass add nothing new.
            if (IanaMappings.Count != 0) return;

            // Each call resolves one system id; a multi-name call such as the Sydney/Melbourne one
            // below binds every listed alias to that single zone.
            AddMapping("AUS Central Standard Time", "Australia/Darwin");
            AddMapping("AUS Eastern Standard Time", "Australia/Sydney", "Australia/Melbourne");
            AddMapping("Afghanistan Standard Time", "Asia/Kabul");
            AddMapping("Alaskan Standard Time", "America/Anchorage", "America/Juneau", "America/Metlakatla", "America/Nome", "America/Sitka", "America/Yakutat");
            AddMapping("Aleutian Standard Time", "America/Adak");
            AddMapping("Altai Standard Time", "Asia/Barnaul");
            AddMapping("Arab Standard Time", "Asia/Riyadh");
            AddMapping("Arab Standard Time", "Asia/Bahrain");
            AddMapping("Arab Standard Time", "Asia/Kuwait");
            AddMapping("Arab Standard Time", "Asia/Qatar");
            // Asia/Riyadh was already bound a few lines above, so this call changes nothing.
            AddMapping("Arab Standard Time", "Asia/Riyadh");
            AddMapping("Arab Standard Time", "Asia/Aden");
            AddMapping("Arabian Standard Time", "Asia/Dubai");
            AddMapping("Arabian Standard Time", "Asia/Muscat");
            // In the tz database, Etc/GMT names use an inverted sign, so Etc/GMT-4 is four hours
            // ahead of UTC, matching the zone it is listed under here.
            AddMapping("Arabian Standard Time", "Etc/GMT-4");
            AddMapping("Arabic Standard Time", "Asia/Baghdad");
            AddMapping("Argentina Standard Time", "America/Buenos_Aires", "America/Argentina/La_Rioja", "America/Argentina/Rio_Gallegos", "America/Argentina/Salta", "America/Argentina/San_Juan", "America/Argentina/San_Luis", "America/Argentina/Tucuman", "America/Argentina/Ushuaia", "America/Catamarca", "America/Cordoba", "America/Jujuy", "America/Mendoza");
            AddMapping("Astrakhan Standard Time", "Europe/Astrakhan", "Europe/Ulyanovsk");
            AddMapping("Atlantic Standard Time", "America/Halifax");
            AddMapping("Atlantic Standard Time", "Atlantic/Bermuda");
            // America/Halifax is already taken by the first Atlantic line, so only the other three
            // aliases are new here.
            AddMapping("Atlantic Standard Time", "America/Halifax", "America/Glace_Bay", "America/Goose_Bay", "America/Moncton");
            AddMapping("Atlantic Standard Time", "America/Thule");
            AddMapping("Aus Central W. Standard Time", "Australia/Eucla");
            AddMapping("Azerbaijan Standard Time", "Asia/Baku");
            AddMapping("Azores Standard Time", "Atlantic/Azores");
            AddMapping("Azores Standard Time", "America/Scoresbysund");
            AddMapping("Bahia Standard Time", "America/Bahia");
            AddMapping("Bangladesh Standard Time", "Asia/Dhaka");
            AddMapping("Bangladesh Standard Time", "Asia/Thimphu");
            AddMapping("Belarus Standard Time", "Europe/Minsk");
            AddMapping("Bougainville Standard Time", "Pacific/Bougainville");
            AddMapping("Canada Central Standard Time", "America/Regina", "America/Swift_Current");
            AddMapping("Cape Verde Standard Time", "Atlantic/Cape_Verde");
            AddMapping("Cape Verde Standard Time", "Etc/GMT+1");
            AddMapping("Caucasus Standard Time", "Asia/Yerevan");
            AddMapping("Cen. Australia Standard Time", "Australia/Adelaide", "Australia/Broken_Hill");
            AddMapping("Central America Standard Time", "America/Guatemala");
            AddMapping("Central America Standard Time", "America/Belize");
            AddMapping("Central America Standard Time", "America/Costa_Rica");
            AddMapping("Central America Standard Time", "Pacific/Galapagos");
            AddMapping("Central America Standard Time", "America/Tegucigalpa");
            AddMapping("Central America Standard Time", "America/Managua");
            AddMapping("Central America Standard Time", "America/El_Salvador");
            AddMapping("Central America Standard Time", "Etc/GMT+6");
            AddMapping("Central Asia Standard Time", "Asia/Almaty");
            AddMapping("Central Asia Standard Time", "Antarctica/Vostok");
            AddMapping("Central Asia Standard Time", "Asia/Urumqi");
            AddMapping("Central Asia Standard Time", "Indian/Chagos");
            AddMapping("Central Asia Standard Time", "Asia/Bishkek");
            AddMapping("Central Asia Standard Time", "Asia/Almaty", "Asia/Qostanay");
            AddMapping("Central Asia Standard Time", "Etc/GMT-6");
            AddMapping("Central Brazilian Standard Time", "America/Cuiaba", "America/Campo_Grande");
            AddMapping("Central Europe Standard Time", "Europe/Tirane");
            AddMapping("Central Europe Standard Time", "Europe/Prague");
            AddMapping("Central Europe Standard Time", "Europe/Budapest");
            AddMapping("Central Europe Standard Time", "Europe/Podgorica");
            AddMapping("Central Europe Standard Time", "Europe/Belgrade");
            AddMapping("Central Europe Standard Time", "Europe/Ljubljana");
            AddMapping("Central Europe Standard Time", "Europe/Bratislava");
            AddMapping("Central Europe Standard Time", "Europe/Belgrade");
            AddMapping("Central European Standard Time", "Europe/Warsaw");
            AddMapping("Central European Standard Time", "Europe/Sarajevo");
            AddMapping("Central European Standard Time", "Europe/Zagreb");
            AddMapping("Central European Standard Time", "Europe/Skopje");
            AddMapping("Central Pacific Standard Time", "Pacific/Guadalcanal");
            AddMapping("Central Pacific Standard Time", "Antarctica/Casey");
            AddMapping("Central Pacific Standard Time", "Pacific/Ponape", "Pacific/Kosrae");
            AddMapping("Central Pacific Standard Time", "Pacific/Noumea");
            AddMapping("Central Pacific Standard Time", "Pacific/Guadalcanal");
            AddMapping("Central Pacific Standard Time", "Pacific/Efate");
            AddMapping("Central Pacific Standard Time", "Etc/GMT-11");
            AddMapping("Central Standard Time (Mexico)", "America/Mexico_City", "America/Bahia_Banderas", "America/Merida", "America/Monterrey");
            AddMapping("Central Standard Time", "America/Winnipeg", "America/Rainy_River", "America/Rankin_Inlet", "America/Resolute");
            AddMapping("Central Standard Time", "America/Matamoros");
            AddMapping("Central Standard Time", "America/Chicago", "America/Indiana/Knox", "America/Indiana/Tell_City", "America/Menominee", "America/North_Dakota/Beulah", "America/North_Dakota/Center", "America/North_Dakota/New_Salem");
            // POSIX-style names such as CST6CDT are accepted as aliases like any other string; the
            // same pattern appears for the Eastern, Mountain and Pacific ids below.
            AddMapping("Central Standard Time", "CST6CDT");
            AddMapping("Chatham Islands Standard Time", "Pacific/Chatham");
            AddMapping("China Standard Time", "Asia/Shanghai");
            AddMapping("China Standard Time", "Asia/Hong_Kong");
            AddMapping("China Standard Time", "Asia/Macau");
            AddMapping("Cuba Standard Time", "America/Havana");
            AddMapping("Dateline Standard Time", "Etc/GMT+12");
            AddMapping("E. Africa Standard Time", "Africa/Nairobi");
            AddMapping("E. Africa Standard Time", "Antarctica/Syowa");
            AddMapping("E. Africa Standard Time", "Africa/Djibouti");
            AddMapping("E. Africa Standard Time", "Africa/Asmera");
            AddMapping("E. Africa Standard Time", "Africa/Addis_Ababa");
            // Africa/Nairobi repeats the first E. Africa line and is ignored by TryAdd.
            AddMapping("E. Africa Standard Time", "Africa/Nairobi");
            AddMapping("E. Africa Standard Time", "Indian/Comoro");
            AddMapping("E. Africa Standard Time", "Indian/Antananarivo");
            AddMapping("E. Africa Standard Time", "Africa/Mogadishu");
            AddMapping("E. Africa Standard Time", "Africa/Dar_es_Salaam");
            AddMapping("E. Africa Standard Time", "Africa/Kampala");
            AddMapping("E. Africa Standard Time", "Indian/Mayotte");
            AddMapping("E. Africa Standard Time", "Etc/GMT-3");
            AddMapping("E. Australia Standard Time", "Australia/Brisbane", "Australia/Lindeman");
            AddMapping("E. Europe Standard Time", "Europe/Chisinau");
            AddMapping("E. South America Standard Time", "America/Sao_Paulo");
            AddMapping("Easter Island Standard Time", "Pacific/Easter");
            AddMapping("Eastern Standard Time (Mexico)", "America/Cancun");
            AddMapping("Eastern Standard Time", "America/Nassau");
            AddMapping("Eastern Standard Time", "America/Toronto", "America/Iqaluit", "America/Montreal", "America/Nipigon", "America/Pangnirtung", "America/Thunder_Bay");
            AddMapping("Eastern Standard Time", "America/New_York", "America/Detroit", "America/Indiana/Petersburg", "America/Indiana/Vincennes", "America/Indiana/Winamac", "America/Kentucky/Monticello", "America/Louisville");
            AddMapping("Eastern Standard Time", "EST5EDT");
            AddMapping("Egypt Standard Time", "Africa/Cairo");
            AddMapping("Ekaterinburg Standard Time", "Asia/Yekaterinburg");
            AddMapping("FLE Standard Time", "Europe/Mariehamn");
            AddMapping("FLE Standard Time", "Europe/Sofia");
            AddMapping("FLE Standard Time", "Europe/Tallinn");
            AddMapping("FLE Standard Time", "Europe/Helsinki");
            AddMapping("FLE Standard Time", "Europe/Vilnius");
            AddMapping("FLE Standard Time", "Europe/Riga");
            AddMapping("FLE Standard Time", "Europe/Kiev", "Europe/Uzhgorod", "Europe/Zaporozhye");
            AddMapping("Fiji Standard Time", "Pacific/Fiji");
            AddMapping("GMT Standard Time", "Europe/London");
            AddMapping("GMT Standard Time", "Atlantic/Canary");
            AddMapping("GMT Standard Time", "Atlantic/Faeroe");
            // Europe/London was bound at the first GMT line, and Atlantic/Canary two lines below
            // is also a repeat; both calls are no-ops.
            AddMapping("GMT Standard Time", "Europe/London");
            AddMapping("GMT Standard Time", "Europe/Guernsey");
            AddMapping("GMT Standard Time", "Atlantic/Canary");
            AddMapping("GMT Standard Time", "Europe/Dublin");
            AddMapping("GMT Standard Time", "Europe/Isle_of_Man");
            AddMapping("GMT Standard Time", "Europe/Jersey");
            AddMapping("GMT Standard Time", "Europe/Lisbon", "Atlantic/Madeira");
            AddMapping("GTB Standard Time", "Europe/Bucharest");
            AddMapping("GTB Standard Time", "Asia/Nicosia", "Asia/Famagusta");
            AddMapping("GTB Standard Time", "Europe/Athens");
            AddMapping("GTB Standard Time", "Europe/Bucharest");
            AddMapping("Georgian Standard Time", "Asia/Tbilisi");
            AddMapping("Greenland Standard Time", "America/Godthab");
            AddMapping("Greenwich Standard Time", "Atlantic/Reykjavik");
            AddMapping("Greenwich Standard Time", "Atlantic/St_Helena");
            AddMapping("Greenwich Standard Time", "Africa/Ouagadougou");
            AddMapping("Greenwich Standard Time", "Africa/Abidjan");
            AddMapping("Greenwich Standard Time", "Africa/Accra");
            AddMapping("Greenwich Standard Time", "America/Danmarkshavn");
            AddMapping("Greenwich Standard Time", "Africa/Banjul");
            AddMapping("Greenwich Standard Time", "Africa/Conakry");
            AddMapping("Greenwich Standard Time", "Africa/Bissau");
            AddMapping("Greenwich Standard Time", "Atlantic/Reykjavik");
            AddMapping("Greenwich Standard Time", "Africa/Monrovia");
            AddMapping("Greenwich Standard Time", "Africa/Bamako");
            AddMapping("Greenwich Standard Time", "Africa/Nouakchott");
            AddMapping("Greenwich Standard Time", "Atlantic/St_Helena");
            AddMapping("Greenwich Standard Time", "Africa/Freetown");
            AddMapping("Greenwich Standard Time", "Africa/Dakar");
            AddMapping("Greenwich Standard Time", "Atlantic/St_Helena");
            AddMapping("Greenwich Standard Time", "Africa/Lome");
            AddMapping("Haiti Standard Time", "America/Port-au-Prince");
            AddMapping("Hawaiian Standard Time", "Pacific/Honolulu");
            AddMapping("Hawaiian Standard Time", "Pacific/Rarotonga");
            AddMapping("Hawaiian Standard Time", "Pacific/Tahiti");
            AddMapping("Hawaiian Standard Time", "Pacific/Johnston");
            AddMapping("Hawaiian Standard Time", "Etc/GMT+10");
            AddMapping("India Standard Time", "Asia/Calcutta");
            AddMapping("Iran Standard Time", "Asia/Tehran");
            AddMapping("Israel Standard Time", "Asia/Jerusalem");
            AddMapping("Jordan Standard Time", "Asia/Amman");
            AddMapping("Kaliningrad Standard Time", "Europe/Kaliningrad");
            AddMapping("Korea Standard Time", "Asia/Seoul");
            AddMapping("Libya Standard Time", "Africa/Tripoli");
            AddMapping("Line Islands Standard Time", "Pacific/Kiritimati");
            AddMapping("Line Islands Standard Time", "Etc/GMT-14");
            AddMapping("Lord Howe Standard Time", "Australia/Lord_Howe");
            AddMapping("Magadan Standard Time", "Asia/Magadan");
            AddMapping("Magallanes Standard Time", "America/Punta_Arenas");
            AddMapping("Marquesas Standard Time", "Pacific/Marquesas");
            AddMapping("Mauritius Standard Time", "Indian/Mauritius");
            AddMapping("Mauritius Standard Time", "Indian/Reunion");
            AddMapping("Mauritius Standard Time", "Indian/Mahe");
            AddMapping("Middle East Standard Time", "Asia/Beirut");
            AddMapping("Montevideo Standard Time", "America/Montevideo");
            AddMapping("Morocco Standard Time", "Africa/Casablanca");
            AddMapping("Morocco Standard Time", "Africa/El_Aaiun");
            AddMapping("Morocco Standard Time", "Africa/Casablanca");
            AddMapping("Mountain Standard Time (Mexico)", "America/Chihuahua", "America/Mazatlan");
            AddMapping("Mountain Standard Time", "America/Edmonton", "America/Cambridge_Bay", "America/Inuvik", "America/Yellowknife");
            AddMapping("Mountain Standard Time", "America/Ojinaga");
            AddMapping("Mountain Standard Time", "America/Denver", "America/Boise");
            AddMapping("Mountain Standard Time", "MST7MDT");
            AddMapping("Myanmar Standard Time", "Asia/Rangoon");
            AddMapping("Myanmar Standard Time", "Indian/Cocos");
            AddMapping("Myanmar Standard Time", "Asia/Rangoon");
            AddMapping("N. Central Asia Standard Time", "Asia/Novosibirsk");
            AddMapping("Namibia Standard Time", "Africa/Windhoek");
            AddMapping("Nepal Standard Time", "Asia/Katmandu");
            AddMapping("New Zealand Standard Time", "Antarctica/McMurdo");
            AddMapping("New Zealand Standard Time", "Pacific/Auckland");
            AddMapping("Newfoundland Standard Time", "America/St_Johns");
            AddMapping("Norfolk Standard Time", "Pacific/Norfolk");
            AddMapping("North Asia East Standard Time", "Asia/Irkutsk");
            AddMapping("North Asia Standard Time", "Asia/Krasnoyarsk", "Asia/Novokuznetsk");
            AddMapping("North Korea Standard Time", "Asia/Pyongyang");
            AddMapping("Omsk Standard Time", "Asia/Omsk");
            AddMapping("Pacific SA Standard Time", "America/Santiago");
            AddMapping("Pacific Standard Time (Mexico)", "America/Tijuana", "America/Santa_Isabel");
            AddMapping("Pacific Standard Time", "America/Vancouver");
            AddMapping("Pacific Standard Time", "America/Los_Angeles");
            AddMapping("Pacific Standard Time", "PST8PDT");
            AddMapping("Pakistan Standard Time", "Asia/Karachi");
            AddMapping("Paraguay Standard Time", "America/Asuncion");
            AddMapping("Qyzylorda Standard Time", "Asia/Qyzylorda");
            AddMapping("Romance Standard Time", "Europe/Paris");
            AddMapping("Romance Standard Time", "Europe/Brussels");
            AddMapping("Romance Standard Time", "Europe/Copenhagen");
            AddMapping("Romance Standard Time", "Africa/Ceuta");
            // Africa/Ceuta is already bound by the previous line, so only Europe/Madrid is added
            // by this call.
            AddMapping("Romance Standard Time", "Europe/Madrid", "Africa/Ceuta");
            AddMapping("Russia Time Zone 10", "Asia/Srednekolymsk");
            AddMapping("Russia Time Zone 11", "Asia/Kamchatka", "Asia/Anadyr");
            AddMapping("Russia Time Zone 3", "Europe/Samara");
            AddMapping("Russian Standard Time", "Europe/Moscow", "Europe/Kirov");
            AddMapping("Russian Standard Time", "Europe/Simferopol");
            AddMapping("SA Eastern Standard Time", "America/Cayenne");
            AddMapping("SA Eastern Standard Time", "Antarctica/Rothera", "Antarctica/Palmer");
            AddMapping("SA Eastern Standard Time", "America/Fortaleza", "America/Belem", "America/Maceio", "America/Recife", "America/Santarem");
            AddMapping("SA Eastern Standard Time", "Atlantic/Stanley");
            AddMapping("SA Eastern Standard Time", "America/Cayenne");
            AddMapping("SA Eastern Standard Time", "America/Paramaribo");
            AddMapping("SA Eastern Standard Time", "Etc/GMT+3");
            AddMapping("SA Pacific Standard Time", "America/Bogota");
            AddMapping("SA Pacific Standard Time", "America/Rio_Branco", "America/Eirunepe");
            AddMapping("SA Pacific Standard Time", "America/Coral_Harbour");
            AddMapping("SA Pacific Standard Time", "America/Guayaquil");
            AddMapping("SA Pacific Standard Time", "America/Jamaica");
            AddMapping("SA Pacific Standard Time", "America/Cayman");
            AddMapping("SA Pacific Standard Time", "America/Panama");
            AddMapping("SA Pacific Standard Time", "America/Lima");
            AddMapping("SA Pacific Standard Time", "Etc/GMT+5");
            AddMapping("SA Western Standard Time", "America/La_Paz");
            AddMapping("SA Western Standard Time", "America/Antigua");
            AddMapping("SA Western Standard Time", "America/Anguilla");
            AddMapping("SA Western Standard Time", "America/Aruba");
            AddMapping("SA Western Standard Time", "America/Barbados");
            AddMapping("SA Western Standard Time", "America/St_Barthelemy");
            AddMapping("SA Western Standard Time", "America/La_Paz");
            AddMapping("SA Western Standard Time", "America/Kralendijk");
            AddMapping("SA Western Standard Time", "America/Manaus", "America/Boa_Vista", "America/Porto_Velho");
            AddMapping("SA Western Standard Time", "America/Blanc-Sablon");
            AddMapping("SA Western Standard Time", "America/Curacao");
            AddMapping("SA Western Standard Time", "America/Dominica");
            AddMapping("SA Western Standard Time", "America/Santo_Domingo");
            AddMapping("SA Western Standard Time", "America/Grenada");
            AddMapping("SA Western Standard Time", "America/Guadeloupe");
            AddMapping("SA Western Standard Time", "America/Guyana");
            AddMapping("SA Western Standard Time", "America/St_Kitts");
            AddMapping("SA Western Standard Time", "America/St_Lucia");
            AddMapping("SA Western Standard Time", "America/Marigot");
            AddMapping("SA Western Standard Time", "America/Martinique");
            AddMapping("SA Western Standard Time", "America/Montserrat");
            AddMapping("SA Western Standard Time", "America/Puerto_Rico");
            AddMapping("SA Western Standard Time", "America/Lower_Princes");
            AddMapping("SA Western Standard Time", "America/Port_of_Spain");
            AddMapping("SA Western Standard Time", "America/St_Vincent");
            AddMapping("SA Western Standard Time", "America/Tortola");
            AddMapping("SA Western Standard Time", "America/St_Thomas");
            AddMapping("SA Western Standard Time", "Etc/GMT+4");
            AddMapping("SE Asia Standard Time", "Asia/Bangkok");
            AddMapping("SE Asia Standard Time", "Antarctica/Davis");
            AddMapping("SE Asia Standard Time", "Indian/Christmas");
            AddMapping("SE Asia Standard Time", "Asia/Jakarta", "Asia/Pontianak");
            AddMapping("SE Asia Standard Time", "Asia/Phnom_Penh");
            AddMapping("SE Asia Standard Time", "Asia/Vientiane");
            AddMapping("SE Asia Standard Time", "Asia/Bangkok");
            AddMapping("SE Asia Standard Time", "Asia/Saigon");
            AddMapping("SE Asia Standard Time", "Etc/GMT-7");
            AddMapping("Saint Pierre Standard Time", "America/Miquelon");
            AddMapping("Sakhalin Standard Time", "Asia/Sakhalin");
            AddMapping("Samoa Standard Time", "Pacific/Apia");
            AddMapping("Sao Tome Standard Time", "Africa/Sao_Tome");
            AddMapping("Saratov Standard Time", "Europe/Saratov");
            AddMapping("Singapore Standard Time", "Asia/Singapore");
            AddMapping("Singapore Standard Time", "Asia/Brunei");
            AddMapping("Singapore Standard Time", "Asia/Makassar");
            AddMapping("Singapore Standard Time", "Asia/Kuala_Lumpur", "Asia/Kuching");
            AddMapping("Singapore Standard Time", "Asia/Manila");
            AddMapping("Singapore Standard Time", "Asia/Singapore");
            AddMapping("Singapore Standard Time", "Etc/GMT-8");
            AddMapping("South Africa Standard Time", "Africa/Johannesburg");
            AddMapping("South Africa Standard Time", "Africa/Bujumbura");
            AddMapping("South Africa Standard Time", "Africa/Gaborone");
            AddMapping("South Africa Standard Time", "Africa/Lubumbashi");
            AddMapping("South Africa Standard Time", "Africa/Maseru");
            AddMapping("South Africa Standard Time", "Africa/Blantyre");
            AddMapping("South Africa Standard Time", "Africa/Maputo");
            AddMapping("South Africa Standard Time", "Africa/Kigali");
            AddMapping("South Africa Standard Time", "Africa/Mbabane");
            AddMapping("South Africa Standard Time", "Africa/Lusaka");
            AddMapping("South Africa Standard Time", "Africa/Harare");
            AddMapping("South Africa Standard Time", "Etc/GMT-2");
            AddMapping("South Sudan Standard Time", "Africa/Juba");
            AddMapping("Sri Lanka Standard Time", "Asia/Colombo");
            AddMapping("Sudan Standard Time", "Africa/Khartoum");
            AddMapping("Syria Standard Time", "Asia/Damascus");
            AddMapping("Taipei Standard Time", "Asia/Taipei");
            AddMapping("Tasmania Standard Time", "Australia/Hobart", "Australia/Currie", "Antarctica/Macquarie");
            AddMapping("Tocantins Standard Time", "America/Araguaina");
            AddMapping("Tokyo Standard Time", "Asia/Tokyo");
            AddMapping("Tokyo Standard Time", "Asia/Jayapura");
            AddMapping("Tokyo Standard Time", "Pacific/Palau");
            AddMapping("Tokyo Standard Time", "Asia/Dili");
            AddMapping("Tokyo Standard Time", "Etc/GMT-9");
            AddMapping("Tomsk Standard Time", "Asia/Tomsk");
            AddMapping("Tonga Standard Time", "Pacific/Tongatapu");
            AddMapping("Transbaikal Standard Time", "Asia/Chita");
            AddMapping("Turkey Standard Time", "Europe/Istanbul");
            AddMapping("Turks And Caicos Standard Time", "America/Grand_Turk");
            AddMapping("US Eastern Standard Time", "America/Indianapolis", "America/Indiana/Marengo", "America/Indiana/Vevay");
            AddMapping("US Mountain Standard Time", "America/Phoenix");
            AddMapping("US Mountain Standard Time", "America/Creston", "America/Dawson_Creek", "America/Fort_Nelson");
            AddMapping("US Mountain Standard Time", "America/Hermosillo");
            AddMapping("US Mountain Standard Time", "Etc/GMT+7");
            AddMapping("UTC+12", "Etc/GMT-12");
            AddMapping("UTC+12", "Pacific/Tarawa");
            AddMapping("UTC+12", "Pacific/Majuro", "Pacific/Kwajalein");
            AddMapping("UTC+12", "Pacific/Nauru");
            AddMapping("UTC+12", "Pacific/Funafuti");
            AddMapping("UTC+12", "Pacific/Wake");
            AddMapping("UTC+12", "Pacific/Wallis");
            AddMapping("UTC+13", "Etc/GMT-13");
            AddMapping("UTC+13", "Pacific/Enderbury");
            AddMapping("UTC+13", "Pacific/Fakaofo");
            // Etc/UTC and Etc/GMT resolve through the system id "UTC". A blank name never reaches
            // this table because it returns UTC at the top of GetTimeZoneInfo.
            AddMapping("UTC", "Etc/UTC", "Etc/GMT");
            // Etc/GMT+2 is bound here first. The Mid-Atlantic line at the end can claim it only if
            // "UTC-02" cannot be found on this machine.
            AddMapping("UTC-02", "Etc/GMT+2");
            AddMapping("UTC-02", "America/Noronha");
            AddMapping("UTC-02", "Atlantic/South_Georgia");
            AddMapping("UTC-08", "Etc/GMT+8");
            AddMapping("UTC-08", "Pacific/Pitcairn");
            AddMapping("UTC-09", "Etc/GMT+9");
            AddMapping("UTC-09", "Pacific/Gambier");
            AddMapping("UTC-11", "Etc/GMT+11");
            AddMapping("UTC-11", "Pacific/Pago_Pago");
            AddMapping("UTC-11", "Pacific/Niue");
            AddMapping("UTC-11", "Pacific/Midway");
            AddMapping("Ulaanbaatar Standard Time", "Asia/Ulaanbaatar", "Asia/Choibalsan");
            AddMapping("Venezuela Standard Time", "America/Caracas");
            AddMapping("Vladivostok Standard Time", "Asia/Vladivostok", "Asia/Ust-Nera");
            AddMapping("Volgograd Standard Time", "Europe/Volgograd");
            AddMapping("W. Australia Standard Time", "Australia/Perth");
            AddMapping("W. Central Africa Standard Time", "Africa/Lagos");
            AddMapping("W. Central Africa Standard Time", "Africa/Luanda");
            AddMapping("W. Central Africa Standard Time", "Africa/Porto-Novo");
            AddMapping("W. Central Africa Standard Time", "Africa/Kinshasa");
            AddMapping("W. Central Africa Standard Time", "Africa/Bangui");
            AddMapping("W. Central Africa Standard Time", "Africa/Brazzaville");
            AddMapping("W. Central Africa Standard Time", "Africa/Douala");
            AddMapping("W. Central Africa Standard Time", "Africa/Algiers");
            AddMapping("W. Central Africa Standard Time", "Africa/Libreville");
            AddMapping("W. Central Africa Standard Time", "Africa/Malabo");
            AddMapping("W. Central Africa Standard Time", "Africa/Niamey");
            AddMapping("W. Central Africa Standard Time", "Africa/Ndjamena");
            AddMapping("W. Central Africa Standard Time", "Africa/Tunis");
            AddMapping("W. Central Africa Standard Time", "Etc/GMT-1");
            AddMapping("W. Europe Standard Time", "Europe/Andorra");
            AddMapping("W. Europe Standard Time", "Europe/Vienna");
            AddMapping("W. Europe Standard Time", "Europe/Zurich");
            AddMapping("W. Europe Standard Time", "Europe/Berlin", "Europe/Busingen");
            AddMapping("W. Europe Standard Time", "Europe/Gibraltar");
            AddMapping("W. Europe Standard Time", "Europe/Rome");
            AddMapping("W. Europe Standard Time", "Europe/Vaduz");
            AddMapping("W. Europe Standard Time", "Europe/Luxembourg");
            AddMapping("W. Europe Standard Time", "Europe/Monaco");
            AddMapping("W. Europe Standard Time", "Europe/Malta");
            AddMapping("W. Europe Standard Time", "Europe/Amsterdam");
            AddMapping("W. Europe Standard Time", "Europe/Oslo");
            AddMapping("W. Europe Standard Time", "Europe/Stockholm");
            AddMapping("W. Europe Standard Time", "Arctic/Longyearbyen");
            AddMapping("W. Europe Standard Time", "Europe/San_Marino");
            AddMapping("W. Europe Standard Time", "Europe/Vatican");
            AddMapping("W. Mongolia Standard Time", "Asia/Hovd");
            AddMapping("West Asia Standard Time", "Asia/Tashkent");
            AddMapping("West Asia Standard Time", "Antarctica/Mawson");
            AddMapping("West Asia Standard Time", "Asia/Oral", "Asia/Aqtau", "Asia/Aqtobe", "Asia/Atyrau");
            AddMapping("West Asia Standard Time", "Indian/Maldives");
            AddMapping("West Asia Standard Time", "Indian/Kerguelen");
            AddMapping("West Asia Standard Time", "Asia/Dushanbe");
            AddMapping("West Asia Standard Time", "Asia/Ashgabat");
            // Asia/Tashkent repeats an earlier West Asia line; only Asia/Samarkand is new.
            AddMapping("West Asia Standard Time", "Asia/Tashkent", "Asia/Samarkand");
            AddMapping("West Asia Standard Time", "Etc/GMT-5");
            AddMapping("West Bank Standard Time", "Asia/Hebron", "Asia/Gaza");
            AddMapping("West Pacific Standard Time", "Pacific/Port_Moresby");
            AddMapping("West Pacific Standard Time", "Antarctica/DumontDUrville");
            AddMapping("West Pacific Standard Time", "Pacific/Truk");
            AddMapping("West Pacific Standard Time", "Pacific/Guam");
            AddMapping("West Pacific Standard Time", "Pacific/Saipan");
            AddMapping("West Pacific Standard Time", "Pacific/Port_Moresby");
            AddMapping("West Pacific Standard Time", "Etc/GMT-10");
            AddMapping("Yakutsk Standard Time", "Asia/Yakutsk", "Asia/Khandyga");
            AddMapping("Yukon Standard Time", "America/Whitehorse", "America/Dawson");

            // These trailing lines act as fallbacks. Asia/Kamchatka is bound to "Russia Time Zone
            // 11" earlier, so this id takes it only when that one is missing.
            AddMapping("Kamchatka Standard Time", "Asia/Kamchatka");
            // Etc/GMT+2 keeps its earlier "UTC-02" binding unless that id failed to resolve, in
            // which case this line supplies it.
            AddMapping("Mid-Atlantic Standard Time", "Etc/GMT+2");
        }

        #endregion Static Methods
    }
}
