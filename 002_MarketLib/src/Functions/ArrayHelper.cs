/*
 * Runs an action on each element of an array, in index order.
 */
using System;

namespace Market.Lib.Functions
{
    public static class ArrayHelper
    {
        public static void ForEach<T>(T[] array, Action<T> action)
        {
            foreach (T item in array)
                action(item);
        }
    }
}
