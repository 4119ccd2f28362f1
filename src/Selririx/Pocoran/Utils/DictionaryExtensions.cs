/*
 * Typed getters for string-keyed object dictionaries. Each goes through TryGet, which treats a
 * null dictionary, a missing key and a null value alike, and returns the caller's default in all
 * three cases. Otherwise the value is converted with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// Dictionary&lt;string, object&gt; から型を揃えて値を取り出す(なければ既定値)
	/// </summary>
	public static class DictionaryExtensions
	{
		private static bool TryGet(IDictionary<string, object> dict, string key, out object value)
		{
			value = null;
			// value != null is checked last, so a key stored with null still falls back to the
			// default.
			return dict != null && dict.TryGetValue(key, out value) && value != null;
		}

		public static long GetLong(this IDictionary<string, object> dict, string key, long defaultValue = 0)
		{
			object value;
			// Conversion errors are not caught: "abc" throws FormatException, and a number beyond
			// long's range throws OverflowException.
			return TryGet(dict, key, out value) ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static int GetInt(this IDictionary<string, object> dict, string key, int defaultValue = 0)
		{
			object value;
			// Convert.ToInt32 rounds doubles half to even: 2.5 becomes 2 and 3.5 becomes 4.
			return TryGet(dict, key, out value) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static float GetFloat(this IDictionary<string, object> dict, string key, float defaultValue = 0f)
		{
			object value;
			return TryGet(dict, key, out value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static bool GetBool(this IDictionary<string, object> dict, string key, bool defaultValue = false)
		{
			object value;
			// A string must read "true" or "false" in any case; numbers map non-zero to true.
			return TryGet(dict, key, out value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static DateTime GetDateTime(this IDictionary<string, object> dict, string key, DateTime defaultValue = default(DateTime))
		{
			object value;
			if (!TryGet(dict, key, out value))
			{
				return defaultValue;
			}
			// A stored DateTime is returned as is; anything else is parsed with invariant-culture
			// rules.
			return value is DateTime ? (DateTime)value : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
		}

		public static string GetString(this IDictionary<string, object> dict, string key, string defaultValue = null)
		{
			object value;
			return TryGet(dict, key, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
		}
	}
}
