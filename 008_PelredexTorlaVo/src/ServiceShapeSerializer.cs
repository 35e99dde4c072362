/*
 * Reads and writes ServiceShape diagram elements as XML for the Visual Studio Modeling
 * serialization framework. On load, TryCreateInstance matches the element tag and creates the
 * shape with its Guid Id, then Read fills its attributes, extensions and child elements.
 * References to a shape are read as monikers by TryCreateMonikerInstance. Tags that belong to
 * descendant classes are handed to those classes' serializers through two lookup tables. Each
 * table is built on first need and dropped by Reset. On save, Write emits the element with its Id,
 * properties and children, and WriteMoniker emits a reference keyed by the same Guid text that
 * CalculateQualifiedName returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;
using Microsoft.VisualStudio.Modeling.Design;

namespace Pelredex.TorlaVo
{
    #region ServiceShapeSerializer class

    /// <summary>
    /// Serializer ServiceShapeSerializer for DomainClass ServiceShape.
    /// </summary>
    public class ServiceShapeSerializer : ComponentShapeSerializer
    {
        #region Member variables...

        #region Serialization-related variable(s)...

        /// <summary>
        /// Lookup table of all derived DomainClasses by derived element name.
        /// </summary>
        Dictionary<string, DomainClassInfo> derivedClasses;

        /// <summary>
        /// Lookup table of all derived DomainClasses by derived moniker name.
        /// </summary>
        Dictionary<string, DomainClassInfo> derivedClassMonikers;

        #endregion Serialization-related variable(s)...

        #endregion Member variables...

        #region Constructor and Reset methods...

        /// <summary>
        /// ServiceShapeSerializer Constructor.
        /// </summary>
        public ServiceShapeSerializer()
        {
            // Don't do anything.
        }

        /// <summary>
        /// Undo changes made to this serializer so that it
        /// can be reused.
        /// </summary>
        public override void Reset()
        {
            // The base state is reset first. Then the two lazily built tables of descendant
            // classes are cleared, so the next TryCreateInstance or TryCreateMonikerInstance
            // rebuilds them from the context and directory it is given and not from those of an
            // earlier run.
            base.Reset();

            this.derivedClasses = null;
            this.derivedClassMonikers = null;
        }
        #endregion Constructor and Reset methods...

        #region Serialization/Deserialization methods...

        /// <summary>
        /// Gets XmlTagName
        /// </summary>
        public override string XmlTagName
        {
            // The attribute makes the debugger step over this trivial getter.
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Write emits this tag and TryCreateInstance compares against it with a
                // case-sensitive culture comparison. Changing it means files saved with the old
                // tag are no longer recognised as this class.
                return "serviceShape";
            }
        }

        /// <summary>
        /// Gets MonikerTagName
        /// </summary>
        public override string MonikerTagName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // This tag is written by WriteMoniker and matched by TryCreateMonikerInstance. It
                // is also the key under which this class appears in a base serializer's moniker
                // lookup table.
                return "serviceShapeMoniker";
            }
        }

        /// <summary>
        /// Gets MonikerAttributeName
        /// </summary>
        public override string MonikerAttributeName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // The attribute that holds the referenced shape's Guid, both when writing a
                // moniker and when reading one back.
                return "Id";
            }
        }

        /// <summary>
        /// Class-specific deserialization steps for 'ServiceShapeSerializer'.
        /// </summary>
        public override void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
        {
            // Each argument is asserted so that debug builds stop at the caller, and the explicit
            // throw still rejects null in release builds where Debug.Assert is compiled out.
            Debug.Assert(serializationContext != null);
            if (serializationContext == null) throw new ArgumentNullException("serializationContext");
            Debug.Assert(element != null);
            if (element == null) throw new ArgumentNullException("element");
            Debug.Assert(reader != null);
            if (reader == null) throw new ArgumentNullException("reader");
            // Attributes must be read while the reader still sits on the start element, because
            // SkipToFirstChild moves it away from the node that carries them.
            base.ReadPropertiesFromAttributes(serializationContext, element, reader);

            // If attribute reading failed, the children are left unread, but the final Skip below
            // still runs so the reader does not stay inside this element.
            if (!serializationContext.Result.Failed)
            {
                // A self-closing element such as <serviceShape Id="..."/> has no children and no
                // end tag, so there is nothing to loop over.
                if (!reader.IsEmptyElement)
                {
                    // Skip past all of the elements so
                    // we can just deal with the children
                    SerializationUtilities.SkipToFirstChild(reader);

                    // Extension data is consumed before the class-specific child elements, and the
                    // loop below starts from wherever this leaves the reader.
                    TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

                    // The loop stops on failure, at end of input, or when the reader reaches a
                    // non-element node such as this element's end tag.
                    while (!serializationContext.Result.Failed && !reader.EOF && (reader.NodeType == XmlNodeType.Element))
                    {
                        // Read class-specific Elements (relationships and embeddings) if any.
                        base.ReadElements(serializationContext, element, reader);

                        // ReadElements consumes only the children it recognises. An element still
                        // under the reader is unknown, so it is reported and skipped, and the loop
                        // then tries again from the next sibling.
                        if (!serializationContext.Result.Failed && !reader.EOF && (reader.NodeType == XmlNodeType.Element))
                        {
                            ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
                            SerializationUtilities.Skip(reader);
                        }
                    } // while (!serializationContext.Result.Failed && !reader.EOF && (reader.NodeType == XmlNodeType.Element))
                } // if (!reader.IsEmptyElement)
            }
			// This runs on every path, including failure, so the caller always resumes after this
			// shape's XML.
			SerializationUtilities.Skip(reader);
        }

        /// <summary>
        /// Class-specific deserialization steps for 'ServiceShapeSerializer'.
        /// </summary>
        public override ModelElement TryCreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
        {
            Debug.Assert(serializationContext != null);
            if (serializationContext == null) throw new ArgumentNullException("serializationContext");
            Debug.Assert(reader != null);
            if (reader == null) throw new ArgumentNullException("reader");
            Debug.Assert(partition != null);
            if (partition == null) throw new ArgumentNullException("partition");

            ModelElement element = null;
            // A null return means this reader position does not hold a ServiceShape or one of its
            // descendants. The caller can then offer the element to another serializer.
            if (!serializationContext.Result.Failed && !reader.EOF && (reader.NodeType == XmlNodeType.Element))
            {
                string elementName = reader.LocalName;
                // The comparison is case-sensitive under the current culture. For example,
                // "serviceShape" matches while "ServiceShape" falls through to the descendant
                // lookup.
                if (String.Compare(elementName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
                {
                    element = this.CreateInstance(serializationContext, reader, partition);
                }
                else
                {
                    // The table is built once per serializer instance, on the first tag that is
                    // not this class's own. It is rebuilt only after Reset clears it.
                    if (this.derivedClasses == null)
                        this.ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
                    Debug.Assert(this.derivedClasses != null);

                    // Try to find corresponding DomainClass.
                    DomainClassInfo classInfo = null;
                    // An unknown tag finds no entry, so element stays null and nothing is created.
                    if (this.derivedClasses.TryGetValue(elementName, out classInfo) && (classInfo != null))
                    {
                        // The descendant's own serializer creates the instance, so the created
                        // element has the descendant's type and not ServiceShape.
                        ServiceShapeSerializer serializer = serializationContext.Directory.GetSerializer(classInfo.Id) as ServiceShapeSerializer;
                        Debug.Assert(serializer != null, "Cannot find serializer for " + classInfo.Name + "!");
                        element = serializer.CreateInstance(serializationContext, reader, partition);
                    }
                }
            }
            // The returned element has only its Id set at this point. Its properties and children
            // are filled by a later call to Read.
            return element;
        }

        /// <summary>
        /// Creates ServiceShape instance.
        /// </summary>
        protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
        {
            // Find and read the required Id attribute...
            string idValue = reader.GetAttribute("Id");
            Guid id;
            try
            {
                // Both a missing attribute and an empty one take this branch, so the shape is
                // still created, under a fresh Guid.
                if (String.IsNullOrEmpty(idValue))
                {
                    // Ids are required, but if one doesn't exist we'll let this go through
                    // but report an error and correct it by generating a new Guid.
                    id = Guid.NewGuid();
                    // Only an error message is recorded here. Creation goes on, and a reference
                    // elsewhere that named the old, absent Id will not find this shape.
                    ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
                }
                else
                {
                    // The Guid constructor accepts its standard text formats, for example
                    // "3F2504E0-4F89-11D3-9A0C-0305E82C3301" with or without braces. Text such as
                    // "abc" throws FormatException and is handled below.
                    id = new Guid(idValue);
                }
                // The Id is given as a property assignment at construction, so the element exists
                // under the file's Guid from the start. Monikers written as that Guid text can
                // then resolve to it.
                ModelElement element = new ServiceShape(partition, new PropertyAssignment(ElementFactory.IdPropertyAssignment, id));

                return element;
            }
			catch(ArgumentNullException)
			{
				// Each parse failure is reported as an invalid Guid value for "Id", and null is
				// returned, so no shape is created for this XML element.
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
        /// Constructs a lookup table containing all the classes that derive from the
        /// class being serialized.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="domainDataDirectory">Domain data directory.</param>
        private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
        {
            // The caller builds this table only while it is null, so it is filled exactly once per
            // Reset.
            Debug.Assert(this.derivedClasses == null);

            // The culture-sensitive, case-sensitive comparer matches the comparison
            // TryCreateInstance uses for the class's own tag.
            this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

            DomainClassInfo myClassInfo = domainDataDirectory.GetDomainClass(ServiceShape.DomainClassId);
            Debug.Assert(myClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");

            // AllDescendants covers every level of subclass, so a tag from a grandchild class is
            // also dispatched directly.
            ReadOnlyCollection<DomainClassInfo> derivedClassInfoCollection = myClassInfo.AllDescendants;
            if (derivedClassInfoCollection != null)
            {
                foreach (DomainClassInfo derivedClassInfo in derivedClassInfoCollection)
                {
                    Type derivedImplementationClass = derivedClassInfo.ImplementationClass;
                    // Abstract descendants are left out, because no element of those types can be
                    // created from XML.
                    if (!derivedImplementationClass.IsAbstract)
                    {
                        DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClassInfo.Id);
                        // Descendants without a registered serializer, or whose serializer has no
                        // tag, are left out, and their tags stay unrecognised.
                        if (derivedSerializer != null)
                        {
                            string elementTagName = derivedSerializer.XmlTagName;
                            if (!string.IsNullOrEmpty(elementTagName))
                            {
                                // Two descendants with the same tag trip the assert in debug
                                // builds. In release, Dictionary.Add throws ArgumentException for
                                // the duplicate key.
                                Debug.Assert(!this.derivedClasses.ContainsKey(elementTagName));
                                this.derivedClasses.Add(elementTagName, derivedClassInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Class-specific deserialization steps for 'ServiceShapeSerializer'.
        /// </summary>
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

            Moniker moniker = null;
            // A null result means the reader is not on a moniker for this class or any of its
            // descendants.
            if (!serializationContext.Result.Failed && !reader.EOF && (reader.NodeType == XmlNodeType.Element))
            {
                string elementName = reader.LocalName;
                // The moniker tag is matched as in TryCreateInstance. Here a match leads to a
                // Moniker being built and no element being created.
                if (String.Compare(elementName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
                {
                    moniker = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
                }
                else
                {
                    // This is built on first need and kept until Reset, like the element table.
                    if (this.derivedClassMonikers == null)
                        this.ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
                    Debug.Assert(this.derivedClassMonikers != null);

                    // Try to find corresponding DomainClass.
                    DomainClassInfo classInfo = null;
                    if (this.derivedClassMonikers.TryGetValue(elementName, out classInfo) && (classInfo != null))
                    {
                        // The descendant's serializer builds the moniker, so the key carries that
                        // descendant's domain class Id.
                        ServiceShapeSerializer serializer = serializationContext.Directory.GetSerializer(classInfo.Id) as ServiceShapeSerializer;
                        Debug.Assert(serializer != null, "Cannot find serializer for " + classInfo.Name + "!");
                        moniker = serializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
                    }
                }
            }
            return moniker;
        }

        /// <summary>
        /// Creates ServiceShape Moniker Instance.
        /// </summary>
        protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
        {
            // The attribute is read through the helper and not straight from the reader, so the
            // helper can take part for the given source role player.
            string idValue = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, this.MonikerAttributeName);

            // A reference without an Id cannot be resolved, so it is reported and dropped, unlike
            // a missing element Id, which is regenerated.
            if (String.IsNullOrEmpty(idValue))
            {
                ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, this.MonikerAttributeName);
                return null;
            }

            try
            {
                Guid id = new Guid(idValue);
                // The parsed Guid is written back in "D" form, so differing spellings agree. For
                // example, "{3F2504E0-4F89-11D3-9A0C-0305E82C3301}" becomes
                // "3f2504e0-4f89-11d3-9a0c-0305e82c3301", the same text CalculateQualifiedName
                // produces for that Id.
                idValue = id.ToString("D", CultureInfo.CurrentCulture);
                // The key joins the normalised Id with the relationship's domain class and
                // ServiceShape's domain class, so the target is looked up as a ServiceShape within
                // this store.
                Moniker moniker = new Moniker(new MonikerKey(idValue, relDomainClassId, ServiceShape.DomainClassId, partition.Store), partition.Store);
                // Location, line and column are recorded so a moniker that fails to resolve can be
                // reported against its place in the file.
                moniker.Location = serializationContext.Location;
                // Only readers that implement IXmlLineInfo supply positions. With other readers,
                // Line and Column keep their defaults.
                IXmlLineInfo lineInfo = reader as IXmlLineInfo;
                if (lineInfo != null)
                {
                    // Set line info so we can get back to it later.
                    moniker.Line = lineInfo.LineNumber;
                    moniker.Column = lineInfo.LinePosition;
                }
                return moniker;
            }
            catch (FormatException)
            {
                // A malformed Guid is reported as an invalid moniker attribute value, and no
                // moniker is returned.
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(Guid), idValue);
                return null;
            }
            catch (OverflowException)
            {
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, this.MonikerAttributeName, typeof(Guid), idValue);
                return null;
            }
        }

        /// <summary>
        /// Constructs a lookup table containing all the monikers for domain classes that derive from the
        /// class being serialized.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="domainDataDirectory">Domain data directory.</param>
        private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
        {
            Debug.Assert(this.derivedClassMonikers == null);

            this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

            DomainClassInfo myClassInfo = domainDataDirectory.GetDomainClass(ServiceShape.DomainClassId);
            Debug.Assert(myClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");

            // The same descendant set is walked as for the element table.
            ReadOnlyCollection<DomainClassInfo> derivedClassInfoCollection = myClassInfo.AllDescendants;
            if (derivedClassInfoCollection != null)
            {
                // Unlike the element table, abstract descendants are not filtered out here. Any
                // descendant whose serializer has a moniker tag is added.
                foreach (DomainClassInfo derivedClassInfo in derivedClassInfoCollection)
                {
                    DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClassInfo.Id);
                    if (derivedSerializer != null)
                    {
                        string monikerTagName = derivedSerializer.MonikerTagName;
                        if (!string.IsNullOrEmpty(monikerTagName))
                        {
                            // Duplicate moniker tags assert in debug builds, and Add throws
                            // ArgumentException in release.
                            Debug.Assert(!this.derivedClassMonikers.ContainsKey(monikerTagName));
                            this.derivedClassMonikers.Add(monikerTagName, derivedClassInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the supplied relSerializer failed to write a moniker.
        /// Makes best effort to make RelSerializer write a moniker.
        /// Write the marker as:
        /// &lt;serviceShapeMoniker Id=""&gt;
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">ModelElement instance.</param>
        /// <param name="writer">Xml Writer.</param>
        /// <param name="sourceRolePlayer">Source role player.</param>
        /// <param name="relSerializer">Related relationship domain xml serializer.</param>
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

            // The qualified name is the element's Guid in "D" form, the same text
            // CreateMonikerInstance produces when it reads the reference back.
            string qualifiedName = this.CalculateQualifiedName(serializationContext.Directory, element);
            Debug.Assert(!string.IsNullOrEmpty(qualifiedName));

            // With no content written, this produces a self-closing element such as
            // <serviceShapeMoniker Id="3f2504e0-..."/>.
            writer.WriteStartElement(this.MonikerTagName);
            // The attribute is written through the helper, which pairs with the helper read in
            // CreateMonikerInstance.
            TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, this.MonikerAttributeName, qualifiedName);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Serialize ServiceShape.
        /// </summary>
        /// <param name="serializationContext">serializationContext instance.</param>
        /// <param name="element">ModelElement instance to serialize.</param>
        /// <param name="writer">Xml Writer.</param>
        /// <param name="rootElementSettings">Root element settings.
        /// If supplied, indicates that the element is the root element being serialized.</param>
        public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings)
        {
            Debug.Assert(serializationContext != null);
            if (serializationContext == null) throw new ArgumentNullException("serializationContext");
            Debug.Assert(element != null);
            if (element == null) throw new ArgumentNullException("element");
            Debug.Assert(writer != null);
            if (writer == null) throw new ArgumentNullException("writer");

            // Only a root element declares the target namespace and the domain model namespaces.
            // Nested shapes are written in the namespace already in scope.
            if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
            {
                writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
                SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
            }
            else
            {
                writer.WriteStartElement(this.XmlTagName);
            }

            // Version.ToString(4) needs all four version components to be defined, for example
            // 1.0.0.0. Otherwise it throws ArgumentException.
            if (rootElementSettings != null && rootElementSettings.Version != null)
                writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4));

            // The Id is written in "D" form, and CreateInstance parses it back so the element
            // keeps the same Guid when the file is reloaded.
            writer.WriteAttributeString("Id", element.Id.ToString("D", CultureInfo.CurrentCulture));
            base.WritePropertiesAsAttributes(serializationContext, element, writer);

            // Extensions are written only for a root element, and not after a failure earlier in
            // the write.
            if (rootElementSettings != null && !serializationContext.Result.Failed)
            {
                TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
            }

            // Child elements are skipped once the result has failed. The end element below is
            // still written, so the XML stays balanced.
            if (!serializationContext.Result.Failed)
            {
                base.WriteElements(serializationContext, element, writer);
            }

            // Now close the Root Element
            writer.WriteEndElement();
        }

        /// <summary>
        /// Determine the qualified name (usually a Guid) uniquely identifying this ModelElement.
        /// </summary>
        public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
        {
            Debug.Assert(directory != null);
            if (directory == null) throw new ArgumentNullException("directory");
            Debug.Assert(element != null);
            if (element == null) throw new ArgumentNullException("element");

            // A non-ServiceShape element trips the assert in debug builds, and in release the Id
            // access that follows fails.
            ServiceShape modelElement = element as ServiceShape;
            Debug.Assert(modelElement != null, "Expecting an instance of ServiceShape!");

            // "D" gives lowercase hex in hyphenated groups without braces, and the provider
            // argument has no effect on Guid formatting.
            return modelElement.Id.ToString("D", CultureInfo.CurrentCulture);
        }

        /// <summary>
        ///  Get the path qualifier for the element.
        /// </summary>
        public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
        {
            Debug.Assert(directory != null);
            if (directory == null) throw new ArgumentNullException("directory");
            Debug.Assert(element != null);
            if (element == null) throw new ArgumentNullException("element");

            // The Guid alone identifies the shape, so no path qualifier is added to its monikers.
            return string.Empty;
        }
        #endregion Serialization/Deserialization methods...

    } // ServiceShapeSerializer class

	#endregion ServiceShapeSerializer class	
} // Pelredex.TorlaVo
