// Stand-in for the Android host: Android.Runtime attributes and helpers.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing here. Xamarin.Android's version updates the resource id fields of
        /// referenced libraries.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// A mismatched type gives null here, unlike Xamarin.Android, where JavaCast throws an
        /// InvalidCastException.
        /// </summary>
        public static TResult JavaCast<TResult>(this object instance) where TResult : class
        {
            return instance as TResult;
        }
    }

    public class JavaList<T> : Java.Lang.Object, IList<T>
    {
        private readonly List<T> items;

        public JavaList(IEnumerable<T> items)
        {
            this.items = new List<T>(items);
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
