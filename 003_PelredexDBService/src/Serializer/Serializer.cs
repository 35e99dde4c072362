/*
 * Abstract stream serialization contract implemented by ProtobufSerializer; U must be a reference
 * type with a parameterless constructor.
 */
using System.IO;
using Pelredex.DBService.DBAPIObjects;
using Pelredex.DBService.DBAttributes;
using Pelredex.DBService.ProtobufSerializer;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Pelredex.DBService.Serializer
{
	abstract class Serializer<T, AppType> where T : class, new()
	{
		internal abstract bool Serialize<U>(Stream stream, U obj) where U : class, new();

		internal abstract U Deserialize<U>(Stream stream) where U : class, new();
	}
}
