/*
 * Loads and saves Generalization links between components as XML in a Visual Studio modeling
 * store. To read a link, TryCreateInstance or TryCreateDerivedInstance picks the serializer for
 * the tag, and CreateInstance builds the link with both ends still open. Read then fills
 * attributes and extensions, and reads the subclass moniker through ReadTargetRolePlayer; Write
 * emits the same parts in the same order. References to a link are monikers keyed by its D-form
 * Id, while references from a superclass to its subclass are shortened by SerializeReference and
 * widened again by MonikerizeReference using the superclass's qualifier. Two tag lookup tables,
 * built on first need and cleared by Reset, are the only state.
 */
namespace Pelredex.TorlaVo
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.Xml;

	using Microsoft.VisualStudio.Modeling;

	/// <summary>
	/// Serializer for the relationship Generalization. A superclass writes its subclasses in short
	/// form, as monikers (see CustomComponentSerializer); this serializer reads and writes the full
	/// form "generalization" element and qualifies the subclass monikers.
	/// </summary>
	public class GeneralizationSerializer : DomainRelationshipXmlSerializer
	{
		/// <summary>
		/// Maps the element tag of each concrete descendant of Generalization to its class; filled
		/// by InternalTryCreateInstance on the first tag it does not own.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses = null;
		/// <summary>
		/// Maps the moniker tag of each descendant, abstract ones included, to its class; filled by
		/// TryCreateMonikerInstance on the first moniker tag it does not own.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers = null;

		public GeneralizationSerializer()
		{
		}

		/// <summary>
		/// Clears the lookup tables so the next lookup rebuilds them from the serializer directory
		/// then in use.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			derivedClasses = null;
			derivedClassMonikers = null;
		}

		#region Serialization methods

		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get { return "generalization"; }
		}

		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get { return "generalizationMoniker"; }
		}

		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get { return "Id"; }
		}

		/// <summary>
		/// Reads the element under the reader into a link created by CreateInstance; the order of
		/// reads matches the order Write produces.
		/// </summary>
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

			ReadPropertiesFromAttributes(serializationContext, element, reader);
			// After a failed attribute read nothing else is read, but the element is still skipped
			// at the end.
			if (!serializationContext.Result.Failed)
			{
				if (!reader.IsEmptyElement)
				{
					SerializationUtilities.SkipToFirstChild(reader);
					// Extensions first, then the subclass moniker, then any nested elements.
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);
					ReadTargetRolePlayer(serializationContext, element, reader);
					// Whatever follows the subclass moniker goes to ReadElements; a child it
					// leaves unread is reported and skipped, and the loop moves on to the next
					// sibling.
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
					// An empty element cannot hold the subclass moniker.
					ComponentsSerializationBehaviorSerializationMessages.DanglingRelationship(serializationContext, reader, "Generalization");
				}
			}
			// Moves past this element on every path, so the caller resumes at the next sibling.
			SerializationUtilities.Skip(reader);
		}

		/// <summary>
		/// Reads the moniker of the subclass; elements before it are reported and skipped.
		/// </summary>
		protected virtual void ReadTargetRolePlayer(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			Moniker monikerRolePlayer = null;
			// The subclass moniker is parsed by the serializer registered for CustomComponent,
			// with the superclass as the source role player.
			DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(CustomComponent.DomainClassId);
			Debug.Assert(serializer != null, "Cannot find serializer for CustomComponent!");
			while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				// A null result means this element is not a recognized moniker; it is reported and
				// skipped and the next sibling is tried.
				monikerRolePlayer = serializer.TryCreateMonikerInstance(serializationContext, reader, ((Generalization)element).Superclass, Generalization.DomainClassId, element.Partition);
				if (monikerRolePlayer != null)
				{
					// Only a moniker is stored on the Subclass role; no subclass element is looked
					// up here.
					DomainRoleInfo.SetRolePlayerMoniker(element as ElementLink, Generalization.SubclassDomainRoleId, monikerRolePlayer);
					// Skips the moniker element and stops at the first one found; a second moniker
					// would reach the loop in Read as an ordinary child.
					SerializationUtilities.Skip(reader);
					break;
				}
				ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
				SerializationUtilities.Skip(reader);
			}
			// Running out of elements, or a failure, before any moniker is found leaves the link
			// without a subclass, and this is reported as dangling.
			if (monikerRolePlayer == null)
			{
				ComponentsSerializationBehaviorSerializationMessages.DanglingRelationship(serializationContext, reader, "Generalization");
			}
		}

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
			// false: the plain generalization tag is accepted as well as descendant tags.
			return InternalTryCreateInstance(serializationContext, reader, partition, false);
		}

		/// <summary>
		/// Creates a link only for a descendant's tag; a plain generalization tag gives null here.
		/// </summary>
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
		/// Shared body of the two public entry points. With derivedTypesOnly false, this class's
		/// own tag builds a Generalization; otherwise tags are looked up among concrete
		/// descendants. An unknown tag, a non-element node or a recorded failure gives null.
		/// </summary>
		private ModelElement InternalTryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition, bool derivedTypesOnly)
		{
			ModelElement element = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string tagName = reader.LocalName;
				if (!derivedTypesOnly && string.Compare(tagName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					element = CreateInstance(serializationContext, reader, partition);
				}
				else
				{
					if (derivedClasses == null)
						derivedClasses = ConstructLookupTable(serializationContext, partition.DomainDataDirectory, false);
					DomainClassInfo implementationClass = null;
					if (this.derivedClasses.TryGetValue(tagName, out implementationClass) && implementationClass != null)
					{
						// The descendant's serializer runs its own CreateInstance, so the
						// descendant's overrides decide the Id handling and the class built.
						GeneralizationSerializer serializer = serializationContext.Directory.GetSerializer(implementationClass.Id) as GeneralizationSerializer;
						Debug.Assert(serializer != null, "Cannot find serializer for " + implementationClass.Name + "!");
						element = serializer.CreateInstance(serializationContext, reader, partition);
					}
				}
			}
			return element;
		}

		/// <summary>
		/// Creates the link with both role players left to be set: the superclass by the reading
		/// component, the subclass by its moniker.
		/// </summary>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			string elementId = reader.GetAttribute("Id");
			Guid id;
			try
			{
				// A missing Id gets a fresh Guid and a MissingId message instead of failing the
				// read.
				if (string.IsNullOrEmpty(elementId))
				{
					id = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					// A value the Guid constructor rejects throws FormatException, which is
					// reported below as an invalid Id, and null is returned.
					id = new Guid(elementId);
				}
				// Placeholder role assignments let the link exist in the partition before either
				// component is known; only the Id is set as a property here.
				return new Generalization(partition,
					new RoleAssignment[]
					{
						RoleAssignment.CreatePlaceholderRoleAssignment(Generalization.SuperclassDomainRoleId),
						RoleAssignment.CreatePlaceholderRoleAssignment(Generalization.SubclassDomainRoleId),
					},
					new PropertyAssignment[] { new PropertyAssignment(ElementFactory.IdPropertyAssignment, id) });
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
		/// Maps the element (or moniker) tags of Generalization's descendants to their classes;
		/// only concrete classes are kept for element tags.
		/// </summary>
		private static Dictionary<string, DomainClassInfo> ConstructLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory, bool monikers)
		{
			Dictionary<string, DomainClassInfo> table = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo rootDomainInfo = domainDataDirectory.GetDomainClass(Generalization.DomainClassId);
			Debug.Assert(rootDomainInfo != null, "Cannot find DomainClassInfo for Generalization!");
			foreach (DomainClassInfo domainClassInfo in rootDomainInfo.AllDescendants)
			{
				// Abstract classes are kept only in the moniker table: an element tag leads to
				// CreateInstance, which cannot build them.
				if (!monikers && domainClassInfo.ImplementationClass.IsAbstract)
					continue;
				DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(domainClassInfo.Id);
				string tagName = serializer == null ? null : (monikers ? serializer.MonikerTagName : serializer.XmlTagName);
				if (!string.IsNullOrEmpty(tagName))
				{
					// A tag shared by two descendants trips this assert in debug builds, and Add
					// throws on it in every build.
					Debug.Assert(!table.ContainsKey(tagName));
					table.Add(tagName, domainClassInfo);
				}
			}
			return table;
		}

		/// <summary>
		/// Reads a reference to a link: this class's moniker tag is parsed here and a descendant's
		/// moniker tag by that descendant's serializer; anything else, or a recorded failure, gives
		/// null without a message.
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
						derivedClassMonikers = ConstructLookupTable(serializationContext, partition.DomainDataDirectory, true);
					DomainClassInfo implementationClass = null;
					if (this.derivedClassMonikers.TryGetValue(tagName, out implementationClass) && implementationClass != null)
					{
						GeneralizationSerializer serializer = serializationContext.Directory.GetSerializer(implementationClass.Id) as GeneralizationSerializer;
						Debug.Assert(serializer != null, "Cannot find serializer for " + implementationClass.Name + "!");
						moniker = serializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
				}
			}
			return moniker;
		}

		/// <summary>
		/// A moniker to a Generalization link by its Id in "D" form.
		/// </summary>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			// An absent Id is reported as a missing moniker rather than as an invalid value.
			string monikerValue = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);
			if (string.IsNullOrEmpty(monikerValue))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
				return null;
			}
			try
			{
				// Normalizing to D form makes a braced or unhyphenated Guid produce the same key
				// as the hyphenated Id that CalculateQualifiedName writes.
				monikerValue = new Guid(monikerValue).ToString("D", CultureInfo.CurrentCulture);
				// The key holds the normalized Id, the relationship being read, Generalization as
				// the target class, and the store.
				Moniker moniker = new Moniker(new MonikerKey(monikerValue, relDomainClassId, Generalization.DomainClassId, partition.Store), partition.Store);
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
		/// Writes a reference to this link as an empty generalizationMoniker element carrying its
		/// D-form Id, the value CreateMonikerInstance reads back.
		/// </summary>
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

			writer.WriteStartElement(this.MonikerTagName);
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, this.CalculateQualifiedName(serializationContext.Directory, element));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the full form: the link's Id and properties, then the subclass moniker.
		/// </summary>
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

			// A schema namespace, with the domain model namespaces, is declared only when root
			// settings name one.
			if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(this.XmlTagName);
			}
			// dslVersion uses all four version components, for example 1.0.0.0.
			if (rootElementSettings != null && rootElementSettings.Version != null)
				writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

			writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));
			this.WritePropertiesAsAttributes(serializationContext, element, writer);
			// Extensions need root settings and no recorded failure; the subclass moniker below is
			// written even after a failure.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}

			// The subclass moniker comes first, as Read expects it after the extensions.
			Generalization generalization = element as Generalization;
			Debug.Assert(generalization != null, "Expecting an instance of Generalization!");
			// The subclass moniker is written by the serializer of the subclass's actual domain
			// class, so a derived component writes its own moniker tag. The superclass is passed
			// as the source role player and this serializer as the relationship serializer.
			ModelElement targetRolePlayer = generalization.Subclass;
			DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(targetRolePlayer.GetDomainClass().Id);
			Debug.Assert(serializer != null, "Cannot find serializer for " + targetRolePlayer.GetDomainClass().Name + "!");
			serializer.WriteMoniker(serializationContext, targetRolePlayer, writer, generalization.Superclass, this);

			// Child elements are skipped once a failure is recorded, but the end tag is still
			// written, so the element is closed.
			if (!serializationContext.Result.Failed)
			{
				this.WriteElements(serializationContext, element, writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// A link's qualified name is its Id in D form, the same text Write puts in the Id
		/// attribute.
		/// </summary>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");
			return element.Id.ToString("D", CultureInfo.CurrentCulture);
		}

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
		/// A moniker to the subclass named by monikerString: a fully qualified name as it is, a
		/// local one under the superclass's qualifier.
		/// </summary>
		public override Moniker MonikerizeReference(SerializationContext serializationContext, ModelElement sourceElement, Guid domainClassId, string monikerString, Store store)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(sourceElement != null);
			if (sourceElement == null)
				throw new ArgumentNullException("sourceElement");
			Debug.Assert(sourceElement is CustomComponent, "Expecting an instance of CustomComponent!");
			// An empty string is rejected with the same exception as null.
			if (string.IsNullOrEmpty(monikerString))
				throw new ArgumentNullException("monikerString");
			Debug.Assert(store != null);
			if (store == null)
				throw new ArgumentNullException("store");

			// Only names that SimpleMonikerResolver does not consider fully qualified are
			// prefixed; others are used as written.
			if (!SimpleMonikerResolver.IsFullyQualified(monikerString))
			{
				DomainClassXmlSerializer sourceSerializer = serializationContext.Directory.GetSerializer(sourceElement.GetDomainClass().Id);
				Debug.Assert(sourceSerializer != null, "Cannot find serializer for " + sourceElement.GetDomainClass().Name + "!");
				// The qualifier comes from the serializer of the source component, the superclass,
				// so a local name is resolved relative to it.
				string qualifier = sourceSerializer.GetMonikerQualifier(serializationContext.Directory, sourceElement);
				// For example, qualifier Pkg and moniker string Leaf give Pkg/Leaf; an empty
				// qualifier gives /Leaf.
				monikerString = string.Format(CultureInfo.CurrentCulture, "{0}/{1}", qualifier, monikerString);
			}
			// The key takes Generalization as the relationship and domainClassId as the class of
			// the referenced element.
			return new Moniker(new MonikerKey(monikerString, Generalization.DomainClassId, domainClassId, store), store);
		}

		/// <summary>
		/// The subclass's qualified name, without the qualifier it shares with the superclass.
		/// </summary>
		public override string SerializeReference(SerializationContext serializationContext, ModelElement sourceElement, ModelElement targetElement)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
				throw new ArgumentNullException("serializationContext");
			Debug.Assert(sourceElement != null);
			if (sourceElement == null)
				throw new ArgumentNullException("sourceElement");
			Debug.Assert(targetElement != null);
			if (targetElement == null)
				throw new ArgumentNullException("targetElement");
			Debug.Assert(targetElement is CustomComponent, "Expecting an instance of CustomComponent!");

			DomainClassXmlSerializer targetSerializer = serializationContext.Directory.GetSerializer(targetElement.GetDomainClass().Id);
			Debug.Assert(targetSerializer != null, "Cannot find serializer for " + targetElement.GetDomainClass().Name + "!");
			// Starts from the target's full qualified name, which is returned unchanged unless the
			// checks below allow shortening.
			string qualifiedName = targetSerializer.CalculateQualifiedName(serializationContext.Directory, targetElement);
			string targetQualifier = targetSerializer.GetMonikerQualifier(serializationContext.Directory, targetElement);
			// Shortening needs a non-empty target qualifier equal to the source's, and a name that
			// begins with that qualifier followed by a slash.
			if (!string.IsNullOrEmpty(targetQualifier))
			{
				DomainClassXmlSerializer sourceSerializer = serializationContext.Directory.GetSerializer(sourceElement.GetDomainClass().Id);
				Debug.Assert(sourceSerializer != null, "Cannot find serializer for " + sourceElement.GetDomainClass().Name + "!");
				string sourceQualifier = sourceSerializer.GetMonikerQualifier(serializationContext.Directory, sourceElement);
				if (string.Compare(targetQualifier, sourceQualifier, StringComparison.CurrentCulture) == 0
					&& qualifiedName.StartsWith(targetQualifier + "/", StringComparison.CurrentCulture))
				{
					// For example, qualifier Pkg and name Pkg/Leaf give Leaf, which
					// MonikerizeReference turns back into Pkg/Leaf for the same superclass.
					string localName = qualifiedName.Substring(targetQualifier.Length + 1);
					// If the remainder would itself count as fully qualified, MonikerizeReference
					// would not prefix it again, so the full name is kept.
					if (!SimpleMonikerResolver.IsFullyQualified(localName))
						qualifiedName = localName;
				}
			}
			return qualifiedName;
		}

		#endregion
	}
}
