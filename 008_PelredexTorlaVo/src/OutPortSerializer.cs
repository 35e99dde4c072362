using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml;
using System.Globalization;

using Microsoft.VisualStudio.Modeling;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// OutPort serializer
	/// </summary>
	public class OutPortSerializer : ComponentPortSerializer
	{
		#region Private state
		
        /// <summary>
        /// Holds names of XML child elements corresponding to classes derived
        /// from OutPort. We need this dictionary to figure
        /// out which derived class to instantiate upon an encountered child element.
        /// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses;
        /// <summary>
        /// Holds names of XML type elements corresponding to classes derived
		/// from OutPort. We need this dictionary to figure
        /// out which derived class to instantiate upon an encountered child element
        /// of type <see cref="Moniker"/>.
        /// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;                    
		#endregion // Private state

		#region Construction and state maintenance
		/// <summary>
		/// Default constructor.
		/// </summary>
		public OutPortSerializer() : base()
		{
		}
		
		/// <summary>
		/// Reset all state info (to be called between runs of the serializer).
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			derivedClasses = null;
			derivedClassMonikers = null;
		}
		#endregion // Construction and state maintenance

		#region Properties
		/// <summary>
		/// Gets the name of XML element corresponding to this instance.
		/// </summary>
		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get { return "outPort"; }
		}
		
		/// <summary>
		/// Gets the name of XML element corresponding to relationships of this instance.
		/// </summary>
		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get	{ return "outPortMoniker";	}
		}

		/// <summary>
		/// Gets the name of XML attribute corresponding to moniker of this instance.
		/// </summary>
		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get	{ return "name"; }
		}
		#endregion // Properties
		
		#region Reader interface
        /// <summary>
        /// Reads a XML element and populates the element instance with values from the XML element.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">Element instance to be populated from serialized data.</param>
        /// <param name="reader">Open Xml reader. On enter this instance is positioned on element to deserialize, on exit this instance must be left at the point after the deserialized element.</param>
		public override void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");
			Debug.Assert(reader != null);
			if (reader == null)
				throw new ArgumentNullException("reader");
			
			// Read properties from XML attributes
			ReadPropertiesFromAttributes(serializationContext, element, reader);
			
			// Child elements are read only when the attributes were read without error; after a
			// failure the whole element is skipped as one unit at the end.
			if (!serializationContext.Result.Failed)
			{
				// A self-closing element such as <outPort ... /> has no children, and calling
				// SkipToFirstChild on it would move the reader past the element.
				if (!reader.IsEmptyElement)
				{
					// Position reader on first child
					SerializationUtilities.SkipToFirstChild(reader);

					// Deserialize extensions
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

					// Read child elements - keep reading until the reader is at the end element.
					while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						// Each pass must either consume one child element or leave the reader
						// where it was; the check below then reports and skips an unrecognised
						// element so the loop cannot stall on it.
						ReadElements(serializationContext, element, reader);
			
						// If we have not processed child nodes, we need to report an error.
						if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
						{
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
							SerializationUtilities.Skip(reader);
						}
					}
				}
			}

			// Always skip past this element, even after a failure or an empty element, so the
			// caller's loop resumes at the next sibling and the reader is never left inside a
			// half-read port.
			SerializationUtilities.Skip(reader);
		}
		
        /// <summary>
        /// Reads serialized properties from XML attributes.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">Element instance to be populated from serialized data.</param>
        /// <param name="reader">Open Xml reader. On enter this instance is positioned on element to deserialize, on exit this instance must be left at the point after the deserialized element.</param>
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);

			OutPort instance = element as OutPort;
			Debug.Assert(instance != null, "Expecting an instance of OutPort");

			if (!serializationContext.Result.Failed)
			{
				// Read "interfaceAttribute" property
				string interfaceAttributeAsString = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, element, reader, "interfaceAttribute");
				if (interfaceAttributeAsString != null)
				{
					string tmp;
					if (SerializationUtilities.TryGetValue(serializationContext, interfaceAttributeAsString, out tmp))
					{
						instance.InterfaceAttribute = tmp;
					}
					else
					{
						ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(serializationContext, reader, "interfaceAttribute", typeof(string), interfaceAttributeAsString);
					}
				}
			}
			if (!serializationContext.Result.Failed)
			{
				// Read "apiRestrictions" property
				string apiRestrictionsAsString = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, element, reader, "apiRestrictions");
				if (apiRestrictionsAsString != null)
				{
					global::Pelredex.TorlaVo.APITargets tmp;
					if (SerializationUtilities.TryGetValue(serializationContext, apiRestrictionsAsString, out tmp))
					{
						instance.ApiRestrictions = tmp;
					}
					else
					{
						ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(serializationContext, reader, "apiRestrictions", typeof(APITargets), apiRestrictionsAsString);
					}
				}
			}
		}

        /// <summary>
        /// Reads serialized elements from XML child elements.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">Element instance to be populated from serialized data.</param>
        /// <param name="reader">Open Xml reader. On enter this instance is positioned on element to deserialize, on exit this instance must be left at the point after the deserialized element.</param>
		protected override void ReadElements(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			base.ReadElements(serializationContext, element, reader);

			OutPort instance = element as OutPort;
			Debug.Assert(instance != null, "Expecting an instance of OutPort!");
			
			// Child elements
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
				ReadChildElements(serializationContext, instance, reader);
		}
		
        /// <summary>
        /// Read serialized instances of children from XML child elements.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">Element instance that received the children instances.</param>
        /// <param name="reader">Open Xml reader. On enter this instance is positioned at relationship container element, on exit this instance must be left at the point after the container element.</param>
        private static void ReadChildElements(SerializationContext serializationContext, OutPort element, XmlReader reader)
		{
			// Read Connection
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				// Is this the container element of Connection?
				if (String.Compare(reader.LocalName, "targets", StringComparison.CurrentCulture) == 0)
				{
					// An empty <targets/> holds no connections and has no end tag, so skipping it
					// once moves past the whole container.
					if (reader.IsEmptyElement)
					{
						SerializationUtilities.Skip(reader); // No relationships in the container element
					}
					else
					{
						SerializationUtilities.SkipToFirstChild(reader);
						
						ReadConnectionInstances(serializationContext, element, reader);

						// This skip moves past the </targets> end tag that ReadConnectionInstances
						// stops on.
						SerializationUtilities.Skip(reader); // Past the end element
					}
				}
			}
		}
		
        /// <summary>
        /// Read serialized instances of relationships from XML child elements.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">Element instance that received the relationships instances.</param>
        /// <param name="reader">Open Xml reader. On enter this instance is positioned at first sibling relationship element, on exit this instance is positioned at the point after last sibling relationship element.</param>
		private static void ReadConnectionInstances(SerializationContext serializationContext, OutPort element, XmlReader reader)
		{
			// Reads sibling connection elements until the end of the "targets" container or until
			// a failure; on exit the reader sits on the container's end element.
			while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(Connection.DomainClassId);
				Debug.Assert(serializer != null, "Cannot find serializer for Connection!");
		
				// TryCreateInstance returns null when the current element is not the full form of
				// a Connection, so the same slot is then tried as a bare reference to an InPort.
				Connection child = serializer.TryCreateInstance(serializationContext, reader, element.Partition) as Connection;
				if (child != null)
				{
					// The source role must be set before the connection's own serializer reads it,
					// so anything it resolves during the read already sees this port as the
					// source.
					DomainRoleInfo.SetRolePlayer(child, Connection.SourceDomainRoleId, element);
					
					DomainClassXmlSerializer childSerializer = serializationContext.Directory.GetSerializer(child.GetDomainClass().Id);
					Debug.Assert(childSerializer != null, "Cannot find serializer for " + child.GetDomainClass().Name + "!");
					childSerializer.Read(serializationContext, child, reader);
				}
				else
				{
					DomainClassXmlSerializer monikerSerializer = serializationContext.Directory.GetSerializer(InPort.DomainClassId);
					Debug.Assert(monikerSerializer != null, "Cannot find serializer for InPort!");
				
					// A short-form reference names only the target InPort; the connection is built
					// from this port and a moniker that the store resolves later, after every
					// element exists.
					Moniker targetMoniker = monikerSerializer.TryCreateMonikerInstance(serializationContext, reader, element, Connection.DomainClassId, element.Partition);
					if (targetMoniker != null)
					{
						// The short form is accepted but reported, since the connection's own
						// properties cannot be carried by a bare moniker.
						ComponentsSerializationBehaviorSerializationMessages.ExpectingFullFormRelationship(serializationContext, reader, typeof(Connection));
						
						// Create Connection using moniker		
						new Connection(element.Partition, new RoleAssignment[]{new RoleAssignment(Connection.SourceDomainRoleId, element), new RoleAssignment(Connection.TargetDomainRoleId, targetMoniker)});
						
						// Both branches skip the current element so the loop always advances; an
						// unreadable reference is dropped without creating a connection.
						SerializationUtilities.Skip(reader);
					}
					else
					{
						SerializationUtilities.Skip(reader);
					}
				}
			}
		}		
				
		/// <summary>
		/// Create a new instance of the element corresponding to the node in the reader.
		/// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="reader">Open Xml reader. On enter this instance is positioned on element to deserialize or to ignore.</param>
        /// <param name="partition">Partition on which to create new element.</param>
		/// <returns>A ModelElement, if able to create one for reader, otherwise null.</returns>
		public override ModelElement TryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(reader != null);
			if (reader == null)
				throw new ArgumentNullException("reader");
			Debug.Assert(partition != null);
			if (partition == null)
				throw new ArgumentNullException("partition");
			
			ModelElement element = null;
			
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string nodeName = reader.LocalName;
				// An element whose tag matches this class is created directly; any other tag is
				// looked up among the non-abstract classes derived from OutPort.
				if (String.Compare(nodeName, XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					element = CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// The lookup table is built lazily on first use and cleared by Reset, so each
					// serializer run sees the current domain model.
					if (derivedClasses == null)
					  ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
					Debug.Assert(derivedClasses != null);
					DomainClassInfo info = null;
					// An unknown tag returns null without an error, leaving the caller to try
					// another interpretation or to skip the element.
					if (derivedClasses.TryGetValue(nodeName, out info) && info != null)
					{
						OutPortSerializer serializer = serializationContext.Directory.GetSerializer(info.Id) as OutPortSerializer;
						Debug.Assert(serializer != null, "Cannot find serializer for " + info.Name + "!");
						element = serializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			
			return element;
		}
		
        /// <summary>
		/// Create an instance of the DomainClass this serializer is responsible for serializing/deserializing.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="reader">Open Xml reader. On enter this instance is positioned at the point after first XML element or attribute representing this instance, on exit this instance must be left at the point before end element or attribute.</param>
        /// <param name="partition">Partition to create the ModelElement instance in.</param>
        /// <returns>Instance of ModelElement deserialized from reader, null if error.</returns>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			string idAsString = reader.GetAttribute("Id");
			Guid id;
		
			try
			{
				// Some elements may have been serialized in a version that did not yet persist Id, so handle empty value as valid and 
				// create a new random Guid in that case...
				if (String.IsNullOrEmpty(idAsString))
				{	
					id = Guid.NewGuid();
					// ... but issue warning informing about the missing Id property.
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					// Throws FormatException or OverflowException on a malformed Id; those are
					// caught below, reported, and turned into a null result.
					id = new Guid(idAsString);
				}
				
				// The Id is assigned at construction time so that monikers and references written
				// with this Id resolve to the same element.
				ModelElement element = new OutPort(partition, new PropertyAssignment(ElementFactory.IdPropertyAssignment, id));
					
				return element;
			}
			catch (System.ArgumentNullException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idAsString);
			}
			catch (System.FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idAsString);
			}
			catch (System.OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idAsString);
			}
		
			return null;
		}
		
        /// <summary>
        /// Constructs the table of names of XML child elements corresponding to classes derived from OutPort.
        /// </summary>
		/// <param name="serializationContext">Serialization context.</param>
        /// <param name="domainDataDirectory">Directory of domain data.</param>
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(derivedClasses == null);
			
			// Cache some key data
			derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo domainClassInfo = domainDataDirectory.GetDomainClass(OutPort.DomainClassId);
			Debug.Assert(domainClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> allDescendants = domainClassInfo.AllDescendants;
			if (allDescendants != null)
			{
				foreach (DomainClassInfo childInfo in allDescendants)
				{
					Type implClass = childInfo.ImplementationClass;
					// Abstract classes cannot be created from XML, so they get no tag entry here.
					if (!implClass.IsAbstract)
					{						
						DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(childInfo.Id);
						if (serializer != null)
						{
							string nodeName = serializer.XmlTagName;
							if (!string.IsNullOrEmpty(nodeName))
							{
								// Two derived classes sharing one tag would make the lookup
								// ambiguous; Add would throw on the duplicate key.
								Debug.Assert(!derivedClasses.ContainsKey(nodeName));
								derivedClasses.Add(nodeName, childInfo);
							}
						}	
					}
				}
			}
		}
				
        /// <summary>
		/// Create an instance of the moniker corresponding to the node in the reader.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="reader">Open Xml reader. On enter this instance is positioned on element to deserialize or to ignore.</param>
        /// <param name="sourceRolePlayer">Element that is target of relationship with source role being played by sourceRolePlayer.</param>
		/// <param name="relDomainClassId">ID of the relationship DomainClass that binds the sourceRolePlayer with the target.</param>
        /// <param name="partition">Partition on which to create new moniker.</param>
		/// <returns>A moniker, if able to create one for reader, otherwise null.</returns>
		public override Moniker TryCreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(reader != null);
			if (reader == null)
				throw new ArgumentNullException("reader");
			Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null)
				throw new ArgumentNullException("sourceRolePlayer");				
			Debug.Assert(partition != null);
			if (partition == null)
				throw new ArgumentNullException("partition");
			
			Moniker moniker = null;
			
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string nodeName = reader.LocalName;
				if (String.Compare(nodeName, MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					moniker = CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					if (derivedClassMonikers == null)
					  ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					Debug.Assert(derivedClassMonikers != null);
					DomainClassInfo info = null;
					if (derivedClassMonikers.TryGetValue(nodeName, out info) && info != null)
					{
						OutPortSerializer serializer = serializationContext.Directory.GetSerializer(info.Id) as OutPortSerializer;
						Debug.Assert(serializer != null, "Cannot find serializer for " + info.Name + "!");
						moniker = serializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}
			
			return moniker;
		}
		
        /// <summary>
        /// Create and initialize an instance of the target moniker of a relationship from currently open
        /// XML element or attribute of a relationship.
        /// This class is responsible for relationship where sourceRolePlayer is target of this relationship, but monikers
        /// can belong to any ModelElement class including this class.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="reader">Open Xml reader. On enter this instance is positioned at the point after first XML element or attribute representing this instance, on exit this instance must be left at the point before end element or attribute.</param>
		/// <param name="sourceRolePlayer">Source element in the relationship.</param>
		/// <param name="relDomainClassId">ID of the relationship DomainClass that binds the sourceRolePlayer with the target.</param>
        /// <param name="partition">Partition to create the ModelElement instance in.</param>
		/// <returns>The newly created moniker or null if error.</returns>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			string qualifiedName = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, MonikerAttributeName);
			// A reference with no name attribute, or an empty one, cannot be resolved, so it is
			// reported and no moniker is returned.
			if (String.IsNullOrEmpty(qualifiedName))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, MonikerAttributeName);
				return null;
			}

			DomainRelationshipXmlSerializer relSerializer = serializationContext.Directory.GetSerializer(relDomainClassId) as DomainRelationshipXmlSerializer;
			Debug.Assert(relSerializer != null, "Cannot find serializer for DomainRelationship with Id " + relDomainClassId + "!");
			// The name is resolved against OutPort as the target class, through the relationship's
			// own serializer, so that serializer's rules for qualifying references apply.
			Moniker moniker = relSerializer.MonikerizeReference(serializationContext, sourceRolePlayer, OutPort.DomainClassId, qualifiedName, partition.Store);
					
			// Location, line and column are recorded so that a reference the store fails to
			// resolve later can be reported at its place in the file.
			moniker.Location = serializationContext.Location;
			IXmlLineInfo lineInfo = reader as IXmlLineInfo;
			if (lineInfo != null)
			{
				moniker.Line = lineInfo.LineNumber;
				moniker.Column = lineInfo.LinePosition;
			}
			
			return moniker;
		}
		
        /// <summary>
        /// Constructs the table of names of XML moniker elements corresponding to classes derived from OutPort.
        /// </summary>
		/// <param name="serializationContext">Serialization context.</param>
        /// <param name="domainDataDirectory">Directory of domain data.</param>
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(derivedClassMonikers == null);
			
			// Cache some key data
			derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo domainClassInfo = domainDataDirectory.GetDomainClass(OutPort.DomainClassId);
			Debug.Assert(domainClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> allDescendants = domainClassInfo.AllDescendants;
			if (allDescendants != null)
			{
				// Unlike the element table, abstract classes are kept here, because a moniker only
				// refers to an existing element and never creates one.
				foreach (DomainClassInfo childInfo in allDescendants)
				{
					DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(childInfo.Id);
					if (serializer != null)
					{
						string nodeName = serializer.MonikerTagName;
						if (!string.IsNullOrEmpty(nodeName))
						{
							Debug.Assert(!derivedClassMonikers.ContainsKey(nodeName));
							derivedClassMonikers.Add(nodeName, childInfo);
						}
					}
				}
			}
		}
				
        /// <summary>
		/// Write the moniker of this instance (element is in target role) to writer.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">Instance of element to serialize.</param>
        /// <param name="writer">Open Xml writer. On enter this instance is positioned at sibling element of relationship. On exit this instance must be left at the same position as when entered.</param>
        /// <param name="sourceRolePlayer">Source element in the relationship.</param>
        /// <param name="relSerializer">The serializer to use for serializing the relationship.</param>
		public override void WriteMoniker(SerializationContext serializationContext, ModelElement element, XmlWriter writer, ModelElement sourceRolePlayer, DomainRelationshipXmlSerializer relSerializer)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");
			Debug.Assert(writer != null);
			if (writer == null)
				throw new ArgumentNullException("writer");
			Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null)
				throw new ArgumentNullException("sourceRolePlayer");
			Debug.Assert(relSerializer != null);
			if (relSerializer == null)
				throw new ArgumentNullException("relSerializer");

			// The relationship serializer decides the form of the reference, so it matches what
			// MonikerizeReference expects when the file is read back.
			string qualifiedNameOfElement = relSerializer.SerializeReference(serializationContext, sourceRolePlayer, element);

			Debug.Assert(!String.IsNullOrEmpty(qualifiedNameOfElement));

			writer.WriteStartElement(MonikerTagName);		
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, MonikerAttributeName, qualifiedNameOfElement);
			writer.WriteEndElement();
		}
		
        /// <summary>
        /// Serialize instance element to writer.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">Instance of element to serialize.</param>
        /// <param name="writer">Open Xml writer where serialized output should go, serializer should write proper start element and end element around child element nodes.</param>
        /// <param name="rootElementSettings">Non-null when serializing root element, contains additional info.</param>
		public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");
			Debug.Assert(writer != null);
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Create element containing properties, relationships		
			if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{			
				writer.WriteStartElement(XmlTagName);
			}
			
			// ToString(4) writes all four version parts, for example 1.0.0.0.
			if (rootElementSettings != null && rootElementSettings.Version != null) writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));
			// The "D" format gives the hyphenated 36-character form, for example
			// 00000000-0000-0000-0000-000000000000, which the Guid constructor accepts when the
			// file is read back.
			writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));
			
			// Serialize properties, extensions and children
			WritePropertiesAsAttributes(serializationContext, element, writer);
			
			// Extensions are written only for the root element.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				 TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}

			if (!serializationContext.Result.Failed)
			{
				WriteElements(serializationContext, element, writer);
			}
				
			writer.WriteEndElement();
		}
		
        /// <summary>
        /// Serialize the properties that are serialized as XML attributes (overload to handle additional classes).
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">Instance of element to serialize.</param>
        /// <param name="writer">Open Xml writer where serialized output should go.</param>
		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WritePropertiesAsAttributes(serializationContext, element, writer);
	
			OutPort instance = element as OutPort;
			Debug.Assert(instance != null, "Expecting an instance of OutPort");

			if (!serializationContext.Result.Failed)
			{
				string interfaceAttribute = instance.InterfaceAttribute;
				if (!serializationContext.Result.Failed)
				{
					// A null value is never written, and "None" is left out as the default unless
					// the context asks for defaults to be written; reading an absent attribute
					// leaves the property as constructed.
					if (interfaceAttribute != null && (serializationContext.WriteOptionalPropertiesWithDefaultValue || string.CompareOrdinal(interfaceAttribute, "None") != 0))
					{
						TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "interfaceAttribute", interfaceAttribute);
					}
				}
			}
			if (!serializationContext.Result.Failed)
			{
				APITargets apiRestrictions = instance.ApiRestrictions;
				string tmp = SerializationUtilities.GetString(serializationContext, apiRestrictions);
				if (!serializationContext.Result.Failed)
				{
					// The enum's string form is compared with "Service|App", the text the
					// attribute is left out for unless defaults are requested.
					if (serializationContext.WriteOptionalPropertiesWithDefaultValue || string.CompareOrdinal(tmp, "Service|App") != 0)
					{
						TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "apiRestrictions", tmp);
					}
				}
			}
		}

        /// <summary>
        /// Serialize the properties that are serialized as XML child elements (overload to handle additional classes).
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">Instance of element to serialize.</param>
        /// <param name="writer">Open Xml writer where serialized output should go.</param>
		protected override void WriteElements(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WriteElements(serializationContext, element, writer);

			OutPort instance = element as OutPort;
			Debug.Assert(instance != null, "Expecting an instance of OutPort!");
				
			if (!serializationContext.Result.Failed)
				WriteChildElements(serializationContext, instance, writer);
		}
		
        /// <summary>
		/// Serialize instance element to writer.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">Instance of element to serialize.</param>
        /// <param name="writer">Open Xml writer where serialized output should go.</param>
		private static void WriteChildElements(SerializationContext serializationContext, OutPort element, XmlWriter writer)
		{
			// Handle relationships

			// Container element targets
			ReadOnlyCollection<Connection> allConnections = Connection.GetLinksToTargets(element);
			// With no connections, no "targets" container is written at all; reading accepts
			// either no container or an empty one.
			if (!serializationContext.Result.Failed && allConnections.Count > 0)
			{
				writer.WriteStartElement("targets");

				// Serialize Connection
				foreach (Connection child in allConnections)
				{		
					if (serializationContext.Result.Failed)
					{
						// Do not process any more relationships as soon as we encounter an error
						break;
					}
					
					DomainClassXmlSerializer childSerializer = serializationContext.Directory.GetSerializer(child.GetDomainClass().Id);
					Debug.Assert(childSerializer != null, "Cannot find serializer for " + child.GetDomainClass().Name + "!");
					childSerializer.Write(serializationContext, child, writer);
				}
				
				// </container>
				writer.WriteEndElement();
			}
		}
		
        /// <summary>
        /// Calculates the fully path to this instance in XML document
        /// Example: /document/container/relationship/elementmoniker/
        /// </summary>
		/// <param name="directory">Serialization directory.</param>
        /// <param name="element">Element that qualified name to be calculated.</param>
        /// <returns>Fully qualified name of element.</returns>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");
			
			OutPort instance = element as OutPort;
			Debug.Assert(instance != null, "Expecting an instance of OutPort!");

			string name = instance.Name;
			string parentQualifiedName = null;
			ModelElement parentInstance = DomainClassInfo.FindEmbeddingElement(instance);
			
			if (parentInstance != null)
			{
				DomainClassXmlSerializer parentSerializer = directory.GetSerializer(parentInstance.GetDomainClass().Id);
				Debug.Assert(parentSerializer != null, "Cannot find serializer for " + parentInstance.GetDomainClass().Name + "!");
				parentQualifiedName = parentSerializer.CalculateQualifiedName(directory, parentInstance);
			}
			
			// An element with no embedding parent, or whose parent has no qualified name, becomes
			// a root path, for example "/Out1".
			if (String.IsNullOrEmpty(parentQualifiedName))
			{
				return String.Format(CultureInfo.CurrentCulture, "/{0}", name);
			}
			else
			{
				// A parent name that is already fully qualified is joined as it stands, for
				// example "/Comp/Out1"; otherwise a leading slash is added, giving "/Comp/Out1"
				// from "Comp".
				if (SimpleMonikerResolver.IsFullyQualified(parentQualifiedName))
				{
					return String.Format(CultureInfo.CurrentCulture, "{0}/{1}", parentQualifiedName, name);
				}
				else
				{
					return String.Format(CultureInfo.CurrentCulture, "/{0}/{1}", parentQualifiedName, name);
				}
			}
		}
		
        /// <summary>
		/// Gets the qualifier for the moniker of given instance.
        /// </summary>
        /// <param name="directory">Serialization directory.</param>
        /// <param name="element">Element that moniker qualifier to get.</param>
        /// <returns>String to be used as moniker qualifier, otherwise empty string.</returns>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");
			
			OutPort instance = element as OutPort;
			Debug.Assert(instance != null, "Expecting an instance of OutPort!");
			// A port takes the moniker qualifier of its embedding parent; a port with no parent
			// has an empty qualifier.
			ModelElement parentInstance = DomainClassInfo.FindEmbeddingElement(instance);
			if (parentInstance != null)
			{
				DomainClassXmlSerializer parentSerializer = directory.GetSerializer(parentInstance.GetDomainClass().Id);
				Debug.Assert(parentSerializer != null, "Cannot find serializer for " + parentInstance.GetDomainClass().Name + "!");
				return parentSerializer.GetMonikerQualifier(directory, parentInstance);
			}
			else
			{
				return String.Empty;
			}
		}
		
		#endregion // Reader interface
	}
}
