/*
 * Reads and writes ComponentShape elements as XML for the modeling store, and also reads and
 * writes references to them as moniker elements. When reading, TryCreateInstance checks the
 * current tag and either creates a ComponentShape from its Id attribute or hands off to the
 * serializer of a derived class found by tag name; Read then fills in attributes, extensions and
 * nested child elements. Moniker reading follows the same path, keyed by moniker tag instead of
 * element tag. The two tag lookup tables are built on first use, shared across calls and cleared
 * by Reset. Writing emits the element with its Id, properties, extensions and children, and
 * WriteMoniker emits a moniker carrying the same Id text.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;

using Pelredex.TorlaVo;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Custom serializer for <see cref="ComponentShape"/> domain class.
	/// </summary>
	public class ComponentShapeSerializer : NodeShapeSerializer
	{
		// This dictionary stores DomainClassInfo for all the derived classes of ComponentShape class.
		private Dictionary<string, DomainClassInfo> derivedClasses;
		/// <summary>
		/// Maps the MonikerTagName of each ComponentShape descendant that has a serializer to its
		/// class info. It stays null until the first unrecognized moniker tag arrives, and Reset
		/// sets it back to null.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;

		#region Constructor, Reset
        /// <summary>
        /// ComponentShapeSerializer Constructor
        /// </summary>
		public ComponentShapeSerializer()
		{
		}

        /// <summary>
        /// Reset
        /// </summary>
		public override void Reset()
		{
			// Dropping both cached tables makes the next lookup rebuild them from the directory
			// and partition in use at that time.
			base.Reset();
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}

		#region Serializer constants
        /// <summary>
        /// XmlTagName
        /// </summary>
		public override string XmlTagName
		{
			// This tag is written by Write and compared against by TryCreateInstance, so changing
			// it means files written with the old tag are no longer recognized as ComponentShape
			// elements.
			[DebuggerStepThrough]
			get { return "componentShape"; }
		}

        /// <summary>
        /// MonikerTagName
        /// </summary>
		public override string MonikerTagName
		{
			// The moniker tag is written by WriteMoniker and matched by TryCreateMonikerInstance;
			// keeping the two in step lets references round-trip.
			[DebuggerStepThrough]
			get { return "componentShapeMoniker"; }
		}

        /// <summary>
        /// MonikerAttributeName
        /// </summary>
		public override string MonikerAttributeName
		{
			// This is the attribute that moniker reading and writing use for the Id.
			// CreateInstance and Write use the literal "Id" instead of this property.
			[DebuggerStepThrough]
			get { return "Id"; }
		}

		#endregion
		#endregion

		#region Deserialization

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="serializationContext"></param>
        /// <param name="element"></param>
        /// <param name="reader"></param>
		public override void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");
			Debug.Assert(reader != null);
			if (reader == null) throw new ArgumentNullException("reader");

			// Attributes are read before any children. If reading them fails, child processing is
			// skipped, but the final Skip still runs so the caller's reader moves past this
			// element.
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);

			if (!serializationContext.Result.Failed)
			{
				// A self-closed element has no children to process, so control goes straight to
				// the final Skip.
				if (!reader.IsEmptyElement)
				{
					// Move to first xml child element (property and role elements).
					SerializationUtilities.SkipToFirstChild(reader);

					// Process "extension=" attribute.
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

					// Read NestedChildShapes, if present.
					while (!serializationContext.Result.Failed
						&& !reader.EOF
						&& reader.NodeType == XmlNodeType.Element)
					{
						// Try reading NestedChildShapes now.
						ReadElements(serializationContext, element, reader);

						// Anything still sitting on an element after ReadElements has returned was
						// not recognized. It is reported and skipped so the loop moves forward
						// instead of meeting the same element again.
						if (!serializationContext.Result.Failed
							&& !reader.EOF
							&& reader.NodeType == XmlNodeType.Element)
						{
							// Unexpected element.
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);

							// Skip to next sibling.
							SerializationUtilities.Skip(reader);
						}
					}
				}
			}

			// Move to next sibling.
			SerializationUtilities.Skip(reader);
		}

        /// <summary>
        /// TryCreateInstance
        /// </summary>
        /// <param name="serializationContext"></param>
        /// <param name="reader"></param>
        /// <param name="partition"></param>
        /// <returns></returns>
		public override ModelElement TryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(reader != null);
			if (reader == null) throw new ArgumentNullException("reader");
			Debug.Assert(partition != null);
			if (partition == null) throw new ArgumentNullException("partition");

			ModelElement result = null;
			// Null is returned when the context has already failed, at end of input, or when the
			// reader is not on an element; to the caller this means the element was not handled
			// here.
			if (!serializationContext.Result.Failed
				&& !reader.EOF
				&& reader.NodeType == XmlNodeType.Element)
			{
				string localName = reader.LocalName;
				// An exact tag match, compared with the current culture, creates a plain
				// ComponentShape through this serializer's own CreateInstance.
				if (String.Compare(localName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					result = this.CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// The lookup table is built lazily the first time a tag other than this
					// class's own tag is seen, and it is reused after that.
					if (this.derivedClasses == null)
						this.ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);

					Debug.Assert(this.derivedClasses != null);
					DomainClassInfo derivedClass = null;
					// When the tag belongs to a derived class, that class's serializer creates the
					// instance so that the right subtype is built. A tag that no descendant claims
					// falls through and returns null.
					if (this.derivedClasses.TryGetValue(localName, out derivedClass)
						&& derivedClass != null)
					{
						ComponentShapeSerializer derivedSerializer
							= serializationContext.Directory.GetSerializer(derivedClass.Id) as ComponentShapeSerializer;
						Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						result = derivedSerializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			return result;
		}

        /// <summary>
        /// CreateInstance
        /// </summary>
        /// <param name="serializationContext"></param>
        /// <param name="reader"></param>
        /// <param name="partition"></param>
        /// <returns></returns>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			// The Id text becomes the new element's Guid. If it is missing or empty, a fresh Guid
			// is generated and a MissingId message is recorded, but the shape is still created.
			// Text that cannot be parsed is reported through InvalidPropertyValue and the method
			// returns null.
			string qualifiedName = reader.GetAttribute("Id");
			try
			{
				Guid id;
				if (String.IsNullOrEmpty(qualifiedName))
				{
					id = System.Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					// The Guid constructor throws FormatException for text that is not a valid
					// Guid, and the catch blocks below turn that into a recorded message.
					id = new Guid(qualifiedName);
				}
				// The Id is assigned when the element is constructed, so monikers that carry the
				// same Guid text can refer to this shape.
				return new ComponentShape(partition, new PropertyAssignment(ElementFactory.IdPropertyAssignment, id));
			}
			catch (ArgumentNullException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), qualifiedName);
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), qualifiedName);
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), qualifiedName);
			}
			return null;
		}

		/// <summary>
		/// Fills derivedClasses with every descendant of the ComponentShape domain class, keyed by
		/// its serializer's XmlTagName. It leaves out abstract classes, classes with no registered
		/// serializer and classes with an empty tag name.
		/// </summary>
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClasses == null);
			// The comparer uses the current culture so that lookups agree with the String.Compare
			// check in TryCreateInstance.
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			// Get an instance of the DomainClassInfo object for ComponentShape.
			DomainClassInfo modelRootDomainClass = domainDataDirectory.GetDomainClass(ComponentShape.DomainClassId);
			Debug.Assert(modelRootDomainClass != null, "Cannot find DomainClassInfo for ModelRoot!");

			// Enumerate all of its derived classes.
            System.Collections.ObjectModel.ReadOnlyCollection<DomainClassInfo> derivedClassesList = modelRootDomainClass.AllDescendants;

			if (derivedClassesList != null)
			{				
				foreach (DomainClassInfo derivedClass in derivedClassesList)
				{
					Type implementationClass = derivedClass.ImplementationClass;
					// Abstract implementation classes cannot be instantiated, so they never become
					// targets for element creation.
					if (!implementationClass.IsAbstract)
					{
						DomainClassXmlSerializer derivedClassSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
						if (derivedClassSerializer != null)
						{
							string derivedClassTagName = derivedClassSerializer.XmlTagName;
							if (!string.IsNullOrEmpty(derivedClassTagName))
							{
								// Two different classes shouldn't have the same XmlTagName!
								Debug.Assert(!this.derivedClasses.ContainsKey(derivedClassTagName));
								// Dictionary.Add throws ArgumentException if two descendants
								// report the same tag. The assert above only reports this case in
								// debug builds.
								this.derivedClasses.Add(derivedClassTagName, derivedClass);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// TryCreateMonikerInstance
        /// </summary>
        /// <param name="serializationContext"></param>
        /// <param name="reader"></param>
        /// <param name="sourceRolePlayer"></param>
        /// <param name="relDomainClassId"></param>
        /// <param name="partition"></param>
        /// <returns></returns>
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
			// The same gate as in TryCreateInstance applies here: a failed context, end of input
			// or a non-element node yields null.
			if (!serializationContext.Result.Failed
				&& !reader.EOF
				&& reader.NodeType == XmlNodeType.Element)
			{
				string localName = reader.LocalName;
				if (String.Compare(localName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					result = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					if (this.derivedClassMonikers == null)
						this.ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);

					Debug.Assert(this.derivedClassMonikers != null);
					DomainClassInfo derivedClass = null;
					// A moniker tag owned by a descendant is passed to that descendant's
					// serializer, which builds the Moniker.
					if (this.derivedClassMonikers.TryGetValue(localName, out derivedClass)
						&& derivedClass != null)
					{
						ComponentShapeSerializer derivedSerializer
							= serializationContext.Directory.GetSerializer(derivedClass.Id) as ComponentShapeSerializer;
						Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						result = derivedSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer,
																	   relDomainClassId, partition);
					}
				}
			}
			return result;
		}

        /// <summary>
        /// CreateMonikerInstance
        /// </summary>
        /// <param name="serializationContext"></param>
        /// <param name="reader"></param>
        /// <param name="sourceRolePlayer"></param>
        /// <param name="relDomainClassId"></param>
        /// <param name="partition"></param>
        /// <returns></returns>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			// The Id is read through the serialization helper, which takes the source role player
			// as an argument. A missing or empty value records MissingMoniker and returns null, so
			// no Moniker is created.
			string value = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);
			if (String.IsNullOrEmpty(value))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				return null;
			}

			try
			{
				// The parsed Guid is rewritten in "D" form, which is lowercase hex with hyphens
				// and no braces. Braced or differently cased input therefore yields the same text
				// that CalculateQualifiedName produces for the element.
				Guid id = new Guid(value);

				// Normalize the qualified name.
				value = id.ToString("D", System.Globalization.CultureInfo.CurrentCulture);

				// The key combines the normalized Id, the relationship class and the
				// ComponentShape class inside this partition's store.
				Moniker result = new Moniker(new MonikerKey(value, relDomainClassId, ComponentShape.DomainClassId, partition.Store), partition.Store);
				// The file location and, when the reader supplies IXmlLineInfo, the line and
				// column are stored on the moniker, so later messages about it can point at the
				// source position.
				result.Location = serializationContext.Location;
				IXmlLineInfo xmlLineInfo = reader as IXmlLineInfo;
				if (xmlLineInfo != null)
				{
					result.Line = xmlLineInfo.LineNumber;
					result.Column = xmlLineInfo.LinePosition;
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

		/// <summary>
		/// Builds derivedClassMonikers from the ComponentShape descendants, keyed by
		/// MonikerTagName. Unlike the element table it does not check IsAbstract. Entries are
		/// skipped only when there is no serializer or the tag is empty.
		/// </summary>
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClassMonikers == null);
			this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			// Get an instance of the DomainClassInfo object for ComponentShape.
			DomainClassInfo modelRootDomainClass = domainDataDirectory.GetDomainClass(ComponentShape.DomainClassId);
			Debug.Assert(modelRootDomainClass != null, "Cannot find DomainClassInfo for ModelRoot!");
            System.Collections.ObjectModel.ReadOnlyCollection<DomainClassInfo> derivedClassesList = modelRootDomainClass.AllDescendants;

			if (derivedClassesList != null)
			{				
				foreach (DomainClassInfo derivedClass in derivedClassesList)
				{
					DomainClassXmlSerializer derivedClassSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
					if (derivedClassSerializer != null)
					{
						string derivedClassTagName = derivedClassSerializer.MonikerTagName;
						if (!string.IsNullOrEmpty(derivedClassTagName))
						{
							// Two different classes shouldn't have the same MonikerTagName!
							Debug.Assert(!this.derivedClassMonikers.ContainsKey(derivedClassTagName));
							// As with the element table, a duplicate moniker tag makes Add throw
							// ArgumentException outside debug builds.
							this.derivedClassMonikers.Add(derivedClassTagName, derivedClass);
						}
					}
				}
			}
		}
		#endregion

		#region Serialization

        /// <summary>
        /// WriteMoniker
        /// </summary>
        /// <param name="serializationContext"></param>
        /// <param name="element"></param>
        /// <param name="writer"></param>
        /// <param name="sourceRolePlayer"></param>
        /// <param name="relSerializer"></param>
		public override void WriteMoniker(SerializationContext serializationContext, ModelElement element, XmlWriter writer, ModelElement sourceRolePlayer, DomainRelationshipXmlSerializer relSerializer)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");
			Debug.Assert(writer != null);
			if (writer == null) throw new ArgumentNullException("writer");
			Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null) throw new ArgumentNullException("sourceRolePlayer");
			Debug.Assert(relSerializer != null);
			if (relSerializer == null) throw new ArgumentNullException("relSerializer");

			// The qualified name is the element's Guid in "D" form, which matches the text that
			// CreateMonikerInstance normalizes incoming monikers to.
			string qualifiedName = this.CalculateQualifiedName(serializationContext.Directory, element);
			Debug.Assert(!String.IsNullOrEmpty(qualifiedName));

			writer.WriteStartElement(this.MonikerTagName);
			// The value is written under MonikerAttributeName, the same attribute that
			// CreateMonikerInstance reads back.
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, qualifiedName);
			writer.WriteEndElement();
		}

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="serializationContext"></param>
        /// <param name="element"></param>
        /// <param name="writer"></param>
        /// <param name="rootElementSettings"></param>
		public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");
			Debug.Assert(writer != null);
			if (writer == null) throw new ArgumentNullException("writer");

			// With a target namespace, the element is opened in that namespace and the domain
			// model namespace declarations are written on it. Otherwise it is written without a
			// namespace.
			if (rootElementSettings != null && !String.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(this.XmlTagName);
			}

			// Version.ToString(4) requires all four version components to be defined; otherwise it
			// throws ArgumentException.
			if (rootElementSettings != null && rootElementSettings.Version != null)
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

			// Write id attribute value.
			writer.WriteAttributeString("Id", element.Id.ToString("D", System.Globalization.CultureInfo.CurrentCulture));

			// The Id attribute is written first, followed by the other properties as attributes,
			// which mirrors Read taking attributes before child elements.
			this.WritePropertiesAsAttributes(serializationContext, element, writer);

			// Extensions are written only when root settings are given and nothing has failed so
			// far.
			if (rootElementSettings != null
				&& !serializationContext.Result.Failed)
			{
				// Write "extends" attribute.
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}

			// Children are skipped once the context has failed, but WriteEndElement still runs, so
			// the element is always closed.
			if (!serializationContext.Result.Failed)
			{
				this.WriteElements(serializationContext, element, writer);
			}

			writer.WriteEndElement();
		}
		#endregion

		#region Misc

        /// <summary>
        /// CalculateQualifiedName
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="element"></param>
        /// <returns></returns>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null) throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");

			// The element is expected to be a ComponentShape. Its Guid in "D" form serves as the
			// qualified name used inside monikers.
			ComponentShape instance = element as ComponentShape;
			Debug.Assert(instance != null, "Expecting an instance of ComponentShape!");

			return instance.Id.ToString("D", System.Globalization.CultureInfo.CurrentCulture);
		}

        /// <summary>
        /// GetMonikerQualifier
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="element"></param>
        /// <returns></returns>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null) throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");

			// The qualifier is empty, so a moniker is identified by the Guid alone.
			return String.Empty;
		}
		#endregion
	}
}
