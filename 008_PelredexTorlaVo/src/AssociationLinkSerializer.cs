/*
 * Loads and saves AssociationLink shapes, and references to them, as XML in a Visual Studio
 * modeling store. On load, TryCreateInstance matches the element's tag against this class or one
 * of its descendants and hands creation to that class's serializer. CreateInstance builds the
 * shape from its Id attribute, and Read then fills its properties, extensions and child elements.
 * References are read by TryCreateMonikerInstance into a store moniker keyed by the normalized Id,
 * and WriteMoniker writes them as a moniker element carrying that Id. The only state is two tag
 * lookup tables, built on first need and dropped by Reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Serializer for the connector shape AssociationLink, which draws a Connection. The shape is
	/// identified by its Id; the connection it presents is written as its moniker by the base.
	/// </summary>
	public class AssociationLinkSerializer : ShapeElementSerializer
	{
		/// <summary>
		/// Maps the element tag of each concrete descendant class to that class; built on the first
		/// unknown tag seen by TryCreateInstance.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses;
		/// <summary>
		/// Maps the moniker tag of each descendant class, abstract ones included, to that class;
		/// built on the first unknown tag seen by TryCreateMonikerInstance.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;

		public AssociationLinkSerializer()
		{
		}

		/// <summary>
		/// Drops both lookup tables; the next lookup rebuilds them from the serializer directory
		/// and partition then in use.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}

		#region Serializer constants

		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get { return "associationLink"; }
		}

		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get { return "associationLinkMoniker"; }
		}

		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get { return "Id"; }
		}

		#endregion

		#region Deserialization

		/// <summary>
		/// Reads the element the reader is on into an already created shape: attributes first,
		/// then, for a non-empty element, extensions and child elements until the end tag, the end
		/// of input or a failure.
		/// </summary>
		public override void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");
			Debug.Assert(reader != null);
			if (reader == null) throw new ArgumentNullException("reader");

			this.ReadPropertiesFromAttributes(serializationContext, element, reader);
			if (!serializationContext.Result.Failed && !reader.IsEmptyElement)
			{
				SerializationUtilities.SkipToFirstChild(reader);
				TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);
				// ReadElements consumes the children it knows; if the reader still stands on an
				// element afterwards, nothing claimed it, so it is reported and skipped and the
				// loop tries again with the next sibling.
				while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
				{
					// The base reads the connection's moniker.
					ReadElements(serializationContext, element, reader);
					if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
						SerializationUtilities.Skip(reader);
					}
				}
			}
			// Moves the reader past this element on every path, failure included, so the caller
			// resumes at its next sibling.
			SerializationUtilities.Skip(reader);
		}

		/// <summary>
		/// Returns null without reporting anything when the current node is not an element, a
		/// failure is already recorded, or the tag belongs neither to AssociationLink nor to a
		/// concrete descendant.
		/// </summary>
		public override ModelElement TryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(reader != null);
			if (reader == null) throw new ArgumentNullException("reader");
			Debug.Assert(partition != null);
			if (partition == null) throw new ArgumentNullException("partition");

			ModelElement result = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string localName = reader.LocalName;
				if (string.Compare(localName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					result = this.CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					if (this.derivedClasses == null)
						this.derivedClasses = ConstructLookupTable(serializationContext, partition.DomainDataDirectory, false);
					DomainClassInfo derivedClass = null;
					if (this.derivedClasses.TryGetValue(localName, out derivedClass) && derivedClass != null)
					{
						// The descendant's own serializer creates the instance, so its
						// CreateInstance override decides how the Id is read and which class is
						// built.
						AssociationLinkSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as AssociationLinkSerializer;
						Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						result = derivedSerializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a new AssociationLink in the partition with the Id taken from the Id attribute;
		/// properties are left to Read.
		/// </summary>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			string idString = reader.GetAttribute("Id");
			try
			{
				Guid id;
				// A missing or empty Id is not fatal: a fresh Guid is used and a MissingId message
				// records it.
				if (string.IsNullOrEmpty(idString))
				{
					id = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					// Any form the Guid constructor accepts works, for example 32 hex digits with
					// or without hyphens or braces; text it rejects throws, and the handlers below
					// report it and return null.
					id = new Guid(idString);
				}
				return new AssociationLink(partition, new PropertyAssignment(ElementFactory.IdPropertyAssignment, id));
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idString);
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idString);
			}
			return null;
		}

		/// <summary>
		/// Maps the element (or moniker) tags of AssociationLink's descendants to their classes;
		/// only concrete classes are kept for element tags.
		/// </summary>
		private static Dictionary<string, DomainClassInfo> ConstructLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory, bool monikers)
		{
			Dictionary<string, DomainClassInfo> table = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo rootClass = domainDataDirectory.GetDomainClass(AssociationLink.DomainClassId);
			Debug.Assert(rootClass != null, "Cannot find DomainClassInfo for AssociationLink!");
			foreach (DomainClassInfo derivedClass in rootClass.AllDescendants)
			{
				// Abstract classes are dropped only for element tags: an element tag leads to
				// CreateInstance, which cannot build an abstract class, while a moniker tag only
				// produces a key.
				if (!monikers && derivedClass.ImplementationClass.IsAbstract)
					continue;
				DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
				// Descendants without a serializer, or whose serializer has no tag of the wanted
				// kind, are left out, and their tags are then not recognized.
				string tagName = serializer == null ? null : (monikers ? serializer.MonikerTagName : serializer.XmlTagName);
				if (!string.IsNullOrEmpty(tagName))
				{
					// Two descendants with the same tag trip this assert in debug builds, and Add
					// throws on the duplicate in any build.
					Debug.Assert(!table.ContainsKey(tagName));
					table.Add(tagName, derivedClass);
				}
			}
			return table;
		}

		/// <summary>
		/// Mirror of TryCreateInstance for references: this class's moniker tag is handled here, a
		/// descendant's moniker tag is handed to that descendant's serializer, and anything else
		/// yields null.
		/// </summary>
		public override Moniker TryCreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(reader != null);
			if (reader == null) throw new ArgumentNullException("reader");
			Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null) throw new ArgumentNullException("sourceRolePlayer");
			Debug.Assert(partition != null);
			if (partition == null) throw new ArgumentNullException("partition");

			Moniker result = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string localName = reader.LocalName;
				if (string.Compare(localName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					result = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					if (this.derivedClassMonikers == null)
						this.derivedClassMonikers = ConstructLookupTable(serializationContext, partition.DomainDataDirectory, true);
					DomainClassInfo derivedClass = null;
					if (this.derivedClassMonikers.TryGetValue(localName, out derivedClass) && derivedClass != null)
					{
						AssociationLinkSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as AssociationLinkSerializer;
						Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						result = derivedSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}
			return result;
		}

		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			string value = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);
			if (string.IsNullOrEmpty(value))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				return null;
			}
			try
			{
				// Reformats the Guid in D form, so a braced or bare 32-digit spelling becomes the
				// 36-character hyphenated form and the key matches the Id that
				// CalculateQualifiedName writes for the shape, however the file spelled it.
				value = new Guid(value).ToString("D", CultureInfo.CurrentCulture);
				// The key names the relationship being read, AssociationLink as the target class,
				// and the store; the moniker is not resolved here.
				Moniker result = new Moniker(new MonikerKey(value, relDomainClassId, AssociationLink.DomainClassId, partition.Store), partition.Store);
				result.Location = serializationContext.Location;
				// Line and column are copied onto the moniker only when the reader tracks line
				// information.
				IXmlLineInfo lineInfo = reader as IXmlLineInfo;
				if (lineInfo != null)
				{
					result.Line = lineInfo.LineNumber;
					result.Column = lineInfo.LinePosition;
				}
				return result;
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(Guid), value);
				return null;
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(Guid), value);
				return null;
			}
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Writes a reference as an empty associationLinkMoniker element whose Id attribute is the
		/// shape's D-form Guid, the form CreateMonikerInstance parses back.
		/// </summary>
		public override void WriteMoniker(SerializationContext serializationContext, ModelElement element, XmlWriter writer, ModelElement sourceRolePlayer, DomainRelationshipXmlSerializer relSerializer)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");
			Debug.Assert(writer != null);
			if (writer == null) throw new ArgumentNullException("writer");

			writer.WriteStartElement(this.MonikerTagName);
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, this.CalculateQualifiedName(serializationContext.Directory, element));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the shape in full form: start tag, optional namespace and dslVersion, Id,
		/// properties, extensions, then child elements; the end tag is written even when a failure
		/// has been recorded.
		/// </summary>
		public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");
			Debug.Assert(writer != null);
			if (writer == null) throw new ArgumentNullException("writer");

			// A schema namespace, with the domain model namespaces, is declared only when root
			// settings supply one.
			if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(this.XmlTagName);
			}
			// dslVersion is written with all four version components, for example 1.0.0.0.
			if (rootElementSettings != null && rootElementSettings.Version != null)
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

			writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));
			this.WritePropertiesAsAttributes(serializationContext, element, writer);
			// Extensions are written only when root settings are given and no failure has been
			// recorded; the child elements below need only the latter.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}
			if (!serializationContext.Result.Failed)
			{
				this.WriteElements(serializationContext, element, writer);
			}
			writer.WriteEndElement();
		}

		#endregion

		#region Misc

		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null) throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");

			// The shape's Id is its qualified name.
			return element.Id.ToString("D", CultureInfo.CurrentCulture);
		}

		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null) throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");

			// The qualifier is always empty, because the Guid alone identifies the shape.
			return string.Empty;
		}

		#endregion
	}
}
