namespace Pelredex.TorlaVo
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Xml;

	using Microsoft.VisualStudio.Modeling;
	using Microsoft.VisualStudio.Modeling.Diagrams;

	/// <summary>
	/// Diagram serializer. There is an instance of this class associated
	/// with the diagram. This class is responsible for serialization and
	/// deserialization of the diagram element, its properties, extensions
	/// and child elements, and for reading and writing monikers that
	/// reference the diagram.
	/// </summary>
	public class TorlaVoDiagramSerializer : DiagramSerializer
	{
		/// <summary>
		/// Cache from XML tag name to the derived diagram class it creates; built on first use by
		/// TryCreateInstance and cleared by Reset.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses;
		/// <summary>
		/// Cache from moniker tag name to the derived diagram class it refers to; built on first
		/// use by TryCreateMonikerInstance and cleared by Reset.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;

		/// <summary>
		/// The constructor initializes an instance of the serializer.
		/// </summary>
		public TorlaVoDiagramSerializer()
			: base()
		{
		}

		/// <summary>
		/// The method is called by deserializer to reset caches and other
		/// intermediate state before deserialization is started.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			// Dropping the caches forces them to be rebuilt against the next context's directory,
			// so serializers registered for one load never leak into the next.
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}

		// These override base class to provide top-level tag names and
		// moniker attribute name. The deserializer guesses file type
		// by the tag name.

		/// <summary>
		/// XML tag name of the diagram element.
		/// </summary>
		public override string XmlTagName { [DebuggerStepThrough] get { return "torlaVoDiagram"; } }

		/// <summary>
		/// XML tag name used when the diagram is referenced by a moniker.
		/// </summary>
		public override string MonikerTagName { [DebuggerStepThrough] get { return "torlaVoDiagramMoniker"; } }

		/// <summary>
		/// This is the name of the Id attribute used to store the id
		/// of the diagram element.
		/// </summary>
		public override string MonikerAttributeName { [DebuggerStepThrough] get { return "Id"; } }

		/// <summary>
		/// This method is called by deserializer to read state of the diagram
		/// when corresponding XML tag is encountered in the input file.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">Diagram element being read.</param>
		/// <param name="reader">XmlReader positioned at the diagram element.</param>
		public override void Read(
			SerializationContext serializationContext, ModelElement element, XmlReader reader)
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

			// read model state (i.e. properties)
			this.ReadPropertiesFromAttributes(serializationContext, element, reader);

			// Child elements are read only when the attributes parsed without error; the final
			// Skip still runs so the reader always leaves this element.
			if (!serializationContext.Result.Failed)
			{
				// read child elements
				if (!reader.IsEmptyElement)
				{
					// Moves the reader onto the first child, which is where ReadExtensions and
					// ReadElements expect to start.
					SerializationUtilities.SkipToFirstChild(reader);

					// now, as we are inside root tag, go read
					// child XML tags recursively and build actual
					// matching child elements.

					// custom code: Read the state of extensions
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

					// ReadElements consumes every child it recognises and returns positioned on
					// the first one it does not, so this loop reports and skips that one and then
					// resumes.
					while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						ReadElements(serializationContext, element, reader);
						if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
						{
							// serializer not found for the element
							// skip the element and print the error message
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
							// Skipping one unknown child keeps it from stopping the read of the
							// children after it.
							SerializationUtilities.Skip(reader);
						}
					}
				}
			}
			// Leaves the reader past the diagram's end tag on success and on failure, so the
			// caller's position stays consistent.
			SerializationUtilities.Skip(reader);
		}

		/// <summary>
		/// Creates a new diagram element if the current XML tag is the diagram
		/// tag or the tag of a class derived from the diagram; otherwise
		/// returns null.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">XmlReader positioned at the element.</param>
		/// <param name="partition">Partition of the store that will
		/// host the element.</param>
		/// <returns>New element of class corresponding to the
		/// XML tag or null if the tag isn't recognized.</returns>
		public override ModelElement TryCreateInstance(
			SerializationContext serializationContext, XmlReader reader, Partition partition)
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

			ModelElement createdElement = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				// Only the local name is compared, so a prefixed tag in the model namespace
				// matches the same as an unprefixed one.
				string localName = reader.LocalName;

				// Check to see if we are referencing the Diagram class
				// Note: the string comparison must be case-sensitive
				// because XML tags are case-sensitive per standard.
				if (string.Compare(localName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					createdElement = this.CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// The derived-class table is built lazily, once per Reset, because it needs
					// the partition's domain data directory.
					if (this.derivedClasses == null)
						this.ConstructDerivedClassesLookupTable(
							serializationContext, partition.DomainDataDirectory);
					Debug.Assert(this.derivedClasses != null);

					// Find out what class this element refers to.
					DomainClassInfo classInfo = null;
					// An unknown tag yields null rather than an error, so the caller can try other
					// serializers.
					if (this.derivedClasses.TryGetValue(localName, out classInfo) && classInfo != null)
					{
						TorlaVoDiagramSerializer diagramSerializer =
							serializationContext.Directory.GetSerializer(classInfo.Id) as TorlaVoDiagramSerializer;
						Debug.Assert(
							diagramSerializer != null,
							"Cannot find serializer for " + classInfo.Name + "!");
						// The derived class's own serializer creates the instance, so that
						// instance gets the derived type instead of the base diagram.
						createdElement = diagramSerializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}

			return createdElement;
		}

		/// <summary>
		/// Creates a new TorlaVoDiagram with the id read from the
		/// "Id" attribute. A new id is generated if the attribute is missing;
		/// null is returned if the attribute value is not a valid Guid.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">Current file reader.</param>
		/// <param name="partition">Partition what will host the new object.</param>
		/// <returns>Reference to the new TorlaVoDiagram element or null.</returns>
		protected override ModelElement CreateInstance(
			SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			string idString = reader.GetAttribute(this.MonikerAttributeName);
			Guid id;
			ModelElement createdElement;

			try
			{
				// A missing or empty Id is not fatal: a fresh Guid is used and a warning records
				// it, so the diagram still loads but references to its old id will not resolve.
				if (string.IsNullOrEmpty(idString))
				{
					id = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					// Accepts any format the Guid constructor parses; a malformed value throws
					// FormatException or OverflowException, handled below.
					id = new Guid(idString);
				}

				createdElement = new TorlaVoDiagram(
					partition, new PropertyAssignment(ElementFactory.IdPropertyAssignment, id));
			}
			catch (ArgumentNullException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(
					serializationContext, reader, "Id", typeof(Guid), idString);
				// Returning null after reporting lets the caller skip this element instead of
				// aborting the whole read.
				createdElement = null;
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(
					serializationContext, reader, "Id", typeof(Guid), idString);
				createdElement = null;
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(
					serializationContext, reader, "Id", typeof(Guid), idString);
				createdElement = null;
			}

			return createdElement;
		}

		/// <summary>
		/// The helper method to construct caches to look up serializers for
		/// element class derived from TorlaVoDiagram (see <see cref="TryCreateInstance"/>).
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="domainDataDirectory">Domain data directory.</param>
		private void ConstructDerivedClassesLookupTable(
			SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			// validate caches state
			Debug.Assert(this.derivedClasses == null);

			// helper collections
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			// The root node type
			DomainClassInfo rootType = domainDataDirectory.GetDomainClass(TorlaVoDiagram.DomainClassId);
			// Each non-abstract descendant is registered under its own XmlTagName; two descendants
			// sharing a tag would make Add throw.
			Debug.Assert(rootType != null, "Cannot find DomainClassInfo for ModelRoot!");

			// The derived node types
			ReadOnlyCollection<DomainClassInfo> derivedTypes = rootType.AllDescendants;
			if (derivedTypes != null)
			{
				foreach (DomainClassInfo derivedType in derivedTypes)
				{
					Type impl = derivedType.ImplementationClass;
					// Abstract classes can never be instantiated, so their tags are left out of
					// the table.
					if (!impl.IsAbstract)
					{
						// It is not an abstract class.
						DomainClassXmlSerializer directorySerializer =
								serializationContext.Directory.GetSerializer(derivedType.Id);
						if (directorySerializer != null)
						{
							string derivedTypeTagName = directorySerializer.XmlTagName;
							// a derived class that adds nothing to the serialization
							// format has no XmlTagName of its own and is skipped here
							if (!string.IsNullOrEmpty(derivedTypeTagName))
							{
								Debug.Assert(!this.derivedClasses.ContainsKey(derivedTypeTagName));
								this.derivedClasses.Add(derivedTypeTagName, derivedType);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Mirrors TryCreateInstance, but for a reference tag: returns a moniker for the base or
		/// derived diagram tag, or null when the tag is not one of them.
		/// </summary>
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

			Moniker createdMoniker = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string localName = reader.LocalName;
				// Check to see if the class has a moniker reference
				// Note: the string comparison must be case-sensitive
				// because XML tags are case-sensitive per standard.
				if (string.Compare(localName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					createdMoniker = this.CreateMonikerInstance(
						serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					// Check for classes with the specific tag

					// Check to see if we already have our cache (most likely case
					// if the class has moniker references)
					if (this.derivedClassMonikers == null)
						this.ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					Debug.Assert(this.derivedClassMonikers != null);

					// Find out what class this element refers to.
					DomainClassInfo classInfo = null;
					// An unknown moniker tag returns null so another serializer can claim the
					// element.
					if (this.derivedClassMonikers.TryGetValue(localName, out classInfo) && classInfo != null)
					{
						// Get domain serializer object
						TorlaVoDiagramSerializer diagramSerializer =
							serializationContext.Directory.GetSerializer(classInfo.Id) as TorlaVoDiagramSerializer;
						Debug.Assert(
							diagramSerializer != null,
							"Cannot find serializer for " + classInfo.Name + "!");
						createdMoniker = diagramSerializer.CreateMonikerInstance(
							serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}

			return createdMoniker;
		}

		/// <summary>
		/// Builds an unresolved moniker keyed by the diagram id; it is matched to an element later
		/// by the moniker resolver.
		/// </summary>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			// Get Moniker attribute value
			string monikerValue = TorlaVoSerializationHelper.Instance.ReadAttribute(
				serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);
			// A reference with no Id is reported and dropped, returning null.
			if (string.IsNullOrEmpty(monikerValue))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(
					serializationContext, reader, this.MonikerAttributeName);
				return null;
			}
			else
			{
				try
				{
					// normalize all possible Guid representations to the "D" one,
					// which is the format used when writing monikers.
					Guid m = new Guid(monikerValue);
					// Writing uses the "D" format too, so a stored "N" or braced id still matches;
					// for example "{0F8FAD5B-...}" becomes "0f8fad5b-...", in lower case without
					// braces.
					monikerValue = m.ToString("D", System.Globalization.CultureInfo.CurrentCulture);

					Moniker createdMoniker = new Moniker(
						new MonikerKey(monikerValue, relDomainClassId, TorlaVoDiagram.DomainClassId, partition.Store),
						partition.Store);
					// set Location of the moniker
					createdMoniker.Location = serializationContext.Location;

					// set the line/column information in the IXmlLineInfo (if available)
					IXmlLineInfo lineInfo = reader as IXmlLineInfo;
					// Line and column are recorded only for readers that track positions, so
					// unresolved-moniker errors can point into the file.
					if (lineInfo != null)
					{
						createdMoniker.Line = lineInfo.LineNumber;
						createdMoniker.Column = lineInfo.LinePosition;
					}
					return createdMoniker;
				}
				catch (FormatException)
				{
					ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(
						serializationContext, reader, MonikerAttributeName, typeof(System.Guid), monikerValue);
					return null;
				}
				catch (OverflowException)
				{
					ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(
						serializationContext, reader, MonikerAttributeName, typeof(System.Guid), monikerValue);
					return null;
				}
			}
		}

		/// <summary>
		/// Unlike the tag table, abstract descendants are included, because a reference can name an
		/// element through an abstract class.
		/// </summary>
		private void ConstructDerivedClassMonikersLookupTable(
			SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			// Verify the cache state
			Debug.Assert(this.derivedClassMonikers == null);

			this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			// Get base type - the diagram class
			DomainClassInfo rootType = domainDataDirectory.GetDomainClass(TorlaVoDiagram.DomainClassId);
			Debug.Assert(rootType != null, "Cannot find DomainClassInfo for ModelRoot!");

			// Test all derived classes
			ReadOnlyCollection<DomainClassInfo> derivedTypes = rootType.AllDescendants;
			if (derivedTypes != null)
			{
				foreach (DomainClassInfo derivedType in derivedTypes)
				{
					// Get the serializer object
					DomainClassXmlSerializer directorySerializer = serializationContext.Directory.GetSerializer(derivedType.Id);
					if (directorySerializer != null)
					{
						// Get moniker tag name
						string derivedTypeMoniker = directorySerializer.MonikerTagName;
						if (!string.IsNullOrEmpty(derivedTypeMoniker))
						{
							// Verify lookup table state
							Debug.Assert(!this.derivedClassMonikers.ContainsKey(derivedTypeMoniker));

							// Add it to the list
							this.derivedClassMonikers.Add(derivedTypeMoniker, derivedType);
						}
					}
				}
			}
		}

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

			// Get moniker value for element
			string monikerValue = this.CalculateQualifiedName(serializationContext.Directory, element);
			// The moniker is the element id, so this value must parse back in
			// CreateMonikerInstance.
			Debug.Assert(!string.IsNullOrEmpty(monikerValue));

			// Start element using specified tag - must match the one checked in CreateMonikerInstance
			writer.WriteStartElement(this.MonikerTagName);

			// Output moniker attribute
			TorlaVoSerializationHelper.Instance.WriteAttributeString(
				serializationContext, element, writer, this.MonikerAttributeName, monikerValue);

			// Close up child element
			writer.WriteEndElement();
		}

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

			if (rootElementSettings != null
							&& !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				// With a target namespace, the root element carries it and declares the model
				// namespaces, so every child tag resolves against them.
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				// Encapsulate ALL of the elements within the root with our namespace
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(this.XmlTagName);
			}
			if (rootElementSettings != null
								&& rootElementSettings.Version != null)
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));
			// The id is written in "D" form, the same form CalculateQualifiedName returns, so
			// monikers written elsewhere match this attribute.
			writer.WriteAttributeString(
				this.MonikerAttributeName, element.Id.ToString(
				"D", System.Globalization.CultureInfo.CurrentCulture));
			this.WritePropertiesAsAttributes(serializationContext, element, writer);
			// Extensions are written only when writing as a root with settings, and are skipped
			// after an earlier failure.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				// Custom code: write the state of the extensions
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}
			if (!serializationContext.Result.Failed)
			{
				// write child elements recursively
				this.WriteElements(serializationContext, element, writer);
			}
			// The end tag is written even after a failure, so the XML stays well formed.
			writer.WriteEndElement();
		}

		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			// The cast result is used without a null check; a non-diagram element throws
			// NullReferenceException here.
			TorlaVoDiagram diagram = element as TorlaVoDiagram;
			Debug.Assert(diagram != null, "Expecting an instance of TorlaVoDiagram!");

			// we use element ID as the moniker, in the "D" format.
			return diagram.Id.ToString("D", System.Globalization.CultureInfo.CurrentCulture);
		}

		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			// Diagram monikers are global Guids, so they need no qualifier.
			return string.Empty;
		}

	}
}
