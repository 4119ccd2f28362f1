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

        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.Where(source, predicate); }
        public static IEnumerable<R> Select<T, R>(this IEnumerable<T> source, Func<T, R> selector) { return L.Select(source, selector); }
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> first, IEnumerable<T> second) { return L.Concat(first, second); }
        public static IOrderedEnumerable<T> OrderBy<T, K>(this IEnumerable<T> source, Func<T, K> key) { return L.OrderBy(source, key); }
        public static IOrderedEnumerable<T> OrderBy<T, K>(this IEnumerable<T> source, Func<T, K> key, IComparer<K> comparer) { return L.OrderBy(source, key, comparer); }
        public static IOrderedEnumerable<T> OrderByDescending<T, K>(this IEnumerable<T> source, Func<T, K> key) { return L.OrderByDescending(source, key); }

        public static List<T> ToList<T>(this IEnumerable<T> source) { return L.ToList(source); }
        public static T[] ToArray<T>(this IEnumerable<T> source) { return L.ToArray(source); }

        public static bool Contains<T>(this IEnumerable<T> source, T value) { return L.Contains(source, value); }
        public static bool Any<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.Any(source, predicate); }
        public static int Count<T>(this IEnumerable<T> source) { return L.Count(source); }
        public static T First<T>(this IEnumerable<T> source) { return L.First(source); }
        public static T First<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.First(source, predicate); }
        public static T FirstOrDefault<T>(this IEnumerable<T> source) { return L.FirstOrDefault(source); }
        public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return L.FirstOrDefault(source, predicate); }
        public static T Last<T>(this IEnumerable<T> source) { return L.Last(source); }
        public static T ElementAt<T>(this IEnumerable<T> source, int index) { return L.ElementAt(source, index); }
        public static R Min<T, R>(this IEnumerable<T> source, Func<T, R> selector) { return L.Min(source, selector); }
        public static R Max<T, R>(this IEnumerable<T> source, Func<T, R> selector) { return L.Max(source, selector); }
        public static T Aggregate<T>(this IEnumerable<T> source, Func<T, T, T> func) { return L.Aggregate(source, func); }
    }
}
