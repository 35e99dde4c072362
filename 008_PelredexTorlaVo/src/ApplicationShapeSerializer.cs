namespace Pelredex.TorlaVo
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;
    using Microsoft.VisualStudio.Modeling;

    /// <summary>
    /// Serializer for the ApplicationShape class.
    /// </summary>
    public class ApplicationShapeSerializer : ComponentShapeSerializer
    {
        /// <summary>
        /// Maps element tag names of concrete descendant classes to their class info. It is built
        /// lazily by ConstructDerivedClassesLookupTable.
        /// </summary>
        private Dictionary<string, DomainClassInfo> derivedClasses;
        /// <summary>
        /// Maps moniker tag names of all descendant classes to their class info. It is built lazily
        /// by ConstructDerivedClassMonikersLookupTable.
        /// </summary>
        private Dictionary<string, DomainClassInfo> derivedClassMonikers;

        /// <summary>
        /// Constructs the ApplicationShape serializer.
        /// </summary>
        public ApplicationShapeSerializer()
            : base()
        {
        }

        /// <summary>
        /// Reset serializer.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Clearing both tables forces a rebuild on next use, so serializers registered since
            // the last build are picked up.
            this.derivedClasses = null;
            this.derivedClassMonikers = null;
        }

        /// <summary>
        /// XMLName for the current class, the value is element
        /// </summary>
        public override string XmlTagName
        {
            [DebuggerStepThrough]
            get
            {
                return "applicationShape";
            }
        }

        /// <summary>
        /// XMLName for Moniker, the value is element
        /// </summary>
        public override string MonikerTagName
        {
            [DebuggerStepThrough]
            get
            {
                return "applicationShapeMoniker";
            }
        }

        /// <summary>
        /// XMLName for Moniker, the value is element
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
        /// Read properties from attributes, subelements, or simple content.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">ModelElement to update.</param>
        /// <param name="reader">Xmlreader.</param>
        public override void Read(SerializationContext serializationContext,
                                  ModelElement element, XmlReader reader)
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

            // Attributes must be read while the reader is still on the start tag. Any move into
            // child nodes makes them unreachable, so this step comes first.
            base.ReadPropertiesFromAttributes(serializationContext, element, reader);
            
            // Read XML subelements.
            if (!serializationContext.Result.Failed)
            {
                // A self-closing element has no children. Calling SkipToFirstChild on it would
                // move the reader past this element and into content that belongs to the parent.
                if (!reader.IsEmptyElement)
                {
                    // Skip over the Semantic element node.
                    SerializationUtilities.SkipToFirstChild(reader);

                    // Read extensions.
                    TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);

                    // Read subelements.
                    while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
                    {
                        // these are the elements we are interested in. Deserialize the corresponding element if encountered.
                        base.ReadElements(serializationContext, element, reader);

                        // Process unexpected subnodes.
                        if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
                        {
                            // An unknown child is reported and then skipped. Without the skip,
                            // ReadElements would leave the reader on the same node and this loop
                            // would never end.
                            ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(serializationContext, reader);
                            SerializationUtilities.Skip(reader);
                            // The loop runs again only while the reader sits on another start
                            // element. An end tag or EOF ends it.
                            continue;
                        }
                    }
                }
            }

            // This final skip always runs, even after a failure or for an empty element. It moves
            // the reader past this element's end so the caller continues at the next sibling.
            // Removing it would leave the reader inside or on this element.
            SerializationUtilities.Skip(reader);
        }

        /// <summary>
        /// Attempts to create an instance of a model element given a xml stream.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="reader">Xml stream.</param>
        /// <param name="partition">Target partition.</param>
        /// <returns>Unless Id exists and it is invalid, non-null instance of the desired model element or null.</returns>
        public override ModelElement TryCreateInstance(SerializationContext serializationContext,
                                                       XmlReader reader, Partition partition)
        {
            Debug.Assert(null != serializationContext);
            if (null == serializationContext)
            {
                throw new ArgumentNullException("serializationContext");
            }

            Debug.Assert(null != reader);
            if (null == reader)
            {
                throw new ArgumentNullException("reader");
            }

            Debug.Assert(null != partition);
            if (null == partition)
            {
                throw new ArgumentNullException("partition");
            }

            ModelElement modelElement = null;
            // A failed context, end of input, or a non-element node returns null without recording
            // a message.
            if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
            {
                string elementName = reader.LocalName;
                // An exact tag match means the element is an ApplicationShape itself, not a
                // derived kind.
                if (String.Compare(elementName, XmlTagName, StringComparison.CurrentCulture) == 0)
                {
                    // Create instance = ie. element has exact the desired type and NOT one of its derived types!
                    modelElement = CreateInstance(serializationContext, reader, partition);
                }
                else
                {
                    // The lookup table is built on first use and then reused until Reset clears
                    // it.
                    if (null == this.derivedClasses)
                        this.ConstructDerivedClassesLookupTable(serializationContext,
                                                                partition.DomainDataDirectory);
                    Debug.Assert(null != this.derivedClasses);
                    DomainClassInfo derivedClassInfo = null;
                    // An unrecognised tag, or one mapped to null, leaves the result null for the
                    // caller to handle.
                    if (this.derivedClasses.TryGetValue(elementName, out derivedClassInfo) && (null != derivedClassInfo))
                    {
                        // Every serializer registered for a concrete descendant must derive from
                        // ApplicationShapeSerializer. Otherwise the cast yields null, and the next
                        // call throws once the assert is compiled out.
                        ApplicationShapeSerializer derivedClassSerializer =
                            serializationContext.Directory.GetSerializer(derivedClassInfo.Id) as ApplicationShapeSerializer;
                        Debug.Assert(null != derivedClassSerializer,
                                     "Cannot find serializer for " + derivedClassInfo.Name + "!");
                        // This calls CreateInstance rather than TryCreateInstance on the derived
                        // serializer. Its tag name is already known to match, so a second lookup
                        // is not needed.
                        modelElement = derivedClassSerializer.CreateInstance(serializationContext, reader, partition);
                    }
                }
            } // Else: Swallow this error silently and let caller decide what to do.

            return modelElement;
        }

        /// <summary>
        /// Attempts to create an instance of the current class from reader.
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="reader">Xml stream.</param>
        /// <param name="partition">Target partition.</param>
        /// <returns>Unless Id exists and is invalid, non-null instance of model element.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000")] // Don't handle objects returned by 'new ApplicationShape'.
        protected override ModelElement CreateInstance(SerializationContext serializationContext,
                                                       XmlReader reader, Partition partition)
        {
            // Id is optional!
            string elementId = reader.GetAttribute("Id");
            Guid id;

            try
            {
                // An absent or empty Id still yields an element. A fresh id is generated and a
                // message is recorded, so files without ids keep loading.
                if (String.IsNullOrEmpty(elementId))
                {
                    // generate a new id if none is specified. This is important for backward compatiblity.
                    id = Guid.NewGuid();
                    ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader, id);
                }
                else
                {
                    // A non-empty value that is not a valid Guid throws. The exception is caught
                    // below, where an invalid-value message is recorded.
                    id = new Guid(elementId);
                }

                // The id is fixed at construction through the property assignment, so the element
                // never exists under a different id.
                return new ApplicationShape(partition, new PropertyAssignment(ElementFactory.IdPropertyAssignment, id));
            }
            catch (ArgumentNullException)
            { // Kick out of current try clause and handle issue at the end of the current method.
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader,
                                                                                          "Id", typeof(Guid), elementId);
            }
            catch (FormatException)
            {
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader,
                                                                                          "Id", typeof(Guid), elementId);
            }
            catch (OverflowException)
            {
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader,
                                                                                          "Id", typeof(Guid), elementId);
            }

            // Reaching this point means the Id was present but invalid. The caller gets null, and
            // the reason is in the serialization result.
            return null;
        }

        private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext,
                                                        DomainDataDirectory domainDataDirectory)
        {
            Debug.Assert(null == this.derivedClasses);
            // This comparer matches the String.Compare used against XmlTagName, so both checks
            // treat tag names alike.
            this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
            DomainClassInfo domainClassInfo = domainDataDirectory.GetDomainClass(ApplicationShape.DomainClassId);
            Debug.Assert(domainClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");

            var descendants = domainClassInfo.AllDescendants;
            if (descendants != null)
            {
                foreach (DomainClassInfo derivedDomainClassInfo in descendants)
                {
                    Type derivedDomainClassType = derivedDomainClassInfo.ImplementationClass;
                    // Abstract descendants are left out because no element can be created for
                    // them. The moniker table below keeps them, because a reference may name any
                    // descendant class.
                    if (!derivedDomainClassType.IsAbstract)
                    {
                        DomainClassXmlSerializer derivedDomainClassSerializer =
                            serializationContext.Directory.GetSerializer(derivedDomainClassInfo.Id);
                        if (null != derivedDomainClassSerializer)
                        {
                            string xmlName = derivedDomainClassSerializer.XmlTagName;
                            // Descendants whose serializer reports no tag name cannot be matched
                            // from XML and are skipped.
                            if (!String.IsNullOrEmpty(xmlName))
                            {
                                // Two descendants sharing a tag name would make Add throw in
                                // release builds, since the assert only guards debug builds.
                                Debug.Assert(!this.derivedClasses.ContainsKey(xmlName));
                                this.derivedClasses.Add(xmlName, derivedDomainClassInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method is called if the element given by reader has not the expectd XML name of the current class and
        /// tries to find the serializer for a derived class.
        /// </summary>
        /// <param name="serializationContext">Serialization state.</param>
        /// <param name="reader">Xml reader.</param>
        /// <param name="sourceRolePlayer">The created model element corresponding to one element in the xml data.</param>
        /// <param name="relDomainClassId">A relationship id if the serializer is for a relationship.</param>
        /// <param name="partition">Target partition.</param>
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "Use of IsNullOrEmpty.")]
        public override Moniker TryCreateMonikerInstance(SerializationContext serializationContext,
                                                         XmlReader reader, ModelElement sourceRolePlayer,
                                                         Guid relDomainClassId, Partition partition)
        {
            Debug.Assert(null != serializationContext);
            if (null == serializationContext)
            {
                throw new ArgumentNullException("serializationContext");
            }

            Debug.Assert(null != reader);
            if (null == reader)
            {
                throw new ArgumentNullException("reader");
            }

            Debug.Assert(null != sourceRolePlayer);
            if (sourceRolePlayer == null)
            {
                throw new ArgumentNullException("sourceRolePlayer");
            }

            Debug.Assert(null != partition);
            if (null == partition)
            {
                throw new ArgumentNullException("partition");
            }

            Moniker moniker = null;
            // The same guard as for elements. Nothing is read unless the reader sits on a start
            // element and no error is recorded.
            if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
            {
                string elementName = reader.LocalName;
                // An exact tag match means the reference targets an ApplicationShape itself.
                if (String.Compare(elementName, MonikerTagName, StringComparison.CurrentCulture) == 0)
                {
                    // Create instance = ie. element has exact the desired type and NOT one of its derived types!
                    moniker = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer,
                                                         relDomainClassId, partition);
                }
                else
                {
                    if (null == this.derivedClassMonikers)
                        this.ConstructDerivedClassMonikersLookupTable(serializationContext,
                                                                      partition.DomainDataDirectory);
                    Debug.Assert(null != this.derivedClassMonikers);
                    DomainClassInfo derivedClassInfo = null;
                    // An unrecognised moniker tag returns null, with no message recorded here.
                    if (this.derivedClassMonikers.TryGetValue(elementName, out derivedClassInfo) && (null != derivedClassInfo))
                    {
                        ApplicationShapeSerializer derivedClassSerializer =
                            serializationContext.Directory.GetSerializer(derivedClassInfo.Id) as ApplicationShapeSerializer;
                        Debug.Assert(null != derivedClassSerializer,
                                     "Cannot find serializer for " + derivedClassInfo.Name + "!");
                        moniker = derivedClassSerializer.CreateMonikerInstance(serializationContext, reader,
                                                                               sourceRolePlayer, relDomainClassId,
                                                                               partition);
                    }
                }
            } // Else: Swallow this error silently and let caller decide what to do.

            return moniker;
        }

        /// <summary>
        /// Creates a moniker instance for the current class from the element given by reader.
        /// </summary>
        /// <param name="serializationContext">Serialization state.</param>
        /// <param name="reader">Xml reader.</param>
        /// <param name="sourceRolePlayer">The source rol player.</param>
        /// <param name="relDomainClassId">The id of relationship domain class.</param>
        /// <param name="partition">Target partition.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification="Object is being returned to the caller.")]
        protected override Moniker CreateMonikerInstance(SerializationContext serializationContext,
                                                         XmlReader reader, ModelElement sourceRolePlayer,
                                                         Guid relDomainClassId, Partition partition)
        {
            string qualifiedName =
                TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, MonikerAttributeName);
            // A missing or empty Id attribute is reported and gives no moniker. Parsing is never
            // attempted on it.
            if (String.IsNullOrEmpty(qualifiedName))
            {
                ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, MonikerAttributeName);
                return null;
            }

            try
            {
                Guid guid = new Guid(qualifiedName);
                // The parsed id is rewritten in "D" form so the moniker key matches the text
                // CalculateQualifiedName produces. For example, the 32-digit
                // "0123456789abcdef0123456789abcdef" becomes
                // "01234567-89ab-cdef-0123-456789abcdef". Without this, the same id in brace or
                // digit-only form would not resolve.
                qualifiedName = guid.ToString("D", System.Globalization.CultureInfo.CurrentCulture);

                // The key combines the normalised id, the relationship id and the ApplicationShape
                // class id. A moniker only resolves against an element found under that same
                // combination.
                Moniker moniker = new Moniker(new MonikerKey(qualifiedName, relDomainClassId, ApplicationShape.DomainClassId, partition.Store), partition.Store);
                moniker.Location = serializationContext.Location;
                // Line and column are set only when the reader tracks positions. They let a later
                // resolution failure point back into the file.
                IXmlLineInfo xmlLineInfo = reader as IXmlLineInfo;
                if (xmlLineInfo != null)
                {
                    moniker.Line = xmlLineInfo.LineNumber;
                    moniker.Column = xmlLineInfo.LinePosition;
                }

                return moniker;
            }
            catch (FormatException)
            {
                // A malformed id is reported against the Id attribute, and no moniker is returned.
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader,
                                                        MonikerAttributeName, typeof(Guid), qualifiedName);
                return null;
            }
            catch (OverflowException)
            {
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader,
                                                        MonikerAttributeName, typeof(Guid), qualifiedName);
                return null;
            }
        }

        private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext,
                                                              DomainDataDirectory domainDataDirectory)
        {
            Debug.Assert(null == this.derivedClassMonikers);
            this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
            DomainClassInfo domainClassInfo = domainDataDirectory.GetDomainClass(ApplicationShape.DomainClassId);
            Debug.Assert(domainClassInfo != null, "Cannot find DomainClassInfo for ModelRoot!");

            var descendants = domainClassInfo.AllDescendants;
            if (descendants != null)
            {
                foreach (DomainClassInfo derivedDomainClassInfo in descendants)
                {
                    // Unlike the element table, abstract descendants are included here, so a
                    // moniker tag of any descendant resolves.
                    DomainClassXmlSerializer derivedDomainClassSerializer =
                        serializationContext.Directory.GetSerializer(derivedDomainClassInfo.Id);
                    if (null != derivedDomainClassSerializer)
                    {
                        string monikerTagName = derivedDomainClassSerializer.MonikerTagName;
                        if (!String.IsNullOrEmpty(monikerTagName))
                        {
                            // Duplicate moniker tag names would make Add throw once the assert is
                            // compiled out.
                            Debug.Assert(!this.derivedClassMonikers.ContainsKey(monikerTagName));
                            this.derivedClassMonikers.Add(monikerTagName, derivedDomainClassInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// write cross model element reference to Moniker which is represented as a attribute element.
        /// </summary>
        /// <param name="serializationContext">Serialization state.</param>
        /// <param name="element">Serializes this model element.</param>
        /// <param name="writer">The xmlwriter to be used for writing to.</param>
        /// <param name="sourceRolePlayer">The model element as the source role player of a relationship which contains a reference to the model element being serialized</param>
        /// <param name="relSerializer">In the case of when the model element is one end of a monikerized
        /// relationship this is the serializer which is serializing that monikerized relationship.  It
        /// may be desirable to write information about the length of the monikerized relationship in
        /// the body of that relationship.  Generally this will be null when we are serializing a model
        /// element that is not a top level model element piece.</param>
        public override void WriteMoniker(SerializationContext serializationContext, ModelElement element,
                                          XmlWriter writer, ModelElement sourceRolePlayer,
                                          DomainRelationshipXmlSerializer relSerializer)
        {
            Debug.Assert(null != serializationContext);
            if (serializationContext == null)
            {
                throw new ArgumentNullException("serializationContext");
            }

            Debug.Assert(null != element);
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            Debug.Assert(null != writer);
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            Debug.Assert(null != sourceRolePlayer);
            if (sourceRolePlayer == null)
            {
                throw new ArgumentNullException("sourceRolePlayer");
            }

            Debug.Assert(null != relSerializer);
            if (relSerializer == null)
            {
                throw new ArgumentNullException("relSerializer");
            }

            // The moniker text is the element id in "D" form, the same form the Id attribute is
            // written in. That lets the reader resolve it.
            string serializedStr = this.CalculateQualifiedName(serializationContext.Directory, element);
            Debug.Assert(!String.IsNullOrEmpty(serializedStr));

            // The reference is written as its own element with a single Id attribute. It is never
            // written as an attribute of the source element.
            writer.WriteStartElement(MonikerTagName);
            TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, MonikerAttributeName, serializedStr);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the model element given to xmlwriter.
        /// It will be invoked by DomainModelXmlSerializer.WriteModelElement().
        /// </summary>
        /// <param name="serializationContext">Serialization context.</param>
        /// <param name="element">ModelElement.</param>
        /// <param name="writer">Xmlwriter to be used for writing.</param>
        /// <param name="rootElementSettings">Root element settings</param>
        public override void Write(SerializationContext serializationContext,
                                   ModelElement element, XmlWriter writer,
                                   RootElementSettings rootElementSettings)
        {
            Debug.Assert(null != serializationContext);
            if (serializationContext == null)
            {
                throw new ArgumentNullException("serializationContext");
            }

            Debug.Assert(null != element);
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            Debug.Assert(null != writer);
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The namespace is written only when a target namespace is given. Domain model
            // namespace declarations are emitted once, on this outermost element.
            if (rootElementSettings != null && !String.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
            {
                writer.WriteStartElement(XmlTagName, rootElementSettings.SchemaTargetNamespace);
                SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory, writer, rootElementSettings.SchemaTargetNamespace);
            }
            else
            {
                writer.WriteStartElement(XmlTagName);
            }

            // Write version no
            if (rootElementSettings != null && rootElementSettings.Version != null) writer.WriteAttributeString("dslVersion",
                                                                                                                 rootElementSettings.Version.ToString(4));

            // Write Id
            writer.WriteAttributeString("Id", element.Id.ToString("D", System.Globalization.CultureInfo.CurrentCulture));

            
            // Write properties. This includes calls to WriteElements if a property
            // is serialized as an element (instead of an attribute or an element
            // list). See the InliningCustomPropertySerializationBehavior for
            // an example of this.
            base.WritePropertiesAsAttributes(serializationContext, element, writer);
            
            // Extensions are written only when root settings are supplied, and only while no error
            // has been recorded.
            if (rootElementSettings != null && !serializationContext.Result.Failed)
            {
                // Write extensions.
                TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer);
            }

            // Write subelements.
            if (!serializationContext.Result.Failed)
            {
                base.WriteElements(serializationContext, element, writer);
            }

            // The end tag is written even after a failure, so the writer's element nesting stays
            // balanced.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Calculate Full qualified name of the domain class instance given.
        /// </summary>
        /// <param name="directory">The DomainXmlSerializerDirectory.</param>
        /// <param name="element">Give domain class instance, should not be null.</param>
        /// <returns>Qualified name</returns>
        public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory,
                                                      ModelElement element)
        {
            Debug.Assert(null != directory);
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            Debug.Assert(null != element);
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            ApplicationShape target = element as ApplicationShape;
            Debug.Assert(null != target, "Expecting an instance of ApplicationShape!");

            // The "D" form is 32 hex digits in hyphenated groups of 8-4-4-4-12.
            // CreateMonikerInstance normalises to this same form.
            return target.Id.ToString("D", System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Get MONIKER qualifier for particular model element given.
        /// Default is string.Ampty!
        /// </summary>
        /// <param name="directory">The DomainXmlSerializerDirectory.</param>
        /// <param name="element">Give domain class instance, should not be null.</param>
        /// <returns>String.Empty</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification="Work item 13415")]
        public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
        {
            Debug.Assert(null != directory);
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            Debug.Assert(null != element);
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // With an empty qualifier, monikers are the bare id and carry no prefix.
            return String.Empty;
        }

    }
}
