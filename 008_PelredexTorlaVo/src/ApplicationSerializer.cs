/*
 * Reads and writes an Application model element as an XML element named application, and reads and
 * writes references to it as applicationMoniker elements that carry a name attribute. On load, the
 * Try methods check the current tag against this class's tag or against tag tables of descendant
 * classes, then hand off to the matching serializer's Create methods. Read fills the new element
 * from its attributes, extensions and child elements. Write and WritePropertiesAsAttributes do the
 * reverse. CalculateQualifiedName and GetMonikerQualifier build path-like names by walking up the
 * chain of embedding elements. The two lookup tables are built lazily on first use and cleared by
 * Reset.
 */
using Microsoft.VisualStudio.Modeling;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

namespace Pelredex.TorlaVo
{
    /// <summary>
    /// Serializer for Application and, through the descendant tables, for its non-abstract
    /// descendant classes; it relies on the base class for shared attributes and for child element
    /// handling.
    /// </summary>
    public class ApplicationSerializer : CustomComponentSerializer
    {
        #region Member variables 
        /// <summary>
        /// Maps an XML element tag name to a non-abstract descendant of Application that uses that
        /// tag; null until the first unmatched tag in TryCreateInstance, and again after Reset.
        /// </summary>
        private Dictionary<string, DomainClassInfo> derivedClasses; 
        /// <summary>
        /// Maps a moniker tag name to a descendant of Application; null until the first unmatched
        /// tag in TryCreateMonikerInstance, and again after Reset.
        /// </summary>
        private Dictionary<string, DomainClassInfo> derivedClassMonikers;
        #endregion
        
        #region Constructor
        public ApplicationSerializer()
            :
            base()
        {
        }
        #endregion
        
        #region Serializer overrides
        /// <summary>
        /// Clears base state and both lookup tables, so the next unmatched tag rebuilds them from
        /// the current domain data and serializer directories.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Setting the tables to null is the signal the Try methods check before they rebuild
            // them.
            this.derivedClasses = null;
            this.derivedClassMonikers = null; 
        }

        /// <summary>
        /// The element tag written by Write and matched, with a current-culture comparison, by
        /// TryCreateInstance.
        /// </summary>
        public override string XmlTagName
        {
            [DebuggerStepThrough]
            get { return "application"; }
        }

        /// <summary>
        /// The tag of reference elements written by WriteMoniker and matched by
        /// TryCreateMonikerInstance.
        /// </summary>
        public override string MonikerTagName
        {
            [DebuggerStepThrough]
            get { return "applicationMoniker"; }
        }

        /// <summary>
        /// The attribute that holds the reference string inside a moniker element, e.g.
        /// &lt;applicationMoniker name="..."/&gt;.
        /// </summary>
        public override string MonikerAttributeName
        {
            [DebuggerStepThrough]
            get { return "name"; }
        }

        #region DomainClassXmlSerializer overrides
        
        /// <summary>
        /// Expects the reader to be on the element's start tag, and leaves it on the node after the
        /// element. Attributes are read first; if that sets Result.Failed, children are not read
        /// but the element is still skipped. A self-closing element gets only its attributes read.
        /// </summary>
        public override void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
        {
            Debug.Assert(serializationContext != null);
            if (serializationContext == null) throw new ArgumentNullException("serializationContext");
            Debug.Assert(element != null);
            if (element == null) throw new ArgumentNullException("element");
            Debug.Assert(reader != null);
            if (reader == null) throw new ArgumentNullException("reader");

            // Read all properties that are serialized as XML attributes
            this.ReadPropertiesFromAttributes(serializationContext, element, reader);

            // Read element only if no error occurs
            if (!serializationContext.Result.Failed)
            {
                // Move the reader down one level to prepare for reading the child elements of the current element
                // and to detect whether the current element is an empty element
                // Note: An empty element may still contain a collection p roperty that is serialized as an empty element!
                if (!reader.IsEmptyElement)
                {
                    // Moves into the content so that extensions and then child elements can be
                    // read in order; extensions are read before the loop, so they are looked for
                    // first among the children.
                    SerializationUtilities.SkipToFirstChild(reader);

                    #region Read custom elements
                    // Read the DSL extensions
                    TorlaVoSerializationHelper.Instance.ReadExtensions(serializationContext, element, reader);
                    #endregion

                    #region InnerElements (Child Elements or Containment Relationships)
                    // Read all child elements or nested child relationships
                    while (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
                    {
                        // The base reads every child element it knows and stops at the first one
                        // it does not; that element is reported and skipped below, and the loop
                        // then continues with the next sibling. Unknown children are therefore
                        // warnings, not errors, and the rest of the content is still read.
                        base.ReadElements(serializationContext, element, reader);

                        // read all inner elements of the element

                        if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
                        {
                            // Unknown element, therefore raise serialization warning and skip the element
                            ComponentsSerializationBehaviorSerializationMessages.UnexpectedXmlElement(
                                serializationContext, reader);

                            // Skip any contents of the element
                            SerializationUtilities.Skip(reader);
                        }
                    }
                    #endregion
                }
            }

            // This method is responsible for skipping the entire element including any child elements that were not read.
            // When this method is called, the reader is positioned on the start element of the current element.
            // When this method exits, the reader must be positioned on the node that follows the current element node!
            SerializationUtilities.Skip(reader);
        }


        /// <summary>
        /// Reads three attributes after the base attributes: useAppTemplate, description and
        /// chanel. Each is read only while no earlier step has failed. A missing attribute leaves
        /// the property unchanged, and a value that cannot be converted raises a warning and also
        /// leaves it unchanged.
        /// </summary>
        protected override void ReadPropertiesFromAttributes(
            SerializationContext serializationContext, 
            ModelElement element,
            XmlReader reader
            )
        {
            // Ensure that we interpret XML attributes on the current node as properties
            base.ReadPropertiesFromAttributes(serializationContext, element, reader);

            // A null here would fail on the first property assignment below; Read is expected to
            // be called only with Application instances.
            Application domainElement = element as Application;
            Debug.Assert(domainElement != null, "Expecting an instance of Application");

      
            #region AppTemplate (AppTemplate)
            // Enum attribute: the text is converted by SerializationUtilities.TryGetValue, so an
            // unknown name such as a misspelled member ends in the IgnoredPropertyValue warning
            // rather than an exception.
            if (!serializationContext.Result.Failed)
            {
                string enumAsString = TorlaVoSerializationHelper.Instance.ReadAttribute(
                    serializationContext, element, reader,
                    "useAppTemplate");
                // Null means the attribute is absent, which is normal because Write leaves out the
                // value None unless optional defaults are requested.
                if (enumAsString != null)
                {
                    AppTemplate enumValue;
                    if (SerializationUtilities.TryGetValue<AppTemplate>(serializationContext, enumAsString, out enumValue))
                    {
                        domainElement.UseAppTemplate = enumValue;
                    }
                    else
                    {
                        // Raise serialization warning and leave the property at its default value
                        ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(
                            serializationContext, reader, "useAppTemplate", typeof(AppTemplate), enumAsString);
                    }
                }
            }
            #endregion


            #region the Description of the application (String)
            // Write leaves out null or empty descriptions, so an absent attribute here is the
            // usual way an empty description comes back on load.
            if (!serializationContext.Result.Failed)
            {
                string stringValueAsString = TorlaVoSerializationHelper.Instance.ReadAttribute(
                    serializationContext, element, reader,
                    "description");
                if (stringValueAsString != null)
                {
                    string stringValue;
                    // Strings go through the same TryGetValue conversion as the enum, so a failed
                    // conversion has one warning path for every property type.
                    if (SerializationUtilities.TryGetValue<string>(serializationContext, stringValueAsString, out stringValue))
                    {

                        domainElement.Description = stringValue;
                    }
                    else
                    {
                        // Raise serialization warning and leave the property at its default value
                        ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(
                            serializationContext, reader, "description", typeof(string), stringValueAsString);
                    }
                }
            }
            #endregion


            #region Chanel (String)
            // Same pattern as description: an absent chanel attribute leaves the property at
            // whatever value the new element already has.
            if (!serializationContext.Result.Failed)
            {
                string stringValueAsString = TorlaVoSerializationHelper.Instance.ReadAttribute(
                    serializationContext, element, reader,
                    "chanel");
                if (stringValueAsString != null)
                {
                    string stringValue;
                    if (SerializationUtilities.TryGetValue<string>(serializationContext, stringValueAsString, out stringValue))
                    {

                        domainElement.Chanel = stringValue;
                    }
                    else
                    {
                        // Raise serialization warning and leave the property at its default value
                        ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(
                            serializationContext, reader, "chanel", typeof(string), stringValueAsString);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns a new element when the reader is on a start tag that this class or a descendant
        /// uses, and null otherwise, so a caller can try other serializers on the same node. The
        /// reader is not moved here; reading the content is left to Read.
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
            // End of input, non-element nodes and an earlier failure all give null without
            // touching the lookup table.
            if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
            {
                string tagName = reader.LocalName;

                // Current-culture comparison, matching the culture-sensitive comparer used for the
                // descendant table.
                if (string.Compare(tagName, this.XmlTagName, StringComparison.CurrentCulture) == 0)
                {
                    // If the tagName equals the Xml tag name of this class then we know that the qualified name
                    // will resolve to this DomainClass, so just create the instance
                    element = this.CreateInstance(serializationContext, reader, partition);
                }
                else
                {
                    // Built once, on the first tag that is not application, and reused until
                    // Reset.
                    if (this.derivedClasses == null)
                        this.ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
                    Debug.Assert(this.derivedClasses != null);

                    DomainClassInfo derivedClassInfo = null;
                    // Example: if a descendant's serializer reports the tag xyz, reading <xyz>
                    // finds that class here and its own serializer creates the element; a tag
                    // found in neither place gives null.
                    if (this.derivedClasses.TryGetValue(tagName, out derivedClassInfo) && derivedClassInfo != null)
                    {
                        // If the derivedClassInfo is found, then we know the qualified name is DomainClass
                        // or one of its derived.Obtain the correct serializer and create the instance
                        ApplicationSerializer serializer =
                            serializationContext.Directory.GetSerializer(derivedClassInfo.Id) as ApplicationSerializer;
                        Debug.Assert(serializer != null, @"Cannot find serializer for " +
                            derivedClassInfo.Name + @"!");
                        // The descendant serializer is looked up by class Id and cast to
                        // ApplicationSerializer, so only descendants whose serializer derives from
                        // this class can be created this way.
                        element = serializer.CreateInstance(serializationContext, reader, partition);
                    }
                }
            }

            // Null here means the tag was not recognized, or that creation failed inside
            // CreateInstance after reporting a message.
            return element;
        }
 
        /// <summary>
        /// Creates the Application with the Id taken from the Id attribute, so that references
        /// saved with that Id still resolve after loading. A missing or empty Id gets a fresh Guid
        /// and a MissingId warning. An Id that is not a valid Guid is reported as an invalid value
        /// and gives null, so no element is added for it.
        /// </summary>
        protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
        {
            // GetAttribute returns null when the attribute is absent, which the IsNullOrEmpty
            // check below treats the same as an empty value.
            string id = reader.GetAttribute("Id");
            Guid idAsGuid;
            try
            {
                // A fresh Guid keeps loading going, but any saved reference to the old element
                // cannot match the new Id.
                if (string.IsNullOrEmpty(id))
                {
                    idAsGuid = Guid.NewGuid();

                    // Raise serialization warning, because the serialized XML data did not contain an Id for an element that
                    // represents a type that derives from ModelElement and is not a special type as allowed by the 
                    // DomainModel specifications.
                    ComponentsSerializationBehaviorSerializationMessages.MissingId(serializationContext, reader,
                        idAsGuid);
                }
                else
                {
                    // Accepts the usual Guid string layouts; text such as "abc" throws
                    // FormatException and is handled below.
                    idAsGuid = new Guid(id);
                }

                // The Id is passed as a property assignment at construction, so the element is
                // created with that Id from the start.
                return new Application(partition,
                    new PropertyAssignment(ElementFactory.IdPropertyAssignment, idAsGuid));
            }
            catch (ArgumentNullException)
            {
                // All three exception handlers report the same InvalidPropertyValue message with
                // the raw attribute text and return null.
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id",
                    typeof(Guid), id);
                return null;
            }
            catch (FormatException )
            {
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id",
                    typeof(Guid), id);
                return null;
            }
            catch (OverflowException )
            {
                ComponentsSerializationBehaviorSerializationMessages.InvalidPropertyValue(serializationContext, reader, "Id",
                    typeof(Guid), id);
                return null;
            }
        }

        /// <summary>
        /// Fills derivedClasses with every non-abstract descendant of Application that has a
        /// serializer with a non-empty XML tag. Two descendants with the same tag would make
        /// Dictionary.Add throw ArgumentException, after the debug assertion.
        /// </summary>
        private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
        {
            Debug.Assert(this.derivedClasses == null);

            // Initialize the derived classes table
            this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

            // Starts from Application itself; its descendants are read from the domain data
            // directory of the partition being loaded.
            DomainClassInfo derivedClass = domainDataDirectory.GetDomainClass(Application.DomainClassId);
            Debug.Assert(derivedClass != null, @"Cannot find DomainClassInfo for ModelRoot!");
            // A null collection leaves the table empty, so every tag other than application then
            // gives null in TryCreateInstance.
            System.Collections.ObjectModel.ReadOnlyCollection<DomainClassInfo> allDescendants = derivedClass.AllDescendants;
            if (allDescendants != null)
            {
                foreach (DomainClassInfo classInfo in allDescendants)
                {
                    // Skip abstract classes, because they can't be instantiated from XML
                    Type classType = classInfo.ImplementationClass;
                    // Abstract classes are left out because an XML element must map to a class
                    // that can be instantiated.
                    if (!classType.IsAbstract)
                    {
                        // Descendants without a registered serializer, or with an empty tag, are
                        // left out and can never be matched by tag.
                        DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(classInfo.Id);
                        if (serializer != null)
                        {
                            string tagName = serializer.XmlTagName;
                            if (!string.IsNullOrEmpty(tagName))
                            {
                                // Debug-only check: in a release build a duplicate tag still
                                // reaches Add, which throws.
                                Debug.Assert(!this.derivedClasses.ContainsKey(tagName));
                                this.derivedClasses.Add(tagName, classInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moniker counterpart of TryCreateInstance: on a matching reference tag it builds a
        /// Moniker for the relationship given by relDomainClassId, with sourceRolePlayer as the
        /// element that holds the reference. An unmatched tag gives null.
        /// </summary>
        public override Moniker TryCreateMonikerInstance(SerializationContext serializationContext,
            XmlReader reader,
            ModelElement sourceRolePlayer,
            Guid relDomainClassId,
            Partition partition)
        {
            Debug.Assert(serializationContext != null);
            if (serializationContext == null) throw new ArgumentNullException("serializationContext");
            Debug.Assert(reader != null);
            if (reader == null) throw new ArgumentNullException("reader");
            Debug.Assert(sourceRolePlayer != null);
            if (sourceRolePlayer == null) throw new ArgumentNullException("sourceRolePlayer");
            Debug.Assert(partition != null);
            if (partition == null) throw new ArgumentNullException("partition");

            Moniker monikerTarget = null;
            if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
            {
                string tagName = reader.LocalName;

                // Compares against MonikerTagName rather than XmlTagName, so references and full
                // elements are told apart by tag.
                if (string.Compare(tagName, this.MonikerTagName, StringComparison.CurrentCulture) == 0)
                {
                    // If the tagName equals the Xml tag name of this class then we know that the qualified name
                    // will resolve to this DomainClass, so just create the instance
                    monikerTarget = this.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer,
                        relDomainClassId, partition);
                }
                else
                {
                    // Built lazily and kept until Reset, like the element table, but from moniker
                    // tag names.
                    if (this.derivedClassMonikers == null)
                        this.ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
                    Debug.Assert(this.derivedClassMonikers != null);

                    DomainClassInfo derivedClassInfo = null;
                    // A descendant moniker tag is handed to that descendant's serializer, which
                    // must also derive from ApplicationSerializer for the cast to succeed.
                    if (this.derivedClassMonikers.TryGetValue(tagName, out derivedClassInfo) && derivedClassInfo != null)
                    {
                        // If the derivedClassInfo is found, then we know the qualified name is DomainClass
                        // or one of its derived.Obtain the correct serializer and create the instance
                        ApplicationSerializer serializer =
                            serializationContext.Directory.GetSerializer(derivedClassInfo.Id) as ApplicationSerializer;
                        Debug.Assert(serializer != null, @"Cannot find serializer for " +
                            derivedClassInfo.Name + @"!");
                        monikerTarget = serializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer,
                            relDomainClassId, partition);
                    }
                }
            }

            return monikerTarget;
        }

        /// <summary>
        /// Reads the name attribute and asks the relationship's serializer to turn it into a
        /// Moniker aimed at Application, then stamps the moniker with the source location. An
        /// absent or empty name reports MissingMoniker and returns null.
        /// </summary>
        protected override Moniker CreateMonikerInstance(SerializationContext serializationContext,
            XmlReader reader,
            ModelElement sourceRolePlayer,
            Guid relDomainClassId,
            Partition partition)
        {
            // Read the serialized moniker as a string
            string monikerAsString =
                TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader,
                    MonikerAttributeName);
            // Empty is treated like absent, since an empty reference could not identify any
            // element.
            if (string.IsNullOrEmpty(monikerAsString))
            {
                ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader,
                    this.MonikerAttributeName);
                return null;
            }

            // The relationship serializer is found by the relationship's domain class Id and
            // decides how the string maps to a moniker; this method does not interpret the string
            // itself.
            DomainRelationshipXmlSerializer relDomainSerializer =
                serializationContext.Directory.GetSerializer(relDomainClassId) as DomainRelationshipXmlSerializer;
            Debug.Assert(relDomainSerializer != null, @"Cannot find serializer for DomainRelationship with Id " +
                relDomainClassId + @"!");
            // Application.DomainClassId is passed as the target class even when a descendant
            // serializer handles the tag.
            Moniker monikerTarget = relDomainSerializer.MonikerizeReference(serializationContext, sourceRolePlayer,
                Application.DomainClassId, monikerAsString, partition.Store);

            // Set Moniker position properties
            monikerTarget.Location = serializationContext.Location;
            // Line and column are set only when the reader exposes line information; otherwise
            // only Location is set on the moniker.
            IXmlLineInfo lineInfo = reader as IXmlLineInfo;
            if (lineInfo != null)
            {
                monikerTarget.Line = lineInfo.LineNumber;
                monikerTarget.Column = lineInfo.LinePosition;
            }

            return monikerTarget;
        }

        /// <summary>
        /// Same walk as ConstructDerivedClassesLookupTable, but keyed by MonikerTagName. Abstract
        /// descendants are not filtered out here, so any descendant with a serializer and a
        /// non-empty moniker tag is added.
        /// </summary>
        private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
        {
            Debug.Assert(this.derivedClassMonikers == null);

            // Initialize the derived classes table
            this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);

            DomainClassInfo derivedClassInfo = domainDataDirectory.GetDomainClass(Application.DomainClassId);
            Debug.Assert(derivedClassInfo != null, @"Cannot find DomainClassInfo for ModelRoot!");
            System.Collections.ObjectModel.ReadOnlyCollection<DomainClassInfo> allDescendants = derivedClassInfo.AllDescendants;
            if (allDescendants != null)
            {
                foreach (DomainClassInfo classInfo in allDescendants)
                {
                    // Descendants without a serializer or with an empty moniker tag are left out;
                    // a duplicate moniker tag makes Add throw.
                    DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(classInfo.Id);
                    if (serializer != null)
                    {
                        string tagName = serializer.MonikerTagName;
                        if (!string.IsNullOrEmpty(tagName))
                        {
                            Debug.Assert(!this.derivedClassMonikers.ContainsKey(tagName));
                            this.derivedClassMonikers.Add(tagName, classInfo);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes a reference to element as a single moniker element. The reference string comes
        /// from the relationship serializer, so its format is decided there. For example, a
        /// reference string R gives &lt;applicationMoniker name="R"/&gt;.
        /// </summary>
        public override void WriteMoniker(
            SerializationContext serializationContext, 
            ModelElement element,
            XmlWriter writer,
            ModelElement sourceRolePlayer, 
            DomainRelationshipXmlSerializer relSerializer)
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

            // Obtain the moniker
            string monikerAsString = relSerializer.SerializeReference(serializationContext, sourceRolePlayer, element);
            // Debug-only: an empty string is still written in a release build, and on load
            // CreateMonikerInstance would report it as a missing moniker.
            Debug.Assert(!string.IsNullOrEmpty(monikerAsString));

            // Write the serialized moniker as a string
            writer.WriteStartElement(this.MonikerTagName);
            TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, 
                element, writer, MonikerAttributeName, monikerAsString);

            // The element has no content, so the start and end calls produce one self-contained
            // reference element.
            writer.WriteEndElement();
        }
        /// <summary>
        /// Writes the element and its content. Root settings, when supplied, add the target
        /// namespace with the domain model namespace declarations and a dslVersion attribute. Then
        /// come the Id, the property attributes, extensions and child elements, each step skipped
        /// once Result.Failed is set. The end tag is always written, so the XML stays balanced even
        /// after a failure.
        /// </summary>
        public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings)
        {
            Debug.Assert(serializationContext != null);
            if (serializationContext == null) throw new ArgumentNullException("serializationContext");
            Debug.Assert(element != null);
            if (element == null) throw new ArgumentNullException("element");
            Debug.Assert(writer != null);
            if (writer == null) throw new ArgumentNullException("writer");


            // The namespace and its declarations are added only when settings carry a non-empty
            // target namespace; otherwise the element is written unqualified.
            if (rootElementSettings != null && !string.IsNullOrEmpty(rootElementSettings.SchemaTargetNamespace))
            {
                writer.WriteStartElement(this.XmlTagName, rootElementSettings.SchemaTargetNamespace);
                SerializationUtilities.WriteDomainModelNamespaces(serializationContext.Directory,
                    writer, rootElementSettings.SchemaTargetNamespace);
            }
            else
            {
                writer.WriteStartElement(this.XmlTagName);
            }

            if (rootElementSettings != null && rootElementSettings.Version != null)
            {
                writer.WriteAttributeString(@"dslVersion", rootElementSettings.Version.ToString(4)); 
            }

            // Format "D" gives the hyphenated 36-character form, which CreateInstance parses back
            // into the same Guid on load.
            writer.WriteAttributeString("Id", element.Id.ToString(@"D",CultureInfo.CurrentCulture));
            this.WritePropertiesAsAttributes(serializationContext, element, writer);

            #region DSL extensions 
            // Extensions are written only when root settings are passed in; without them, none are
            // written for this element.
            if (rootElementSettings != null && !serializationContext.Result.Failed)
            {
                TorlaVoSerializationHelper.Instance.WriteExtensions(serializationContext, element, writer); 
            }
            #endregion
            
            // Write all contained child elements and containment relationships
            if (!serializationContext.Result.Failed)
                base.WriteElements(serializationContext, element, writer);

            // Closes the element opened above whatever happened in between.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the base attributes, then useAppTemplate, description and chanel. Values that
        /// would read back as defaults are omitted: the enum value None unless the context asks for
        /// optional defaults, and null or empty strings always.
        /// </summary>
        protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
        {
            // Write properties to Xml attributes
            base.WritePropertiesAsAttributes(serializationContext, element, writer);

            Application domainElement = element as Application;

            Debug.Assert(domainElement != null, "Expecting an instance of Application"); 
            
            #region AppTemplate (AppTemplate)
            if (!serializationContext.Result.Failed)
            {
                // The enum is turned into its name by SerializationUtilities.GetString, which can
                // itself set Result.Failed; that is why the result is checked again before
                // writing.
                AppTemplate enumValue = domainElement.UseAppTemplate;
                string stringValue = SerializationUtilities.GetString<AppTemplate>(serializationContext, enumValue);
                if (!serializationContext.Result.Failed)
                {
                    // Ordinal comparison against the member name None: for example a value None
                    // with default writing turned off produces no attribute, and Read then leaves
                    // the property as it is.
                    if (serializationContext.WriteOptionalPropertiesWithDefaultValue ||
                        string.CompareOrdinal(stringValue, @"None") != 0)
                    {
                        TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer,
                            "useAppTemplate", stringValue);
                    }
                }
            }
            #endregion


            #region the Description of the application (String)
            if (!serializationContext.Result.Failed)
            {
                string stringValue = domainElement.Description;

                if (!serializationContext.Result.Failed)
                {

                    // Null and empty descriptions are both omitted, so on load the two cannot be
                    // told apart.
                    if (!string.IsNullOrEmpty(stringValue))
                        TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "description", stringValue);
                }
            }
            #endregion


            #region Chanel (String)
            if (!serializationContext.Result.Failed)
            {
                string stringValue = domainElement.Chanel;

                if (!serializationContext.Result.Failed)
                {
                    // Same rule as description: only non-empty chanel values are written.
                    if (!string.IsNullOrEmpty(stringValue))
                        TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "chanel", stringValue);
                }
            }
            #endregion
        }
        
        /// <summary>
        /// Builds a path from the element's Name and the qualified name of its embedding element,
        /// which that element's own serializer computes recursively. For example, an element App1
        /// with no container gives /App1.
        /// </summary>
        public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
        {
            Debug.Assert(directory != null);
            if (directory == null) throw new ArgumentNullException("directory");
            Debug.Assert(element != null);
            if (element == null) throw new ArgumentNullException("element");

            Application domainElement = element as Application;
            Debug.Assert(domainElement != null, "Expecting an instance of Application!");

            // Name is used as it stands; a null or empty name still produces a path with an empty
            // last segment.
            string elementName = domainElement.Name;
            string containerQualifier = null;
            // The embedding element is the one that holds this element through a containment
            // relationship; without one, this element starts the path.
            ModelElement embedding = DomainClassInfo.FindEmbeddingElement(domainElement);
            if(embedding != null)
            {
                DomainClassXmlSerializer containerSerializer = directory.GetSerializer(embedding.GetDomainClass().Id);
                Debug.Assert(containerSerializer != null, "Cannot find serializer for " +
                    embedding.GetDomainClass().Name + @"!");
                containerQualifier = containerSerializer.CalculateQualifiedName(directory, embedding);                    
            }

            // An empty qualifier from the container is treated the same as having no container.
            if (string.IsNullOrEmpty(containerQualifier))
            {
                #region Container domain element - no container qualifier
                // For example, Name App1 with no usable container qualifier gives "/App1".
                return string.Format(CultureInfo.CurrentCulture, @"/{0}", elementName);
                #endregion
            }
            else if (SimpleMonikerResolver.IsFullyQualified(containerQualifier))
            {
                #region Dependent domain element - container qualifier is fully qualified
                // A container qualifier Q that SimpleMonikerResolver judges fully qualified is
                // used as the prefix as it is, giving "Q/App1".
                return string.Format(CultureInfo.CurrentCulture, @"{0}/{1}", containerQualifier, elementName);
                #endregion
            }
            else
            {
                #region Dependent domain element - container qualifier is not fully qualified
                // A qualifier Root that is not fully qualified gets a leading slash added, giving
                // "/Root/App1".
                return string.Format(CultureInfo.CurrentCulture, @"/{0}/{1}", containerQualifier, elementName);
                #endregion
            }
        }

        /// <summary>
        /// Returns the qualifier of the top of the embedding chain by passing the request to each
        /// container's serializer in turn. An element with no embedding element gives an empty
        /// string.
        /// </summary>
        public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
        {
            Debug.Assert(directory != null);
            if (directory == null) throw new ArgumentNullException("directory");
            Debug.Assert(element != null);
            if (element == null) throw new ArgumentNullException("element");

            Application domainElement = element as Application;
            Debug.Assert(domainElement != null, "Expecting an instance of Application!");

            // Application adds no qualifier of its own, so the result comes entirely from the
            // containers above it.
            ModelElement embedding = DomainClassInfo.FindEmbeddingElement(domainElement);
            if (embedding != null)
            {
                DomainClassXmlSerializer containerSerializer = directory.GetSerializer(embedding.GetDomainClass().Id);
                Debug.Assert(containerSerializer != null, "Cannot find serializer for " +
                    embedding.GetDomainClass().Name + @"!");
                return containerSerializer.GetMonikerQualifier(directory, embedding);
            }

            // An empty string means there is no qualifier, unlike a null, which callers would have
            // to handle separately.
            return string.Empty;
        }

        #endregion
        #endregion
    }
}
