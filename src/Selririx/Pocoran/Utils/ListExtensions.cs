/*
 * Null-tolerant emptiness checks and small list helpers: duplicate-free adding, random picking
 * through Unity's generator, and array-to-list copies that turn null into an empty list.
 */
using System.Collections.Generic;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// リスト・配列の拡張
	/// </summary>
	public static class ListExtensions
	{
		public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
		{
			return collection == null || collection.Count == 0;
		}

		public static void AddArray<T>(this List<T> list, T[] array)
		{
			list.AddRange(array);
		}

		public static bool IsNullOrEmpty(this string text)
		{
			return string.IsNullOrEmpty(text);
		}

		public static bool IsNullOrEmpty<T>(this Stack<T> stack)
		{
			return stack == null || stack.Count == 0;
		}

		public static bool IsNullOrEmpty<T>(this Queue<T> queue)
		{
			return queue == null || queue.Count == 0;
		}

		/// <summary>
		/// まだ含まれていなければ追加する
		/// </summary>
		public static bool AddIfNotExists<T>(this List<T> list, T item)
		{
			// Contains uses the element type's default equality, so each call scans the list
			// linearly.
			if (list.Contains(item))
			{
				return false;
			}
			list.Add(item);
			return true;
		}

		/// <summary>
		/// ランダムに1つ(空なら既定値)
		/// </summary>
		public static T GetRandom<T>(this IList<T> list)
		{
			// Random.Range with int bounds excludes the maximum, so for 3 items the index is 0, 1
			// or 2; a null or empty list yields default(T).
			return list.IsNullOrEmpty() ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
		}

		public static List<T> ToList<T>(IEnumerable<T> source)
		{
			return source == null ? new List<T>() : new List<T>(source);
		}

		public static List<T> ToList<T>(this T[] array)
		{
			return ArrayToList(array);
		}

		/// <summary>
		/// 配列をリストにする(null なら空のリスト)
		/// </summary>
		public static List<T> ArrayToList<T>(this T[] array)
		{
			return array == null ? new List<T>() : new List<T>(array);
		}
	}
}
