/*
 * Holds a fixed-length array of grid row or column definitions. The array is filled at
 * construction with new instances, so the indexer hands out ready objects. The count cannot change
 * after construction, and the indexer is read-only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static System.Linq.ActionExtensions;

namespace Pelredex.Graphics
{
	/// <summary>
	///   Configures the size of grid items.
	/// </summary>
	/// <typeparam name="TDef">Type of grid item.</typeparam>
	public sealed class Definitions<TDef> : IEnumerable<TDef> where TDef : class, IGridDefinition, new()
	{
		private readonly TDef[] _definitions;

		internal Definitions(int count)
		{
			_definitions = new TDef[count];
			// Each slot gets its own new TDef here, which is why TDef needs the new() constraint.
			count.Times(i => _definitions[i] = new TDef());
		}

		public TDef this[int index]
		{
			get { return _definitions[index]; }
		}

		/// <summary>
		/// For this one-dimensional array, GetLength(0) equals Length.
		/// </summary>
		public int Count => _definitions.GetLength(0);

		#region IEnumerable

		public IEnumerator<TDef> GetEnumerator()
		{
			// The cast makes the array yield a generic IEnumerator<TDef>.
			return ((IEnumerable<TDef>) _definitions).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
