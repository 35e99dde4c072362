#pragma warning disable 414, 1591

#region Imports

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.VisualStudio.Modeling;
using DslModeling=Microsoft.VisualStudio.Modeling;
using DslDiagrams=Microsoft.VisualStudio.Modeling.Diagrams;
#endregion

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// DispatcherSerializer is an XML serializer for Dispatcher.
	/// </summary>
	public class DispatcherSerializer : CustomComponentSerializer
	{
	   
		#region Imports

		#endregion

		#region Constructor, domain class / relationship to handle
		
		/// <summary>
		/// The constructor.
		/// </summary>
	  public DispatcherSerializer()
		{
#region DispatcherSerializer Constructor (Dispatcher)


#endregion

		}
	   
		#endregion
		#region Cache for monikerized derived domain classes
		/// <summary>
		/// Maps XML tag names of concrete derived classes to their class info. It stays null until
		/// a tag that is not this class's own is first read.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses;
		/// <summary>
		/// Maps moniker tag names of derived classes to their class info. It is built lazily the
		/// same way and covers abstract classes too.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;
		#endregion

		#region Cache Reset
		/// <summary>
		/// Reset the internal state of this instance.
		/// </summary>
		public override void Reset()
		{
#region DispatcherSerializer Reset (Dispatcher)

			base.Reset();

			// Clearing the tables makes them rebuild against the directory used by the next load.
			derivedClasses = null;
			derivedClassMonikers = null;

#endregion

		}
		#endregion
	   
		#region Xml tag names for this domain class
		/// <summary>
		/// XML tag name for the element.
		/// </summary>
		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get
			{
#region DispatcherSerializer.XmlTagName Get (Dispatcher)

				return "dispatcher";

#endregion
			}
		}

		/// <summary>
		/// XML tag name for serializing the instance as a Moniker.
		/// </summary>
		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get
			{
#region DispatcherSerializer.MonikerTagName Get (Dispatcher)

				return "dispatcherMoniker";

#endregion
			}
		}

		/// <summary>
		/// XML attribute name to write monikerized source rolePlayer properties to.
		/// </summary>
		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get
			{
#region DispatcherSerializer.MonikerAttributeName Get (Dispatcher)

				return "name";

#endregion
			}
		}
	   #endregion

		#region Read

		/// <summary>
		/// Read the current XmlReader node that corresponds to the type.
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="element">Context element.</param>
		/// <param name="reader">XmlReader to read extension information from.</param>
		public override  void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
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
			
#region DispatcherSerializer ReadBeforePropertyAttributes (Dispatcher)

#endregion
			

			// Attributes must be read before SkipToFirstChild moves the reader off the start tag,
			// because after that they are no longer reachable.
			ReadPropertiesFromAttributes(serializationContext, element, reader);

			// Read elements
			if (serializationContext.Result.Failed == false)
			{
				if (!reader.IsEmptyElement)
				{
					// An empty element such as <dispatcher/> has no children, so the reader is
					// only moved to a first child when content exists.
					SerializationUtilities.SkipToFirstChild(reader);
#region DispatcherSerializer ReadBeforeElements (Dispatcher)

#endregion
					// Extension data is read ahead of the domain child elements, and the order
					// matches Write, which emits extensions before WriteElements.
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

#region DispatcherSerializer ReadBeforeCustomElements (Dispatcher)

#endregion

					// Child elements are consumed until a non-element node (normally the end tag)
					// or end of file. Anything ReadElements leaves unconsumed is reported as
					// unexpected and skipped, so a single unknown child cannot stall the loop.
					while (serializationContext.Result.Failed == false
						&& reader.EOF == false 
						&& reader.NodeType == XmlNodeType.Element)
					{
						ReadElements(serializationContext, element, reader);

						if (serializationContext.Result.Failed == false 
							&& reader.EOF == false 
							&& reader.NodeType == XmlNodeType.Element)
						{
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
							SerializationUtilities.Skip(reader);
						}
					}
				}
#region DispatcherSerializer ReadAfterElements (Dispatcher)

#endregion

			}		

#region DispatcherSerializer ReadAfterElements (Dispatcher)

#endregion
			// Always skips past the current node, even after a failure or an empty element, so the
			// caller's reader ends up on the node after this element whatever happened inside it.
			SerializationUtilities.Skip(reader);
		}


		/// <summary>
		/// Initializes the element from XmlAttributes.
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="element">Context element.</param>
		/// <param name="reader">XmlReader to read attribute information from.</param>.		
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			// The base attributes come first. The Failed check below stops reading this class's
			// own attributes if the base reported a failure.
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);
			
			Dispatcher instance = element as Dispatcher;
			Debug.Assert(instance != null, "Expecting an instance of Dispatcher");

			if (serializationContext.Result.Failed == false)
			{
#region DispatcherSerializer PreReadingProperties (Dispatcher)

#endregion
				string value;
				value = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, element, reader, "interfaceAttribute");
				// A missing attribute leaves the property at its default. A value that cannot be
				// converted is logged and ignored, and is not treated as a failure.
				if (value != null)
				{
					string tmpValue;
					if (SerializationUtilities.TryGetValue(serializationContext, value, out tmpValue))
					{
						instance.InterfaceAttribute = tmpValue;
					}
					else
					{
						ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(serializationContext, reader, "interfaceAttribute", typeof(System.String), value);
					}
				}
#region DispatcherSerializer IntermediateReadingProperties (Dispatcher)

#endregion

			}

#region DispatcherSerializer PostReadingProperties (Dispatcher)

#endregion
			
		}

		/// <summary>
		/// Checks XmlReader to see if this serializer can create an instance of the ModelElement for it.
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="partition">Partition in which the ModelElement will be created.</param>
		/// <param name="reader">XmlReader to read information from.</param>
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

#region DispatcherSerializer TryCreateInstance (Dispatcher)

			
#endregion

			ModelElement element = null;
			if (serializationContext.Result.Failed == false 
				&& reader.EOF == false 
				&& reader.NodeType == XmlNodeType.Element)
			{
				string xmlTagName = reader.LocalName;

				// An exact tag match creates a Dispatcher here. Any other tag may belong to a
				// derived class, which is looked up next. An unknown tag returns null so the
				// caller can try other serializers.
				if (string.Compare(xmlTagName, XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					element = CreateInstance(serializationContext, reader, partition);
				}
			   else
				{
					// The lookup table is built lazily on first use and cleared by Reset, so
					// derived classes are found from the directory of the current partition.
					if (derivedClasses == null)
					{
						ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
					}

					Debug.Assert(derivedClasses != null);
					DomainClassInfo monikerizedClass = null;
					if (derivedClasses.TryGetValue(xmlTagName, out monikerizedClass))
					{
						// The table only holds non-null entries, so this check is purely
						// defensive.
						if (monikerizedClass != null)
						{
							// Need to redirect to a different serializer - we have a derived class
							DispatcherSerializer serializer = serializationContext.Directory.GetSerializer(monikerizedClass.Id) as DispatcherSerializer;
							Debug.Assert(serializer != null, "Cannot find serializer for " + monikerizedClass.Name + "!");
							// CreateInstance is a virtual call, so the derived serializer builds
							// its own element type and not a plain Dispatcher.
							element = serializer.CreateInstance(serializationContext, reader, partition);
						}
					}
				}
			}

#region DispatcherSerializer TryCreateInstanceBeforeReturn (Dispatcher)

#endregion

			return element;
		}


		/// <summary>
		/// Creates an instance of the ModelElement from the XmlReader content.
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="reader">XmlReader to read information from.</param>
		/// <param name="partition">Partition in which the ModelElement will be created.</param>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			ModelElement element = null;

#region DispatcherSerializer CreateInstanceBeforeCreation (Dispatcher)

#endregion

			string idStr = reader.GetAttribute("Id");
			Guid id;

			try
			{
				// A missing Id is not fatal. A fresh Guid is used and MissingId is logged, so
				// references to the original Id will not resolve to this element.
				if (string.IsNullOrEmpty(idStr))
				{
					// This shouldn't happen normally since Etxm will always give us an Id for
					// our element. If it does happen, we create an Id on the fly, and we'll be
					// in an inconsistent state. We log an error, but continue, as this may be used
					// for diagnostic purposes.
					id = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					// new Guid throws FormatException for malformed text. Each exception caught
					// below is logged as an invalid Id, and null is returned without any exception
					// leaving this method.
					id = new Guid(idStr);
				}
				
				// The Id is assigned at construction through a PropertyAssignment so the element
				// is created with the Guid from the file rather than a generated one.
				element = new Dispatcher(partition,
					new PropertyAssignment(ElementFactory.IdPropertyAssignment, id)				);
			}
			catch (ArgumentNullException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idStr);
				element = null;
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idStr);
				element = null;
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idStr);
				element = null;
			}

#region DispatcherSerializer CreateInstanceAfterCreation (Dispatcher)

#endregion
			
			return element;
		}

		/// <summary>
		/// Helper to construct derived classes for our domain class Dispatcher
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="domainDataDirectory">Directory for looking up domain information.</param>
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(derivedClasses == null);
			// Keys are compared with the current culture, consistent with the string.Compare used
			// in TryCreateInstance.
			derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			DomainClassInfo domainClassInfo = domainDataDirectory.GetDomainClass(Dispatcher.DomainClassId);
			Debug.Assert(domainClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> allDerivedClasses = domainClassInfo.AllDescendants;

			if (allDerivedClasses != null)
			{
				foreach (DomainClassInfo dci in allDerivedClasses)
				{
				   Type type = dci.ImplementationClass;
					// Abstract classes are never instantiated from XML, so they get no entry in
					// this table.
					if (!type.IsAbstract)
					{
						// derived instantiable class - add it to our cache.
						DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(dci.Id);
						if (serializer != null)
						{
							string xmlTag = serializer.XmlTagName;

							// Only serializers with a tag can be matched by name. A duplicate tag
							// would make Add throw, which the assert flags in debug builds.
							if (string.IsNullOrEmpty(xmlTag) == false)
							{
								// We should never have exactly the same tag be serializable by more than one 
								// ME serializer as that would get us into trouble when we try to 
								// find the actual serializer on read.
								Debug.Assert(derivedClasses.ContainsKey(xmlTag) == false);
								derivedClasses.Add(xmlTag, dci);
							}
						}
					}
					else
					{
						// we don't serialize anything for abstract classes
					}
				}
			}
		}
		#endregion
	   
		#region Monikers

		/// <summary>
		/// Checks the XmlReader to see if this serializer can create an instance of the Moniker it represents.
		/// Reader is advanced to the node after the Moniker if it suceeds
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="reader">XmlReader to read information from.</param>
		/// <param name="sourceRolePlayer">Context ModelElement for this Moniker.</param>
		/// <param name="relDomainClassId">DomainRelationshipInfo Id for the relationship between the element and moniker.</param>
		/// <param name="partition">Partition in which the Moniker will be created.</param>
		/// <returns>Moniker or null</returns>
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

			Moniker element = null;
			if (serializationContext.Result.Failed == false
				&& reader.EOF == false 
				&& reader.NodeType == XmlNodeType.Element)
			{
				string xmlTagName = reader.LocalName;

				// The moniker path mirrors TryCreateInstance but matches MonikerTagName, for
				// example "dispatcherMoniker", against the moniker table.
				if (string.Compare(xmlTagName, MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					element = CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					if (derivedClassMonikers == null)
					{
						ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					}

					Debug.Assert(derivedClassMonikers != null);
					DomainClassInfo monikerizedClass = null;
					if (derivedClassMonikers.TryGetValue(xmlTagName, out monikerizedClass))
					{
						if (monikerizedClass != null)
						{
							// Need to redirect to a different serializer - we have a derived class
							DispatcherSerializer serializer = serializationContext.Directory.GetSerializer(monikerizedClass.Id) as DispatcherSerializer;
							Debug.Assert(serializer != null, "Cannot find serializer for " + monikerizedClass.Name + "!");
							element = serializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
						}
					}
				}
			}

			return element;
		}


		/// <summary>
		/// Creates a Moniker for the XmlReader content.
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="reader">XmlReader to read information from.</param>
		/// <param name="sourceRolePlayer">Context ModelElement for this Moniker.</param>
		/// <param name="relDomainClassId">DomainRelationshipInfo Id for the relationship between the element and moniker.</param>
		/// <param name="partition">Partition in which the Moniker will be created.</param>
		/// <returns>Moniker or null</returns>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			string monikerName = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, MonikerAttributeName);
			// A moniker without a "name" value cannot be resolved, so it is reported and null is
			// returned, and no reference is created.
			if (string.IsNullOrEmpty(monikerName))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, MonikerAttributeName);
				return null;
			}

			DomainRelationshipXmlSerializer relSerializer = serializationContext.Directory.GetSerializer(relDomainClassId) as DomainRelationshipXmlSerializer;
			Debug.Assert(relSerializer != null, "Cannot find serializer for DomainRelationship with Id " + relDomainClassId + "!");

			// Only an unresolved moniker is created here. The relationship serializer resolves the
			// name to an element later, once the whole model is loaded.
			Moniker moniker = relSerializer.MonikerizeReference(serializationContext, sourceRolePlayer, Dispatcher.DomainClassId, monikerName, partition.Store);
			moniker.Location = serializationContext.Location;
			// The line and column are recorded only if the reader tracks positions, so that
			// resolution errors can point to the right spot in the file.
			IXmlLineInfo iLineInfo = reader as IXmlLineInfo;
			if (iLineInfo != null)
			{
				moniker.Line = iLineInfo.LineNumber;
				moniker.Column = iLineInfo.LinePosition;
			}
			return moniker;
		}


		/// <summary>
		/// Helper to construct monikerized derived classes for our domain class Dispatcher
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="domainDataDirectory">Directory for looking up domain information.</param>
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(derivedClassMonikers == null);
			// Unlike the element table, abstract derived classes are not excluded here, because a
			// reference to an abstract type can still be written as a moniker.
			derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			DomainClassInfo domainClassInfo = domainDataDirectory.GetDomainClass(Dispatcher.DomainClassId);
			Debug.Assert(domainClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> allDerivedClasses = domainClassInfo.AllDescendants;

			if (allDerivedClasses != null)
			{
				foreach (DomainClassInfo dci in allDerivedClasses)
				{
					DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(dci.Id);
					if (serializer != null)
					{
						string xmlTag = serializer.MonikerTagName;

						if (string.IsNullOrEmpty(xmlTag) == false)
						{
							// We should never have exactly the same tag be serializable by more than one 
							// ME serializer as that would get us into trouble when we try to 
							// find the actual serializer on read.
							Debug.Assert(derivedClassMonikers.ContainsKey(xmlTag) == false);
							derivedClassMonikers.Add(xmlTag, dci);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Serialize the instance as a Moniker.
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="element">Context element.</param>
		/// <param name="writer">XmlWriter to write moniker information to.</param>
		/// <param name="sourceRolePlayer">Context ModelElement for this Moniker.</param>
		/// <param name="relSerializer">DomainRelationshipXmlSerializer for monikerizing reference.</param>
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

			// The relationship serializer decides the reference text. Its output, for example
			// "/Root/Disp1", is written as the "name" attribute of an empty moniker element.
			string monikerName = relSerializer.SerializeReference(serializationContext, sourceRolePlayer, element);
			Debug.Assert(!string.IsNullOrEmpty(monikerName));

			// write the moniker
			writer.WriteStartElement(MonikerTagName);
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, MonikerAttributeName, monikerName);
			writer.WriteEndElement();
		}

		#endregion

		#region Write

		/// <summary>
		/// Serialize the instance.
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="element">Context element.</param>
		/// <param name="writer">XmlWriter to write element information to.</param>
		/// <param name="rootElementSettings">Current serialization settings.</param>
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

#region DispatcherSerializer WriteBefore (Dispatcher)

#endregion
			
			// A target namespace is written only for the root element, which also declares the
			// domain model namespaces. Nested elements use no namespace.
			if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer,
					rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(XmlTagName);
			}

#region DispatcherSerializer AfterTag (Dispatcher)

#endregion

			if (rootElementSettings != null && rootElementSettings.Version != null)
			{
				writer.WriteAttributeString(
						"dslVersion",
						rootElementSettings.Version.ToString(4));
			}
			// The Id uses the "D" format, for example 6f9619ff-8b86-d011-b42d-00c04fc964ff, which
			// the Guid constructor in CreateInstance reads back.
			writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));

			WritePropertiesAsAttributes(serializationContext, element, writer);

#region DispatcherSerializer AfterAttributes (Dispatcher)

#endregion

			// Extensions are written only when root settings are given, although Read always tries
			// to read them.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
#region DispatcherSerializer BeforeExtensions (Dispatcher)

#endregion
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
#region DispatcherSerializer AfterExtensions (Dispatcher)

#endregion
			}

#region DispatcherSerializer BeforeElements (Dispatcher)

#endregion
			
			
			if (!serializationContext.Result.Failed)
			{
				WriteElements(serializationContext, element, writer);

#region DispatcherSerializer BeforeCustomElements (Dispatcher)

#endregion
				
#region DispatcherSerializer AfterElements (Dispatcher)

#endregion

			}
			
			// The end element is always written, even after a failure, so the XML document stays
			// well formed.
			writer.WriteEndElement();

#region DispatcherSerializer WriteAfter (Dispatcher)

#endregion
			
		}


		/// <summary>
		/// Serializes the ModelElement properties as XML attributes.
		/// </summary>
		/// <param name="serializationContext">Serialization/deserialization context.</param>
		/// <param name="element">ModelElement to serialize.</param>
		/// <param name="writer">XmlWriter to write properties to.</param>
		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer) 
		{
			base.WritePropertiesAsAttributes(serializationContext, element, writer);

			Dispatcher instance = element as Dispatcher;
			Debug.Assert(instance != null, "Expecting an instance of Dispatcher");

#region DispatcherSerializer BeforeStartingProperties (Dispatcher)

#endregion
			
			if (!serializationContext.Result.Failed)
			{
				string value = instance.InterfaceAttribute;
				if (!serializationContext.Result.Failed)
				{
					// Null or empty values are omitted. On read, a missing attribute leaves the
					// default, so an empty string round-trips as whatever the default is.
					if (!string.IsNullOrEmpty(value))
						TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "interfaceAttribute", value);
				}
#region DispatcherSerializer InBetweenProperties (Dispatcher)

#endregion
			}

#region DispatcherSerializer BeforeEndingProperties (Dispatcher)

#endregion
			
		}	

		#endregion
	   
		#region CalculateQualifiedName
		/// <summary>
		/// Calculates a qualified name for the element. This is based on the top level element.
		/// </summary>
		/// <param name="directory">Directory to retrieve serializers from when serializing moniker</param>
		/// <param name="element">Element</param>
		/// <returns>Qualified name or empty string</returns>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null, "Must pass in a directory");
			if (directory == null)
				throw new ArgumentNullException("directory");
			
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			Dispatcher instance = element as Dispatcher;
			Debug.Assert(instance != null, "Expecting an instance of Dispatcher!");

#region DispatcherSerializer BeforeCalculateQualifiedName (Dispatcher)

#endregion

			// The qualified name is the element's Name appended to its embedding parent's
			// qualified name.
			string monikerLabel = instance.Name;

			string directoryName = null;
			ModelElement embeddingElement = DomainClassInfo.FindEmbeddingElement(instance);

			if (embeddingElement != null)
			{
				DomainClassXmlSerializer directorySerializer = directory.GetSerializer(embeddingElement.GetDomainClass().Id);
				Debug.Assert(directorySerializer != null,
					"Cannot find serializer for " + embeddingElement.GetDomainClass().Name + "!");
				// This recurses up the embedding chain until it reaches an element with no
				// embedding parent.
				directoryName = directorySerializer.CalculateQualifiedName(directory, embeddingElement);
			}

			// For example, with no parent name this gives "/D1". With a fully qualified parent
			// "/Root" it gives "/Root/D1". With an unqualified parent "Root" it gives "/Root/D1".
			if (string.IsNullOrEmpty(directoryName))
			{
				return string.Format(CultureInfo.CurrentCulture, @"/{0}", monikerLabel);
			}
			else if (SimpleMonikerResolver.IsFullyQualified(directoryName))
			{
				return string.Format(CultureInfo.CurrentCulture, @"{0}/{1}", directoryName, monikerLabel);
			}
			else
			{
				return string.Format(CultureInfo.CurrentCulture, @"/{0}/{1}", directoryName, monikerLabel);
			}
		}
		#endregion
	   
		#region GetMonikerQualifier
		/// <summary>
		/// Returns a string specifying any qualifier for this element
		/// that should be serialized when a Moniker is created for it.
		/// </summary>
		/// <param name="directory">Directory to retrieve serializers from when serializing moniker</param>
		/// <param name="element">Element for which Moniker is being serialized.</param>
		/// <returns>Moniker qualifier or empty string</returns>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null, "Must pass in a directory");
			if (directory == null)
				throw new ArgumentNullException("directory");

			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			Dispatcher instance = element as Dispatcher;
			Debug.Assert(instance != null, "Expecting an instance of Dispatcher!");

#region DispatcherSerializer GetMonikerQualifier (Dispatcher)


#endregion

			// The qualifier is not set by this class. It is taken from the nearest embedding
			// ancestor, or empty at the top.
			ModelElement embeddingElement = DomainClassInfo.FindEmbeddingElement(instance);

			if (embeddingElement != null)
			{
				DomainClassXmlSerializer serializer = directory.GetSerializer(embeddingElement.GetDomainClass().Id);
				Debug.Assert(serializer != null, "Cannot find serializer for " + embeddingElement.GetDomainClass().Name + "!");
				return serializer.GetMonikerQualifier(directory, embeddingElement);
			}

			return string.Empty;
		}
		#endregion
	}
}

#pragma warning restore 414, 1591
