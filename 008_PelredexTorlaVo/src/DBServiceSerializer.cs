namespace Pelredex.TorlaVo
{
	using System;
	using System.Xml;
	using System.Diagnostics;
	using System.Globalization;
	using System.Collections.Generic;
	using Microsoft.VisualStudio.Modeling;
	using Microsoft.VisualStudio.Modeling.Diagrams;
	
	/// <summary>
	/// DBService serializer class.
	/// </summary>
	public class DBServiceSerializer : CustomComponentSerializer
	{
		#region Member variables
		private Dictionary<string, DomainClassInfo> derivedClasses;
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;
		#endregion
		
		#region Constructor
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DBServiceSerializer()
			: base()
		{
		}

		/// <summary>
		/// Reset the serializer.
		/// </summary>
		public override void Reset()
		{
			// Clears both cached lookup tables so that they are built again from the next
			// context's serializer directory.
			base.Reset();
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}
		#endregion
		#region Serializer Overrides
		/// <summary>
		/// The XML tag name used for marking DBService in XML.
		/// </summary>
		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get
			{
				return @"dBService";
			}
		}

		/// <summary>
		/// The XML tag name used for marking monikers of DBService in XML.
		/// </summary>
		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get
			{
				return @"dBServiceMoniker";
			}
		}

		/// <summary>
		/// The name of the XML attribute used for writing the name of a dBService
		/// moniker reference.
		/// </summary>
		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get
			{
				return "name";
			}
		}

		/// <summary>
		/// Initializes the specified instance using the data from the specified xml document.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">Model element instance to load data into.</param>
		/// <param name="reader">XmlReader to load data from.</param>
		/// <exception cref="ArgumentNullException"><paramref name="serializationContext"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="reader"/> is <c>null</c>.</exception>
		public override void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}

			Debug.Assert(element != null);
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			Debug.Assert(reader != null);
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			ReadPropertiesFromAttributes(serializationContext, element, reader);
			// After a failed attribute read the children are not read at all; the final Skip still
			// moves the reader past the whole element.
			if (!serializationContext.Result.Failed)
			{
				// An empty element such as <dBService ... /> has no children, and reading into it
				// would move the reader past this element's end.
				if (!reader.IsEmptyElement)
				{
					// Moves the reader onto the first child element. Extensions are read before
					// the regular children, so extension data must come first in the XML.
					SerializationUtilities.SkipToFirstChild(reader);
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);
					// Each pass lets the base class consume every child element it recognises;
					// when it stops on an element it does not know, that element is reported and
					// skipped so the loop can keep going. The loop ends at the parent's end tag,
					// at end of file or on the first failure.
					while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						base.ReadElements(serializationContext, element, reader);
						if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
						{
							// Unknown XML element
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
							SerializationUtilities.Skip(reader);
						}
					}
				}
			}

			// Consumes the whole element, including its end tag, on every path (empty element,
			// failed attribute read, or after the children), so the caller resumes at the next
			// sibling. Removing it would leave the reader inside this element and the next read
			// would misparse the stream.
			SerializationUtilities.Skip(reader);
		}

		/// <summary>
		/// Reads attributes from the current XML element in the provided XmlReader and sets properties
		/// on the provided instance of DBService accordingly.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">Instance to set properties on.</param>
		/// <param name="reader">XmlReader to read attributes from.</param>
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);
			DBService dbService = element as DBService;
			Debug.Assert(dbService != null, "Expecting an instance of DBService");

			// The attribute is read only if the base class reported no failure, so one bad base
			// property stops any further properties being applied.
			if (!serializationContext.Result.Failed)
			{
				string interfaceAttributeString = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, element, reader, "interfaceAttribute");

				if (interfaceAttributeString != null)
				{
					string interfaceAttributeValue;

					// A present attribute whose value cannot be converted is reported as ignored
					// and leaves InterfaceAttribute unchanged, so loading goes on. A missing
					// attribute (null) is not reported.
					if (SerializationUtilities.TryGetValue<string>(serializationContext, interfaceAttributeString, out interfaceAttributeValue))
					{
						dbService.InterfaceAttribute = interfaceAttributeValue;
					}
					else
					{
						// Invalid property value
						ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(serializationContext, reader, "interfaceAttribute", typeof(string), interfaceAttributeString);
					}
				}
			}
		}

		/// <summary>
		/// Creates an instance of the specified element based on the XML data. If the XML data cannot be
		/// mapped to this class' implementation directly, a derived class
		/// is looked for and used to create the instance.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XmlReader to create the instance from.</param>
		/// <param name="partition">Partition to which the instance belongs to.</param>
		/// <returns>Created instance of the element or <c>null</c> if no matching derived classes could be found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="serializationContext"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="reader"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="partition"/> is <c>null</c>.</exception>
		public override ModelElement TryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}

			Debug.Assert(reader != null);
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			Debug.Assert(partition != null);
			if (partition == null)
			{
				throw new ArgumentNullException("partition");
			}

			ModelElement result = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string localName = reader.LocalName;
				// Compare the name of the current XML element to the custom serialization tag supported for this serializer.
				// If it matches these are the expected XML contents. That means no derived classes could be found.
				if (string.Compare(localName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					// Just initialize and return instance.
					result = CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// Construct derived class lookup table if the serializer does not already have it.
					if (derivedClasses == null)
					{
						ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
					}
					Debug.Assert(derivedClasses != null);

					DomainClassInfo derivedClass = null;
					// Check if there is a class name in the custom serialization lookup table which matches the current node name.
					if (derivedClasses.TryGetValue(localName, out derivedClass) && derivedClass != null)
					{
						// Every derived kind must have a serializer that derives from
						// DBServiceSerializer; otherwise the cast gives null and the next line
						// throws a NullReferenceException in release builds, where the assert is
						// gone.
						DBServiceSerializer serializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as DBServiceSerializer;
						Debug.Assert(serializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						// Use the serializer to initialize and return instance.
						result = serializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Creates an instance of DBService only if the next node in the xml is a
		/// DBService or a derived class. Otherwise it will not create an
		/// instance or consume the XmlReader.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XmlReader to create the instance from.</param>
		/// <param name="partition">Partition to which the instance belongs to.</param>
		/// <returns>Created instance or <c>null</c>.</returns>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			string idString = reader.GetAttribute("Id");
			
			Guid id;
			ModelElement result;

			try
			{
				// A missing or empty Id does not stop the load: a fresh Guid is made and a message
				// records it, so the element gets a new identity. Links that referred to the old
				// identity by Id will then not match.
				if (string.IsNullOrEmpty(idString))
				{
					id = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					// Accepts any format the Guid(string) constructor accepts. A malformed value
					// throws FormatException or OverflowException, which the handlers below turn
					// into an error message and a null result instead of an exception.
					id = new Guid(idString);
				}

				// The Id is set through the property assignment at construction, so the element is
				// created in the store with its persisted identity rather than being given a new
				// one first.
				result = new DBService(partition, new PropertyAssignment(ElementFactory.IdPropertyAssignment, id));
			}
			catch (ArgumentNullException)
			{
				// Invalid guid
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idString);
				result = null;
			}
			catch (FormatException)
			{
				// Invalid guid
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idString);
				result = null;
			}
			catch (OverflowException)
			{
				// Invalid guid
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idString);
				result = null;
			}

			return result;
		}

		/// <summary>
		/// Construct look up table for the xml tag name (used in serialization) and associated domain class. This should
		/// only contain concrete child classes of DBService.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="domainDataDirectory">Domain data directory.</param>
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClasses == null);
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo cInfo = domainDataDirectory.GetDomainClass(DBService.DomainClassId);
			Debug.Assert(cInfo != null, "Cannot find DomainClassInfo for ModelRoot!");
			// AllDescendants includes every level of derived class, not only the direct children,
			// so one table covers grandchildren as well.
			var descendants = cInfo.AllDescendants;
			if (descendants != null)
			{
				// Add all concrete child classes to the derived classes look up table.
				foreach (DomainClassInfo derivedClass in descendants)
				{
					// Don't add abstract classes.
					Type type = derivedClass.ImplementationClass;
					// Abstract classes are left out because no instance of them can be created.
					// The moniker table below keeps them, because a reference may name any class.
					if (!type.IsAbstract)
					{
						DomainClassXmlSerializer serializerInfo = serializationContext.Directory.GetSerializer(derivedClass.Id);
						if (serializerInfo != null)
						{
							string tagName = serializerInfo.XmlTagName;
							// Kinds whose serializer has no tag name cannot be matched by tag, so
							// they are not added.
							if (!string.IsNullOrEmpty(tagName))
							{
								// Two kinds sharing a tag name trip this assert in debug builds;
								// in release builds Add throws ArgumentException for the duplicate
								// key.
								Debug.Assert(!this.derivedClasses.ContainsKey(tagName));
								this.derivedClasses.Add(tagName, derivedClass);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates an instance of DBService only if the next node in the xml is a
		/// DBService or a derived class. Otherwise it will not create an
		/// instance or consume the XmlReader.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XmlReader to create the instance from.</param>
		/// <param name="sourceRolePlayer">The source role player of the instance.</param>
		/// <param name="relDomainClassId">The domain class ID of the relationship.</param>
		/// <param name="partition">Partition to which the instance belongs to.</param>
		/// <returns>Created instance or <c>null</c>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="serializationContext"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="reader"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="sourceRolePlayer"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="partition"/> is <c>null</c>.</exception>
		public override Moniker TryCreateMonikerInstance(
			SerializationContext serializationContext,
			System.Xml.XmlReader reader,
			ModelElement sourceRolePlayer,
			Guid relDomainClassId,
			Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}

			Debug.Assert(reader != null);
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null)
			{
				throw new ArgumentNullException("sourceRolePlayer");
			}

			Debug.Assert(partition != null);
			if (partition == null)
			{
				throw new ArgumentNullException("partition");
			}

			Moniker result = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string localName = reader.LocalName;

				// Compare the name of the current XML element to the custom serialization tag supported for this serializer.
				// If it matches these are the expected XML contents. That means no derived classes could be found.
				if (string.Compare(localName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					// Just initialize and return instance.
					result = CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					// Construct derived class moniker lookup table if the serializer does not already have it.
					if (this.derivedClassMonikers == null)
					{
						// Kept separate from the element table because it keys by MonikerTagName
						// and also holds abstract kinds.
						ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					}
					Debug.Assert(this.derivedClassMonikers != null);

					DomainClassInfo derivedClass = null;
					// Check if there is a class name in the custom serialization lookup table which matches the current node name.
					if (this.derivedClassMonikers.TryGetValue(localName, out derivedClass) && derivedClass != null)
					{
						DBServiceSerializer serializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as DBServiceSerializer;
						Debug.Assert(serializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						// Use the serializer to initialize and return instance.
						result = serializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Creates an instance of DBService's moniker only if the xml does contain
		/// a valid moniker. Otherwise it will not create an
		/// instance or consume the XmlReader.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XmlReader to create the instance from.</param>
		/// <param name="sourceRolePlayer">The source role player of the instance.</param>
		/// <param name="relDomainClassId">The domain class ID of the relationship.</param>
		/// <param name="partition">Partition to which the instance belongs to.</param>
		/// <returns>Created instance or <c>null</c>.</returns>
		protected override Moniker CreateMonikerInstance(
			SerializationContext serializationContext,
			System.Xml.XmlReader reader,
			ModelElement sourceRolePlayer,
			Guid relDomainClassId,
			Partition partition)
		{
			// Get the moniker name from the XML file.
			string monikerName = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, MonikerAttributeName);
			// Only if the moniker name is valid the a moniker object can be created.
			if (!string.IsNullOrEmpty(monikerName))
			{
				// Get the serializer for the embedding/embedded relationship.
				DomainRelationshipXmlSerializer relSerializer = serializationContext.Directory.GetSerializer(relDomainClassId) as DomainRelationshipXmlSerializer;
				Debug.Assert(relSerializer != null, "Cannot find serializer for DomainRelationship with Id " + relDomainClassId + "!");
				// Create the moniker.
				Moniker result = relSerializer.MonikerizeReference(serializationContext, sourceRolePlayer, DBService.DomainClassId, monikerName, partition.Store);
				result.Location = serializationContext.Location;

				// Improve the diagnosability of any exceptions thrown by resolving any monikers in place
				IXmlLineInfo xmlLineInfo = reader as IXmlLineInfo;
				// Only readers that implement IXmlLineInfo can report a position; otherwise Line
				// and Column keep their defaults.
				if (xmlLineInfo != null)
				{
					result.Line = xmlLineInfo.LineNumber;
					result.Column = xmlLineInfo.LinePosition;
				}
				return result;
			}
			else
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				return null;
			}
		}

		/// <summary>
		/// Construct look up table for the moniker xml tag name (used in serialization) and associated moniker's
		/// domain class. This should only contain child classes of DBService.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="domainDataDirectory">Domain data directory.</param>
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(derivedClassMonikers == null);
			derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo cInfo = domainDataDirectory.GetDomainClass(DBService.DomainClassId);
			Debug.Assert(cInfo != null, "Cannot find DomainClassInfo for ModelRoot!");
			var descendants = cInfo.AllDescendants;
			if (descendants != null)
			{
				// Add all child classes to the derived classes look up table.
				foreach (DomainClassInfo derivedClass in descendants)
				{
					DomainClassXmlSerializer serializerInfo = serializationContext.Directory.GetSerializer(derivedClass.Id);
					if (serializerInfo != null)
					{
						string tagName = serializerInfo.MonikerTagName;
						if (!string.IsNullOrEmpty(tagName))
						{
							Debug.Assert(!derivedClassMonikers.ContainsKey(tagName));
							derivedClassMonikers.Add(tagName, derivedClass);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Writes the XML data for the monikerized DBService to the specified 
		/// System.Xml.XmlWriter. This moniker is used to reference the DBService
		/// in other model elements in other XML files.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">The DBService instance to monikerize.</param>
		/// <param name="writer">The XmlWriter to use for monikerizing the DBService.</param>
		/// <param name="sourceRolePlayer">The source role player of the relationship represented by relSerializer.</param>
		/// <param name="relSerializer">The DomainRelationshipXmlSerializer to use to ascertain how to monikerize the instance represented by element.</param>
		/// <exception cref="ArgumentNullException"><paramref name="serializationContext"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="sourceRolePlayer"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="relSerializer"/> is <c>null</c>.</exception>
		public override void WriteMoniker(SerializationContext serializationContext, ModelElement element, XmlWriter writer, ModelElement sourceRolePlayer, DomainRelationshipXmlSerializer relSerializer)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}

			Debug.Assert(element != null);
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			Debug.Assert(writer != null);
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null)
			{
				throw new ArgumentNullException("sourceRolePlayer");
			}

			Debug.Assert(relSerializer != null);
			if (relSerializer == null)
			{
				throw new ArgumentNullException("relSerializer");
			}

			// Get the moniker name
			string monikerName = relSerializer.SerializeReference(serializationContext, sourceRolePlayer, element);
			// An empty name would write a moniker that can never be resolved; in release builds it
			// is still written.
			Debug.Assert(!string.IsNullOrEmpty(monikerName));
			// Write moniker as XML element (eg. <dBServiceMoniker name="..." />)
			writer.WriteStartElement(this.MonikerTagName);
			// Write moniker name as XML attribute.
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, MonikerAttributeName, monikerName);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the XML data for DBService to the specified System.Xml.XmlWriter.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">The model element to write XML data for.</param>
		/// <param name="writer">The XmlWriter to write the XML data to.</param>
		/// <param name="rootElementSettings">Root element settings to be used when serializing.</param>
		/// <exception cref="ArgumentNullException"><paramref name="serializationContext"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> is <c>null</c>.</exception>
		public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}

			Debug.Assert(element != null);
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			Debug.Assert(writer != null);
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// For root elements the rootElementSettings parameter will be defined. The namespaces must
			// be set in the root element then.
			if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				// Write start element (eg <dBService>). Inner data is written by the code below.
				writer.WriteStartElement(this.XmlTagName);
			}

			// For project files the version will be defined. This version will be written
			// as an XML element attribute.
			if (rootElementSettings != null && rootElementSettings.Version != null)
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

			// Write the element ID as an XML element attribute.
			writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));
			WritePropertiesAsAttributes(serializationContext, element, writer);

			// Write extensions only for root elements.
			if ((rootElementSettings != null)&&(!serializationContext.Result.Failed))
			{
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}

			if (!serializationContext.Result.Failed)
			{
				// Write sub XML elements.
				base.WriteElements(serializationContext, element, writer);
			}

			// The end element is written even after a failure, so the XML stays well formed up to
			// that point.
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes properties (as attributes) to the provided XmlWriter for the given DBService.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">The instance of DBService.</param>
		/// <param name="writer">The XmlWriter to use.</param>
		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WritePropertiesAsAttributes(serializationContext, element, writer);
			DBService dbService = element as DBService;
			Debug.Assert(dbService != null, "Expecting an instance of DBService");
			if (!serializationContext.Result.Failed)
			{
				string interfaceAttributeValue = dbService.InterfaceAttribute;
				// This check repeats the one above; both have to stay in place for an extra step
				// between them to be guarded as well.
				if (!serializationContext.Result.Failed)
				{
					// Null or empty values are never written. On load a missing attribute leaves
					// the property untouched, so an empty value and an unset one both come back as
					// the property's initial value.
					if (!string.IsNullOrEmpty(interfaceAttributeValue))
						TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "interfaceAttribute", interfaceAttributeValue);
				}
			}
		}

		/// <summary>
		/// Calculates the qualified name of the instance. This name is used as
		/// the name of the moniker to the instance in the XML.
		/// </summary>
		/// <param name="directory">DomainXmlSerializerDirectory where the serializer is located.</param>
		/// <param name="element">The DBService element to calculate the qualified name for.</param>
		/// <returns>Qualified moniker name.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="directory"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}

			Debug.Assert(element != null);
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			DBService dbService = element as DBService;
			Debug.Assert(dbService != null, "Expecting an instance of DBService!");
			string serializedName = dbService.Name;

			// Get name of embedding element
			string embeddingElementQualifiedName = null;
			// The name is built recursively through the chain of embedding parents, each asking
			// its own serializer.
			ModelElement embeddingElement = DomainClassInfo.FindEmbeddingElement(dbService);
			if (embeddingElement != null)
			{
				DomainClassXmlSerializer embeddingElementSerializer = directory.GetSerializer(embeddingElement.GetDomainClass().Id);
				Debug.Assert(embeddingElementSerializer != null, "Cannot find serializer for " + embeddingElement.GetDomainClass().Name + "!");
				embeddingElementQualifiedName = embeddingElementSerializer.CalculateQualifiedName(directory, embeddingElement);
			}

			// Either instance is root element or name not unique without qualifier
			if (string.IsNullOrEmpty(embeddingElementQualifiedName))
			{
				return string.Format(CultureInfo.CurrentCulture, "/{0}", serializedName);
			}
			else if (SimpleMonikerResolver.IsFullyQualified(embeddingElementQualifiedName))
			{
				return string.Format(CultureInfo.CurrentCulture, "{0}/{1}", embeddingElementQualifiedName, serializedName);
			}
			return string.Format(CultureInfo.CurrentCulture, "/{0}/{1}", embeddingElementQualifiedName, serializedName);
		}

		/// <summary>
		/// Generates an XML file qualifier for the file in which this DBService instance is located. 
		/// This qualifier is prepended to the qualified name of this instance to generate a moniker.
		/// </summary>
		/// <param name="directory">DomainXmlSerializerDirectory where the serializer is located.</param>
		/// <param name="element">The DBService element to return the qualifier for.</param>
		/// <returns>Qualifier string, no moniker if the string is empty.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="directory"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}

			Debug.Assert(element != null);
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			// Get parent element
			DBService dbService = element as DBService;
			Debug.Assert(dbService != null, "Expecting an instance of DBService!");
			ModelElement embeddingElement = DomainClassInfo.FindEmbeddingElement(dbService);
			// Forward to parent element
			if (embeddingElement != null)
			{
				DomainClassXmlSerializer embeddingElementSerializer = directory.GetSerializer(embeddingElement.GetDomainClass().Id);
				Debug.Assert(embeddingElementSerializer != null, "Cannot find serializer for " + embeddingElement.GetDomainClass().Name + "!");
				return embeddingElementSerializer.GetMonikerQualifier(directory, embeddingElement);
			}
			// Root element qualifier is always an empty string
			return string.Empty;
		}
		#endregion
	}
}
