namespace Pelredex.TorlaVo
{
	#region Using directives

    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Design;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Schema;
    using System.Linq;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Modeling;
    using Microsoft.VisualStudio.Modeling.Diagrams;

	#endregion

	/// <summary>
	/// XmlSerializer for ComponentModelHasCustomComponents.
	/// </summary>
	public class ComponentModelHasCustomComponentsSerializer : DomainRelationshipXmlSerializer
	{
		/// <summary>
		/// Lookup table from derived class tags to their domain class info.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses;

		/// <summary>
		/// Lookup table from derived class moniker tags to their domain class info.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;

		#region Constructor, domain model reflection

		/// <summary>
		/// ComponentModelHasCustomComponentsSerializer Constructor
		/// </summary>
		public ComponentModelHasCustomComponentsSerializer ()
			: base()
		{
		}

		#endregion

		#region Overridden methods

		/// <summary>
		/// Resets the serializer.
		/// </summary>
		public override void Reset()
		{
			// Clearing both tables makes them rebuild on next use from the serialization directory
			// current at that time.
			base.Reset();
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}

		#endregion
		#region Abstract methods implementation

		/// <summary>
		/// The XML tag name for ComponentModelHasCustomComponent instances.
		/// </summary>
		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get { return "componentModelHasCustomComponents"; }
		}
		/// <summary>
		/// The XML tag name for ComponentModelHasCustomComponentMoniker instances.
		/// </summary>
		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get { return "componentModelHasCustomComponentsMoniker"; }
		}
		/// <summary>
		/// The name of the XML attribute that holds the moniker for the ComponentModelHasCustomComponentMoniker instance.
		/// </summary>
		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get { return "Id"; }
		}

		/// <summary>
		/// Read an XML representation of ComponentModelHasCustomComponents instance.
		/// </summary>
		/// <param name="serializationContext">The serialization context.</param>
		/// <param name="element">The ComponentModelHasCustomComponents instance to fill in with data from the XML.</param>
		/// <param name="reader">The XML reader.</param>
		public override void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if(element == null )
				throw new ArgumentNullException("element");
			Debug.Assert(reader != null);
			if(reader == null)
				throw new ArgumentNullException("reader");

			ReadPropertiesFromAttributes(serializationContext, element, reader);
			if (!serializationContext.Result.Failed)
			{
				if(!reader.IsEmptyElement)
				{
					// The custom component element must come first inside the link; it is read
					// before any property elements, and reading the link's own properties starts
					// only after the target is set.
					SerializationUtilities.SkipToFirstChild(reader);

					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

					ReadTargetRolePlayer(serializationContext, element, reader);

					while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						ReadElements(serializationContext, element, reader);
						
						if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
						{
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
							SerializationUtilities.Skip(reader);
						}
					}
				}
				else
				{
					// Found a dangling element.
					ComponentsSerializationBehaviorSerializationMessages.DanglingRelationship(serializationContext, reader, "ComponentModelHasCustomComponents");
				}
			}
			// Whatever path was taken above, this moves the reader past the whole relationship
			// element, so the caller always resumes on the next sibling even after a failure or a
			// dangling link.
			SerializationUtilities.Skip(reader);
		}

		/// <summary>
		/// Read the target role player.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">ElementLink instance.</param>
		/// <param name="reader">XmlReader instance.</param>
		protected virtual void ReadTargetRolePlayer(SerializationContext serializationContext, ModelElement element, XmlReader reader)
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

			ModelElement targetRolePlayer = null;
			DomainClassXmlSerializer customComponentSerializer = serializationContext.Directory.GetSerializer(CustomComponent.DomainClassId);
			Debug.Assert(customComponentSerializer != null, "Cannot find serializer for CustomComponent!");

			while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				targetRolePlayer = customComponentSerializer.TryCreateInstance(serializationContext, reader, element.Partition);

				if (targetRolePlayer != null)
				{
					// The link was created with placeholder role assignments, so the target is
					// bound here only once its element has been recognized; the source role is not
					// set in this method.
					DomainRoleInfo.SetRolePlayer(element as ElementLink, ComponentModelHasCustomComponents.CustomComponentDomainRoleId, targetRolePlayer);

					DomainClassXmlSerializer relSerializer = serializationContext.Directory.GetSerializer(targetRolePlayer.GetDomainClass().Id);
					Debug.Assert(relSerializer != null, "Cannot find serializer for " + targetRolePlayer.GetDomainClass().Name + "!");
					relSerializer.Read(serializationContext, targetRolePlayer, reader);
					// Only the first element that matches a custom component serializer becomes
					// the target; later siblings are left for the property loop in Read, which
					// reports any it does not recognize as unexpected.
					break;
				}
				else
				{
					// Elements ahead of the target that no custom component serializer matches are
					// reported and skipped, so stray content before the target does not stop the
					// search.
					ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
					SerializationUtilities.Skip(reader);
				}
			}

			// Reaching here with no target means the link has no custom component; it is reported
			// as dangling and the role stays a placeholder, so callers must not assume both roles
			// are set after Read.
			if (targetRolePlayer == null)
			{
				// Found a dangling element.
				ComponentsSerializationBehaviorSerializationMessages.DanglingRelationship(serializationContext, reader, "ComponentModelHasCustomComponents");
				return;
			}
		}

		/// <summary>
		/// Read all DomainProperties from attributes.
		/// </summary>
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);
		}

		/// <summary>
		/// Reads all DomainProperties from elements.
		/// </summary>
		protected override void ReadElements(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			base.ReadElements(serializationContext, element, reader);
		}

		/// <summary>
		/// Attempts to create a ComponentModelHasCustomComponents instance from the reader.
		/// </summary>
		/// <param name="serializationContext">The DomainModel serialization context.</param>
		/// <param name="reader">An XmlReader.  It will be positioned on the XmlNode that corresponds to this element.</param>
		/// <param name="partition">The Partition to create this element in.</param>
		/// <returns>An instance of ComponentModelHasCustomComponents, or null if this serializer does not match the current element.</returns>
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

			return InternalTryCreateInstance(serializationContext, reader, partition, false);
		}

		/// <summary>
		/// Attempts to create a ComponentModelHasCustomComponents instance from the reader.
		/// </summary>
		/// <param name="serializationContext">The DomainModel serialization context.</param>
		/// <param name="reader">An XmlReader.  It will be positioned on the XmlNode that corresponds to this element.</param>
		/// <param name="partition">The Partition to create this element in.</param>
		/// <returns>An instance of ComponentModelHasCustomComponents, or null if this serializer does not match the current element.</returns>
		public override ElementLink TryCreateDerivedInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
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

			return InternalTryCreateInstance(serializationContext, reader, partition, true) as ElementLink;
		}

		/// <summary>
		/// Attempts to create a ComponentModelHasCustomComponents instance from the reader.
		/// </summary>
		/// <param name="serializationContext">The DomainModel serialization context.</param>
		/// <param name="reader">An XmlReader.  It will be positioned on the XmlNode that corresponds to this element.</param>
		/// <param name="partition">The Partition to create this element in.</param>
		/// <param name="derivedTypesOnly">Only attempt to create derived types</param>
		/// <returns>An instance of ComponentModelHasCustomComponents, or null if this serializer does not match the current element.</returns>
		private ModelElement InternalTryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition, bool derivedTypesOnly)
		{
			ModelElement element = null;			
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string tag = reader.LocalName;

				// With derivedTypesOnly set, the base tag is never matched here, so only a
				// subclass tag found in the lookup table can produce an element.
				if (!derivedTypesOnly && String.Compare(tag, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					// This is a ComponentModelHasCustomComponents XML tag, create a ComponentModelHasCustomComponents instance.
					element = this.CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// Obtain the serializer from the list of derived relationship classes. This makes sure the proper derived classes are
					// created by the read code, for the specific relationship classes that have custom serialization behavior defined for their parent class.
					if (this.derivedClasses == null)
					  this.ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);

					Debug.Assert(this.derivedClasses != null);

					DomainClassInfo relClassInfo = null;
					// A tag absent from the table, or mapped to null, yields null, meaning this
					// serializer does not handle the element and the caller may try another.
					if (this.derivedClasses.TryGetValue(tag, out relClassInfo) && relClassInfo != null)
					{
						// The cast assumes every derived relationship serializer derives from this
						// class; a serializer of another type would leave relSerializer null and
						// fail on the next call.
						ComponentModelHasCustomComponentsSerializer relSerializer = serializationContext.Directory.GetSerializer(relClassInfo.Id) as ComponentModelHasCustomComponentsSerializer;

						Debug.Assert(relSerializer != null, "Cannot find serializer for " + relClassInfo.Name + "!");
						element = relSerializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			return element;
		}

		/// <summary>
		/// Creates an ComponentModelHasCustomComponents instance.
		/// </summary>
		/// <param name="serializationContext">The DomainModel serialization context.</param>
		/// <param name="reader">An XmlReader, positioned on the element node of this element.</param>
		/// <param name="partition">The Partition to create this element in.</param>
		/// <returns>An ComponentModelHasCustomComponents instance, or null.</returns>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			// Read the Id.
			string idString = reader.GetAttribute("Id");
			Guid id;
			try
			{
				// An absent or empty Id does not fail the load: a fresh Guid is made and a warning
				// is logged, so the link keeps a different identity each time such a file is
				// loaded.
				if (string.IsNullOrEmpty(idString))
				{
					// Note that id property is a guid; if guid does not exist generate a new one.
					id = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					id = new Guid(idString);
				}

				// Both roles start as placeholders because the role players are not known yet when
				// the link element is opened; ReadTargetRolePlayer later fills the custom
				// component role.
				return new ComponentModelHasCustomComponents(partition, new RoleAssignment[]{ RoleAssignment.CreatePlaceholderRoleAssignment(ComponentModelHasCustomComponents.ComponentModelDomainRoleId), RoleAssignment.CreatePlaceholderRoleAssignment(ComponentModelHasCustomComponents.CustomComponentDomainRoleId)}, 
					// Set the Id.
					new PropertyAssignment[]{ new PropertyAssignment(ElementFactory.IdPropertyAssignment, id)});
			}
			catch (ArgumentNullException)
			{
				// This is thrown from the GUID constructor if the idString is null.
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idString);
			}
			catch (FormatException)
			{
				// This is thrown from the GUID constructor if the idString is in the wrong format
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idString);
			}
			catch (OverflowException)
			{
				// This is thrown from the GUID constructor if the idString is in the wrong format
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idString);
			}

			// Reached only after an Id that would not parse as a Guid; the caller treats null as
			// no match for this element.
			return null;
		}

		/// <summary>
		/// Populates the derived classes lookup table, which contains entries that map from a derived class tag to the derived class info for the associated class.
		/// </summary>
		/// <param name="serializationContext">The Domain Model serialization context.</param>
		/// <param name="domainDataDirectory">The domain data directory.</param>
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClasses == null);
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo domainClass = domainDataDirectory.GetDomainClass(ComponentModelHasCustomComponents.DomainClassId);
			Debug.Assert(domainClass != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> derivedClassesArray = domainClass.AllDescendants;
			if (derivedClassesArray != null)
			{
				foreach (DomainClassInfo derivedClassInfo in derivedClassesArray)
				{
					Type derivedClassType = derivedClassInfo.ImplementationClass;
					// Derived relationship classes map through classes with custom serialization behavior defined.
					if (!derivedClassType.IsAbstract)
					{
						DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClassInfo.Id);
						if (derivedSerializer != null)
						{
							string derivedTag = derivedSerializer.XmlTagName;
							// A descendant whose serializer gives no tag name has no XML form of
							// its own and is not added.
							if (!string.IsNullOrEmpty(derivedTag))
							{
								// Two descendants sharing a tag would make Add throw; the assert
								// flags that earlier in debug builds.
								Debug.Assert(!this.derivedClasses.ContainsKey(derivedTag));
								this.derivedClasses.Add(derivedTag, derivedClassInfo);
							}
						}
					}
				}
			}
		}

		#endregion

		#region Monikers

		/// <summary>
		/// Attempts to create a ComponentModelHasCustomComponentMoniker from the 
		/// reader, and resolves it with the sourceRolePlayer.
		/// </summary>
		/// <param name="serializationContext">The DomainModel serialization context.</param>
		/// <param name="reader">An XmlReader.</param>
		/// <param name="sourceRolePlayer">The source role player.</param>
		/// <param name="relDomainClassId">The domain class id.</param>
		/// <param name="partition">The Partition to create this Moniker in.</param>
		/// <returns>A ComponentModelHasCustomComponentMoniker, or null if this serializer does not match the current element.</returns>
		public override Moniker TryCreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(reader != null);
			if (reader == null)
				throw new ArgumentNullException("reader");
			Debug.Assert(sourceRolePlayer != null);
			if(sourceRolePlayer == null )
				throw new ArgumentNullException("sourceRolePlayer");
			Debug.Assert(partition != null);
			if (partition == null)
				throw new ArgumentNullException("partition");

			Moniker moniker = null;

			if(!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string tag = reader.LocalName;

				if (String.Compare(tag, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					// This is a ComponentModelHasCustomComponents XML tag, create a 
					// ComponentModelHasCustomComponentMoniker instance.
					moniker = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					// Obtain the serializer from the list of derived relationship classes. This makes sure the proper 
					// derived classes are created by the read code, for the specific relationship classes that have custom 
					// serialization behavior defined for their parent class.
					if (this.derivedClassMonikers == null)
						this.ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);

					Debug.Assert(this.derivedClassMonikers != null);

					DomainClassInfo relClassInfo = null;
					if (this.derivedClassMonikers.TryGetValue(tag, out relClassInfo) && relClassInfo != null)
					{
						ComponentModelHasCustomComponentsSerializer relSerializer = serializationContext.Directory.GetSerializer(relClassInfo.Id) as ComponentModelHasCustomComponentsSerializer;
						Debug.Assert(relSerializer != null, "Cannot find serializer for " + relClassInfo.Name + "!");
						moniker = relSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}

			return moniker;
		}

		/// <summary>
		/// Creates a ComponentModelHasCustomComponentMoniker instance.
		/// </summary>
		/// <param name="serializationContext">The DomainModel serialization context.</param>
		/// <param name="reader">An XmlReader, positioned on the moniker element node of this element.</param>
		/// <param name="sourceRolePlayer">The source role player.</param>
		/// <param name="relDomainClassId">The domain class id.</param>
		/// <param name="partition">The Partition to create this element in.</param>
		/// <returns>An ComponentModelHasCustomComponentMoniker instance, or null.</returns>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			// The attribute is read through the helper rather than the reader so the helper's
			// handling of the value applies to every moniker.
			string monikerString = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);
			// A missing or empty moniker attribute is reported and yields null; no new Guid is
			// made, unlike for a missing element Id.
			if (string.IsNullOrEmpty(monikerString))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				return null;
			}

			try
			{
				// Parsing then reformatting as "D" puts every moniker key into one Guid text form,
				// so Ids written in braces or in another case still resolve to the same element.
				Guid monikerValue = new Guid(monikerString);
				monikerString = monikerValue.ToString("D", CultureInfo.CurrentCulture);
				Moniker moniker = new Moniker(new MonikerKey(monikerString, relDomainClassId, ComponentModelHasCustomComponents.DomainClassId, partition.Store), partition.Store);
				moniker.Location = serializationContext.Location;
				// Line and column are recorded only when the reader can give them, so an
				// unresolved moniker can be reported at its place in the file.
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
				// This is thrown from the GUID constructor if the moniker is in the wrong format.
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(Guid), monikerString);
				return null;
			}
			catch (OverflowException)
			{
				// This is thrown from the GUID constructor if the moniker is in the wrong format.
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(Guid), monikerString);
				return null;
			}
		}

		/// <summary>
		/// Populates the derived class monikers lookup table, which contains entries that map from a derived class moniker tag to the derived class info for the 
		/// associated class.
		/// </summary>
		/// <param name="serializationContext">The Domain Model serialization context.</param>
		/// <param name="domainDataDirectory">The domain data directory.</param>
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClassMonikers == null);
			this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo domainClass = domainDataDirectory.GetDomainClass(ComponentModelHasCustomComponents.DomainClassId);
			Debug.Assert(domainClass != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> derivedClassesArray = domainClass.AllDescendants;
			if (derivedClassesArray != null)
			{
				foreach (DomainClassInfo derivedClassInfo in derivedClassesArray)
				{
					// Derived relationship classes map through classes with custom serialization behavior defined.
					DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClassInfo.Id);
					if (derivedSerializer != null)
					{
						string derivedMonikerTag = derivedSerializer.MonikerTagName;
						if (!string.IsNullOrEmpty(derivedMonikerTag))
						{
							Debug.Assert(!this.derivedClassMonikers.ContainsKey(derivedMonikerTag));
							this.derivedClassMonikers.Add(derivedMonikerTag, derivedClassInfo);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes an XML moniker for the specified element and sourceRolePlayer.
		/// </summary>
		/// <param name="serializationContext">The DomainModel serialization context.</param>
		/// <param name="element">The ComponentModelHasCustomComponents instance to serialize.</param>
		/// <param name="writer">An XmlWriter, positioned on the correct node to write this Moniker.</param>
		/// <param name="sourceRolePlayer">The source role player of the link.</param>
		/// <param name="relSerializer">The serializer of the ComponentModelHasCustomComponents link.</param>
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

			// The qualified name is the link's Guid in "D" form, which matches the normalized key
			// built when the moniker is read back.
			string id = this.CalculateQualifiedName(serializationContext.Directory, element);
			Debug.Assert(!string.IsNullOrEmpty(id));
			writer.WriteStartElement(this.MonikerTagName);
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, id);
			writer.WriteEndElement();
		}

		#endregion

		#region Write methods

		/// <summary>
		/// Writes an XML representation of an ComponentModelHasCustomComponents instance.
		/// </summary>
		/// <param name="serializationContext">The DomainModel serialization context.</param>
		/// <param name="element">The ComponentModelHasCustomComponents instance to serialize.</param>
		/// <param name="writer">An XmlWriter, positioned on the correct node to write this element.</param>
		/// <param name="rootElementSettings">Only non-null if this element is the root element.  The settings for the root element that are used to create the document and serialization results.</param>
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

			// Only the root element carries the target namespace and the domain model namespace
			// declarations; nested links are written without them.
			if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(this.XmlTagName);
			}

			if (rootElementSettings != null && rootElementSettings.Version != null)
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

			// The Id is always written because SerializesId is true; reading it back keeps the
			// link's identity across save and load.
			writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));

			WritePropertiesAsAttributes(serializationContext, element, writer);

			// Extensions are written only for the root element, and not once an earlier step has
			// failed.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}

			ComponentModelHasCustomComponents modelHasCustomComponents = element as ComponentModelHasCustomComponents;
			Debug.Assert(modelHasCustomComponents != null, "Expecting an instance of ComponentModelHasCustomComponents!");
			// The custom component is written inside the link element, before the link's own
			// property elements, which is the order Read expects.
			ModelElement customComponent = modelHasCustomComponents.CustomComponent;
			DomainClassXmlSerializer targetRolePlayerSerializer = serializationContext.Directory.GetSerializer(customComponent.GetDomainClass().Id);
			Debug.Assert(targetRolePlayerSerializer != null, "Cannot find serializer for " + customComponent.GetDomainClass().Name + "!");
			targetRolePlayerSerializer.Write(serializationContext, customComponent, writer);

			// Property elements are skipped after a failure so a failed write adds no further
			// content; the end tag is still written to keep the XML balanced.
			if (!serializationContext.Result.Failed)
			{
				WriteElements(serializationContext, element, writer);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes all properties that should be serialized as XML attributes.
		/// </summary>
		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WritePropertiesAsAttributes(serializationContext, element, writer);
		}
		/// <summary>
		/// Writes all properties that should be serialized as XML elements.
		/// </summary>
		protected override void WriteElements(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WriteElements(serializationContext, element, writer);
		}

		#endregion

		#region Qualified names for cross-file linking
		/// <summary>
		/// Obtains a the qualified name for the model element that should be used to create an XML moniker.
		/// </summary>
		/// <param name="element">The ComponentModelHasCustomComponents instance to create a qualified name for.</param>
		/// <param name="directory">The serializer directory.</param>
		/// <returns>The qualifier.</returns>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			ComponentModelHasCustomComponents relationship = element as ComponentModelHasCustomComponents;
			Debug.Assert(relationship != null, "Expecting an instance of ComponentModelHasCustomComponents!");

			return relationship.Id.ToString("D", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Obtains a the qualifier for the moniker on the specified element.
		/// </summary>
		/// <param name="directory">The serializer directory.</param>
		/// <param name="element">The ComponentModelHasCustomComponents instance to create a qualifier for.</param>
		/// <returns>The qualifier.</returns>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			// An empty qualifier means the moniker is the bare Guid with no prefix.
			return String.Empty;
		}

		#endregion
		#region Public properties
		/// <summary>
		/// ComponentModelHasCustomComponents always serializes its Id.
		/// </summary>
		public override bool SerializesId
		{
			get { return true; }
		}
		/// <summary>
		/// ComponentModelHasCustomComponentMoniker always uses the full
		/// form of the XML element when serializing a model element - it
		/// does not optimize to the compact form.
		/// </summary>
		public override bool UsesFullForm
		{
			// Full form keeps the link element with its Id and nested target, which the Read path
			// above relies on.
			get { return true; }
		}
		#endregion
	}
}
