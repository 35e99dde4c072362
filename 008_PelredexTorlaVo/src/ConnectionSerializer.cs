namespace Pelredex.TorlaVo
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Xml;
	using System.Globalization;
	using Microsoft.VisualStudio.Modeling;

	/// <summary>
	/// ConnectionSerializer class.
	/// </summary>
	public class ConnectionSerializer : DomainRelationshipXmlSerializer
	{
		private Dictionary<string, DomainClassInfo> derivedClasses = null;
		private Dictionary<string, DomainClassInfo> derivedClassMonikers = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public ConnectionSerializer()
		{
		}

		/// <summary>
		/// Reset this object, so that it can be used for a different serialization.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			// Both tables depend on the domain data directory and the serializer directory that
			// were in use when they were built, so they are dropped here and rebuilt when next
			// needed.
			derivedClasses = null;
			derivedClassMonikers = null;
		}

		#region Serialization methods

		/// <summary>
		/// Gets the name of the XML tag corresponding to this Connection instance.
		/// </summary>
		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get
			{
				return "connection";
			}
		}

		/// <summary>
		/// Gets the name of the Moniker element.
		/// </summary>
		/// <value>The moniker element name.</value>
		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get
			{
				return "connectionMoniker";
			}
		}

		/// <summary>
		/// Gets the name of the attribute which identifies the moniker.
		/// </summary>
		/// <value>The moniker attribute name.</value>
		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get
			{
				return "Id";
			}
		}

		/// <summary>
		/// Read the data from the reader and apply it to the element.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="element">The element to apply data to.</param>
		/// <param name="reader">The reader to read from.</param>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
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

			// Attributes must be read before the reader moves into the children, because
			// SkipToFirstChild advances past the start tag and its attributes.
			ReadPropertiesFromAttributes(serializationContext, element, reader);
			if (!serializationContext.Result.Failed)
			{
				if (!reader.IsEmptyElement)
				{
					SerializationUtilities.SkipToFirstChild(reader);
					// Order matters here. Extensions come first, then the single target moniker,
					// and then any remaining nested elements. A different child order in the file
					// shows up as unexpected elements.
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);
					ReadTargetRolePlayer(serializationContext, element, reader);

					// ReadElements consumes the elements it recognizes. Anything still positioned
					// on an element afterwards is unknown, so it is reported and skipped, which
					// also keeps the loop from spinning on the same node.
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
					// An empty element such as <connection/> cannot hold a target moniker, so it
					// is always reported as dangling.
					ComponentsSerializationBehaviorSerializationMessages.DanglingRelationship(serializationContext, reader, "Connection");
				}
			}

			// This final skip moves the reader past the end of this element whatever path was
			// taken above, leaving it on the next sibling for the caller.
			SerializationUtilities.Skip(reader);
		}

		/// <summary>
		/// Read the target RolePlayer serialized data from the reader and apply it to the element.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="element">The element to apply data to.</param>
		/// <param name="reader">The reader to read from.</param>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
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

			Moniker monikerRolePlayer = null;
			DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(InPort.DomainClassId);
			Debug.Assert(serializer != null, "Cannot find serializer for InPort!");
			while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				// Each child element is offered to the InPort serializer as a moniker for the
				// target role. The first element it accepts ends the search, and every element
				// before it is reported as unexpected and skipped.
				monikerRolePlayer = serializer.TryCreateMonikerInstance(serializationContext, reader, ((Connection)element).Source, Connection.DomainClassId, element.Partition);
				if (monikerRolePlayer != null)
				{
					DomainRoleInfo.SetRolePlayerMoniker(element as ElementLink, Connection.TargetDomainRoleId, monikerRolePlayer);
					// The accepted moniker element is skipped here so that the reader is
					// positioned on the next sibling before ReadElements runs.
					SerializationUtilities.Skip(reader);
					break;
				}

				ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
				SerializationUtilities.Skip(reader);
			}

			// This covers three cases: the element had no children, none of them was a valid
			// InPort moniker, or a failure stopped the loop. In each case the link has no target
			// and is reported as dangling.
			if (monikerRolePlayer == null)
			{
				// Log a dangling relationship error.
				ComponentsSerializationBehaviorSerializationMessages.DanglingRelationship(serializationContext, reader, "Connection");
			}
		}

		/// <summary>
		/// Read the data from the reader and apply it to the element.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="element">The element to apply data to.</param>
		/// <param name="reader">The reader to read from.</param>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);
			Connection connection = element as Connection;
			Debug.Assert(connection != null, "Expecting an instance of Connection");

			if (!serializationContext.Result.Failed)
			{
				string sourceRoleNameAttribute = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, element, reader, "sourceRoleName");
				if (sourceRoleNameAttribute != null)
				{
					string sourceRoleName;
					if (SerializationUtilities.TryGetValue(serializationContext, sourceRoleNameAttribute, out sourceRoleName))
					{
						connection.SourceRoleName = sourceRoleName;
					}
					else
					{
						ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(serializationContext, reader, "sourceRoleName", typeof(string), sourceRoleNameAttribute);
					}
				}
			}

			if (!serializationContext.Result.Failed)
			{
				string targetRoleNameAttribute = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, element, reader, "targetRoleName");
				if (targetRoleNameAttribute != null)
				{
					string targetRoleName;
					if (SerializationUtilities.TryGetValue(serializationContext, targetRoleNameAttribute, out targetRoleName))
					{
						connection.TargetRoleName = targetRoleName;
					}
					else
					{
						ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(serializationContext, reader, "targetRoleName", typeof(string), targetRoleNameAttribute);
					}
				}
			}
		}

		/// <summary>
		/// Read sub-elements from the reader and apply the data to the element.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="element">The element to apply data to.</param>
		/// <param name="reader">The reader to read from.</param>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
		protected override void ReadElements(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			base.ReadElements(serializationContext, element, reader);
		}

		/// <summary>
		/// Attempts to create a new instance of this relationship.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="partition">The partition where the relationship or a derived relationship will be created.</param>
		/// <returns>Returns the Connection instance or an instance of a derived element.
		/// Returns null if either this instance cannot handle the element in the reader, or if a failure has occurred.
		/// Check the ErrorReportingService to see if a failure has occurred.</returns>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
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
		/// Attempts to create a new instance of this relationship or one if its subclasses.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="partition">The partition where the relationship or a derived relationship will be created.</param>
		/// <returns>Returns the Connection instance or an instance of a derived element.
		/// Returns null if either this instance cannot handle the element in the reader, or if a failure has occurred.
		/// Check the ErrorReportingService to see if a failure has occurred.</returns>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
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
		/// Attempts to create a new instance of this relationship or one if its subclasses.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="partition">The partition where the relationship or a derived relationship will be created.</param>
		/// <returns>Returns the Connection instance or an instance of a derived element.
		/// Returns null if either this instance cannot handle the element in the reader, or if a failure has occurred.
		/// Check the ErrorReportingService to see if a failure has occurred.</returns>
		private ModelElement InternalTryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition, bool derivedTypesOnly)
		{
			ModelElement element = null;

			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string tagName = reader.LocalName;
				// A tag equal to XmlTagName creates this class directly, unless only derived types
				// were requested. Any other tag is looked up in the table of concrete subclasses.
				if (!derivedTypesOnly && string.Compare(tagName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					element = CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					// The table is built lazily on first use and stays cached until Reset clears
					// it. Reset must be called before this serializer is used with a different
					// domain data directory.
					if (derivedClasses == null)
						ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
					Debug.Assert(this.derivedClasses != null);

					DomainClassInfo implementationClass = null;
					// A tag that is not in the table yields null, which means "not handled here"
					// rather than an error. No message is logged.
					if (this.derivedClasses.TryGetValue(tagName, out implementationClass) && implementationClass != null)
					{
						ConnectionSerializer serializer = serializationContext.Directory.GetSerializer(implementationClass.Id) as ConnectionSerializer;
						Debug.Assert(serializer != null, "Cannot find serializer for " + implementationClass.Name + "!");
						element = serializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}

			return element;
		}

		/// <summary>
		/// Creates an instance for serialization request.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="partition">The partition where the relationship or a derived relationship will be created.</param>
		/// <returns>Returns the Connection instance or an instance of a derived element.
		/// Returns null if either this instance cannot handle the element in the reader, or if a failure has occurred.
		/// Check the ErrorReportingService to see if a failure has occurred.</returns>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			// The Id attribute is read directly rather than through the serialization helper. A
			// missing or empty value gets a fresh Guid and a MissingId message, so the link still
			// loads but is not stable across saves until written back.
			string elementId = reader.GetAttribute("Id");

			Guid id;
			try
			{
				if (string.IsNullOrEmpty(elementId))
				{
					id = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					id = new Guid(elementId);
				}
				// Both role players are placeholders at this point. The source comes from the
				// enclosing element, and the target is attached later as a moniker by
				// ReadTargetRolePlayer, which resolves it after the whole file is read.
				return new Connection(partition,
					new RoleAssignment[]
					{
						RoleAssignment.CreatePlaceholderRoleAssignment(Connection.SourceDomainRoleId),
						RoleAssignment.CreatePlaceholderRoleAssignment(Connection.TargetDomainRoleId),
					},
					new PropertyAssignment[] { new PropertyAssignment(ElementFactory.IdPropertyAssignment, id) });
			}
			catch (ArgumentNullException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), elementId);
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), elementId);
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), elementId);
			}

			return null;
		}

		/// <summary>
		/// Construct lookup table for DomainClasses (we only need the derived ones since we will not instantiate the base class for polymorphic relationships
		/// Key:XmlTagName, Value:DomainClassInfo
		/// Xml DomainXmlClass serializerAttribute must be set.
		/// </summary>
		/// <param name="domainDataDirectory">The directory.</param>
		/// <param name="serializationContext">The serialization context.</param>
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(derivedClasses == null);

			derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			DomainClassInfo rootDomainInfo = domainDataDirectory.GetDomainClass(Connection.DomainClassId);
			Debug.Assert(rootDomainInfo != null, "Cannot find DomainClassInfo for ModelRoot!");

			// Do we have any descendents?
			System.Collections.ObjectModel.ReadOnlyCollection<DomainClassInfo> allDescendents = rootDomainInfo.AllDescendants;
			if (allDescendents != null)
			{
				Type implementationClass;
				DomainClassXmlSerializer serializer;
				string serializerXmlTagName;

				foreach (DomainClassInfo domainClassInfo in allDescendents)
				{
					implementationClass = domainClassInfo.ImplementationClass;
					// Abstract subclasses are left out because they cannot be instantiated.
					// Subclasses whose serializer reports no tag name are also left out.
					if (!implementationClass.IsAbstract)
					{
						// Only add instantiatable classes to the lookup table.
						serializer = serializationContext.Directory.GetSerializer(domainClassInfo.Id);
						if (serializer != null)
						{
							serializerXmlTagName = serializer.XmlTagName;
							if (!string.IsNullOrEmpty(serializerXmlTagName))
							{
								// Tag names must be unique among descendants. A duplicate passes
								// the assert only in release builds, and then Dictionary.Add
								// throws ArgumentException.
								Debug.Assert(!derivedClasses.ContainsKey(serializerXmlTagName));
								derivedClasses.Add(serializerXmlTagName, domainClassInfo);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Attempts to create a new moniker of this relationship.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="sourceRolePlayer">The role player at the source end of the serialized relationship.</param>
		/// <param name="relDomainClassId">The DomainClass id of the relationship that will be monikerized.</param>
		/// <param name="partition">The partition where the blank moniker will be created. This is typically the current partition,
		/// so that the reference can be correctly qualified.</param>
		/// <returns>Returns the Connection moniker or a derived type.
		/// Returns null if either this instance cannot handle the element in the reader, or if a failure has occurred.
		/// Check the ErrorReportingService to see if a failure has occurred.</returns>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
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
				string tagName = reader.LocalName;
				if (string.Compare(tagName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					moniker = CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
				else
				{
					if (derivedClassMonikers == null)
						ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					Debug.Assert(this.derivedClassMonikers != null);

					DomainClassInfo implementationClass = null;
					if (this.derivedClassMonikers.TryGetValue(tagName, out implementationClass) && implementationClass != null)
					{
						ConnectionSerializer serializer = serializationContext.Directory.GetSerializer(implementationClass.Id) as ConnectionSerializer;
						Debug.Assert(serializer != null, "Cannot find serializer for " + implementationClass.Name + "!");
						moniker = serializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}

			return moniker;
		}

		/// <summary>
		/// Creates an moniker for serialization request.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="sourceRolePlayer">The role player at the source end of the serialized relationship.</param>
		/// <param name="relDomainClassId">The DomainClass id of the relationship that will be created.</param>
		/// <param name="partition">The partition where the blank moniker will be created. This is typically the current partition,
		/// so that the reference can be correctly qualified.</param>
		/// <c>The moniker or null if a failure occurred or this instance does not handle the element.</c>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			string monikerValue = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);
			// A missing or empty Id attribute is reported with MissingMoniker and yields no
			// moniker. The reader is left where it is, so the caller must skip the element.
			if (string.IsNullOrEmpty(monikerValue))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				return null;
			}

			try
			{
				// Create a moniker and mark it as coming from the context node
				Guid guid = new Guid(monikerValue);
				// The value is normalized to the hyphenated "D" form so that braces or case do not
				// stop it from matching the Id written by Write. For example, "{ABC...}" becomes
				// "abc...-...".
				monikerValue = guid.ToString("D", CultureInfo.CurrentCulture);
				Moniker moniker = new Moniker(new MonikerKey(monikerValue, relDomainClassId, Connection.DomainClassId, partition.Store), partition.Store);
				// Location, Line and Column are recorded so that a later unresolved-moniker
				// message can point to the place in the file.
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
		/// Construct lookup table for DomainClasses (we only need the derived ones since we will not instantiate the base class for polymorphic relationships
		/// Key: XmlTagName, Value:DomainClassInfo
		/// Xml DomainXmlClass serializer Attribute must be set.
		/// </summary>
		/// <param name="domainDataDirectory">The directory.</param>
		/// <param name="serializationContext">The serialization context.</param>
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(derivedClassMonikers == null);

			derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

			DomainClassInfo rootDomainInfo = domainDataDirectory.GetDomainClass(Connection.DomainClassId);
			Debug.Assert(rootDomainInfo != null, "Cannot find DomainClassInfo for ModelRoot!");

			// Do we have any descendents?
			System.Collections.ObjectModel.ReadOnlyCollection<DomainClassInfo> allDescendents = rootDomainInfo.AllDescendants;
			if (allDescendents != null)
			{
				DomainClassXmlSerializer serializer;
				string serializerMonikerXmlTagName;

				foreach (DomainClassInfo domainClassInfo in allDescendents)
				{
					// Unlike the instance table, abstract subclasses are kept here, because a
					// moniker only names an element and never creates one.
					serializer = serializationContext.Directory.GetSerializer(domainClassInfo.Id);
					if (serializer != null)
					{
						serializerMonikerXmlTagName = serializer.MonikerTagName;
						if (!string.IsNullOrEmpty(serializerMonikerXmlTagName))
						{
							Debug.Assert(!derivedClassMonikers.ContainsKey(serializerMonikerXmlTagName));
							derivedClassMonikers.Add(serializerMonikerXmlTagName, domainClassInfo);
						}
					}
				}
			}
		}

		/// <summary>
		/// Write element as moniker.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while writing.</param>
		/// <param name="element">The element to write.</param>
		/// <param name="writer">The writer.</param>
		/// <param name="sourceRolePlayer">The role player at the source end of the serialized relationship.</param>
		/// <param name="relSerializer">The relationship serializer.</param>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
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

			// For this class the qualified name is simply the link's Id in "D" form, with no
			// qualifier. This matches how CreateMonikerInstance normalizes the Ids it reads.
			string elementMonikerString = this.CalculateQualifiedName(serializationContext.Directory, element);
			Debug.Assert(!string.IsNullOrEmpty(elementMonikerString));

			writer.WriteStartElement(this.MonikerTagName);

			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, elementMonikerString);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Write the xml serialization of the element to the writer. This includes subelements.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while writing.</param>
		/// <param name="element">The element to write.</param>
		/// <param name="writer">The writer to write to.</param>
		/// <param name="rootElementSettings">Additional settings that must be specified for
		/// elements serialized as a root element.</param>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
		public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, Microsoft.VisualStudio.Modeling.RootElementSettings rootElementSettings)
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

			// Write start element
			if (rootElementSettings != null
				&& !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				// The namespace and version declarations are only written when a root element has
				// a target namespace. Nested links get a plain start tag.
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);

				// Write the target schema's i and xsd namespaces and version declarations.
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				// Write start element, used when not in root mode.
				writer.WriteStartElement(this.XmlTagName);
			}

			if ((rootElementSettings != null) && (rootElementSettings.Version != null))
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

			// Write Id attribute (if the element handles Ids)
			writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));

			// Write all the data Properties as attributes
			// Note: this includes inherited and readonly properties.
			this.WritePropertiesAsAttributes(serializationContext, element, writer);

			// Write Extensions
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				// Extensions are written only in root mode. The reader, however, calls
				// ReadExtensions for every non-empty element.
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}

			// Write target role player
			Connection connection = element as Connection;
			Debug.Assert(connection != null, "Expecting an instance of Connection!");
			// The target must be set. A link without a target throws a NullReferenceException
			// here, after the start tag has already been written.
			ModelElement targetRolePlayer = connection.Target;
			DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(targetRolePlayer.GetDomainClass().Id);
			Debug.Assert(serializer != null, "Cannot find serializer for " + targetRolePlayer.GetDomainClass().Name + "!");
			// The target moniker is written before the nested elements, because Read expects it as
			// the first child after the extensions.
			serializer.WriteMoniker(serializationContext, targetRolePlayer, writer, connection.Source, this);

			// Write all elements 
			// (this includes everything (nested data) in the domain class/relationship except Ids, inherited properties,
			// and properties which are marked as readonly in the data direction,
			// and nested relationships or relationships where this element is an embedded live moniker)
			if (!serializationContext.Result.Failed)
			{
				this.WriteElements(serializationContext, element, writer);
			}

			// Write End Element
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the element's properties to the xml.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while writing.</param>
		/// <param name="element">The element to write.</param>
		/// <param name="writer">The writer to write to.</param>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WritePropertiesAsAttributes(serializationContext, element, writer);
			Connection connection = element as Connection;
			Debug.Assert(connection != null, "Expecting an instance of Connection");
			string propertyValueString;

			if (!serializationContext.Result.Failed)
			{
				propertyValueString = connection.SourceRoleName;
				if (!serializationContext.Result.Failed)
				{
					// A null name is never written. An empty name is written only when
					// WriteOptionalPropertiesWithDefaultValue is set, so on reload the property
					// stays at its default value.
					if (propertyValueString != null && (serializationContext.WriteOptionalPropertiesWithDefaultValue || string.CompareOrdinal(propertyValueString, string.Empty) != 0))
					{
						TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "sourceRoleName", propertyValueString);
					}
				}
			}

			if (!serializationContext.Result.Failed)
			{
				propertyValueString = connection.TargetRoleName;
				if (!serializationContext.Result.Failed)
				{
					if (propertyValueString != null && (serializationContext.WriteOptionalPropertiesWithDefaultValue || string.CompareOrdinal(propertyValueString, string.Empty) != 0))
					{
						TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "targetRoleName", propertyValueString);
					}
				}
			}

		}

		/// <summary>
		/// Writes sub-elements to the xml.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while writing.</param>
		/// <param name="element">The element to write.</param>
		/// <param name="writer">The writer to write to.</param>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
		protected override void WriteElements(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WriteElements(serializationContext, element, writer);
		}

		/// <summary>
		/// Determine the string that should be used when serializing a reference to this element. 
		/// This is either a fully-qualified name (if the element is not contained in this XmlFile,
		/// or a partially qualified name if the element is stored in this file.
		/// </summary>
		/// <param name="directory">Directory.</param>
		/// <param name="element">The element that this moniker refers to.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			Connection connection = element as Connection;
			Debug.Assert(connection != null, "Expecting an instance of Connection!");

			return connection.Id.ToString("D", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Provides a string that should be pre-pended to monikers created by this writer, identifying the lookup table
		/// to search for the elements.
		/// </summary>
		/// <param name="directory">The element's directory.</param>
		/// <param name="element">The element to serialize a reference to.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			// Relationships always return the empty string.
			return string.Empty;
		}

		/// <summary>
		/// Creates a moniker that refers to the element. The moniker is set to be a "reference" moniker.
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="sourceElement">Element containing the element reference.</param>
		/// <param name="domainClassId">The domain class for the referenced element.</param>
		/// <param name="monikerString">The string associated with the referenced element.</param>
		/// <param name="store">The destination store in which to create the moniker.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
		public override Moniker MonikerizeReference(SerializationContext serializationContext, ModelElement sourceElement, Guid domainClassId, string monikerString, Store store)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(sourceElement != null);
			if (sourceElement == null)
				throw new ArgumentNullException("sourceElement");
			Debug.Assert(sourceElement is OutPort, "Expecting an instance of OutPort!");
			Debug.Assert(!string.IsNullOrEmpty(monikerString));
			if (string.IsNullOrEmpty(monikerString))
				throw new ArgumentNullException("monikerString");
			Debug.Assert(store != null);
			if (store == null)
				throw new ArgumentNullException("store");

			MonikerKey monikerKey = null;

			// Before pre-pending, check to see if the moniker string is already
			// fully qualified. This is possible in the case where the moniker was
			// serialized as full, and since we cannot be sure of the current setting,
			// we must always check. Normally we could only assume that full 
			// moniker strings are serialized when the serializer.UsesFullForm property
			// has been set to true
			if (SimpleMonikerResolver.IsFullyQualified(monikerString))
			{
				// Generate the moniker from the full moniker string value
				monikerKey = new MonikerKey(monikerString, Connection.DomainClassId, domainClassId, store);
			}
			else
			{
				// Serialize the actual moniker string with a lookup qualifier 
				// string applicable to this source element
				DomainClassXmlSerializer sourceSerializer = serializationContext.Directory.GetSerializer(sourceElement.GetDomainClass().Id);
				Debug.Assert(sourceSerializer != null, "Cannot find serializer for " + sourceElement.GetDomainClass().Name + "!");

				// Get the lookup qualifier
				string qualifier = sourceSerializer.GetMonikerQualifier(serializationContext.Directory, sourceElement);

				// Pre-pend the qualifier with a "/" separator
				monikerKey = new MonikerKey(string.Format(CultureInfo.CurrentCulture, "{0}/{1}", qualifier, monikerString), Connection.DomainClassId, domainClassId, store);
			}

			return new Moniker(monikerKey, store);
		}

		/// <summary>
		/// Figures out what string to serialize to refer to a relationship's target role. First calls CalculateQualifiedName() to get
		/// the qualifier string for the target element. If the target role string is the same as the source type, then the qualifier
		/// string is stripped of the preceding source type portion. Otherwise, the whole qualifier string is returned. 
		/// </summary>
		/// <param name="serializationContext">The information and error reporting services used while reading.</param>
		/// <param name="sourceElement">Source element of the relationship.</param>
		/// <param name="targetElement">Target element of the relationship.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">On null parameters.</exception>
		public override string SerializeReference(SerializationContext serializationContext, ModelElement sourceElement, ModelElement targetElement)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(sourceElement != null);
			if (sourceElement == null)
				throw new ArgumentNullException("sourceElement");
			Debug.Assert(sourceElement is OutPort, "Expecting an instance of OutPort!");
			Debug.Assert(targetElement != null);
			if (targetElement == null)
				throw new ArgumentNullException("targetElement");
			Debug.Assert(targetElement is InPort, "Expecting an instance of InPort!");

			DomainClassXmlSerializer targetSerializer = serializationContext.Directory.GetSerializer(targetElement.GetDomainClass().Id);
			Debug.Assert(targetSerializer != null, "Cannot find serializer for " + targetElement.GetDomainClass().Name + "!");

			string qualifiedName = targetSerializer.CalculateQualifiedName(serializationContext.Directory, targetElement);
			string targetQualifier = targetSerializer.GetMonikerQualifier(serializationContext.Directory, targetElement);
			// An empty target qualifier means the qualified name is already the shortest form, so
			// it is returned unchanged.
			if (!String.IsNullOrEmpty(targetQualifier))
			{
				DomainClassXmlSerializer sourceSerializer = serializationContext.Directory.GetSerializer(sourceElement.GetDomainClass().Id);
				Debug.Assert(sourceSerializer != null, "Cannot find serializer for " + sourceElement.GetDomainClass().Name + "!");

				string sourceQualifier = sourceSerializer.GetMonikerQualifier(serializationContext.Directory, sourceElement);
				// When source and target share a qualifier, it is stripped together with the "/"
				// after it. For example, "Q/x" becomes "x". The local form is kept only if the
				// result does not itself look fully qualified.
				if (string.Compare(targetQualifier, sourceQualifier, StringComparison.CurrentCulture) == 0)
				{
					// Remove the qualifier (and the following "/") from the front of the qualified moniker string
					Debug.Assert(qualifiedName.StartsWith(targetQualifier + "/", StringComparison.CurrentCulture));
					// If qualifiedName does not start with the qualifier and "/", the assert is
					// compiled out in release builds and the Substring either cuts wrong
					// characters or throws.
					string localName = qualifiedName.Substring(targetQualifier.Length+1);
					if (!SimpleMonikerResolver.IsFullyQualified(localName))
						qualifiedName = localName;
				}
			}
			return qualifiedName;
		}

		/// <summary>
		/// On false, turns off serialization of element Id.
		/// </summary>
		/// <value><c>true</c> if [serializes id]; otherwise, <c>false</c>.</value>
		public override bool SerializesId
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether [uses full form].
		/// </summary>
		/// <value><c>true</c> if [uses full form]; otherwise, <c>false</c>.</value>
		public override bool UsesFullForm
		{
			get
			{
				return true;
			}
		}

		#endregion
	}
}
