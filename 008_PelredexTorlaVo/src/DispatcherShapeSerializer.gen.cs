namespace Pelredex.TorlaVo
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;
	using System.Xml;
	using Microsoft.VisualStudio.Modeling;
	using Microsoft.VisualStudio.Modeling.Diagrams;

	public partial class DispatcherShapeSerializer : ComponentShapeSerializer
	{
		/// <summary>
		/// Lazily built lookup from a derived class's XML tag name to its domain class. Reset
		/// clears it, and TryCreateInstance rebuilds it on first use.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses;
		/// <summary>
		/// Same idea as derivedClasses, but keyed by each derived class's moniker tag name, for
		/// resolving references.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;

		public DispatcherShapeSerializer()
		{
		}

		/// <summary>
		/// Reset state (cached objects).
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			// Clearing both caches makes the next lookup rebuild them from the directory and
			// domain data then in use, instead of reusing tables from an earlier load.
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}

		/// <summary>
		/// XmlTagName property.
		/// </summary>
		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get
			{
				return "dispatcherShape";
			}
		}

		/// <summary>
		/// MonikerTagName property.
		/// </summary>
		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get
			{
				return "dispatcherShapeMoniker";
			}
		}

		/// <summary>
		/// MonikerAttributeName property.
		/// </summary>
		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get
			{
				return "Id";
			}
		}

		/// <summary>
		/// Read DispatcherShape instance from xml.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">The resulting element instance.</param>
		/// <param name="reader">Source Xml.</param>
		public override void Read(SerializationContext serializationContext, ModelElement element, System.Xml.XmlReader reader)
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

			// Attributes are read first because the Id must be known before any child element is
			// handled. A failure here stops all further reading of this element.
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);

			if (serializationContext.Result.Failed)
			{
				// If we cannot read attributes properly (missing Id especially), do not continue
			}
			else if (reader.IsEmptyElement)
			{
			}
			else
			{
				// From here the reader sits on the first child element, or past the end if there
				// are no children.
				SerializationUtilities.SkipToFirstChild(reader);

			    // Extensions are read before the regular child elements, which matches the order
			    // Write emits them in.
			    TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

				// The loop ends on a failure, at end of input, or when the reader leaves element
				// content, such as at the closing tag.
				while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
				{
					// ReadElements consumes the child elements it recognises and leaves the reader
					// on the first one it does not.
					base.ReadElements(serializationContext, element, reader);

					// An element still under the reader here was not recognised. It is reported
					// and skipped so the loop always moves forward instead of stalling on the same
					// node.
					if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
						SerializationUtilities.Skip(reader);
					}
				}
			}
			// Every branch, including failure and an empty element, ends here, so the reader is
			// always moved past this shape's element before returning.
			SerializationUtilities.Skip(reader);
		}

		/// <summary>
		/// Try to create DispatcherShape instance from xml.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">Xml to read from.</param>
		/// <param name="partition">Destination partition.</param>
		/// <returns>DispatcherShape instance or null if not success.</returns>
		public override ModelElement TryCreateInstance(SerializationContext serializationContext, System.Xml.XmlReader reader, Partition partition)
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

			// Null is returned when the context has already failed or the reader is not on an
			// element. Callers treat null as "not this serializer's element".
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{				
				string localName = reader.LocalName;

				// Check if it's a current class
				if (String.Compare(localName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					// An exact match on "dispatcherShape" creates the base shape. Any other tag is
					// tried against the derived-class table, and an unknown tag yields null.
					element = this.CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// Construct derived classes lookup table if needed.
					if (this.derivedClasses == null)
					{
						// The table is built only once per serializer until Reset, since walking
						// all descendants and their serializers on every element would repeat the
						// same work.
						this.ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
					}

					Debug.Assert(this.derivedClasses != null);

					DomainClassInfo derivedClassInfo;

					// Got it?
					if (this.derivedClasses.TryGetValue(localName, out derivedClassInfo) && derivedClassInfo != null)
					{
						DispatcherShapeSerializer derivedClassSerializer = serializationContext.Directory.GetSerializer(derivedClassInfo.Id) as DispatcherShapeSerializer;

						Debug.Assert(derivedClassSerializer != null, "Cannot find serializer for " + derivedClassInfo.Name + "!");
				
						// A derived tag is created by that class's own serializer, so the element
						// gets the derived domain class rather than a plain DispatcherShape.
						element = derivedClassSerializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}

			return element;
		}

		/// <summary>
		/// Create DispatcherShape instance from xml.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">Xml to read from.</param>
		/// <param name="partition">Destination partition.</param>
		/// <returns>DispatcherShape instance or null if not success.</returns>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, System.Xml.XmlReader reader, Partition partition)
		{
			// Check for special Id attribute
			string id = reader.GetAttribute("Id");
	        // The Guid is parsed inside the try so that a malformed Id is reported as an invalid
	        // value instead of escaping as an exception.
	        Guid elementId;
			try
			{
				// A missing or empty Id does not reject the element. It gets a fresh Guid, and the
				// generated value is reported so the change is visible.
				if (String.IsNullOrEmpty(id))
				{
					// Create the new Id
					elementId = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, elementId);
				}
				else
				{
					// Any text the Guid constructor cannot parse, such as "abc", throws and is
					// turned into a reported error with a null result.
					elementId = new Guid(id);
				}

				// Create an instance of DispatcherShape with this identifier
				return new DispatcherShape(partition,
					new PropertyAssignment(ElementFactory.IdPropertyAssignment, elementId)
					);
			}
			catch (ArgumentNullException)
			{
				// Every parse failure is reported with the raw Id text and returns null, leaving
				// the caller to skip the element.
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), id);
				return null;		
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), id);
				return null;		
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), id);
				return null;		
			}
		}

		/// <summary>
		/// Construct derived classes lookup table.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="domainDataDirectory">Domain data directory.</param>
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClasses == null);

			// Case-sensitive?
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			// The shape's own domain class is the root of the walk. Only its descendants are
			// added, because the base tag is matched directly by name.
			DomainClassInfo domainClassInfo = domainDataDirectory.GetDomainClass(DispatcherShape.DomainClassId);
			Debug.Assert(domainClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");

			// For each derived class
			ReadOnlyCollection<DomainClassInfo> derivedClassesInfo = domainClassInfo.AllDescendants;
			if (derivedClassesInfo != null)
			{
				foreach (DomainClassInfo derivedClassInfo in derivedClassesInfo)
				{
					// Skip if this class is abstract
					Type classType = derivedClassInfo.ImplementationClass;
					// Abstract classes are left out because no instance of them can be created
					// from XML.
					if (classType.IsAbstract)
					{
						continue;
					}
					
					// Get class serializer
					DomainClassXmlSerializer derivedClassSerializer = serializationContext.Directory.GetSerializer(derivedClassInfo.Id);
					// Descendants without a registered serializer, or without a tag name, are left
					// out, so their tags fall through to a null result.
					if (derivedClassSerializer != null)
					{
						// Get Xml Tag name
						string derivedClassXmlTagName = derivedClassSerializer.XmlTagName;
						if (!String.IsNullOrEmpty(derivedClassXmlTagName))
						{
							// Add to the dictionary
							Debug.Assert(!this.derivedClasses.ContainsKey(derivedClassXmlTagName));
							// Add throws on a duplicate key, so two concrete descendants sharing
							// one XML tag name would stop the table from being built.
							this.derivedClasses.Add(derivedClassXmlTagName, derivedClassInfo);
						}
					}
				}
			}
		}

		/// <summary>
		/// Create moniker instance.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">Source Xml.</param>
		/// <param name="sourceRolePlayer">Source relationship role player.</param>
		/// <param name="relDomainClassId">Relationship domain class Id.</param>
		/// <param name="partition">Destination partition.</param>
		/// <returns>Moniker instance.</returns>
		public override Moniker TryCreateMonikerInstance(SerializationContext serializationContext, System.Xml.XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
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
				string localName = reader.LocalName;

				// Check if it's a current class
				if (String.Compare(localName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					moniker = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					// Construct derived classes lookup table if needed.
					if (this.derivedClassMonikers == null)
					{
						this.ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					}

					Debug.Assert(this.derivedClassMonikers != null);

					DomainClassInfo derivedClassInfo;

					// Got it?
					if (this.derivedClassMonikers.TryGetValue(localName, out derivedClassInfo) && derivedClassInfo != null)
					{
						DispatcherShapeSerializer derivedClassSerializer = serializationContext.Directory.GetSerializer(derivedClassInfo.Id) as DispatcherShapeSerializer;

						Debug.Assert(derivedClassSerializer != null, "Cannot find serializer for " + derivedClassInfo.Name + "!");
				
						moniker = derivedClassSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}

			return moniker;
		}

		/// <summary>
		/// Create moniker instance. 
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">Xml to read from.</param>
		/// <param name="sourceRolePlayer">Source relationship role player.</param>
		/// <param name="relDomainClassId">Relationship domain class Id.</param>
		/// <param name="partition">Destination partition.</param>
		/// <returns>Moniker instance or null if not success.</returns>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, System.Xml.XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			// Read Id (in string form)
			string monikerQualifier = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, "Id");

			// Got 'Id'?
			if (String.IsNullOrEmpty(monikerQualifier))
			{
				// A reference without an Id cannot be resolved, so it is reported and no moniker
				// is made.
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, "Id");
				return null;
			}
			else
			{
				try
				{
					// Convert to Guid and then string in D format to be on the safe side
					Guid monikerQualifierGuid = new Guid(monikerQualifier);
					// Re-formatting gives every accepted input form the same hyphenated
					// 36-character text. For example, a braced or unhyphenated Guid becomes the
					// form CalculateQualifiedName writes, so moniker keys compare equal to element
					// names.
					monikerQualifier = monikerQualifierGuid.ToString("D", CultureInfo.CurrentCulture);

					// Create Key
					MonikerKey monikerKey = new MonikerKey(
						monikerQualifier,
						relDomainClassId,
						DispatcherShape.DomainClassId,
						partition.Store);

					// Create moniker
					Moniker moniker = new Moniker(monikerKey, partition.Store);
					// Location, line and column are kept on the moniker so a reference that later
					// fails to resolve can be reported at its place in the file.
					moniker.Location = serializationContext.Location;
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
					ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), monikerQualifier);
					return null;
				}
				catch (OverflowException)
				{
					ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), monikerQualifier);
					return null;
				}
			}
		}

		/// <summary>
		/// Construct derived classes lookup table.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="domainDataDirectory">Domain data directory.</param>
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			// Unlike the element table, abstract descendants are not skipped here, because a
			// reference can name any descendant that has a moniker tag.
			Debug.Assert(this.derivedClassMonikers == null);

			// Case-sensitive?
			this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			DomainClassInfo domainClassInfo = domainDataDirectory.GetDomainClass(DispatcherShape.DomainClassId);
			Debug.Assert(domainClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");

			// For each derived class
			ReadOnlyCollection<DomainClassInfo> derivedClassesInfo = domainClassInfo.AllDescendants;
			if (derivedClassesInfo != null)
			{
				foreach (DomainClassInfo derivedClassInfo in derivedClassesInfo)
				{
					// Get class serializer
					DomainClassXmlSerializer derivedClassSerializer = serializationContext.Directory.GetSerializer(derivedClassInfo.Id);
					if (derivedClassSerializer != null)
					{
						// Get Moniker Tag name
						string derivedClassMonikerTagName = derivedClassSerializer.MonikerTagName;
						if (!String.IsNullOrEmpty(derivedClassMonikerTagName))
						{
							// Add to the dictionary
							Debug.Assert(!this.derivedClassMonikers.ContainsKey(derivedClassMonikerTagName));
							// As with the element table, a duplicate moniker tag name makes Add
							// throw.
							this.derivedClassMonikers.Add(derivedClassMonikerTagName, derivedClassInfo);
						}
					}
				}
			}
		}
		/// <summary>
		/// Write source moniker.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">Destination moniker.</param>
		/// <param name="writer">Destination Xml.</param>
		/// <param name="sourceRolePlayer">Source relationship role player.</param>
		/// <param name="relSerializer">Relationship serializer.</param>
		public override void WriteMoniker(SerializationContext serializationContext, ModelElement element, System.Xml.XmlWriter writer, ModelElement sourceRolePlayer, DomainRelationshipXmlSerializer relSerializer)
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

			// Find element's qualified name
			string elementQualifiedName = this.CalculateQualifiedName(serializationContext.Directory, element);
			Debug.Assert(!string.IsNullOrEmpty(elementQualifiedName));

			// Write
			writer.WriteStartElement(this.MonikerTagName);

			// Write Id attribute
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "Id", elementQualifiedName);

			// A moniker is written as a single empty element carrying only the Id attribute, for
			// example <dispatcherShapeMoniker Id="..."/>.
			writer.WriteEndElement();
		}

		/// <summary>
		/// Write instance of DispatcherShape class.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">DispatcherShape instance to be written.</param>
		/// <param name="writer">Destination writer.</param>
		/// <param name="rootElementSettings">Settings for the root element.</param>
		public override void Write(SerializationContext serializationContext, ModelElement element, System.Xml.XmlWriter writer, RootElementSettings rootElementSettings)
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

			// Write custom namespace prefixes if any
			if ((rootElementSettings != null) && (!String.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace)))
			{
				// The namespace and the domain model prefixes are declared only when root settings
				// supply a target namespace, meaning this shape is the document root.
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(this.XmlTagName);
			}

			// Write version?
			if ((rootElementSettings != null) && (rootElementSettings.Version != null))
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

			// Write Id attribute
			writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));

			// Write attributes
			base.WritePropertiesAsAttributes(serializationContext, element, writer);

		    // Extensions are written only when root settings are given, that is, when this shape
		    // is written as a root element.
		    if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
                TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}
			if (!serializationContext.Result.Failed)
			{
				base.WriteElements(serializationContext, element, writer);
			}
			// The end tag is written even after a failure, so the output XML stays balanced.
			writer.WriteEndElement();
		}

		/// <summary>
		///  Used by the framework to find the identifier of a DispatcherShape based on the data in the Xml.
		/// </summary>
		/// <param name="directory">Serializer's directory.</param>
		/// <param name="element">Send this to find the qualified name for.</param>
		/// <returns>String describing the relative path from the root element to the referenced element. This is  almost the same as a moniker.</returns>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			DispatcherShape instance = element as DispatcherShape;
			Debug.Assert(instance != null, "Expecting an instance of DispatcherShape!");

			// Serialize Id as qualified name
			return instance.Id.ToString("D", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Determines if a type is interested in saving it's qualifier if it's referenced as a model.
		/// </summary>
		/// <param name="directory">The XmlSerializerDirectory.</param>
		/// <param name="element">The element. Not used.</param>
		/// <returns>String.Empty.</returns>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			// An empty qualifier means monikers to this shape carry no extra qualifier, and are
			// resolved by Id alone.
			return String.Empty;
		}
	}
}
