// Stand-in for the object pool of the DordaLio.Utils library, which no package registry serves
// here: it keeps up to capacity returned objects and hands them out again before it makes new ones.
using System;
using System.Collections.Generic;

namespace DordaLio.Utils
{
    public class Pool<T>
    {
        private readonly Func<T> factory;
        private readonly int capacity;
        private readonly Stack<T> items = new Stack<T>();

        public Pool(Func<T> factory, int capacity)
        {
            this.factory = factory;
            this.capacity = capacity;
        }

        public T Pick()
        {
            return items.Count > 0 ? items.Pop() : factory();
        }

        public void PutRange(IEnumerable<T> returned)
        {
            foreach (T item in returned)
            {
                if (items.Count >= capacity)
                    break;
                items.Push(item);
            }
        }
    }
}
