namespace Pelredex.TorlaVo
{
	using System;
	using System.Globalization;
	using System.Resources;
	using System.Xml;

	using Microsoft.VisualStudio.Modeling;

	/// <summary>
	/// Adds the messages of a load or save to its serialization result. The texts come from the
	/// domain model's resources, under the name of the method that reports them; an error makes
	/// the result fail, a warning does not.
	/// </summary>
	public static class ComponentsSerializationBehaviorSerializationMessages
	{
		/// <summary>
		/// The resources holding the message texts.
		/// </summary>
		public static ResourceManager ResourceManager
		{
			get { return TorlaVoDomainModel.SingletonResourceManager; }
		}

		private static void AddMessage(SerializationContext serializationContext, XmlReader reader, SerializationMessageKind kind, string key, params object[] args)
		{
			SerializationUtilities.AddMessage(serializationContext, kind, string.Format(CultureInfo.CurrentCulture, ResourceManager.GetString(key), args), reader);
		}

		private static void AddMessage(SerializationResult serializationResult, Moniker moniker, SerializationMessageKind kind, string key)
		{
			serializationResult.AddMessage(new SerializationMessage(kind, string.Format(CultureInfo.CurrentCulture, ResourceManager.GetString(key), moniker),
				moniker.Location, moniker.Line, moniker.Column));
		}

		/// <summary>
		/// A child element the serializer does not know; it is skipped.
		/// </summary>
		public static void UnexpectedXmlElement(SerializationContext serializationContext, XmlReader reader)
		{
			AddMessage(serializationContext, reader, SerializationMessageKind.Warning, "UnexpectedXmlElement", reader.LocalName);
		}

		/// <summary>
		/// An element without an Id attribute, which was given a new Id.
		/// </summary>
		public static void MissingId(SerializationContext serializationContext, XmlReader reader, Guid newId)
		{
			AddMessage(serializationContext, reader, SerializationMessageKind.Warning, "MissingId", reader.LocalName, newId);
		}

		/// <summary>
		/// An attribute value that cannot be read as its type, where the value is needed.
		/// </summary>
		public static void InvalidPropertyValue(SerializationContext serializationContext, XmlReader reader, string propertyName, Type propertyType, string value)
		{
			AddMessage(serializationContext, reader, SerializationMessageKind.Error, "InvalidPropertyValue", value, propertyName, propertyType.Name);
		}

		/// <summary>
		/// An attribute value that cannot be read as its type; the property keeps its value.
		/// </summary>
		public static void IgnoredPropertyValue(SerializationContext serializationContext, XmlReader reader, string propertyName, Type propertyType, string value)
		{
			AddMessage(serializationContext, reader, SerializationMessageKind.Warning, "IgnoredPropertyValue", value, propertyName, propertyType.Name);
		}

		/// <summary>
		/// A reference element without its moniker attribute.
		/// </summary>
		public static void MissingMoniker(SerializationContext serializationContext, XmlReader reader, string monikerAttributeName)
		{
			AddMessage(serializationContext, reader, SerializationMessageKind.Error, "MissingMoniker", reader.LocalName, monikerAttributeName);
		}

		/// <summary>
		/// A relationship element that names no target.
		/// </summary>
		public static void DanglingRelationship(SerializationContext serializationContext, XmlReader reader, string relationshipName)
		{
			AddMessage(serializationContext, reader, SerializationMessageKind.Error, "DanglingRelationship", relationshipName);
		}

		/// <summary>
		/// A relationship written in short form where the full form is expected; it is still read.
		/// </summary>
		public static void ExpectingFullFormRelationship(SerializationContext serializationContext, XmlReader reader, Type relationshipType)
		{
			AddMessage(serializationContext, reader, SerializationMessageKind.Warning, "ExpectingFullFormRelationship", relationshipType.Name);
		}

		/// <summary>
		/// A relationship written in full form where the short form is expected; it is still read.
		/// </summary>
		public static void ExpectingShortFormRelationship(SerializationContext serializationContext, XmlReader reader, Type relationshipType)
		{
			AddMessage(serializationContext, reader, SerializationMessageKind.Warning, "ExpectingShortFormRelationship", relationshipType.Name);
		}

		/// <summary>
		/// A reference to an element of a class that cannot be referred to.
		/// </summary>
		public static void CannotMonikerizeElement(SerializationContext serializationContext, string className)
		{
			AddMessage(serializationContext, null, SerializationMessageKind.Error, "CannotMonikerizeElement", className);
		}

		/// <summary>
		/// A moniker that names no element of the model.
		/// </summary>
		public static void UnresolvedMoniker(SerializationResult serializationResult, Moniker moniker)
		{
			AddMessage(serializationResult, moniker, SerializationMessageKind.Error, "UnresolvedMoniker");
		}

		/// <summary>
		/// A moniker naming an element that already plays the role in another link.
		/// </summary>
		public static void MonikerResolvedToDuplicateLink(SerializationResult serializationResult, Moniker moniker)
		{
			AddMessage(serializationResult, moniker, SerializationMessageKind.Warning, "MonikerResolvedToDuplicateLink");
		}

		/// <summary>
		/// Two elements with the same moniker, e.g. two components of one name.
		/// </summary>
		public static void AmbiguousMoniker(SerializationContext serializationContext, string moniker, ModelElement element1, ModelElement element2)
		{
			AddMessage(serializationContext, null, SerializationMessageKind.Error, "AmbiguousMoniker", moniker,
				SerializationUtilities.GetElementName(element1), SerializationUtilities.GetElementName(element2));
		}
	}
}
