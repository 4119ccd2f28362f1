/*
 * Reads JSON with Unity's JsonUtility, which rejects a top-level array, by wrapping array text as
 * an object's items field; other text yields one element.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// JsonUtilityで配列のJSONを読むための補助
	/// </summary>
	public static class JsonUtilityHelper
	{
		[Serializable]
		private class Wrapper<T>
		{
			public T[] items;
		}

		public static T[] DeserializeForArray<T>(string json)
		{
			// Only the check skips leading whitespace; the untrimmed text is what gets parsed.
			string text = json.TrimStart();
			if (!text.StartsWith("["))
			{
				return new T[] { JsonUtility.FromJson<T>(json) };
			}
			Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>("{\"items\":" + json + "}");
			return wrapper.items ?? new T[0];
		}

		public static List<T> DeserializeForList<T>(string json)
		{
			return new List<T>(DeserializeForArray<T>(json));
		}
	}
}
