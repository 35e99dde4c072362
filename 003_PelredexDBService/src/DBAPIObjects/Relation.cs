/*
 * Serializable pairing of a stored object with one key value, used to address records by a key
 * number.
 */
using System;
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DBService.DBAPIObjects
{
	[DBContract]
	public class Relation <T,TKey> 
	{
		[DBMember]
		public T Object { get; private set; }

		[DBMember]
		public TKey KeyValue { get; private set; }

		public Relation(T obj, TKey keyValue)
		{
			Object = obj;
			KeyValue = keyValue;
		}

		public Relation()
		{
		}
	}
}
