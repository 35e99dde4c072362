namespace Pelredex.TorlaVo
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Collections.Generic;
    using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Resources;
	using System.Xml;
	
	using Microsoft.VisualStudio.Modeling;
	using Microsoft.VisualStudio.Modeling.Diagrams;

	/// <summary>
	/// Serializer for domain element type ComponentModel.
	/// </summary>
	public class ComponentModelSerializer : DomainClassXmlSerializer
	{
		// A dictionary of all classes derived from ComponentModel, keyed
		// by XmlTagName. This is created upon first need and shared for
		// all instances of this serializer.
		private Dictionary<string, DomainClassInfo> derivedClasses;

		// A dictionary of all classes deriving from ComponentModel, keyed
		// by MonikerTagName. This is created upon first need and shared
		// for all instances of this serializer.
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;


		#region Construction

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComponentModelSerializer()
			: base()
		{
		}

		/// <summary>
		/// Resets the XML serialization behaviors to its default state. Must be called
		/// whenever DomainModels might have changed, e.g. on LoadModel and SaveModel.
		/// </summary>
		public override void Reset()
		{
			// Always call the base class!
			base.Reset();

			// Reset working data.
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}

		#endregion Construction


		#region Read

		/// <summary>
		/// XML tag name of this serializer.
		/// </summary>
		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get { return "componentModel"; }
		}

		/// <summary>
		/// XML tag name of moniker element.
		/// </summary>
		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get { return "componentModelMoniker"; }
		}

		/// <summary>
		/// XML moniker attribute name.
		/// </summary>
		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get { return "Id"; }
		}

		/// <summary>
		/// Reads the ComponentModel instance from the XML serialization.
		/// The XML reader on call points to the beginning of the element to be read.
		/// The method has to consume all the data that pertains to this element
		/// and all its attributes and sub-elements.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">ModelElement to be written.</param>
		/// <param name="reader">XML reader to read data from.</param>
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

			// Attributes are read first. If that already failed, the child content is left unread
			// and the final Skip below consumes the whole element.
			ReadPropertiesFromAttributes(serializationContext, element, reader);
			if (!serializationContext.Result.Failed)
			{
				if (!reader.IsEmptyElement)
				{
					// Moves the reader onto the first child, so the extensions and the element
					// loop start on child content rather than on this element's start tag.
					SerializationUtilities.SkipToFirstChild(reader);

					// Read extensions.
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

					// Loops because ReadElements may stop on an element it does not recognise.
					// That element is reported and skipped, and reading resumes with the next
					// sibling so that later known children are still read.
					while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						ReadElements(serializationContext, element, reader);
						if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
						{
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(
								serializationContext, reader);
							SerializationUtilities.Skip(reader);
						}
					}
				}
			}

			// Runs on every path, including an empty element or a failed read, so the reader is
			// always left past this element's end tag for the caller.
			SerializationUtilities.Skip(reader);
		}

		/// <summary>
		/// Called by BinarySerializationBehavior.OnPropertyLoading to read the
		/// XML attributes as properties.
		/// </summary>
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			// First do general stuff for all properties.
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);
		}

		/// <summary>
		/// Reads data from the specified reader in the specified format.
		/// This method is called by BinarySerializationBehavior.OnElementLoading when an element is serialized in a XML stream.
		/// This method assumes that the reader is placed on the element tag of the instance. This method is responsible to consume the element its properties and child elements.
		/// </summary>
		/// <param name="serializationContext">A SerializationContext that contains the context needed to serialize.</param>
		/// <param name="element">The ModelElement that should be serialized.</param>
		/// <param name="reader">A XmlReader from which the data will be read.</param>
		protected override void ReadElements(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			// The base class reads the framework's own child elements before the
			// ComponentModel-specific children are read.
			base.ReadElements(serializationContext, element, reader);

			// Post properties: Read child content of element.
			ComponentModel instance = element as ComponentModel;
			Debug.Assert(instance != null, "Expecting an instance of ComponentModel!");
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
				ReadChildElements(serializationContext, instance, reader);
		}

		/// <summary>
		/// Read child XML elements of ComponentModel.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">ModelElement to be written.</param>
		/// <param name="reader">XML reader to read data from.</param>
		private static void ReadChildElements(SerializationContext serializationContext, ComponentModel element, XmlReader reader)
		{
			// Read child elements of ComponentModel, i.e. custom components.
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				// Only a customComponents child is handled here. Any other element is left in
				// place for Read to report as unexpected and then skip.
				if (string.Compare(reader.LocalName, "customComponents", StringComparison.CurrentCulture) == 0)
				{
					// An empty customComponents element has no children, so it is skipped in one
					// step. SkipToFirstChild is used only when there is content to read.
					if (reader.IsEmptyElement)
						SerializationUtilities.Skip(reader);
                    else
                    {
                        SerializationUtilities.SkipToFirstChild(reader);
                        ReadComponentModelHasCustomComponentsInstances(serializationContext, element, reader);
                        // Consumes the end of the customComponents element after the loop stops on
                        // its first non-element node.
                        SerializationUtilities.Skip(reader);
                    }
				}
			}
		}

        /// <summary>
        /// Reads each child of customComponents until the first non-element node. Each child yields
        /// either a full ComponentModelHasCustomComponents link or a bare CustomComponent; an
        /// unrecognised element is skipped so the loop always advances the reader.
        /// </summary>
        private static void ReadComponentModelHasCustomComponentsInstances(SerializationContext serializationContext, ComponentModel element, XmlReader reader)
        {
            while (!serializationContext.Result.Failed && !reader.EOF
                && reader.NodeType == XmlNodeType.Element)
            {
                // Find out whether the link has to be created as a ComponentModelHasCustomComponents or
                // as a plain old CustomComponent.
                DomainClassXmlSerializer serializer =
                    serializationContext.Directory.GetSerializer(ComponentModelHasCustomComponents.DomainClassId);
                Debug.Assert(serializer != null,
                    "Cannot find serializer for ComponentModelHasCustomComponents!");
                // Tries the relationship first, because the full form wraps the component in a
                // link element. A null result means the tag is not a link tag, and the bare
                // component form is tried next.
                ComponentModelHasCustomComponents relInstance =
                    serializer.TryCreateInstance(serializationContext, reader, element.Partition) as ComponentModelHasCustomComponents;
                if (relInstance != null)
                {
                    // Sets only the ComponentModel end of the link here; the CustomComponent end
                    // is filled in when the link's own serializer reads its content.
                    DomainRoleInfo.SetRolePlayer(relInstance, ComponentModelHasCustomComponents.ComponentModelDomainRoleId, element);
                    // Looks up the serializer by the created instance's actual class, because
                    // TryCreateInstance may return a derived relationship whose serializer differs
                    // from the base one.
                    serializer = serializationContext.Directory.GetSerializer(relInstance.GetDomainClass().Id);
                    Debug.Assert(serializer != null,
                        "Cannot find serializer for " + relInstance.GetDomainClass().Name + "!");
                    serializer.Read(serializationContext, relInstance, reader);
                }
                else
                {
                    DomainClassXmlSerializer custComponentSerializer =
                        serializationContext.Directory.GetSerializer(CustomComponent.DomainClassId);
                    Debug.Assert(custComponentSerializer != null,
                        "Cannot find serializer for CustomComponent!");
                    CustomComponent custComponentInstance =
                        custComponentSerializer.TryCreateInstance(serializationContext, reader, element.Partition) as CustomComponent;
                    if (custComponentInstance != null)
                    {
                        // The bare component form is still accepted, but a message records that
                        // the full relationship form was expected. Adding the component to
                        // CustomComponents creates the link implicitly.
                        ComponentsSerializationBehaviorSerializationMessages.ExpectingFullFormRelationship(
                            serializationContext, reader, typeof(ComponentModelHasCustomComponents));
                        element.CustomComponents.Add(custComponentInstance);
                        serializer = serializationContext.Directory.GetSerializer(custComponentInstance.GetDomainClass().Id);
                        Debug.Assert(serializer != null,
                            "Cannot find serializer for " + custComponentInstance.GetDomainClass().Name + "!");
                        serializer.Read(serializationContext, custComponentInstance, reader);
                    }
                    else
                    {
                        // Neither a link nor a component could be created from this tag, so it is
                        // skipped whole. Without this the loop would see the same element again
                        // and never end.
                        SerializationUtilities.Skip(reader);
                    }
                }
            }
        }

		/// <summary>
		/// Creates a new element instance from the specified XmlReader.
		/// If the instance cannot be created before reading all of its properties,
		/// then the method should attempt creating a dummy instance that allows
		/// properties to be read, buffered, and later assigned to the real instance,
		/// e.g. through a singleton or linked elements awaiting instantiation.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XML reader to read data from.</param>
		/// <param name="partition">The partition to add the new element to.</param>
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
			if (!serializationContext.Result.Failed && !reader.EOF
				&& reader.NodeType == XmlNodeType.Element)
			{
				string localName = reader.LocalName;
				// An exact match on this serializer's own tag creates a ComponentModel directly.
				// Any other tag is checked against the derived-class table instead.
				if (string.Compare(localName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					element = CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// Check whether element belongs to a derived type. This is needed
					// when we serialize derived types in place of their base type.
					if (this.derivedClasses == null)
						ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
					Debug.Assert(this.derivedClasses != null);
					DomainClassInfo derivedClass = null;
					// A tag found in neither place returns null. That lets the caller try another
					// serializer or skip the element.
					if (this.derivedClasses.TryGetValue(localName, out derivedClass)
						&& derivedClass != null)
					{
						ComponentModelSerializer serializer =
							serializationContext.Directory.GetSerializer(derivedClass.Id)
							as ComponentModelSerializer;
						Debug.Assert(serializer != null,
							"Cannot find serializer for " + derivedClass.Name + "!");
						// Delegates creation to the derived class's serializer so the element is
						// built with the derived type's constructor.
						element = serializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			return element;
		}

		/// <summary>
		/// Called by BinaryElementSerializationBehavior.OnLoading from BinarySerializationBehavior.OnElementLoading if an element instance 
		/// could not be created by the RequestedElement resolver.
		/// This method should create a new instance of the element. Generally, the DomElementSerializer derived class should override this method when the constructor of the element to be initialised requires some parameters other then the Partition.
		/// In this case the parameters of the constructor should be remembered in TryCreateInstance (by a field for example) and reused in this method to create the instance.
		/// For example, UpdatableElementSerializer overrides CreateInstance because it needs to pass the root to the constructor.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XML reader to read data from.</param>
		/// <param name="partition">The partition to add the new element to.</param>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			// The stored Id becomes the element's identity, so monikers written elsewhere as this
			// Id resolve back to the same element.
			string idString = reader.GetAttribute("Id");
			Guid id;
			try
			{
				// When the Id is missing or empty, a fresh Guid is generated and the load
				// continues. A MissingId message records the substitution.
				if (string.IsNullOrEmpty(idString))
				{
					id = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(
						serializationContext, reader, id);
				}
				else
				{
					// The Guid constructor rejects malformed text with FormatException. Each catch
					// below turns a failure into an InvalidPropertyValue message and returns null
					// instead of throwing.
					id = new Guid(idString);
				}
				return new
					ComponentModel(partition,
					new PropertyAssignment(ElementFactory.IdPropertyAssignment, id));
			}
			catch (ArgumentNullException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(
					serializationContext, reader, "Id", typeof(Guid), idString);
				return null;
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(
					serializationContext, reader, "Id", typeof(Guid), idString);
				return null;
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(
					serializationContext, reader, "Id", typeof(Guid), idString);
				return null;
			}
		}

		/// <summary>
		/// Constructs a dictionary of all classes derived from <c>ComponentModel</c>,
		/// keyed by XmlTagName.
		/// </summary>
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClasses == null);
			// The table uses the same current-culture comparison as the tag comparisons in
			// TryCreateInstance, so lookups agree with direct matches.
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			DomainClassInfo domainClass = domainDataDirectory.GetDomainClass(ComponentModel.DomainClassId);
			Debug.Assert(domainClass != null,
				"Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> derivedClasses = domainClass.AllDescendants;
			if (derivedClasses != null)
			{
				Type implementationClass;
				DomainClassXmlSerializer derivedClassSerializer;
				string xmlTagName;
				foreach (DomainClassInfo derivedClass in derivedClasses)
				{
					// Only add non-abstract classes.
					implementationClass = derivedClass.ImplementationClass;
					// Abstract classes are left out because no instance of them can be created
					// from a tag.
					if (!implementationClass.IsAbstract)
					{
						derivedClassSerializer =
							serializationContext.Directory.GetSerializer(derivedClass.Id);
						if (derivedClassSerializer != null)
						{
							xmlTagName = derivedClassSerializer.XmlTagName;
							// A serializer with no tag name cannot be matched against a reader
							// tag, so it is not entered in the table.
							if (!string.IsNullOrEmpty(xmlTagName))
							{
								// Two derived classes sharing one tag would make the Add below
								// throw; the assertion surfaces that case first in debug builds.
								Debug.Assert(!this.derivedClasses.ContainsKey(xmlTagName));
								this.derivedClasses.Add(xmlTagName, derivedClass);
							}
						}
					}
				}
			}
		}

		#endregion Read


		#region MonikerBehaviorSerializer

		/// <summary>
		/// Called by MonikerResolvableLink.TryResolveMoniker at the beginning stage
		/// of a two-phase XML read process , i.e. to create a moniker from an XML element tag.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">The XML reader to read the serialization data from.</param>
		/// <param name="sourceRolePlayer">Source role player of the link moniker.</param>
		/// <param name="relDomainClassId">Id of relationship to resolve moniker for.</param>
		/// <param name="partition">The partition to add the new element to.</param>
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
			if (!serializationContext.Result.Failed && !reader.EOF
				&& reader.NodeType == XmlNodeType.Element)
			{
				string localName = reader.LocalName;
				// The same split as TryCreateInstance, but on the moniker tag. Derived classes are
				// found through their own moniker tag names.
				if (string.Compare(localName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					moniker = CreateMonikerInstance(serializationContext,
						reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					// Check whether element belongs to a derived type. This is needed
					// when we serialize derived types in place of their base type.
					if (this.derivedClassMonikers == null)
						ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					Debug.Assert(this.derivedClassMonikers != null);
					DomainClassInfo derivedClass = null;
					if (this.derivedClassMonikers.TryGetValue(localName, out derivedClass)
						&& derivedClass != null)
					{
						ComponentModelSerializer serializer =
							serializationContext.Directory.GetSerializer(derivedClass.Id)
							as ComponentModelSerializer;
						Debug.Assert(serializer != null,
							"Cannot find serializer for " + derivedClass.Name + "!");
						moniker = serializer.CreateMonikerInstance(serializationContext,
							reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}
			return moniker;
		}

		/// <summary>
		/// Creates a moniker from the moniker attribute of the current XML element.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">The XML reader to read the serialization data from.</param>
		/// <param name="sourceRolePlayer">Source role player of the link moniker.</param>
		/// <param name="relDomainClassId">Id of relationship to resolve moniker for.</param>
		/// <param name="partition">The partition to add the new element to.</param>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			string value = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext,
				sourceRolePlayer, reader, this.MonikerAttributeName);
			// A missing or empty moniker attribute reports MissingMoniker and returns null, so no
			// unresolvable reference is created.
			if (string.IsNullOrEmpty(value))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(
					serializationContext, reader, this.MonikerAttributeName);
				return null;
			}
			else
			{
				try
				{
					// To make resolving monikers work we use simple guid format.
					Guid id = new Guid(value);
					value = id.ToString("D", CultureInfo.CurrentCulture);

					// The key pairs the normalised Id with the relationship and the ComponentModel
					// class. Resolution therefore matches on all three, not on the Id alone.
					Moniker moniker =
						new Moniker(new MonikerKey(value, relDomainClassId,
						ComponentModel.DomainClassId, partition.Store),
						partition.Store);

					// Remember location of this line in the XML file for better error messages.
					moniker.Location = serializationContext.Location;
					// Line and column are recorded only when the reader supports IXmlLineInfo;
					// otherwise the moniker keeps only the file location.
					IXmlLineInfo lineInfo = reader as IXmlLineInfo;
					if (lineInfo != null)
					{
						moniker.Line = lineInfo.LineNumber;
						moniker.Column = lineInfo.LinePosition;
					}
					return moniker;
				}
				catch (FormatException)
				{
					ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(
						serializationContext, reader, this.MonikerAttributeName, typeof(Guid), value);
					return null;
				}
				catch (OverflowException)
				{
					ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(
						serializationContext, reader, this.MonikerAttributeName, typeof(Guid), value);
					return null;
				}
			}
		}

		/// <summary>
		/// Constructs a dictionary of all classes derived from <c>ComponentModel</c>,
		/// keyed by MonikerTagName.
		/// </summary>
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClassMonikers == null);
			// Unlike the element table, abstract classes are not filtered out here, because a
			// moniker only refers to an existing element and creates nothing.
			this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			DomainClassInfo domainClass = domainDataDirectory.GetDomainClass(ComponentModel.DomainClassId);
			Debug.Assert(domainClass != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> derivedClasses = domainClass.AllDescendants;
			if (derivedClasses != null)
			{
				DomainClassXmlSerializer derivedClassSerializer;
				string monikerTagName;
				foreach (DomainClassInfo derivedClass in derivedClasses)
				{
					derivedClassSerializer =
						serializationContext.Directory.GetSerializer(derivedClass.Id);
					if (derivedClassSerializer != null)
					{
						monikerTagName = derivedClassSerializer.MonikerTagName;
						if (!string.IsNullOrEmpty(monikerTagName))
						{
							Debug.Assert(!this.derivedClassMonikers.ContainsKey(monikerTagName));
							this.derivedClassMonikers.Add(monikerTagName, derivedClass);
						}
					}
				}
			}
		}

		#endregion MonikerBehaviorSerializer


		#region Write

		/// <summary>
		/// Called by the framework when serializing the specified instance relationship
		/// out to a XML stream as a Moniker.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">ModelElement to be written.</param>
		/// <param name="writer">XmlWriter to write a moniker into.</param>
		/// <param name="relSerializer">Serializer for relationship.</param>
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

            // The written Id must use the same "D" format that CreateMonikerInstance normalises
            // to, or saved references would fail to resolve on load.
            string id = CalculateQualifiedName(serializationContext.Directory, element);
			Debug.Assert(!string.IsNullOrEmpty(id));

			writer.WriteStartElement(this.MonikerTagName);
            TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer,
                this.MonikerAttributeName, id);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the specified element to the specified XmlWriter.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">The ModelElement to be written.</param>
		/// <param name="writer">The message stream to write to.</param>
		/// <param name="rootElementSettings">Element settings for root element.</param>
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

			// The target namespace and the domain model namespaces are written only for the root
			// element; nested writes pass no settings and use the plain tag.
			if (rootElementSettings != null && !String.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory,
					writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(this.XmlTagName);
			}

			// Version.ToString(4) requires all four components to be set on the version; otherwise
			// it throws ArgumentException.
			if (rootElementSettings != null && rootElementSettings.Version != null)
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

			// The Id is written explicitly before the other properties so that CreateInstance can
			// recreate the element with the same identity.
			writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));
			WritePropertiesAsAttributes(serializationContext, element, writer);

			// Extensions are written only when root settings are given, which is the same case in
			// which Read's caller positions extension content.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				// Write Extensions.
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}

			if (!serializationContext.Result.Failed)
			{
				WriteElements(serializationContext, element, writer);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the specified element's properties as XML attributes.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">ModelElement to be written.</param>
		/// <param name="writer">XmlWriter to write tag to.</param>
		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			// First do general stuff for all properties.
			base.WritePropertiesAsAttributes(serializationContext, element, writer);
		}

		/// <summary>
		/// Method that looks at the meta data for the underlying element and all of its placed mappings in this store to determine the properties that are elements for this entity. After it gets that information it tells the serializer specified by the Serializer object to actually go and serialize those properties out as elements with the specified ElementName.
		/// Serializes the instance object out to a XML stream.
		/// There are two cases to consider for each property of the instance: simple or complex properties.
		/// Complex properties have their values stored in child elements, simple properties have value types and are stored as attributes on the instance element.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">ModelElement to be written.</param>
		/// <param name="writer">XmlWriter to write child elements into.</param>
		protected override void WriteElements(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WriteElements(serializationContext, element, writer);

			// Write child elements.
			ComponentModel instance = element as ComponentModel;
			Debug.Assert(instance != null, "Expecting an instance of ComponentModel!");
			if (!serializationContext.Result.Failed)
				WriteChildElements(serializationContext, instance, writer);
		}

		/// <summary>
		/// Writes child XML elements of ComponentModel.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">ModelElement to be written.</param>
		/// <param name="writer">XmlWriter to write child elements into.</param>
		private static void WriteChildElements(SerializationContext serializationContext, ComponentModel element, XmlWriter writer)
		{
            // Write embedded elements of ComponentModel, i.e. custom components.
            ReadOnlyCollection<ComponentModelHasCustomComponents> customComponentInstances =
                ComponentModelHasCustomComponents.GetLinksToCustomComponents(element);
            // The customComponents wrapper is written only when links exist, so an empty model
            // produces no empty wrapper element. Read accepts either form.
            if (!serializationContext.Result.Failed && customComponentInstances.Count > 0)
            {
                writer.WriteStartElement("customComponents");
                DomainClassXmlSerializer serializer;
                foreach (ComponentModelHasCustomComponents relInstance in customComponentInstances)
                {
                    // Stops at the first failure, but the wrapper's end element below is still
                    // written so the document stays well formed.
                    if (serializationContext.Result.Failed)
                        break;

                    // The serializer is chosen by each link's actual class, so derived
                    // relationship types write their own tags.
                    serializer = serializationContext.Directory.GetSerializer(relInstance.GetDomainClass().Id);
                    Debug.Assert(serializer != null,
                        "Cannot find serializer for " + relInstance.GetDomainClass().Name + "!");
                    serializer.Write(serializationContext, relInstance, writer);
                }
                writer.WriteEndElement();
            }
		}

		/// <summary>
		/// Calculate the qualified name of an element for building monikers.
		/// The component model is identified by its id.
		/// </summary>
		/// <param name="directory">The DomainXmlSerializerDirectory containing domain information.</param>
		/// <param name="element">Element to calculate qualified name for.</param>
		/// <returns>Qualified name as a string.</returns>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");

			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			ComponentModel instance = element as ComponentModel;
			Debug.Assert(instance != null, "Expecting an instance of ComponentModel!");
			// The qualified name is the Id alone in "D" form. For that reason GetMonikerQualifier
			// returns an empty string and adds nothing to it.
			return instance.Id.ToString("D", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// The Link Moniker Qualifier to consume when constructing monikers for the
		/// specified element/relationship. Returns an empty string.
		/// </summary>
		/// <param name="directory">The DomainXmlSerializerDirectory containing domain information.</param>
		/// <param name="element">Element to get link moniker qualifier for.</param>
		/// <returns>Link moniker qualifier as a string.</returns>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");

			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			// With no qualifier, a moniker for this element depends only on the Id written by
			// WriteMoniker.
			return string.Empty;
		}

		#endregion Write
	}
}
