/*
 * Gives each thread a lazily created Random seeded from tick count and thread id, and uses it for
 * an in-place Fisher–Yates shuffle of a list.
 */
using System.Collections.Generic;
using System;
using System.Collections;

namespace Lanralin.Engine
{
    public static class ThreadSafeRandom
    {
        [ThreadStatic]
        private static Random Local;

        public static Random ThisThreadsRandom
        {
            get { return Local ?? (Local = new Random(Environment.TickCount * 31 + System.Threading.Thread.CurrentThread.ManagedThreadId)); }
        }
    }

    static class MyExtensions
    {
        public static void Shuffle<T>(this IList<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                // k lies in 0..n, so an item may stay in place; lists with fewer than two items
                // are left as they are.
                int k = ThreadSafeRandom.ThisThreadsRandom.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
