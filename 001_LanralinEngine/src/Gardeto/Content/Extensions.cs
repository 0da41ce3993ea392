/*
 * List helpers taking a Func predicate: one removes every matching element and returns how many it
 * removed, and the other reports whether any element matches.
 */
using System;
using System.Collections.Generic;

namespace Gardeto.Content
{
    public static class Extensions
    {
        public static int RemoveAll<T>(this List<T> list, Func<T, bool> match)
        {
            int count = 0;

            // Walking from the end keeps the indices still to visit valid after RemoveAt shifts
            // later elements down.
            for (int i = list.Count - 1; i >= 0; --i)
            {
                if (match(list[i]))
                {
                    list.RemoveAt(i);
                    ++count;
                }
            }

            return count;
        }

        public static bool Exists<T>(this List<T> list, Func<T, bool> match)
        {
            for (int count = 0; count < list.Count; count++)
            {
                if (match(list[count]))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
