/*
 * Builds a protobuf-net RuntimeTypeModel by reflection from types marked with the configured
 * contract, member and key attributes, and serializes through it. GetProtobufSerializer keeps one
 * instance per closed generic pair of T and AppType. It stores the attribute types in static
 * fields, then CreateTypeModel walks T, its custom generic arguments, the types of its marked
 * members and its subclasses in the same assembly, numbering fields and subtypes as it goes. The
 * shared types list records registered types so repeats and reference cycles end the walk.
 * Serialize and Deserialize use that one static model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Pelredex.DBService.DBAPIObjects;
using Pelredex.DBService.DBAttributes;
using Pelredex.DBService.Serializer;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Pelredex.DBService.ProtobufSerializer
{
	class ProtobufSerializer<T, AppType> : Serializer<T, AppType> where T : class, new()
	{
		/// <summary>
		/// Types already registered; a type is appended after its fields are added but before its
		/// member types are walked, so a member of its own type ends the recursion.
		/// </summary>
		static List<Type> types;

		protected static Type DbContractAttributeType;
		protected static Type DbMemberAttributeType;
		protected static Type DbKeyAttributeType;

		static ProtobufSerializer<T, AppType> instance = null;

		private static RuntimeTypeModel TypeModel { get; set; }

		internal static ProtobufSerializer<T, AppType> GetProtobufSerializer( Type dbContractAttributeType, Type dbMemberAttributeType, Type dbKeyAttributeType)
		{
			if (instance == null)
			{
				DBAttributesInit(dbContractAttributeType, dbMemberAttributeType, dbKeyAttributeType);

				// The attribute types must be stored first because AddTypeToTypeModel reads them;
				// on failure instance stays null and the next call rebuilds the model.
				if (CreateTypeModel())
				{
					instance = new ProtobufSerializer<T, AppType>();

					return instance;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return instance;
			}
		}






		internal static void DBAttributesInit(Type dbContractAttributeType, Type dbMemberAttributeType, Type dbKeyAttributeType)
		{
			DbContractAttributeType = dbContractAttributeType;
			DbMemberAttributeType = dbMemberAttributeType;
			DbKeyAttributeType = dbKeyAttributeType;
		}

		internal override bool Serialize<U>(Stream stream, U obj)
		{
			// Always reports true; a failure inside protobuf-net surfaces as an exception.
			TypeModel.Serialize(stream, obj);

			return true;
		}

		internal override U Deserialize<U>(Stream stream)
		{
			return (U)TypeModel.Deserialize(stream, null, typeof(U));
		}

		/// <summary>
		/// Uses the attribute type passed in, not the stored one; true when any public property or
		/// field of T carries it.
		/// </summary>
		internal static bool IsKeyedType(Type dbKeyAttributeType)
		{
			bool todoOK = false;
			IEnumerable<MemberInfo> members = GetMemberInfos(typeof(T));
			if (members != null)
			{
				members = members.Where(m => m.GetCustomAttributes(dbKeyAttributeType, false).Count() > 0);
				if (members.Count() > 0)
				{
					todoOK = true;
				}
			}

			return todoOK;
		}

		/// <summary>
		/// Returns null when T has no public members or none is keyed, but an empty list when keyed
		/// members exist and none is declared exactly as TKey. Example: with an int key numbered 1
		/// and a string key numbered 2, GetKeysInfos&lt;string&gt;() yields one entry, named after
		/// the string member, with number 2.
		/// </summary>
		internal static IEnumerable<KeyInfo<TKey>> GetKeysInfos<TKey>()
		{
			List<KeyInfo<TKey>> res = null;

			IEnumerable<MemberInfo> members = GetMemberInfos(typeof(T));
			if (members != null)
			{
				members = members.Where(m => m.GetCustomAttributes(DbKeyAttributeType, false).Count() > 0);
				if (members.Count() > 0)
				{
					res = new List<KeyInfo<TKey>>();

					foreach (MemberInfo member in members)
					{
						Type type = null;
						if (member.MemberType == MemberTypes.Property)
						{
							type = ((PropertyInfo)member).PropertyType;
						}
						else if (member.MemberType == MemberTypes.Field)
						{
							type = ((FieldInfo)member).FieldType;
						}
						else
						{
							return null; 
						}

						if (type.Equals(typeof(TKey)))
						{
							Attribute dbKeyAtrribute = (Attribute)member.GetCustomAttributes(DbKeyAttributeType, false)[0]; ;
							int keyNumber = ((IDBKey)dbKeyAtrribute).KeyNumber;
							bool keyUniqueness = ((IDBKey)dbKeyAtrribute).KeyUniqueness;

							res.Add(new KeyInfo<TKey> { KeyName = member.Name, KeyNumber = keyNumber, KeyUniqueness = keyUniqueness });
						}
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Registers one more type into the built model; returns false once TypeModel has been
		/// cleared.
		/// </summary>
		internal bool AddType<TSubClass>()
		{
			if (TypeModel != null)
			{
				Type type = typeof(TSubClass);
				return AddTypeToTypeModel(types, TypeModel, type);
			}

			return false;
		}

		static bool CreateTypeModel()
		{
			Type type = typeof(T);
			TypeModel = ProtoBuf.Meta.TypeModel.Create();
			types = new List<Type>();
			return AddTypeToTypeModel(types, TypeModel, type);
		}

		/// <summary>
		/// A type already listed returns true at once. Custom generic arguments are registered
		/// before the type itself, and a custom type needs the configured contract attribute or
		/// DBContractAttribute, otherwise the result is false.
		/// </summary>
		static bool AddTypeToTypeModel(List<Type> types, RuntimeTypeModel typeModel, Type type)
		{
			bool needAdd = true;
			foreach (Type t in types)
			{
				if (t == type)
				{
					needAdd = false;
				}
			}

			if (needAdd)
			{
				IEnumerable<Type> args = GetGenericArguments(type);
				if (args != null)
				{
					foreach (Type t in args)
					{
						if (IsCustomType(t))
						{
							if (!AddTypeToTypeModel(types, typeModel, t))
							{
								return false;
							}
						}
					}
				}

				if (IsCustomType(type))
				{
					if (type.GetCustomAttributes(DbContractAttributeType, false).Count() > 0 || type.GetCustomAttributes(typeof(DBContractAttribute), false).Count() > 0)
					{
						MetaType metaType = null;
						IEnumerable<MemberInfo> members = GetMemberInfos(type);
						if (members != null)
						{
							members = members.Where(m => m.GetCustomAttributes(DbMemberAttributeType, false).Count() > 0);
							// Members marked with the configured member attribute are used; only
							// when none are does DBMemberAttribute decide.
							members = members.Count() == 0 ? GetMemberInfos(type).Where(m => m.GetCustomAttributes(typeof(DBMemberAttribute), false).Count() > 0) : members;

							if (members.Count() > 0)
							{
								#region Add fields to metaType

								// Fields are numbered from 1 in reflection order, properties
								// before fields: Relation gets Object as 1 and KeyValue as 2.
								int currentFieldIndex = 0;
								metaType = typeModel.Add(type, true);
								foreach (MemberInfo member in members)
								{
									Type fieldType = null;
									if (member.MemberType == MemberTypes.Property)
									{
										fieldType = ((PropertyInfo)member).PropertyType;
									}
									else if (member.MemberType == MemberTypes.Field)
									{
										fieldType = ((FieldInfo)member).FieldType;
									}
									else
									{
										return false;
									}

									// OverwriteList makes deserialization replace a collection
									// instead of appending to one the constructor created.
									bool overwriteList = IsEnumerable(fieldType);
									ValueMember valueMember = metaType.AddField(++currentFieldIndex, member.Name);
									if (overwriteList)
									{
										valueMember.OverwriteList = true;
									}
								}

								#endregion

								types.Add(type);

								#region Add all DBMembers types
								foreach (MemberInfo member in members)
								{
									Type fieldType = null;
									if (member.MemberType == MemberTypes.Property)
									{
										fieldType = ((PropertyInfo)member).PropertyType;
									}
									else if (member.MemberType == MemberTypes.Field)
									{
										fieldType = ((FieldInfo)member).FieldType;
									}
									else
									{
										return false;
									}

									// Walks custom member types and library collections; for a
									// List<Foo> member the recursion registers Foo as a generic
									// argument, then accepts List itself at the collection branch.
									// Members such as int are not walked.
									if (IsCustomType(fieldType) || !IsCustomType(fieldType) && IsEnumerable(fieldType))
									{
										if (!AddTypeToTypeModel(types, typeModel, fieldType))
										{
											return false;
										}
									}
								}
								#endregion

							}
						}
						else
						{
							// A contract type with no public properties or fields is registered
							// with no fields.
							metaType = typeModel.Add(type, true);
							types.Add(type);
						}

						#region Add sub classes
						AddSubTypes(types, typeModel, metaType, type); 
						#endregion

						return true;
					}
					else
					{
						return false;
					}

				}
				else if (IsEnumerable(type))
				{
					// Library collections such as List<> or string need no entry; protobuf-net
					// handles them itself.
					return true;
				}
				else
				{
					// A library type that is not a collection clears the shared model, so later
					// AddType calls return false.
					TypeModel = null;
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Registers each direct subclass in the type's assembly as a protobuf subtype, numbered
		/// one past the highest field or subtype number. Example: base fields 1 and 2 with no
		/// subtypes give 3; a second subclass then gets 4; with neither fields nor subtypes the tie
		/// gives 1. Returns false when the assembly holds no subclass.
		/// </summary>
		static bool AddSubTypes(List<Type> types, RuntimeTypeModel typeModel, MetaType metaType, Type type)
		{
			Assembly assembly = Assembly.GetAssembly(type);
			bool isGenericType = type.IsGenericType;
			IEnumerable<Type> subClasses = assembly.GetTypes().Where(t => isGenericType ? IsSubclassOfGeneric(t, type) : t.IsSubclassOf(type));
			if (subClasses != null && subClasses.Count() != 0)
			{
				foreach (Type subType in subClasses)
				{
					if (subType.BaseType.Name == type.Name)
					{
						Type subTypeToAdd = subType;
						// A generic subclass definition is closed with the base's generic
						// arguments, so it must take the same type parameters.
						if (isGenericType)
						{
							subTypeToAdd = subType.MakeGenericType(type.GetGenericArguments());
						}

						int baseIndex = 0;
						ValueMember[] baseFields = metaType.GetFields();
						if (baseFields != null && baseFields.Count() != 0)
						{
							baseIndex = baseFields.Select(f => f.FieldNumber).Max() + 1;
						}

						int subIndex = 0;
						SubType[] subTypes = metaType.GetSubtypes();
						if (subTypes != null && subTypes.Count() != 0)
						{
							subIndex = subTypes.Select(sb => sb.FieldNumber).Max() + 1;
						}

						int fieldNumber = 0;
						if (baseIndex != subIndex)
						{
							fieldNumber = baseIndex > subIndex ? baseIndex : subIndex;
						}
						else
						{
							fieldNumber = ++baseIndex;
						}

						metaType.AddSubType(fieldNumber, subTypeToAdd);

						if (!AddTypeToTypeModel(types, typeModel, subTypeToAdd))
						{
							return false;
						}
					}
				}
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Only the immediate base type is examined, by name, so generic arity is part of the
		/// match, as in Relation`2.
		/// </summary>
		static bool IsSubclassOfGeneric(Type type, Type genericType)
		{
			Type baseType = type.BaseType;
			while (baseType != null)
			{
				return baseType.Name == genericType.Name;
			}

			return false;
		}

		/// <summary>
		/// GetProperties and GetFields without flags return public members, with properties listed
		/// first; null, not an empty sequence, comes back when there are none.
		/// </summary>
		internal static IEnumerable<MemberInfo> GetMemberInfos(Type type)
		{
			PropertyInfo[] properties = type.GetProperties();
			FieldInfo[] fields = type.GetFields();
			IEnumerable<MemberInfo> res = null;

			if (properties.Count() > 0 && fields.Count() > 0)
			{
				res = properties.Concat<MemberInfo>(fields);
			}
			else if (properties.Count() == 0 && fields.Count() > 0)
			{
				res = fields;
			}
			else if (properties.Count() > 0 && fields.Count() == 0)
			{
				res = properties;
			}

			return res;
		}

		/// <summary>
		/// Checks if type is custom class.
		/// </summary>
		/// <param name="type">Checked class</param>
		/// <returns>True if type is custiom class</returns>
		static bool IsCustomType(Type type)
		{
            // A namespace containing System, Microsoft or FSharp anywhere counts as library; of
            // the rest, classes, enums and non-primitive structs other than decimal count as
            // custom.
            string typeNamespace = type.Namespace;
            if (!typeNamespace.Contains("System") && !typeNamespace.Contains("Microsoft") && !typeNamespace.Contains("FSharp"))
            {
                if (type.IsClass || type.IsEnum || type.IsValueType && !type.IsEnum && !type.IsPrimitive && type != typeof(decimal))
                {
                    return true;
                }
            }

			return false;
		}

		static IEnumerable<Type> GetGenericArguments(Type type)
		{
			Type[] args = type.GetGenericArguments();
			if (args.Count() != 0)
			{
				return args;
			}
			else
			{
				return null;
			}
		}

		static bool IsEnumerable(Type type)
		{
			// The case-insensitive name lookup matches System.Collections.IEnumerable, so string
			// and every generic collection count.
			return type.GetInterface("ienumerable", true) != null;
		}


		/// <summary>
		/// Private, so instances come only from GetProtobufSerializer.
		/// </summary>
		private ProtobufSerializer()
		{
		}
	}
}
