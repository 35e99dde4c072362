using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Serializer for OutPortShape
	/// </summary>
	public class OutPortShapeSerializer : NodeShapeSerializer
	{
		#region Private DerivedClass to Tag lookup
		private Dictionary<string, DomainClassInfo> derivedClasses;
		#endregion // Private DerivedClass to Tag lookup

		#region Private DerivedClassMoniker to Tag lookup
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;
		#endregion // Private DerivedClassMoniker to Tag lookup

		#region Constructor
		/// <summary>
		/// OutPortShapeSerializer Constructor
		/// </summary>
		public OutPortShapeSerializer() : base()
		{
		}
		#endregion // Constructor

		#region Reset method
		/// <summary>
		/// Reset any internal state that might have been left over from
		/// a previous serialization/deserialization operation.
		/// </summary>
		public override void Reset()
		{
			// The lookup tables are cleared here because they depend on the directory of one run;
			// they are rebuilt lazily on next use.
			base.Reset();
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}
		#endregion // Reset method

		#region XmlTagName property
		/// <summary>
		/// The name of the primary XML element representing an
		/// instance of OutPortShape
		/// </summary>
		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get
			{
				return "outPortShape";
			}
		}
		#endregion // XmlTagName property

		#region MonikerTagName property
		/// <summary>
		/// The name of the XML element used when serializing a moniker for
		/// an instance of OutPortShape
		/// </summary>
		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get
			{
				return "outPortShapeMoniker";
			}
		}
		#endregion // MonikerTagName property

		#region MonikerAttributeName property
		/// <summary>
		/// The name of the XML element used to contain the moniker
		/// for this type.
		/// </summary>
		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get
			{
				return "Id";
			}
		}
		#endregion // MonikerAttributeName property

		#region Read method
		/// <summary>
		/// Read element tree from xml
		/// </summary>
		/// <param name="serializationContext">Serialization context</param>
		/// <param name="element">instance to update</param>
		/// <param name="reader">xml to read values from</param>
		public override void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			Debug.Assert(serializationContext != null);
			if(serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}
			Debug.Assert(element != null);
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}
			Debug.Assert(reader != null);
			if(reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);
			// Child elements are read only if the attributes were read without failure; the
			// element is skipped in either case.
			if (!serializationContext.Result.Failed)
			{
				// An empty element such as <outPortShape Id="..."/> has no children, so skipping
				// to the first child would move the reader into the following sibling.
				if (!reader.IsEmptyElement)
				{
					SerializationUtilities.SkipToFirstChild(reader);
					// Read extensions
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

					// The loop ends on the first failure, at end of input, or when the reader
					// reaches the parent's end tag rather than a child element.
					while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						ReadElements(serializationContext, element, reader);
						// ReadElements stops at the first child it does not recognise; the unknown
						// element is reported and skipped so the loop can continue with the next
						// sibling instead of stopping.
						if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
						{
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
							SerializationUtilities.Skip(reader);
						}
					}
				}
			}
			// Runs on every path, including early failure and empty elements, so the reader always
			// ends past this element and the caller's loop does not re-read the same start tag.
			SerializationUtilities.Skip(reader);
		}
		#endregion // Read method

		#region TryCreateInstance method
		/// <summary>
		/// Given the current state of the XmlReader, create an instance of the
		/// ModelElement that is represented by that state.
		/// </summary>
		/// <param name="serializationContext">Serialization context</param>
		/// <param name="reader">Xml reader</param>
		/// <param name="partition">Partition</param>
		/// <returns>Instance of OutPortShape</returns>
		public override ModelElement TryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if(serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}
			Debug.Assert(reader != null);
			if(reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			Debug.Assert(partition != null);
			if(partition == null)
			{
				throw new ArgumentNullException("partition");
			}
			ModelElement element = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				String tagName = reader.LocalName;
				// Only the exact tag creates an OutPortShape directly; any other tag is looked up
				// among the concrete derived classes.
				if (String.Compare(tagName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					element = CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// The lookup table is built lazily on first use and dropped again by Reset, so
					// it always reflects the directory of the current serialization run.
					if(derivedClasses == null)
					{
						ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
					}
					Debug.Assert(this.derivedClasses != null);
					DomainClassInfo classInfo;
					// Tags that name no concrete descendant give a null result, which the caller
					// treats as "not an OutPortShape element" rather than as an error.
					if (derivedClasses.TryGetValue(tagName, out classInfo) && classInfo != null)
					{
						// The cast assumes every concrete descendant is serialized by a subclass
						// of this serializer, so that the subclass creates its own shape type.
						OutPortShapeSerializer declaredSerializer = serializationContext.Directory.GetSerializer(classInfo.Id) as OutPortShapeSerializer;
						Debug.Assert(declaredSerializer != null, "Cannot find serializer for " + classInfo.Name + "!");
						element = declaredSerializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			return element;
		}
		#endregion // TryCreateInstance method

		#region CreateInstance method
		/// <summary>
		/// Create an instance of OutPortShape with appropriate
		/// property set.
		/// </summary>
		/// <param name="serializationContext">Serialization context</param>
		/// <param name="reader">Xml reader</param>
		/// <param name="partition">Partition</param>
		/// <returns>New instance of OutPortShape</returns>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			string id = reader.GetAttribute("Id");
			Guid newId;
			try
			{
				// A missing or empty Id is not fatal: a fresh Guid is generated and a warning is
				// reported, so the shape still loads but gets a new identity.
				if (String.IsNullOrEmpty(id))
				{
					newId = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, newId);
				}
				else
				{
					// The Guid constructor throws FormatException for text that is not a Guid and
					// OverflowException for components out of range; both are reported below and
					// give a null result.
					newId = new Guid(id);
				}
				// The parsed Id is given to the new shape so that monikers elsewhere in the file
				// that use this Id resolve to it.
				return new OutPortShape(partition, new PropertyAssignment(ElementFactory.IdPropertyAssignment, newId));
			}
			catch (ArgumentNullException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), id);
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), id);
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), id);
			}
			// Returns null only after an invalid-Id report, so callers must expect a missing
			// element when the Id cannot be parsed.
			return null;
		}
		#endregion // CreateInstance method

		#region ConstructDerivedClassesLookupTable method
		/// <summary>
		/// Maps the XML tag of each concrete descendant of OutPortShape to its domain class, so
		/// that derived shapes found under this serializer can be created.
		/// </summary>
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClasses == null);
			// Keys are XML tag names; derived serializers that report no tag are left out, and a
			// duplicate tag fails the debug assertion before Add throws.
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo domainClassInfo = domainDataDirectory.GetDomainClass(OutPortShape.DomainClassId);
			Debug.Assert(domainClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> descendants = domainClassInfo.AllDescendants;
			if (descendants != null)
			{
				foreach (DomainClassInfo descendant in descendants)
				{
					Type type = descendant.ImplementationClass;
					// Abstract classes cannot be instantiated, so they never take part in element
					// creation.
					if (!type.IsAbstract)
					{
						DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(descendant.Id);
						if (serializer != null)
						{
							string tagName = serializer.XmlTagName;
							if (!String.IsNullOrEmpty(tagName))
							{
								Debug.Assert(!this.derivedClasses.ContainsKey(tagName));
								this.derivedClasses.Add(tagName, descendant);
							}
						}
					}
				}
			}
		}
		#endregion // ConstructDerivedClassesLookupTable method

		#region TryCreateMonikerInstance method
		/// <summary>
		/// Given the current state of the XmlReader, create a Moniker instance that
		/// is represented by that state.
		/// </summary>
		/// <param name="serializationContext">Serialization context</param>
		/// <param name="reader">Xml reader</param>
		/// <param name="sourceRolePlayer">Source role player</param>
		/// <param name="relDomainClassId">Relationship DomainClass Id</param>
		/// <param name="partition">Partition</param>
		/// <returns>Instance of OutPortShape's Moniker</returns>
		public override Moniker TryCreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if(serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}
			Debug.Assert(reader != null);
			if(reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			Debug.Assert(sourceRolePlayer != null);
			if(sourceRolePlayer == null)
			{
				throw new ArgumentNullException("sourceRolePlayer");
			}
			Debug.Assert(partition != null);
			if(partition == null)
			{
				throw new ArgumentNullException("partition");
			}
			Moniker moniker = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				String tagName = reader.LocalName;
				// Monikers use their own tag, outPortShapeMoniker, separate from the element tag,
				// and dispatch to derived serializers through a separate table.
				if (String.Compare(tagName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					moniker = CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					if(derivedClassMonikers == null)
					{
						ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					}
					Debug.Assert(derivedClassMonikers != null);
					DomainClassInfo classInfo;
					if (derivedClassMonikers.TryGetValue(tagName, out classInfo) && classInfo != null)
					{
						OutPortShapeSerializer declaredSerializer = serializationContext.Directory.GetSerializer(classInfo.Id) as OutPortShapeSerializer;
						Debug.Assert(declaredSerializer != null, "Cannot find serializer for " + classInfo.Name + "!");
						moniker = declaredSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}
			return moniker;
		}
		#endregion // TryCreateMonikerInstance method

		#region CreateMonikerInstance method
		/// <summary>
		/// Create an instance of OutPortShape's Moniker
		/// </summary>
		/// <param name="serializationContext">Serialization context</param>
		/// <param name="reader">Xml reader</param>
		/// <param name="sourceRolePlayer">Source role player</param>
		/// <param name="relDomainClassId">Relationship DomainClass Id</param>
		/// <param name="partition">Partition</param>
		/// <returns>New instance of OutPortShape moniker</returns>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			string idString = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);
			// An empty or missing reference attribute gives a missing-moniker report and a null
			// moniker instead of an exception.
			if (String.IsNullOrEmpty(idString))
			{
				// Using MonikerAttributeName as the AttributeName, because the 'Debuggability' group of messages
				// only defines XmlMissingIdAttribute and XmlInvalidIdAttribute, which
				// produce messages which specifically refer to an "Id" attribute.
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				return null;
			}
			else
			{
				try
				{
					// The Id is parsed and written back in "D" form, for example 32 hex digits in
					// groups 8-4-4-4-12 with hyphens, so that references written in other Guid
					// formats match the same key.
					Guid guid = new Guid(idString);
					idString = guid.ToString("D", CultureInfo.CurrentCulture);
					// The moniker is only a reference; it is resolved to the real shape later by
					// its key of Id, relationship and class.
					Moniker moniker = new Moniker(new MonikerKey(idString, relDomainClassId, OutPortShape.DomainClassId, partition.Store), partition.Store);
					moniker.Location = serializationContext.Location;

					// The line and column are recorded, where the reader supplies them, so that an
					// unresolved reference can be reported at its place in the file.
					IXmlLineInfo xmlLineInfo = reader as IXmlLineInfo;
					if(xmlLineInfo != null)
					{
						moniker.Line = xmlLineInfo.LineNumber;
						moniker.Column = xmlLineInfo.LinePosition;
					}
					return moniker;
				}
				catch (FormatException)
				{
					// Using MonikerAttributeName as the AttributeName, because the 'Debuggability' group of messages
					// only defines XmlMissingIdAttribute and XmlInvalidIdAttribute, which
					// produce messages which specifically refer to an "Id" attribute.
					ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(Guid), idString);
					return null;
				}
				catch (OverflowException)
				{
					// Using MonikerAttributeName as the AttributeName, because the 'Debuggability' group of messages
					// only defines XmlMissingIdAttribute and XmlInvalidIdAttribute, which
					// produce messages which specifically refer to an "Id" attribute.
					ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(Guid), idString);
					return null;
				}
			}
		}
		#endregion // CreateMonikerInstance method

		#region ConstructDerivedClassMonikersLookupTable method
		/// <summary>
		/// Unlike the element table, abstract descendants are kept here, because a moniker only
		/// refers to an element and never creates one.
		/// </summary>
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(derivedClassMonikers == null);
			derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo domainClassInfo = domainDataDirectory.GetDomainClass(OutPortShape.DomainClassId);
			Debug.Assert(domainClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> descendants = domainClassInfo.AllDescendants;
			if (descendants != null)
			{
				foreach (DomainClassInfo descendant in descendants)
				{
					DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(descendant.Id);
					if (serializer != null)
					{
						string tagName = serializer.MonikerTagName;
						if (!String.IsNullOrEmpty(tagName))
						{
							Debug.Assert(!this.derivedClassMonikers.ContainsKey(tagName));
							this.derivedClassMonikers.Add(tagName, descendant);
						}
					}
				}
			}
		}
		#endregion // ConstructDerivedClassMonikersLookupTable method

		#region WriteMoniker method
		/// <summary>
		/// Serialize the moniker from the given AbsoluteMoniker
		/// </summary>
		/// <param name="serializationContext">Serialization context</param>
		/// <param name="element">Instance to save</param>
		/// <param name="writer">XML Writer</param>
		/// <param name="sourceRolePlayer">Source role player</param>
		/// <param name="relSerializer">The DomainRelationship serializer</param>
		public override void WriteMoniker(SerializationContext serializationContext, ModelElement element, XmlWriter writer, ModelElement sourceRolePlayer, DomainRelationshipXmlSerializer relSerializer)
		{
			Debug.Assert(serializationContext != null);
			if(serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}
			Debug.Assert(element != null);
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}
			Debug.Assert(writer != null);
			if(writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			Debug.Assert(sourceRolePlayer != null);
			if(sourceRolePlayer == null)
			{
				throw new ArgumentNullException("sourceRolePlayer");
			}
			Debug.Assert(relSerializer != null);
			if(relSerializer == null)
			{
				throw new ArgumentNullException("relSerializer");
			}
			
			// The moniker text is the element's Id in "D" form, the same form
			// CreateMonikerInstance produces, so written references round-trip.
			string idString = this.CalculateQualifiedName(serializationContext.Directory, element);
			Debug.Assert(!String.IsNullOrEmpty(idString));
			// A reference is always written as an empty element carrying only the Id attribute.
			writer.WriteStartElement(this.MonikerTagName);
			TorlaVoSerializationHelper.Instance.WriteAttributeString(
					serializationContext, element, writer, this.MonikerAttributeName, idString);			
			writer.WriteEndElement();	
		}
		#endregion // WriteMoniker method

		#region Write method
		/// <summary>
		/// Write element tree to Xml
		/// </summary>
		/// <param name="serializationContext">Serialization context</param>
		/// <param name="element">Instance to save</param>
		/// <param name="writer">Xml writer</param>
		/// <param name="rootElementSettings">
		/// If non-null, indicates that the current call will be
		/// creating the root element for the document. The stream
		/// is expected to write version information and schema information in as
		/// attributes in the current start tag.
		/// </param>
		public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings)
		{
			Debug.Assert(serializationContext != null);
			if(serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}
			Debug.Assert(element != null);
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}
			Debug.Assert(writer != null);
			if(writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// Only the root element declares the schema namespace and the domain model namespaces;
			// nested shapes are written in the namespace they inherit.
			if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(this.XmlTagName);
			}
			// ToString(4) writes all four version parts, for example 1.0.0.0.
			if (rootElementSettings != null && rootElementSettings.Version != null) writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));
			// The Id is always written, so the shape keeps its identity when loaded again and
			// monikers can refer to it.
			writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));
			WritePropertiesAsAttributes(serializationContext, element, writer);
			// Extensions are written only for a root element, while Read reads them for every
			// non-empty element.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				// Write extensions
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}
			// Child elements are skipped after a failure, but the end tag is still written so the
			// XML stays well-formed.
			if (!serializationContext.Result.Failed)
			{
				WriteElements(serializationContext, element, writer);
			}
			writer.WriteEndElement();
		}
		#endregion // Write method

		#region CalculateQualifiedName method
		/// <summary>
		/// Calculates the qualified name for the specified element.
		/// </summary>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if(directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			Debug.Assert(element != null);
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}
			
			OutPortShape modelElement = element as OutPortShape;
			Debug.Assert(modelElement != null, "Expecting an instance of OutPortShape!");
			// The qualified name is the bare Id; GetMonikerQualifier returns an empty string, so
			// no qualifier is ever prefixed.
			return modelElement.Id.ToString("D", CultureInfo.CurrentCulture);
		}
		#endregion // CalculateQualifiedName method

		#region GetMonikerQualifier method
		/// <summary>
		/// Obtains the qualifier (if any) which should be used when generating a moniker for this element. 
		/// </summary>
		/// <param name="directory">The serializer directory</param>
		/// <param name="element">The currently serializing element</param>
		/// <returns>The qualifier</returns>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if(directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			Debug.Assert(element != null);
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}
			return string.Empty;
		}
		#endregion // GetMonikerQualifier method
	}
}
