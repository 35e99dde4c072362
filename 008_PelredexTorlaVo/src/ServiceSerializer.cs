using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;
using System.Xml;

namespace Pelredex.TorlaVo
{
	//Core class - implements serialization functionality for the class "Service"
	public class ServiceSerializer : CustomComponentSerializer
	{
		#region Public constructors
		public ServiceSerializer()
		{
		}
		#endregion
	
		//Frees out references, used in conjunction with Initialize() - when XML serialization is done out of context of a partition
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Method is called through reflection")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1400:AccessModifierMustBeDeclared", Justification = "Using c# 3 syntax")]
		public override void Reset()
		{
			base.Reset();
			// Clearing the cached tag tables makes the next lookup rebuild them from the directory
			// in use then, rather than reuse tables built against an earlier one.
			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}
		#region XmlSchemaNames
		/// <summary>
		/// This maps the XML tag of each concrete derived class to its domain class. It is built on
		/// first use and cleared by Reset.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses;
		/// <summary>
		/// This maps the moniker tag of each derived class to its domain class. It is built and
		/// cleared like derivedClasses, but from MonikerTagName.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;
	
	
		/// <summary>
		/// The XML tag name used when the instance is in the context of its parent.
		/// </summary>
		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get { return "service"; }
		}

		/// <summary>
		/// The XML tag name used when the instance should be serialized as a moniker.
		/// </summary>
		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get { return "serviceMoniker"; }
		}
	
		/// <summary>
		/// The XML attribute name used when the instance should be serialized as a moniker.
		/// </summary>
		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get { return "name"; }
		}
		#endregion
	
	
		#region Deserialization
		/// <summary>
		/// Reads a Service.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">New instance being deserialized.</param>
		/// <param name="reader">XmlReader to read the data from.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Generated code.")]
		public override void Read(SerializationContext serializationContext, ModelElement element, System.Xml.XmlReader reader)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}
			Debug.Assert(element != null);
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			Debug.Assert(reader != null);
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
	
			//Read the information from the xml's attributes
			ReadPropertiesFromAttributes(serializationContext, element, reader);
			// If reading the attributes failed, the children are not read, but the skip below
			// still runs.
			if (!serializationContext.Result.Failed)
			{
				// An empty element has no children, so SkipToFirstChild is only called when there
				// is content to step into.
				if (!reader.IsEmptyElement)
				{
					//reads the elemental properties - properties serialized as sub-elements
					SerializationUtilities.SkipToFirstChild(reader);
					//reads any extensions to the DSL definition.
					TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);
	
					// Each pass lets the base read the child elements it knows. Anything left on
					// an element node is reported and skipped, so every pass moves the reader
					// forward and the loop cannot stall on an unknown child.
					while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
					{
						//read any nested elements
						//The generated implementation will handle navigation domain roles.
						base.ReadElements(serializationContext, element, reader);
						// This is reached only when the base returned while still on an element it
						// did not consume, which means the element is not part of the model.
						if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
						{
							//unhandled element
							ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
							//Skip it
							SerializationUtilities.Skip(reader);
						}
					}
				}
			}
			// The reader is always skipped past this element, even after a failure or an empty
			// element, so the caller resumes at the next sibling and never re-reads part of this
			// one.
			SerializationUtilities.Skip(reader);
		}
	
		/// <summary>
		/// Reads the attributes for the instance.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">New instance being deserialized.</param>
		/// <param name="reader">XmlReader to read the data from.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "Generated code.")]
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, System.Xml.XmlReader reader)
		{
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);
			Service instanceOfService = element as Service;
	
			Debug.Assert(instanceOfService != null, "Expecting an instance of Service");
			// Each attribute is read only while the context has not failed, so the first failure
			// stops the attributes after it.
			if (!serializationContext.Result.Failed)
			{
				// A null result means the attribute is absent, and the property keeps its current
				// value.
				string valueOfIsApiOnly = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, element, reader, "isApiOnly");
				if (valueOfIsApiOnly != null)
				{
					bool isApiOnlyValue;
					// A value that cannot be converted to bool is reported and ignored. Reading
					// continues with the other attributes.
					if (SerializationUtilities.TryGetValue<bool>(serializationContext, valueOfIsApiOnly, out isApiOnlyValue))
					{
						instanceOfService.IsApiOnly = isApiOnlyValue;
					}
					else
					{
						ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(serializationContext, reader, "isApiOnly", typeof(bool), valueOfIsApiOnly);
					}
				}
			}
			if (!serializationContext.Result.Failed)
			{
				string valueOfDescription = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, element, reader, "description");
				if (valueOfDescription != null)
				{
					string descriptionValue;
					if (SerializationUtilities.TryGetValue<string>(serializationContext, valueOfDescription, out descriptionValue))
					{
						instanceOfService.Description = descriptionValue;
					}
					else
					{
						ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(serializationContext, reader, "description", typeof(string), valueOfDescription);
					}
				}
			}
		}
	
	
		/// <summary>
		/// Recursively constructs an instance of the specified type, consuming the provided xml segment.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">Xml reader to read from.</param>
		/// <param name="partition">Partition to create the instance in.</param>
		/// <returns>Instance created; null if the instance cannot be created.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Generated code.")]
		public override ModelElement TryCreateInstance(SerializationContext serializationContext, System.Xml.XmlReader reader, Partition partition)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}
			Debug.Assert(reader != null);
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			Debug.Assert(partition != null);
			if (partition == null)
			{
				throw new ArgumentNullException("partition");
			}
	
			ModelElement element = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				string xmlTagName = reader.LocalName;
				// Tags must match exactly under the current culture. A tag that differs only in
				// case falls to the derived-class lookup.
				if (string.Compare(xmlTagName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
				{
					//relationship is directly implemented by this class; create the instance directly
					element = this.CreateInstance(serializationContext, reader, partition);
						
				}
				else
				{
					//relationship has or inherits a derived implementation; find the appropriate serializer
					if (derivedClasses == null)
					{
						// The table is built on the first tag that does not match this class and
						// reused for later elements until Reset.
						ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
					}
						
					Debug.Assert(derivedClasses != null);
					DomainClassInfo derivedClass = null;
					// A tag with no entry, or an entry mapped to null, leaves element null. The
					// caller then treats the node as unknown.
					if (derivedClasses.TryGetValue(xmlTagName, out derivedClass) && derivedClass != null)
					{
						ServiceSerializer specificSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as ServiceSerializer;
						Debug.Assert(specificSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						// The derived serializer's own CreateInstance is called, so the element is
						// created with the derived type.
						element = specificSerializer.CreateInstance(serializationContext, reader, partition);
					}
					//else no derived implementation found, fall through and process as unknown element
				}
			}
	
			// Null means either that no instance was attempted, because the context had failed,
			// the reader was at EOF or the node was not an element, or that the tag was not
			// recognised.
			return element;
		}
	
		/// <summary>
		/// Creates an instance with the specified XML reader, within the specified partition.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">Xml reader to read from.</param>
		/// <param name="partition">Partition to create the instance in.</param>
		/// <returns>Instance created.</returns>
		protected override ModelElement CreateInstance(SerializationContext serializationContext, System.Xml.XmlReader reader, Partition partition)
		{
			Guid id;
			string idstr = reader.GetAttribute("Id");
			try
			{
				// A missing or empty Id does not reject the element. A fresh Guid is assigned and
				// a message is logged, so every load of such a file gives the element a different
				// id.
				if (string.IsNullOrEmpty(idstr))
				{
					id = Guid.NewGuid();
					ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
				}
				else
				{
					// A malformed value throws FormatException or OverflowException, and both are
					// caught below. The element is then not created and null is returned after the
					// message.
					id = new Guid(idstr);
				}
				// The id is passed as a property assignment, so the element is created with this
				// id rather than a generated one.
				return new Service(partition,new PropertyAssignment(ElementFactory.IdPropertyAssignment, id));
			}
			catch (ArgumentNullException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idstr);
			}
			catch (FormatException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idstr);
			}
			catch (OverflowException)
			{
				ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idstr);
			}
			// Reached only through one of the catch blocks above.
			return null;
		}
	
	
		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClasses == null);
			// The comparer matches the culture-sensitive comparison used against this.XmlTagName.
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo baseClass = domainDataDirectory.GetDomainClass(Service.DomainClassId);
			Debug.Assert(baseClass != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> derivedClassesCollection = baseClass.AllDescendants;
			if(derivedClassesCollection != null)
			{
				foreach (DomainClassInfo derivedClass in derivedClassesCollection)
				{
					//skip abstract classes
					Type derivedClassBackingType = derivedClass.ImplementationClass;
					// Abstract classes are left out because no element can be created for them.
					if (!derivedClassBackingType.IsAbstract)
					{
						DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
						if (serializer != null)
						{
							string xmlTag = serializer.XmlTagName;
							if (!string.IsNullOrEmpty(xmlTag))
							{
								// Two derived classes with the same tag trip the assert in debug
								// builds. In release builds, Dictionary.Add throws
								// ArgumentException.
								Debug.Assert(!this.derivedClasses.ContainsKey(xmlTag));
								this.derivedClasses.Add(xmlTag, derivedClass);
							}
						}
					}
				}
			}
		}
		#endregion
	
		#region Custom Moniker Serialization
		/// <summary>Creates a moniker instance, consuming the provided xml segment.</summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">Xml reader to read from.</param>
		/// <param name="sourceRolePlayer">Source role player for the parent relationship.</param>
		/// <param name="relDomainClassId">Qualified name of the parent relationship domain class.</param>
		/// <param name="partition">Partition relative to which to resolve the moniker.</param>
		/// <returns>Instance of a moniker created; null if the instance cannot be created.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "5", Justification = "Generated code.")]
		public override Moniker TryCreateMonikerInstance(SerializationContext serializationContext, System.Xml.XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			#region verifications
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}
			Debug.Assert(reader != null);
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null)
			{
				throw new ArgumentNullException("sourceRolePlayer");
			}
			Debug.Assert(partition != null);
			if (partition == null)
			{
				throw new ArgumentNullException("partition");
			}
			#endregion
	
			Moniker moniker = null;
			if (!serializationContext.Result.Failed && !reader.EOF &&
				reader.NodeType == XmlNodeType.Element)
			{
				string xmlTagName = reader.LocalName;
				if (string.Compare(xmlTagName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
				{
					//relationship is directly implemented by this class; create the moniker directly
					moniker = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
	
				}
				else
				{
					//relationship has or inherits a derived implementation; find the appropriate serializer
					if (this.derivedClassMonikers == null)
					{
						this.ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
					}
	
					Debug.Assert(this.derivedClassMonikers != null);
					DomainClassInfo derivedClass = null;
					if (this.derivedClassMonikers.TryGetValue(xmlTagName, out derivedClass) && derivedClass != null)
					{
						ServiceSerializer specificSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as ServiceSerializer;
						Debug.Assert(specificSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
						moniker = specificSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
					}
					//else no derived implementation found, fall through and process as unknown element
				}
			}
	
			return moniker;
		}
	
		/// <summary>
		/// Creates a moniker instance with the specified XML reader, within the specified partition.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="reader">Xml reader to read from.</param>
		/// <param name="sourceRolePlayer">Source role player for the parent relationship.</param>
		/// <param name="relDomainClassId">Qualified name of the parent relationship domain class.</param>
		/// <param name="partition">Partition relative to which to resolve the moniker.</param>
		/// <returns>Moniker instance created.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "5", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Generated code.")]
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, System.Xml.XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			// The attribute is read in the context of the source role player, since the moniker
			// element belongs to the referring element.
			string monikerString = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, MonikerAttributeName);
			// A missing or empty name is reported and yields no moniker, so the reference is
			// dropped.
			if (string.IsNullOrEmpty(monikerString))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, MonikerAttributeName);
				return null;
			}
			DomainRelationshipXmlSerializer relationshipSerializer = serializationContext.Directory.GetSerializer(relDomainClassId) as DomainRelationshipXmlSerializer;
			Debug.Assert(relationshipSerializer != null, "Cannot find serializer for DomainRelationship with Id " + relDomainClassId + "!");
			// The relationship serializer builds the moniker from the name string. The moniker
			// records the name rather than the element it refers to.
			Moniker moniker = relationshipSerializer.MonikerizeReference(serializationContext, sourceRolePlayer, Service.DomainClassId, monikerString, partition.Store);
			// The file location, line and column are stored so that a moniker that later fails to
			// resolve can be reported at its source position.
			moniker.Location = serializationContext.Location;
			// Line information exists only when the reader implements IXmlLineInfo. Otherwise Line
			// and Column keep their defaults.
			IXmlLineInfo xmlLineInfo = reader as IXmlLineInfo;
			if (xmlLineInfo != null)
			{
				moniker.Line = xmlLineInfo.LineNumber;
				moniker.Column = xmlLineInfo.LinePosition;
			}
			return moniker;
		}
	
		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClassMonikers == null);
			// Keys are moniker tags, not element tags, so this table is separate from
			// derivedClasses.
			this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo baseClass = domainDataDirectory.GetDomainClass(Service.DomainClassId);
			Debug.Assert(baseClass != null, "Cannot find DomainClassInfo for ModelRoot!");
			ReadOnlyCollection<DomainClassInfo> derivedClassesCollection = baseClass.AllDescendants;
			if(derivedClassesCollection != null)
			{
				foreach (DomainClassInfo derivedClass in derivedClassesCollection)
				{
					//skip abstract classes?
					//no need to test for that; if a class is abstract there will be no serializer associated and the monikerXmlTag will be null
					DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
					if (serializer != null)
					{
						string monikerXmlTag = serializer.MonikerTagName;
						if (!string.IsNullOrEmpty(monikerXmlTag))
						{
							Debug.Assert(!this.derivedClassMonikers.ContainsKey(monikerXmlTag));
							this.derivedClassMonikers.Add(monikerXmlTag, derivedClass);
						}
					}
				}
			}
		}
		///<summary>Writes the serialized moniker element.</summary>
		///<param name="serializationContext">Serialization context.</param>
		///<param name="element">Model element instance that the moniker refers to.</param>
		///<param name="writer">XmlWriter to write to.</param>
		///<param name="sourceRolePlayer">Parent relationship's source role player (or null for a DomainClass).</param>
		///<param name="relSerializer">Relationship serializer for the parent DomainRelationship.  Null if, and only if the owning class is a DomainClass.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "5", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "6", Justification = "Generated code.")]
		public override void WriteMoniker(SerializationContext serializationContext, ModelElement element, XmlWriter writer, ModelElement sourceRolePlayer, DomainRelationshipXmlSerializer relSerializer)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}
			Debug.Assert(element != null);
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			Debug.Assert(writer != null);
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			Debug.Assert(sourceRolePlayer != null);
			if (sourceRolePlayer == null)
			{
				throw new ArgumentNullException("sourceRolePlayer");
			}
			Debug.Assert(relSerializer != null);
			if (relSerializer == null)
			{
				throw new ArgumentNullException("relSerializer");
			}
	
			// The reference string is produced relative to the source role player, which is why
			// both the source role player and the relationship serializer are required here.
			string monikerstring = relSerializer.SerializeReference(serializationContext, sourceRolePlayer, element);
			Debug.Assert(!string.IsNullOrEmpty(monikerstring));
	
			// This writes <serviceMoniker name="..."/>, the element form that
			// TryCreateMonikerInstance reads back.
			writer.WriteStartElement(this.MonikerTagName);
			TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, monikerstring);
			writer.WriteEndElement();
		}
		#endregion
	
		#region Serialization
		/// <summary>Serializes the instance to the specified xml tag;
		/// this method is called in the context of its parent, when
		/// the parent's class does not override parent/child relationships.</summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">Model element instance to serialize.</param>
		/// <param name="writer">XmlWriter to write to.</param>
		/// <param name="rootElementSettings">If this instance is serialized as the
		/// the root element in a document, the rootElementSettings parameter will be
		/// non-null, and should be used in place of any defaults the serializer
		/// may choose for the root element (such as the schema reference information).</param>
		public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings)
		{
			Debug.Assert(serializationContext != null);
			if (serializationContext == null)
			{
				throw new ArgumentNullException("serializationContext");
			}
			Debug.Assert(element != null);
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			Debug.Assert(writer != null);
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
	
			// The namespace and the domain model namespace declarations are written only for a
			// root element that has a target namespace. Nested elements inherit the namespace.
			if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
			{
				writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
				SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
			}
			else
			{
				writer.WriteStartElement(XmlTagName);
			}
			
			if (rootElementSettings != null && rootElementSettings.Version != null) writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4)); 
			
	
			// The "D" format gives 32 hex digits in hyphenated groups, the form new Guid parses
			// when the Id is read back.
			writer.WriteAttributeString("Id", element.Id.ToString("D", System.Globalization.CultureInfo.CurrentCulture));
	
			// Attributes must be written before any child element, so this step comes before the
			// extensions and the elements.
			this.WritePropertiesAsAttributes(serializationContext, element, writer);
	
			// Extensions are written only for the root element, that is, when rootElementSettings
			// is given.
			if (rootElementSettings != null && !serializationContext.Result.Failed)
			{
				//writes any extensions to the DSL definition.
				TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
			}
			if (!serializationContext.Result.Failed)
			{
				//The generated implementation will handle embedded domain relationships and element properties
				base.WriteElements(serializationContext, element, writer);
			}
			writer.WriteEndElement();
		}
	
		/// <summary>
		/// Write all the properties from attributes that belong to the base class and all of its subclasses.
		/// </summary>
		/// <param name="serializationContext">Serialization context.</param>
		/// <param name="element">Model element instance to serialize.</param>
		/// <param name="writer">XmlWriter to write to.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Generated code.")]
		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WritePropertiesAsAttributes(serializationContext, element, writer);
			//IsApiOnly
			Service property1Owner = element as Service;
			Debug.Assert(property1Owner != null, "Expecting an instance of Service");
			if (!serializationContext.Result.Failed)
			{
				bool valueOfIsApiOnly = property1Owner.IsApiOnly;
				string stringValueOfIsApiOnly = SerializationUtilities.GetString<bool>(serializationContext, valueOfIsApiOnly);
				if (!serializationContext.Result.Failed)
				{
					// IsApiOnly is omitted when its string is "false", unless the context asks for
					// defaults to be written. On read, an absent attribute leaves the property at
					// its current value.
					if (serializationContext.WriteOptionalPropertiesWithDefaultValue || string.CompareOrdinal(stringValueOfIsApiOnly, "false") != 0)
					{
						TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "isApiOnly", stringValueOfIsApiOnly);
					}
				}
			}
			//Description
			if (!serializationContext.Result.Failed)
			{
				string valueOfDescription = property1Owner.Description;
	
				if (!serializationContext.Result.Failed)
				{
					// A null or empty description writes no attribute, so on read the property
					// keeps its current value.
					if (!string.IsNullOrEmpty(valueOfDescription)) TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "description", valueOfDescription);
				}
			}
		}
	
	
		#endregion
	
		#region QualifiedNames
		/// <summary>
		/// Calculates a fully qualified name for this instance. 
		/// </summary>
		/// <param name="directory">Serializer directory for DomainModel elements.</param>
		/// <param name="element">ModelElement to calculate the qualified name for.</param>
		/// <returns>Qualified element name. Returns an unique name for the element within the containing model space. Should return null in the case when the unqualified name is enough for the element to be uniquely identified.</returns> 
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Generated code.")]
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			Debug.Assert(element != null);
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
	
			Service instanceOfService = element as Service;
			Debug.Assert(instanceOfService != null, "Expecting an instance of Service!");
			string unqualifiedName = instanceOfService.Name;
			string prefixName = null;
			// The name is built from the chain of embedding elements. Each container's serializer
			// supplies the prefix for its own position.
			ModelElement containingElement = DomainClassInfo.FindEmbeddingElement(instanceOfService);
			if (containingElement != null)
			{
				DomainClassXmlSerializer containingElementSerializer = directory.GetSerializer(containingElement.GetDomainClass().Id);
				Debug.Assert(containingElementSerializer != null, "Cannot find serializer for " + containingElement.GetDomainClass().Name + "!");
				prefixName = containingElementSerializer.CalculateQualifiedName(directory, containingElement);
			}
	
			// With no container, or a container that gives no prefix, the name becomes rooted. For
			// example, a service named svc becomes "/svc".
			if (string.IsNullOrEmpty(prefixName))
			{
				return string.Format(System.Globalization.CultureInfo.CurrentCulture, "/{0}", unqualifiedName);
			}
			// A prefix that is already fully qualified, such as "/root/pkg", is joined directly to
			// give "/root/pkg/svc".
			if (SimpleMonikerResolver.IsFullyQualified(prefixName))
			{
				return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}/{1}", prefixName, unqualifiedName);
			}
			// A prefix that is not qualified, such as "pkg", gets a leading slash to give
			// "/pkg/svc".
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "/{0}/{1}", prefixName, unqualifiedName);
		}
	
		/// <summary>
		/// Gets the qualifier part from the moniker string
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Generated code.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Generated code.")]
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			Debug.Assert(element != null);
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
	
			Service instanceOfService = element as Service;
			Debug.Assert(instanceOfService != null, "Expecting an instance of Service!");
			// The qualifier comes from the outermost container. Each level delegates upward to its
			// own container.
			ModelElement containingElement = DomainClassInfo.FindEmbeddingElement(instanceOfService);
			if (containingElement != null)
			{
				DomainClassXmlSerializer serializer = directory.GetSerializer(containingElement.GetDomainClass().Id);
				Debug.Assert(serializer != null, "Cannot find serializer for "+ containingElement.GetDomainClass().Name +"!");
				return serializer.GetMonikerQualifier(directory, containingElement);
			}
			// An element with no embedding container has an empty qualifier.
			return string.Empty;
		}
	
		#endregion
	}
}
