/*
 * A fixed-size stack kept in a ring buffer: once it is full, each push overwrites the oldest entry
 * instead of growing the buffer, and Count stops at Capacity.
 */
using System;

namespace System.Collections
{
	public class LimitedStack<T>
	{
		#region Fields

		Int32 _currentposition;
		readonly T[] _array;

		#endregion Fields

		#region Constructors

		public LimitedStack (Int32 bufferSize)
		{
			_array = new T[bufferSize];
			_currentposition = 0;
			Capacity = bufferSize;
			Count = 0;
		}

		#endregion Constructors

		#region Properties

		public Int32 Capacity { get; private set; }
		public Int32 Count { get; private set; }

		#endregion Properties

		public void Push(T item)
		{
			// The index moves before the write, so it always marks the top item; with capacity 3,
			// pushing A, B, C, D writes slots 1, 2, 0, 1, and D replaces A.
			_currentposition = (_currentposition + 1) % Capacity;
			_array[_currentposition] = item;
			if (Count < Capacity)
				Count += 1;
		}

		public T Pop()
		{
			if (Count == 0)
				throw new InvalidOperationException("stack is empty");

			var obj = _array[_currentposition];
			_array[_currentposition] = default(T);
			// Adding Capacity before subtracting keeps the index non-negative when stepping back
			// from slot 0.
			_currentposition = (_currentposition + Capacity - 1) % Capacity;
			Count -= 1;

			return obj;
		}

		public T Peek()
		{
			if (Count == 0)
				throw new InvalidOperationException("stack is empty");

			return _array[_currentposition];
		}

		public Boolean IsEmpty()
		{ return Count == 0; }

		public void Clear()
		{
			Count = 0;
			for (Int32 i = 0; i < Capacity; i++)
				_array[i] = default(T);
		}
	}
}
