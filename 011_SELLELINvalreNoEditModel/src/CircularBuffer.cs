/*
 * Keeps at most a fixed number of the most recently added items in first-in, first-out order,
 * using a Queue<T> whose count never goes above _size. Add drops the oldest item when the buffer
 * is full. Read removes the oldest item and Peek only returns it; both give default(T) when the
 * buffer is empty.
 */
using System;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel
{
    public class CircularBuffer<T> : ICloneable
    {
        private Queue<T> _queue;
        private int _size;

        public CircularBuffer(int size)
        {
            _queue = new Queue<T>(size);
            _size = size;
        }

        public void Add(T obj)
        {
            // When the buffer is full, the oldest item is dropped before the new one goes in: with
            // size 3 holding a,b,c, Add(d) leaves b,c,d.
            if (_queue.Count == _size)
            {
                _queue.Dequeue();
                _queue.Enqueue(obj);
            }
            else
            {
                _queue.Enqueue(obj);
            }
        }

        public T Read()
        {
            if (_queue.Count > 0)
                return _queue.Dequeue();
            return default(T);
        }

        public T Peek()
        {
            if (_queue.Count > 0)
                return _queue.Peek();
            return default(T);
        }

        public void Clear()
        {
            _queue.Clear();
        }

        public object Clone()
        {
            // MemberwiseClone copies the fields, then _queue is copied so the clone and the original
            // hold separate queues (the items themselves are not cloned).
            var clone = (CircularBuffer<T>)this.MemberwiseClone();
            clone._queue = new Queue<T>(_queue);
            return clone;
        }
    }
}
