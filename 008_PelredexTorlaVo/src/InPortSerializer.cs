using System;
using System.Collections.Generic;
using System.Globalization;

namespace Pelredex.TorlaVo
{
    #region InPortSerializer

    /// <summary>
    /// Serializer for InPort elements and for the monikers that reference them. It keeps two
    /// tag-name lookup tables so that one serializer can read both its own tags and the tags of
    /// non-abstract derived classes, and it hands any derived tag to the serializer registered for
    /// that class.
    /// </summary>
    public class InPortSerializer : ComponentPortSerializer
    {
        /// <summary>
        /// The locally defined table of derived classes of InPort. This dictionary maps element tag names to DomainClassInfo instances.
        /// We cache this lookup table only after the first attempt to read an XML element with a tag name different than the default tag name
        /// for the element class whose serializer we are using for reading. In most cases this dictionary will not be constructed.
        /// If we need to construct this dictionary, it is important to perform the lookup based on tag name because the static method
        /// DomainClassMoniker.GetDerivedClasses that we normally call to find the derived classes is cached in the Dsl.dll so it does
        /// not reflect dynamic changes to the DomainModel schema. Performing the lookup based on tag names accommodates the VSDSLTools
        /// scenario when the user builds a DSL solution (TorlaVo domain model plus code), quits and restarts Visual Studio and will
        /// read a saved TorlaVo model where the TorlaVo domain model is still in the state of last build, not what is on disk.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Microsoft.VisualStudio.Modeling.DomainClassInfo> derivedClasses;

        /// <summary>
        /// The locally defined table of derived classes of InPort. This dictionary maps element moniker tag names to DomainClassInfo instances.
        /// We cache this lookup table only after the first attempt to read an XML element with a moniker tag name different than the default tag name
        /// for the element class whose serializer we are using for reading. In most cases this dictionary will not be constructed.
        /// If we need to construct this dictionary, it is important to perform the lookup based on tag name because the static method
        /// DomainClassMoniker.GetDerivedClasses that we normally call to find the derived classes is cached in the Dsl.dll so it does
        /// not reflect dynamic changes to the DomainModel schema. Performing the lookup based on tag names accommodates the VSDSLTools
        /// scenario when the user builds a DSL solution (TorlaVo domain model plus code), quits and restarts Visual Studio and will
        /// read a saved TorlaVo model where the TorlaVo domain model is still in the state of last build, not what is on disk.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Microsoft.VisualStudio.Modeling.DomainClassInfo> derivedClassMonikers;

        /// <summary>
        /// Reset any cache of any state stored in the serializer.
        /// </summary>
        public override void Reset()
        {
            // The base state is cleared first, then both lookup tables are dropped. This makes the
            // next read of a derived tag rebuild its table from the domain data directory in
            // effect at that point.
            base.Reset();
            // A null table is the signal that the table has not been built yet. TryCreateInstance
            // rebuilds it lazily on first use.
            this.derivedClasses = null;
            this.derivedClassMonikers = null;
        }

        /// <summary>
        /// Returns the tag name to use for the XML element representing an element of class InPort.
        /// </summary>
        public override string XmlTagName { [System.Diagnostics.DebuggerStepThrough] get { return "inPort"; } }

        /// <summary>
        /// Returns the tag name to use for the XML element representing a moniker for an element of class InPort.
        /// </summary>
        public override string MonikerTagName { [System.Diagnostics.DebuggerStepThrough] get { return "inPortMoniker"; } }

        /// <summary>
        /// Returns the name of the XML attribute holding a moniker for an element of class InPort.
        /// </summary>
        public override string MonikerAttributeName { [System.Diagnostics.DebuggerStepThrough] get { return "name"; } }

        /// <summary>
        /// Read an element from XML.
        ///
        /// If the reader is positioned on an empty XmlElement, ReadXml is expected to determine
        /// if default values are to be set. To skip past the element, once processed, ReadXml
        /// should call SerializationUtilities.Skip(reader) as used below or call reader.Read().
        /// <seealso cref="Microsoft.VisualStudio.Modeling.SerializationUtilities.Skip"/>
        /// </summary>
        /// <param name="serializationContext">SerializationContext</param>
        /// <param name="element">An instance of InPort that will be initialized or modified based on the serialized information.</param>
        /// <param name="reader">XmlReader to read information from.</param>
        public override void Read(Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, Microsoft.VisualStudio.Modeling.ModelElement element, System.Xml.XmlReader reader)
        {
            #region Assertions
            // Each argument gets a debug assertion and a runtime null check. Release builds still
            // fail fast with ArgumentNullException, even though Debug.Assert is compiled out
            // there.
            System.Diagnostics.Debug.Assert(serializationContext != null);
            if (serializationContext == null)
                throw new ArgumentNullException("serializationContext");

            System.Diagnostics.Debug.Assert(element != null);
            if (element == null)
                throw new ArgumentNullException("element");

            System.Diagnostics.Debug.Assert(reader != null);
            if (reader == null)
                throw new ArgumentNullException("reader");
            #endregion

            // Read properties from attributes
            ReadPropertiesFromAttributes(serializationContext, element, reader);

            // Once attribute reading has logged an error, child content is not parsed. Control
            // goes straight to the final Skip, so the reader still leaves the whole InPort element
            // behind it.
            if (!serializationContext.Result.Failed)
            {
                // Check whether the InPort element is empty element or not.
                if (!reader.IsEmptyElement)
                {
                    // Move to the first child XML element.
                    Microsoft.VisualStudio.Modeling.SerializationUtilities.SkipToFirstChild(reader);

                    // Read extensions
                    TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

                    // While no deserialization errors and still reading an Element from the reader, process XML elements.
                    while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        // Read child elements
                        ReadElements(serializationContext, element, reader);

                        // ReadElements returns while still on an element only if it did not
                        // recognise that element. That element is reported and skipped here, which
                        // stops the loop from spinning on the same node forever.
                        if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            // Log an error for unrecognized element
                            ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);

                            // Skip till we remove the unknown element
                            Microsoft.VisualStudio.Modeling.SerializationUtilities.Skip(reader);
                        }
                    }
                }
            }

            // Skip the region containing the InPort element.
            Microsoft.VisualStudio.Modeling.SerializationUtilities.Skip(reader);
        }

        /// <summary>
        /// Attempts to create an element of this element serializer’s type (e.g., <see cref="InPort"/>) or a
        /// derived bridging type from the specified reader.
        /// The serializer will check for an exact tag name match based on <see cref="XmlTagName"/>. If the tag is
        /// not an exact match, then the serializer will consult the XML bridging tables of the metamodel
        /// to be sure this is a case of bridging and find appropriate serializer for this bridging type.
        /// </summary>
        /// <param name="serializationContext">SerializationContext.</param>
        /// <param name="reader">XmlReader to read information from.</param>
        /// <param name="partition">In which <see cref="Microsoft.VisualStudio.Modeling.Partition"/> to create the instance.</param>
        /// <returns><see cref="Microsoft.VisualStudio.Modeling.ModelElement"/> created or <c>null</c> if serializer does not know how to
        /// create an instance based on information in the reader or serialization context already contains serialization
        /// errors.</returns>
        public override Microsoft.VisualStudio.Modeling.ModelElement TryCreateInstance(Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, System.Xml.XmlReader reader, Microsoft.VisualStudio.Modeling.Partition partition)
        {
            #region Assertions
            // The tag is inspected only when no earlier error was logged and the reader sits on an
            // element start. In every other case null is returned and nothing is consumed.
            System.Diagnostics.Debug.Assert(serializationContext != null);
            if (serializationContext == null)
                throw new ArgumentNullException("serializationContext");

            System.Diagnostics.Debug.Assert(reader != null);
            if (reader == null)
                throw new ArgumentNullException("reader");

            System.Diagnostics.Debug.Assert(partition != null);
            if (partition == null)
                throw new ArgumentNullException("partition");
            #endregion

            // This stays null when the tag matches neither InPort nor any derived class. A null
            // return tells the caller that this serializer does not handle the element.
            Microsoft.VisualStudio.Modeling.ModelElement createdElement = null;

            if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                // Matching uses the local name only, so a namespace prefix on the tag does not
                // affect dispatch.
                string tagName = reader.LocalName;
                // An exact match on "inPort" creates a plain InPort. Any other tag can only be a
                // derived class, so it falls through to the lookup table.
                if (String.Compare(tagName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
                {
                    createdElement = CreateInstance(serializationContext, reader, partition);
                }
                else
                {
                    // The table is built only the first time a non-default tag is seen, so files
                    // that hold only "inPort" never pay for building it.
                    if (this.derivedClasses == null)
                        ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);

                    System.Diagnostics.Debug.Assert(this.derivedClasses != null);
                    Microsoft.VisualStudio.Modeling.DomainClassInfo domainClassInfo = null;
                    // The null check on domainClassInfo guards against a table entry that holds no
                    // class info. A tag that is not in the table leaves createdElement null, and
                    // no error is logged here.
                    if (this.derivedClasses.TryGetValue(tagName, out domainClassInfo) && domainClassInfo != null)
                    {
                        // Found the derived class, now find the serializer
                        InPortSerializer childSerializer = serializationContext.Directory.GetSerializer(domainClassInfo.Id) as InPortSerializer;
                        // The derived class's serializer must itself be an InPortSerializer. If it
                        // is not, the cast yields null, and the next line throws
                        // NullReferenceException in release builds.
                        System.Diagnostics.Debug.Assert(childSerializer != null, "Cannot find serializer for " + domainClassInfo.Name + "!");
                        // The derived serializer's CreateInstance is called, not this one's. This
                        // makes the instance created have the derived type rather than InPort.
                        createdElement = childSerializer.CreateInstance(serializationContext, reader, partition);
                    }
                }
            }

            return createdElement;
        }

        /// <summary>
        /// Initial creation of the InPort element. CreateInstance specifies the Guid for the element created.
        /// ReadXml will be called to read the bulk of the element attributes and elements
        ///
        /// During creation of the instance, if information required to create the element
        /// is not available then CreateInstance is expected to log appropriate errors.
        /// </summary>
        /// <param name="serializationContext">SerializationContext.</param>
        /// <param name="reader">XmlReader providing information.</param>
        /// <param name="partition">The <see cref="Microsoft.VisualStudio.Modeling.Partition"/> to create the instance.</param>
        /// <returns>An instance of <see cref="InPort"/>.</returns>
        protected override Microsoft.VisualStudio.Modeling.ModelElement CreateInstance(Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, System.Xml.XmlReader reader, Microsoft.VisualStudio.Modeling.Partition partition)
        {
            // The raw attribute is captured before the try block so the error handlers can report
            // the exact text that failed to parse.
            string idAttribute = reader.GetAttribute("Id");

            try
            {
                Guid id;
                if (string.IsNullOrEmpty(idAttribute))
                {
                    // A missing or empty Id does not stop the load. A fresh Guid is generated and
                    // reported through MissingId, so the element is still created, but its
                    // identity will differ from any earlier load of the same file.
                    id = Guid.NewGuid();

                    // InPort is missing an expected Id attribute.
                    ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
                }
                else
                {
                    // The Guid constructor accepts the standard text formats, for example "D" form
                    // with 32 hex digits and four hyphens. Malformed text throws FormatException,
                    // which is caught below.
                    id = new Guid(idAttribute);
                }

                // The Id is passed as a property assignment at construction, so the element is
                // created with this identity rather than being given one later.
                return new InPort(partition, new Microsoft.VisualStudio.Modeling.PropertyAssignment(Microsoft.VisualStudio.Modeling.ElementFactory.IdPropertyAssignment, id));
            }
            catch (ArgumentNullException)
            {
                // The three catch blocks log the same InvalidPropertyValue message for the Id
                // attribute. In each case the method falls through to return null and does not
                // rethrow.
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idAttribute);
            }
            catch (FormatException)
            {
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idAttribute);
            }
            catch (OverflowException)
            {
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id", typeof(Guid), idAttribute);
            }

            // Reached only after a parse failure has been logged. The caller receives null instead
            // of a half-initialised element.
            return null;
        }

        /// <summary>
        /// Constructs the lookup table of non-abstract derived classes per tagname.
        /// </summary>
        /// <param name="serializationContext">SerializationContext.</param>
        /// <param name="domainDataDirectory">DomainDataDirectory of the store this serializer belongs to.</param>
        private void ConstructDerivedClassesLookupTable(Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, Microsoft.VisualStudio.Modeling.DomainDataDirectory domainDataDirectory)
        {
            // This is expected to run only while the table is null. The caller checks for that, so
            // a second build never overwrites a table already in use.
            System.Diagnostics.Debug.Assert(this.derivedClasses == null);

            // The dictionary uses culture-sensitive comparison. Keys must therefore match tag
            // names under the same comparer that TryCreateInstance uses with String.Compare.
            this.derivedClasses = new Dictionary<string, Microsoft.VisualStudio.Modeling.DomainClassInfo>(StringComparer.CurrentCulture);
            Microsoft.VisualStudio.Modeling.DomainClassInfo thisClassInfo = domainDataDirectory.GetDomainClass(InPort.DomainClassId);
            // The assertion text names ModelRoot, but the lookup is for InPort.DomainClassId.
            System.Diagnostics.Debug.Assert(thisClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");

            System.Collections.ObjectModel.ReadOnlyCollection<Microsoft.VisualStudio.Modeling.DomainClassInfo> allDescendants = thisClassInfo.AllDescendants;
            if (allDescendants != null)
            {
                foreach(Microsoft.VisualStudio.Modeling.DomainClassInfo derivedClassInfo in allDescendants)
                {
                    // Abstract descendants are left out of the table because no instance of an
                    // abstract type can be created from a tag.
                    Type type = derivedClassInfo.ImplementationClass;
                    if (!type.IsAbstract)
                    {
                        // Get the serializer for this type
                        Microsoft.VisualStudio.Modeling.DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClassInfo.Id);
                        // Descendants with no registered serializer, or with an empty tag name,
                        // are skipped silently. Their tags then stay unrecognised, and
                        // TryCreateInstance returns null for them.
                        if (derivedSerializer != null)
                        {
                            string derivedTagName = derivedSerializer.XmlTagName;
                            if (!string.IsNullOrEmpty(derivedTagName))
                            {
                                // Two derived classes sharing a tag name would make Dictionary.Add
                                // throw ArgumentException in release builds, where this assertion
                                // is compiled out.
                                System.Diagnostics.Debug.Assert(!this.derivedClasses.ContainsKey(derivedTagName));
                                this.derivedClasses.Add(derivedTagName, derivedClassInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attempts to create a moniker for an element of this element serializer’s type (e.g., <see cref="InPort"/>)
        /// or a derived bridging type from the specified reader.
        /// The serializer will check for an exact tag name match based on <see cref="MonikerTagName"/>. If the tag is
        /// not an exact match, then the serializer will consult the XML bridging tables of the metamodel
        /// to be sure this is a case of bridging and find appropriate serializer for this bridging type.
        /// </summary>
        /// <param name="serializationContext">SerializationContext.</param>
        /// <param name="reader">XmlReader to read information from.</param>
        /// <param name="sourceRolePlayer">The element playing the specified role in the relationship with the element to be referenced by the created moniker.</param>
        /// <param name="relDomainClassId">Reference id of the relationship from source role player to the element to be referenced by the created moniker.</param>
        /// <param name="partition">Reference partition/store to resolve the monikers.</param>
        /// <returns>Moniker instance or <c>null</c> if serializer does not know how to create a moniker based on information in the reader or serialization
        /// context already contains serialization errors.</returns>
        public override Microsoft.VisualStudio.Modeling.Moniker TryCreateMonikerInstance(Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, System.Xml.XmlReader reader, Microsoft.VisualStudio.Modeling.ModelElement sourceRolePlayer, Guid relDomainClassId, Microsoft.VisualStudio.Modeling.Partition partition)
        {
            #region Assertions
            System.Diagnostics.Debug.Assert(serializationContext != null);
            if (serializationContext == null)
                throw new ArgumentNullException("serializationContext");

            System.Diagnostics.Debug.Assert(reader != null);
            if (reader == null)
                throw new ArgumentNullException("reader");

            System.Diagnostics.Debug.Assert(sourceRolePlayer != null);
            if (sourceRolePlayer == null)
                throw new ArgumentNullException("sourceRolePlayer");

            System.Diagnostics.Debug.Assert(partition != null);
            if (partition == null)
                throw new ArgumentNullException("partition");
            #endregion

            Microsoft.VisualStudio.Modeling.Moniker createdMoniker = null;

            // The same guard applies as in TryCreateInstance. When an error was already logged, or
            // the reader is not on an element, null is returned and the reader is left untouched.
            if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                string tagName = reader.LocalName;
                // An exact match on "inPortMoniker" is read by this serializer. Other moniker tags
                // go to a derived class through the moniker lookup table.
                if (String.Compare(tagName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
                {
                    createdMoniker = CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
                }
                else
                {
                    // The moniker table is built separately from the element table and only on
                    // first use, because a file may hold derived monikers without holding derived
                    // elements, or the reverse.
                    if (this.derivedClassMonikers == null)
                        ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);

                    System.Diagnostics.Debug.Assert(this.derivedClassMonikers != null);
                    Microsoft.VisualStudio.Modeling.DomainClassInfo domainClassInfo = null;
                    // An unknown moniker tag yields null without logging here, leaving the choice
                    // of reaction to the caller.
                    if (this.derivedClassMonikers.TryGetValue(tagName, out domainClassInfo) && domainClassInfo != null)
                    {
                        // Found the derived class, now find the serializer
                        InPortSerializer childSerializer = serializationContext.Directory.GetSerializer(domainClassInfo.Id) as InPortSerializer;
                        System.Diagnostics.Debug.Assert(childSerializer != null, "Cannot find serializer for " + domainClassInfo.Name + "!");
                        createdMoniker = childSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
                    }
                }
            }

            return createdMoniker;
        }

        /// <summary>
        /// Initial creation of the InPort moniker. CreateMonikerInstance also deserializes the moniker contents (moniker qualifier and referenced element name).
        /// </summary>
        /// <param name="serializationContext">SerializationContext.</param>
        /// <param name="reader">XmlReader providing information.</param>
        /// <param name="sourceRolePlayer">The element playing the specified role in the relationship with the element to be referenced by the created moniker.</param>
        /// <param name="relDomainClassId">Reference id of the relationship from source role player to the element to be referenced by the created moniker.</param>
        /// <param name="partition">Reference partition/store to resolve the monikers.</param>
        /// <returns>An instance of <see cref="Microsoft.VisualStudio.Modeling.Moniker"/>.</returns>
        protected override Microsoft.VisualStudio.Modeling.Moniker CreateMonikerInstance(Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, System.Xml.XmlReader reader, Microsoft.VisualStudio.Modeling.ModelElement sourceRolePlayer, Guid relDomainClassId, Microsoft.VisualStudio.Modeling.Partition partition)
        {
            // The value of the "name" attribute is read through the helper rather than straight
            // from the reader.
            string monikerAttribute = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, MonikerAttributeName);
            // A null or empty name cannot identify a target. The problem is logged as
            // MissingMoniker and null is returned, so no relationship is built from this
            // reference.
            if (String.IsNullOrEmpty(monikerAttribute))
            {
                // InPort is missing an expected Moniker attribute.
                ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, MonikerAttributeName);

                return null;
            }

            // Find the serializer for the relationship to be able to create a moniker.
            Microsoft.VisualStudio.Modeling.DomainRelationshipXmlSerializer relSerializer = (serializationContext.Directory.GetSerializer(relDomainClassId)
                                                                                 as Microsoft.VisualStudio.Modeling.DomainRelationshipXmlSerializer);
            // The relationship id must map to a DomainRelationshipXmlSerializer. If it does not,
            // relSerializer is null and the next call throws in release builds.
            System.Diagnostics.Debug.Assert(relSerializer != null, "Cannot find serializer for DomainRelationship with Id " + relDomainClassId + "!");

            // The relationship serializer turns the name into a moniker for an InPort inside the
            // store. The reference is resolved later, once all elements have been loaded.
            Microsoft.VisualStudio.Modeling.Moniker moniker =
                relSerializer.MonikerizeReference(serializationContext, sourceRolePlayer, InPort.DomainClassId, monikerAttribute, partition.Store);
            // The file location, plus the line and column below, are stored on the moniker so that
            // a later failure to resolve it can point at the place in the source file.
            moniker.Location = serializationContext.Location;

            System.Xml.IXmlLineInfo lineInfo = reader as System.Xml.IXmlLineInfo;
            // Line information is available only when the reader implements IXmlLineInfo.
            // Otherwise Line and Column keep whatever values the moniker already had.
            if (lineInfo != null)
            {
                moniker.Line = lineInfo.LineNumber;
                moniker.Column = lineInfo.LinePosition;
            }

            return moniker;
        }

        /// <summary>
        /// Constructs the lookup table of derived classes per moniker tagname.
        /// </summary>
        /// <param name="serializationContext">SerializationContext.</param>
        /// <param name="domainDataDirectory">DomainDataDirectory of the store this serializer belongs to.</param>
        private void ConstructDerivedClassMonikersLookupTable(Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, Microsoft.VisualStudio.Modeling.DomainDataDirectory domainDataDirectory)
        {
            // Same precondition as the element table: build only while null.
            System.Diagnostics.Debug.Assert(this.derivedClassMonikers == null);

            this.derivedClassMonikers = new Dictionary<string, Microsoft.VisualStudio.Modeling.DomainClassInfo>(StringComparer.CurrentCulture);
            Microsoft.VisualStudio.Modeling.DomainClassInfo thisClassInfo = domainDataDirectory.GetDomainClass(InPort.DomainClassId);
            System.Diagnostics.Debug.Assert(thisClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");

            System.Collections.ObjectModel.ReadOnlyCollection<Microsoft.VisualStudio.Modeling.DomainClassInfo> allDescendants = thisClassInfo.AllDescendants;
            if (allDescendants != null)
            {
                // Unlike the element table, abstract descendants are not filtered out here. A
                // moniker refers to an existing element and creates none, so an abstract class's
                // tag can still be valid.
                foreach(Microsoft.VisualStudio.Modeling.DomainClassInfo derivedClassInfo in allDescendants)
                {
                    // Get the serializer for this type
                    Microsoft.VisualStudio.Modeling.DomainClassXmlSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClassInfo.Id);
                    if (derivedSerializer != null)
                    {
                        string derivedMonikerTagName = derivedSerializer.MonikerTagName;
                        if (!string.IsNullOrEmpty(derivedMonikerTagName))
                        {
                            // Duplicate moniker tag names would make Add throw in release builds.
                            System.Diagnostics.Debug.Assert(!this.derivedClassMonikers.ContainsKey(derivedMonikerTagName));
                            this.derivedClassMonikers.Add(derivedMonikerTagName, derivedClassInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write out a Moniker for a particular element.
        /// </summary>
        /// <param name="serializationContext">SerializationContext.</param>
        /// <param name="element">The element to be written to the XML file.</param>
        /// <param name="writer">XmlWriter to write information to.</param>
        /// <param name="sourceRolePlayer">The element playing the specified role in the relationship with the element to be referenced by the created moniker.</param>
        /// <param name="relSerializer">Reference relationship serializer. The element to be referenced by the created moniker is a role player of the relationship.</param>
        public override void WriteMoniker(Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, Microsoft.VisualStudio.Modeling.ModelElement element, System.Xml.XmlWriter writer, Microsoft.VisualStudio.Modeling.ModelElement sourceRolePlayer, Microsoft.VisualStudio.Modeling.DomainRelationshipXmlSerializer relSerializer)
        {
            #region Assertions
            System.Diagnostics.Debug.Assert(serializationContext != null);
            if (serializationContext == null)
                throw new ArgumentNullException("serializationContext");

            System.Diagnostics.Debug.Assert(element != null);
            if (element == null)
                throw new ArgumentNullException("element");

            System.Diagnostics.Debug.Assert(writer != null);
            if (writer == null)
                throw new ArgumentNullException("writer");

            System.Diagnostics.Debug.Assert(sourceRolePlayer != null);
            if (sourceRolePlayer == null)
                throw new ArgumentNullException("sourceRolePlayer");

            System.Diagnostics.Debug.Assert(relSerializer != null);
            if (relSerializer == null)
                throw new ArgumentNullException("relSerializer");
            #endregion

            // The relationship serializer decides the reference text, such as a qualified name.
            // The assertion expects it to be non-empty, so that the name attribute written next
            // can be read back.
            string monikerString = relSerializer.SerializeReference(serializationContext, sourceRolePlayer, element);
            System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(monikerString));

            // Writes an element of the form <inPortMoniker name="..."/>, which is the same tag and
            // attribute that TryCreateMonikerInstance and CreateMonikerInstance expect on the way
            // back in.
            writer.WriteStartElement(this.MonikerTagName);
            TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, MonikerAttributeName, monikerString);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Write out an element to XML. If rootElementSettings is non-null passed in by caller (serialization engine)
        /// the code writes out the root element as well as the domain model namespaces/schema location. If
        /// rootElementSettings is null then just write out the element directly. Overridable method.
        /// </summary>
        /// <param name="serializationContext">SerializationContext</param>
        /// <param name="element">The element to be written to the XML file.</param>
        /// <param name="writer">XmlWriter to write information to.</param>
        /// <param name="rootElementSettings">RootElementSettings passed from the parent (could be null).</param>
        public override void Write(Microsoft.VisualStudio.Modeling.SerializationContext serializationContext, Microsoft.VisualStudio.Modeling.ModelElement element, System.Xml.XmlWriter writer, Microsoft.VisualStudio.Modeling.RootElementSettings rootElementSettings)
        {
            #region Assertions
            System.Diagnostics.Debug.Assert(serializationContext != null);
            if (serializationContext == null)
                throw new ArgumentNullException("serializationContext");

            System.Diagnostics.Debug.Assert(element != null);
            if (element == null)
                throw new ArgumentNullException("element");

            System.Diagnostics.Debug.Assert(writer != null);
            if (writer == null)
                throw new ArgumentNullException("writer");
            #endregion

            // Write out the InPort element
            if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
            {
                // Only when InPort is written as the document root does it carry the target
                // namespace and the domain model namespace declarations. A nested InPort inherits
                // the namespace from its parent.
                writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);

                // Write out Qualifier declarations and schemaLocation
                Microsoft.VisualStudio.Modeling.SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
            }
            else
            {
                writer.WriteStartElement(this.XmlTagName);
            }

            // Write the dslVersion
            if (rootElementSettings != null && rootElementSettings.Version != null)
                writer.WriteAttributeString("dslVersion", rootElementSettings.Version.ToString(4)); /* major, minor, build, revision -> 4 values */

            // Write out the id of the element
            writer.WriteAttributeString("Id", element.Id.ToString("D", System.Globalization.CultureInfo.CurrentCulture));

            // Write properties as attributes
            WritePropertiesAsAttributes(serializationContext, element, writer);

            // Extensions are written only for a root element and only when no earlier error
            // occurred. Read, by contrast, reads extensions for any non-empty InPort.
            if (rootElementSettings != null && !serializationContext.Result.Failed)
            {
                // Write extensions
                TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
            }

            // Write out child elements if no errors were logged while writing properties.
            if (!serializationContext.Result.Failed)
            {
                // Children are written only when property writing logged no error. The end tag
                // below is still written, so the XML stays well-formed even after a failure.
                WriteElements(serializationContext, element, writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Create a qualified name for the domainModelContext in a type independent manner in the passed in string format, so that it can be
        /// serialized. This name then is resolved by monikerResolver using the qualifier information.
        /// </summary>
        /// <param name="directory">DomainXmlSerializerDirectory.</param>
        /// <param name="element">domainModelContext to get a qualified name on.</param>
        /// <returns>String representing a qualified name of domain model context.</returns>
        public override string CalculateQualifiedName(Microsoft.VisualStudio.Modeling.DomainXmlSerializerDirectory directory, Microsoft.VisualStudio.Modeling.ModelElement element)
        {
            #region Assertions
            System.Diagnostics.Debug.Assert(directory != null);
            if (directory == null)
                throw new ArgumentNullException("directory");

            System.Diagnostics.Debug.Assert(element != null);
            if (element == null)
                throw new ArgumentNullException("element");
            #endregion

            // The qualified name is composed from the qualifier of the embedding parent and the name. Examples:
            // without a qualifier: "/Name"
            // with a fully qualified qualifier: "Qualifier/Name"
            // otherwise: "/Qualifier/Name"
            InPort ip = element as InPort;
            System.Diagnostics.Debug.Assert(ip != null, "Expecting an instance of InPort!");
            string name = ip.Name;
            string qualifier = null;
            // The qualifier comes from calling the embedding parent's serializer recursively, so
            // every ancestor up the embedding chain adds its own part to the name.
            Microsoft.VisualStudio.Modeling.ModelElement embeddingParent = Microsoft.VisualStudio.Modeling.DomainClassInfo.FindEmbeddingElement(ip);
            if (embeddingParent != null)
            {
                Microsoft.VisualStudio.Modeling.DomainClassXmlSerializer serializer = directory.GetSerializer(embeddingParent.GetDomainClass().Id);
                System.Diagnostics.Debug.Assert(serializer != null, "Cannot find serializer for " + embeddingParent.GetDomainClass().Name + "!");
                qualifier = serializer.CalculateQualifiedName(directory, embeddingParent);
            }

            // A parent that is missing, or that returns null or empty, is treated the same way:
            // the name is returned with only a leading slash.
            if (string.IsNullOrEmpty(qualifier))
            {
                return string.Format(CultureInfo.CurrentCulture, "/{0}", name);
            }
            else
            {
                // A fully qualified qualifier already carries its own leading form, so only the
                // separator is added. Any other qualifier gets a leading slash as well, which
                // marks it as relative to the root.
                if (Microsoft.VisualStudio.Modeling.SimpleMonikerResolver.IsFullyQualified(qualifier))
                {
                    // The qualifier is already fully qualified; just add the separator.
                    return string.Format(CultureInfo.CurrentCulture, "{0}/{1}", qualifier, name);
                }
                else
                {
                    return string.Format(CultureInfo.CurrentCulture, "/{0}/{1}", qualifier, name);
                }
            }
        }

        /// <summary>
        /// Get the Monikerizable qualifier and name for an element.
        /// Moniker qualifiers are used to indicate the context to search for
        /// a moniker referenced element.
        /// </summary>
        /// <param name="directory">DomainXmlSerializerDirectory.</param>
        /// <param name="element">The element to retrieve the qualifier and name for.</param>
        /// <returns>The moniker qualifier identifying the context for resolving a moniker.</returns>
        public override string GetMonikerQualifier(Microsoft.VisualStudio.Modeling.DomainXmlSerializerDirectory directory, Microsoft.VisualStudio.Modeling.ModelElement element)
        {
            #region Assertions
            System.Diagnostics.Debug.Assert(directory != null);
            if (directory == null)
                throw new ArgumentNullException("directory");

            System.Diagnostics.Debug.Assert(element != null);
            if (element == null)
                throw new ArgumentNullException("element");
            #endregion

            // The qualifier is delegated to the embedding parent, walking up until an element with
            // no embedding parent is reached. At that point the result is the empty string.
            InPort ip = element as InPort;
            System.Diagnostics.Debug.Assert(ip != null, "Expecting an instance of InPort!");
            Microsoft.VisualStudio.Modeling.ModelElement embeddingParent = Microsoft.VisualStudio.Modeling.DomainClassInfo.FindEmbeddingElement(ip);
            if (embeddingParent != null)
            {
                Microsoft.VisualStudio.Modeling.DomainClassXmlSerializer serializer = directory.GetSerializer(embeddingParent.GetDomainClass().Id);
                System.Diagnostics.Debug.Assert(serializer != null, "Cannot find serializer for " + embeddingParent.GetDomainClass().Name + "!");
                return serializer.GetMonikerQualifier(directory, embeddingParent);
            }
            else
            {
                return string.Empty;
            }
        }
    }
    #endregion
}
