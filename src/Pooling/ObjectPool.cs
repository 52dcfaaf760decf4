using System;
using System.Collections.Generic;

namespace Pooling
{
    /// <summary>
    /// Reuses objects: Allocate hands out a free one, or a new one when none is free, and Reclaim
    /// resets it and takes it back.
    /// </summary>
    public class ObjectPool<T> where T : class, new()
    {
        Stack<T> free = new Stack<T>();
        Action<T> reset;

        public ObjectPool(int size, Action<T> reset)
        {
            this.reset = reset;
            for (int i = 0; i < size; i++)
            {
                free.Push(new T());
            }
        }

        public T Allocate()
        {
            return free.Count > 0 ? free.Pop() : new T();
        }

        public void Reclaim(T value)
        {
            if (reset != null)
            {
                reset(value);
            }
            free.Push(value);
        }
    }
}
