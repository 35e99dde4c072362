/*
 * Reads and writes InPortShape diagram elements as XML, either as a full element named by
 * XmlTagName or as a moniker element that refers to a shape by its Guid Id. TryCreateInstance and
 * TryCreateMonikerInstance look at the reader's current tag. On an exact match they create the
 * element or moniker here; otherwise they look the tag up in a lazily built table of descendant
 * domain classes and hand the work to that class's serializer. Read then fills a created element
 * from its attributes, extensions and child elements, and Write emits the same parts in that
 * order. Reset drops both cached tables so they are rebuilt on next use. Bad or missing Guids are
 * reported through serialization messages, and a missing Id gets a fresh Guid.
 */
#pragma warning disable 1591

namespace Pelredex.TorlaVo
{
	#region InPortShapeSerializer

	/// <summary>
	/// Serializer for InPortShape and, by delegation through the tag lookup tables, for its
	/// descendant classes, built on the node shape serializer base.
	/// </summary>
	public class InPortShapeSerializer : global::Microsoft.VisualStudio.Modeling.Diagrams.NodeShapeSerializer
	{
		#region Private data
		/// <summary>
		/// Maps the XML tag name of each concrete descendant of InPortShape that has a serializer
		/// to its DomainClassInfo. It stays null until TryCreateInstance first meets a tag other
		/// than XmlTagName.
		/// </summary>
		private global::System.Collections.Generic.Dictionary<string, global::Microsoft.VisualStudio.Modeling.DomainClassInfo> derivedClasses;
		/// <summary>
		/// Maps the moniker tag name of each descendant of InPortShape that has a serializer to its
		/// DomainClassInfo. Abstract descendants are included, because its builder does not filter
		/// them out.
		/// </summary>
		private global::System.Collections.Generic.Dictionary<string, global::Microsoft.VisualStudio.Modeling.DomainClassInfo> derivedClassMonikers;
		#endregion
		#region Constructors
		public InPortShapeSerializer()
			: base()
		{
		}
		#endregion
		#region Cleanup
		/// <summary>
		/// Clearing both tables forces them to be rebuilt from the next partition's domain data
		/// directory, so tags from a previous directory are not reused.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}
		#endregion
		#region SerializationConstants
		// Serialization constants.
		public override string XmlTagName { [global::System.Diagnostics.DebuggerStepThrough] get { return "inPortShape"; } }
		/// <summary>
		/// Moniker tag that TryCreateMonikerInstance matches and WriteMoniker emits; both sides
		/// must use this same name for a written moniker to be read back.
		/// </summary>
		public override string MonikerTagName { [global::System.Diagnostics.DebuggerStepThrough] get { return "inPortShapeMoniker"; } }
		/// <summary>
		/// Attribute that holds the Guid qualifier in a moniker element, used both when reading in
		/// CreateMonikerInstance and when writing in WriteMoniker.
		/// </summary>
		public override string MonikerAttributeName { [global::System.Diagnostics.DebuggerStepThrough] get { return "Id"; } }

		#endregion
		#region Read methods
		// Deserialization.
		public override void Read(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::Microsoft.VisualStudio.Modeling.ModelElement element, global::System.Xml.XmlReader reader)
		{

		#region Assertions
			global::System.Diagnostics.Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new global::System.ArgumentNullException("serializationContext");
			global::System.Diagnostics.Debug.Assert(element != null);
			if (element == null) throw new global::System.ArgumentNullException("element");
			global::System.Diagnostics.Debug.Assert(reader != null);
			if (reader == null) throw new global::System.ArgumentNullException("reader");
		#endregion

			// Read element.
			this.ReadPropertiesFromAttributes(serializationContext, element, reader);
			// Attributes are read first, while the reader still sits on the start tag; after
			// SkipToFirstChild moves it, they can no longer be read from the current node.
			if (!serializationContext.Result.Failed)
			{
				// A self-closing element has no children, so control goes straight to the final
				// Skip.
				if (!reader.IsEmptyElement)
				{
					global::Microsoft.VisualStudio.Modeling.SerializationUtilities.SkipToFirstChild(reader);
					// Extension data is read before the domain child elements, matching Write,
					// which writes extensions before WriteElements.
					global::Pelredex.TorlaVo.TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);
					// ReadElements consumes the child elements it recognizes. If the reader is
					// still on an element afterwards, that element was not recognized, so it is
					// reported and skipped and the loop tries again. The loop stops at the end
					// tag, at end of file, or once the context has failed.
					while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == global::System.Xml.XmlNodeType.Element)
					{
						ReadElements(serializationContext, element, reader);

						if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == global::System.Xml.XmlNodeType.Element)
						{
							global::Pelredex.TorlaVo.ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
							global::Microsoft.VisualStudio.Modeling.SerializationUtilities.Skip(reader);
						}
					}
				}
			}
			// Moves past the end tag, or past the self-closing element, so the caller's reader
			// ends up on whatever follows this element.
			global::Microsoft.VisualStudio.Modeling.SerializationUtilities.Skip(reader);
		}
		#endregion
		#region TryCreateInstance methods
		public override global::Microsoft.VisualStudio.Modeling.ModelElement TryCreateInstance(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::System.Xml.XmlReader reader, global::Microsoft.VisualStudio.Modeling.Partition partition)
		{
		
		#region Assertions
			global::System.Diagnostics.Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new global::System.ArgumentNullException("serializationContext");
			global::System.Diagnostics.Debug.Assert(reader != null);
			if (reader == null) throw new global::System.ArgumentNullException("reader");
			global::System.Diagnostics.Debug.Assert(partition != null);
			if (partition == null) throw new global::System.ArgumentNullException("partition");
		#endregion

			// Stays null when the context has already failed, when the reader is not on an
			// element, or when the tag matches neither this class nor any known descendant. No
			// message is reported in that last case.
			global::Microsoft.VisualStudio.Modeling.ModelElement retVal = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == global::System.Xml.XmlNodeType.Element)
			{
				string localName = reader.LocalName;
				// Culture-aware comparison, consistent with the CurrentCulture comparer used for
				// the descendant table keys.
				if (string.Compare(localName, this.XmlTagName, global::System.StringComparison.CurrentCulture) == 0)
				{
					// The reader is on a element element.
					retVal = this.CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// Try to find an element for the derived class.
					if (this.derivedClasses == null)
					{
						// Built once on the first unfamiliar tag and then reused for every later
						// call until Reset clears it.
						this.ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
					}

					global::System.Diagnostics.Debug.Assert(this.derivedClasses != null);

					global::Microsoft.VisualStudio.Modeling.DomainClassInfo classInfo = null;
					// For example, a tag written by a concrete subclass's serializer finds that
					// subclass here and is created by that serializer. A tag nobody registered
					// finds nothing and leaves retVal null.
					if (this.derivedClasses.TryGetValue(localName, out classInfo) && classInfo != null)
					{
						// The serializer registered for a descendant must derive from
						// InPortShapeSerializer to be used here. The assertion checks this only in
						// debug builds; otherwise the cast yields null before CreateInstance is
						// called.
						global::Pelredex.TorlaVo.InPortShapeSerializer derivedSerializer = serializationContext.Directory.GetSerializer(classInfo.Id) as global::Pelredex.TorlaVo.InPortShapeSerializer;
						global::System.Diagnostics.Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + classInfo.Name + "!");
						retVal = derivedSerializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			return retVal;
		}
		#endregion
		#region CreateInstance methods
		protected override global::Microsoft.VisualStudio.Modeling.ModelElement CreateInstance(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::System.Xml.XmlReader reader, global::Microsoft.VisualStudio.Modeling.Partition partition)
		{
			// The Id attribute is read directly from the reader, unlike the moniker path, which
			// goes through the serialization helper.
			string idString = reader.GetAttribute("Id");

			global::System.Guid idGuid = new global::System.Guid();
			try
			{
				// A missing or empty Id does not stop loading: a new Guid is generated and a
				// MissingId message is recorded, so the shape is still created with a fresh
				// identity.
				if (string.IsNullOrEmpty(idString))
				{
					// Id is required, but no value was given in the file.
					idGuid = global::System.Guid.NewGuid();
					global::Pelredex.TorlaVo.ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, idGuid);
				}
				else
				{
					// Throws FormatException for text that is not a Guid, for example "abc". The
					// catch blocks below report that case as an invalid Id value, and the method
					// returns null.
					idGuid = new global::System.Guid(idString);
				}
				// The parsed or generated Guid is passed as the element's Id, so the in-store
				// identity equals the value in the file that Write later emits again.
				return new global::Pelredex.TorlaVo.InPortShape(partition,
					new global::Microsoft.VisualStudio.Modeling.PropertyAssignment(global::Microsoft.VisualStudio.Modeling.ElementFactory.IdPropertyAssignment, idGuid)
				);
			}
			catch (global::System.ArgumentNullException)
			{
				// Each of the catch blocks reports the raw Id text as an invalid Guid value and
				// then falls through to return null, so no exception escapes to the caller.
				global::Pelredex.TorlaVo.ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(global::System.Guid), idString);
			}
			catch (global::System.FormatException)
			{
				global::Pelredex.TorlaVo.ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(global::System.Guid), idString);
			}
			catch (global::System.OverflowException)
			{
				global::Pelredex.TorlaVo.ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(global::System.Guid), idString);
			}
			return null;
		}

		/// <summary>
		/// Walks every descendant of InPortShape and keeps only those that are concrete, have a
		/// registered serializer and have a non-empty XML tag. Abstract classes are skipped because
		/// they cannot be instantiated; their concrete subclasses still appear in AllDescendants,
		/// so they are reached anyway.
		/// </summary>
		private void ConstructDerivedClassesLookupTable(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::Microsoft.VisualStudio.Modeling.DomainDataDirectory domainDataDirectory)
		{
			global::System.Diagnostics.Debug.Assert(this.derivedClasses == null);
			// Uses the same CurrentCulture comparison as the tag check in TryCreateInstance, so a
			// lookup succeeds exactly when that comparison would.
			this.derivedClasses = new global::System.Collections.Generic.Dictionary<string, global::Microsoft.VisualStudio.Modeling.DomainClassInfo>(global::System.StringComparer.CurrentCulture);

			global::Microsoft.VisualStudio.Modeling.DomainClassInfo rootClass = domainDataDirectory.GetDomainClass(global::Pelredex.TorlaVo.InPortShape.DomainClassId);
			global::System.Diagnostics.Debug.Assert(rootClass != null, "Cannot find DomainClassInfo for ModelRoot!");

			global::System.Collections.ObjectModel.ReadOnlyCollection<global::Microsoft.VisualStudio.Modeling.DomainClassInfo> derivedClasses = rootClass.AllDescendants;
			if (derivedClasses != null)
			{
				foreach (global::Microsoft.VisualStudio.Modeling.DomainClassInfo derivedClass in derivedClasses)
				{
					global::System.Type derivedType = derivedClass.ImplementationClass;
					if (!derivedType.IsAbstract)
					{
						global::Microsoft.VisualStudio.Modeling.DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
						if (derivedSerializer != null)
						{
							string xmlTagName = derivedSerializer.XmlTagName;
							if (!string.IsNullOrEmpty(xmlTagName))
							{
								global::System.Diagnostics.Debug.Assert(!this.derivedClasses.ContainsKey(xmlTagName));
								// Dictionary.Add throws ArgumentException if two descendants
								// report the same tag; the assertion above flags that in debug
								// builds before it happens.
								this.derivedClasses.Add(xmlTagName, derivedClass);
							}
						}
					}
					else
					{
						// Since we're iterating all descendants, no need to iterate all the descendants of abstract classes.
					}
				}
			}
		}
		#endregion

		#region TryCreateMonikerInstance methods
		/// <summary>
		/// Same dispatch as TryCreateInstance, applied to moniker tags: an exact MonikerTagName
		/// match is handled here, and any other tag goes through the lazily built moniker table.
		/// </summary>
		public override global::Microsoft.VisualStudio.Modeling.Moniker TryCreateMonikerInstance(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::System.Xml.XmlReader reader, global::Microsoft.VisualStudio.Modeling.ModelElement sourceRolePlayer, global::System.Guid relDomainClassId, global::Microsoft.VisualStudio.Modeling.Partition partition)
		{
		
		#region Assertions
			global::System.Diagnostics.Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new global::System.ArgumentNullException("serializationContext");
			global::System.Diagnostics.Debug.Assert(reader != null);
			if (reader == null) throw new global::System.ArgumentNullException("reader");
			global::System.Diagnostics.Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null) throw new global::System.ArgumentNullException("sourceRolePlayer");
			global::System.Diagnostics.Debug.Assert(partition != null);
			if (partition == null) throw new global::System.ArgumentNullException("partition");
		#endregion

			global::Microsoft.VisualStudio.Modeling.Moniker retVal = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == global::System.Xml.XmlNodeType.Element)
			{
				string localName = reader.LocalName;
				if (string.Compare(localName, this.MonikerTagName, global::System.StringComparison.CurrentCulture) == 0)
				{
					// Reader is on moniker element.
					retVal = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					// Try to find a moniker element for the derived class.
					if (this.derivedClassMonikers == null)
					{
						this.ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					}

					global::System.Diagnostics.Debug.Assert(this.derivedClassMonikers != null);

					global::Microsoft.VisualStudio.Modeling.DomainClassInfo classInfo = null;
					if (this.derivedClassMonikers.TryGetValue(localName, out classInfo) && classInfo != null)
					{
						// As with elements, the descendant's serializer must derive from this
						// class; its CreateMonikerInstance then builds the moniker with that
						// subclass's own domain class id.
						global::Pelredex.TorlaVo.InPortShapeSerializer derivedSerializer = serializationContext.Directory.GetSerializer(classInfo.Id) as global::Pelredex.TorlaVo.InPortShapeSerializer;
						global::System.Diagnostics.Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + classInfo.Name + "!");
						retVal = derivedSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}
			return retVal;
		}
		#endregion
		#region CreateMonikerInstance methods
		protected override global::Microsoft.VisualStudio.Modeling.Moniker CreateMonikerInstance(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::System.Xml.XmlReader reader, global::Microsoft.VisualStudio.Modeling.ModelElement sourceRolePlayer, global::System.Guid relDomainClassId, global::Microsoft.VisualStudio.Modeling.Partition partition)
		{
			// Reads the Id attribute through the serialization helper, passing the source role
			// player as context.
			string qualifier = global::Pelredex.TorlaVo.TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);
			// A missing qualifier is reported as a missing moniker and yields null, unlike a
			// missing element Id, which gets a generated Guid.
			if (string.IsNullOrEmpty(qualifier))
			{
				global::Pelredex.TorlaVo.ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				return null;
			}
			else
			{
				try
				{

					global::System.Guid instanceId = new global::System.Guid(qualifier);
					// Reformats the parsed Guid as "D", 32 hex digits in hyphenated groups. A
					// braced or upper-case form in the file thus yields the same key text that
					// CalculateQualifiedName writes.
					qualifier = instanceId.ToString("D", global::System.Globalization.CultureInfo.CurrentCulture);
					// The key combines the normalized Id, the relationship class id, InPortShape's
					// class id and the store, for this moniker to be resolved against.
					global::Microsoft.VisualStudio.Modeling.Moniker retVal = new global::Microsoft.VisualStudio.Modeling.Moniker(new global::Microsoft.VisualStudio.Modeling.MonikerKey(qualifier, relDomainClassId, global::Pelredex.TorlaVo.InPortShape.DomainClassId, partition.Store), partition.Store);
					// Records the file location and, when the reader exposes line info, the line
					// and column of the moniker element on the moniker.
					retVal.Location = serializationContext.Location;
					global::System.Xml.IXmlLineInfo lineInfo = reader as global::System.Xml.IXmlLineInfo;
					if (lineInfo != null)
					{
						retVal.Line = lineInfo.LineNumber;
						retVal.Column = lineInfo.LinePosition;
					}
					return retVal;
				}
				catch (global::System.FormatException)
				{
					global::Pelredex.TorlaVo.ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(global::System.Guid), qualifier);
				}
				catch (global::System.OverflowException)
				{
					global::Pelredex.TorlaVo.ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(global::System.Guid), qualifier);
				}
				return null;
			}
		}
		/// <summary>
		/// Builds the moniker tag table. Unlike the element table, it does not check IsAbstract, so
		/// abstract descendants with a serializer and a moniker tag are added too.
		/// </summary>
		private void ConstructDerivedClassMonikersLookupTable(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::Microsoft.VisualStudio.Modeling.DomainDataDirectory domainDataDirectory)
		{
			global::System.Diagnostics.Debug.Assert(this.derivedClassMonikers == null);
			this.derivedClassMonikers = new global::System.Collections.Generic.Dictionary<string, global::Microsoft.VisualStudio.Modeling.DomainClassInfo>(global::System.StringComparer.CurrentCulture);

			global::Microsoft.VisualStudio.Modeling.DomainClassInfo rootClass = domainDataDirectory.GetDomainClass(global::Pelredex.TorlaVo.InPortShape.DomainClassId);
			global::System.Diagnostics.Debug.Assert(rootClass != null, "Cannot find DomainClassInfo for ModelRoot!");

			global::System.Collections.ObjectModel.ReadOnlyCollection<global::Microsoft.VisualStudio.Modeling.DomainClassInfo> derivedClasses = rootClass.AllDescendants;
			if (derivedClasses != null)
			{
				foreach (global::Microsoft.VisualStudio.Modeling.DomainClassInfo derivedClass in derivedClasses)
				{
					global::Microsoft.VisualStudio.Modeling.DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
					if (derivedSerializer != null)
					{
						string monikerTagName = derivedSerializer.MonikerTagName;
						if (!string.IsNullOrEmpty(monikerTagName))
						{
							global::System.Diagnostics.Debug.Assert(!this.derivedClassMonikers.ContainsKey(monikerTagName));
							this.derivedClassMonikers.Add(monikerTagName, derivedClass);
						}
					}
				}
			}
		}
		#endregion

		#region Write methods
		public override void WriteMoniker(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::Microsoft.VisualStudio.Modeling.ModelElement element, global::System.Xml.XmlWriter writer, global::Microsoft.VisualStudio.Modeling.ModelElement sourceRolePlayer, global::Microsoft.VisualStudio.Modeling.DomainRelationshipXmlSerializer relSerializer)
		{
		#region Assertions
			global::System.Diagnostics.Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new global::System.ArgumentNullException("serializationContext");
			global::System.Diagnostics.Debug.Assert(element != null);
			if (element == null) throw new global::System.ArgumentNullException("element");
			global::System.Diagnostics.Debug.Assert(writer != null);
			if (writer == null) throw new global::System.ArgumentNullException("writer");
			global::System.Diagnostics.Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null) throw new global::System.ArgumentNullException("sourceRolePlayer");
			global::System.Diagnostics.Debug.Assert(relSerializer != null);
			if (relSerializer == null) throw new global::System.ArgumentNullException("relSerializer");
		#endregion

			// The qualifier is the element's Guid in "D" format, the same form
			// CreateMonikerInstance normalizes to when reading, so a written moniker reads back to
			// the same key.
			string qualifier = CalculateQualifiedName(serializationContext.Directory, element);
			global::System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(qualifier));
			// Produces a single element with one attribute, for example an inPortShapeMoniker
			// element whose Id holds the Guid; it has no children.
			writer.WriteStartElement(this.MonikerTagName);
			global::Pelredex.TorlaVo.TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, qualifier);
			writer.WriteEndElement();
		}
		public override void Write(global::Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, global::Microsoft.VisualStudio.Modeling.ModelElement element, global::System.Xml.XmlWriter writer, global::Microsoft.VisualStudio.Modeling.RootElementSettings rootElementSettings)
		{
		#region Assertions
			global::System.Diagnostics.Debug.Assert(serializationContext != null);
			if (serializationContext == null) throw new global::System.ArgumentNullException("serializationContext");
			global::System.Diagnostics.Debug.Assert(element != null);
			if (element == null) throw new global::System.ArgumentNullException("element");
			global::System.Diagnostics.Debug.Assert(writer != null);
			if (writer == null) throw new global::System.ArgumentNullException("writer");
		#endregion

			// The namespace and the domain model namespace declarations are written only when root
			// settings with a target namespace are given.
			if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				global::Microsoft.VisualStudio.Modeling.SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(this.XmlTagName);
			}

			// Version.ToString(4) throws ArgumentException if the version does not define all four
			// components.
			if (rootElementSettings != null && rootElementSettings.Version != null)
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

			// The Id is always written in "D" format, which CreateInstance parses back into the
			// same Guid.
			writer.WriteAttributeString("Id", element.Id.ToString("D", global::System.Globalization.CultureInfo.CurrentCulture));
			WritePropertiesAsAttributes(serializationContext, element, writer);

			// Extensions are written only when root settings are given; nested writes pass null
			// and skip them.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				global::Pelredex.TorlaVo.TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}
			if (!serializationContext.Result.Failed)
			{
				// Child elements are skipped once attribute writing has failed, but the end tag is
				// still written so the XML stays well formed.
				WriteElements(serializationContext, element, writer);
			}
			writer.WriteEndElement();
		}
		#endregion

		#region Calculation methods
		/// <summary>
		/// Requires an InPortShape. Any other element makes the cast yield null, and reading its Id
		/// then throws.
		/// </summary>
		public override string CalculateQualifiedName(global::Microsoft.VisualStudio.Modeling.DomainXmlSerializerDirectory directory, global::Microsoft.VisualStudio.Modeling.ModelElement element)
		{
			#region Assertions
			global::System.Diagnostics.Debug.Assert(directory != null);
			if (directory == null) throw new global::System.ArgumentNullException("directory");
			global::System.Diagnostics.Debug.Assert(element != null);
			if (element == null) throw new global::System.ArgumentNullException("element");
			#endregion
		
			global::Pelredex.TorlaVo.InPortShape instance = element as global::Pelredex.TorlaVo.InPortShape;
			global::System.Diagnostics.Debug.Assert(instance != null, "Expecting an instance of InPortShape!");
			return instance.Id.ToString("D", global::System.Globalization.CultureInfo.CurrentCulture);
		}
		/// <summary>
		/// Returns an empty string whenever both arguments are non-null. The Guid that WriteMoniker
		/// writes comes from CalculateQualifiedName, not from this method.
		/// </summary>
		public override string GetMonikerQualifier(global::Microsoft.VisualStudio.Modeling.DomainXmlSerializerDirectory directory, global::Microsoft.VisualStudio.Modeling.ModelElement element)
		{
			#region Assertions
			global::System.Diagnostics.Debug.Assert(directory != null);
			if (directory == null) throw new global::System.ArgumentNullException("directory");
			global::System.Diagnostics.Debug.Assert(element != null);
			if (element == null) throw new global::System.ArgumentNullException("element");
			#endregion
			return string.Empty;
		}

		#endregion
	}
	#endregion
}
#pragma warning restore 1591
