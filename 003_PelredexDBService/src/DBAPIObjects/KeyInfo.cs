/*
 * Holds one key of a stored type: its value, number, uniqueness flag and name, all marked
 * DBMember.
 */
namespace Pelredex.DBService.DBAPIObjects
{
	using Pelredex.DBService.DBAttributes;
	[DBContract]
	internal class KeyInfo<KeyType>
	{
		[DBMember]
		public KeyType KeyValue { get; set; }
		[DBMember]
		public int KeyNumber { get; set; }
		[DBMember]
		public bool KeyUniqueness { get; set; }
		[DBMember]
		public string KeyName { get; set; }

		internal KeyInfo(KeyType keyValue, int keyNumber = 1, bool keyUniqueness = true)
		{
			KeyValue = keyValue;
			KeyNumber = keyNumber;
			KeyUniqueness = keyUniqueness;
		}

		/// <summary>
		/// Defaults match the other constructor (number 1, unique); neither constructor sets
		/// KeyName, so it starts null.
		/// </summary>
		public KeyInfo()
		{
			KeyNumber = 1;
			KeyUniqueness = true;
		}
	}
}
