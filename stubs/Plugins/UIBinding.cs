// Replacement for the UIBinding plug-in: the bound pages' base class, bindable properties, list items and lists.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UIBinding
{
    /// <summary>
    /// Empty here, so pages deriving from it bind no views.
    /// </summary>
    public class MonoBehaviourContext : MonoBehaviour
    {
    }

    public class ItemContext
    {
        public Action<ItemContext> OnItemClick;

        public int PositionIndex { get; internal set; }
    }

    public class Property<T>
    {
        private T value;

        public Property()
        {
        }

        public Property(T value)
        {
            this.value = value;
        }

        public T GetValue()
        {
            return value;
        }

        public void SetValue(T value)
        {
            this.value = value;
        }

        // force: tell bound views even when the value is unchanged; no views are bound here, so it changes nothing.
        public void SetValue(T value, bool force)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Only keeps the items and their PositionIndex; nothing shows them as a list, as the plug-in's
    /// bound lists do.
    /// </summary>
    public class Collection<T> : IEnumerable<T> where T : ItemContext
    {
        private readonly List<T> items = new List<T>();

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(T item)
        {
            item.PositionIndex = items.Count;
            items.Add(item);
        }

        public void Remove(T item)
        {
            items.Remove(item);
            for (int i = 0; i < items.Count; i++)
            {
                items[i].PositionIndex = i;
            }
        }

        public void Clear()
        {
            items.Clear();
        }

        public T GetItem(int index)
        {
            return items[index];
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
