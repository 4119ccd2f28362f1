/*
 * Converts between DateTime values and the strings kept in serialized fields. Null or empty
 * strings map to a default or to null instead of throwing, and a nullable with no value maps to an
 * empty string, so missing dates survive the round trip.
 */
namespace Selririx.Pocoran.Util
{
    using System;
    using UnityEngine;

    public class ValueUtils
    {
        public static DateTime ParseDateTime(string s)
        {
            return ParseDateTime(s, DateTime.MinValue);
        }
        public static DateTime ParseDateTime(string s, DateTime defaultValue)
        {
            if (string.IsNullOrEmpty(s))
            {
                return defaultValue;
            }

            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // parse.
            return DateTime.Parse(s);
        }

        public static DateTime? ParseDateTimeOpt(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }

            return DateTime.Parse(s);
        }
        public static string DateTimeToString(DateTime? v)
        {
            if (!v.HasValue)
            {
                return string.Empty;
            }
            return ValueUtils.DateTimeToString(v.Value);
        }
        public static string DateTimeToString(DateTime v)
        {
            // The default ToString uses the current culture's general format, which has no
            // fractional seconds, so sub-second precision is lost on the round trip.
            return v.ToString();
        }


    }
}
