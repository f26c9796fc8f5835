using System.Linq;
using UnityEngine;

namespace Utils
{
	/// <summary>
	/// The items of an array in an order shuffled when it is made.
	/// </summary>
	public class ShuffleList<T>
	{
		private readonly T[] items;

		public int Count { get { return items.Length; } }
		public T this[ int index ] { get { return items[ index ]; } }

		public ShuffleList( T[] source )
		{
			items = source.ToArray();
			// Fisher-Yates: each position takes a random item from those not placed yet.
			for ( int i = items.Length - 1; i > 0; i-- )
			{
				int j = Random.Range( 0, i + 1 );
				T item = items[ i ];
				items[ i ] = items[ j ];
				items[ j ] = item;
			}
		}
	}
}
