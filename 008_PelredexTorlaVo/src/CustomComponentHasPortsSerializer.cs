#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;

#endregion

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// DomainRelationship XML Serializer for CustomComponentHasPorts.
	/// </summary>
	public class CustomComponentHasPortsSerializer : DomainRelationshipXmlSerializer
	{
		/// <summary>
		/// Dictionary containing all derived classes.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses;

		/// <summary>
		/// Dictionary containing all derived classes monikers.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;

		#region Constructor, Reset

		/// <summary>
		/// Constructor.
		/// </summary>
		public CustomComponentHasPortsSerializer()
		{
		}

		/// <summary>
		/// Reset.
		/// </summary>
		public override void Reset()
		{
			// Both lookup tables are built lazily on first use, so clearing them here makes the
			// next read rebuild them against whatever domain data directory and serializer
			// directory are in use then.
			base.Reset();
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The XML tag of the DomainRelationship, e.g. Relationship1, etc.
		/// </summary>
		public override string XmlTagName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return "customComponentHasPorts"; }
		}

		/// <summary>
		/// The XML tag of the Moniker, e.g. Relationship1Moniker, etc.
		/// </summary>
		public override string MonikerTagName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return "customComponentHasPortsMoniker"; }
		}

		/// <summary>
		/// The XML name of the attribute holding the Moniker, e.g. Relationship1Moniker, etc.
		/// </summary>
		public override string MonikerAttributeName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return "Id"; }
		}
		#endregion // Properties

		#region Read methods

		/// <summary>
		/// Public Read() method that deserializes one CustomComponentHasPorts instance from XML.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">In-memory CustomComponentHasPorts instance that will get the deserialized data.</param>
		/// <param name="reader">XML reader.</param>
		public override void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");
			Debug.Assert(reader != null);
			if (reader == null) throw new ArgumentNullException("reader");

			// Read properties serialized as XML attributes.
			ReadPropertiesFromAttributes(serializationContext, element, reader);

			// Read nested XML elements, which include at least the instance of target role-player.
			if (!serializationContext.Result.Failed)
			{
				// A self-closing relationship element has no child, so it can never carry the
				// required Port target; it is reported as a dangling relationship instead of being
				// read.
				if (!reader.IsEmptyElement)
				{
					// Read to the start of the first child element.
					SerializationUtilities.SkipToFirstChild(reader);

					// Read any extension element data under this XML element
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

					// Read the target role-player first.
					ReadTargetRolePlayer(serializationContext, element, reader);

					// Read nested XML elements.
					while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						// ReadElements consumes the child elements it recognises and leaves the
						// reader on the first one it does not.
						ReadElements(serializationContext, element, reader);
						// If the reader still sits on an element after ReadElements, that element
						// is unknown. It is reported and skipped so the loop moves forward;
						// without the skip, the same element would be offered to ReadElements
						// again on every pass.
						if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
						{
							// Encountered one unknown XML element, skip it and keep reading.
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
							SerializationUtilities.Skip(reader);
						}
					}
				}
				else
				{
					// The link was already created with placeholder role players, so reporting it
					// here is the only signal that it has no target.
					ComponentsSerializationBehaviorSerializationMessages.DanglingRelationship(serializationContext, reader, "CustomComponentHasPorts");
				}
			}

			// Advance the reader to the next element (open tag of the next sibling, end tag of the parent, or EOF)
			SerializationUtilities.Skip(reader);
		}
		#endregion // Read methods

		#region Source and target role Read methods

		/// <summary>
		/// Target role "Port" of relationship "CustomComponentHasPorts".
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">Domain element.</param>
		/// <param name="reader">XML reader.</param>
		protected virtual void ReadTargetRolePlayer(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");
			Debug.Assert(reader != null);
			if (reader == null) throw new ArgumentNullException("reader");

			// This stays null if no child element yields a ComponentPort, and that null is what
			// triggers the dangling-relationship report below.
			ModelElement target = null;
			// The ComponentPort serializer also accepts tags of classes derived from
			// ComponentPort, so a derived port element is recognised here as a target.
			DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(ComponentPort.DomainClassId);
			Debug.Assert(serializer != null, "Cannot find serializer for ComponentPort!");
			while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element) // while elements repeat...
			{
				// This returns null when the current element is neither a ComponentPort tag nor a
				// derived-class tag, or when its Id is invalid. In both cases the element is
				// reported and skipped in the else branch.
				target = serializer.TryCreateInstance(serializationContext, reader, element.Partition) as ModelElement;
				if (target != null)
				{
					// Add target to the relationship
					DomainRoleInfo.SetRolePlayer(element as ElementLink, CustomComponentHasPorts.PortDomainRoleId, target);
					// Deserialize the target only after it was successfully set on the relationship
					DomainClassXmlSerializer serializer2 = serializationContext.Directory.GetSerializer(target.GetDomainClass().Id);
					Debug.Assert(serializer2 != null, "Cannot find serializer for " + target.GetDomainClass().Name + "!");
					serializer2.Read(serializationContext, target, reader);
					// The Port role takes exactly one player. Any further child elements are left
					// for the caller's ReadElements loop and are not treated as extra targets.
					break; // role has repeat = 1
				}
				else
				{
					// Every non-matching element before the target is reported and skipped one at
					// a time. The loop ends when it reaches the parent's end tag, reaches EOF, or
					// the result fails.
					ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
					SerializationUtilities.Skip(reader);
				}
			}
			// This also covers a child list that held only unrecognised elements: each was skipped
			// above and no target was created.
			if (target == null)
			{
				ComponentsSerializationBehaviorSerializationMessages.DanglingRelationship(serializationContext, reader, "CustomComponentHasPorts");
			}
		}
		#endregion // Source and target role Read methods

		#region In-lined role Read methods

		#endregion // In-lined role Read methods

		#region Properties Read methods

		/// <summary>
		/// Reads the properties written as XML attributes.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">Domain element.</param>
		/// <param name="reader">XML reader.</param>
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);
		}
		#endregion // Properties Read methods

		#region End tag handling

		/// <summary>
		/// Reads nested XML elements.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">Domain element.</param>
		/// <param name="reader">XML reader.</param>
		protected override void ReadElements(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			base.ReadElements(serializationContext, element, reader);
		}
		#endregion End tag handling

		#region Instance creation

		/// <summary>
		/// This class supports serialization of derived classes.
		/// Attempts to create an instance of the derived class this serializer serves.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XML reader.</param>
		/// <param name="partition">Partition where the new model element will be created.</param>
		/// <returns>Model element instance.</returns>
		public override ModelElement TryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(reader != null);
			if (reader == null) throw new ArgumentNullException("reader");
			Debug.Assert(partition != null);
			if (partition == null) throw new ArgumentNullException("partition");

			return InternalTryCreateInstance(serializationContext, reader, partition, false);
		}

		/// <summary>
		/// Attempts to create an instance of a class derived from the one this serializer serves.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XML reader.</param>
		/// <param name="partition">Partition where the new model element will be created.</param>
		/// <returns>Model element instance.</returns>
		public override ElementLink TryCreateDerivedInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new ArgumentNullException("serializationContext");
			Debug.Assert(reader != null);
			if (reader == null) throw new ArgumentNullException("reader");
			Debug.Assert(partition != null);
			if (partition == null) throw new ArgumentNullException("partition");

			return InternalTryCreateInstance(serializationContext, reader, partition, true) as ElementLink;
		}

		/// <summary>
		/// This class supports serialization of derived classes.
		/// Internal method supporting TryCreateInstance and TryCreateDerivedInstance.
		/// Attempts to create an instance of the derived class this serializer serves.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XML reader.</param>
		/// <param name="partition">Partition where the new model element will be created.</param>
		/// <param name="derivedTypesOnly">True if only derived types are allowed.</param>
		/// <returns>Model element instance.</returns>
		private ModelElement InternalTryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition, bool derivedTypesOnly)
		{
			ModelElement result = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string tagName = reader.LocalName;
				// TryCreateDerivedInstance passes derivedTypesOnly as true, so the relationship's
				// own tag is never accepted on that path. Only tags registered by concrete
				// descendant classes are accepted.
				if (!derivedTypesOnly && string.Compare(tagName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					result = CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// Check derived classes
					if (this.derivedClasses == null)
					{
						// The table is built once per serializer instance and stays cached until
						// Reset clears it.
						ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
					}
					Debug.Assert(this.derivedClasses != null);
					DomainClassInfo derivedClass = null;
					// An unknown tag is not an error at this level. The method returns null and
					// leaves reporting to the caller.
					if (derivedClasses.TryGetValue(tagName, out derivedClass) && derivedClass != null) // DomainClassInfo is overridden to define "!="
					{
						CustomComponentHasPortsSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as CustomComponentHasPortsSerializer;
						Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						// CreateInstance is called on the derived class's serializer so the link
						// is created as that derived class, using its own Id handling.
						result = derivedSerializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Create a new instance of the model element for the passed XML data.
		/// The link is created with placeholder role players.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XML reader.</param>
		/// <param name="partition">Partition where the new model element will be created.</param>
		/// <returns>Model element instance.</returns>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			// The Id attribute is the link's identity and becomes the element Id in the store.
			// Monikers written elsewhere refer to the link through this same value.
			string idValue = reader.GetAttribute("Id");
			Guid theId;
			try
			{
				// For exceptions when parsing (too long string, etc.), there is no parserContext to give to the message logging,
				// hence the try/catch structure
				if (String.IsNullOrEmpty(idValue))
				{
					// A missing or empty Id does not stop loading. The link gets a fresh Guid and
					// the problem is logged, so nothing saved earlier can refer to this link by
					// Id.
					theId = Guid.NewGuid();
					// This is a serious error, but is not captured by an XSD validation
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, theId);
				}
				else
				{
					// A malformed or overlong Id throws here. The catch blocks below turn that
					// into a logged invalid-value message and a null result, so the caller skips
					// the element.
					theId = new Guid(idValue);
				}

				// Both role players start as placeholders. The Port role is filled by
				// ReadTargetRolePlayer once the target has been read.
				return new CustomComponentHasPorts(
					partition,
					new RoleAssignment[] 
                    {
                            RoleAssignment.CreatePlaceholderRoleAssignment(CustomComponentHasPorts.CustomComponentDomainRoleId),
                            RoleAssignment.CreatePlaceholderRoleAssignment(CustomComponentHasPorts.PortDomainRoleId) 
                    },
					new PropertyAssignment[] 
                    { 
                            new PropertyAssignment(ElementFactory.IdPropertyAssignment, theId)
                    });
			}
			catch (ArgumentNullException)
			{
				// Returning null makes TryCreateInstance report no instance, so the element is
				// handled as unrecognised by the caller.
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idValue);
				return null;
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idValue);
				return null;
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idValue);
				return null;
			}
		}

		/// <summary>
		/// Constructs derived classes lookup table.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="domainDataDirectory">Domain data directory.</param>
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClasses == null);
			// This comparer uses the same current-culture ordinal rules as the string.Compare
			// calls that test this serializer's own tags, so a tag matches the same way in both
			// places.
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo domainClass = domainDataDirectory.GetDomainClass(CustomComponentHasPorts.DomainClassId);
			Debug.Assert(domainClass != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> descendants = domainClass.AllDescendants;
			if (descendants != null)
			{
				foreach (DomainClassInfo derivedClass in descendants)
				{
					// Skip abstract classes
					Type classType = derivedClass.ImplementationClass;
					// Abstract classes cannot be instantiated, so their tags are never registered
					// for instance creation. The moniker table below does not skip them, because a
					// moniker only refers to a link that already exists.
					if (!classType.IsAbstract)
					{
						DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
						if (derivedSerializer != null)
						{
							string tagName = derivedSerializer.XmlTagName;
							// XML tag name can be empty if there is no parent serialization behavior class defined
							if (!string.IsNullOrEmpty(tagName))
							{
								// Two descendants with the same tag would make Add throw an
								// ArgumentException, which aborts the build of the table.
								Debug.Assert(!this.derivedClasses.ContainsKey(tagName));
								this.derivedClasses.Add(tagName, derivedClass);
							}
						}
					}
				}
			}
		}
		#endregion // Instance creation

		#region Moniker support

		/// <summary>
		/// This class supports serialization of derived classes.
		/// Attempts to create a Moniker.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XML reader.</param>
		/// <param name="sourceRolePlayer">The source role player of the model element which will 
		/// create the moniker instance.</param>
		/// <param name="relDomainClassId">Id of the relationship domain class.</param>
		/// <param name="partition">Partition where the new model element will be created.</param>
		/// <returns>Moniker instance.</returns>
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
			// Monikers use their own tag, so a class is looked up by its moniker tag here and
			// never by its element tag.
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string tagName = reader.LocalName;
				if (string.Compare(tagName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					result = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					// Check derived classes
					if (this.derivedClassMonikers == null)
					{
						// This is built lazily and separately from the element table, because
						// moniker tags and element tags differ for the same class.
						ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					}
					Debug.Assert(this.derivedClassMonikers != null);
					DomainClassInfo derivedClass = null;
					if (derivedClassMonikers.TryGetValue(tagName, out derivedClass) && derivedClass != null) // DomainClassInfo is overridden to define "!="
					{
						CustomComponentHasPortsSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as CustomComponentHasPortsSerializer;
						Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						result = derivedSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Create a moniker instance for the passed XML data.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XML reader.</param>
		/// <param name="sourceRolePlayer">source role player of the model element that
		/// is creating the moniker.</param>
		/// <param name="relDomainClassId">Id of the relationship domain class.</param>
		/// <param name="partition">Partition where the new Moniker will be created.</param>
		/// <returns>Moniker instance.</returns>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			// Reading goes through the helper, which is given the source role player, rather than
			// reading the attribute directly from the reader.
			string monikerValue = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);
			if (string.IsNullOrEmpty(monikerValue))
			{
				// Without an Id there is nothing to resolve, so no moniker is created and the
				// reference is dropped after the message is logged.
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				return null;
			}
			try
			{
				// Parsing accepts any format Guid supports, including braces or no hyphens. The
				// value is then rewritten in "D" form, for example 32 hex digits as 8-4-4-4-12
				// groups, 36 characters in all. That makes the key equal to the string
				// CalculateQualifiedName produces for the target link, however the file spelled
				// it.
				Guid id = new Guid(monikerValue);
				monikerValue = id.ToString("D", CultureInfo.CurrentCulture);
				// The key combines the normalised Id with both the relationship class passed in
				// and this link class, so the same Id under a different relationship does not
				// resolve here.
				Moniker result = new Moniker(new MonikerKey(monikerValue, relDomainClassId, CustomComponentHasPorts.DomainClassId, partition.Store), partition.Store);
				// The file location, line and column are kept on the moniker so a later failure to
				// resolve it can point back to this spot in the file.
				result.Location = serializationContext.Location;
				IXmlLineInfo xmlLineInfo = reader as IXmlLineInfo;
				// Not every XmlReader tracks positions. Without IXmlLineInfo, line and column stay
				// unset.
				if (xmlLineInfo != null)
				{
					result.Line = xmlLineInfo.LineNumber;
					result.Column = xmlLineInfo.LinePosition;
				}
				return result;
			}
			catch (FormatException)
			{
				// A malformed Id yields no moniker. The message reports the raw attribute text,
				// because normalisation never ran.
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(Guid), monikerValue);
				return null;
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(Guid), monikerValue);
				return null;
			}
		}

		/// <summary>
		/// Constructs derived classes lookup table.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="domainDataDirectory">Domain data directory.</param>
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClassMonikers == null);
			this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo domainClass = domainDataDirectory.GetDomainClass(CustomComponentHasPorts.DomainClassId);
			Debug.Assert(domainClass != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> descendants = domainClass.AllDescendants;
			if (descendants != null)
			{
				foreach (DomainClassInfo derivedClass in descendants)
				{
					DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
					if (derivedSerializer != null)
					{
						string tagName = derivedSerializer.MonikerTagName;
						if (!string.IsNullOrEmpty(tagName))
						{
							Debug.Assert(!this.derivedClassMonikers.ContainsKey(tagName));
							this.derivedClassMonikers.Add(tagName, derivedClass);
						}
					}
				}
			}
		}
		#endregion // Moniker support

		#region WriteMoniker methods

		/// <summary>
		/// Writes moniker for the model element.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">The model element to write.</param>
		/// <param name="writer">XML writer.</param>
		/// <param name="sourceRolePlayer">The source role player of the model element that
		/// is writing the moniker.</param>
		/// <param name="relSerializer">Relationship DomainClassXmlSerializer.</param>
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

			// This is the link's Id in "D" form, which is the same normalised form
			// CreateMonikerInstance builds keys from, so a written reference resolves on the next
			// load.
			string ids = this.CalculateQualifiedName(serializationContext.Directory, element);
			Debug.Assert(!string.IsNullOrEmpty(ids));
			writer.WriteStartElement(this.MonikerTagName);
			// Writing goes through the helper as reading does, keeping the attribute handling of
			// both directions together.
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, ids);
			writer.WriteEndElement();
		}

		#endregion // WriteMoniker methods

		#region Write methods

		/// <summary>
		/// Writing this relationship as an element is not supported.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">The model element to write.</param>
		/// <param name="writer">XML writer.</param>
		/// <param name="rootElementSettings">If the model element is to be written as the root element,
		/// this is the XML root element settings.  Otherwise, it is null.</param>
		public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings)
		{
			// This relationship is only ever written as a moniker reference through WriteMoniker,
			// never as a full element, so any call here throws.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Write properties as attributes.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">The model element to write.</param>
		/// <param name="writer">XML writer.</param>
		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WritePropertiesAsAttributes(serializationContext, element, writer);
		}

		/// <summary>
		/// Write elements.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">The model element to write.</param>
		/// <param name="writer">XML writer.</param>
		protected override void WriteElements(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WriteElements(serializationContext, element, writer);
		}
		#endregion // Write methods

		#region CalculateQualifiedName method

		/// <summary>
		/// Globally unique identifier for this relationship.
		/// </summary>
		/// <param name="directory">Serializer directory.</param>
		/// <param name="element">The model element.</param>
		/// <returns>Qualified name for an element.</returns>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null) throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");

			var instance = element as CustomComponentHasPorts;
			Debug.Assert(instance != null, "Expecting an instance of CustomComponentHasPorts!");
			// A non-CustomComponentHasPorts element passes the assert in release builds and then
			// fails here with a NullReferenceException.
			return instance.Id.ToString("D", CultureInfo.CurrentCulture);
		}
		#endregion // CalculateQualifiedName method

		#region GetMonikerQualifier method

		/// <summary>
		/// For a DomainRelationship, the qualifier and the relationship itself are the same.
		/// </summary>
		/// <param name="directory">Serializer directory.</param>
		/// <param name="element">The model element.</param>
		/// <returns>String.Empty.</returns>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null) throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null) throw new ArgumentNullException("element");

			// The link Id alone identifies a relationship, so no qualifier is added in front of
			// the qualified name.
			return string.Empty;
		}
		#endregion // GetMonikerQualifier method

		#region Read-related Properties

		/// <summary>
		/// Does this serializer serialize an Id.  If so, the Id is expected to be
		/// an attribute on the XML tag for the class.
		/// </summary>
		public override bool SerializesId
		{
			// The Id attribute is required for this link, and CreateInstance reads it back as the
			// element Id.
			get { return true; }
		}

		/// <summary>
		/// An element using this serializer uses full form.
		/// NOTE: DomainRelationship does not and should not support full form.
		/// </summary>
		public override bool UsesFullForm
		{
			get
			{
				// A relationship is always written in short form, with its role player nested
				// directly, never wrapped in full-form role elements.
				return false;
			}
		}
		#endregion
	}
}
