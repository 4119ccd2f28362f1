// Replacement for UniLinq (Unity's LINQ, Enumerable): written from the program's calls; forwards to System.Linq.Enumerable.
// Only files that import UniLinq without System.Linq call these, so the two never meet in one call.
using System;
using System.Collections.Generic;
using System.Linq;
using L = System.Linq.Enumerable;

namespace UniLinq
{
    public static class Enumerable
    {
        public static IEnumerable<int> Range(int start, int count) { return L.Range(start, count); }
        public static IEnumerable<T> Empty<T>() { return L.Empty<T>(); }
        public static IEnumerable<T> Repeat<T>(T element, int count) { return L.Repeat(element, count); }

        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.Where(source, predicate); }
        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, int, bool> predicate) { return L.Where(source, predicate); }
        public static IEnumerable<R> Select<T, R>(this IEnumerable<T> source, Func<T, R> selector) { return L.Select(source, selector); }
        public static IEnumerable<R> Select<T, R>(this IEnumerable<T> source, Func<T, int, R> selector) { return L.Select(source, selector); }
        public static IEnumerable<R> SelectMany<T, R>(this IEnumerable<T> source, Func<T, IEnumerable<R>> selector) { return L.SelectMany(source, selector); }
        public static IEnumerable<R> SelectMany<T, C, R>(this IEnumerable<T> source, Func<T, IEnumerable<C>> collection, Func<T, C, R> result) { return L.SelectMany(source, collection, result); }
        public static IEnumerable<T> SkipWhile<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.SkipWhile(source, predicate); }
        public static IEnumerable<T> TakeWhile<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.TakeWhile(source, predicate); }
        public static IEnumerable<T> Skip<T>(this IEnumerable<T> source, int count) { return L.Skip(source, count); }
        public static IEnumerable<T> Take<T>(this IEnumerable<T> source, int count) { return L.Take(source, count); }
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> first, IEnumerable<T> second) { return L.Concat(first, second); }
        public static IEnumerable<T> Distinct<T>(this IEnumerable<T> source) { return L.Distinct(source); }
        public static IEnumerable<T> Reverse<T>(this IEnumerable<T> source) { return L.Reverse(source); }
        public static IEnumerable<T> Cast<T>(this System.Collections.IEnumerable source) { return L.Cast<T>(source); }
        public static IEnumerable<T> OfType<T>(this System.Collections.IEnumerable source) { return L.OfType<T>(source); }
        public static IOrderedEnumerable<T> OrderBy<T, K>(this IEnumerable<T> source, Func<T, K> key) { return L.OrderBy(source, key); }
        public static IOrderedEnumerable<T> OrderBy<T, K>(this IEnumerable<T> source, Func<T, K> key, IComparer<K> comparer) { return L.OrderBy(source, key, comparer); }
        public static IOrderedEnumerable<T> OrderByDescending<T, K>(this IEnumerable<T> source, Func<T, K> key) { return L.OrderByDescending(source, key); }
        public static IOrderedEnumerable<T> ThenBy<T, K>(this IOrderedEnumerable<T> source, Func<T, K> key) { return L.ThenBy(source, key); }
        public static IOrderedEnumerable<T> ThenByDescending<T, K>(this IOrderedEnumerable<T> source, Func<T, K> key) { return L.ThenByDescending(source, key); }
        public static IEnumerable<IGrouping<K, T>> GroupBy<T, K>(this IEnumerable<T> source, Func<T, K> key) { return L.GroupBy(source, key); }

        public static List<T> ToList<T>(this IEnumerable<T> source) { return L.ToList(source); }
        public static T[] ToArray<T>(this IEnumerable<T> source) { return L.ToArray(source); }
        public static Dictionary<K, T> ToDictionary<T, K>(this IEnumerable<T> source, Func<T, K> key) { return L.ToDictionary(source, key); }
        public static Dictionary<K, V> ToDictionary<T, K, V>(this IEnumerable<T> source, Func<T, K> key, Func<T, V> value) { return L.ToDictionary(source, key, value); }

        public static bool Contains<T>(this IEnumerable<T> source, T value) { return L.Contains(source, value); }
        public static bool Any<T>(this IEnumerable<T> source) { return L.Any(source); }
        public static bool Any<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.Any(source, predicate); }
        public static bool All<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.All(source, predicate); }
        public static int Count<T>(this IEnumerable<T> source) { return L.Count(source); }
        public static int Count<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.Count(source, predicate); }
        public static T First<T>(this IEnumerable<T> source) { return L.First(source); }
        public static T First<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.First(source, predicate); }
        public static T FirstOrDefault<T>(this IEnumerable<T> source) { return L.FirstOrDefault(source); }
        public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.FirstOrDefault(source, predicate); }
        public static T Last<T>(this IEnumerable<T> source) { return L.Last(source); }
        public static T Last<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.Last(source, predicate); }
        public static T LastOrDefault<T>(this IEnumerable<T> source) { return L.LastOrDefault(source); }
        public static T LastOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.LastOrDefault(source, predicate); }
        public static T ElementAt<T>(this IEnumerable<T> source, int index) { return L.ElementAt(source, index); }
        public static T Min<T>(this IEnumerable<T> source) { return L.Min(source); }
        public static R Min<T, R>(this IEnumerable<T> source, Func<T, R> selector) { return L.Min(source, selector); }
        public static T Max<T>(this IEnumerable<T> source) { return L.Max(source); }
        public static R Max<T, R>(this IEnumerable<T> source, Func<T, R> selector) { return L.Max(source, selector); }
        public static int Sum<T>(this IEnumerable<T> source, Func<T, int> selector) { return L.Sum(source, selector); }
        public static float Sum<T>(this IEnumerable<T> source, Func<T, float> selector) { return L.Sum(source, selector); }
        public static T Aggregate<T>(this IEnumerable<T> source, Func<T, T, T> func) { return L.Aggregate(source, func); }
        public static A Aggregate<T, A>(this IEnumerable<T> source, A seed, Func<A, T, A> func) { return L.Aggregate(source, seed, func); }
    }
}
