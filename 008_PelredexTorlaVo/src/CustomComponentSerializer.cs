using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;
using diagram = Microsoft.VisualStudio.Modeling.Diagrams;
using System.Drawing.Design;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Domain-specific implementation of the custom component serializer
	/// </summary>
	public class CustomComponentSerializer : NamedElementSerializer
	{
		/// <summary>
		/// Cache of XML tag name to concrete class derived from CustomComponent. It is built on
		/// first use by TryCreateInstance and cleared by Reset. Lookups are culture-sensitive, the
		/// same as the tag comparison in TryCreateInstance.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses;
		/// <summary>
		/// Cache of moniker tag name to class derived from CustomComponent. It is built on first
		/// use by TryCreateMonikerInstance and cleared by Reset.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;
		
		/// <summary>
		/// CustomComponentSerializer Constructor
		/// </summary>
		public CustomComponentSerializer()
			: base()
		{
		}

		/// <summary>
		/// Reset the serializer and clean up any cached derived class information.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			// The caches are dropped so the next read rebuilds them from whatever serializer
			// directory and domain data are in use then.
			this.derivedClasses = null;
			this.derivedClassMonikers = null; 
		}

		#region Serializer overrides

		/// <summary>
		/// Returns the XML tag name of the element being serialized.
		/// </summary>
		/// <value>XML tag name</value>
		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get
			{
				return "customComponent";
			}
		}

		/// <summary>
		/// Returns the moniker tag name of the element being serialized.
		/// </summary>
		/// <value>Moniker tag name</value>
		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get
			{
				return "customComponentMoniker";
			}
		}

		/// <summary>
		/// Returns the name of the moniker attribute for the element being serialized.
		/// </summary>
		/// <value>Moniker attribute name</value>
		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get
			{
				return "name";
			}
		}

		/// <summary>
		/// Reads the element's Xml using the specified XmlReader.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="element">Current element.</param>
		/// <param name="reader">XmlReader.</param>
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

			// Read properties from attributes first.
			this.ReadPropertiesFromAttributes(serializationContext, element, reader);

			// Read child Xml elements such as embedded elements, and element references nested via relationships.
			if (!serializationContext.Result.Failed)
			{
				if (!reader.IsEmptyElement)
				{
					// An empty element has no children and no end tag, so this step is done only
					// for a non-empty element. Extensions are read before the ordinary child
					// elements.
					SerializationUtilities.SkipToFirstChild(reader);

					// Read all the extensions under this node.
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

					// ReadElements stops at the first element it does not recognise. If such an
					// element is left, it is reported and skipped so the loop keeps moving forward
					// and cannot spin on it.
					while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						this.ReadElements(serializationContext, element, reader);

						//Belt and suspenders, shouldn't hit this case
						if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
						{
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
							SerializationUtilities.Skip(reader);
						}
					}
				}
			}

			// This runs even when reading failed. It moves the reader past this element's end tag,
			// or past the empty element itself, so the caller's loop resumes at the next sibling.
			SerializationUtilities.Skip(reader);
		}

		/// <summary>
		/// Reads properties for a given element from their XML attribute representation.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="element">The element to that owns the properties.</param>
		/// <param name="reader">XmlReader</param>
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			// The base attributes, such as Name, are read first. Each step is skipped once a
			// failure has been recorded.
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);

			CustomComponent customComponent = element as CustomComponent;
			Debug.Assert(customComponent != null, "Expecting an instance of CustomComponent");

			if (!serializationContext.Result.Failed)
			{
				// A value that cannot be converted is reported and ignored. The property keeps its
				// current value and reading continues.
				string moduleAttributeString = TorlaVoSerializationHelper.Instance.ReadAttribute( serializationContext, element, reader, "moduleAttribute");
				if (moduleAttributeString != null)
				{
					string moduleAttribute;
					if (SerializationUtilities.TryGetValue(serializationContext, moduleAttributeString, out moduleAttribute))
					{
						customComponent.ModuleAttribute = moduleAttribute;
					}
					else
					{
						ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(serializationContext, reader, "moduleAttribute", typeof(string), moduleAttributeString);
					}
				}
			}
		}
		
		/// <summary>
		/// Reads elements that are owned by the specified parent element represented by the specified node under the specified parent node.
		/// Derived classes should call this for the base class element first and then deserialize properties and child Xml elements specific to that element.
		/// </summary>
		/// <param name="serializationContext">SerializationContext.</param>
		/// <param name="element">Current element.</param>
		/// <param name="reader">XmlReader.</param>
		protected override void ReadElements(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			// The base children come first. The order must match WriteElements, because reading
			// stops at the first element it does not recognise.
			base.ReadElements(serializationContext, element, reader);

			CustomComponent customComponent = element as CustomComponent;
			Debug.Assert(customComponent != null, "Expecting an instance of CustomComponent!");

			// Children are only read when the reader sits on a start element. Anything else is
			// left for the caller's loop to end on.
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
				ReadChildElements(serializationContext, customComponent, reader);
		}
		
		/// <summary>
		/// Reads elements and references of the specified parent element represented by the specified node under the specified parent node.
		/// This method reads children of the specified element.
		/// </summary>
		/// <param name="serializationContext">SerializationContext.</param>
		/// <param name="element">Current element.</param>
		/// <param name="reader">XmlReader.</param>
		private static void ReadChildElements(SerializationContext serializationContext, CustomComponent element, XmlReader reader)
		{
			while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string elementName = reader.LocalName;

				switch (elementName)
				{
		            case "ports":
						// An empty "ports" element has no children to step into, so it is consumed
						// whole. Stepping into it with SkipToFirstChild would land the reader
						// outside the element.
						if (reader.IsEmptyElement)
						{
							SerializationUtilities.Skip(reader);
							break;
						}

						SerializationUtilities.SkipToFirstChild(reader);

						ReadCustomComponentHasPortsInstances(serializationContext, element, reader);

						// This consumes the closing "ports" tag after the last port has been read.
						SerializationUtilities.Skip(reader);
						break;
		            case "subclasses":
						// Same handling as "ports". An empty "subclasses" element is consumed
						// whole.
						if (reader.IsEmptyElement)
						{
							SerializationUtilities.Skip(reader);
							break;
						}

						SerializationUtilities.SkipToFirstChild(reader);

						ReadGeneralizationInstances(serializationContext, element, reader);

						// This consumes the closing "subclasses" tag.
						SerializationUtilities.Skip(reader);
						break;
					default:
						// Unknown element, leave it to the caller.
						return;
				}
			}
		}
 
		/// <summary>
		/// Reads CustomComponentHasPorts instances.
		/// </summary>
		/// <param name="serializationContext">SerializationContext.</param>
		/// <param name="element">A singleton CustomComponent.</param>
		/// <param name="reader">XmlReader.</param>
		private static void ReadCustomComponentHasPortsInstances(SerializationContext serializationContext, CustomComponent element, XmlReader reader)
		{
			while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				// Can we short-form create this as a ComponentPort?
				DomainClassXmlSerializer contentSerializer = serializationContext.Directory.GetSerializer(ComponentPort.DomainClassId);
				System.Diagnostics.Debug.Assert(contentSerializer != null, "Cannot find serializer for ComponentPort!");
				// This is the short form, where the child element is the port itself. It succeeds
				// only when the tag matches ComponentPort or one of its concrete derived classes.
				ComponentPort contentElement = contentSerializer.TryCreateInstance(serializationContext, reader, element.Partition) as ComponentPort;
				if (contentElement != null)
				{
					// Adding the port to Ports creates the CustomComponentHasPorts link. The
					// port's contents are then read with the serializer of its actual class, which
					// may be a derived class of ComponentPort.
					element.Ports.Add(contentElement);
					DomainClassXmlSerializer portSerializer = serializationContext.Directory.GetSerializer(contentElement.GetDomainClass().Id);
					System.Diagnostics.Debug.Assert(portSerializer != null, "Cannot find serializer for " + contentElement.GetDomainClass().Name + "!");
					portSerializer.Read(serializationContext, contentElement, reader);
					continue;
				}

				// This is not a simple relationship. Create an instance of the relationship
				// assuming that the relationship class in the xml represents the concrete
				// relationship.
				Type roleClassType = typeof( CustomComponentHasPorts);

				DomainRelationshipXmlSerializer linkSerializer = serializationContext.Directory.GetSerializer( CustomComponentHasPorts.DomainClassId ) as DomainRelationshipXmlSerializer;
				System.Diagnostics.Debug.Assert(linkSerializer != null, "Cannot find serializer for CustomComponentHasPorts!");
				
				// This is the long form, where the child element names the relationship class. If
				// the plain CustomComponentHasPorts class is written this way, a message is logged
				// because that class is expected in short form. The link is still read.
				CustomComponentHasPorts roleInstanceElement = linkSerializer.TryCreateInstance(serializationContext, reader, element.Partition) as CustomComponentHasPorts;
				if ( roleInstanceElement != null)
				{
					if (roleInstanceElement.GetType() == roleClassType)
					{
						// assume that the concrete type of the relationship is given as the name of the xml element.
						ComponentsSerializationBehaviorSerializationMessages.ExpectingShortFormRelationship( serializationContext, reader, typeof( CustomComponentHasPorts));
					}

					// Only the component end of the link is set here. The link's own serializer
					// reads the port end from the nested content.
					DomainRoleInfo.SetRolePlayer(roleInstanceElement, CustomComponentHasPorts.CustomComponentDomainRoleId, element);

					// get the serializer for the link, and process the child elements of the link element.
					DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(roleInstanceElement.GetDomainClass().Id);
					System.Diagnostics.Debug.Assert(serializer != null, "Cannot find serializer for " + roleInstanceElement.GetDomainClass().Name + "!");
					serializer.Read(serializationContext, roleInstanceElement, reader);
				}
				else
					SerializationUtilities.Skip(reader);
			}
		}

		/// <summary>
		/// Reads Generalization instances.
		/// </summary>
		/// <param name="serializationContext">SerializationContext.</param>
		/// <param name="element">A singleton CustomComponent.</param>
		/// <param name="reader">XmlReader.</param>
		private static void ReadGeneralizationInstances(SerializationContext serializationContext, CustomComponent element, XmlReader reader)
		{
			while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				// Is this a moniker that points to the CustomComponent that will be the Subclass?
				DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(CustomComponent.DomainClassId);
				System.Diagnostics.Debug.Assert(serializer != null, "Cannot find serializer for CustomComponent!");
				// Subclass links are stored as references by name rather than as nested elements.
				// The moniker is resolved later against the named CustomComponent.
				Moniker monikerElement = serializer.TryCreateMonikerInstance(serializationContext, reader, element, Generalization.DomainClassId, element.Partition);
				if (monikerElement != null)
				{
					// The element being read is the Superclass, and the referenced component is
					// the Subclass. The moniker element has no content to read, so it is skipped
					// straight away.
					new Generalization( element.Partition,
						new RoleAssignment( Generalization.SuperclassDomainRoleId, element),
						new RoleAssignment( Generalization.SubclassDomainRoleId, monikerElement));
					SerializationUtilities.Skip(reader);
					continue;
				}

				// This is not a moniker. Create an instance of the relationship
				// assuming that the relationship class in the xml represents the concrete
				// relationship.
				Type roleClassType = typeof( Generalization);

				DomainRelationshipXmlSerializer linkSerializer = serializationContext.Directory.GetSerializer(Generalization.DomainClassId ) as DomainRelationshipXmlSerializer;
				System.Diagnostics.Debug.Assert(linkSerializer != null, "Cannot find serializer for Generalization!");

				// This is the long form of a Generalization, handled the same way as ports. This
				// component becomes the Superclass, and the link serializer reads the rest.
				Generalization roleInstanceElement = linkSerializer.TryCreateInstance(serializationContext, reader, element.Partition) as Generalization;
				if ( roleInstanceElement != null)
				{
					if (roleInstanceElement.GetType() == roleClassType)
					{
						// assume that the concrete type of the relationship is given as the name of the xml element.
						ComponentsSerializationBehaviorSerializationMessages.ExpectingShortFormRelationship( serializationContext, reader, typeof( Generalization));
					}

					DomainRoleInfo.SetRolePlayer(roleInstanceElement, Generalization.SuperclassDomainRoleId, element);

					// get the serializer for the link, and process the child elements of the link element.
					DomainClassXmlSerializer relSerializer = serializationContext.Directory.GetSerializer(roleInstanceElement.GetDomainClass().Id);
					System.Diagnostics.Debug.Assert(relSerializer != null, "Cannot find serializer for " + roleInstanceElement.GetDomainClass().Name + "!");
					relSerializer.Read(serializationContext, roleInstanceElement, reader);
				}
				else
					SerializationUtilities.Skip(reader);
			}
		}

		#endregion // Serializer overrides

		#region Factory methods
		/// <summary>
		/// Tries to create an instance of CustomComponent.
		/// Just need a new Id. Nothing from the xml is required to create an instance.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="reader">XmlReader to read more information if needed</param>
		/// <param name="partition">Partition to create the model element in</param>
		/// <returns>Instance of the model element.</returns>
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
				string elementName = reader.LocalName;

				// Is this the class we were expecting?
				if (String.Compare(elementName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					element = this.CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// The table is built only once per serializer, and again after Reset.
					if (this.derivedClasses == null)
						ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);

					Debug.Assert(this.derivedClasses != null);
					DomainClassInfo derivedClass = null;

					// Can we create a element whose class ID matches the name of the element in the Xml?
					if ( derivedClasses.TryGetValue(elementName, out derivedClass) && (derivedClass != null))
					{
						CustomComponentSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as CustomComponentSerializer;
						System.Diagnostics.Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						element = derivedSerializer.CreateInstance(serializationContext, reader, partition); 
					}
				}
			}

			// The result is null when the tag matches neither this class nor a derived class, or
			// when the Id attribute is invalid. Callers treat null as "not this kind of element"
			// and try the next form.
			return element;
		}

		/// <summary>
		/// Create an instance of the CustomComponent.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="reader">XmlReader</param>
		/// <param name="partition">Partition to create the element in.</param>
		/// <returns>Model element.</returns>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			ModelElement element = null;

			// The Id attribute is expected in the Guid "D" form, 36 characters with hyphens, for
			// example 0f8fad5b-d9cb-469f-a165-70867728950e. This is the form Write produces.
			string id = reader.GetAttribute("Id");

			try
			{
				Guid elementId;

				// Deserialize the element's id.
				if (String.IsNullOrEmpty(id))
				{
					// No id specified, generate one.
					elementId = Guid.NewGuid();

					// A missing or empty Id does not fail the read. A fresh Guid is used and a
					// message records it.
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, elementId);
				}
				else
				{
					// Convert string into Guid.
					elementId = new Guid(id);
				}

				// The element keeps the id from the file, so links and diagrams that refer to that
				// id still match after loading.
				element = new CustomComponent(partition, new PropertyAssignment(ElementFactory.IdPropertyAssignment, elementId));
			}
			catch (ArgumentNullException)
			{
				// For an invalid Id a message is logged and no element is created. The method then
				// returns null.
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

			return element;
		}
		
		/// <summary>
		/// Build a table mapping XML tags into classes that are derived from CustomComponent.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="domainDataDirectory">DomainDataDirectory</param>
		private void ConstructDerivedClassesLookupTable( SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClasses == null);
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture );

			DomainClassInfo parentDomainClass = domainDataDirectory.GetDomainClass(CustomComponent.DomainClassId);
			Debug.Assert(parentDomainClass != null, "Cannot find DomainClassInfo for ModelRoot!");

			ReadOnlyCollection<DomainClassInfo> descendants = parentDomainClass.AllDescendants;
			if (descendants != null)
			{
				foreach(DomainClassInfo derivedClass in descendants)
				{
					Type implementationType = derivedClass.ImplementationClass;

					// Only need entries for non-abstract classes as abstract classes can not be instantiated.
					if (implementationType.IsAbstract )
						continue;

					DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer( derivedClass.Id );

					// Some classes, such as those in the Framework DSL do not provide serializers.
					// Skip all such classes.
					if ( derivedSerializer == null)
						continue;

					// Include only concrete classes in the table.
					string key = derivedSerializer.XmlTagName;
					if (!String.IsNullOrEmpty(key))
					{
						// There should only every be one DomainClass with this XmlTagName.
						Debug.Assert( !this.derivedClasses.ContainsKey(key));
						// Dictionary.Add throws ArgumentException if two concrete derived classes
						// share one XmlTagName, even in builds where the assert is compiled out.
						this.derivedClasses.Add( key, derivedClass);
					}
				}
			}
		}

		#endregion // Factory methods

		#region Monikers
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
			
			Moniker monikerElement = null;
	
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string elementName = reader.LocalName;

				// Monikers are matched on MonikerTagName. The moniker tag is different from the
				// element tag, so an element and a reference to it can be told apart.
				if (String.Compare(elementName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					monikerElement = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					// The moniker table is built only once per serializer, and again after Reset.
					if (this.derivedClassMonikers == null)
						ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);

					Debug.Assert(this.derivedClassMonikers != null);
					DomainClassInfo derivedClass = null;

					// Can we create a moniker whose class ID matches the name of the element in the Xml?
					if (derivedClassMonikers.TryGetValue(elementName, out derivedClass) && (derivedClass != null))
					{
						CustomComponentSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as CustomComponentSerializer;
						System.Diagnostics.Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						monikerElement = derivedSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition); 
					}
				}
			}

			return monikerElement;
		}

		/// <summary>
		/// Create an instance of the moniker of this element.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="reader">XmlReader</param>
		/// <param name="sourceRolePlayer">Source element playing the source role</param>
		/// <param name="relDomainClassId">RelDomainClassId</param>
		/// <param name="partition">Partition</param>
		/// <returns>Moniker of the model element.</returns>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			// The reference is the "name" attribute. For example, a moniker might read
			// name="/Root/Pump". A missing or empty name is reported and yields no moniker, so the
			// caller falls back to reading a relationship element.
			string relationshipMonikerString = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);

			if (String.IsNullOrEmpty(relationshipMonikerString))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				return null;
			}

			DomainRelationshipXmlSerializer serializer = serializationContext.Directory.GetSerializer(relDomainClassId) as DomainRelationshipXmlSerializer;
			Debug.Assert(serializer != null, "Cannot find serializer for DomainRelationship with Id " + relDomainClassId + "!");

			// The relationship serializer turns the name into an unresolved moniker in the store.
			// Resolution happens after loading.
			Moniker moniker = serializer.MonikerizeReference(serializationContext, sourceRolePlayer, CustomComponent.DomainClassId, relationshipMonikerString, partition.Store);
			// The file location and line/column are stored so an error for an unresolved reference
			// can point at this XML element.
			moniker.Location = serializationContext.Location;

			// get line number
			IXmlLineInfo lineInfo = reader as IXmlLineInfo;
			if (lineInfo != null)
			{
				moniker.Line = lineInfo.LineNumber;
				moniker.Column = lineInfo.LinePosition;
			}

			return moniker;
		}
		
		/// <summary>
		/// Build a table mapping XML tags into monikers of classes that are derived from CustomComponent.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="domainDataDirectory">DomainDataDirectory</param>
		private void ConstructDerivedClassMonikersLookupTable( SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClassMonikers == null);
			this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture );

			DomainClassInfo parentDomainClass = domainDataDirectory.GetDomainClass(CustomComponent.DomainClassId);
			Debug.Assert(parentDomainClass != null, "Cannot find DomainClassInfo for ModelRoot!");

			ReadOnlyCollection<DomainClassInfo> descendants = parentDomainClass.AllDescendants;
			if (descendants != null)
			{
				foreach(DomainClassInfo derivedClass in descendants)
				{
					// Abstract classes are kept in this table. A moniker only names an existing
					// element and creates none.
					DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer( derivedClass.Id );

					// Some classes, such as those in the Framework DSL do not provide serializers.
					// Skip all such classes.
					if ( derivedSerializer == null)
						continue;

					// All monikers are represented as part of the containing element.
					string key = derivedSerializer.MonikerTagName;
					if (!String.IsNullOrEmpty(key))
					{
						// There should only ever be one class which derives from CustomComponent with this MonikerTagName.
						Debug.Assert( !derivedClassMonikers.ContainsKey(key));
						// Dictionary.Add throws on a duplicate moniker tag name, as with the
						// element table.
						derivedClassMonikers.Add(key, derivedClass);
					}
				}
			}
		}
		#endregion // Monikers

		#region Serializer
		/// <summary>
		/// Serializes a moniker to an ancestor into the MonikerTagName Xml element.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="element">Current element</param>
		/// <param name="writer">XmlReader.</param>
		/// <param name="sourceRolePlayer">Source role player</param>
		/// <param name="relSerializer">The serializer for the DomainRelationship conntecting to the sourceRolePlayer.</param>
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

			// The reference string comes from the relationship serializer so it matches what
			// MonikerizeReference accepts on reading.
			string relationshipMonikerString = relSerializer.SerializeReference(serializationContext, sourceRolePlayer, element);

			Debug.Assert(!String.IsNullOrEmpty(relationshipMonikerString));
			// The element is written as a moniker tag with a single "name" attribute.
			// CreateMonikerInstance reads this attribute back.
			writer.WriteStartElement(this.MonikerTagName);
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, relationshipMonikerString);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the element's Xml using the specified XmlWriter.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="element">Current element</param>
		/// <param name="writer">XmlReader.</param>
		/// <param name="rootElementSettings">Root element settings, only specified for root elements</param>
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

			// Write root element information		
			if (rootElementSettings != null && !String.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				// If a namespace is provided, write out all subject dsl namespace
				// information
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				// Only the root element declares the domain model namespaces. Nested elements
				// inherit them.
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
			    writer.WriteStartElement(this.XmlTagName);
		    }
		    
		    if (rootElementSettings != null && rootElementSettings.Version != null)
		        writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

			// Write the Id attribute.
			writer.WriteAttributeString("Id", element.Id.ToString( "D", System.Globalization.CultureInfo.CurrentCulture));
			// Attributes must all be written before any child element, because XmlWriter cannot
			// add attributes once content has started.
			this.WritePropertiesAsAttributes(serializationContext, element, writer);

			// Extensions are written only for the root element.
			if (rootElementSettings != null)
			{
				// Write all the extensions.
				if (!serializationContext.Result.Failed)
				{
					TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
				}
			}

			if (!serializationContext.Result.Failed)
			{
				// Child elements are skipped once a failure is recorded, but the end tag below is
				// always written so the document stays well formed.
				this.WriteElements(serializationContext, element, writer);
			}

			// </customComponent>
		    writer.WriteEndElement();
		}

		/// <summary>
		/// Writes properties as XML attributes.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="element">Current element.</param>
		/// <param name="writer">XmlReader.</param>
		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WritePropertiesAsAttributes(serializationContext, element, writer);

			CustomComponent customComponent = element as CustomComponent;
			Debug.Assert(customComponent != null, "Expecting an instance of CustomComponent");

			if (!serializationContext.Result.Failed)
			{
				string moduleAttribute = customComponent.ModuleAttribute;
				if (!serializationContext.Result.Failed)
				{
					// If we are writing optional properties or this value is non-default, write the property
					if (moduleAttribute != null &&
						(serializationContext.WriteOptionalPropertiesWithDefaultValue ||
						String.CompareOrdinal(moduleAttribute, String.Empty) != 0))
					{
						TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "moduleAttribute", moduleAttribute);
					}
				}
			}
		}

		/// <summary>
		/// Writes elements that are owned by the specified parent element represented by the specified node under the specified parent node.
		/// Derived classes should overwrite this and call the base class first and then serialize properties and serialize child Xml elements specific to that element.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="element">The Xml Parent Node</param>
		/// <param name="writer">XmlReader.</param>
		protected override void WriteElements(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			// The base children are written first so the order matches ReadElements.
			base.WriteElements(serializationContext, element, writer);

			CustomComponent customComponent = element as CustomComponent;
			Debug.Assert(customComponent != null, "Expecting an instance of CustomComponent!");

			if (!serializationContext.Result.Failed)
				WriteChildElements(serializationContext, customComponent, writer);
		}

		/// <summary>
		/// Serializes elements and references of the specified parent element represented by the specified node under the specified parent node.
		/// This method serializes children of the specified element.
		/// </summary>
		/// <param name="serializationContext">SerializationContext</param>
		/// <param name="element">The parent ModelElement</param>
		/// <param name="writer">The XmlWriter</param>
		private static void WriteChildElements(SerializationContext serializationContext, CustomComponent element, XmlWriter writer)
		{
			ReadOnlyCollection<CustomComponentHasPorts> links = CustomComponentHasPorts.GetLinksToPorts(element);

			// No "ports" wrapper is written when there are no links. Reading handles an absent
			// wrapper as no ports.
			if (!serializationContext.Result.Failed && links.Count > 0)
			{
				writer.WriteStartElement("ports");

				Type classType = typeof( CustomComponentHasPorts);

				foreach (CustomComponentHasPorts link in links)
				{
					if (serializationContext.Result.Failed)
						break;

					// Try and write out the known instance directly.
					if (link.GetType() != classType)
					{
						// Note that we use the ID of the link to look up the xml serializer.
						DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(link.GetDomainClass().Id);
						Debug.Assert(serializer != null, "Cannot find serializer for " + link.GetDomainClass().Name + "!");
						serializer.Write(serializationContext, link, writer);
						continue;
					}

					ModelElement target = link.Port;

					// This will write the element in short form if it can, otherwise it
					// will write out the long form using the serializer for the target type.
					DomainClassXmlSerializer contentSerializer = serializationContext.Directory.GetSerializer(target.GetDomainClass().Id);
					Debug.Assert(contentSerializer != null, "Cannot find serializer for " + target.GetDomainClass().Name + "!");
					contentSerializer.Write(serializationContext, target, writer);
				}

				writer.WriteEndElement();
			}

			// Subclasses are written only as references, as monikers. The subclass components
			// themselves are serialized where they are embedded.
			ReadOnlyCollection<Generalization> relationships = Generalization.GetLinksToSubclasses(element);

			if (!serializationContext.Result.Failed && relationships.Count > 0)
			{
				DomainRelationshipXmlSerializer relSerializer = serializationContext.Directory.GetSerializer(Generalization.DomainClassId) as DomainRelationshipXmlSerializer;
				System.Diagnostics.Debug.Assert(relSerializer != null, "Cannot find serializer for Generalization!");
				writer.WriteStartElement("subclasses");

				Type relClassType = typeof( Generalization);

				foreach (Generalization relationship in relationships)
				{
					if (serializationContext.Result.Failed)
						break;

					// Try and write out the known instance directly.
					if (relationship.GetType() != relClassType)
					{
						// Note that we use the ID of the link to look up the xml serializer.
						DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(relationship.GetDomainClass().Id);
						Debug.Assert(serializer != null, "Cannot find serializer for " + relationship.GetDomainClass().Name + "!");
						serializer.Write(serializationContext, relationship, writer);
						continue;
					}

					ModelElement target = relationship.Subclass;

					// This will write the element in short form if it can, otherwise it
					// will write out the long form using the serializer for the target type.
					DomainClassXmlSerializer relTargetSerializer = serializationContext.Directory.GetSerializer(target.GetDomainClass().Id);
					Debug.Assert(relTargetSerializer != null, "Cannot find serializer for " + target.GetDomainClass().Name + "!");
					// The target serializer writes the moniker, so a derived subclass uses its own
					// MonikerTagName. Reading finds that tag through the derived moniker table.
					relTargetSerializer.WriteMoniker(serializationContext, target, writer, element, relSerializer);
				}
				writer.WriteEndElement();
			}
		}

		#endregion // Serializer

		#region Qualified name and Qualifier support
		/// <summary>
		/// Calculates the Qualified Name of an element.
		/// </summary>
		/// <param name="directory">DomainXmlSerializerDirectory</param>
		/// <param name="element">Current element</param>
		/// <returns>Qualified name</returns>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");

			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			CustomComponent instance = element as CustomComponent;
			Debug.Assert(instance != null, "Expecting an instance of CustomComponent!");
			string name = instance.Name;

			string parentQualifiedName = null;

			// Standard implementation.
			ModelElement parent = DomainClassInfo.FindEmbeddingElement(instance);
			if (parent != null)
			{
				DomainClassXmlSerializer serializer = directory.GetSerializer(parent.GetDomainClass().Id);
				Debug.Assert(serializer != null, "Cannot find serializer for " + parent.GetDomainClass().Name + "!");
				parentQualifiedName = serializer.CalculateQualifiedName(directory, parent);
			}

			// Examples: when the parent name is empty, "Pump" becomes "/Pump". When the parent is
			// "/Root", the result is "/Root/Pump". When the parent is "Root", which is not fully
			// qualified, the result is "/Root/Pump".
			if ( String.IsNullOrEmpty(parentQualifiedName) )
				return String.Format( System.Globalization.CultureInfo.CurrentCulture, "/{0}", name);
			else if (SimpleMonikerResolver.IsFullyQualified(parentQualifiedName))
				return String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}/{1}", parentQualifiedName, name);
			else
				return String.Format( System.Globalization.CultureInfo.CurrentCulture, "/{0}/{1}", parentQualifiedName, name);
		}

		/// <summary>
		/// Returns a string to be used to qualify a moniker to this element.
		/// </summary>
		/// <param name="directory">DomainXmlSerializerDirectory</param>
		/// <param name="element">Current element</param>
		/// <returns>Qualifier</returns> 
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");

			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			CustomComponent instance = element as CustomComponent;
			Debug.Assert(instance != null, "Expecting an instance of CustomComponent!");

			// Standard implementation.
			ModelElement parent = DomainClassInfo.FindEmbeddingElement(instance);
			if (parent != null)
			{
				DomainClassXmlSerializer serializer = directory.GetSerializer(parent.GetDomainClass().Id);
				Debug.Assert(serializer != null, "Cannot find serializer for " + parent.GetDomainClass().Name + "!");
				return serializer.GetMonikerQualifier(directory, parent);
			}
			else
			{
				// A component with no embedding parent has an empty qualifier.
				return String.Empty;
			}
		}
		#endregion // Qualified name and Qualifier support
	}
}
