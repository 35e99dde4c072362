namespace Pelredex.TorlaVo
{
	#region DBServiceShape serializer

	/// <summary>
	/// Serializer class for DBServiceShape.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Modeling.Sdk", "12.0.0.0")]
	public class DBServiceShapeSerializer : ComponentShapeSerializer
	{
		private global::System.Collections.Generic.Dictionary<string, global::Microsoft.VisualStudio.Modeling.DomainClassInfo> derivedClasses;
		private global::System.Collections.Generic.Dictionary<string, global::Microsoft.VisualStudio.Modeling.DomainClassInfo> derivedClassMonikers;

		#region Constructors
	
		/// <summary>
		/// Creates a DBServiceShapeSerializer instance.
		/// </summary>
		public DBServiceShapeSerializer()
		{ }
		#endregion
		#region Methods
	
		/// <summary>
		/// Resets the state maintained by the DomainXmlSerializer.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			
			// Clearing both lookup tables forces them to be rebuilt on the next read, so a new
			// directory or domain model is not served stale derived-class mappings.
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}
		#endregion
		#region Read methods
	
		/// <summary>
		/// Reads data for a DBServiceShape element.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">ModelElement instance to be serialized.</param>
		/// <param name="reader">XmlReader to read data from.</param>
		public override void Read(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::Microsoft.VisualStudio.Modeling.ModelElement element, global::System.Xml.XmlReader reader)
		{
			#region Argument validation
			global::System.Diagnostics.Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new global::System.ArgumentNullException("serializationContext");
	
			global::System.Diagnostics.Debug.Assert(element != null);
			if (element == null)
				throw new global::System.ArgumentNullException("element");
	
			global::System.Diagnostics.Debug.Assert(reader != null);
			if (reader == null)
				throw new global::System.ArgumentNullException("reader");
			#endregion
			// Read all properties serialized as attributes
			this.ReadPropertiesFromAttributes(serializationContext, element, reader);
	
			// Properties are read from attributes first; child elements are read only if that
			// succeeded and the element has content, because an empty element has no children to
			// move to.
			if (!serializationContext.Result.Failed && !reader.IsEmptyElement)
			{
				// Extensions are read first, before the nested elements, so they must come first
				// among the children in the file.
				global::Microsoft.VisualStudio.Modeling.SerializationUtilities.SkipToFirstChild(reader);
				TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);
	
				// Read in nested and embedded elements
				while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == global::System.Xml.XmlNodeType.Element)
				{
					// ReadElements consumes the children it recognizes; if the reader is still on
					// an element afterwards, that element is unknown and is reported and skipped
					// so the loop keeps advancing and cannot spin.
					ReadElements(serializationContext, element, reader);
		
					// Skip unrecognized elements
					if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == global::System.Xml.XmlNodeType.Element)
					{
						ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
						global::Microsoft.VisualStudio.Modeling.SerializationUtilities.Skip(reader);
					}
				}
			}
			// This final skip moves past the end of this element on every path, including after a
			// failure, so the caller's reader stays positioned on the next sibling.
			global::Microsoft.VisualStudio.Modeling.SerializationUtilities.Skip(reader);
		}
	
		/// <summary>
		/// Tries to create a DBServiceShape instance and read its associated data.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XmlReader to read data from.</param>
		/// <param name="partition">Partition where the reader is located.</param>
		/// <returns>ModelElement instance if the element handled by this serializer, or null otherwise.</returns>
		public override global::Microsoft.VisualStudio.Modeling.ModelElement TryCreateInstance(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::System.Xml.XmlReader reader, global::Microsoft.VisualStudio.Modeling.Partition partition)
		{
			#region Argument validation
			global::System.Diagnostics.Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new global::System.ArgumentNullException("serializationContext");
	
			global::System.Diagnostics.Debug.Assert(reader != null);
			if (reader == null)
				throw new global::System.ArgumentNullException("reader");
	
			global::System.Diagnostics.Debug.Assert(partition != null);
			if (partition == null)
				throw new global::System.ArgumentNullException("partition");
			#endregion
			global::Microsoft.VisualStudio.Modeling.ModelElement element = null;
	
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == global::System.Xml.XmlNodeType.Element)
			{
				global::System.String xmlTag = reader.LocalName;
	
				// Match XmlTagName and indicates that a new model element
				// should be created.
				if (string.Compare(xmlTag, this.XmlTagName, global::System.StringComparison.CurrentCulture) == 0)
				{
					element = this.CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// Construct the lookup table when this is the first time to
					// call this method.
					if (this.derivedClasses == null)
						this.ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);

					// Try to look for a DomainClassInfo defining a tag that matches
					// the element name. If we get a hit, we hands over the call to
					// the embedded serializer to perfrom actual deserialization.
					global::System.Diagnostics.Debug.Assert(this.derivedClasses != null);	
					global::Microsoft.VisualStudio.Modeling.DomainClassInfo derivedClass = null;	
					// A tag that is neither this serializer's tag nor a registered derived tag
					// leaves element null, which tells the caller this serializer does not handle
					// the node.
					if (derivedClasses.TryGetValue(xmlTag, out derivedClass)
						&& derivedClass != null)
					{
						// The cast requires every derived shape serializer to derive from
						// DBServiceShapeSerializer; if it does not, serializer is null and the
						// next call throws a NullReferenceException in release builds, where the
						// assert is removed.
						DBServiceShapeSerializer serializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as DBServiceShapeSerializer;
						global::System.Diagnostics.Debug.Assert(serializer != null, @"Cannot find serializer for " + derivedClass.Name + @"!");
						element = serializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			return element;
		}
	
		/// <summary>
		/// Create a DBServiceShape instance by this serializer.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XmlReader to read data from.</param>
		/// <param name="partition">Partition to add the created DBServiceShape instance into.</param>
		/// <returns>DBServiceShape instance created.</returns>
		protected override global::Microsoft.VisualStudio.Modeling.ModelElement CreateInstance(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::System.Xml.XmlReader reader, global::Microsoft.VisualStudio.Modeling.Partition partition)
		{
			string idString = reader.GetAttribute("Id");
			global::System.Guid id;
			try
			{
	
				if (string.IsNullOrEmpty(idString))
				{
					// A missing or empty Id does not stop loading: a fresh id is generated and the
					// MissingId message records it, so the shape is still created but any
					// reference that used the old id can no longer find it.
					id = global::System.Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					// The Guid constructor accepts several textual forms; a value it cannot parse
					// raises FormatException or OverflowException, which the handlers below turn
					// into an error message and a null result instead of aborting the load.
					id = new global::System.Guid(idString);
				}
	
				return new DBServiceShape(partition, new global::Microsoft.VisualStudio.Modeling.PropertyAssignment(global::Microsoft.VisualStudio.Modeling.ElementFactory.IdPropertyAssignment, id));
			}
			catch (global::System.ArgumentNullException)
			{
				// Each failure path reports the raw idString and returns null, so the caller sees
				// no element for this XML node and the context result carries the reason.
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(global::System.Guid), idString);
				return null;
			}
			catch (global::System.FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(global::System.Guid), idString);
				return null;
			}
			catch (global::System.OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(global::System.Guid), idString);
				return null;
			}
		}
	
		#region Lookup derived classes by XmlTagName
	
		/// <summary>
		/// Constructs a dictionary to map XML tag names to their associated
		/// DomainClassInfo instances.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="domainDataDirectory">DomainDataDirectory instance describing the current domain.</param>
		private void ConstructDerivedClassesLookupTable(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::Microsoft.VisualStudio.Modeling.DomainDataDirectory domainDataDirectory)
		{
			global::System.Diagnostics.Debug.Assert(this.derivedClasses == null);
			
			// Initialize table.
			this.derivedClasses = new global::System.Collections.Generic.Dictionary<string, global::Microsoft.VisualStudio.Modeling.DomainClassInfo>(global::System.StringComparer.CurrentCulture);
	
			// Retrieve the DomainClassInfo instance for DBServiceShape
			global::Microsoft.VisualStudio.Modeling.DomainClassInfo rootClass = domainDataDirectory.GetDomainClass(DBServiceShape.DomainClassId);	
			global::System.Diagnostics.Debug.Assert(rootClass != null, "Cannot find DomainClassInfo for ModelRoot!");

			// Walk the derived classes recursively to register all of them into
			// derivedClasses.
			global::System.Collections.ObjectModel.ReadOnlyCollection<global::Microsoft.VisualStudio.Modeling.DomainClassInfo> descendants = rootClass.AllDescendants;
			if (descendants != null)
			{
				global::Microsoft.VisualStudio.Modeling.DomainXmlSerializerDirectory Directory = serializationContext.Directory;
				
				foreach (global::Microsoft.VisualStudio.Modeling.DomainClassInfo derivedClass in descendants)
				{
	
					// Avoid abstract classes since they cannot be instantiated
					// and they are not persisted.
					System.Type derivedClassType = derivedClass.ImplementationClass;
					// Abstract classes are skipped because nothing can be created from their tag;
					// each concrete descendant adds at most one entry.
					if (derivedClassType.IsAbstract == true)
						continue;
	
					// Retrieve the XML tag name of the derived class by its ID
					// (serializer id).
					global::Microsoft.VisualStudio.Modeling.DomainClassXmlSerializer derivedClassSerializer = Directory.GetSerializer(derivedClass.Id);
					if (derivedClassSerializer != null)
					{
						global::System.String derivedClassXmlTagName = derivedClassSerializer.XmlTagName;
					
						// Register the mapping into table.
						if (!string.IsNullOrEmpty(derivedClassXmlTagName))
						{
							global::System.Diagnostics.Debug.Assert(!this.derivedClasses.ContainsKey(derivedClassXmlTagName));
							// Dictionary.Add throws ArgumentException on a duplicate key, so two
							// concrete descendants sharing an XML tag name stop the table from
							// being built.
							this.derivedClasses.Add(derivedClassXmlTagName, derivedClass);
						}
					}
				}
			}
		}
		#endregion /Lookup derived classes by XmlTagName

		/// <summary>
		/// Part 1 of two-step deserialization. In this step, domain classes with monikers as attributes
		/// or elements extract the moniker data but do not resolve the moniker references into
		/// actual model elements. These will be handled in step 2, in the ReadMoniker methods.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XmlReader pointing to the start of the moniker's XML representation.</param>
		/// <param name="sourceRolePlayer">The model element containing the element forming the relationship in
		/// this XML representation.</param>
		/// <param name="relDomainClassId">DomainClassId for the relationship inside which this moniker is
		/// defined, or null if not contained in a relationship.</param>
		/// <param name="partition">Partition which will contain the dematerialized moniker.</param>
		/// <returns>A dematerialized Moniker instance containing persisted moniker data.</returns>
		public override Microsoft.VisualStudio.Modeling.Moniker TryCreateMonikerInstance(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::System.Xml.XmlReader reader, global::Microsoft.VisualStudio.Modeling.ModelElement sourceRolePlayer, global::System.Guid relDomainClassId, global::Microsoft.VisualStudio.Modeling.Partition partition)
		{
			#region Argument validation
			global::System.Diagnostics.Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new global::System.ArgumentNullException("serializationContext");

			global::System.Diagnostics.Debug.Assert(reader != null);
			if (reader == null)
				throw new global::System.ArgumentNullException("reader");

			global::System.Diagnostics.Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null)
				throw new global::System.ArgumentNullException("sourceRolePlayer");

			global::System.Diagnostics.Debug.Assert(partition != null);
			if (partition == null)
				throw new global::System.ArgumentNullException("partition");
			#endregion
			Microsoft.VisualStudio.Modeling.Moniker moniker = null;

			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == global::System.Xml.XmlNodeType.Element)
			{
				global::System.String xmlTag = reader.LocalName;

				// Match MonikerTagName and indicates that a new moniker
				// should be created.
				if (string.Compare(xmlTag, this.MonikerTagName, global::System.StringComparison.CurrentCulture) == 0)
				{
					moniker = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					// Construct the lookup table when this is the first time to
					// call this method.
					if (derivedClassMonikers == null)
						this.ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);

					// Try to look for a DomainClassInfo defining a moniker tag that matches
					// the element name. If we get a hit, we hands over the call to
					// the embedded serializer to perfrom actual deserialization.
					global::System.Diagnostics.Debug.Assert(derivedClassMonikers != null);	
					global::Microsoft.VisualStudio.Modeling.DomainClassInfo derivedClass = null;	
					// Same dispatch as TryCreateInstance, but keyed on moniker tag names; a null
					// result means the node is not a moniker this serializer recognizes.
					if (derivedClassMonikers.TryGetValue(xmlTag, out derivedClass)
						&& derivedClass != null)
					{
						// The derived moniker serializer must also derive from
						// DBServiceShapeSerializer, or the cast yields null and the call below
						// fails.
						DBServiceShapeSerializer serializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as DBServiceShapeSerializer;
						global::System.Diagnostics.Debug.Assert(serializer != null, @"Cannot find serializer for " + derivedClass.Name + @"!");
						moniker = serializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}
			return moniker;
		}
	
		/// <summary>
		/// Create an DBServiceShape instance and its  associated data in dematerialized form.
		/// Materialization will take place later when the moniker is resolved.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XmlReader to read data from.</param>
		/// <param name="sourceRolePlayer">Source element which is playing the source role in the relationship</param>
		/// <param name="relDomainClassId">DomainClassId for the relationship inside which this moniker is
		/// defined, or null if not contained in a relationship.</param>
		/// <param name="partition">Partition to add the created moniker instance into.</param>
		/// <returns>Moniker instance created.</returns>
		protected override Microsoft.VisualStudio.Modeling.Moniker CreateMonikerInstance(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::System.Xml.XmlReader reader, global::Microsoft.VisualStudio.Modeling.ModelElement sourceRolePlayer, global::System.Guid relDomainClassId, global::Microsoft.VisualStudio.Modeling.Partition partition)
		{
			// The id is read through the helper so that attribute handling matches the way
			// WriteMoniker wrote it.
			string idString = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, MonikerAttributeName);
			if (string.IsNullOrEmpty(idString))
			{
				// Note that we never generate an Id of Guid.Empty when serializing an instance. So if the
				// Id is missing here, it's a user error since we're dealing with a custom serializer.
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				// A missing moniker id yields no moniker at all, rather than one with a generated
				// id that could never resolve.
				return null;
			}
			else
			{
				try
				{
					// We don't just get the moniker, because we want to be sure to use ToString("D")
					// on the Guid to make sure that we don't pick up some other valid Guid format that
					// wouldn't be be valid on a subsequent call.
					global::System.Guid theId = new global::System.Guid(idString);
					// Normalizing to the "D" form (32 hex digits in hyphenated groups, no braces)
					// means a file written as "{...}" or as bare digits still yields the same
					// moniker key as WriteMoniker and CalculateQualifiedName produce, so
					// references resolve against element ids.
					idString = theId.ToString("D", global::System.Globalization.CultureInfo.CurrentCulture);
					// The moniker stays unresolved here; the key combines the normalized id, the
					// relationship class and DBServiceShape's class id, and it is matched to an
					// element later.
					global::Microsoft.VisualStudio.Modeling.Moniker moniker = new global::Microsoft.VisualStudio.Modeling.Moniker(new global::Microsoft.VisualStudio.Modeling.MonikerKey(idString, relDomainClassId, DBServiceShape.DomainClassId, partition.Store), partition.Store);
					// Location, line and column are recorded so an unresolved reference can be
					// reported at its place in the file; readers that do not implement
					// IXmlLineInfo leave line and column unset.
					moniker.Location = serializationContext.Location;
					global::System.Xml.IXmlLineInfo lineInfo = reader as global::System.Xml.IXmlLineInfo;
					if (lineInfo != null)
					{
						moniker.Line = lineInfo.LineNumber;
						moniker.Column = lineInfo.LinePosition;
					}
					return moniker;
				}
				catch (global::System.FormatException)
				{
					ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, MonikerAttributeName, typeof(global::System.Guid), idString);
					return null;
				}
				catch (global::System.OverflowException)
				{
					ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, MonikerAttributeName, typeof(global::System.Guid), idString);
					return null;
				}
			}
		}
	
		#region Lookup derived classes by MonikerTagName
		/// <summary>
		/// Constructs a dictionary to map XML tag names to their associated
		/// DomainClassInfo instances.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="domainDataDirectory">DomainDataDirectory instance describing the current domain.</param>
		private void ConstructDerivedClassMonikersLookupTable(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::Microsoft.VisualStudio.Modeling.DomainDataDirectory domainDataDirectory)
		{
			global::System.Diagnostics.Debug.Assert(this.derivedClassMonikers == null);
			
			// Initialize table.
			this.derivedClassMonikers = new global::System.Collections.Generic.Dictionary<string, global::Microsoft.VisualStudio.Modeling.DomainClassInfo>(global::System.StringComparer.CurrentCulture);
	
			// Retrieve the DomainClassInfo instance for DBServiceShape
			global::Microsoft.VisualStudio.Modeling.DomainClassInfo rootClass = domainDataDirectory.GetDomainClass(DBServiceShape.DomainClassId);	
			global::System.Diagnostics.Debug.Assert(rootClass != null, "Cannot find DomainClassInfo for ModelRoot!");
			
			// Walk the derived classes recursively to register all of them into
			// derivedClassMonikers.
			global::System.Collections.ObjectModel.ReadOnlyCollection<global::Microsoft.VisualStudio.Modeling.DomainClassInfo> descendants = rootClass.AllDescendants;
			if (descendants != null)
			{
				global::Microsoft.VisualStudio.Modeling.DomainXmlSerializerDirectory Directory = serializationContext.Directory;
				
				foreach (global::Microsoft.VisualStudio.Modeling.DomainClassInfo derivedClass in descendants)
				{

					// Retrieve the XML tag name of the derived class by its ID
					// (serializer id).
					global::Microsoft.VisualStudio.Modeling.DomainClassXmlSerializer derivedClassSerializer = Directory.GetSerializer(derivedClass.Id);
					if (derivedClassSerializer != null)
					{
						global::System.String derivedClassMonikerTagName = derivedClassSerializer.MonikerTagName;
					
						// Register the mapping into table.
						if (!string.IsNullOrEmpty(derivedClassMonikerTagName))
						{
							global::System.Diagnostics.Debug.Assert(!this.derivedClassMonikers.ContainsKey(derivedClassMonikerTagName));
							// A duplicate moniker tag name makes Add throw, as with the element
							// table.
							this.derivedClassMonikers.Add(derivedClassMonikerTagName, derivedClass);
						}
					}
				}
			}
		}
		#endregion /Lookup derived classes by MonikerTagName

		#endregion /Read methods

		#region Write methods

    /// <summary>
		/// Write data for one element.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">ModelElement instance to be serialized.</param>
		/// <param name="writer">XmlWriter to write serialized data into.</param>
		/// <param name="sourceRolePlayer">The element containing the element for this moniker.</param>
		/// <param name="relSerializer">The serializer for the relationship containing this moniker.</param>
		public override void WriteMoniker(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::Microsoft.VisualStudio.Modeling.ModelElement element, global::System.Xml.XmlWriter writer, global::Microsoft.VisualStudio.Modeling.ModelElement sourceRolePlayer, global::Microsoft.VisualStudio.Modeling.DomainRelationshipXmlSerializer relSerializer)
		{
			#region Argument validation
			global::System.Diagnostics.Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new global::System.ArgumentNullException("serializationContext");

			global::System.Diagnostics.Debug.Assert(element != null);
			if (element == null)
				throw new global::System.ArgumentNullException("element");

			global::System.Diagnostics.Debug.Assert(writer != null);
			if (writer == null)
				throw new global::System.ArgumentNullException("writer");

			global::System.Diagnostics.Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null)
				throw new global::System.ArgumentNullException("sourceRolePlayer");

			global::System.Diagnostics.Debug.Assert(relSerializer != null);
			if (relSerializer == null)
				throw new global::System.ArgumentNullException("relSerializer");
			#endregion
			// The qualified name is the element's Id in "D" form, which is the form
			// CreateMonikerInstance normalizes to on reading.
			global::System.String qualifiedName = this.CalculateQualifiedName(serializationContext.Directory, element);
			global::System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(qualifiedName));
	
			writer.WriteStartElement(this.MonikerTagName);
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, qualifiedName);
			writer.WriteEndElement();
		}
	
		/// <summary>
		/// Writes data for a DBServiceShape instance.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">ModelElement instance to be serialized.</param>
		/// <param name="writer">XmlWriter to write serialized data into.</param>
		/// <param name="rootElementSettings">When non-null, this is the element being written as the root element,
		/// and the DSL version and namespace information need to be provided here. When null, this element
		/// is being written as a nested element or a child element, and no namespace information should be required.</param>
		public override void Write(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::Microsoft.VisualStudio.Modeling.ModelElement element, global::System.Xml.XmlWriter writer, global::Microsoft.VisualStudio.Modeling.RootElementSettings rootElementSettings)
		{
			#region Argument validation
			global::System.Diagnostics.Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new global::System.ArgumentNullException("serializationContext");
	
			global::System.Diagnostics.Debug.Assert(element != null);
			if (element == null)
				throw new global::System.ArgumentNullException("element");
	
			global::System.Diagnostics.Debug.Assert(writer != null);
			if (writer == null)
				throw new global::System.ArgumentNullException("writer");
			#endregion
			// The namespace is written only for the root element that has a non-empty target
			// namespace; nested elements inherit it from their parent.
			if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				global::Microsoft.VisualStudio.Modeling.SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(this.XmlTagName);
			}
		
			if (rootElementSettings != null && rootElementSettings.Version != null)
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4)); // Major, Minor, Build
	
			// The Id is always written, even when it is not the root, because monikers elsewhere
			// in the file refer to this value.
			writer.WriteAttributeString("Id", element.Id.ToString("D", global::System.Globalization.CultureInfo.CurrentCulture));
			
			WritePropertiesAsAttributes(serializationContext, element, writer);
			
			// Extensions are written only for the root element, after the attributes and before
			// nested elements, in the order Read expects them.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}
			
			// Write in nested and embedded elements
			if (!serializationContext.Result.Failed)
			{
				WriteElements(serializationContext, element, writer);
			}
	
			// The end element is written even after a failure so the writer stays well formed.
			writer.WriteEndElement();
		}
		#endregion /Write methods

		#region Qualified name methods
	
		/// <summary>
		/// Calculates a qualified name string for an instance.
		/// </summary>
		/// <param name="directory">DomainXmlSerializerDirectory instance describing the current domain.</param>
		/// <param name="element">ModelElement instance for which qualified name is to be created.</param>
		/// <returns>Qualified name for the element instance.</returns>
		public override global::System.String CalculateQualifiedName(global::Microsoft.VisualStudio.Modeling.DomainXmlSerializerDirectory directory, global::Microsoft.VisualStudio.Modeling.ModelElement element)
		{
			#region Argument validation
			global::System.Diagnostics.Debug.Assert(directory != null);
			if (directory == null)
				throw new global::System.ArgumentNullException("directory");
	
			global::System.Diagnostics.Debug.Assert(element != null);
			if (element == null)
				throw new global::System.ArgumentNullException("element");
			#endregion
			DBServiceShape instance = element as DBServiceShape;
			global::System.Diagnostics.Debug.Assert(instance != null, @"Expecting an instance of DBServiceShape!");
	
			// Ids are written in "D" form, for example 8-4-4-4-12 hex digits with hyphens, the
			// same form used when monikers are read.
			return instance.Id.ToString("D", global::System.Globalization.CultureInfo.CurrentCulture);
		}
	
		/// <summary>
		/// Gets the name and scope in which this model element's name is guaranteed to be unique.
		/// </summary>
		/// <param name="directory">DomainXmlSerializerDirectory instance describing the current domain.</param>
		/// <param name="element">ModelElement instance whose ModelElement reference needs to be returned.</param>
		/// <returns>Empty string. This element does not participate in name resolution.</returns>
		public override global::System.String GetMonikerQualifier(global::Microsoft.VisualStudio.Modeling.DomainXmlSerializerDirectory directory, global::Microsoft.VisualStudio.Modeling.ModelElement element)
		{
			#region Argument validation
			global::System.Diagnostics.Debug.Assert(directory != null);
			if (directory == null)
				throw new global::System.ArgumentNullException("directory");
	
			global::System.Diagnostics.Debug.Assert(element != null);
			if (element == null)
				throw new global::System.ArgumentNullException("element");
	
			#endregion
			// An empty qualifier means monikers to this shape are resolved by id alone, with no
			// naming scope.
			return string.Empty;
		}
		#endregion /Qualified name methods
		#region Properties
		/// <summary>
		/// Gets the XML tag name of class DBServiceShape.
		/// </summary>
		public override global::System.String XmlTagName
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get { return @"dBServiceShape"; }
		}
		/// <summary>
		/// Gets the XML tag name of moniker class DBServiceShape.
		/// </summary>
		public override global::System.String MonikerTagName
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get { return @"dBServiceShapeMoniker"; }
		}
		/// <summary>
		/// Gets the XML attribute name for the moniker.
		/// </summary>
		public override global::System.String MonikerAttributeName
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			get { return "Id"; }
		}
		#endregion
	}
	#endregion /DBServiceShape serializer
}
