using System.Collections.Generic;

namespace evdaro.RemoteManagement
{
    public static class ListExtensions
    {
        /// <summary>
        /// Moves the item one place up or down; at either end it stays.
        /// </summary>
        public static void Move<T>(this IList<T> list, T item, bool moveUp)
        {
            int index = list.IndexOf(item);
            int newIndex = moveUp ? index - 1 : index + 1;

            if (index < 0 || newIndex < 0 || newIndex >= list.Count)
                return;

            list.RemoveAt(index);
            list.Insert(newIndex, item);
        }
    }
}
