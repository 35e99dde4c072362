using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Microsoft.VisualStudio.Modeling;

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// Serializer for the abstract domain class NamedElement: the "name" attribute of every named
	/// element, and creation of its concrete descendants by tag name.
	/// </summary>
	public class NamedElementSerializer : DomainClassXmlSerializer
	{
		#region Fields

		/// <summary>
		/// Tag name to concrete descendant, built on first use and kept until Reset.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClasses;
		/// <summary>
		/// Moniker tag name to descendant, built on first use and kept until Reset.
		/// </summary>
		private Dictionary<string, DomainClassInfo> derivedClassMonikers;

		#endregion

		#region Constructors

		public NamedElementSerializer()
			: base()
		{
		}

		public override void Reset()
		{
			base.Reset();

			this.derivedClasses = null;
			this.derivedClassMonikers = null;
		}

		#endregion

		#region Properties

		public override string XmlTagName
		{
			[DebuggerStepThrough]
			get
			{
				// We are an abstract element
				return string.Empty;
			}
		}

		public override string MonikerTagName
		{
			[DebuggerStepThrough]
			get
			{
				// We are an abstract element
				return string.Empty;
			}
		}

		public override string MonikerAttributeName
		{
			[DebuggerStepThrough]
			get
			{
				// We are an abstract element
				return string.Empty;
			}
		}

		#endregion

		#region Reader

		public override void Read(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			// We are an abstract element
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reads the "name" attribute. An absent attribute leaves the name as it is; the writer
		/// leaves out an empty name.
		/// </summary>
		protected override void ReadPropertiesFromAttributes(SerializationContext serializationContext, ModelElement element, XmlReader reader)
		{
			base.ReadPropertiesFromAttributes(serializationContext, element, reader);

			NamedElement instance = element as NamedElement;
			Debug.Assert(instance != null, "Expecting an instance of NamedElement");

			if (!serializationContext.Result.Failed)
			{
				string nameAttribute = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, element, reader, "name");
				if (nameAttribute != null)
				{
					string name;
					if (SerializationUtilities.TryGetValue(serializationContext, nameAttribute, out name))
					{
						instance.Name = name;
					}
					else
					{
						ComponentsSerializationBehaviorSerializationMessages.IgnoredPropertyValue(serializationContext, reader, "name", typeof(string), nameAttribute);
					}
				}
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

			ModelElement instance = null;
			if (!serializationContext.Result.Failed && !reader.EOF && reader.NodeType == XmlNodeType.Element)
			{
				if (this.derivedClasses == null)
					this.ConstructDerivedClassesLookupTable(serializationContext, partition.DomainDataDirectory);
				Debug.Assert(this.derivedClasses != null);

				DomainClassInfo derivedClass = null;
				// An unknown tag yields null, leaving the caller to decide what to do with it.
				if (this.derivedClasses.TryGetValue(reader.LocalName, out derivedClass) && derivedClass != null)
				{
					// Delegate to the serializer of the derived class to create the instance
					NamedElementSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as NamedElementSerializer;
					Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
					instance = derivedSerializer.CreateInstance(serializationContext, reader, partition);
				}
			}
			return instance;
		}

		protected override ModelElement CreateInstance(SerializationContext serializationContext, XmlReader reader, Partition partition)
		{
			// We should never be here, since this serializer is abstract and cannot tell anything about the instances
			throw new NotSupportedException();
		}

		private void ConstructDerivedClassesLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClasses == null);
			this.derivedClasses = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo rootClass = domainDataDirectory.GetDomainClass(NamedElement.DomainClassId);
			Debug.Assert(rootClass != null, "Cannot find DomainClassInfo for NamedElement!");

			foreach (DomainClassInfo derivedClass in rootClass.AllDescendants)
			{
				// Only concrete descendants with a tag name can be created from a tag.
				if (derivedClass.ImplementationClass.IsAbstract)
					continue;
				DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
				if (serializer != null && !string.IsNullOrEmpty(serializer.XmlTagName))
				{
					Debug.Assert(!this.derivedClasses.ContainsKey(serializer.XmlTagName));
					this.derivedClasses.Add(serializer.XmlTagName, derivedClass);
				}
			}
		}

		#endregion

		#region Monikers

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
				if (this.derivedClassMonikers == null)
					this.ConstructDerivedClassMonikersLookupTable(serializationContext, partition.DomainDataDirectory);
				Debug.Assert(this.derivedClassMonikers != null);

				DomainClassInfo derivedClass = null;
				if (this.derivedClassMonikers.TryGetValue(reader.LocalName, out derivedClass) && derivedClass != null)
				{
					// Delegate to the serializer of the derived class to create the moniker
					NamedElementSerializer derivedSerializer = serializationContext.Directory.GetSerializer(derivedClass.Id) as NamedElementSerializer;
					Debug.Assert(derivedSerializer != null, "Cannot find serializer for " + derivedClass.Name + "!");
					moniker = derivedSerializer.CreateMonikerInstance(serializationContext, reader, sourceRolePlayer, relDomainClassId, partition);
				}
			}
			return moniker;
		}

		/// <summary>
		/// Creates a moniker from the attribute this serializer's MonikerAttributeName names; the
		/// relationship's serializer qualifies it.
		/// </summary>
		protected override Moniker CreateMonikerInstance(SerializationContext serializationContext, XmlReader reader, ModelElement sourceRolePlayer, Guid relDomainClassId, Partition partition)
		{
			string monikerValue = TorlaVoSerializationHelper.Instance.ReadAttribute(serializationContext, sourceRolePlayer, reader, MonikerAttributeName);
			if (string.IsNullOrEmpty(monikerValue))
			{
				ComponentsSerializationBehaviorSerializationMessages.MissingMoniker(serializationContext, reader, MonikerAttributeName);
				return null;
			}

			DomainRelationshipXmlSerializer relSerializer = serializationContext.Directory.GetSerializer(relDomainClassId) as DomainRelationshipXmlSerializer;
			Debug.Assert(relSerializer != null, "Cannot find serializer for DomainRelationship with Id " + relDomainClassId + "!");

			Moniker moniker = relSerializer.MonikerizeReference(serializationContext, sourceRolePlayer, NamedElement.DomainClassId, monikerValue, partition.Store);
			// Remember location of this line in the XML file for better error messages.
			moniker.Location = serializationContext.Location;
			IXmlLineInfo lineInfo = reader as IXmlLineInfo;
			if (lineInfo != null)
			{
				moniker.Line = lineInfo.LineNumber;
				moniker.Column = lineInfo.LinePosition;
			}
			return moniker;
		}

		private void ConstructDerivedClassMonikersLookupTable(SerializationContext serializationContext, DomainDataDirectory domainDataDirectory)
		{
			Debug.Assert(this.derivedClassMonikers == null);
			this.derivedClassMonikers = new Dictionary<string, DomainClassInfo>(StringComparer.CurrentCulture);
			DomainClassInfo rootClass = domainDataDirectory.GetDomainClass(NamedElement.DomainClassId);
			Debug.Assert(rootClass != null, "Cannot find DomainClassInfo for NamedElement!");

			// Abstract descendants are kept: a moniker only refers to an existing element.
			foreach (DomainClassInfo derivedClass in rootClass.AllDescendants)
			{
				DomainClassXmlSerializer serializer = serializationContext.Directory.GetSerializer(derivedClass.Id);
				if (serializer != null && !string.IsNullOrEmpty(serializer.MonikerTagName))
				{
					Debug.Assert(!this.derivedClassMonikers.ContainsKey(serializer.MonikerTagName));
					this.derivedClassMonikers.Add(serializer.MonikerTagName, derivedClass);
				}
			}
		}

		#endregion

		#region Writer

		public override void WriteMoniker(SerializationContext serializationContext, ModelElement element, XmlWriter writer, ModelElement sourceRolePlayer, DomainRelationshipXmlSerializer relSerializer)
		{
			// An abstract element cannot be written as a reference.
			ComponentsSerializationBehaviorSerializationMessages.CannotMonikerizeElement(serializationContext, "NamedElement");
		}

		public override void Write(SerializationContext serializationContext, ModelElement element, XmlWriter writer, RootElementSettings rootElementSettings)
		{
			// Since this is abstract, we do not know anything about how to actually write this element
			throw new NotSupportedException();
		}

		/// <summary>
		/// Writes the "name" attribute; an empty name is written only when defaults are asked for.
		/// </summary>
		protected override void WritePropertiesAsAttributes(SerializationContext serializationContext, ModelElement element, XmlWriter writer)
		{
			base.WritePropertiesAsAttributes(serializationContext, element, writer);

			NamedElement instance = element as NamedElement;
			Debug.Assert(instance != null, "Expecting an instance of NamedElement");

			if (!serializationContext.Result.Failed)
			{
				string name = instance.Name;
				if (name != null && (serializationContext.WriteOptionalPropertiesWithDefaultValue || string.CompareOrdinal(name, string.Empty) != 0))
				{
					TorlaVoSerializationHelper.Instance.WriteAttributeString(serializationContext, element, writer, "name", name);
				}
			}
		}

		/// <summary>
		/// The name under the embedding parent's qualified name, e.g. "/Parent/Name".
		/// </summary>
		public override string CalculateQualifiedName(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			NamedElement instance = element as NamedElement;
			Debug.Assert(instance != null, "Expecting an instance of NamedElement!");

			string parentQualifiedName = null;
			ModelElement parent = DomainClassInfo.FindEmbeddingElement(instance);
			if (parent != null)
			{
				DomainClassXmlSerializer parentSerializer = directory.GetSerializer(parent.GetDomainClass().Id);
				Debug.Assert(parentSerializer != null, "Cannot find serializer for " + parent.GetDomainClass().Name + "!");
				parentQualifiedName = parentSerializer.CalculateQualifiedName(directory, parent);
			}

			if (string.IsNullOrEmpty(parentQualifiedName))
				return string.Format(CultureInfo.CurrentCulture, "/{0}", instance.Name);
			else if (SimpleMonikerResolver.IsFullyQualified(parentQualifiedName))
				return string.Format(CultureInfo.CurrentCulture, "{0}/{1}", parentQualifiedName, instance.Name);
			else
				return string.Format(CultureInfo.CurrentCulture, "/{0}/{1}", parentQualifiedName, instance.Name);
		}

		/// <summary>
		/// The embedding parent's qualifier, or empty without a parent.
		/// </summary>
		public override string GetMonikerQualifier(DomainXmlSerializerDirectory directory, ModelElement element)
		{
			Debug.Assert(directory != null);
			if (directory == null)
				throw new ArgumentNullException("directory");
			Debug.Assert(element != null);
			if (element == null)
				throw new ArgumentNullException("element");

			ModelElement parent = DomainClassInfo.FindEmbeddingElement(element);
			if (parent != null)
			{
				DomainClassXmlSerializer parentSerializer = directory.GetSerializer(parent.GetDomainClass().Id);
				Debug.Assert(parentSerializer != null, "Cannot find serializer for " + parent.GetDomainClass().Name + "!");
				return parentSerializer.GetMonikerQualifier(directory, parent);
			}
			return string.Empty;
		}

		#endregion
	}
}
